/*
 * Central sound service that spawns AudioSource copies from prefabs, either parented to the world
 * camera or placed at a 2D position. Each copy is tracked in a per-AudioLayer list so a whole
 * layer can be paused and resumed at once. Delayed starts run as ID'd coroutines stored per layer
 * and paused with it, and one-shots destroy themselves after their clip length. Named cooldowns,
 * counted down in LateTick, suppress repeat plays. Initialize must run before any play or layer
 * call because it allocates every list.
 */
using System.Collections;
using Core;
using Utility = Core.Utility;
using UnityEngine;
using World.Interfaces;
using System;
using System.Collections.Generic;
using Coroutines;

public class AudioManager : MonoBehaviour, IUpdatable, IWorldObject {

	[SerializeField]
	private ReverbZoneData[] _reverbZones;

	/// <summary>
	/// Maps a zone name to the reverb prefab for its ground floor, plus optional prefabs for higher
	/// floors.
	/// </summary>
	[Serializable]
	public class ReverbZoneData {

		public string name = string.Empty;
		public AudioReverbZone zone;
		public AudioReverbZone[] additionalFloors;

		private bool HasAdditionalFloor(int index) {

			return index >= 0 && index < additionalFloors.Length && additionalFloors[index] != null;
		}

		/// <summary>
		/// Floor 0 returns zone, and floor n returns additionalFloors[n - 1] when that slot exists
		/// and is set. Anything else falls back to zone, including a negative index or a null slot,
		/// so floor 3 with a two-element array gives zone.
		/// </summary>
		public AudioReverbZone GetFloor(int index) {

			if (index == 0 || !HasAdditionalFloor(index - 1)) {
				return zone;
			}

			return additionalFloors[index - 1];
		}
	}

	/// <summary>
	/// The live reverb instance parented to the camera; ChangeReverb destroys it before creating
	/// the next one.
	/// </summary>
	private AudioReverbZone reverbZone;

	/// <summary>
	/// Indexes audioLayers and delayedAudioInLayers; _NumLayers is the array size and also the "no
	/// layer" value of currentLayer.
	/// </summary>
	public enum AudioLayer {

		World,
		Map,
		PauseMenu,
		Chest,
		Player,
		Cutscene,
		Tippsie,
		Layer7,
		Layer8,
		Layer9,

		_NumLayers,
	}

	public int UpdateOrder { get { return StartOrder; } }

	public int StartOrder { get { return Constants.StartupOrder.AudioManager; } }

	public MusicPlayer MusicPlayer { get; private set; }

	public static Transform Listener { get { return Services.WorldCamera.transform; } }

	/// <summary>
	/// Scales each new source's volume once, at creation, so sources already playing keep their
	/// volume. The setter clamps, so 1.5 becomes 1 and -0.2 becomes 0.
	/// </summary>
	private static float _soundMultiplier = 1;
	public static float SoundMultiplier {
		
		get { return _soundMultiplier; }
		set { _soundMultiplier = Mathf.Clamp(value, 0.0f, 1.0f); }
	}
	
	private static bool ListenerExists { get { return Services.WorldCamera != null; } }

	private System.Random randomGenerator;

	/// <summary>
	/// Per-layer lists of tracked sources, indexed by (int)AudioLayer; entries turn null when their
	/// GameObject is destroyed and are pruned by TakeOutTrash.
	/// </summary>
	private List<AudioSource>[] audioLayers;

	private List<ICoroutineID>[] delayedAudioInLayers;

	/// <summary>
	/// Sources that Pause stopped while they were playing; Unpause restarts only these, so a sound
	/// that had already finished is not replayed.
	/// </summary>
	private List<AudioSource> pausedSources;
	private AudioLayer currentLayer = AudioLayer._NumLayers;

	/// <summary>
	/// Per-name cooldown entry whose timer counts down in LateTick; the name is blocked while the
	/// timer is above zero, and entries stay in the list and are reused by name.
	/// </summary>
	private class Cooldown
	{
		public string name;
		public float timer;

		public Cooldown(string name, float timer)
		{
			this.name = name;
			this.timer = timer;
		}
	}

	private List<Cooldown> cooldowns;

