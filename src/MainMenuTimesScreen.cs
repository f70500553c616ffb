/*
 * Menu screen that shows the current global profile's four fastest completion times, each written
 * into its own TextMesh when the layer begins.
 */
using UnityEngine;
using System;

public class MainMenuTimesScreen : MainMenuLayer {

	[SerializeField]
	private TextMesh _all;

	[SerializeField]
	private TextMesh _firePortal;

	[SerializeField]
	private TextMesh _fireIce;

	[SerializeField]
	private TextMesh _portalIce;

	/// <summary>
	/// Non-positive times show a dash placeholder. Otherwise hours, minutes, seconds and hundredths
	/// are zero-padded, so 3725.5 s gives 01:02:05.50, and a days field is prepended once the time
	/// reaches a full day.
	/// </summary>
	private void SetTime(TextMesh textMesh, float time) {

		if (time > 0) {

		    TimeSpan ts = TimeSpan.FromSeconds(time);

			if (ts.Days > 0) {
				textMesh.text = string.Format("{0}d:{1}:{2}:{3}.{4}", ts.Days.ToString("00"), ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"), (ts.Milliseconds / 10).ToString("00"));
			}
			else {
				textMesh.text = string.Format("{0}:{1}:{2}.{3}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"), (ts.Milliseconds / 10).ToString("00"));
			}
		}
		else {

			textMesh.text = "--:--:--.--";
		}
	}

	public override void Begin(MainMenuController controller) {

		base.Begin(controller);
		Activate(controller.GetCurrentGlobalProfile());
	}

	private void Activate(GlobalProfile profile) {

		SetTime(_all,		 	profile.FastestAllItems);
		SetTime(_firePortal,	profile.FastestFirePortal);
		SetTime(_fireIce,	 	profile.FastestFireIce);
		SetTime(_portalIce,	 	profile.FastestPortalIce);
	}

	private void Deactivate() {

		Core.Utility.Misc.SetActiveRecursively(gameObject, false);
	}
}
