/*
 * Plays the world-map flight from Itan to one of three destinations, driven by coroutines.
 * DoCutscene locks pausing, clears Done, stores the destination and starts Behaviour. Behaviour
 * places the camera and both sprites, plays a destination sound, and runs ScaleIttle, RotateIttle
 * and Move alongside its own camera zoom out and back in. Move and ScaleIttle read the shared
 * destination field to pick the flight path and the landing particles. Done turns true only after
 * the zoom back in and a final wait, so callers poll it to know when the cutscene has finished.
 */
using System.Collections.Generic;
using Coroutines;
using UnityEngine;
using System.Collections;
using Core;
using World.Interfaces;
using Core.Utility;

public class ItanFlyCutscene : MonoBehaviour
{
	[SerializeField] private MeshRenderer _worldGraphic;
	[SerializeField] private PackedSprite _ittleDew;
	[SerializeField] private PackedSprite _tippsie;
	[SerializeField] private Camera _camera;
	[SerializeField] private AudioSource _flyToForest;
	[SerializeField] private AudioSource _flyToTemple;
	[SerializeField] private AudioSource _flyToVolcano;
    /// <summary>
    /// Null until DoCutscene sets it; a null or unlisted value reaches every switch's default case,
    /// so no sound, movement or landing particles occur.
    /// </summary>
    ETeleportDestinations? destination;

    public bool Done { get; private set; }
	
	/// <summary>
	/// Deactivates the map and both sprites; Behaviour reactivates them when a cutscene starts.
	/// </summary>
	public void Hide()
	{
		Misc.SetActiveRecursively(_worldGraphic.gameObject, false);
		Misc.SetActiveRecursively(_ittleDew.gameObject, false);
		Misc.SetActiveRecursively(_tippsie.gameObject, false);
	}

	public void DoCutscene(ETeleportDestinations destination)
	{
		PauseMenuController.LockPausing("fly");
		Done = false;
		this.destination = destination;
        Services.CoroutineManager.StartCoroutine(Behaviour());
	}
	
	IEnumerator Behaviour()
	{
		// Camera depth is kept so that only X and Y change while the map is framed.
		float camDepth = _camera.transform.localPosition.z;
		// These start positions must match Move's Itan positions, or the camera and sprites would
		// jump when Move takes over a second later.
		Vector3 camItanPos = new Vector3(1.07f, -2.25f, camDepth);
		Vector3 ittleItanPos = new Vector3(1.1f, -2.34f, -0.1f);
		float cameraSizeStart = _camera.orthographicSize;
		// The zoom-out doubles the orthographic size, e.g. 5 becomes 10, so twice the map height
		// is visible at the peak.
		float cameraSizeEnd = _camera.orthographicSize * 2f;

		//Set Starting Positions
		_camera.transform.localPosition = camItanPos;
		_ittleDew.transform.localPosition = ittleItanPos;
		_tippsie.transform.localPosition = ittleItanPos;
		Services.HUDCamera.gameObject.active = false;

		//Set Visibility
		Misc.SetActiveRecursively(_worldGraphic.gameObject, true);
		Misc.SetActiveRecursively(_ittleDew.gameObject, true);
		Misc.SetActiveRecursively(_tippsie.gameObject, true);

		//Play Animations
		_ittleDew.PlayAnim("Fly");
		_tippsie.PlayAnim("Fly");
		switch (destination)
		{
		case ETeleportDestinations.Crescent:
            Services.AudioManager.PlayOneShot(_flyToForest);
			break;
		case ETeleportDestinations.Deuterogamy:
            Services.AudioManager.PlayOneShot(_flyToTemple);
			break;
		case ETeleportDestinations.Tryskellion:	//Volcano
            Services.AudioManager.PlayOneShot(_flyToVolcano);            
			break;
		default:
			break;
		}

        // Run in parallel with this coroutine. Timeline: zoom out 0–3 s, Move 1–7 s, shrink 3–7 s,
        // zoom in 4–7 s, Done at 9 s.
        Services.CoroutineManager.StartCoroutine(ScaleIttle(true, 3f));
        // The handle is kept because RotateIttle never ends by itself and must be stopped at the
        // end.
        ICoroutineID rotations = Services.CoroutineManager.StartCoroutine(RotateIttle());

		//Start Flight to Destination
		bool hasStartedMove = false;
		Timer timer = new Timer(3f);
		while (!timer.Done)
		{
			float percent = timer.Percent;
			_camera.orthographicSize = Misc.SmoothStep(cameraSizeStart, cameraSizeEnd, percent);
			// Starts Move once, after one second of zoom-out; the flag stops it from starting
			// again on later frames.
			if (!hasStartedMove && timer.CurrentTime > 1f)
			{
                Services.CoroutineManager.StartCoroutine(Move());
				hasStartedMove = true;
			}
			yield return null;
		}

		//Show destination stuff
        Services.CoroutineManager.StartCoroutine(ScaleIttle(false, 4f));
        yield return Core.Utility.Coroutines.WaitForTime(1f);

        //Zoom back into Itan Itan
		timer.Restart(3f);
		while (!timer.Done)
		{
			float percent = timer.Percent;
			_camera.orthographicSize = Misc.SmoothStep(cameraSizeEnd, cameraSizeStart, percent);
			yield return null;
		}
		timer.Destroy();
        yield return Core.Utility.Coroutines.WaitForTime(2f);
        rotations.Stop();
		Done = true;
	}