	private void Awake() {

		Utility.Components.ShowErrorOnMultipleInstances<AudioManager>(this);

		UpdateManager.Add(this, UpdateLayer.Main);
	}

	private void OnDestroy() {

		MusicPlayer.OnDestroy();
	}

	public void Initialize() {

		audioLayers = new List<AudioSource>[(int) AudioLayer._NumLayers];

		for (int i = 0; i < audioLayers.Length; ++i) {

			audioLayers[i] = new List<AudioSource>();
		}

		delayedAudioInLayers = new List<ICoroutineID>[(int) AudioLayer._NumLayers];

		for (int i = 0; i < delayedAudioInLayers.Length; i++) {

			delayedAudioInLayers[i] = new List<ICoroutineID>();
		}

		pausedSources = new List<AudioSource>();

		randomGenerator = new System.Random();

		MusicPlayer = new MusicPlayer();
		MusicPlayer.Initialize();

		cooldowns = new List<Cooldown>(20);

		// World registration and the first reverb are deferred to Init, which runs one frame
		// later.
		StartCoroutine(Init());
	}

	private IEnumerator Init() {
		yield return null;

		Services.World.AddObject(this);
		ChangeReverb(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index);
	}

	public void Cleanup() {}

	/// <summary>
	/// Pauses the current layer and resumes the new one. Starting from _NumLayers nothing is
	/// paused, and switching to _NumLayers pauses the current layer without resuming any.
	/// </summary>
	public void SwitchLayer(AudioLayer layer) {

		if (currentLayer != AudioLayer._NumLayers) {

			Pause(currentLayer);
		}

		currentLayer = layer;

		if (currentLayer != AudioLayer._NumLayers) {

			Unpause(currentLayer);
		}
	}

	public void Pause(AudioLayer layer) {

		// Destroyed sources are pruned first so the loop below never touches a destroyed object.
		TakeOutTrash();

		foreach (AudioSource audioSource in audioLayers[(int) layer]) {

			if (audioSource.isPlaying) {

				audioSource.Pause();

				pausedSources.Add(audioSource);
			}
		}

		// Pending delayed plays on this layer stop counting down until Unpause resumes them.
		foreach (ICoroutineID self in delayedAudioInLayers[(int) layer]) {

			self.Pause();
		}
	}

	public void Unpause(AudioLayer layer) {

		TakeOutTrash();

		foreach (AudioSource audioSource in audioLayers[(int) layer]) {

			// Requiring membership in pausedSources skips sources that were never playing when the
			// layer was paused.
			if (!audioSource.isPlaying && pausedSources.Contains(audioSource)) {

				pausedSources.Remove(audioSource);
				audioSource.Play();
			}
		}

		foreach (ICoroutineID self in delayedAudioInLayers[(int) layer]) {

			self.Resume();
		}
	}

	private void TakeOutTrash() {

		for (int i = 0; i < audioLayers.Length; i++) {
			
			// Unity's overloaded == treats destroyed objects as null, so this drops sources whose
			// GameObjects were destroyed elsewhere.
			audioLayers[i].RemoveAll(item => item == null);
		}
	}

	public void Tick() {}

	public void LateTick() {

		// Only positive timers are decremented, so an expired timer rests at or just below zero
		// until PutInCooldown resets it.
		foreach (Cooldown cooldown in cooldowns) {

			if (cooldown.timer > 0) {
				cooldown.timer -= Constants.Elapsed;
			}
		}
	}

	/// <summary>
	/// Routes every play: it registers the source in its layer, then either plays now or starts a
	/// coroutine whose ID is stored per layer so Pause and Unpause can reach it.
	/// </summary>
	private void DelayPlay(AudioSource audioSource, float delay, bool autoDestroy = false, AudioLayer audioLayer = 0) {

		// Instant plays aren't added to delayedAudioInLayers, but their sources are tracked in
		// audioLayers so layer Pause and Unpause affect them.
		if (delay == 0) {

			audioLayers[(int) audioLayer].Add(audioSource);
			InstantPlay(audioSource, autoDestroy, audioLayer);
		}
		else {

			ICoroutineID self = Services.CoroutineManager.CreateID();

			// Passing the ID into DelayedPlay lets the coroutine remove its own entry from
			// delayedAudioInLayers when it finishes.
			Services.CoroutineManager.EnterID(self, DelayedPlay(audioSource, delay, autoDestroy, self, audioLayer), null, CoroutineLayer.Dependent);

			delayedAudioInLayers[(int) audioLayer].Add(self);
			audioLayers[(int) audioLayer].Add(audioSource);
		}
	}

