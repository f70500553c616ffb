using System.Collections.Generic;
using UnityEngine;

namespace World.Interfaces {
    /// <summary>Triggers linked to the portals (doors, gates, events) they open.</summary>
    public interface ITriggerGroup {
        List<ITriggerObject> TriggerObjects { get; }
        List<GameObject> PortalObjects { get; }
    }
}
