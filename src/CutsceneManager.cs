using System.Collections;
using Core;
using Core.Utility;
using UnityEngine;

/// <summary>
/// Handles all <see cref="Cutscene"/> activities.
/// </summary>
public class CutsceneManager : MonoBehaviour
{
	/// <summary>Cutscenes started by id from the objects they belong to.</summary>
	public static class ECutscene
	{
		public const int TITAN_FLYING = 14;
	}

	#region Properties
	#region Public Properties
	#region IUpdatable Properties
	/// <see cref="IStartable.StartOrder"/>
	public int UpdateOrder { get { return this.StartOrder; } }
	/// <see cref="IStartable.StartOrder"/>
	public int StartOrder { get { return Constants.StartupOrder.AudioManager; } }
	#endregion

	/// <summary>
	/// A value used by <see cref="Cutscene"/> that specified if the <see cref="Cutscene"/> is in its
	/// immediate waiting stage before starting.
	/// </summary>
	public bool IsAboutToCutscene { get; private set; }
	#endregion
	#endregion


	#region Methods
	#region Public Methods
	#region CutsceneManager Methods
	/// Triggers a cutscene.
	public void Trigger(int i, Vector3? position = null, string end = "", float delay = 0F,
		bool ignoreLength = false, bool skipCameraMovement = false)
	{
		// Don't execute during debug level
		var player = Services.Player;
		// A dying player cancels the trigger without marking it watched, so the cutscene can still
		// play on a later call.
		if (Constants.LocalDebug.IgnoreCutscenes || (player != null && player.IsDying))
		{
			return;
		}

		// Profiles track cutscenes from zero while callers number them from one, so cutscene i is
		// stored at slot i - 1 and i must be at least 1.
		if (!Services.ProfileManager.ActiveProfile.IsCutsceneWatched(i - 1))
		{
			// The distance check uses only x and y, so depth is ignored; a player within 3 units
			// triggers, since squared distance 8.99 is under 9 while 9 is not.
			if (ignoreLength || position == null
				|| ((Vector2)position.Value - Services.Player.Position).sqrMagnitude < (3F * 3F))
			{
				// The scene is marked watched before it plays, so a second Trigger in the same
				// frame, or a later failure, never plays it again for this profile.
				Services.ProfileManager.ActiveProfile.SetCutsceneWatched(i - 1, true);
				Services.CoroutineManager.StartCoroutine(DoTrigger(i, position, end, delay,
					ignoreLength, skipCameraMovement));
			}
		}
	}
	#endregion
	#endregion

	#region Private Methods
	#region CutsceneManager Methods
	private IEnumerator DoTrigger(int i, Vector3? position = null, string end = "", float delay = 0F,
		bool ignoreLength = false, bool skipCameraMovement = false)
	{
		// Raised for the two frames before StartCutscene, when play is being paused but the scene
		// is not yet loading.
		IsAboutToCutscene = true;

		// Wait one frame for other Pause to take effect
		yield return null;
		Pauser.PreCutscene();

		// Don't update for one frame
		Services.Player.Animator.MoveDirection = Vector2.zero;
		// Cleared input and a standing pose leave the player idle through the cutscene.
		Services.Player.Animator.State = PlayerAnimation.Standing;
		yield return null;

		IsAboutToCutscene = false;
		// The scene name is "Cut", then the number, then the suffix, e.g. 3 with "B" loads
		// "Cut3B".
		StartCutscene("Cut" + i + end, position, delay, skipCameraMovement);
	}



	/// <summary>
	/// Starts a cutscene.
	/// </summary>
	public void StartCutscene(string name, Vector3? position = null, float delay = 0F,
		bool skipCameraMovement = false)
	{
		// Only an exact zero skips the timed wait; any other value, even a negative one, goes
		// through Wait.
		if (delay == 0)
		{
			if (skipCameraMovement)
			{
				Services.CoroutineManager.StartCoroutine(CutsceneWithoutCameraMovement(name), null,
					Coroutines.CoroutineLayer.FinalizerWithTimeScale);
				// The coroutine does not run until a later frame, so pausing here takes effect
				// before the level loads.
				Pauser.Cutscene();
			}
			else
			{
				Services.CoroutineManager.StartCoroutine(CutsceneWithCameraMovement(name, position),
					null, Coroutines.CoroutineLayer.FinalizerWithTimeScale);
				Pauser.Cutscene();
			}
		}
		else
		{
			if (skipCameraMovement)
			{
				Services.CoroutineManager.StartCoroutine(Wait(name, position, delay, skipCameraMovement));
			}
			else
			{
				Services.CoroutineManager.StartCoroutine(Wait(name, position, delay));
			}
		}
	}
	#endregion

	#region Coroutines
	private IEnumerator Wait(string name, Vector3? position = null, float delay = 0F,
		bool skipCameraMovement = false)
	{
		yield return Core.Utility.Coroutines.WaitForTime(delay, UpdateLayer.FinalizerWithTimeScale);

		if (skipCameraMovement)
		{
			Services.CoroutineManager.StartCoroutine(CutsceneWithoutCameraMovement(name), null,
				Coroutines.CoroutineLayer.FinalizerWithTimeScale);
		}
		else
		{
			Services.CoroutineManager.StartCoroutine(CutsceneWithCameraMovement(name, position),
				null, Coroutines.CoroutineLayer.FinalizerWithTimeScale);
		}

		Pauser.Cutscene();
	}

	/// Starts a cutscene with camera movement.
	private IEnumerator CutsceneWithCameraMovement(string name, Vector3? position = null,
		float delay = 0F)
	{
		// Wait one frame for other Pause to take effect
		yield return null;

		Services.WorldCamera.IsDetached = true;
		// With no position given, the move target is passed on as null.
		yield return Services.WorldCamera.CameraMovementTo(position, 0.7F);

		yield return null;
		Application.LoadLevelAdditive(name);
	}

	private IEnumerator CutsceneWithoutCameraMovement(string name, float delay = 0F)
	{
		yield return null;
		Application.LoadLevelAdditive(name);
	}
	#endregion
	#endregion
	#endregion
}
