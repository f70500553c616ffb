/*
 * Builds one room from RoomSetupData: Initialize places the floor, sets up lighting and shadows,
 * subscribes to trigger groups, and loads a room mesh, an optional haze mesh, rectangle colliders
 * and particles for each 17×13 screen cell. Cell assets come from an external folder when
 * Load.Path is set and from Resources otherwise. Static room objects are then created over several
 * frames by LoadNextBatch, or all at once by LoadAll, and sorted into typed lists. Those lists
 * drive the bomb, fire basin, warp and monster door checks. Each transition method forwards its
 * phase to three object lists, applying queued additions and removals before and after the loops.
 * Destroy releases the loaded assets and unsubscribes what Initialize subscribed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Core;
using static Core.Constants;

using World;
using World.Factories;
using World.Interfaces;
using World.Settings;

public class Room : PrefabListItem, IRoom {
   #region PRIVATE_STRUCTS

   /// <summary>
   /// Assets loaded for one screen cell and layer, kept so Destroy can release them. Layer 0 holds
   /// the room mesh, collision text and particles; layer 1 holds the haze overlay.
   /// </summary>
   struct Assets {
      public Material Material;
      public TextAsset Text;
      public Mesh Mesh;
      public GameObject Particles;
   }

   #endregion // PRIVATE_STRUCTS

   #region SERIALIZED FIELDS

   [SerializeField]
   private LightMap _lightMap;

   [SerializeField]
   private WallShadowMap _wallShadowMap;

   [SerializeField]
   private Renderer _floorPrefab;

   [SerializeField]
   private AudioSource[] _triggerUnlockSounds;

   #endregion // SERIALIZED FIELDS

   #region PRIVATE FIELDS

   private RoomSetupData setupData;

   private List<IStaticRoomObject> staticObjects;

   private List<IRoomObject> objects;

   /// <summary>
   /// Objects that receive transition calls. Additions and removals wait in the two lists below and
   /// are applied only by AddRemove, so this list is never changed while a phase loop enumerates
   /// it.
   /// </summary>
   private List<IRoomObjectTransitions> transitionObjects;
   private List<IRoomObjectTransitions> transitionObjectsToAdd;
   private List<IRoomObjectTransitions> transitionObjectsToRemove;

   /// <summary>
   /// Filled by LoadNextBatch according to the type of each created object.
   /// </summary>
   private List<NewDoor>      bombableDoors;
   private List<BombBlock>    bombableBlocks;
   private List<Enemy>        enemies;
   private List<OldMan>       oldMen;
   private List<Warp>         warps;
   private List<FireBasin>    fireBasins;

   /// <summary>
   /// Flat array of per-cell GameObjects in two layers, where cell (x, y, z) sits at z * width *
   /// height + y * width + x. For example, with 2×3 cells, (1, 2, 1) maps to 6 + 4 + 1 = 11 of 12
   /// slots. Layer 1 stays null when the haze overlay is not created.
   /// </summary>
   private GameObject[] roomMeshObjects;
   private int _roomMeshWidth;
   private int _roomMeshHeight;
   private void AllocRoomMeshObjects(int width, int height) {
      _roomMeshWidth = width;
      _roomMeshHeight = height;
      roomMeshObjects = new GameObject[width * height * 2]; // one for room meshes, one for FX
   }

   private GameObject GetRoomMeshObject(int x, int y, int z) {
      return roomMeshObjects[z * (_roomMeshWidth * _roomMeshHeight) + (y * _roomMeshWidth) + x];
   }

   private void SetRoomMeshObject(int x, int y, int z, GameObject obj) {
      roomMeshObjects[z * (_roomMeshWidth * _roomMeshHeight) + (y * _roomMeshWidth) + x] = obj;
   }

   private Assets[,,] assets;

   private GameObject floorObject;

   /// <summary>
   /// Index of the next entry in staticObjects that LoadNextBatch will create; loading is finished
   /// once it reaches the count.
   /// </summary>
   private int nextObjectToLoad;

   #endregion // PRIVATE FIELDS

   #region PRIVATE METHODS

   #endregion // PRIVATE METHODS

   #region PUBLIC METHODS

   public Room() {
   }

   #endregion // PUBLIC METHODS

   #region IPrefabListItem implementation

   public override World.ObjectType Type { get { return World.ObjectType.Room; } }

   #endregion // IPrefabListItem implementation

   #region IRoom Members

   public Transform Transform {
      get { return transform; }
   }

   public IRoomID RoomID {
      get { return setupData.ID; }
   }

   public List<Enemy> Enemies {
      get { return enemies; }
   }

   /// <summary>
   /// Reads staticObjects, so it is only valid after Initialize; an empty list counts as finished
   /// at once.
   /// </summary>
   public bool HaveFinishedLoading {
      get {
         return nextObjectToLoad >= staticObjects.Count;
      }
   }

   public int Width { get; private set; }
   public int Height { get; private set; }

   public LightMap LightMap { get { return _lightMap; } }

   /// <summary>
   /// Must run before LoadNextBatch, LoadAll, Destroy or any transition call, because it creates
   /// every list and array they use. It resets nextObjectToLoad to 0 at its end, so object loading
   /// always starts from the first static object afterwards.
   /// </summary>
   public void Initialize(RoomSetupData data) {
      setupData = data;

      Width = data.Width;
      Height = data.Height;

      staticObjects = data.StaticObjects;

      objects = new List<IRoomObject>(staticObjects.Count);

      transitionObjects = new List<IRoomObjectTransitions>();
      transitionObjectsToAdd = new List<IRoomObjectTransitions>();
      transitionObjectsToRemove = new List<IRoomObjectTransitions>();

      bombableDoors  = new List<NewDoor>();
      bombableBlocks = new List<BombBlock>();
      enemies        = new List<Enemy>();
      oldMen         = new List<OldMan>();
      warps          = new List<Warp>();
      fireBasins     = new List<FireBasin>();

      Position2D.Set2DPosition(transform, Core.Utility.Position.ToWorldPositionFromRoom(data.Index), 0);

      var tRenderer = (Renderer)Instantiate(_floorPrefab);
      floorObject = tRenderer.gameObject;
      var tFloorTransform = tRenderer.transform;

      tFloorTransform.parent = transform;
      // The scale follows the room size in tiles, e.g. 34 wide by 13 high gives (0, 13, 34), and
      // the floor is centered in the room at floor depth.
      tFloorTransform.localScale = new Vector3(0, Height, Width);
      tFloorTransform.localPosition = Position2D.ToVector3(new Vector2(Width / 2f, Height / 2f), DepthOrder.Floor);
      // On the CASTLE zone with floor index 1, the floor texture repeats once per four tiles
      // instead of once per tile. A 17×13 room then gets a scale of (4.25, 3.25) instead of (17,
      // 13).
      if ("CASTLE" == setupData.Floor.Zone.Name && 1 == setupData.Floor.Index) {
         tRenderer.material.mainTextureScale = new Vector2(Width * 0.25f, Height * 0.25f);
      } else {
         tRenderer.material.mainTextureScale = new Vector2(Width, Height);
      }
      tRenderer.material.mainTexture = Services.AnimationManager.GetFloorTexture();

      //setup lighting
      _lightMap.Setup(Width, Height, data.LightIndex);

      //create shadows
      ShadowFactory.CreateShadows(data.ID, _wallShadowMap);

      //add event for it
      foreach (ITriggerGroup group in setupData.TriggerGroups) {
         // The monster trigger group gets no unlock sound and no profile save here;
         // CheckMonsterDoors activates it instead. Destroy skips the same group when
         // unsubscribing.
         if (group == setupData.MonsterTriggerGroup) {
            continue;
         }

         group.AllTriggersActivated += PlayTriggerUnlockSound;
         group.AllTriggersActivated += SaveProfile;
      }

      // Set up room meshes

      string dir = Load.Path;
      // Drops the last four characters of the load path; the rest is the folder from which meshes,
      // collision text and the atlas are read in the external case.
      if (dir != null) {
         dir = dir.Substring(0, dir.Length - 4);
      }

      GameObject go = new GameObject("Generated Room Content");
      int cID = 0;

      // Integer division counts whole screens, so a 34×26 room gives 2×2 cells. Tiles beyond a
      // multiple of 17 or 13 get no mesh and no colliders.
      var countX = setupData.Width / 17;
      var countY = setupData.Height / 13;
      assets = new Assets[countX, countY, 2];

      AllocRoomMeshObjects(countX, countY);

      for (int x = 0; x < countX; x++) {
         for (int y = 0; y < countY; y++) {

            // Room meshes

            var levelX = (setupData.Index.X) + x;
            var levelY = (setupData.Index.Y) + y;

            string zone_dir = (setupData.Floor.Zone.Name.ToLower())
                            + (setupData.Floor.Index + 1).ToString();
            // File names use the 1-based level coordinates of the cell, e.g. a room index of (0,
            // 1) with cell x = 1 gives room2-2.
            if (Load.Path != null) {
               assets[x, y, 0].Mesh = (Mesh)Importer.ImportObj(string.Format("{0}/room{1}-{2}.obj", dir, levelX + 1, levelY + 1));
            } else {
               assets[x, y, 0].Mesh = Resources.Load(string.Format("Rooms/{0}/room{1}-{2}", zone_dir, levelX + 1, levelY + 1), typeof(Mesh)) as Mesh;
            }
            Mesh mesh = assets[x, y, 0].Mesh;

            GameObject meshObj = new GameObject(string.Format("Mesh{0}-{1}", levelX + 1, levelY + 1));
            meshObj.transform.parent = transform;
            meshObj.transform.localScale = new Vector3(-1, 1, 1);
            // Cells are placed 17 units apart along x and 13 along y, with rows going downward,
            // the same spacing the colliders below use.
            meshObj.transform.localPosition = new Vector3(17 * x, -13 * (y + 1), 2);
            MeshFilter meshFilter = meshObj.AddComponent<MeshFilter>();
            meshFilter.mesh = mesh;
            meshObj.AddComponent<MeshRenderer>();
            // Layer 0 uses the Resources material Rooms/Default. Its texture is replaced by the
            // external atlas image or by the world's room tileset.
            assets[x, y, 0].Material = Resources.Load("Rooms/Default", typeof(Material)) as Material;
            if (Load.Path != null) {
               var texture = new Texture2D(2048, 2048);
               texture.LoadImage(System.IO.File.ReadAllBytes(string.Format("{0}/{1}_atlas.png", dir, Path.GetFileNameWithoutExtension(dir))));
               assets[x, y, 0].Material.mainTexture = texture;
            } else {
               assets[x, y, 0].Material.mainTexture = Services.World.RoomMeshTileset;
            }
            meshObj.renderer.material = assets[x, y, 0].Material;

            SetRoomMeshObject(x, y, 0, meshObj);

            // FX haze overlays, which are not loaded on Ouya and PlayStation builds

            if (!Platform.IsOuya && Platform.Current != Platform.Platforms.PS3 && Platform.Current != Platform.Platforms.PS4) {
               int levelX2 = (setupData.Index.X) + x;
               int levelY2 = (setupData.Index.Y) + y;

               zone_dir = (setupData.Floor.Zone.Name.ToLower()) + (setupData.Floor.Index + 1).ToString();
               if (Load.Path != null) {
                  assets[x, y, 1].Mesh = (Mesh)Importer.ImportObj(string.Format("{0}/room{1}-{2}fx.obj", dir, levelX2 + 1, levelY2 + 1));
               } else {
                  assets[x, y, 1].Mesh = Resources.Load(string.Format("Rooms/{0}/room{1}-{2}fx", zone_dir, levelX2 + 1, levelY2 + 1), typeof(Mesh)) as Mesh;
               }
               Mesh fx_mesh = assets[x, y, 1].Mesh;

               GameObject fx_meshObj = new GameObject(string.Format("FxMesh{0}-{1}", levelX2 + 1, levelY2 + 1));
               fx_meshObj.transform.parent = transform;
               fx_meshObj.transform.localScale = new Vector3(-1, 1, 1);
               fx_meshObj.transform.localPosition = new Vector3(17 * x, -13 * (y + 1), 2);
               MeshFilter fx_meshFilter = fx_meshObj.AddComponent<MeshFilter>();
               fx_meshFilter.mesh = fx_mesh;
               fx_meshObj.AddComponent<MeshRenderer>();
               assets[x, y, 1].Material = Resources.Load("Rooms/FX/haze_" + zone_dir, typeof(Material)) as Material;
               fx_meshObj.renderer.material = assets[x, y, 1].Material;

               SetRoomMeshObject(x, y, 1, fx_meshObj);
            }

            // In the external case the collision lines are read from a text file next to the
            // meshes and Text stays null, so Destroy has nothing to unload for it. Otherwise they
            // come from a TextAsset split on newlines.
            string[] lines = null;
            if (Load.Path != null) {
               assets[x, y, 0].Text = null;
               lines = System.IO.File.ReadAllLines(string.Format("{0}/col_room{1}-{2}.txt", dir, levelX + 1, levelY + 1));
            } else {
               assets[x, y, 0].Text = Resources.Load(string.Format("Rooms/{0}/col_room{1}-{2}", zone_dir, levelX + 1, levelY + 1), typeof(TextAsset)) as TextAsset;
               lines = assets[x, y, 0].Text.text.Split('\n');
            }

            // Get room colliders

            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;

            // Each non-empty line that is not an Effect line becomes a rectangle collider. Word 0
            // is the kind, words 1 and 2 are the offset within the cell, and words 3 and 4 are the
            // size. A kind other than Wall, Spikes or Sand keeps the collider's default tags, and
            // a line with fewer than five words or a non-numeric field throws.
            foreach (var line in lines) {
               if (line == string.Empty || line.StartsWith("Effect")) {
                  continue;
               }
               string[] words = line.Split(' ');
               // cID numbers colliders across all cells and is reset before the effect pass.
               var wallGo = new GameObject(words[0].Trim() + " Collider " + ++cID);
               wallGo.transform.parent = go.transform;
               var collider = wallGo.AddComponent<Core.Collision.RectCollider>();
               // y grows downward in the file, so both the cell offset and the line offset are
               // negated, e.g. cell (1, 0) with offset (3, 4) gives local position (20, -4).
               wallGo.transform.localPosition = new Vector3(x * 17, -y * 13) + new Vector3(int.Parse(words[1]), -int.Parse(words[2]));
               collider.Width = int.Parse(words[3]);
               collider.Height = int.Parse(words[4]);
               switch (words[0].Trim()) {
                  case "Wall":
                  collider.CollisionTags = Core.Collision.CollisionTags.Wall;
                  break;

                  case "Spikes":
                  collider.CollisionTags = Core.Collision.CollisionTags.Spikes;
                  break;

                  case "Sand":
                  collider.CollisionTags = Core.Collision.CollisionTags.Sand;
                  break;
               }
            }
            go.AddComponent<WallContainer>();

            // Get room FX particles

            var fxFrames = new List<Vector2>();
            cID = 0;
            // Each Effect line describes a rectangle of tiles and is expanded to one entry per
            // tile, e.g. "Effect 2 3 2 1" adds (2, 3) and (3, 3). The entries are not shifted by
            // the cell offset.
            foreach (var line in lines) {
               var words = line.Split(' ');
               if (words[0].Trim() == "Effect") {
                  int x_start = int.Parse(words[1]);
                  int y_start = int.Parse(words[2]);
                  int x_len = int.Parse(words[3]);
                  int y_len = int.Parse(words[4]);
                  for (int fx_x = 0; fx_x < x_len; fx_x++) {
                     for (int fx_y = 0; fx_y < y_len; fx_y++) {
                        fxFrames.Add(new Vector2(x_start + fx_x, y_start + fx_y));
                     }
                  }
               }
            }

            // Spawn room FX particles

            if (Load.Path == null && fxFrames.Count > 0) {
               string zone_name = (setupData.Floor.Zone.Name.ToLower())
                                + (setupData.Floor.Index + 1).ToString();
               var fxPath = string.Format("Rooms/FX/{0}_particle", zone_name);
               var fxObject = Resources.Load(fxPath);
               if (fxObject != null) {
                  var worldParticle = Instantiate(fxObject) as GameObject;
                  worldParticle.transform.parent = go.transform;
                  var wp = worldParticle.GetComponent<WorldParticle>();
                  wp.Create(fxFrames.ToArray());

                  assets[x, y, 0].Particles = worldParticle;
               }
            }
         }
      }

      nextObjectToLoad = 0;
   }

   private void SaveProfile(ITriggerGroup triggerGroup) {
      Services.ProfileManager.ActiveProfile.UnlockTriggerInCurrentRoom(triggerGroup.GroupID);
   }

   /// <summary>
   /// Runs batches until every static object exists, with no yield between them, so the whole load
   /// happens within this call.
   /// </summary>
   public void LoadAll() {
      while (!HaveFinishedLoading) {
         LoadNextBatch();
      }
   }

   /// <summary>
   /// Creates static objects in order until the frame's loading time from Services.World runs out,
   /// then returns progress from 0 to 1, e.g. 3 of 12 created gives 0.25. It returns exactly 1 when
   /// done, which also avoids dividing by zero for an empty list.
   /// </summary>
   public float LoadNextBatch() {
      float endTime = Time.realtimeSinceStartup + Services.World.TimeForLoadingPerFrame;

      while ((Time.realtimeSinceStartup < endTime) && (nextObjectToLoad < staticObjects.Count)) {
         IStaticRoomObject rObj = staticObjects[nextObjectToLoad];
         // The index advances before CreateObject runs, so an object whose creation throws is not
         // retried by the next batch.
         ++nextObjectToLoad;

         IRoomObject obj = rObj.CreateObject(this);

         // Among static doors, only bombable ones are tracked. Other types go through the enemy
         // test and the remaining lists, and a type that matches none of them is created but not
         // kept here.
         switch (rObj.Type) {
            case World.ObjectType.StaticDoor:
            NewDoor door = (NewDoor)obj;
            if (door.DoorType == World.DoorType.Bombable) {
               bombableDoors.Add(door);
            }
            break;

            case World.ObjectType.BombBlock:
            bombableBlocks.Add((BombBlock)obj);
            break;

            default:
            if (IsEnemy(rObj.Type)) {
               enemies.Add((Enemy)obj);
            } else if (rObj.Type == World.ObjectType.OldMan) {
               oldMen.Add((OldMan)obj);
            } else if (rObj.Type == World.ObjectType.Warp) {
               warps.Add((Warp)obj);
            } else if (rObj.Type == World.ObjectType.FireBasin) {
               fireBasins.Add((FireBasin)obj);
            }
            break;
         }
      }

      if (HaveFinishedLoading) {
         return 1;
      }
      return (float)nextObjectToLoad / (float)staticObjects.Count;
   }

   private void PlayTriggerUnlockSound(ITriggerGroup triggerGroup) {
      Services.AudioManager.PlayOneShot(_triggerUnlockSounds, AudioManager.AudioLayer.World);
   }

   /// <summary>
   /// These types count as enemies for CheckMonsterDoors and DeactivateAllEnemies. A type missing
   /// from this list is left out of the alive check.
   /// </summary>
   private bool IsEnemy(World.ObjectType objectType) {
      switch (objectType) {
         case World.ObjectType.BabyBubble:
         case World.ObjectType.Bat:
         case World.ObjectType.BatBig:
         case World.ObjectType.Bubble:
         case World.ObjectType.Flame:
         case World.ObjectType.FloatingEye:
         case World.ObjectType.Gel:
         case World.ObjectType.Ghini:
         case World.ObjectType.Ghoul:
         case World.ObjectType.Haunt:
         case World.ObjectType.Ooze:
         case World.ObjectType.Mummy:
         case World.ObjectType.Quadrok:
         case World.ObjectType.Slime:
         case World.ObjectType.Slug:
         case World.ObjectType.Sprite:
         case World.ObjectType.Wallmaster:
         case World.ObjectType.Wraith:
         case World.ObjectType.ZubBig:
         case World.ObjectType.ZubSmall:
         case World.ObjectType.Deathweaver:
         return true;

         default:
         return false;
      }
   }

   /// <summary>
   /// Opens every warp created in this room and records each warp's ID in the active profile.
   /// </summary>
   public void ActivateWarps() {
      foreach (Warp warp in warps) {
         warp.Open();
         Services.ProfileManager.ActiveProfile.ActivateWarp(warp.WarpID);
      }
   }

   /// <summary>
   /// Needs Initialize first, because it reads assets, floorObject and setupData. withMat also
   /// unloads the cell materials taken from Resources. The material instances created by
   /// renderer.material access are destroyed in either case.
   /// </summary>
   public void Destroy(bool withMat) {
      for (int x = 0; x < assets.GetLength(0); x++) {
         for (int y = 0; y < assets.GetLength(1); y++) {
            for (int z = 0; z < assets.GetLength(2); z++) {
               GameObject go = GetRoomMeshObject(x, y, z);
               if (go != null) Object.Destroy(go.renderer.material);
               if (assets[x, y, z].Mesh != null) Resources.UnloadAsset(assets[x, y, z].Mesh);
               if (assets[x, y, z].Text != null) Resources.UnloadAsset(assets[x, y, z].Text);
               if (withMat && assets[x, y, z].Material != null) Resources.UnloadAsset(assets[x, y, z].Material);
               if (assets[x, y, z].Particles != null) Object.Destroy(assets[x, y, z].Particles);
            }
         }
      }

      _lightMap.Destroy();

      Object.Destroy(floorObject.renderer.material);
      Object.Destroy(floorObject);

      // After this objects is null, so no transition method may be called on this room again.
      foreach (IRoomObject obj in objects) {
         obj.DestroyVisuals(this);
      }
      objects = null;

      foreach (ITriggerGroup group in setupData.TriggerGroups) {
         if (group == setupData.MonsterTriggerGroup) {
            continue;
         }

         group.AllTriggersActivated -= PlayTriggerUnlockSound;
         group.AllTriggersActivated -= SaveProfile;
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.Destroy(this);
      }
   }

   /// <summary>
   /// The object is queued until the next AddRemove, so one added during a phase starts receiving
   /// calls from the following phase.
   /// </summary>
   public void AddObject(IRoomObjectTransitions obj) {
      transitionObjectsToAdd.Add(obj);
   }

   public void RemoveObject(IRoomObjectTransitions obj) {
      transitionObjectsToRemove.Add(obj);
   }

   /// <summary>
   /// The light map joins the transition objects at the start of every entry and is removed at
   /// ExitTransitionEnd. The AddRemove before the loops lets it, and anything else queued since the
   /// last phase, receive this call.
   /// </summary>
   public void EnterTransitionBegin(ITransportationObject entryObject) {
      AddObject(_lightMap);
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.EnterTransitionBegin();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.EnterTransitionBegin();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.EnterTransitionBegin();
      }

      AddRemove();
   }

   public void EnterTransitionTick(float f) {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.EnterTransitionTick(f);
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.EnterTransitionTick(f);
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.EnterTransitionTick(f);
      }

      AddRemove();
   }

   public void EnterTransitionEnd() {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.EnterTransitionEnd();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.EnterTransitionEnd();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.EnterTransitionEnd();
      }
      AddRemove();

      // I dislike that I make a special case of this, but we can't check monster
      // doors until the next frame, since objects must have had a chance to move
      // themselves.
      Services.CoroutineManager.StartCoroutine(CheckMonsterDoorsNextFrame());
   }

   private IEnumerator CheckMonsterDoorsNextFrame() {
      yield return null;
      CheckMonsterDoors();
   }

   public void PreExitBegin(ITransportationObject triggeredObject) {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.PreExitBegin();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.PreExitBegin();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.PreExitBegin();
      }

      AddRemove();
   }

   public void PreExitTick(float f) {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.PreExitTick(f);
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.PreExitTick(f);
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.PreExitTick(f);
      }

      AddRemove();
   }

   public void PreExitEnd() {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.PreExitEnd();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.PreExitEnd();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.PreExitEnd();
      }

      AddRemove();
   }

   public void ExitTransitionBegin(ITransportationObject triggeredObject) {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.ExitTransitionBegin();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.ExitTransitionBegin();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.ExitTransitionBegin();
      }

      AddRemove();
   }

   public void ExitTransitionTick(float f) {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.ExitTransitionTick(f);
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.ExitTransitionTick(f);
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.ExitTransitionTick(f);
      }

      AddRemove();
   }

   public void ExitTransitionEnd() {
      AddRemove();

      foreach (IRoomObject obj in objects) {
         obj.ExitTransitionEnd();
      }

      foreach (IStaticRoomObject obj in staticObjects) {
         obj.ExitTransitionEnd();
      }

      foreach (IRoomObjectTransitions obj in transitionObjects) {
         obj.ExitTransitionEnd();
      }
      AddRemove();

      // The removal is only queued; it takes effect at the next AddRemove, which happens at the
      // start of the next transition call.
      RemoveObject(_lightMap);
   }

   /// <summary>
   /// Additions are applied before removals, so an object queued for both in one batch ends up
   /// removed. List.Remove drops only the first match, so an object added twice and removed once
   /// stays in the list.
   /// </summary>
   private void AddRemove() {
      foreach (IRoomObjectTransitions obj in transitionObjectsToAdd) {
         transitionObjects.Add(obj);
      }

      foreach (IRoomObjectTransitions obj in transitionObjectsToRemove) {
         transitionObjects.Remove(obj);
      }

      transitionObjectsToAdd.Clear();
      transitionObjectsToRemove.Clear();
   }

   /// <summary>
   /// The explosion area starts one unit below the truncated bomb position on both axes, e.g. a
   /// bomb at (5.7, 3.2) gives an origin of (4, 2), and its size comes from the bomb constants.
   /// Closed bombable doors in the area activate their trigger group and every bomb block in it
   /// blows up, but only blocks affect the return value.
   /// </summary>
   public bool CheckBombables(Vector2 bombWorldPosition) {
      var size = new Rectangle(
         (int)bombWorldPosition.x - 1,
         (int)bombWorldPosition.y - 1,
         Core.Constants.Bomb.ExplosionSizeX,
         Core.Constants.Bomb.ExplosionSizeY
      );

      foreach (NewDoor door in bombableDoors) {
         if (!door.IsOpen && size.Contains(door.WorldPosition)) {
            door.TriggerGroup.ActivateByBomb();
         }
      }

      bool activated = false;
      foreach (BombBlock block in bombableBlocks) {
         if (size.Contains(block.WorldPosition)) {
            activated = true;
            block.BlowUp();
         }
      }

      return activated;
   }

   /// <summary>
   /// Tests a 1×1 rectangle at the truncated position, e.g. (4.9, 2.1) checks (4, 2), and returns
   /// true at the first burning basin inside it.
   /// </summary>
   public bool CheckActiveFireBasin(Vector2 position) {
      var size = new Rectangle((int)position.x, (int)position.y, 1, 1);

      foreach (FireBasin tCandle in fireBasins) {
         if (tCandle.IsBurning && size.Contains(tCandle.WorldPosition)) {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// Activates the monster trigger group only when no enemy and no old man of the room is alive. A
   /// room with neither counts as cleared.
   /// </summary>
   public void CheckMonsterDoors() {
      // Deactivate monster doors on jennycide

      bool hasEnded = true;

      foreach (Enemy enemy in enemies) {
         if (enemy.IsAlive) {
            hasEnded = false;
            break;
         }
      }

      if (hasEnded) {
         foreach (OldMan oldMan in oldMen) {
            if (oldMan.IsAlive) {
               return;
            }
         }

         setupData.MonsterTriggerGroup.ActivateByJennycide();
      }
   }

   public ITriggerGroup MonsterTriggerGroup {
      get { return setupData.MonsterTriggerGroup; }
   }

   /// <summary>
   /// The argument must be null or an Enemy, because the cast throws otherwise. The matching enemy
   /// keeps running while all the others are stopped.
   /// </summary>
   public void DeactivateAllEnemies(object exception = null) {
      var exceptionEnemy = (Enemy)exception;
      foreach (Enemy enemy in enemies) {
         if (enemy != exceptionEnemy) {
            enemy.Stop();
         }
      }
   }

   #endregion // IRoom Members
}
