using System;
using System.Collections.Generic;
using Core;
using Utility = Core.Utility;
using UnityEngine;

/// <summary>
/// The manager used by particle systems.
/// </summary>
public class ParticleSystemManager : MonoBehaviour, IUpdatable
{
	[SerializeField]
	private ParticleSystemMap _entryMap;

	/// <summary>
	/// Gets the map of animations.
	/// </summary>
	private Dictionary<string, Transform> map;
	
	#region IUpdatable implementation
	
	/// <summary>
	/// Gets the update order of this instance in the UpdateManager.
	/// </summary>
	public int UpdateOrder
	{
		get { return this.StartOrder; }
	}
	
	/// <summary>
	/// Gets the layer that this instance will update on in the UpdateManager.
	/// </summary>
	public int StartOrder
	{
		get { return Constants.StartupOrder.ParticleSystemManager; }
	}

	/// <summary>
	/// Makes sure only one instance of this class is created.
	/// </summary>
	private void Awake()
	{
		// Registered only until Initialize runs, which removes it from the update manager again.
		UpdateManager.Add(this, UpdateLayer.Pause);
		Utility.Components.ShowErrorOnMultipleInstances(this);
	}

	/// <summary>
	/// Creates a particle system.
	/// </summary>
	/// <param name='name'>
	/// Name of the particle system in the map.
	/// </param>
	public Transform CreateParticleSystem(string name)
	{
		return this.CreateParticleSystem(name, null);
	}
	
	/// <summary>
	/// Creates a particle system.
	/// </summary>
	/// <param name='name'>
	/// Name of the particle system in the map.
	/// </param>
	public Transform CreateParticleSystem(string name, Transform parent)
	{
		// The map is set in Initialize, so creating a system before that throws a
		// NullReferenceException.
		if (!this.map.ContainsKey(name))
		{
			throw new ArgumentException(string.Format("No registered particle system prefab with name {0}.", name), "name");
		}

		Transform parPrefab = this.map[name];
		
		Transform particleSystem;
		
		if (parent != null)
		{
			// With a parent, the instance is spawned at the parent's position before being
			// parented.
			particleSystem = Instantiate(parPrefab, parent.position, Quaternion.identity) as Transform;
		}
		else
		{

			particleSystem = Instantiate(parPrefab) as Transform;
		}
		// Assigning a null parent leaves the instance at the scene root.
		particleSystem.parent = parent;

		// The prefab's world position is used as the local offset from the parent, so effects keep
		// their authored offset from the parent.
		particleSystem.localPosition = parPrefab.position;
		
		return particleSystem;
	}

	/// <summary>
	/// Creates a particle system.
	/// </summary>
	/// <param name='prefab'>
	/// Prefab of the particle system.
	/// </param>
	public Transform CreateParticleSystem(Transform prefab, Transform parent = null)
	{
		Transform particleSystem = Instantiate(prefab) as Transform;
		particleSystem.parent = parent;
		// Unlike the name-based overload, this one copies the prefab's local position.
		particleSystem.localPosition = prefab.localPosition;

		return particleSystem;
	}

	public void PlayParticleSystem(Transform particleSystem)
	{
	}
	#endregion

	#region Initialization
	public void Initialize()
	{
		this.map = this._entryMap.GetMap();
		// Keeps the manager, and the map it holds, alive across scene loads.
		DontDestroyOnLoad(this.gameObject);
		UpdateManager.Remove(this, UpdateLayer.Pause);
	}
	
	public void Cleanup()
	{
	}
	#endregion

	#region IUpdatable Members
	/// <summary>
	/// Updates the particle system on the start update layer.
	/// </summary>
	public void Tick()
	{
	}
	
	/// <summary>
	/// Updates the particle system on the end update layer.
	/// </summary>
	public void LateTick()
	{
	}
	#endregion
}
