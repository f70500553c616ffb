/*
 * Save-slot screen: each time it begins, CheckSaves quick-reads the three profiles. It then
 * toggles each slot displayer's children by name to show items, hearts, whether the save exists
 * and its play time. A slot whose check throws is shown from an empty default SaveFileCheck.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SelectSaveLayer : MainMenuLayer {

	[SerializeField]
	private GameObject[] saveFileDisplayers;

	/// <summary>
	/// Summary assigned by FastCheck; a default instance reads as no save, no items, zero hearts
	/// and zero time.
	/// </summary>
	public class SaveFileCheck {

		public bool isLoaded = false;

		public bool Exists;
		public bool Fire;
		public bool Portal;
		public bool Ice;

		public int NumHearts;
		public float Time;

		public bool HasGallery;

		public List<int> ownedCards = new List<int>();

		public override string ToString() {
			
			return string.Format("isLoaded:{0}  Exists:{1}  Fire:{2}  Portal:{3}  Ice:{4}  NumHearts:{5}  Time:{6}", isLoaded, Exists, Fire, Portal, Ice, NumHearts, Time);
		}
	}

	private SaveFileCheck[] saveFileCheck = new SaveFileCheck[3];

	public override void Begin(MainMenuController controller) {

		base.Begin(controller);

		CheckSaves();
	}

	public void CheckSaves() {

		saveFileCheck = new SaveFileCheck[3];

		ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();

        // Slots 0 to 2 map to profile numbers 1 to 3, and saveFileDisplayers needs an entry for
        // each slot.
        for (int i = 0; i < 3; ++i) {

            try {
                profileManager.ProFileInterface.FastCheck(new Profile(i + 1, profileManager.GlobalProfile), out saveFileCheck[i]);
            }
            catch (Exception e) {
                Debug.LogWarning("Couldn't fast check save file for some reason!\n" + e.Message + "\n" + e.StackTrace);
                saveFileCheck[i] = new SaveFileCheck();
            }

			for (int j = 0; j < saveFileDisplayers[i].transform.childCount; j++) {

				Transform child = saveFileDisplayers[i].transform.GetChild(j);

				// Children are matched by exact name, and any others are left as they are. Heart k
				// shows when NumHearts is at least k, so two hearts show Heart1 and Heart2.
				switch (child.gameObject.name) {

					case "Fire":
						child.gameObject.SetActiveRecursively(saveFileCheck[i].Fire);
						break;

					case "Portal":
						child.gameObject.SetActiveRecursively(saveFileCheck[i].Portal);
						break;

					case "Ice":
						child.gameObject.SetActiveRecursively(saveFileCheck[i].Ice);
						break;

					case "Heart1":
						child.gameObject.SetActiveRecursively((saveFileCheck[i].NumHearts >= 1));
						break;

					case "Heart2":
						child.gameObject.SetActiveRecursively((saveFileCheck[i].NumHearts >= 2));
						break;

					case "Heart3":
						child.gameObject.SetActiveRecursively((saveFileCheck[i].NumHearts >= 3));
						break;

					case "Heart4":
						child.gameObject.SetActiveRecursively((saveFileCheck[i].NumHearts >= 4));
						break;

					case "Ittle":
						child.gameObject.SetActiveRecursively(saveFileCheck[i].Exists);
						break;

					case "Time":
						child.gameObject.SetActiveRecursively(saveFileCheck[i].Exists);

						TimeSpan ts = TimeSpan.FromSeconds(saveFileCheck[i].Time);
						
						// Past a day the text is unpadded and drops seconds, so 90061 s gives
						// 1d:1:1; otherwise it shows zero-padded hours, minutes and seconds.
						if (ts.Days > 0) {
							
							child.GetComponent<TextMesh>().text = string.Format("{0}d:{1}:{2}", ts.Days, ts.Hours, ts.Minutes);
						}
						else {

							child.GetComponent<TextMesh>().text = string.Format("{0}:{1}:{2}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
						}
						
						break;
				}
			}
		}
	}
}
