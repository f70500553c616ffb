/*
 * Moves the 2D world camera: it follows the player, keeps the view inside the active room, runs
 * scripted camera moves, applies a decaying shake and snaps every position to a fixed grid. It
 * registers with UpdateManager when it wakes, and Initialize places it and keeps it detached until
 * a Player is assigned. While attached, LateTick moves it each frame. Cutscene coroutines and room
 * transitions set IsDetached to stop that following and clear it when they finish. The
 * bossCutscene and moveCutscene handles, together with the preparing flag, are what IsInCutscene
 * reports.
 */
using UnityEngine;
using System.Collections;
using System;
using Coroutines;
using Core;
using Core.Utility;
using World;
using World.Interfaces;

[RequireComponent(typeof(Camera))]
public class WorldCamera : MonoBehaviour, IUpdatable, IWorldObject {

	[SerializeField]
	private HUDCamera _hudCamera;
	[SerializeField]
	private Curtains _curtains;
	[SerializeField]
	private InfoScreen _infoScreen;
	[SerializeField]
	private MeshRenderer _topLayerPlane;
	
	/// <summary>
	/// Current random offset, added to every position passed to SetPosition(Vector2); it is zero
	/// when no shake is active.
	/// </summary>
	private Vector3 shake = Vector3.zero;
	
	private Vector2 transitionBeginPosition;
	private Vector2 transitionEndPosition;
	
	private ICoroutineID bossCutscene;
	private ICoroutineID moveCutscene;
	
	private Player player;
	private bool preparingCutscene;
	
	/// <summary>
	/// Counts ticks so the shake is only updated once every ShakeFrequency ticks.
	/// </summary>
	private int shakeFrequencyCounter;
	private float shakeStrength;
	/// <summary>
	/// How much shakeStrength drops per unit of Constants.Elapsed at each shake update.
	/// </summary>
	private float shakeNegation;
	
	/// <summary>
	/// Set after the first LateTick has hidden the top layer and run the water adjustment.
	/// </summary>
	private bool init;
	
	public Player Player { 
		// Assigning a player also reattaches the camera, so LateTick starts following it.
		set {
			player = value;
			IsDetached = false;
		}
	}
	
	public bool IsDetached {
		get;
		set;
	}
	
	public bool IsInCutscene {
		get {
			// Setting this property only changes the preparing flag. A running coroutine handle
			// still makes it read true.
			return preparingCutscene || bossCutscene != null || moveCutscene != null;
		}
		set {
			preparingCutscene = value;
		}
	}
	
	public Camera Camera {
		get {
			return camera;
		}
	}

	public Curtains Curtains {
		get {
			return _curtains;
		}
	}

	public InfoScreen InfoScreen {
		get {
			return _infoScreen;
		}
	}

	public MeshRenderer TopLayer {
		get {
			return _topLayerPlane;
		}
	}
	
	public float WidthInTiles {
		get;
		private set;
	}
	
	public float HeightInTiles {
		get {
			return 7.5f;
		}
	}
	
	public float Depth {
		get {
			// Places the camera beyond the deepest 2D layer, with twice the near clip distance as
			// margin, so every layer stays in front of it.
			return Position2D.MaxDepth + camera.nearClipPlane * 2;
		}
	}
	
	public int UpdateOrder {
		get {
			return Constants.UpdateOrder.WorldCamera;
		}
	}

	public int StartOrder {
		get {
			return Constants.StartupOrder.WorldCamera;
		}
	}

	public Vector2 Position {
		get {
			return Position2D.FromVector3(transform.position);
		}
	}
	
	void Awake() {
		UpdateManager.Add(this);
	}
	
	void Start() {
		_curtains.SetPosition(camera);
	}
	
	public void Initialize() {
		// The camera starts at the world origin. It stays detached until a Player is set, because
		// LateTick reads player only while attached.
		transform.position = Position2D.ToVector3(Vector2.zero, Depth);
		
		_hudCamera.AspectRatioChanged += AspectRatioChanged;
		// Calls the handler once right away, so WidthInTiles is valid before any aspect change is
		// raised.
		AspectRatioChanged(_hudCamera);
		IsDetached = true;
		Services.World.AddObject(this);
	}

