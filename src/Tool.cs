using UnityEngine;
using System.Collections;
using Core;
using Coroutines;
using Core.Utility;

/// <summary>
/// Base class for character tools, which are items used from the hand. Tools contain cooldown timers.
/// </summary>
public abstract class Tool : MonoBehaviour
{
	/// <summary>
	/// The animation to play when using the tool
	/// </summary>
	protected abstract PlayerAnimation UseAnimation { get; }

	/// <summary>
	/// The cooldown time between one use and another
	/// </summary>
	protected abstract float CooldownTime { get; }

	/// <summary>
	/// The name of the sound effect to play when using the tool
	/// </summary>
	protected abstract string UseSoundName { get; }

	/// <summary>
	/// The amount of time that needs to pass between starting a use and it being allowed to be cancelled
	/// </summary>
	protected abstract float CancelTime { get; }

	/// <summary>
	/// Null when idle; InUse reads this, so it must be cleared whenever use ends or is aborted.
	/// </summary>
	private ICoroutineID usingCoroutine;
	private ICoroutineID cooldownCoroutine;

	private float usedWeaponTime;
	private bool isUnlocked;

	/// <summary>
	/// Whether the weapon is ready to use again. Not based on cooldown time, but instead the ability to cancel a tool
	/// selection button.
	/// </summary>
	public bool IsReady { get { return Cancelable; } }

	public bool InUse { get { return usingCoroutine != null; } }

	public bool IsUnlocked { get { return isUnlocked && !TemporaryBlock; } }

	/// <summary>
	/// Uses real time, so cancel timing ignores time scale. Example: with CancelTime 0.3 and use at
	/// 10.0, cancel is allowed from just after 10.3.
	/// </summary>
	public bool Cancelable { get { return Time.realtimeSinceStartup - usedWeaponTime > this.CancelTime; } }

	/// <summary>
	/// Temporarily blocks this tool, ensuring that it will not be used even if unlocked.
	/// </summary>
	public bool TemporaryBlock { get; set; }

	public bool Unlocked { get { return isUnlocked; } }

	protected PlayerAnimator Animator { get { return Services.Player.Animator; } }

	/// <summary>
	/// Does extra initialization. Can be overridden.
	/// </summary>
	public virtual void Initialize()
	{
		// Tools start locked on every initialize, even if unlocked earlier.
		isUnlocked = false;
	}

	/// <summary>
	/// Uses the tool.
	/// </summary>
	/// <param name='toolDirection'>
	/// The direction the player is facing.
	/// </param>
	public void Use(Direction toolDirection)
	{
		// A new use replaces any running one instead of stacking; Stop is called even when the
		// handle is null, so the handle type must accept that.
		usingCoroutine.Stop();
		this.usingCoroutine = Services.CoroutineManager.StartCoroutine(Using(toolDirection), UsingFinalizer);

		this.cooldownCoroutine.Stop();
		// The cooldown restarts on every use; nothing here checks it before using.
		this.cooldownCoroutine = Services.CoroutineManager.StartCoroutine(Cooldown());
	}

	/// <summary>
	/// Coroutine for using a tool. Can be overridden for specific tools.
	/// </summary>
	/// <param name="toolDirection">
	/// The direction the player is facing.
	/// </param>
	/// <returns>
	/// The enumerator for the coroutine.
	/// </returns>
	private IEnumerator Using(Direction toolDirection)
	{
		// BeginUsing runs first so the use time is stamped before any animation change.
		this.BeginUsing(toolDirection);

		// Restarting rather than reassigning makes a repeated use replay the animation from the
		// start.
		if (this.Animator.State == this.UseAnimation)
		{
			this.Animator.Restart();
		}
		else
		{
			this.Animator.State = this.UseAnimation;
		}

		yield return this.GetUsingCoroutine(toolDirection);

		// Returning to standing is skipped while dying so the death animation is not overwritten.
		if (!Services.Player.IsDying)
		{
			this.Animator.State = PlayerAnimation.Standing;
		}

		// Cleared only after the animation wait; an early Stop leaves this to Abort or the next
		// Use.
		this.usingCoroutine = null;
	}

	/// <summary>
	/// Method called before using. Can be overridden for custom behaviour.
	/// </summary>
	/// <param name="toolDirection">
	/// The direction the tool is being used towards.
	/// </param>
	protected virtual void BeginUsing(Direction toolDirection)
	{
		// Overrides must call the base so cancel timing starts from this use.
		this.usedWeaponTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Method called when tool use has been finished. Can be overridden for custom tool behaviour.
	/// </summary>
	/// <param name="id">Handle to the usage coroutine.</param>
	protected virtual void UsingFinalizer(ICoroutineID id)
	{
		return;
	}

	/// <summary>
	/// Method to be implemented by subclasses, specifying the method that does the tool usage.
	/// </summary>
	/// <param name="toolDirection">The direction the tool is being used towards.</param>
	/// <returns>The appropriate usage coroutine.</returns>
	protected abstract IEnumerator GetUsingCoroutine(Direction toolDirection);

	/// <summary>
	/// Coroutine for the cooldown.
	/// </summary>
	/// <returns>An enumerator of the coroutine.</returns>
	private IEnumerator Cooldown()
	{
		yield return Core.Utility.Coroutines.WaitForTime(this.CooldownTime);
		this.cooldownCoroutine = null;
	}


	/// <summary>
	/// Called when this tool is aborted. Can be overridden for specific tool abort behaviours.
	/// </summary>
	protected virtual void Aborted() { }

	/// <summary>
	/// Aborts this tool.
	/// </summary>
	public void Abort()
	{
		cooldownCoroutine.Stop();
		usingCoroutine.Stop();

		// Handles are nulled explicitly because stopped coroutines never reach their own clearing
		// lines.
		cooldownCoroutine = null;
		usingCoroutine = null;

		Aborted();
	}

	/// <summary>
	/// Unlocks this tool.
	/// </summary>
	public void Unlock()
	{
		isUnlocked = true;
	}
}