	/// <summary>
	/// Moves the camera and Ittle along eased straight lines and Tippsie along a curve over 6 s
	/// toward the destination's fixed map coordinates.
	/// </summary>
	IEnumerator Move()
	{
		float camDepth = _camera.transform.localPosition.z;
		Vector3 camItanPos = new Vector3(1.07f, -2.25f, camDepth);
		Vector3 camVolcanoPos = new Vector3(-8.04f, 2.2f, camDepth);
		Vector3 camForestPos = new Vector3(7.55f, 3.48f, camDepth);
		Vector3 camTemplePos = new Vector3(8.61f, -4.1f, camDepth);
		Vector3 ittleItanPos = new Vector3(1.1f, -2.34f, -0.1f);
		Vector3 ittleVolcanoPos = new Vector3(-7.84f, 4.55f, -0.1f);
		Vector3 ittleForestPos = new Vector3(7.76f, 4.47f, -0.1f);
		Vector3 ittleTemplePos = new Vector3(8.56f, -3.21f, -0.1f);

		//Start Flight to Destination
		bool first = true;
		Timer timer = new Timer(6f);
		while (!timer.Done)
		{
			if (!first)
			{
				yield return null;
			}
			first = false;
			float percent = timer.Percent;
			switch (destination)
			{
			case ETeleportDestinations.Crescent:
				_camera.transform.localPosition = Misc.SmoothStep(camItanPos, camForestPos, percent);
				_ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleForestPos, percent);
				// Tippsie's curve bends through the midpoint shifted by (-3, 3); for the forest
				// the control point is (4.43, 1.065) + (-3, 3) = (1.43, 4.065), so she arcs up and
				// left of Ittle's path.
				_tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos, (ittleItanPos + ittleForestPos) / 2f + new Vector3(-3, 3, 0), ittleForestPos, percent);
				break;
			case ETeleportDestinations.Tryskellion:	//Volcano
				_camera.transform.localPosition = Misc.SmoothStep(camItanPos, camVolcanoPos, percent);
				_ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleVolcanoPos, percent);
				_tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos, (ittleItanPos + ittleVolcanoPos) / 2f + new Vector3(-3, 3, 0), ittleVolcanoPos, percent);
				break;			
			case ETeleportDestinations.Deuterogamy:
				_camera.transform.localPosition = Misc.SmoothStep(camItanPos, camTemplePos, percent);
				_ittleDew.transform.localPosition = Misc.SmoothStep(ittleItanPos, ittleTemplePos, percent);
				_tippsie.transform.localPosition = Misc.QuadraticBezierCurve(ittleItanPos, (ittleItanPos + ittleTemplePos) / 2f + new Vector3(-3, 3, 0), ittleTemplePos, percent);
				break;
			default:
				break;
			}
		}
		timer.Destroy();
	}
	
	/// <summary>
	/// Grows both sprites from 0.2 to 3.5 scale when up is true, or shrinks them back when false,
	/// over the given time in seconds.
	/// </summary>
	IEnumerator ScaleIttle(bool up, float time)
    {
        Vector3 startScale = new Vector3(.2f, .2f, 0);
        Vector3 topScale = new Vector3(3.5f, 3.5f, 0);
		if (up)
		{
			// Take-off burst at Ittle's world position, removed after 5 seconds.
			Transform ejectParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneEject");
			ejectParticle.position = _ittleDew.transform.position;
			Destroy(ejectParticle.gameObject, 5f);
		}
		bool first = true;
		Timer timer = new Timer(time);
		while (!timer.Done)
		{
			// As in Move, the first frame applies a scale without waiting.
			if(!first)
			{
				yield return null;
			}
			first = false;
			float percent = timer.Percent;
			if (up)
			{
				_ittleDew.transform.localScale = Misc.SmoothStep(startScale, topScale, percent);
				_tippsie.transform.localScale = Misc.SmoothStep(startScale, topScale, percent);
			}
			else //down
			{
				_ittleDew.transform.localScale = Misc.SmoothStep(topScale, startScale, percent);
				_tippsie.transform.localScale = Misc.SmoothStep(topScale, startScale, percent);
			}
		}
		timer.Destroy();
		if (!up)
		{
			// After shrinking, scale snaps to zero so the sprites vanish completely before the
			// landing particles appear.
			_ittleDew.transform.localScale = Vector3.zero;
			_tippsie.transform.localScale = Vector3.zero;
			Transform ittleDewParticle = null;
			Transform tippsieParticle = null;
			// Each sprite gets its own landing burst at its final position, chosen by destination
			// and removed after 5 seconds.
			switch (destination)
			{
			case ETeleportDestinations.Crescent:
				ittleDewParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandForest");
				ittleDewParticle.position = _ittleDew.transform.position;
				tippsieParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandForest");
				tippsieParticle.position = _tippsie.transform.position;
				Destroy(ittleDewParticle.gameObject, 5f);
				Destroy(tippsieParticle.gameObject, 5f);
				break;
			case ETeleportDestinations.Tryskellion:
				ittleDewParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandVolcano");
				ittleDewParticle.position = _ittleDew.transform.position;
				tippsieParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandVolcano");
				tippsieParticle.position = _tippsie.transform.position;
				Destroy(ittleDewParticle.gameObject, 5f);
				Destroy(tippsieParticle.gameObject, 5f);
				break;
			case ETeleportDestinations.Deuterogamy:
				ittleDewParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandTemple");
				ittleDewParticle.position = _ittleDew.transform.position;
				tippsieParticle = Services.ParticleSystemManager.CreateParticleSystem("ItanFlyCutsceneLandTemple");
				tippsieParticle.position = _tippsie.transform.position;
				Destroy(ittleDewParticle.gameObject, 5f);
				Destroy(tippsieParticle.gameObject, 5f);
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Spins the sprites each frame by a fixed angle, so turn speed depends on frame rate; it only
	/// ends when Behaviour stops its handle.
	/// </summary>
	IEnumerator RotateIttle()
	{
		while (true)
		{
			_ittleDew.transform.Rotate(0, 0, 5);
			_tippsie.transform.Rotate(0, 0, -1.5f);
			yield return null;
		}
	}


}
