/*
 * Scene component that owns a Coroutines.Manager, advances it once per Tick and mirrors its
 * running count into a serialized field. It registers itself as UpdateManager.Coroutines in Start,
 * and its other IUpdatable members throw, so only Tick and LateTick may be called on it.
 */
using Core;
using Utility = Core.Utility;
using UnityEngine;

public class CoroutineManager : MonoBehaviour, IUpdatable {
	[SerializeField]
	private int _runningCoroutines;

	public Coroutines.Manager Manager { get; private set; }

	private void Start() {
		Utility.Components.ShowErrorOnMultipleInstances<CoroutineManager>(this);
		UpdateManager.Coroutines = this;

		Manager = new Coroutines.Manager(string.Format("{0}:{1}", name, Application.loadedLevelName));

		Utility.Misc.UnusedVariable(_runningCoroutines);
	}

	private void OnDestroy() {
		Manager.Dispose();
		Manager = null;
	}

	#region IUpdatable implementation

	public int UpdateOrder {
		get { throw new System.InvalidOperationException(); }
	}

	public int StartOrder {
		get { throw new System.InvalidOperationException(); }
	}

	public void Initialize() {
		throw new System.InvalidOperationException();
	}

	public void Cleanup() {
		throw new System.InvalidOperationException();
	}

	public void Tick() {
		Manager.Tick();

		_runningCoroutines = Manager.RunningCount;
	}

	public void LateTick() {}

	#endregion
}