	public void SetPosition(Vector2 targetPosition, IRoomID targetRoom) {
		SetPosition(CalculateCameraPosition(targetPosition, targetRoom));
	}

	private void AspectRatioChanged(HUDCamera obj) {
		WidthInTiles = HeightInTiles * camera.aspect;
	}
	
	public void Cleanup() { }

	public void Tick() {
		// The counter is reset whenever it reaches ShakeFrequency, so the shake changes at a lower
		// rate than the tick rate.
		if ((++shakeFrequencyCounter) % Constants.CameraEffects.ShakeFrequency == 0) {
			if (shake != Vector3.zero && shakeStrength > 0) {
				shakeStrength -= shakeNegation * Constants.Elapsed;
				
				// Once strength reaches zero, the offset is cleared, and the easing line below
				// keeps it at zero because the random term is scaled by zero.
				if (shakeStrength <= 0) {
					shakeStrength = 0;
					shake = Vector3.zero;
				}
				
				// Moves the offset halfway toward a new random point scaled by the current
				// strength. For example, offset 0.4 and target 0 gives 0.2.
				shake = shake + (UnityEngine.Random.insideUnitSphere * shakeStrength - shake) * 0.5f;
			}
			shakeFrequencyCounter = 0;
		}
	}

	public void Impact(float strength, float negation) {
		// A new impact replaces any current shake rather than adding to it.
		shakeStrength = strength;
		shakeNegation = negation;
		
		shake = UnityEngine.Random.insideUnitSphere * shakeStrength;
	}
	
	private bool IsPointWithin(int px, int py, Point topLeft, Point bottomRight) {
		// Top-left is inclusive and bottom-right is exclusive, so a point at bottomRight.X is
		// outside.
		return px >= topLeft.X && px < bottomRight.X && py >= topLeft.Y && py < bottomRight.Y;
	}
	
	//Moved not to use MonoBehavior's late update to maintain proper update order
	public void LateTick() {
		// Runs once on the first LateTick, after the world has set up its active room.
		if (!init) {
			ChangeTopLayer();
			SpecialCaseForWaterEffect();
			init = true;
		}
		
		if (!IsDetached) {
			// Follows the player plus the follow offset, clamped to the active room by
			// CalculateCameraPosition.
			SetPosition(player.Position + Constants.Camera.PlayerFollowOffset, Services.World.ActiveRoomID);
		}
	}
	
	public void MoveCameraTo(Vector3 position, float time) {
		// The camera stays detached after this move ends. ReturnFromCutscene is what reattaches
		// it.
		IsDetached = true;
		moveCutscene = Services.CoroutineManager.StartCoroutine(CameraMovementTo(position, time));
		player.Animator.State = PlayerAnimation.Standing;
	}

	public IEnumerator CameraMovementTo(Vector3? position = null, float time = 1.0f) {
		if (position.HasValue) {
			// The start is clamped to the room like normal following. The target is clamped on
			// each frame by the SetPosition overload that takes a room.
			Vector2 startPosition = CalculateCameraPosition(player.Position + Constants.Camera.PlayerFollowOffset, Services.World.ActiveRoomID);
			Vector2 targetPosition = (Vector2)position.Value + Constants.Camera.PlayerFollowOffset;
			
			// Moves of 0.05 or less are skipped, and the handle is cleared at once.
			if ((startPosition - targetPosition).magnitude > 0.05f) {
				float t = 0;
				while (t < time) {
					SetPosition(Misc.SmoothStep(startPosition, targetPosition, t / time), Services.World.ActiveRoomID);
					yield return null;
					t += Constants.Elapsed;
				}
			}
		}
		
		moveCutscene = null;
		yield return null;
	}
	
