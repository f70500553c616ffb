/*
 * Plays sparkle effects that fly from trigger objects to portals or other targets, and groups them
 * so follow-up effects can run when a group finishes. Each SparkleCollection holds its sparkles,
 * an optional end callback with its data, and the trigger group it belongs to. A new sparkle aimed
 * at the same group, target or position replaces the older one. One frame after Start the manager
 * registers with the world and the update manager. Each LateTick checks which collections have
 * finished and drops them, and any room or zone transition removes every sparkle at once.
 */
using UnityEngine;
using World.Interfaces;

public class SparkleManager : MonoBehaviour, Core.IUpdatable, IWorldObject  {
    [SerializeField]
    private Sparkle _triggerSparklePrefab;
    [SerializeField]
    private Sparkle _enemySparklePrefab;

    private class SparkleCollection {
        public System.Collections.Generic.List<Sparkle> sparkles;
        public OnSparkleCollectionEnd endFunc;
        public object[] userData;
        public ITriggerGroup triggerGroup;
        public bool Done { get; private set; }
        public SparkleCollection() {
            sparkles = new System.Collections.Generic.List<Sparkle>();
            Done = false;
        }

        /// <summary>
        /// Waits until every sparkle has ended. Then it runs endFunc once and marks itself Done, or
        /// just marks Done when there is no callback.
        /// </summary>
        public void Tick() {
            if (Done)
                return;

            foreach(Sparkle sparkle in sparkles) {
                if (!sparkle.HasEnded)
                    return;
            }
            if (!Done && endFunc != null) {
                endFunc(userData);
                Done = true;
            }
            else if(endFunc == null) {
                Done = true;
            }
        }

        /// <summary>
        /// Marks Done first so endFunc can never run, then removes only sparkles still in flight.
        /// </summary>
        public void ForceRemove() {
            if (Done)
                return;

            Done = true;
            foreach (Sparkle sparkle in sparkles) {
                if (!sparkle.HasEnded) {
                    sparkle.Remove();
                }
            }
        }
    }
    private System.Collections.Generic.List<SparkleCollection> sparkleCollections;
    private delegate void OnSparkleCollectionEnd(object[] data);


    public SparkleManager() {
        
    }

    public void Start() {
        // Starting yields a frame before registering, so the list created on the next line exists
        // before LateTick can run.
        StartCoroutine(Starting());
        sparkleCollections = new System.Collections.Generic.List<SparkleCollection>(30);
    }

    private System.Collections.IEnumerator Starting() {
        yield return null;
        Services.World.AddObject(this);
        Core.UpdateManager.Add(this);
    }

