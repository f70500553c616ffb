/*
 * Shows a pause-layer map overlay for the active floor: a textured quad, a 7×7 grid of cover quads
 * over unexplored rooms, and marker sprites for the player, chests, stairs, locks and a
 * recommended room. Initialize builds the meshes and input bindings once, then Show and Hide
 * switch renderers, HUD, pausing and the back-button action together, with Show rebuilding markers
 * through ClearMap first. Tick creates pending marker sprites and maps each world position onto
 * the quad, while a coroutine pulses the player marker. Panning moves a clamped zoom camera by
 * stick, mouse drag or recentring on the player, and the transition callbacks close the map and
 * set IsLocked.
 */
using Core;
using Core.Utility;
using Coroutines;
using Input;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using World;
using World.Interfaces;

public class Map : MonoBehaviour, IUpdatable , IWorldObject
{
	[SerializeField]
	private Material _material;

	[SerializeField]
	private GameObject _border;

	[SerializeField]
	private GameObject _background;

	[SerializeField]
	private GameObject _instructions;

	[SerializeField]
	private GameObject _instructionsOuya;

	[SerializeField]
	private GameObject _instructionsKeyboard;

	[SerializeField]
	private GameObject _papers;

	[SerializeField]
	private GameObject _cards;

	[SerializeField]
	private PackedSprite _number1;

	[SerializeField]
	private PackedSprite _number2;

	[SerializeField]
	private PackedSprite _cardNumber1;

	[SerializeField]
	private PackedSprite _cardNumber2;

	[SerializeField]
	private PackedSprite _markerPrefab;

	[SerializeField]
	private AudioSource _mapShowSound;

	[SerializeField]
	private AudioSource _mapHideSound;

	[SerializeField]
	private Camera _zoomCamera;

	[SerializeField]
	private TextMesh _mapName;

	[SerializeField]
	private GameObject _zoomTouchBtn;

	[SerializeField]
	private ConfigText _mapText;

	[SerializeField]
	private Vector2 _cameraClampMin = Vector2.zero;

	[SerializeField]
	private Vector2 _cameraClampMax = Vector2.zero;

	/// <summary>
	/// Cover quads indexed [column, row], with row 0 at the bottom of the quad because Initialize
	/// places row j at local y = j × 13/17.
	/// </summary>
	private GameObject[,] hideObjects;

	/// <summary>
	/// Shared by the background and the cover material, so covered rooms take the background's
	/// colour.
	/// </summary>
	private readonly UnityEngine.Color32 defaultColor = new UnityEngine.Color32(220, 196, 146, 255);

	private Vector2 minUV;

	private Vector2 maxUV;

	private int currentFloorIndex;

	private Mesh mesh;

	private Vector2 playerUVPosition;

	/// <summary>
	/// Null until the first ClearMap; Hide and Tick iterate it, so ClearMap must run before either.
	/// </summary>
	private List<Marker> markers;

	private Marker ittleMarker;

	private Marker recommendedMarker;

	private Material hideMaterial;

	private GameObject mapObject;

	private GameObject hideObjectContainer;

	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private float speed = 0.5f;

	/// <summary>
	/// Handle for the Flash coroutine, stopped in Cleanup.
	/// </summary>
	private Coroutines.ICoroutineID flashingCoroutine;

	private Coroutines.ICoroutineID bobbingCoroutine;

	/// <summary>
	/// pressPos, prevPos, pressTime and didMove carry one mouse press across MouseInput calls so a
	/// short tap can be told apart from a drag.
	/// </summary>
	private Vector2 pressPos;

	private Vector2 prevPos;

	private float pressTime;

	private bool didMove;

	public int UpdateOrder
	{
		get
		{
			return Constants.UpdateOrder.LightMap;
		}
	}

	public int StartOrder
	{
		get
		{
			return Constants.StartupOrder.LightMap;
		}
	}

	/// <summary>
	/// True only when the quad, border and background renderers are all off; Show and Hide switch
	/// those three together.
	/// </summary>
	public bool IsHidden
	{
		get
		{
			return !this.mapObject.renderer.enabled && !this._border.renderer.enabled && !this._background.renderer.enabled;
		}
	}

	/// <summary>
	/// True while the map is shown with the zoom camera off; SwitchMode flips it and enables the
	/// zoom camera when it becomes false.
	/// </summary>
	public bool Mode
	{
		get;
		private set;
	}

	/// <summary>
	/// Tick shows the recommended marker only when Value is true, FloorIndex equals the displayed
	/// floor and both room indices are non-negative.
	/// </summary>
	public RoomVariable<bool> RecommendedDestination
	{
		get;
		set;
	}

	public bool IsLocked
	{
		get;
		set;
	}

	public void Start()
	{
		Marker.Prefab = this._markerPrefab;
		// The default has Value false and -1 indices, so the recommended marker stays hidden until
		// another value is assigned.
		this.RecommendedDestination = new RoomVariable<bool>("NULL", -1, -1, -1, false);
		this.HideComponents();
	}

	/// <summary>
	/// Removes the Hide callback so the back button keeps no delegate to a destroyed map.
	/// </summary>
	private void OnDestroy()
	{
		BackButton.PopBackAction(new BackButton.OnBackFunc(this.Hide));
	}