	public void BossIntroCutscene(IBoss boss) {
		CancelAllBossCutscenes();
		IsDetached = true;
		bossCutscene = Services.CoroutineManager.StartCoroutine(BossIntroCameraMovement(boss));
		player.Animator.State = PlayerAnimation.Standing;
	}

	public void CancelAllBossCutscenes() {
		// The field is cleared before Stop, so it is already null while the coroutine is stopped.
		ICoroutineID id = bossCutscene;
		bossCutscene = null;
		
		if (id != null) {
			id.Stop();
		}
	}

	private IEnumerator BossIntroCameraMovement(IBoss boss) {
		Vector2 startPosition = CalculateCameraPosition(player.Position + Constants.Camera.PlayerFollowOffset, Services.World.ActiveRoomID);
		Vector2 targetPosition = boss.CameraPosition + Constants.Camera.PlayerFollowOffset;
		
		//Go to boss position
		{
			float t = 0;
			while (t < 2.0f) {
				SetPosition(Misc.SmoothStep(startPosition, targetPosition, t / 2.0f), Services.World.ActiveRoomID);
				yield return null;
				t += Constants.Elapsed;
			}
		}
		
		SetPosition(targetPosition, Services.World.ActiveRoomID);
		
		//Wait until boss tells they are finished
		while (!boss.IntroCutsceneDone) {
			// The target is set again on every frame so the shake offset keeps being applied while
			// the boss plays its intro.
			SetPosition(targetPosition, Services.World.ActiveRoomID);
			yield return null;
		}
		
		//Return to player location
		{
			float t = 0;
			while (t < 1.0f) {
				SetPosition(Misc.SmoothStep(targetPosition, startPosition, t / 1.0f), Services.World.ActiveRoomID);
				yield return null;
				t += Constants.Elapsed;
			}
		}
		
		SetPosition(startPosition, Services.World.ActiveRoomID);
		yield return null;
		
		//Set up player
		IsDetached = false;
		
		//Clean cutscene
		bossCutscene = null;
	}

	public void BossDeathCutscene(IBoss boss) {
		CancelAllBossCutscenes();
		IsDetached = true;
		bossCutscene = Services.CoroutineManager.StartCoroutine(BossDeathCameraMovement(boss));
		player.Animator.State = PlayerAnimation.Standing;
	}
	
	private IEnumerator BossDeathCameraMovement(IBoss boss) {
		Vector2 startPosition = CalculateCameraPosition(player.Position + Constants.Camera.PlayerFollowOffset, Services.World.ActiveRoomID);
		Vector2 targetPosition = boss.CameraPosition + Constants.Camera.PlayerFollowOffset;
		
		float time = 1.0f;
		
		//Go to boss position
		{
			float t = 0;
			while (t < time) {
				SetPosition(Misc.SmoothStep(startPosition, targetPosition, t / time), Services.World.ActiveRoomID);
				yield return null;
				t += Constants.Elapsed;
			}
		}
		
		SetPosition(targetPosition, Services.World.ActiveRoomID);
		// The boss is told the camera has arrived, and then the camera waits one second on the
		// BossDefeatCutscene update layer.
		boss.OnDeathCameraArrived();
		
		//Wait until cutscene done
		yield return Core.Utility.Coroutines.WaitForTime(1.0f, Constants.UpdateLayer.BossDefeatCutscene);
		
		//Let boss make defeat cutscene
		boss.OnDeathCameraMovementDone();
		// Polls once per frame until the boss reports that its death animation has finished.
		while (boss.DeathAnimationIsRunning) {
			yield return null;
		}
		
		yield return Core.Utility.Coroutines.WaitForTime(0.33f, Constants.UpdateLayer.BossDefeatCutscene);
		
		//Return to player location
		time = 0.5f;
		{
			float t = 0;
			while (t < time) {
				SetPosition(Misc.SmoothStep(targetPosition, startPosition, t / time), Services.World.ActiveRoomID);
				yield return null;
				t += Constants.Elapsed;
			}
		}
		
		SetPosition(startPosition, Services.World.ActiveRoomID);
		yield return null;
		
		//Set up player
		IsDetached = false;
		
		//Clean cutscene
		bossCutscene = null;
	}
	
