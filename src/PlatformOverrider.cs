/*
 * Looks up a loaded Platform object when this component wakes.
 */
using UnityEngine;

public class PlatformOverrider : MonoBehaviour {
	void Awake () {
        var toOverride = FindObjectOfType(typeof(Platform)) as Platform;

        if ( toOverride != null)
        {
        } 
	}
}