	private void InstantPlay(AudioSource audioSource, bool autoDestroy, AudioLayer audioLayer = 0) {

		audioSource.Play();

		if (autoDestroy) {

			Services.CoroutineManager.StartCoroutine(DelayedDestroy(audioSource, audioLayer), null, CoroutineLayer.Dependent);
		}
	}

	/// <summary>
	/// Counts delay down by Constants.Elapsed each frame and then plays; 0.5 s at 1/60 s per frame
	/// takes about 30 frames. A negative delay skips the wait.
	/// </summary>
	private IEnumerator DelayedPlay(AudioSource audioSource, float delay, bool autoDestroy, ICoroutineID self, AudioLayer audioLayer = 0) {

		float counter = delay;

		while (counter > 0.0f) {

			counter -= Constants.Elapsed;

			yield return null;
		}

		audioSource.Play();

		if (autoDestroy) {

			yield return DelayedDestroy(audioSource, audioLayer);
		}

		// The ID stays registered until playback has started and, with autoDestroy, until the
		// destroy step returns.
		delayedAudioInLayers[(int) audioLayer].Remove(self);
	}

	/// <summary>
	/// Waits the clip's length in Constants.Elapsed steps plus one more frame, then untracks the
	/// source and destroys its GameObject if it still exists.
	/// </summary>
	private IEnumerator DelayedDestroy(AudioSource audioSource, AudioLayer audioLayer = 0) {

		float counter = audioSource.clip.length;

		while (counter > 0.0f) {

			counter -= Constants.Elapsed;

			yield return null;
		}

		yield return null;

		audioLayers[(int) audioLayer].Remove(audioSource);

		// The source may already have been destroyed during the wait.
		if (audioSource != null) {

			Destroy(audioSource.gameObject);
		}
	}

	/// <summary>
	/// Music sources survive scene loads and sit at the listener's position. They are not added to
	/// any layer, so SwitchLayer and Pause leave them alone.
	/// </summary>
	public AudioSource CreateMusicSource(AudioClip clip) {

		GameObject musicSource = new GameObject("bg_" + clip.name);

		DontDestroyOnLoad(musicSource);
        
		AudioSource music = musicSource.AddComponent<AudioSource>();
		music.clip = clip;

		if (ListenerExists) {

			music.transform.parent = Listener;
			music.transform.localPosition = Vector3.zero;
		}
		else {

			Debug.Log("Created a music source without a listener in the scene.");
		}

		return music;
	}

	/// <summary>
	/// Non-positional one-shot: the copy follows the camera, never loops, and plays through
	/// DelayPlay with autoDestroy before the named cooldown starts. While name is in cooldown
	/// nothing is created.
	/// </summary>
	public void PlayOneShot(AudioSource prefab, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (!IsInCooldown(name)) {

			AudioSource audio = (AudioSource) Instantiate(prefab);
			audio.name = prefab.name;
			audio.gameObject.transform.parent = Listener;
			audio.gameObject.transform.localPosition = Vector3.zero;
        
			audio.loop = false;
			audio.volume = audio.volume * SoundMultiplier;

			DelayPlay(audio, delay, true, audioLayer);

			PutInCooldown(name, cooldown);
		}
	}

	/// <summary>
	/// Positional variant: the copy is placed with ToAudioPosition and not parented, so it stays
	/// where it was played.
	/// </summary>
	public void PlayOneShot(AudioSource prefab, Vector2 unityPosition, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (!IsInCooldown(name)) {

			AudioSource audio = (AudioSource) Instantiate(prefab);
			audio.name = prefab.name;
			audio.transform.position = ToAudioPosition(unityPosition);
        
			audio.loop = false;
			audio.volume = audio.volume * SoundMultiplier;

			DelayPlay(audio, delay, true, audioLayer);

			PutInCooldown(name, cooldown);
		}
	}

