/*
 * Publishes the scene's managers, cameras and settings as static properties so any code can reach
 * them, and builds the game world from the active profile. Awake makes the object persistent and
 * registers it with the update manager. Initialize later copies the serialized fields into the
 * statics. It builds the world with a WorldFactory and starts an endless coroutine that ticks
 * Profile. The first Tick spawns the player from the saved room, or at the factory default when
 * loading failed, then unregisters itself. On quit the active profile is saved instantly unless
 * the player is in the shop, and Kill destroys the whole set of persistent objects.
 */
using Core;
using Core.Collision;
using Core.Utility;
using System;
using System.Collections;
using UnityEngine;
using World;
using World.Settings;

public class Services : MonoBehaviour, IUpdatable {
    [SerializeField]
    private CoroutineManager _coroutineManager;
    [SerializeField]
    private CollisionManager _collisionManager;
    [SerializeField]
    private AudioManager _audioManager;
    [SerializeField]
    private ParticleSystemManager _particleSystemManager;
    [SerializeField]
    private AnimationManager _animationManager;
    [SerializeField]
    private HUD _HUD;
    [SerializeField]
    private ItansShoppe _itansShoppePrefab;
    [SerializeField]
    private SparkleManager _sparkleManager;
    [SerializeField]
    private CutsceneManager _cutsceneManager;

    [SerializeField]
    private WorldCamera _worldCamera;
    [SerializeField]
    private PlayerCamera _playerCamera;
    [SerializeField]
    private LightCamera _lightCamera;
    [SerializeField]
    private PostProcessCamera _postProcessCamera;
    [SerializeField]
    private HUDCamera _hudCamera;

    [SerializeField]
    private WorldFactorySettings _settings;
    [SerializeField]
    private WorldFactorySettings _demoSettings;

    [SerializeField]
    private CardHolder _cardHolder;

    public static CutsceneManager CutsceneManager { get; private set; }
    public static Coroutines.Manager CoroutineManager { get; private set; }
    public static CollisionManager CollisionManager { get; private set; }
    public static AudioManager AudioManager { get; private set; }
    public static ParticleSystemManager ParticleSystemManager { get; private set; }
    public static AnimationManager AnimationManager { get; private set; }
    /// <summary>
    /// Setting Player also hands it to WorldCamera, so WorldCamera must be assigned in Initialize
    /// before a player is set.
    /// </summary>
    public static Player Player {
        get {
            return player;
        }
        set {
            player = value;
            WorldCamera.Player = value;
        }
    }
    public static HUD HUD { get; private set; }
    public static World.Interfaces.IWorld World { get; private set; }
    public static ProfileManager ProfileManager { get; private set; }

    public static WorldCamera WorldCamera { get; private set; }
    public static PlayerCamera PlayerCamera { get; private set; }
    public static PostProcessCamera PostProcessCamera { get; private set; }
    public static LightCamera LightCamera { get; private set; }
    public static HUDCamera HUDCamera { get; private set; }
    public static SparkleManager SparkleManager { get; private set; }
    public static CameraEffects CameraEffects { get; private set; }
    public static ItansShoppe ItansShoppePrefab { get; private set; }
    public static IAchivementManager AchivementManager { get; private set; }
    public static CardHolder CardHolder { get; private set; }
    public static GalleryHolder GalleryHolder { get; private set; }
    public static Services Instance { get; private set; }

    private IttleWorld ittleWorld;
    private World.WorldFactory factory;
    private static Player player;
    private float lastClickTime = 0;