	public void ReturnFromCutscene(float time = 2.0f, returnFunc func = null) {
		IsDetached = true;
		// Runs on the Cutscene coroutine layer.
		moveCutscene = Services.CoroutineManager.StartCoroutine(ReturnCameraMovement(time, func), null, CoroutineLayer.Cutscene);
	}

	public delegate void returnFunc();
	
	private IEnumerator ReturnCameraMovement(float time, returnFunc func) {
		Vector2 startPosition = Position2D.FromVector3(transform.position);
		
		for (float t = 0; t < 1.0f; t += Constants.Elapsed) {
			// The target is recomputed on each frame, so the camera tracks a player who moves
			// during the return.
			Vector2 playerPosition = CalculateCameraPosition(player.Position + Constants.Camera.PlayerFollowOffset, Services.World.ActiveRoomID);
			SetPosition(Misc.SmoothStep(startPosition, playerPosition, t / 1.0f), Services.World.ActiveRoomID);
			// Stops early when the starting point was already within 0.05 of the player's camera
			// position.
			if ((startPosition - playerPosition).magnitude < 0.05f) {
				break;
			}
			yield return null;
		}
		
		if (func != null) {
			// The callback runs before following resumes.
			func();
		}
		IsDetached = false;
		moveCutscene = null;
	}
	
	private Vector2 CalculateCameraPosition(Vector2 position, IRoomID room) {
		// The room's world-space rectangle runs from its index position (min) to min plus its
		// width and height.
		Vector2 min = Core.Utility.Position.ToWorldPositionFromRoom(room.Data.Index);
		Vector2 max = min + new Vector2(room.Data.Width, room.Data.Height);
		
		float topBottomDistanceFromCenter = HeightInTiles / 2;
		float leftRightDistanceFromCenter = topBottomDistanceFromCenter * camera.aspect;
		
		// Keeps the view edges inside the room: the centre is clamped half a view width and half a
		// view height in from the room bounds. For a room narrower or shorter than the view, the
		// camera is centred on the room along that axis.
		// For example, a 10-tile room at aspect 16/9 gives a half width of about 6.67.
		float x = (max.x - min.x < leftRightDistanceFromCenter * 2) ? (min.x + max.x) / 2 : Mathf.Clamp(position.x, min.x + leftRightDistanceFromCenter, max.x - leftRightDistanceFromCenter);
		// For example, with a height of 7.5 the half height is 3.75. A room 6 tiles tall is
		// centred, and a 12-tile room from y = 0 clamps y to between 3.75 and 8.25.
		float y = (max.y - min.y < topBottomDistanceFromCenter * 2) ? (min.y + max.y) / 2 : Mathf.Clamp(position.y, min.y + topBottomDistanceFromCenter, max.y - topBottomDistanceFromCenter);
		return new Vector2(x, y);
	}
	
	private void SetPosition(Vector2 newPosition) {
		// Shake is added before snapping, so the shaken position also lands on the grid.
		newPosition += (Vector2)shake;
		
		//Hack for fixed texture positions
		float x;
		float y;
		// Both branches floor to a multiple of the step. The editor then adds half a step, so with
		// step s a value of 2.7s becomes 2.5s in the editor and 2s elsewhere.
		if (Application.isEditor) {
			x = (float)((Math.Floor(newPosition.x / 0.010416666666666666) + 0.5) * 0.010416666666666666);
			y = (float)((Math.Floor(newPosition.y / 0.010416666666666666) + 0.5) * 0.010416666666666666);
		} else {
			x = (float)(Math.Floor(newPosition.x / 0.010416666666666666) * 0.010416666666666666);
			y = (float)(Math.Floor(newPosition.y / 0.010416666666666666) * 0.010416666666666666);
		}
		
		transform.position = Position2D.ToVector3(new Vector2(x, y), Depth);
	}