	public void PlayOneShot(AudioSource[] prefab, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (prefab == null || prefab.Length == 0) {
			Debug.Log("Trying to play sound that doesn't exist.");
			return;
		}

		// System.Random.Next() is never negative, so the modulo always gives a valid index, for
		// example 0 to 2 for three variants.
		PlayOneShot(prefab[randomGenerator.Next() % prefab.Length], audioLayer, delay, name, cooldown);
	}

	public void PlayOneShot(AudioSource[] prefab, Vector2 unityPosition, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (prefab == null || prefab.Length == 0) {
			Debug.Log("Trying to play sound that doesn't exist.");
			return;
		}

		PlayOneShot(prefab[randomGenerator.Next() % prefab.Length], unityPosition, audioLayer, delay, name, cooldown);
	}

	/// <summary>
	/// Picks a random variant but steps past index ignore, wrapping to 0, so the same variant is
	/// not chosen twice in a row; played reports the pick. With three prefabs and ignore 2, a roll
	/// of 2 becomes 0, and with one prefab the pick stays 0.
	/// </summary>
	public void PlayOneShot(AudioSource[] prefab, out int played, int ignore, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		played = 0;
		int pickedOne = randomGenerator.Next() % prefab.Length;

		if (pickedOne == ignore) {

			if (++pickedOne >= prefab.Length) {

				pickedOne = 0;
			}
		}

		played = pickedOne;

		PlayOneShot(prefab[pickedOne], audioLayer, delay, name, cooldown);
	}

	/// <summary>
	/// Works like PlayOneShot but keeps the prefab's loop setting and never auto-destroys. The
	/// caller owns the returned source, and the result is null while name is in cooldown.
	/// </summary>
	public AudioSource Play(AudioSource prefab, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (!IsInCooldown(name)) {
			AudioSource audio = (AudioSource) Instantiate(prefab);
			audio.name = prefab.name;
			audio.gameObject.transform.parent = Listener;
			audio.gameObject.transform.localPosition = Vector3.zero;

			audio.volume = audio.volume * SoundMultiplier;

			DelayPlay(audio, delay, false, audioLayer);
			PutInCooldown(name, cooldown);

			return audio;
		}

		return null;
	}

	public AudioSource Play(AudioSource prefab, Vector2 unityPosition, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (!IsInCooldown(name)) {
			AudioSource audio = (AudioSource) Instantiate(prefab);
			audio.name = prefab.name;
			audio.transform.position = ToAudioPosition(unityPosition);

			audio.volume = audio.volume * SoundMultiplier;

			DelayPlay(audio, delay, false, audioLayer);
			PutInCooldown(name, cooldown);

			return audio;
		}

		return null;
	}

	public AudioSource Play(AudioSource[] prefab, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		// An empty array logs and plays nothing.
		if (prefab.Length == 0) {
			Debug.Log("Trying to play sound that doesn't exist.");
			return null;
		}

		return Play(prefab[randomGenerator.Next() % prefab.Length], audioLayer, delay, name, cooldown);
	}

	public AudioSource Play(AudioSource[] prefab, Vector2 unityPosition, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		if (prefab.Length == 0) {
			Debug.Log("Trying to play sound that doesn't exist.");
			return null;
		}

		return Play(prefab[randomGenerator.Next() % prefab.Length], unityPosition, audioLayer, delay, name, cooldown);
	}

	/// <summary>
	/// Uses the same ignore stepping as the PlayOneShot overload; with four prefabs and ignore 3, a
	/// roll of 3 plays index 0.
	/// </summary>
	public AudioSource Play(AudioSource[] prefab, out int played, int ignore, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		played = 0;
		int pickedOne = randomGenerator.Next() % prefab.Length;

		if (pickedOne == ignore) {
			
			if (++pickedOne >= prefab.Length) {
				
				pickedOne = 0;
			}
		}

		played = pickedOne;

		return Play(prefab[pickedOne], audioLayer, delay, name, cooldown);
	}

	public AudioSource Play(AudioSource[] prefab, out int played, Vector2 unityPosition, int ignore, AudioLayer audioLayer = 0, float delay = 0, string name = null, float cooldown = 0.0f) {

		played = 0;
		int pickedOne = randomGenerator.Next() % prefab.Length;

		if (pickedOne == ignore) {

			if (++pickedOne >= prefab.Length) {

				pickedOne = 0;
			}
		}

		played = pickedOne;

		return Play(prefab[pickedOne], unityPosition, audioLayer, delay, name, cooldown);
	}

