/*
 * Shows the controls for the tools the active profile has unlocked. Show stores the done callback,
 * activates the screen, toggles each tool's panel and pushes Hide onto the back-button stack.
 * Hide, reached by the back button or a click, pops it, deactivates the screen and calls the
 * callback once.
 */
using System;
using UnityEngine;

public class ControlHelpScreen : MonoBehaviour
{
	[Serializable]
	public class HelpMsg
	{
		public ETool toolType;

		public GameObject root;
	}

	public delegate void OnDoneFunc();

	[SerializeField]
	private HelpMsg[] _helpRoots;

	private OnDoneFunc onDone;

	private void Awake()
	{
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, false);
	}

	private void OnDestroy()
	{
		BackButton.PopBackAction(Hide);
	}

	/// <summary>
	/// Only the first entry whose tool matches is toggled; a tool with no entry is ignored.
	/// </summary>
	private void ActivateRoot(ETool tool, bool activate)
	{
		HelpMsg[] helpRoots = _helpRoots;
		foreach (HelpMsg helpMsg in helpRoots)
		{
			if (helpMsg.toolType == tool)
			{
				Core.Utility.Misc.SetActiveRecursively(helpMsg.root, activate);
				break;
			}
		}
	}

	public void Show(OnDoneFunc onDone)
	{
		this.onDone = onDone;
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, true);
		Profile activeProfile = Services.ProfileManager.ActiveProfile;
		// The stick panel shows only until the fire sword is unlocked, so exactly one of these two
		// appears.
		ActivateRoot(ETool.Stick, !activeProfile.FireSwordUnlocked.Value);
		ActivateRoot(ETool.FireSword, activeProfile.FireSwordUnlocked.Value);
		ActivateRoot(ETool.IceWand, activeProfile.IceWandUnlocked.Value);
		ActivateRoot(ETool.TeleportWand, activeProfile.PortalWandUnlocked.Value);
		BackButton.PushBackAction(Hide);
	}

	public void Hide()
	{
		OnDoneFunc onDone = this.onDone;
		this.onDone = null;
		BackButton.PopBackAction(Hide);
		Core.Utility.Misc.SetActiveRecursively(base.gameObject, false);
		if (onDone != null)
		{
			onDone();
		}
	}

	private void GUI_Click()
	{
		Hide();
	}
}
