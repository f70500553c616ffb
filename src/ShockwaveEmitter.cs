/*
 * When the object starts, fires one burst of particles from the serialized ParticleEmitter. The
 * particles are spaced evenly around a circle at the object's position, and their velocities are
 * scaled by the force and by separate x and y factors. Size, energy, rotation and spin are drawn
 * from the emitter's own ranges.
 */
using System;
using UnityEngine;

public class ShockwaveEmitter : MonoBehaviour
{
	[SerializeField]
	private ParticleEmitter _emitter;

	[SerializeField]
	private float _force = 1.0f;

	[SerializeField]
	private float _forceScaleX = 1.0f;
	
	[SerializeField]
	private float _forceScaleY = 1.0f;

	void Start()
	{
		this.Emit();
	}

	private void Emit()
	{
		Vector3 center = this.transform.position;

		// Adding 0.5 and truncating rounds to nearest, so a draw of 3.6 becomes 4. A count of 0
		// makes the loop skip entirely.
		int count = (int)(UnityEngine.Random.Range(this._emitter.minEmission, this._emitter.maxEmission) + 0.5f);

		// evenly distribute particles around the circle
		double angle = 2*Math.PI / count;
		float forceScaleX = this._forceScaleX * this._force;
		float forceScaleY = this._forceScaleY * this._force;

		for (int i = 0; i < count; ++i)
		{
			// With a count of 4, the angle step is pi/2, giving velocities (fx,0), (0,fy), (-fx,0)
			// and (0,-fy), where fx and fy are the scaled forces.
			float x = (float)Math.Cos(angle * i) * forceScaleX;
			float y = (float)Math.Sin(angle * i) * forceScaleY;

			float size = UnityEngine.Random.Range(this._emitter.minSize, this._emitter.maxSize);
			float energy = UnityEngine.Random.Range(this._emitter.minEnergy, this._emitter.maxEnergy);
			float rotation = 0.0f;
			if (this._emitter.rndRotation)
			{
				// Both bounds are integers, so this draws a whole number of degrees from 0 to 359.
				rotation = UnityEngine.Random.Range(0, 360);
			}
			
			float angularVelocity = UnityEngine.Random.Range(-this._emitter.rndAngularVelocity, this._emitter.rndAngularVelocity);
			this._emitter.Emit(center, new Vector3(x, y, 0.0f), size, energy, Color.white, rotation, angularVelocity);
		}
	}
}