    private void Awake() {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
        UpdateManager.Add(this);
        Components.ShowErrorOnMultipleInstances(this);
    }
    /// <summary>
    /// Clearing Instance here is what makes ProfileManager.SaveNext stop waiting.
    /// </summary>
    private void OnDestroy() {
        World = null;
        Instance = null;
    }
    private void Update() {
        if(UnityEngine.Input.GetKeyDown(KeyCode.F5))
        {
            // F5 caps the frame rate at 30 for the rest of the session; nothing here restores it.
            Application.targetFrameRate = 30;
            Debug.Log("now framerate is " + Application.targetFrameRate);
        }
    }
    private void OnApplicationQuit() {
        // No save on quit while in the shop.
        if (World != null && World.ItansShoppe.IsInItan) {
            return;
        }
        // Instant so the save completes before the process exits; in the editor the Steam stats
        // upload is skipped.
        ProfileManager.SaveActive(true, Application.isEditor);
    }
    private void OnDisable() {
    }
    public void Kill() {
        Destroy(Player.gameObject);
        Destroy(PlayerCamera.gameObject);
        Destroy(WorldCamera.gameObject);
        Destroy(PostProcessCamera.gameObject);
        Destroy(HUD.gameObject);
        Destroy(HUDCamera.gameObject);
        Destroy(LightCamera.gameObject);
        Destroy(AnimationManager.gameObject);
        Destroy(ParticleSystemManager.gameObject);
        // ittleWorld is a component, so only it is destroyed, not its GameObject, which is a child
        // of this object and goes with it below.
        Destroy(ittleWorld);
        Destroy(GameObject.Find("Rendering"));
        Destroy(this.gameObject);
        // Unloads assets and forces a garbage collection after the objects above are destroyed.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    #region IUpdatable implementation
    /// <summary>
    /// Updates in the same slot as its startup order.
    /// </summary>
    public int UpdateOrder {
        get {
            return StartOrder;
        }
    }
    public int StartOrder {
        get {
            return Constants.StartupOrder.Services;
        }
    }
    public void Initialize() {
        CutsceneManager = _cutsceneManager;
        CoroutineManager = _coroutineManager.Manager;
        CollisionManager = _collisionManager;
        AudioManager = _audioManager;
        ParticleSystemManager = _particleSystemManager;
        HUD = _HUD;
        AnimationManager = _animationManager;
        WorldCamera = _worldCamera;
        PlayerCamera = _playerCamera;
        PostProcessCamera = _postProcessCamera;
        LightCamera = _lightCamera;
        HUDCamera = _hudCamera;

        CameraEffects = new CameraEffects(_worldCamera, _playerCamera, _postProcessCamera, _hudCamera);
        ItansShoppePrefab = _itansShoppePrefab;
        SparkleManager = _sparkleManager;
        CardHolder = _cardHolder;
        // Looked up by object name, so a GameObject called "Profile Manager" with a ProfileManager
        // component must exist when this runs.
        ProfileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();

        AchivementManager = new GameObject("Steam Achivement Manager").AddComponent(typeof(SteamAchivementManager)) as IAchivementManager;

        // Ouya builds without the full game get the demo world settings; every other platform uses
        // the full settings.
        if (Platform.IsOuya)
        {
            factory = new WorldFactory((Platform.BoughtFullgame) ? _settings : _demoSettings);
        } else {
            factory = new WorldFactory(_settings);
        }

        // The world is built from ProfileManager.ActiveProfile, so a profile must already exist
        // when Initialize runs.
        World = factory.Build(
            ProfileManager.ActiveProfile.CreateListOfUnlockedTriggers(),
            ProfileManager.ActiveProfile,
            Load.Path);

        World.ItansShoppe = new ItansShoppe();
        ittleWorld = Components.CreateComponent<IttleWorld>("World", transform);
        ittleWorld.SetWorld(World);
        World.AddObject(CameraEffects);

        // Runs for the lifetime of the coroutine manager, calling Profile.Tick once per frame.
        CoroutineManager.StartCoroutine(EndlessTick());
        
    }
    public void Cleanup() {

    }
    #endregion
    public IEnumerator EndlessTick() {
        while (true) {
            Profile.Tick();
            yield return null;
        }
    }

    /// <summary>
    /// Uses the factory kept by Initialize, and runs once because it removes itself from the update
    /// manager at the end.
    /// </summary>
    public void Tick() {
        if (ProfileManager.SuccessfulLoad) {
            try {
                // The "ITAN" marker written by ProfileManager.SaveActive is not a real zone. RoomX
                // < 0 spawns in MAINPATH room (3,2) at (79,51); otherwise room (4,2) at (87,50).
                if (ProfileManager.ActiveProfile.CurrentRoom.ZoneID == "ITAN") {
                    if (ProfileManager.ActiveProfile.CurrentRoom.RoomX < 0) {
                        factory.SpawnPlayer("MAINPATH", 0, 3, 2, new Point(79, 51));
                    } else {
                        factory.SpawnPlayer("MAINPATH", 0, 4, 2, new Point(87, 50));
                    }
                    factory = null;
                }
                else {
                    factory.SpawnPlayer(
                        ProfileManager.ActiveProfile.CurrentRoom.ZoneID,
                        ProfileManager.ActiveProfile.CurrentRoom.FloorIndex,
                        ProfileManager.ActiveProfile.CurrentRoom.RoomX,
                        ProfileManager.ActiveProfile.CurrentRoom.RoomY,
                        ProfileManager.ActiveProfile.CurrentRoom.Value);
                    factory = null;
                }
            }
            catch (Exception e) {
                // Any exception while spawning from saved data is logged, and the player falls
                // back to the factory's default spawn.
                Debug.Log(e.Message + "\n" + e.StackTrace);
                factory.SpawnPlayer();
                factory = null;
            }
        }
        else {
            // With no successful load, the player gets the default spawn.
            factory.SpawnPlayer();
            factory = null;
        }
        UpdateManager.Remove(this);
    }
    public void LateTick() {
    }
}
