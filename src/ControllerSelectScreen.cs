/*
 * Lets the player choose between touch-screen controls and on-screen icons. Show stores the
 * callback and fade target, then after four frames activates the screen and enters the pause menu.
 * Choosing an option hides the other one, saves the mode in the global profile and runs Fadeout on
 * the menu coroutine layer. ReallyDone then resumes the game, destroys the screen and fires the
 * callback.
 */
using System.Collections;
using Core;
using Coroutines;
using UnityEngine;

public class ControllerSelectScreen : MonoBehaviour
{
	public delegate void OnDoneFunc();

	[SerializeField]
	private GameObject _touchRoot;

	[SerializeField]
	private GameObject _dpadRoot;

	private OnDoneFunc onDone;

	private Transform fadeOutTarget;

	private Transform chosenRoot;

	/// <summary>
	/// Non-null while the fade runs, so both GUI handlers ignore further clicks; OnDestroy stops
	/// it.
	/// </summary>
	private Coroutines.ICoroutineID currRoutine;

	private void GUI_Touch()
	{
		if (currRoutine == null)
		{
			if (_dpadRoot != null)
			{
				Core.Utility.Misc.SetActiveRecursively(_dpadRoot, false);
			}
			if (_touchRoot != null)
			{
				chosenRoot = _touchRoot.transform;
			}
			Services.ProfileManager.GlobalProfile.TouchControlMode = GlobalProfile.TouchMode.TouchScreen;
			Done();
		}
	}

	private void GUI_DPad()
	{
		if (currRoutine == null)
		{
			if (_touchRoot != null)
			{
				Core.Utility.Misc.SetActiveRecursively(_touchRoot, false);
			}
			if (_dpadRoot != null)
			{
				chosenRoot = _dpadRoot.transform;
			}
			Services.ProfileManager.GlobalProfile.TouchControlMode = GlobalProfile.TouchMode.TouchIcons;
			Done();
		}
	}

	private void Done()
	{
		Services.ProfileManager.GlobalProfile.HasSetTouchMode = true;
		// ReallyDone is passed as the finalizer of the fade routine.
		currRoutine = Services.CoroutineManager.StartCoroutine(Fadeout(), (Coroutines.Finalizer)ReallyDone, Coroutines.CoroutineLayer.Menu);
	}

	private void ReallyDone(Coroutines.ICoroutineID routine)
	{
		Pauser.Game();
		OnDoneFunc onDone = this.onDone;
		this.onDone = null;
		Object.Destroy(base.gameObject);
		if (onDone != null)
		{
			onDone();
		}
	}

	private void Awake()
	{
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, false);
	}

	private void OnDestroy()
	{
		if (currRoutine != null)
		{
			currRoutine.Stop();
		}
	}

	public void Show(OnDoneFunc onDone, Transform fadeOutTarget)
	{
		this.onDone = onDone;
		this.fadeOutTarget = fadeOutTarget;
		Services.CoroutineManager.StartCoroutine(DelayedStart(), (Coroutines.Finalizer)null, Coroutines.CoroutineLayer.Global);
	}

	/// <summary>
	/// Four frames pass before the screen appears.
	/// </summary>
	private IEnumerator DelayedStart()
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, true);
		Pauser.PauseMenu();
	}

	private IEnumerator Fadeout()
	{
		MenuSounds.Play(MenuSounds.ProgressSound, AudioManager.Listener.camera);
		Timer timer = new Timer(0.1f, UpdateLayer.Menu);
		Vector3 startS = chosenRoot.localScale;
		Vector3 endS = startS * 1.5f;
		bool first = true;
		// The first pass skips the yield, so the first scale is applied on the same frame the
		// routine starts.
		while (!timer.Done)
		{
			if (first)
			{
				first = false;
			}
			else
			{
				yield return null;
			}
			float t = timer.Percent;
			// The factor t(1-t)·4 is 0 at both ends and 1 at the middle, so the chosen icon grows
			// to 1.5 times at 0.05 s and returns to its size by 0.1 s.
			chosenRoot.localScale = startS + (endS - startS) * (t * (1f - t) * 4f);
		}
		Vector3 endP = fadeOutTarget.position;
		Vector3 startP = base.transform.position;
		startS = base.transform.localScale;
		endS = startS * 0.02f;
		// The second 0.2 s phase slides the whole screen toward fadeOutTarget while shrinking it
		// to 2% of its scale.
		timer.Restart(0.2f);
		first = true;
		while (!timer.Done)
		{
			if (first)
			{
				first = false;
			}
			else
			{
				yield return null;
			}
			float t = timer.Percent;
			base.transform.position = startP + (endP - startP) * t;
			base.transform.localScale = startS + (endS - startS) * t;
		}
		currRoutine = null;
	}
}
