/*
 * Exposes its serialized menu sounds through static properties set in Awake, so any code can call
 * the static Play, which spawns a copy at the camera and destroys it 0.3 seconds later.
 */
using UnityEngine;

public class MenuSounds : MonoBehaviour {

	[SerializeField]
	private AudioSource _backSound;

	[SerializeField]
	private AudioSource _browseSound;

	[SerializeField]
	private AudioSource _progressSound;

	public static AudioSource BackSound {
		
		get;
		private set;
	}

	public static AudioSource BrowseSound {

		get;
		private set;
	}

	public static AudioSource ProgressSound {

		get;
		private set;
	}

	private void Awake() {

		BackSound = _backSound;
		BrowseSound = _browseSound;
		ProgressSound = _progressSound;
	}

	public static void Play(AudioSource src, Camera cam) {

		AudioSource playSound = Instantiate(src, cam.transform.position, Quaternion.identity) as AudioSource;
		Destroy(playSound.gameObject, 0.3f);
	}
}
