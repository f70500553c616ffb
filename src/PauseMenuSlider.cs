/*
 * Places this object between _left and _right every frame according to the current music, sound or
 * d-pad scale setting, read directly so it follows any change.
 */
using UnityEngine;
using Core.Utility;

public class PauseMenuSlider : PauseMenuObject {
	public enum Type {
		Music,
		Sound,
		DPadScale
	}

	[SerializeField]
	private Type _type;

	[SerializeField]
	private Vector3 _left = Vector3.zero;

	[SerializeField]
	private Vector3 _right = Vector3.zero;

	public float value {
		get {
			switch(_type) {
			case Type.Music:	return MusicPlayer.MusicMultiplier;
			case Type.Sound:	return AudioManager.SoundMultiplier;
			case Type.DPadScale: return Services.ProfileManager.GlobalProfile.DPadScale;
			}
			// -1 is returned only for a type outside the three cases.
			return -1f;
		}
	}

	void Awake() {
	}

	void Update() {
		transform.localPosition = Misc.LinearStep(_left, _right, value);
	}
}