	/// <summary>
	/// Keeps x and y and copies the listener's z, so distance depends only on the 2D offset: (3, 4)
	/// with the camera at z -10 becomes (3, 4, -10). Without a camera, z stays 0.
	/// </summary>
	public static Vector3 ToAudioPosition(Vector2 unityPosition) {

		Vector3 audioPosition = unityPosition;

		if (ListenerExists) {
			audioPosition.z = Listener.position.z;
		}

		return audioPosition;
	}

	/// <summary>
	/// Moves an existing transform onto the listener's z plane, keeping x and y.
	/// </summary>
	public static void SetDepth(Transform transform) {

		Vector3 position = transform.position;

		if (ListenerExists) {
			position.z = Listener.position.z;
		}
		transform.position = position;
	}

	/// <summary>
	/// A null name is never in cooldown, so unnamed sounds are never throttled.
	/// </summary>
	private bool IsInCooldown(string name) {

		if (name == null) {
			return false;
		}

		Cooldown cooldown = GetCooldown(name);
		return cooldown != null && cooldown.timer > 0;
	}

	private Cooldown GetCooldown(string name) {

		foreach (Cooldown c in cooldowns) {
			if (c.name == name) {
				return c;
			}
		}

		return null;

	}

	/// <summary>
	/// Null names and zero times are ignored, so a zero cooldown leaves any running timer
	/// untouched. Otherwise the matching entry's timer is reset, or a new entry is added.
	/// </summary>
	private void PutInCooldown(string name, float time) {

		if (name == null || time == 0) {
			return;
		}

		Cooldown cooldown = GetCooldown(name);
		if (cooldown == null) {

			cooldown = new Cooldown(name, time);
			cooldowns.Add(cooldown);
		}

		else {
			cooldown.timer = time;
		}
	}


	#region IWorldObject

	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {

	}

	public void PreRoomTransitionTick(float f) {

	}

	public void PreRoomTransitionEnd() {

	}

	public void RoomTransitionBegin(ITransportationObject triggeredObject) {

		TakeOutTrash();
	}

	public void RoomTransitionTick(float f) {

	}

	public void RoomTransitionEnd() {

	}

	/// <summary>
	/// When restartingRoom is true the current reverb is kept; otherwise the reverb follows the
	/// target room's zone and floor.
	/// </summary>
	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {

		TakeOutTrash();

		if (!restartingRoom) {
		
			ChangeReverb(triggeredObject.Target.RoomID.Data.Floor.Zone.Name, triggeredObject.Target.RoomID.Data.Floor.Index);
		}
	}

	public void ZoneTransitionFadeOutTick(float f) {

	}

	public void ZoneTransitionFadeOutEnd() {

	}

	public void ZoneTransitionFadeInBegin() {

	}

	public void ZoneTransitionFadeInTick(float f) {

	}

	public void ZoneTransitionEnd() {

	}

	#endregion

	/// <summary>
	/// Takes the floor prefab from the first entry whose name matches zoneName, ignoring case. With
	/// no match or no prefab, a message is logged and the current reverb stays. Otherwise the old
	/// instance is destroyed and a fresh copy is attached to the camera at its origin.
	/// </summary>
	private void ChangeReverb(string zoneName, int floorIndex) {

		AudioReverbZone newZone = null;
		foreach (ReverbZoneData data in _reverbZones) {

			if (data.name.Equals(zoneName, StringComparison.OrdinalIgnoreCase)) {
				
				newZone = data.GetFloor(floorIndex);

				break;
			}
		}

		if (newZone == null) {

			Debug.Log("No Reverb Zone for: " + zoneName);
			return;
		}

		if (reverbZone != null) {

			Destroy(reverbZone.gameObject);
		}

		reverbZone = Instantiate(newZone) as AudioReverbZone;
		reverbZone.gameObject.transform.parent = Services.WorldCamera.transform;
		reverbZone.gameObject.transform.localPosition = Vector3.zero;
	}
}