	/// <summary>
	/// Needs Services.Player to exist, because ClearMap reads the player's position when it builds
	/// the player marker.
	/// </summary>
	public void Initialize()
	{
		Input.Manager.Bind("MapMode", new InputCallback(this.SwitchMode), Layer.Pause);
		Input.Manager.Bind("IceWand", new InputCallback(this.HideMap), Layer.Pause);
		Input.Manager.Bind("Map", new InputCallback(this.HideMap), Layer.Pause);
		Input.Manager.BindMovement(new MovementInputCallback(this.Movement), Layer.Pause);
		Input.Manager.BindMouse(new MouseInputCallback(this.MouseInput), Layer.Pause, 5);
		Misc.SetActiveRecursively(this._zoomTouchBtn, false);
		this.mapObject = new GameObject("Map Quad");
		Map.Marker.Parent = this.mapObject.transform;
		this.mapObject.transform.parent = base.transform;
		this.mapObject.transform.localPosition = new Vector3(-0.025f, 0.008965262f, -0.01999998f);
		this.mapObject.transform.localScale = new Vector3(0.883f, 0.9f, 1f);
		// Each cover tile copies this layer below, so the quad and its covers render together.
		this.mapObject.layer = 14;
		MeshFilter meshFilter = (MeshFilter)this.mapObject.AddComponent("MeshFilter");
		MeshRenderer meshRenderer = (MeshRenderer)this.mapObject.AddComponent("MeshRenderer");
		// The quad spans width 1 and height 0.76464844, the 91/119 aspect of the 7×7 room area,
		// and PlaceMarker reads these vertices to scale marker positions.
		meshFilter.mesh = (this.mesh = new Mesh());
		meshRenderer.material = this._material;
		// renderer.material gives this renderer its own material instance; clearing its texture
		// lets the first ChangeTexture skip the unload step, and Cleanup destroys the instance.
		this.mapObject.renderer.material.mainTexture = null;
		this.mesh.vertices = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(1f, 0f, 0f),
			new Vector3(0f, 0.76464844f, 0f),
			new Vector3(1f, 0.76464844f, 0f)
		};
		this.minUV = new Vector2(0f, 0f);
		this.maxUV = new Vector2(1f, 1f);
		this.mesh.uv = new Vector2[]
		{
			new Vector2(this.minUV.x, this.minUV.y),
			new Vector2(this.maxUV.x, this.minUV.y),
			new Vector2(this.minUV.x, this.maxUV.y),
			new Vector2(this.maxUV.x, this.maxUV.y)
		};
		// Two triangles, (2,3,1) and (2,1,0), cover the four corners of the quad.
		this.mesh.triangles = new int[]
		{
			2,
			3,
			1,
			2,
			1,
			0
		};
		this._background.renderer.material.color = this.defaultColor;
		this.hideObjectContainer = new GameObject("Hide Objects");
		this.hideObjectContainer.transform.parent = this.mapObject.transform;
		this.hideObjectContainer.transform.localPosition = new Vector3(0f, 0f, -0.001f);
		// Each cover tile is 1 unit wide and 13/17 tall, so seven of them at scale 0.143 span
		// about 1.001 × 0.7655, matching the quad; the small negative z keeps them in front of it.
		this.hideObjectContainer.transform.localScale = new Vector3(0.143f, 0.143f, 0.143f);
		// One copy shared by all 49 tiles through sharedMaterial, so the tiles add no material
		// instances of their own.
		this.hideMaterial = new Material(this._material);
		this.hideMaterial.color = this.defaultColor;
		this.hideObjects = new GameObject[7, 7];
		for (int i = 0; i < 7; i++)
		{
			for (int j = 0; j < 7; j++)
			{
				GameObject gameObject = new GameObject("Room-" + i + "-" + j);
				gameObject.transform.parent = this.hideObjectContainer.transform;
				gameObject.layer = this.mapObject.layer;
				MeshFilter roomMeshFilter = gameObject.AddComponent<MeshFilter>();
				MeshRenderer roomMeshRenderer = gameObject.AddComponent<MeshRenderer>();
				roomMeshFilter.mesh = new Mesh();
				roomMeshRenderer.sharedMaterial = this.hideMaterial;
				roomMeshFilter.mesh.vertices = new Vector3[]
				{
					new Vector3(0f, 0f, 0f),
					new Vector3(1f, 0f, 0f),
					new Vector3(0f, 0.7647059f, 0f),
					new Vector3(1f, 0.7647059f, 0f)
				};
				roomMeshFilter.mesh.uv = new Vector2[]
				{
					new Vector2(0f, 0f),
					new Vector2(1f, 0f),
					new Vector2(0f, 1f),
					new Vector2(1f, 1f)
				};
				roomMeshFilter.mesh.triangles = new int[]
				{
					2,
					3,
					1,
					2,
					1,
					0
				};
				// Column i moves right by one room width, row j moves up by one room height
				// (13/17); for example tile [2,3] sits at (2, 2.294) before container scaling.
				gameObject.transform.localPosition = new Vector3((float)i * 1f, (float)j * 0.7647059f, 0f);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				this.hideObjects[i, j] = gameObject;
			}
		}
		// ClearMap must come before Hide, because Hide loops over markers, which stay null until
		// ClearMap fills them.
		this.ClearMap(null, true);
		this.Hide();
		this.ChangeTexture(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index);
		Services.World.AddObject(this);
		this.flashingCoroutine = Services.CoroutineManager.StartCoroutine(this.Flash(), null, CoroutineLayer.World);
	}

	/// <summary>
	/// Pulses the player marker's alpha while the map is visible: counter advances by 6 × elapsed
	/// and wraps at π, so sin runs from 0 up to 1 and back about once per 0.52 s, and values under
	/// 0.2 are raised to 0.2.
	/// </summary>
	private IEnumerator Flash()
	{
		float counter = 0f;
		for (;;)
		{
			// Waiting here freezes the pulse phase while the map is hidden, so it resumes where it
			// stopped.
			while (this.IsHidden)
			{
				yield return null;
			}
			counter += Constants.Elapsed * 6f;
			if (counter > Mathf.PI)
			{
				counter -= Mathf.PI;
			}
			float sinVal = Mathf.Sin(counter);
			if (sinVal < 0.2f)
			{
				sinVal = 0.2f;
			}
			this.ittleMarker.sprite.Alpha = sinVal;
			yield return null;
		}
	}

	/// <summary>
	/// Destroys the material instance and the cover material made in Initialize, stops the
	/// coroutines and unregisters from the world.
	/// </summary>
	public void Cleanup()
	{
		UnityEngine.Object.Destroy(this.mapObject.renderer.material);
		if (this.hideMaterial != null)
		{
			UnityEngine.Object.Destroy(this.hideMaterial);
		}
		this.flashingCoroutine.Stop();
		this.flashingCoroutine = null;
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		Services.World.RemoveObject(this);
	}

	/// <summary>
	/// Maps world tiles onto the inner 7×7 rooms: x runs from 17 to 136 over 119 tiles and |y| from
	/// 13 to 104 over 91 tiles, with v flipped. For example x = 75.5 and y = 59.5 give u = 58.5/119
	/// ≈ 0.49 and v = 1 − 46.5/91 ≈ 0.49, near the quad's centre.
	/// </summary>
	private void PlaceMarker(Marker marker)
	{
		float u = (marker.worldPosition.x - numTilesXInRooms) / 119f;
		float y = marker.worldPosition.y;
		float v = 1f - (Mathf.Abs(y) - numTilesYInRooms) / 91f;
		// Makes every placed marker visible; Tick hides the recommended marker afterwards when it
		// should not show.
		marker.SetVisible(true);
		float mapWidth = this.mesh.vertices[1].x - this.mesh.vertices[0].x;
		float mapHeight = this.mesh.vertices[2].y - this.mesh.vertices[0].y;
		marker.sprite.Transform.localPosition = new Vector3(u * mapWidth, v * mapHeight, 0f) + marker.Offset;
	}

	/// <summary>
	/// Runs only while the map is visible. All markers get their sprites first, so PlaceMarker and
	/// SetVisible act on created sprites.
	/// </summary>
	public void Tick()
	{
		if (this.IsHidden || Services.Player == null)
		{
			return;
		}
		foreach (Marker marker in this.markers)
		{
			marker.Tick();
		}
		foreach (Marker marker in this.markers)
		{
			this.PlaceMarker(marker);
		}
		// This block must follow the placement loop, since PlaceMarker would otherwise show the
		// recommended marker again; its new position is applied on the next Tick's placement.
		if (this.RecommendedDestination.Value && this.RecommendedDestination.FloorIndex == this.currentFloorIndex && this.RecommendedDestination.RoomX >= 0 && this.RecommendedDestination.RoomY >= 0)
		{
			// RoomX + 1 skips the outer ring of rooms and + 0.5 centres the marker in the room;
			// RoomX = 0, RoomY = 0 gives (25.5, 19.5), so u = 1/14 and v = 13/14, the centre of
			// the top-left room.
			this.recommendedMarker.worldPosition = new Vector2(((float)this.RecommendedDestination.RoomX + 1.5f) * numTilesXInRooms, ((float)this.RecommendedDestination.RoomY + 1.5f) * numTilesYInRooms);
			this.recommendedMarker.SetVisible(true);
		}
		else
		{
			this.recommendedMarker.SetVisible(false);
		}
	}

	public void LateTick()
	{
	}

	/// <summary>
	/// A press shorter than 0.25 s with no drag closes the map; a drag pans the zoom camera.
	/// </summary>
	private bool MouseInput(MouseMode mode, Vector2 P)
	{
		if (mode == MouseMode.Press)
		{
			this.prevPos = (this.pressPos = P);
			this.pressTime = Time.realtimeSinceStartup;
			this.didMove = false;
		}
		else if (mode == MouseMode.Release)
		{
			if (!this.didMove && Time.realtimeSinceStartup - this.pressTime < 0.25f)
			{
				this.Hide();
			}
		}
		else if (mode == MouseMode.Move)
		{
			if (!this.didMove)
			{
				// The drag threshold is 1/144 of the screen height, 5 pixels on a 720-pixel
				// screen.
				float dragThreshold = 0.0069444445f * Screen.height;
				if (Vector2.Distance(this.pressPos, P) > dragThreshold)
				{
					this.didMove = true;
				}
			}
			// Pans only after the pointer has moved more than 5 pixels since the last pan step,
			// and pans by the negated delta × 0.05, which MoveMap then scales by the frame time.
			if (this.didMove && Vector2.Distance(this.prevPos, P) > 5f)
			{
				Vector2 d = (P - this.prevPos) * 0.05f;
				this.MoveMap(-d);
				this.prevPos = P;
				this.didMove = true;
			}
		}
		// Returns true for every mouse mode.
		return true;
	}

	private void SwitchMode(InputAction action)
	{
		if (action == InputAction.ButtonDown)
		{
			this.Mode = !this.Mode;
			if (this.Mode)
			{
				this._zoomCamera.enabled = false;
			}
			else
			{
				this._zoomCamera.enabled = true;
			}
			// Recentres the zoom camera on the player after each switch.
			this.TrackIttle();
		}
	}

	/// <summary>
	/// Acts as a ButtonDown on the map-mode input.
	/// </summary>
	private void GUI_Zoom()
	{
		this.SwitchMode(InputAction.ButtonDown);
	}

	private void HideMap(InputAction action)
	{
		if (action == InputAction.ButtonDown)
		{
			this.Hide();
		}
	}

	/// <summary>
	/// Each axis is handled separately by sign, so a diagonal pans on both; a positive y calls
	/// MapDown, which moves the camera by −up.
	/// </summary>
	public void Movement(Vector2 direction, float strength)
	{
		if (direction.x > 0f)
		{
			this.MapRight();
		}
		if (direction.x < 0f)
		{
			this.MapLeft();
		}
		if (direction.y > 0f)
		{
			this.MapDown();
		}
		if (direction.y < 0f)
		{
			this.MapUp();
		}
	}

	/// <summary>
	/// Steps the zoom camera by D × Constants.Elapsed and clamps it into the clamp box; with D =
	/// right and an elapsed time of 0.016, x grows by 0.016 per call.
	/// </summary>
	public void MoveMap(Vector2 D)
	{
		Vector3 localPosition = this._zoomCamera.transform.localPosition;
		localPosition.x += D.x * Constants.Elapsed;
		localPosition.y += D.y * Constants.Elapsed;
		localPosition.x = Mathf.Clamp(localPosition.x, this._cameraClampMin.x, this._cameraClampMax.x);
		localPosition.y = Mathf.Clamp(localPosition.y, this._cameraClampMin.y, this._cameraClampMax.y);
		this._zoomCamera.transform.localPosition = localPosition;
	}

	public void MapRight()
	{
		this.MoveMap(Vector2.right);
	}

	public void MapLeft()
	{
		this.MoveMap(-Vector2.right);
	}

	public void MapDown()
	{
		this.MoveMap(-Vector2.up);
	}

	public void MapUp()
	{
		this.MoveMap(Vector2.up);
	}

	/// <summary>
	/// Turns off the decoration renderers only; the map quad and the cover container are switched
	/// separately by Hide and Show.
	/// </summary>
	private void HideComponents()
	{
		this._border.renderer.enabled = false;
		this._background.renderer.enabled = false;
		this._instructions.renderer.enabled = false;
		this._instructionsOuya.renderer.enabled = false;
		this._instructionsKeyboard.renderer.enabled = false;
		this._papers.renderer.enabled = false;
		this._cards.renderer.enabled = false;
		this._number1.renderer.enabled = false;
		this._number2.renderer.enabled = false;
		this._cardNumber1.renderer.enabled = false;
		this._cardNumber2.renderer.enabled = false;
		this._mapName.renderer.enabled = false;
	}

	/// <summary>
	/// Safe to call while already hidden: the sound plays only if the map was visible, which is
	/// checked before the renderers are turned off.
	/// </summary>
	public void Hide()
	{
		BackButton.PopBackAction(new BackButton.OnBackFunc(this.Hide));
		if (!this.IsHidden)
		{
			Services.AudioManager.PlayOneShot(this._mapHideSound, AudioManager.AudioLayer.World, 0f, null, 0f);
		}
		Misc.SetActiveRecursively(this._zoomTouchBtn, false);
		Services.HUD.ShowPaper();
		Services.HUD.ShowTools();
		Services.HUD.ShowTippsie();
		Services.HUD.ShowMapIcon();
		Services.HUD.ShowTools();
		this.mapObject.renderer.enabled = false;
		this.HideComponents();
		this.hideObjectContainer.SetActiveRecursively(false);
		this.Mode = false;
		this._zoomCamera.enabled = false;
		// SetVisible does nothing for markers whose sprites are not yet created.
		foreach (Marker marker in this.markers)
		{
			marker.SetVisible(false);
		}
		Pauser.Game();
		PauseMenuController.UnlockPausing("map");
	}

	/// <summary>
	/// ClearMap runs first because TrackIttle writes to the player marker that ClearMap creates.
	/// </summary>
	public void Show()
	{
		PauseMenuController.LockPausing("map");
		this.ClearMap(null, true);
		this.TrackIttle();
		Pauser.Map();
		// Checked before the renderers are turned on, so the show sound plays only when the map
		// was hidden.
		if (this.IsHidden)
		{
			Services.AudioManager.PlayOneShot(this._mapShowSound, AudioManager.AudioLayer.Map, 0f, null, 0f);
		}
		Services.HUD.HidePaper();
		Services.HUD.HideTools();
		Services.HUD.HideTippsie();
		Services.HUD.HideTools();
		this.mapObject.renderer.enabled = true;
		this._border.renderer.enabled = true;
		this._background.renderer.enabled = true;
		this._instructions.renderer.enabled = true;
		this._instructionsOuya.renderer.enabled = true;
		this._instructionsKeyboard.renderer.enabled = true;
		this._papers.renderer.enabled = true;
		this._cards.renderer.enabled = true;
		this._number1.renderer.enabled = true;
		this._number2.renderer.enabled = true;
		this._cardNumber1.renderer.enabled = true;
		this._cardNumber2.renderer.enabled = true;
		this._mapName.renderer.enabled = true;
		this.hideObjectContainer.SetActiveRecursively(true);
		// The map opens with Mode true and the zoom camera off; SwitchMode turns it on.
		this.Mode = true;
		this._zoomCamera.enabled = false;
		foreach (SwitchInput switchInput in base.GetComponentsInChildren<SwitchInput>())
		{
			switchInput.Refresh();
		}
		int currentPapers;
		int currentMaxPapers;
		ProgressionTracker.CountNumPapersInCurrentZone(out currentPapers, out currentMaxPapers);
		int currentCards;
		int currentMaxCards;
		ProgressionTracker.CountNumCardsInCurrentZone(out currentCards, out currentMaxCards);
		// Each number sprite is played at frame 0 and then at the count; _number1 and _cardNumber1
		// show the zone maxima and _number2 and _cardNumber2 the current totals.
		this._number1.PlayAnim(0);
		this._number2.PlayAnim(0);
		this._number1.PlayAnim(currentMaxPapers);
		this._number2.PlayAnim(currentPapers);
		this._cardNumber1.PlayAnim(currentMaxCards);
		this._cardNumber2.PlayAnim(currentCards);
		Misc.SetActiveRecursively(this._zoomTouchBtn, true);
		// Builds a text key from the lower-case zone name and the one-based floor, so zone
		// "Dungeon" on floor index 0 gives "MapTitle_dungeon1".
		this._mapText.String = "MapTitle_" + Services.World.ActiveZone.Name.ToLower() + (Services.World.ActiveFloor.Index + 1);
		// Registers Hide with the back button; Hide removes it again.
		BackButton.PushBackAction(new BackButton.OnBackFunc(this.Hide));
	}

	/// <summary>
	/// Moves the player marker to the player and points the zoom camera at the player's map
	/// position, using the same UV mapping as PlaceMarker.
	/// </summary>
	private void TrackIttle()
	{
		Vector2 playerPosition = Services.Player.transform.position;
		this.ittleMarker.worldPosition = playerPosition;
		this.playerUVPosition = new Vector2((playerPosition.x - numTilesXInRooms) / 119f, 1f - (Mathf.Abs(playerPosition.y) - numTilesYInRooms) / 91f);
		Vector3 localPosition = this._zoomCamera.transform.localPosition;
		// The UV fraction goes to Misc.LinearStep with the clamp bounds, and the result is then
		// clamped into the clamp box on both axes.
		localPosition.x = Misc.LinearStep(this._cameraClampMin.x, this._cameraClampMax.x, this.playerUVPosition.x);
		localPosition.y = Misc.LinearStep(this._cameraClampMin.y, this._cameraClampMax.y, this.playerUVPosition.y);
		if (localPosition.x > this._cameraClampMax.x)
		{
			localPosition.x = this._cameraClampMax.x;
		}
		if (localPosition.x < this._cameraClampMin.x)
		{
			localPosition.x = this._cameraClampMin.x;
		}
		if (localPosition.y < this._cameraClampMin.y)
		{
			localPosition.y = this._cameraClampMin.y;
		}
		if (localPosition.y > this._cameraClampMax.y)
		{
			localPosition.y = this._cameraClampMax.y;
		}
		this._zoomCamera.transform.localPosition = localPosition;
	}

	public void ToggleShow()
	{
		if (this.IsHidden)
		{
			this.Show();
		}
		else
		{
			this.Hide();
		}
	}

	/// <summary>
	/// Row-major flat index: x = 3, y = 2 with width 7 gives 17.
	/// </summary>
	private int toSD(int x, int y, int width)
	{
		return y * width + x;
	}

	/// <summary>
	/// Opens the first Chest marker whose room matches the chest's room; Gold markers are not
	/// checked.
	/// </summary>
	public void OpenChest(Chest chest)
	{
		Point index = chest.Room.RoomID.Data.Index;
		foreach (Marker marker in this.markers)
		{
			if (marker.marker == Marker.EMarker.Chest && marker.RoomIndex == index)
			{
				marker.OpenChest();
				break;
			}
		}
	}

	public void OpenDoor(Point tilePosition, bool apply = false)
	{
	}

	/// <summary>
	/// Converts the tile to a room index and mirrors its Y as 6 − Y before asking the profile, the
	/// same row flip ClearMap applies to the cover grid.
	/// </summary>
	private bool IsRoomExplored(int mapX, int mapY, IFloor floor)
	{
		Point point = Position.ToRoomIndex(new Point(mapX, mapY));
		return Services.ProfileManager.ActiveProfile.IsRoomExplored(Services.World.ActiveZone.Name, floor.Index, point.X, 6 - point.Y);
	}

	/// <summary>
	/// Picks the floor to draw: with no trigger the active floor, otherwise the trigger's target
	/// floor or, when useTarget is false, the trigger's own floor.
	/// </summary>
	private void ClearMap(ITransportationObject triggeredObject = null, bool useTarget = true)
	{
		IFloor floor;
		if (triggeredObject == null)
		{
			floor = Services.World.ActiveFloor;
		}
		else if (useTarget)
		{
			floor = triggeredObject.Target.RoomID.Data.Floor;
		}
		else
		{
			floor = triggeredObject.RoomID.Data.Floor;
		}
		for (int i = 0; i < 7; i++)
		{
			for (int j = 0; j < 7; j++)
			{
				// Profile row j covers grid row 6 − j, so explored row 0 clears the top row of
				// covers; any room not yet explored stays covered.
				this.hideObjects[i, 6 - j].renderer.enabled = !Services.ProfileManager.ActiveProfile.IsRoomExplored(Services.World.ActiveZone.Name, floor.Index, i, j);
			}
		}
		// Old sprites are destroyed before the list is replaced, so repeated calls from Show do
		// not leave stray markers.
		if (this.markers != null)
		{
			foreach (Marker marker in this.markers)
			{
				marker.Destroy();
			}
		}
		this.markers = new List<Marker>();
		for (int k = 0; k < numTilesX; k++)
		{
			for (int l = 0; l < numTilesY; l++)
			{
				// Tile (k, l) becomes world (k − 0.5, 117.5 − l); tile (76, 58) lands at (75.5,
				// 59.5), which PlaceMarker puts near the quad's centre.
				Vector2 worldPosition = new Vector2((float)k - 0.5f, 116f - (float)l + 1.5f);
				if ((int)floor.MapTiles[k, l] == 61)
				{
					// Chest and gold markers appear with at least one map or once their room is
					// explored.
					if (Services.ProfileManager.ActiveProfile.NumMaps > 0 || this.IsRoomExplored(k, l, floor))
					{
						this.markers.Add(new Marker(Marker.EMarker.Chest, worldPosition));
					}
				}
				else if ((int)floor.MapTiles[k, l] == 68)
				{
					if (Services.ProfileManager.ActiveProfile.NumMaps > 0 || this.IsRoomExplored(k, l, floor))
					{
						this.markers.Add(new Marker(Marker.EMarker.Gold, worldPosition));
					}
				}
				else if ((int)floor.MapTiles[k, l] >= 69 && (int)floor.MapTiles[k, l] <= 83)
				{
					if (Services.ProfileManager.ActiveProfile.NumMaps > 1)
					{
						// Values 69 to 83 map onto the 15 enum members from value 8
						// (HiddenSwamp1x3) up to value 22 (HiddenWest6x5); for example 71 gives
						// 10, HiddenSwamp5x3. These need more than one map, whatever has been
						// explored.
						int marker = 8;
						marker += (int)floor.MapTiles[k, l] - 69;
						this.markers.Add(new Marker((Marker.EMarker)marker, worldPosition));
					}
				}
				else if ((int)floor.MapTiles[k, l] == 63 || (int)floor.MapTiles[k, l] == 62)
				{
					// Stairs need more than one map or an explored room; the lock markers below
					// need an explored room.
					if (Services.ProfileManager.ActiveProfile.NumMaps > 1 || this.IsRoomExplored(k, l, floor))
					{
						this.markers.Add(new Marker(Marker.EMarker.Stairs, worldPosition));
					}
				}
				else if ((int)floor.MapTiles[k, l] == 52 || (int)floor.MapTiles[k, l] == 53)
				{
					if (this.IsRoomExplored(k, l, floor))
					{
						this.markers.Add(new Marker(Marker.EMarker.LockUnlocked, worldPosition));
					}
				}
				else if (((int)floor.MapTiles[k, l] == 54 || (int)floor.MapTiles[k, l] == 55) && this.IsRoomExplored(k, l, floor))
				{
					this.markers.Add(new Marker(Marker.EMarker.LockLocked, worldPosition));
				}
			}
		}
		Vector2 playerPosition = Services.Player.transform.position;
		// The player and recommended markers are always added last; both get their sprites on the
		// next Tick like the others.
		this.markers.Add(this.ittleMarker = new Marker(Marker.EMarker.Ittle, playerPosition));
		this.markers.Add(this.recommendedMarker = new Marker(Marker.EMarker.Recommended, Vector2.zero));
	}

	public void ChangeZone(ITransportationObject triggeredObject)
	{
		string name = triggeredObject.Target.RoomID.Data.Floor.Zone.Name;
		int index = triggeredObject.Target.RoomID.Data.Floor.Index;
		this.ChangeTexture(name, index);
	}

	/// <summary>
	/// Unloads the previous texture, then loads "Maps/" + lower-case zone + one-based floor, so
	/// zone "Dungeon" with floor 1 loads "Maps/dungeon2". A missing or non-texture asset leaves
	/// mainTexture null.
	/// </summary>
	public void ChangeTexture(string zoneName, int floor)
	{
		if (this.mapObject.renderer.material.mainTexture != null)
		{
			Resources.UnloadAsset(this.mapObject.renderer.material.mainTexture);
		}
		string path = "Maps/" + zoneName.ToLower() + (floor + 1);
		this.mapObject.renderer.material.mainTexture = (Resources.Load(path) as Texture2D);
		// Tick compares this against the recommended destination's floor.
		this.currentFloorIndex = floor;
	}

	/// <summary>
	/// Each transition Begin closes a visible map and sets IsLocked; the matching End clears it.
	/// </summary>
	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		if (!this.IsHidden)
		{
			this.Hide();
		}
		this.IsLocked = true;
	}

	public void PreRoomTransitionTick(float f)
	{
	}

	public void PreRoomTransitionEnd()
	{
		this.IsLocked = false;
	}

	public void RoomTransitionBegin(ITransportationObject triggeredObject)
	{
		if (!this.IsHidden)
		{
			this.Hide();
		}
		this.IsLocked = true;
	}

	public void RoomTransitionTick(float f)
	{
	}

	public void RoomTransitionEnd()
	{
		this.IsLocked = false;
	}

	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		if (!this.IsHidden)
		{
			this.Hide();
		}
		this.IsLocked = true;
	}

	public void ZoneTransitionFadeOutTick(float f)
	{
	}

	public void ZoneTransitionFadeOutEnd()
	{
	}

	public void ZoneTransitionFadeInBegin()
	{
	}

	public void ZoneTransitionFadeInTick(float f)
	{
	}

	public void ZoneTransitionEnd()
	{
		this.IsLocked = false;
	}

	private const int numRoomsX = 9;

	private const int numRoomsY = 9;

	private const int numTilesXInRooms = 17;

	private const int numTilesYInRooms = 13;

	/// <summary>
	/// Full grid sizes: 9 rooms × 17 tiles = 153 across and 9 × 13 = 117 down; the map quad covers
	/// only the inner 7 × 7 rooms.
	/// </summary>
	private const int numTilesX = 153;

	private const int numTilesY = 117;

	private const int tilePixelSize = 12;

	/// <summary>
	/// 153 tiles × 12 pixels = 1836 and 117 × 12 = 1404.
	/// </summary>
	private const int textureWidth = 1836;

	private const int textureHeight = 1404;

	private const int numTilesXInAtlas = 13;

	private const int numTilesYInAtlas = 6;

	/// <summary>
	/// 13 atlas tiles × 12 pixels = 156 and 6 × 12 = 72.
	/// </summary>
	private const int atlasWidth = 156;

	private const int atlasHeight = 72;

	/// <summary>
	/// A map marker whose sprite is created on the first Tick after construction and can be
	/// destroyed and recreated; its world position is converted to quad space by Map.PlaceMarker.
	/// </summary>
	private class Marker
	{
		/// <summary>
		/// Map sets Prefab in Start and Parent in Initialize; Create puts each new sprite under
		/// Parent.
		/// </summary>
		public static PackedSprite Prefab
		{
			private get;
			set;
		}

		public static Transform Parent
		{
			private get;
			set;
		}

		public Marker(Marker.EMarker marker, Vector2 worldPosition)
		{
			this.marker = marker;
			this.worldPosition = worldPosition;
		}

		/// <summary>
		/// Gives marker types different depths so overlapping sprites do not share a z value;
		/// Recommended is also raised 0.02 on the quad, and any other type gets no offset.
		/// </summary>
		public Vector3 Offset
		{
			get
			{
				switch (this.marker)
				{
				case Marker.EMarker.Ittle:
					return new Vector3(0f, 0f, -0.015f);
				case Marker.EMarker.Stairs:
					return new Vector3(0f, 0f, -0.01f);
				case Marker.EMarker.Chest:
				case Marker.EMarker.Gold:
				case Marker.EMarker.HiddenSwamp1x3:
				case Marker.EMarker.HiddenSwamp3x4:
				case Marker.EMarker.HiddenSwamp5x3:
				case Marker.EMarker.HiddenSwamp5x5:
				case Marker.EMarker.HiddenSwamp7x5:
				case Marker.EMarker.HiddenEast7x4:
				case Marker.EMarker.HiddenEast5x3:
				case Marker.EMarker.HiddenEast4x5:
				case Marker.EMarker.HiddenEast3x5:
				case Marker.EMarker.HiddenEast2x4:
				case Marker.EMarker.HiddenWest2x4:
				case Marker.EMarker.HiddenWest2x5:
				case Marker.EMarker.HiddenWest4x5:
				case Marker.EMarker.HiddenWest5x6:
				case Marker.EMarker.HiddenWest6x5:
					return new Vector3(0f, 0f, -0.005f);
				case Marker.EMarker.Portal:
					return new Vector3(0f, 0f, -0.0075f);
				case Marker.EMarker.Recommended:
					return new Vector3(0f, 0.02f, -0.125f);
				case Marker.EMarker.LockLocked:
					return new Vector3(0f, 0f, -0.004f);
				case Marker.EMarker.LockUnlocked:
					return new Vector3(0f, 0f, -0.003f);
				}
				return Vector3.zero;
			}
		}

		/// <summary>
		/// Runs once per creation. Gold, chest and hidden-chest markers start open when the profile
		/// records that chest as open, and every new sprite starts hidden until placement shows it.
		/// </summary>
		public void Create()
		{
			if (!this.isCreated)
			{
				if (this.marker == Marker.EMarker.Chest || this.marker == Marker.EMarker.Gold)
				{
					// Looks up the chest in the active zone and floor, using the room that holds
					// this marker.
					Point point = Position.ToRoomIndex(this.worldPosition);
					if (Services.ProfileManager.ActiveProfile.IsChestOpen(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index, point))
					{
						this.isOpened = true;
					}
				}
				else if (this.marker >= Marker.EMarker.HiddenSwamp1x3)
				{
					switch (this.marker)
					{
					case Marker.EMarker.HiddenSwamp1x3:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Point(0, 2)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenSwamp3x4:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Point(2, 3)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenSwamp5x3:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Point(4, 2)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenSwamp5x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Point(4, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenSwamp7x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENSWAMP", 0, new Point(6, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenEast7x4:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Point(6, 3)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenEast5x3:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Point(4, 2)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenEast4x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Point(3, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenEast3x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Point(2, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenEast2x4:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENEAST", 0, new Point(1, 3)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenWest2x4:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Point(1, 3)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenWest2x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Point(1, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenWest4x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Point(3, 4)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenWest5x6:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Point(4, 5)))
						{
							this.isOpened = true;
						}
						break;
					case Marker.EMarker.HiddenWest6x5:
						if (Services.ProfileManager.ActiveProfile.IsChestOpen("HIDDENWEST", 0, new Point(5, 4)))
						{
							this.isOpened = true;
						}
						break;
					}
				}
				this.isCreated = true;
				this.sprite = Services.AnimationManager.CreateAnimation("MapMarker", Map.Marker.Parent);
				// Gold and every hidden type share the chest animations; the other types play
				// "OpenChest" when opened, or else the animation named after the enum member, such
				// as "Stairs".
				if (this.marker >= Marker.EMarker.Gold)
				{
					this.sprite.Play(this.isOpened ? "OpenChest" : "Chest");
				}
				else
				{
					this.sprite.Play(this.isOpened ? "OpenChest" : this.marker.ToString());
				}
				this.SetVisible(false);
				if (this.marker == Marker.EMarker.LockUnlocked)
				{
					this.sprite.Transform.localScale *= 0.5f;
				}
				else if (this.marker == Marker.EMarker.LockLocked)
				{
					this.sprite.Transform.localScale *= 0.75f;
				}
				else if (this.marker == Marker.EMarker.Chest)
				{
					this.sprite.Transform.localScale *= 0.5f;
				}
			}
		}

		/// <summary>
		/// Destroys the sprite object and clears isCreated, so a later Tick would create it again.
		/// </summary>
		public void Destroy()
		{
			if (this.isCreated)
			{
				UnityEngine.Object.Destroy(this.sprite.GameObject);
				this.isCreated = false;
			}
		}

		public void Tick()
		{
			if (!this.isCreated)
			{
				this.Create();
			}
		}

		/// <summary>
		/// Does nothing before Create, so markers hidden before their first Tick stay hidden until
		/// Create.
		/// </summary>
		public void SetVisible(bool visible)
		{
			if (this.isCreated)
			{
				Misc.SetActiveRecursively(this.sprite.GameObject, visible);
			}
		}

		/// <summary>
		/// A created sprite switches to the open animation now; otherwise the flag makes Create
		/// start it open.
		/// </summary>
		public void OpenChest()
		{
			if (this.isCreated)
			{
				this.sprite.Play("OpenChest");
			}
			else
			{
				this.isOpened = true;
			}
		}

		/// <summary>
		/// Recomputed from worldPosition on each read, so it follows any change to the position.
		/// </summary>
		public Point RoomIndex
		{
			get
			{
				return Position.ToRoomIndex(this.worldPosition);
			}
		}

		private bool isCreated;

		private bool isOpened;

		public Marker.EMarker marker;

		/// <summary>
		/// Null until Create.
		/// </summary>
		public SpriteAnimation sprite;

		/// <summary>
		/// World tile units; PlaceMarker uses the absolute value of y, so its sign does not matter.
		/// </summary>
		public Vector2 worldPosition;

		/// <summary>
		/// The order matters: Create tests against HiddenSwamp1x3 and Gold by value, and ClearMap
		/// builds hidden types as 8 plus an offset, 8 being HiddenSwamp1x3.
		/// </summary>
		public enum EMarker
		{
			Ittle,
			Stairs,
			Chest,
			Portal,
			Recommended,
			LockLocked,
			LockUnlocked,
			Gold,
			HiddenSwamp1x3,
			HiddenSwamp3x4,
			HiddenSwamp5x3,
			HiddenSwamp5x5,
			HiddenSwamp7x5,
			HiddenEast7x4,
			HiddenEast5x3,
			HiddenEast4x5,
			HiddenEast3x5,
			HiddenEast2x4,
			HiddenWest2x4,
			HiddenWest2x5,
			HiddenWest4x5,
			HiddenWest5x6,
			HiddenWest6x5
		}
	}
}