    /// <summary>
    /// Ignores a group that already has a collection, so repeated unlocks do not stack effects.
    /// </summary>
    public void TriggerUnlocked(ITriggerGroup triggerGroup) {
        foreach (SparkleCollection sparkleCollection in sparkleCollections) {
            if (sparkleCollection.triggerGroup == triggerGroup)
                return;
        }

        // With one trigger, each portal gets its own sparkle straight from that trigger, offset by
        // (0.5, -0.5) from the portal position.
        if (triggerGroup.TriggerObjects.Count == 1) {
            //SINGLE SPARKLE
            for (int i = 0; i < triggerGroup.PortalObjects.Count; ++i) {
                RemoveIfAlreadySparkling(triggerGroup);
                Services.SparkleManager.CreateSingle(triggerGroup.TriggerObjects[0].SparklePosition, triggerGroup.PortalObjects[i].transform.position + new Vector3(0.5f, -0.5f), false);
            }
        }
        else {
            RemoveIfAlreadySparkling(triggerGroup);
            SparkleCollection sparkleCollection = new SparkleCollection();
            sparkleCollection.triggerGroup = triggerGroup;

            //First create all and move them towards the middle
            Vector3 meetPosition = Vector3.zero;
            // The meeting point is the average of the trigger positions. For example, triggers at
            // (0,0,0) and (4,2,0) get weight 0.5 each and meet at (2,1,0).
            float averageWeight = 1f / triggerGroup.TriggerObjects.Count;
            foreach (ITriggerObject triggerObject in triggerGroup.TriggerObjects) {
                meetPosition += triggerObject.SparklePosition * (averageWeight);
            }
            foreach (ITriggerObject triggerObject in triggerGroup.TriggerObjects) {
                Sparkle sparkle = Instantiate(_triggerSparklePrefab, triggerObject.SparklePosition, Quaternion.identity) as Sparkle;
                sparkle.Begin(triggerObject.SparklePosition, meetPosition);
                // Life is set to 0 on each sparkle that flies to the meeting point.
                sparkle.Life = 0;
                sparkleCollection.sparkles.Add(sparkle);
            }

            object[] objects = triggerGroup.PortalObjects.ToArray();
            for (int i = 0; i < triggerGroup.PortalObjects.Count; ++i) {
                objects[i] = triggerGroup.PortalObjects[i];
            }
            sparkleCollection.userData = objects;

            //Second set delegate to go from middle to portalObject
            sparkleCollection.endFunc = delegate(object[] data) {
                for (int i = 0; i < data.Length; ++i) {
                    Services.SparkleManager.CreateSingle(meetPosition, (data[i] as GameObject).transform.position + new Vector3(0.5f, -0.5f), false);
                }
            };

            sparkleCollections.Add(sparkleCollection);
        }
    }
    public void CreateSingle(Vector3 startingPosition, Vector3 endPosition, bool red = false ) {
        // The boxed end position in userData is what lets a later call to the same position
        // replace this sparkle. No endFunc is set, so the collection is Done once the sparkle
        // ends.
        RemoveIfAlreadySparkling(endPosition);
        SparkleCollection sparkleCollection = new SparkleCollection();
        sparkleCollection.userData = new object[] { endPosition };

        Sparkle sparkle = Instantiate((red) ? _enemySparklePrefab : _triggerSparklePrefab, startingPosition, Quaternion.identity) as Sparkle;
        sparkle.Begin(startingPosition, endPosition);
        sparkleCollection.sparkles.Add(sparkle);
        sparkleCollections.Add(sparkleCollection);
    }
    public void CreateSingle(Vector3 startingPosition, ISparkleObject endTarget, bool red = false) {
        // Same as the position overload, but keyed on the target reference and passing the target
        // itself to Begin.
        RemoveIfAlreadySparkling(endTarget);
        SparkleCollection sparkleCollection = new SparkleCollection();
        sparkleCollection.userData = new object[] { endTarget};

        Sparkle sparkle = Instantiate((red) ? _enemySparklePrefab : _triggerSparklePrefab, startingPosition, Quaternion.identity) as Sparkle;
        sparkle.Begin(startingPosition, endTarget);
        sparkleCollection.sparkles.Add(sparkle);
        sparkleCollections.Add(sparkleCollection);
    }
    private void RemoveIfAlreadySparkling(ITriggerGroup triggerGroup) {
        foreach (SparkleCollection sparkleCollection in sparkleCollections) {
            if (sparkleCollection.triggerGroup == triggerGroup)
                sparkleCollection.ForceRemove();
        }
    }
    private void RemoveIfAlreadySparkling(ISparkleObject endTarget) {
        foreach (SparkleCollection sparkleCollection in sparkleCollections) {
            // Only userData[0] is checked, and the as-cast skips collections whose first entry is
            // not an ISparkleObject.
            ISparkleObject userData = sparkleCollection.userData[0] as ISparkleObject;
            if (userData == null)
                continue;
            if (userData == endTarget) {
                sparkleCollection.ForceRemove();
            }
        }
    }
    private void RemoveIfAlreadySparkling(Vector3 targetPosition) {
        foreach (SparkleCollection sparkleCollection in sparkleCollections) {
            // Collections whose first entry is not a boxed Vector3, such as those from
            // TriggerUnlocked, give no value and are skipped.
            Vector3? userData = sparkleCollection.userData[0] as Vector3?;
            if (!userData.HasValue)
                continue;
            if (userData == targetPosition) {
                sparkleCollection.ForceRemove();
            }
        }
    }

    /// <summary>
    /// Removes every sparkle and discards every collection without calling any end callback.
    /// </summary>
    private void Clear() {
        foreach (SparkleCollection sparkleCollection in sparkleCollections) {
            foreach (Sparkle sparkle in sparkleCollection.sparkles) {
                sparkle.Remove();
            }
        }
        sparkleCollections.Clear();
    }

    #region IWorldObject implementation
    public void PreRoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom) {
    }
    public void PreRoomTransitionTick(float f) {
    }
    public void PreRoomTransitionEnd() {
    }
    public void RoomTransitionBegin(World.Interfaces.ITransportationObject triggeredObject) {
        Clear();
    }
    public void RoomTransitionTick(float f) {
    }
    public void RoomTransitionEnd() {
    }
    public void ZoneTransitionBegin(World.Interfaces.ITransportationObject triggeredObject, bool restartingRoom) {
        Clear();
    }
    public void ZoneTransitionFadeOutTick(float f) {
    }
    public void ZoneTransitionFadeOutEnd() {
    }
    public void ZoneTransitionFadeInBegin() {
    }
    public void ZoneTransitionFadeInTick(float f) {
    }
    public void ZoneTransitionEnd() {
    }
    #endregion
    #region IUpdatable implementation
    public int UpdateOrder {
        get {
            return Core.Constants.UpdateOrder.Sparks;
        }
    }
    public int StartOrder {
        get {
            return Core.Constants.StartupOrder.Sparks;
        }
    }
    public void Initialize() {
    }
    public void Cleanup() {
    }
    public void Tick() {
        
    }
    public void LateTick() {
        // Index loops are needed because an endFunc calls CreateSingle, which appends to this
        // list. A foreach would throw on that change, while this loop also ticks the new entries
        // in the same frame.
        for (int i = 0; i < sparkleCollections.Count; ++i) {
            sparkleCollections[i].Tick();
        }

        for (int i = 0; i < sparkleCollections.Count; ++i) {
            if (sparkleCollections[i].Done) {
                // Decrementing i after RemoveAt makes the next pass revisit the element that
                // shifted into slot i.
                sparkleCollections.RemoveAt(i--);
            }
        }
    }
    #endregion
}
