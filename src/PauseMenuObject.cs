/*
 * Empty Begin, Tick and End hooks that PauseMenuLayer calls on each page item.
 */
using UnityEngine;

public class PauseMenuObject : MonoBehaviour {
	void Awake() {
	}
	
	public virtual void Begin() {
	}
	
	public virtual void Tick() {
	}

	public virtual void End() {
	}
}