	public void RoomTransitionBegin(ITransportationObject triggeredObject) {
		IsDetached = true;
		// The start is the current, already snapped position. The end is the player's arrival
		// point in the target room, clamped to that room.
		transitionBeginPosition = Position;
		Vector2 playerPosition = player.Character.CalculatePosition(triggeredObject.Target.PlayerPosition);
		transitionEndPosition = CalculateCameraPosition(playerPosition + Constants.Camera.PlayerFollowOffset, triggeredObject.Target.RoomID);
	}

	public void RoomTransitionTick(float f) {
		// f is eased with a smooth step, which clamps it to 0 to 1. No room clamp is needed
		// because both endpoints were clamped already.
		float t = Mathf.SmoothStep(0, 1, f);
		SetPosition(Vector2.Lerp(transitionBeginPosition, transitionEndPosition, t));
	}

	public void RoomTransitionEnd() {
		SetPosition(transitionEndPosition);
		// Reattaches only after the final snap and the water adjustment for the new room.
		SpecialCaseForWaterEffect();
		IsDetached = false;
	}
	
	private void ChangeTopLayer() {
		// Hides the top-layer plane's renderer.
		TopLayer.renderer.enabled = false;
	}

	/// <summary>
	/// The camera has no work for these zone callbacks. ZoneTransitionFadeInBegin is the only zone
	/// callback here with a body.
	/// </summary>
	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {
	}

	public void ZoneTransitionFadeOutTick(float f) {
	}

	public void ZoneTransitionFadeOutEnd() {
	}

	public void ZoneTransitionFadeInBegin() {
		// Repeats the first-frame setup for the zone that has just become active.
		ChangeTopLayer();
		SpecialCaseForWaterEffect();
	}

	private void SpecialCaseForWaterEffect() {
		if (!Platform.IsOuya && Platform.Current != Platform.Platforms.ANDROID && Platform.Current != Platform.Platforms.ANDROID_AMAZON) {
			// Builds a key from the lowercased zone name and the one-based floor number. For
			// example, zone "MainPath" with floor index 0 gives "mainpath1".
			string worldDescription = Services.World.ActiveZone.Name.ToLower() + (Services.World.ActiveFloor.Index + 1);
			if (worldDescription == "mainpath1") {
				if (Services.World.ActiveRoomID.Data.Index.X == 3) {
					if (Services.World.ActiveRoomID.Data.Index.Y == 4) {
						GameObject go = GameObject.Find("FxMesh4-6");
						// The offset is added to the mesh's current position, so each call that
						// matches this room moves it again.
						go.transform.localPosition += new Vector3(0, -0.4f, 0);
					}
				}
			} else if (worldDescription == "demob1") {
				if (Services.World.ActiveRoomID.Data.Index.X == 2) {
					if (Services.World.ActiveRoomID.Data.Index.Y == 3) {
						GameObject go = GameObject.Find("FxMesh3-5");
						go.transform.localPosition += new Vector3(0, -0.4f, 0);
					}
				}
			} else if (worldDescription == "eastern1") {
				if (Services.World.ActiveRoomID.Data.Index.X == 6) {
					if (Services.World.ActiveRoomID.Data.Index.Y == 3) {
						GameObject go = GameObject.Find("FxMesh7-4");
						go.transform.localPosition += new Vector3(0.6f, 0, 0);
					}
				}
			}
		}
	}

	public void ZoneTransitionFadeInTick(float f) {
	}

	public void ZoneTransitionEnd() {
	}

	/// <summary>
	/// No camera work is done before a room transition. The work starts in RoomTransitionBegin.
	/// </summary>
	public void PreRoomTransitionBegin(ITransportationObject triggeredObject , bool restartingRoom) {
		
	}

	public void PreRoomTransitionTick(float f) {
		
	}

	public void PreRoomTransitionEnd() {
		
	}
}
