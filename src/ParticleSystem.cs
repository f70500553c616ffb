/*
 * Wraps one particle effect made by the ParticleSystemManager from a named prefab, and caches its
 * ParticleEmitter children once at construction. Emitting, clearing, the energy query and the
 * count of remaining emitters all act on that fixed set, so emitters added to the hierarchy later
 * are never seen.
 */
using System;
using UnityEngine;

public class ParticleSystem
{
	private Transform effect;
	private ParticleEmitter[] emitters;
	private bool emit;
	
	/// <summary>
	/// The emitter array is filled before Emit is assigned, because the Emit setter writes to every
	/// cached emitter.
	/// </summary>
	public ParticleSystem(string particleName, Transform parent = null, bool startEmitting = false)
	{
		this.effect = Services.ParticleSystemManager.CreateParticleSystem(particleName, parent);
        emitters = effect.GetComponentsInChildren<ParticleEmitter>();
        Emit = startEmitting;
	}
	
	public Transform Transform
	{
		get { return this.effect; }
	}
	
	public bool Emit
	{
		get
		{
			return this.emit;
		}
		set
		{
			this.emit = value;
            foreach (ParticleEmitter emitter in emitters)
            {
				emitter.emit = value;
            }
		}
	}

    public int EmitterCount
    {
        get
        {
            return emitters.Length;
        }
    }

    public float MaxEnergy
    {
        get
        {
            float maxEnergy = 0.0f;
            // The running maximum starts at 0, so with no emitters the result is 0.
            foreach (ParticleEmitter emitter in emitters)
            {
                maxEnergy = Math.Max(maxEnergy, emitter.maxEnergy);
            }
            return maxEnergy;
        }
    }
	
	public void Destroy()
	{
		GameObject.Destroy(this.effect.gameObject);
	}
	
	public void Clear()
	{
        foreach(ParticleEmitter emitter in emitters)
        {
            emitter.ClearParticles();
        }
	}

    /// <summary>
    /// Counts the slots whose emitter is not null. Unity's overloaded equality makes destroyed
    /// emitters compare equal to null, so they drop out here while EmitterCount keeps the original
    /// length.
    /// </summary>
    public int GetEmitterCountLeft()
    {
        int count = 0;
        foreach (ParticleEmitter e in emitters)
        {
            if (e != null)
            {
                count++;
            }
        }
        return count;
    }
}
