/*
 * Runs a multi-phase boss fight. After an intro sequence, a looping coroutine runs one phase
 * coroutine for each Phases value. Each phase moves the boss around the arena and fires bombs,
 * enemies, fire basins or blocks that arc onto tiles before becoming active. Shots go through two
 * nested shooter classes that track their coroutines, so a phase's cleanup can cancel them and
 * destroy objects still in flight. The static phase value outlives a single spawn; OnDeath turns
 * each zero-health event into a phase change by setting phaseEnd and the next phase's health, and
 * the running phase then jumps to its cleanup. End deals lethal damage with actuallyDead set,
 * after which NormalDieEffect fades the boss out and drops a chest and then stairs into the room.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using Core;
using Core.Collision;
using Core.ConstantTypes;
using Core.Utility;
using World;
using World.Settings;
using World.Interfaces;

/// <summary>
/// Boss enemy whose visuals, shooters and behaviour are created only while the active profile has
/// not yet defeated the castle boss; after that defeat most entry points skip their work and leave
/// the fields null.
/// </summary>
public class MechaItan : Enemy, IBlockableEnemy, IBoss
{
    /// <summary>
    /// Signature shared by the seven phase coroutines stored in phaseFuncs and indexed by the
    /// current Phases value.
    /// </summary>
    private delegate System.Collections.IEnumerator phaseFunc();

    private delegate void __shootCallback(UnityEngine.Component go);

    /// <summary>
    /// Extra collision tags OR-ed into a landed object's collider before its final placement test,
    /// used for old men and fired blocks so that they also collide with these categories when
    /// deciding whether they may stay.
    /// </summary>
    private const CollisionTags ShotLandingCollisionTags = (CollisionTags)8388641;

    /// <summary>
    /// Twelve taunt keys picked at random by ShowSpeechbubble; the closing taunt key is passed
    /// separately and is not part of this array.
    /// </summary>
    private static readonly string[] tauntTexts = new string[]
    {
         "ItanTaunt_00",
        "ItanTaunt_01",
        "ItanTaunt_02",
        "ItanTaunt_03",
        "ItanTaunt_04",
        "ItanTaunt_05",
        "ItanTaunt_06",
        "ItanTaunt_07",
        "ItanTaunt_08",
        "ItanTaunt_09",
        "ItanTaunt_10",
        "ItanTaunt_11",

    };

    /// <summary>
    /// Pancake prefab fired by pancakeShooter; the list below is handed to that shooter, which adds
    /// each landed pancake and removes ones that fail to land.
    /// </summary>
    [SerializeField] private Pancake _pancakePrefab = null;
    private List<Pancake> pancakes = new List<Pancake>();

    /// <summary>
    /// Bomb prefab and live bomb list; bombShooter shares the list so that clearing it can drop a
    /// bomb that is still in the air.
    /// </summary>
    [SerializeField] private Bomb _bombPrefab = null;
    private List<Bomb> bombs = new List<Bomb>();

    /// <summary>
    /// Contact hitbox registered in OnSpawn with AttackCollision as its callback and unregistered
    /// in OnDespawn; touching it hurts and knocks back the player.
    /// </summary>
    [SerializeField] private RectCollider _damageBox = null;

    /// <summary>
    /// Shadow instantiated under each object fired by the General Shooter path, and under stairs
    /// and chest; enemy shots reuse the enemy's own shadow sprite instead.
    /// </summary>
    [SerializeField] private GameObject _shadowPrefab = null;
    [SerializeField] private OldMan _oldmanPrefab = null;
    [SerializeField] private Titan _titanPrefab = null;
    [SerializeField] private FireBasin _fireBasinPrefab = null;
    [SerializeField] private Fishbun _fishbunPrefab = null;
    [SerializeField] private PetalSlug _petalSlugPrefab = null;
    [SerializeField] private PushBlock _pushBlockPrefab = null;
    [SerializeField] private Block _blockPrefab = null;
    [SerializeField] private MagmaBall _magmaBallPrefab = null;
    [SerializeField] private AudioSource _introFlashSound = null;
    [SerializeField] private AudioSource _fadingInSound = null;
    [SerializeField] private SpeechBubble _speechBubblePrefab;
    /// <summary>
    /// Sound arrays are passed whole to PlayOneShot, which receives the full set for each landing,
    /// movement or shot sound.
    /// </summary>
    [SerializeField] private AudioSource[] _enemiesLandSounds;
    [SerializeField] private AudioSource[] _fireLandsSounds;
    [SerializeField] private AudioSource[] _movingSounds;
    [SerializeField] private AudioSource[] _shootSounds;
    [SerializeField] private AudioSource[] _titanLandsSounds;

    /// <summary>
    /// Live lists of everything the boss has fired; phase cleanups kill or clear them, and
    /// ClearAllNullListItems prunes destroyed entries before caps are checked.
    /// </summary>
    private List<Titan> titans = new List<Titan>();
    private List<OldMan> oldmen = new List<OldMan>();
    private List<FireBasin> fireBasins = new List<FireBasin>();
    private List<Fishbun> fishbuns = new List<Fishbun>();
    private List<PetalSlug> petalSlugs = new List<PetalSlug>();
    private List<PushBlock> pushBlocks = new List<PushBlock>();
    private List<Block> blocks = new List<Block>();
    /// <summary>
    /// Tiles that random enemy landings must avoid. FirePortalIcePhase fills ignoreTiles with the
    /// tiles it drops blocks on. EnemyShooter adds each chosen landing tile to tempIgnoreTiles,
    /// which phases clear at the start of a volley so that enemies in one volley do not pick the
    /// same tile.
    /// </summary>
    private List<Point> ignoreTiles = new List<Point>();
    private List<Point> tempIgnoreTiles = new List<Point>();
    private List<MagmaBall> magmaBalls = new List<MagmaBall>();
    
    /// <summary>
    /// Static stairs and chest placed in the room by other code through these setters; ShootStairs
    /// and ShootChest dereference them, so both must be assigned before the death sequence reaches
    /// those calls.
    /// </summary>
    private static NewStair stairs = null;
    public static NewStair Stairs { get { return stairs; } set { stairs = value; } }
    private static Chest chest = null;
    public static Chest Chest { get { return chest; } set { chest = value; } }
    private SpriteAnimation sprite;
    /// <summary>
    /// Handles for the phase loop and bobbing coroutines; started together in OnSpawn and stopped
    /// in OnDespawn and Stop, while End stops the behaviour loop alone.
    /// </summary>
    private ICoroutineID behaviorCoroutine;
    private ICoroutineID bobbingCoroutine;
    private bool isSpawned = false;

    /// <summary>
    /// Static flag set at the start of Spawn and cleared in OnDespawn, readable by other code while
    /// a fight is in progress.
    /// </summary>
    public static bool IsSpawned { get; private set; }

    /// <summary>
    /// Built in CreateVisuals in the same order as the Phases enum values 0 to 6, so Behavior can
    /// index it with (int)phase.
    /// </summary>
    private phaseFunc[] phaseFuncs;

    /// <summary>
    /// Raised by OnDeath, or by a phase itself, to make the running phase coroutine leave its loop;
    /// each phase's cleanup resets it to false before returning, and OnDeath will not advance the
    /// phase again while it is set.
    /// </summary>
    private bool phaseEnd = false;
    /// <summary>
    /// Set by End just before the lethal hit, so OnDeath runs the real death instead of treating
    /// zero health as the end of a phase.
    /// </summary>
    private bool actuallyDead = false;
    /// <summary>
    /// Set when the room is entered after the boss was already defeated, so PreExitBegin skips base
    /// exit handling for a boss that never started.
    /// </summary>
    private bool notSpawned = false;

    /// <summary>
    /// Last Idle frame seen by LateUpdate; the movement sound plays when the frame changes from
    /// non-zero to 0.
    /// </summary>
    private int prevFrame = -1;

    private SpeechBubble speechBubble;

    private EnemyShooter<Pancake> pancakeShooter;
    private EnemyShooter<Fishbun> fishbunShooter;
    private EnemyShooter<PetalSlug> petalslugShooter;
    private EnemyShooter<Titan> titanShooter;
    private EnemyShooter<OldMan> oldManShooter;
    private GeneralShooter<Bomb> bombShooter;
    private GeneralShooter<FireBasin> fireBasinShooter;
    private GeneralShooter<PushBlock> pushBlockShooter;
    private GeneralShooter<Block> blockShooter;

    /// <summary>
    /// While true, shot coroutines stop yielding, so their wind-up and flight run to completion
    /// inside one step, and landed objects are destroyed instead of activated. Phase cleanups set
    /// it, then reset it two frames later.
    /// </summary>
    private bool skipShoot = false;

    /// <summary>
    /// Sum of the five enemy lists, used to gate waves in FirePortalIcePhase; destroyed enemies
    /// still count until ClearAllNullListItems removes them.
    /// </summary>
    private int activeEnemies { get { return pancakes.Count + fishbuns.Count + oldmen.Count + titans.Count + petalSlugs.Count; } }

    /// <summary>
    /// Static so that the phase reached survives despawn and respawn of the boss object; null means
    /// no fight is in progress, and OnSpawn starts at Fire when it finds null.
    /// </summary>
    private static Phases? phase = null;

    /// <summary>
    /// Values double as indexes into phaseFuncs and Constants.MechaItan.PhaseHealths; the
    /// single-element phases come first, then pairs, then all three.
    /// </summary>
    public enum Phases
    {
        Fire = 0,
        Portal = 1,
        Ice = 2,

        FirePortal = 3,
        FireIce = 4,
        PortalIce = 5,

        FirePortalIce = 6,

        /// <summary>
        /// Not a playable phase: CurrentPhase reports it while phase is null.
        /// </summary>
        Num = 7,
    }

    /// <summary>
    /// Forgets the stored phase so that the next spawn restarts the fight at Fire with full
    /// first-phase health.
    /// </summary>
    public static void ResetPhase()
    {
        phase = null;
    }

    /// <summary>
    /// Cancels every in-flight shot coroutine and destroys what those shots were carrying. The null
    /// checks are needed because Initialize creates the shooters only for a boss that is not yet
    /// defeated.
    /// </summary>
    private void ClearAllShooters()
    {
        if (pancakeShooter != null) pancakeShooter.Clear();
        if (fishbunShooter != null) fishbunShooter.Clear();
        if (petalslugShooter != null) petalslugShooter.Clear();
        if (titanShooter != null) titanShooter.Clear();
        if (oldManShooter != null) oldManShooter.Clear();
		if (bombShooter != null) bombShooter.Clear();
		if (fireBasinShooter != null) fireBasinShooter.Clear();
		if (pushBlockShooter != null) pushBlockShooter.Clear();
		if (blockShooter != null) blockShooter.Clear();
	}

    public Phases CurrentPhase { get { return phase ?? Phases.Num; } }

    /// <summary>
    /// Identifies this enemy to the world code as the MechaItan object type.
    /// </summary>
    public override World.ObjectType Type
    {
        get
        {
            return World.ObjectType.MechaItan;
        }
    }

    /// <summary>
    /// Skipped entirely once the profile has defeated the castle boss, leaving sprite, phaseFuncs
    /// and speechBubble null. Otherwise it creates the boss animation one unit nearer the camera on
    /// z, fully transparent until Introing fades it in, and registers this object as CurrentBoss.
    /// </summary>
    public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value == false)
        {
            base.CreateVisuals(tilePosition, owningRoom);

            sprite = Services.AnimationManager.CreateAnimation("MechaItan", transform);
            sprite.Transform.localPosition += new Vector3(0f, 0f, -1f); 
            sprite.Alpha = 0f;

            Set(Constants.MechaItan, sprite.GameObject, false);

            phaseFuncs = new phaseFunc[]
            {
                FirePhase,
                PortalPhase,
                IcePhase,
                FireAndPortalPhase,
                FireAndIcePhase,
                PortalAndIcePhase,
                FirePortalIcePhase,
            };

            // One bubble instance is kept for the boss's lifetime and parented to it so it follows
            // the bobbing, moving boss; each message reuses it.
            speechBubble = (SpeechBubble)Instantiate(_speechBubblePrefab);
            speechBubble.transform.parent = transform;

            CurrentBoss = this;
        }
    }

    /// <summary>
    /// Runs the bubble sequence on the global coroutine manager so that it can outlive the phase
    /// coroutine that asked for it; no bubble is shown when SpawnedByBoss is set.
    /// </summary>
    private void CreateBubble(string message)
    {
        if (SpawnedByBoss == false)
        {
            Services.CoroutineManager.StartCoroutine(CreatingBubble(message));
        }
    }

    /// <summary>
    /// Safe to call before a bubble exists; the flags pass straight to Deactivate to choose a fast
    /// removal and self-destruction.
    /// </summary>
    private void RemoveBubble(bool quickRemove = false, bool autoDestroy = false)
    {
        if (speechBubble == null)
        {
            return;
        }

        speechBubble.Deactivate(quickRemove, autoDestroy);
    }

    /// <summary>
    /// Dismisses the current bubble, waits two frames so the deactivation can start, then waits
    /// until the old bubble reports Ended, so a new message never overlaps a fading one.
    /// </summary>
    private IEnumerator CreatingBubble(string message)
    {
        RemoveBubble();

        yield return null;
        yield return null;

        while (speechBubble.Ended == false)
        {
            yield return null;
        }

        // The collider centre's y is negated to turn collider coordinates into transform space, as
        // done for every position in this class, then the old man's bubble offset is added.
        Vector3 centerPosition = new Vector3(Character.Collider.Center.x,
                                                -Character.Collider.Center.y,
                                                this.transform.position.z) + Constants.OldMan.SpeechBubbleOffset;
        speechBubble.Activate(message, centerPosition, this.transform);
        // Re-parented after Activate so that the bubble keeps following the boss.
        speechBubble.transform.parent = transform;
    }

    /// <summary>
    /// Creates the shooters against the boss's own lists, so landed enemies appear in pancakes,
    /// titans and the rest. An onAnimate delegate sets each enemy's starting animation during
    /// flight; fishbun passes null and so gets the default "IdleRight". The old man's collision
    /// check returns false, so a random old man landing never stops early and uses the fourth
    /// candidate tile.
    /// </summary>
    public override void Initialize()
    {
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value == false)
        {
			base.Initialize();
			sprite.Play("Idle");

            fishbunShooter = new EnemyShooter<Fishbun>(
                this,
                _fishbunPrefab,
                _enemiesLandSounds,
                fishbuns,
                null,
                null);

            pancakeShooter = new EnemyShooter<Pancake>(
                this,
                _pancakePrefab,
                _enemiesLandSounds,
                pancakes,
                delegate (Pancake e) {},
                null);

            titanShooter = new EnemyShooter<Titan>(
                this,
                _titanPrefab,
                _titanLandsSounds,
                titans,
                delegate (Titan e) { e.TheAnimator.Sprite.Play("Down"); },
                null);

            petalslugShooter = new EnemyShooter<PetalSlug>(
                this,
                _petalSlugPrefab,
                _enemiesLandSounds,
                petalSlugs,
                delegate (PetalSlug e) { e.Sprite.Play("Idle"); },
                null);

            // Added to the petal slug's computed landing position so its sprite lines up with the
            // tile.
            petalslugShooter.PositionAdjust = new Vector3(0.175f, -0.3f, 0f);

            oldManShooter = new EnemyShooter<OldMan>(
                this,
                _oldmanPrefab,
                _enemiesLandSounds,
                oldmen,
                delegate (OldMan e) {},
                delegate (RectCollider c, Point t) { return false; });
            // Old men land on their feet position, test landing against the extra tags, and fly
            // with their own ShadowSprite rather than the character shadow used by default.
            oldManShooter.UseFeetPosition = true;
            oldManShooter.AdditionalCollisionTags = ShotLandingCollisionTags;
            oldManShooter.GetShadowSprite = delegate (OldMan e) { return e.ShadowSprite; };

			// General shooters wrap hand-written shot coroutines; each shares the matching list so
			// that cancelling a shot can remove its object from that list.
			bombShooter = new GeneralShooter<Bomb>(bombs);
			fireBasinShooter = new GeneralShooter<FireBasin>(fireBasins);
			blockShooter = new GeneralShooter<Block>(blocks);
			pushBlockShooter = new GeneralShooter<PushBlock>(pushBlocks);
		}
    }

    /// <summary>
    /// Waits until 2 s have passed or the player is within about 3.16 units (squared distance under
    /// 10), then plays the intro and starts the behaviour through OnSpawn. Music is stopped before
    /// the intro, and the shadow is hidden until the intro fades it in.
    /// </summary>
    protected override IEnumerator Spawn()
    {
        IsSpawned = true;
        IntroCutsceneDone = false;
        base.OnSpawn();



        Character.ShadowSprite.Alpha = 0f;

        Services.AudioManager.MusicPlayer.StopAllMusic(false);

        float timer = 2f;
        Player player = Services.Player;
        // Captured once, since the boss does not move during the wait; only the player's distance
        // changes.
        Vector2 P = Character.Position;
        while (timer > 0)
        {
            timer -= Constants.Elapsed;

            Vector2 D = P - player.Position;
            if (D.sqrMagnitude < 10)
                break;

            yield return null;
        }

        // OnSpawn runs only after the full intro, so no phase begins and no contact damage is
        // registered while the cutscene plays.
        yield return Introing();

        OnSpawn();

        spawnCoroutine = null;
        isSpawned = false;
    }

    /// <summary>
    /// Also destroys the animation created in CreateVisuals, which belongs to the boss's transform.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        sprite.Destroy();
    }

    /// <summary>
    /// Sets the phase and health only at the start of a fight. When a stored phase is found, that
    /// phase is resumed; PortalPhase, IcePhase and the three two-element phases reset health
    /// themselves one frame after starting.
    /// </summary>
    protected override void OnSpawn()
    {
        if (phase == null)
        {
            phase = Phases.Fire;

            Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        }

        // Behaviour and bobbing run as separate coroutines so that the vertical bob continues
        // while phases move the boss root.
        behaviorCoroutine = Services.CoroutineManager.StartCoroutine(Behavior());
        bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());

        _damageBox.Register();
        _damageBox.CollisionCallback += AttackCollision;

        // Keeps the room from resetting on player death while the boss is alive;
        // ExitTransitionBegin clears it again.
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value == false)
            Services.Player.IgnoreRestartRoom = true;
    }

    /// <summary>
    /// Runs each enemy through its exit hooks, then schedules its destruction after the given
    /// delay; the old men use true and 0 to finish their exit at once. Each entry is wrapped so
    /// that one failing enemy is logged without stopping the rest. The Unity null test skips
    /// entries already destroyed, and the list is emptied at the end.
    /// </summary>
    private static void DestroyEnemies<T>(List<T> list, bool transitionEnd = false, float delay = 0.1f) where T : Enemy
    {
        if (list == null)
            return;

        foreach (T E in list)
        {
            try
            {
                if (E != null)
                {
                    E.PreExitBegin();

                    if (transitionEnd == true)
                        E.ExitTransitionEnd();

                    GameObject.Destroy(E.gameObject, delay);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(string.Format("Error destroying enemy {0}: {1}",
                    typeof(T), e.Message));
            }
        }

        list.Clear();
    }

    /// <summary>
    /// Kills each enemy through its character, so its own death handling plays, and destroys the
    /// object 2 s later; entries already destroyed are skipped and the list is emptied.
    /// </summary>
    private static void KillEnemies<T>(List<T> enemies) where T : Enemy
    {
        if (enemies == null)
        {
            return;
        }

        foreach (T enemy in enemies)
        {
            if(enemy != null)
            {
                enemy.Character.Kill();
                GameObject.Destroy(enemy.gameObject,2);
            }
        }

        enemies.Clear();
    }

    /// <summary>
    /// Takes each basin through both exit steps, removes its visuals from the active room and
    /// destroys it at once.
    /// </summary>
    private static void ClearFireBasins(List<FireBasin> basins)
    {
        if (basins == null)
            return;

        foreach (FireBasin FB in basins)
        {
            FB.PreExitBegin();
            FB.ExitTransitionEnd();
            FB.DestroyVisuals(Services.World.ActiveRoom);
            Destroy(FB.gameObject);
        }

        basins.Clear();
    }

    /// <summary>
    /// Bombs already in their destroying state are left alone so they can finish; the rest are
    /// deactivated for the boss, hidden, stripped of room visuals and destroyed. The list is
    /// cleared afterwards, so skipped bombs stop being tracked as well.
    /// </summary>
    private static void ClearBombs(List<Bomb> bombs)
    {
        if (bombs == null)
            return;

        foreach (Bomb B in bombs)
        {
            if (B == null || B.IsDestroying)
                continue;

            B.BossDeactivate();

            B.Sprite.GameObject.SetActiveRecursively(false);
            B.DestroyVisuals(Services.World.ActiveRoom);
            Destroy(B.gameObject);
        }

        bombs.Clear();
    }

    /// <summary>
    /// Only starts each ball's exit transition and forgets it; destroying the ball is left to the
    /// ball's own exit handling.
    /// </summary>
    private static void ClearMagmaBalls(List<MagmaBall> balls)
    {
        if (balls == null)
            return;

        foreach (MagmaBall M in balls)
        {
            if (M != null)
                M.ExitTransitionBegin();
        }

        balls.Clear();
    }

    /// <summary>
    /// Starts each push block's exit and destroys it 0.1 s later.
    /// </summary>
    private static void ClearPushBlocks(List<PushBlock> blocks)
    {
        if (blocks == null)
            return;

        foreach (PushBlock PB in blocks)
        {
            if (PB == null)
                continue;

            PB.ExitTransitionBegin();
            Destroy(PB.gameObject, 0.1F);
        }

        blocks.Clear();
    }

    /// <summary>
    /// Runs the block's pre-exit hook and removes its room visuals before destroying it
    /// immediately.
    /// </summary>
    private static void ClearBlocks(List<Block> blocks)
    {
        if (blocks == null)
            return;

        foreach (Block B in blocks)
        {
            if (B == null)
                continue;

            B.PreExitBegin();

            B.DestroyVisuals(Services.World.ActiveRoom);
            Destroy(B.gameObject);
        }

        blocks.Clear();
    }

    /// <summary>
    /// Removes entries that Unity has destroyed, which compare equal to null through IsNull, so
    /// that list counts used as caps reflect live objects.
    /// </summary>
    private static void ClearNullList<T>(List<T> list) where T : UnityEngine.Component
    {
        if (list == null)
            return;
        if (list.Count > 0)
            list.RemoveAll(IsNull<T>);
    }

    /// <summary>
    /// Prunes the five enemy lists plus bombs and magma balls; the fire basin, push block and block
    /// lists are not pruned here.
    /// </summary>
    private void ClearAllNullListItems()
    {
        ClearNullList(pancakes);
        ClearNullList(titans);
        ClearNullList(fishbuns);
        ClearNullList(petalSlugs);
        ClearNullList(oldmen);
        ClearNullList(bombs);
        ClearNullList(magmaBalls);
    }

    /// <summary>
    /// Shooters are cleared before the lists so that objects still in flight are removed and
    /// destroyed by their shooter first. Stop passes true to remove only the enemies and keep
    /// bombs, basins, blocks and magma balls.
    /// </summary>
    private void DestroyAllThings(bool justEnemies = false)
    {
        if (!justEnemies)
        {
            ClearAllShooters();

            ClearBombs(bombs);
            ClearPushBlocks(pushBlocks);
            ClearFireBasins(fireBasins);
            ClearMagmaBalls(magmaBalls);
            ClearBlocks(blocks);
        }

        DestroyEnemies(pancakes);
        DestroyEnemies(titans);
        DestroyEnemies(fishbuns);
        DestroyEnemies(petalSlugs);
        DestroyEnemies(oldmen, true, 0);
    }

    /// <summary>
    /// Stops both coroutines, marks cutscene 14 as watched and removes everything the boss fired.
    /// skipShoot is left true, so any shot coroutine still running lands at once and discards its
    /// object; NormalDieEffect resets it before the chest drop. A failure during removal is logged
    /// so that despawn still completes.
    /// </summary>
    protected override void OnDespawn()
    {
        IsSpawned = false;
        base.OnDespawn();

        _damageBox.CollisionCallback -= AttackCollision;

        _damageBox.Unregister();

        bobbingCoroutine.Stop();
        bobbingCoroutine = null;

        behaviorCoroutine.Stop();
        behaviorCoroutine = null;

        Services.ProfileManager.ActiveProfile.SetCutsceneWatched(14, true);

        skipShoot = true;

        try
        {
            DestroyAllThings();
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Like OnDespawn but keeps the damage box registered and removes only enemies.
    /// </summary>
    public override void Stop()
    {
        base.Stop();

        bobbingCoroutine.Stop();
        bobbingCoroutine = null;

        behaviorCoroutine.Stop();
        behaviorCoroutine = null;

        skipShoot = true;

        DestroyAllThings(true);
    }

    /// <summary>
    /// Intro timeline: the camera cutscene starts, then after 3 s a flash sound and four screen
    /// flashes spaced 0.2, 1.6 and 0.2 s apart, then cutscene 20, boss music and a 4 s fade-in.
    /// IntroCutsceneDone turns true 0.25 s after the boss is fully visible, and Spawn continues
    /// 0.75 s after that.
    /// </summary>
    private IEnumerator Introing()
    {
        IntroCutsceneDone = false;

        Services.WorldCamera.BossIntroCutscene(this);

        yield return Core.Utility.Coroutines.WaitForTime(3f, UpdateLayer.World);

        Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World);
        // One frame separates the flash sound from the first flash.
        yield return null;
        Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);

        yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2f, 0.2f);

        yield return Core.Utility.Coroutines.WaitForTime(1.6f, UpdateLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);

        yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.World);
        Services.PostProcessCamera.Overlay.Flash(2f, 0.3f);

        yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.World);

        Services.CutsceneManager.Trigger(20, Character.Collider.Center, string.Empty, 0, true, true);
        yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.World);

        Services.AudioManager.MusicPlayer.BossSpawn("FINALBOSS");
        Services.AudioManager.PlayOneShot(_fadingInSound, AudioManager.AudioLayer.World);
        sprite.Play("Idle");

        float counter = 0f;
        Character.ShadowSprite.Visible = true;
        float startingShadowAlpha = Constants.MechaItan.ShadowAlpha;
        Character.ShadowSprite.Alpha = 0f;
        // The shadow follows the body's alpha scaled by the configured shadow alpha; for example,
        // at counter 1 s the body alpha is 0.25 and the shadow is 0.25 times ShadowAlpha.
        while (counter < 4f)
        {
            counter += Constants.Elapsed;
            this.sprite.Alpha = counter / 4f;

            Character.ShadowSprite.Alpha = this.sprite.Alpha * startingShadowAlpha;

            yield return null;
        }

        // Values are set exactly afterwards because the last step can carry counter past 4.
        Character.ShadowSprite.Alpha = startingShadowAlpha;

        sprite.Alpha = 1f;
        yield return Core.Utility.Coroutines.WaitForTime(0.25f, UpdateLayer.World);

        IntroCutsceneDone = true;

        yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.World);
    }

    /// <summary>
    /// Runs the coroutine for the current phase, waits 1 s, then reads phase again. Phases advance
    /// phase themselves or through OnDeath, so the next pass picks the next entry. End stops this
    /// loop after the last phase.
    /// </summary>
    private IEnumerator Behavior()
    {
        while (true)
        {
            yield return phaseFuncs[(int)phase]();
            yield return Core.Utility.Coroutines.WaitForTime(1f, UpdateLayer.World);
        }
    }

    /// <summary>
    /// Linear scan of both ignore lists comparing X and Y; used when EnemyShooter picks a random
    /// landing tile.
    /// </summary>
    private bool ShouldBeIgnored(Point tile)
    {
        foreach (Point p in ignoreTiles)
        {
            if (p.X == tile.X && p.Y == tile.Y)
                return true;
        }
        foreach (Point p in tempIgnoreTiles)
        {
            if (p.X == tile.X && p.Y == tile.Y)
                return true;
        }

        return false;
    }

	/// <summary>
	/// Puts the object at its launch point with the sprite raised and the shadow at full size; it
	/// must run before AnimateShootingObject so the first frame does not show the object at its old
	/// position.
	/// </summary>
	private void StartAnimateShootingObject(Transform mainObj, Transform spriteObj, Transform shadowObj, ShootAnimatePositions pos)
	{
		mainObj.position = pos.startPosition;
		spriteObj.localPosition = pos.spriteStart;
		shadowObj.localScale = pos.shadowScaleFinal;

		Position2D.SetDepth(shadowObj, Constants.DepthOrder.Shadow);
	}

	/// <summary>
	/// Moves the object in a straight line from start to final position while the sprite follows a
	/// curve through spriteTop and the shadow scale passes toward the zero control point and back.
	/// After the halfway mark counter gains an extra 1.5 × Elapsed × (fraction − 0.5) each step;
	/// for example, with time 3, step 1/60 and counter 2.25, the extra is 1/160, so the fall speeds
	/// up. The last step can carry percentDone slightly past 1.
	/// </summary>
	private IEnumerator AnimateShootingObject(float time, Transform mainObj, Transform spriteObj, Transform shadowObj, ShootAnimatePositions pos)
	{
		float counter = 0f;

		// The local copy refers to the boss animation; it is switched back to Idle once the Shoot
		// animation finishes during the flight.
		SpriteAnimation sprite = this.sprite;
		while (counter < time)
		{
			if (sprite.IsDone == true)
				sprite.Play("Idle");

			counter += Constants.Elapsed;
			if (counter > time * 0.5f)
				counter += Constants.Elapsed * 1.5f * (counter / time - 0.5f);
			float percentDone = counter / time;

			mainObj.position = Misc.LinearStep(pos.startPosition, pos.finalPosition, percentDone);
			spriteObj.localPosition = Misc.QuadraticBezierCurve(pos.spriteStart, pos.spriteTop, pos.spriteFinal, percentDone);
			shadowObj.localScale = Misc.QuadraticBezierCurve(pos.shadowScaleFinal, pos.shadowScaleTop, pos.shadowScaleFinal, percentDone);
			Position2D.SetDepth(shadowObj, Constants.DepthOrder.Shadow);

			// Without the yield, the whole flight finishes inside the current step while skipShoot
			// is set.
			if (skipShoot == false)
				yield return null;
		}
	}

	/// <summary>
	/// Start, peak and end values for one arcing shot: root positions, sprite local offsets and
	/// shadow scales.
	/// </summary>
	private struct ShootAnimatePositions
	{
		public Vector3 startPosition, finalPosition;
		public Vector3 spriteStart, spriteTop, spriteFinal;
		public Vector3 shadowScaleTop, shadowScaleFinal;
    }

    /// <summary>
    /// Builds the arc for a shot landing on landingTile. The tile's world position has its y
    /// negated and its depth recomputed. The sprite starts 3 units up and 3 toward the camera from
    /// its resting local position, peaking at 10 and 10. The shadow scale runs from (1, 1, 0)
    /// toward zero and back. Callers override fields where their object differs.
    /// </summary>
    private static ShootAnimatePositions MakePositionVariables(Point landingTile, Vector3 startPosition, GameObject spriteObject, GameObject shadowObject)
    {
        ShootAnimatePositions pos;
        pos = new ShootAnimatePositions();
        pos.finalPosition = (Vector3)Position.ToWorldPosition(landingTile);
        pos.finalPosition.y = -pos.finalPosition.y;
        pos.finalPosition.z = Position2D.GetDepth(pos.finalPosition);

        pos.startPosition = startPosition;

        pos.spriteFinal = spriteObject.transform.localPosition;
        pos.spriteStart = pos.spriteFinal + new Vector3(0f, 3f, -3f);
        pos.spriteTop = pos.spriteFinal + new Vector3(0f, 10f, -10f);

        pos.shadowScaleFinal = new Vector3(1, 1, 0);
        pos.shadowScaleTop = Vector3.zero;

        return pos;
    }

    /// <summary>
    /// Creates a fresh shadow under the shot object at a fixed local offset;
    /// StartAnimateShootingObject then replaces the 0.6 scale with shadowScaleFinal.
    /// </summary>
    private static GameObject MakeShadowObject(GameObject prefab, Transform parent)
    {
        GameObject shadowObject = Instantiate(prefab) as GameObject;
        shadowObject.SetActiveRecursively(true);
        shadowObject.transform.parent = parent;
        shadowObject.transform.localPosition = new Vector3(0.5f, -0.5f, 0.5f);
        shadowObject.transform.localScale = new Vector3(0.6f, 0.6f, 0);

        return shadowObject;
    }

    /// <summary>
    /// Fires a bomb after a 12-frame wind-up. Without a given tile it tries up to four random
    /// tiles: X 72 to 80 and Y 44 to 48 when keepInCenter, otherwise X 70 to 82 and Y 44 to 49,
    /// with Y fixed at 41 when toprow. Each candidate is tested with the boss's own collider
    /// against blocking tiles; after four failures the last candidate is used anyway.
    /// </summary>
    private IEnumerator ShootBomb(GeneralShooterContext context, bool lit = false, bool toprow = false, Point? tile = null, bool keepInCenter = false)
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = Point.Zero;
        if (tile != null)
            landingTile = tile.Value;
        else
            for (int i = 0; i < 4; ++i)
            {
                if (keepInCenter)
                {
                    landingTile.X = 72 + UnityEngine.Random.Range(0, 9);
                    landingTile.Y = ((toprow) ? (41) : (44 + UnityEngine.Random.Range(0, 5)));
                }
                else
                {
                    landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                    landingTile.Y = ((toprow) ? (41) : (44 + UnityEngine.Random.Range(0, 6)));
                }
                // The collider's tags are swapped for the test and restored on both branches,
                // since the boss collider keeps being used for its own collisions.
                CollisionTags prevTags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.BlockingTile;
                if (CollisionManager.CanColliderBeHere(Character.Collider, landingTile) == true)
                {
                    Character.Collider.CollidesWithTags = prevTags;
                    break;
                }
                else
                {
                    Character.Collider.CollidesWithTags = prevTags;
                    continue;
                }
            }

        // The bomb is created at the landing tile and listed before its flight; context.ShotObject
        // lets bombShooter.Clear destroy it mid-air, and it is reset after landing so a later
        // Clear leaves the landed bomb alone.
        Bomb bomb = Instantiate(_bombPrefab) as Bomb;
        bomb.SpawnedByBoss = true;
        bomb.CreateVisuals(landingTile, Services.World.ActiveRoom);
        bombs.Add(bomb);
        context.ShotObject = bomb;

        GameObject spriteObject = bomb.GetComponentInChildren<PackedSprite>().gameObject;
		GameObject shadowObject = MakeShadowObject(_shadowPrefab, bomb.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(bomb.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, bomb.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, bomb.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);

        RectCollider rCol = bomb.GetComponentInChildren<RectCollider>();

        // The landing test uses the final position converted back to collider space. If the spot
        // is occupied, or the phase is shutting down, the bomb is dropped from the list and
        // destroyed, and the despawn particles appear only in the occupied case.
        if (skipShoot || !CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false))
        {
            bombs.Remove(bomb);
            if (skipShoot == false)
            {
                Transform particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2f);
            }
            GameObject.Destroy(bomb.gameObject);
        }
        else
        {
            // The flight shadow is no longer needed once the bomb enters the room.
            GameObject.Destroy(shadowObject);
            bomb.EnterTransitionBegin();
            bomb.EnterTransitionEnd();
            if (lit)
                bomb.Light();
        }
    }

    /// <summary>
    /// Fires a fire basin, unlit, onto a given tile or a random tile in X 70 to 82 and Y 44 to 49,
    /// with no blocking-tile retries and no occupancy test on landing. Only skipShoot discards it;
    /// otherwise it is moved to trigger depth and entered into the room.
    /// </summary>
    private IEnumerator ShootFirebasin(GeneralShooterContext context, Point? tile = null)
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = Point.Zero;
        if (tile != null)
            landingTile = tile.Value;
        else
        {
            landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
            landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);
        }

        FireBasin fireBasin = Instantiate(_fireBasinPrefab) as FireBasin;
        fireBasin.SpawnedByBoss = true;
        fireBasin.CreateVisuals(landingTile, Services.World.ActiveRoom);
        fireBasin.Sprite.Play("Extinguished");
        fireBasins.Add(fireBasin);
        context.ShotObject = fireBasin;

        GameObject spriteObject = fireBasin.GetComponentInChildren<PackedSprite>().gameObject;
        GameObject shadowObject = MakeShadowObject(_shadowPrefab, fireBasin.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(fireBasin.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, fireBasin.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        Position2D.SetDepth(fireBasin.transform, Constants.DepthOrder.Trigger);
        Services.AudioManager.PlayOneShot(_fireLandsSounds, fireBasin.transform.position, AudioManager.AudioLayer.World);

        if(skipShoot)
        {
            fireBasins.Remove(fireBasin);
            GameObject.Destroy(fireBasin.gameObject);
        }
        else
        {
            GameObject.Destroy(shadowObject);
            fireBasin.EnterTransitionBegin();
            fireBasin.EnterTransitionEnd();
        }
    }

    /// <summary>
    /// Same flow as ShootBomb without the centre and top-row options. The push block is set up with
    /// BossCreate instead of CreateVisuals and needs BossActivate after a successful landing; the
    /// landing test also fills a collision list.
    /// </summary>
    private IEnumerator ShootPushblock(GeneralShooterContext context, Point? tile = null)
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = Point.Zero;
        if (tile != null)
            landingTile = tile.Value;
        else
            for (int i = 0; i < 4; ++i)
            {
                landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);

                CollisionTags prevTags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.BlockingTile;
                if (CollisionManager.CanColliderBeHere(Character.Collider, landingTile) == true)
                {
                    Character.Collider.CollidesWithTags = prevTags;
                    break;
                }
                else
                {
                    Character.Collider.CollidesWithTags = prevTags;
                    continue;
                }
            }

        PushBlock pushblock = Instantiate(_pushBlockPrefab) as PushBlock;
        pushblock.BossCreate(landingTile);
        pushBlocks.Add(pushblock);
        context.ShotObject = pushblock;

        GameObject spriteObject = pushblock.GetComponentInChildren<PackedSprite>().gameObject;
        GameObject shadowObject = MakeShadowObject(_shadowPrefab, pushblock.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(pushblock.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, pushblock.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        RectCollider rCol = pushblock.GetComponentInChildren<RectCollider>();
        Services.AudioManager.PlayOneShot(_enemiesLandSounds, pushblock.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);

        List<RectCollider> collisions = new List<RectCollider>();
        if(skipShoot || !CollisionManager.CanColliderBeHere(rCol,new Vector2(pos.finalPosition.x,-pos.finalPosition.y),false,collisions))
        {
            pushBlocks.Remove(pushblock);
            if (skipShoot == false)
            {
                Transform particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2f);
            }
            GameObject.Destroy(pushblock.gameObject);
        }
        else
        {
            GameObject.Destroy(shadowObject);
            pushblock.BossActivate();
            pushblock.EnterTransitionBegin();
            pushblock.EnterTransitionEnd();
            pushBlocks.Add(pushblock);
        }
    }

    /// <summary>
    /// Drops a block on a fixed tile. The landing test includes ShotLandingCollisionTags, and the
    /// original tags are put back only when the block stays, because a rejected block is destroyed.
    /// </summary>
    private IEnumerator ShootBlock(GeneralShooterContext context, Point tile)
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = tile;

        Block block = Instantiate(_blockPrefab) as Block;
        block.CreateVisuals(landingTile, Services.World.ActiveRoom);
        blocks.Add(block);
        context.ShotObject = block;

        GameObject spriteObject = block.GetComponentInChildren<PackedSprite>().gameObject;
        GameObject shadowObject = MakeShadowObject(_shadowPrefab, block.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(block.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, block.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, block.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);

        RectCollider rCol = block.GetComponentInChildren<RectCollider>();
        CollisionTags oldTags = rCol.CollidesWithTags;
        rCol.CollidesWithTags |= ShotLandingCollisionTags;
        List<RectCollider> collisions = new List<RectCollider>();
        if (skipShoot || !CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false, collisions))
        {
            blocks.Remove(block);
            if (skipShoot == false)
            {
                Transform particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2f);
            }
            GameObject.Destroy(block.gameObject);
        }
        else
        {
            rCol.CollidesWithTags = oldTags;
            GameObject.Destroy(shadowObject);
            block.EnterTransitionBegin();
            block.EnterTransitionEnd();
        }
    }

	/// <summary>
	/// Not animated as an arc: after the wind-up the ball appears at the boss's position and is
	/// listed in magmaBalls. It is started directly on the coroutine manager rather than through a
	/// shooter, so ClearAllShooters does not stop it. The coroutine then waits for the Shoot
	/// animation to end and returns the boss to Idle.
	/// </summary>
	private IEnumerator ShootMagmaball()
	{
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
		sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
			if (skipShoot == false)
				yield return null;

		MagmaBall ball = Instantiate(_magmaBallPrefab) as MagmaBall;
		magmaBalls.Add(ball);
		ball.transform.position = this.transform.position;
		ball.SpawnedByBoss = true;
		while (sprite.IsDone == false && skipShoot == false)
			yield return null;

		sprite.Play("Idle");
	}


    /// <summary>
    /// Drops the static stairs onto tile (75, 46), starting 10 units above the tile instead of at
    /// the boss, and activates them after landing without an occupancy test.
    /// </summary>
    private IEnumerator ShootStairs()
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = new Point(75, 46);

        stairs.Sprite.GameObject.SetActiveRecursively(true);
        GameObject spriteObject = stairs.GetComponentInChildren<PackedSprite>().gameObject;
        GameObject shadowObject = MakeShadowObject(_shadowPrefab, stairs.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);
        pos.startPosition = pos.finalPosition + new Vector3(0f, 10, 0f);

        StartAnimateShootingObject(stairs.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, stairs.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, stairs.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);
        GameObject.Destroy(shadowObject);
        stairs.Activate();
    }

    /// <summary>
    /// Drops the static chest from the boss onto tile (77, 46). Any active teleport target of the
    /// player is resolved first, and a failure there is logged. The chest collider is then tested
    /// against the player only; if the player stands there, a zero-damage bump with force (3, 0)
    /// pushes them aside and ten frames pass before the chest activates.
    /// </summary>
    private IEnumerator ShootChest()
    {
		Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
        sprite.Play("Shoot");

		for (int i = 0; i < 12; ++i)
            if (skipShoot == false)
                yield return null;

        Point landingTile = new Point(77, 46);

        chest.Sprite.GameObject.SetActiveRecursively(true);
        GameObject spriteObject = chest.GetComponentInChildren<PackedSprite>().gameObject;
        GameObject shadowObject = MakeShadowObject(_shadowPrefab, chest.gameObject.transform);
        ShootAnimatePositions pos = MakePositionVariables(landingTile, transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(chest.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(3f, chest.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

        GameObject.Destroy(shadowObject);

        try
        {
            if (Services.Player.ActiveTeleportTarget != null)
                Services.Player.ActiveTeleportTarget.Resolve();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Error resolving teleport target: " + e.Message);
        }

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, chest.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);

        RectCollider rCol = chest.Collider;
        CollisionTags oldTags = rCol.CollidesWithTags;
        rCol.CollidesWithTags = CollisionTags.Player;
        if (CollisionManager.CanColliderBeHere(rCol,new Vector2(pos.finalPosition.x,-pos.finalPosition.y),false) == false)
        {
            Services.Player.Character.TakeDamage(0, new Vector2(3f, 0f), DamageType.Bump);
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
        }
        rCol.CollidesWithTags = oldTags;
        chest.Activate();
    }

    /// <summary>
    /// Shows a random taunt from the twelve keys (Random.Range with int bounds excludes the upper
    /// bound), or the closing taunt, then removes it after 5 s.
    /// </summary>
    private IEnumerator ShowSpeechbubble(bool lastMessage = false)
    {
        if (lastMessage == false)
        {
            CreateBubble(tauntTexts[UnityEngine.Random.Range(0, tauntTexts.Length)]);
        }
        else
        {
            CreateBubble("ItanTaunt_12");
        }
        yield return Core.Utility.Coroutines.WaitForTime(5f, UpdateLayer.World);

        RemoveBubble();
    }
    
    /// <summary>
    /// Advances trans toward target by speed × Elapsed and returns true on arrival. When the
    /// remaining squared distance is no larger than the step's, the position snaps to the target;
    /// for example, with speed 2 and Elapsed 0.02 the step is 0.04, so a remaining distance of 0.03
    /// snaps. The snap assigns a Vector2, so z becomes 0.
    /// </summary>
    private static bool MoveTowards(Transform trans, Vector2 target, float speed)
    {
        Vector2 V = target - (Vector2)trans.position;
        Vector2 D = V.normalized;
        Vector2 M = D * speed * Constants.Elapsed;
        if (V.sqrMagnitude <= M.sqrMagnitude)
        {
            trans.position = target;
            return true;
        }
        trans.position += (Vector3)M;
        return false;
    }

    /// <summary>
    /// Skipped without the fire sword, with health set for the next phase. Otherwise the boss walks
    /// to random tiles in X 71 to 81 and Y 44 to 48. Cooldown runs down only while walking, and on
    /// arrival, once it is below zero, a volley fires: up to two bombs within the FireMaxBombs cap
    /// and one fishbun under its cap. The phase ends only when phaseEnd is raised, which OnDeath
    /// does when health reaches zero.
    /// </summary>
    private IEnumerator FirePhase()
    {
        if(!Services.Player.FireSword.IsUnlocked)
        {
            // Incrementing the nullable advances the stored phase; Behavior runs the next phase
            // after its 1 s pause.
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
            yield break;
        }

		sprite.Play("Idle");

        float cooldown = 0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);
            Vector2 position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                cooldown -= Constants.Elapsed;

                if (phaseEnd == true)
                    goto end;
                yield return null;
            }

            if (cooldown < 0)
            {
                ClearAllNullListItems();

                cooldown = 6f;
                tempIgnoreTiles.Clear();

                // The bound is recomputed each pass, but bombs join the list only after their
                // 12-frame wind-up, so the cap works from the count before the volley. For
                // example, a cap of 3 with 2 bombs alive gives min(2, 1) = 1 bomb.
                for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.FireMaxBombs - bombs.Count); ++i)
                {
                    GeneralShooterContext context = bombShooter.MakeContext();
                    bombShooter.Shoot(ShootBomb(context), context);
                }

                if (fishbuns.Count < Constants.MechaItan.FireIceMaxPancakes)
                    fishbunShooter.Shoot(null);
			}

            if (phaseEnd == true)
                break;

            yield return null;
        }

    // Cleanup order: set skipShoot so that stray shots resolve at once, cancel shooters, wait two
    // frames, then remove this phase's leftovers and lower both flags for the next phase.
    end:
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;

        ClearBombs(bombs);
        KillEnemies(pancakes);
        KillEnemies(fishbuns);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Starts a fire basin shot at a fixed tile through fireBasinShooter, so that phase cleanup can
    /// cancel it in flight.
    /// </summary>
    private void ShootFireBasin(Point target)
    {
        GeneralShooterContext context = fireBasinShooter.MakeContext();
        fireBasinShooter.Shoot(ShootFirebasin(context, target), context);
    }

    /// <summary>
    /// Needs the teleport wand, otherwise it advances immediately. It drops a fire basin in the
    /// centre and four old men around it, then roams like FirePhase, firing a titan every 6 s below
    /// the PortalMaxTitans cap. The phase ends when no old man in the list is alive; it then
    /// advances phase and health itself and sets phaseEnd.
    /// </summary>
    private IEnumerator PortalPhase()
    {
        if (!Services.Player.TeleportWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
            yield break;
        }

        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        ShootFireBasin(new Point(76, 46));
        oldManShooter.Shoot(new Point(73, 46));
        oldManShooter.Shoot(new Point(79, 46));
        oldManShooter.Shoot(new Point(73, 42));
        oldManShooter.Shoot(new Point(79, 42));

        // The old men enter oldmen only after their 12-frame wind-up, and an empty list counts as
        // zero alive, so this 0.5 s wait gives the wind-ups time to finish before the alive check
        // runs.
        yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.World);

		sprite.Play("Idle");

        float cooldown = 0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);
            Vector2 position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                // Counting stops at the first living old man, so numAlive is 0 or 1 and serves as
                // a flag.
                int numAlive = 0;
                foreach (OldMan old in oldmen)
                {
                    if (old.IsAlive == true)
                    {
                        ++numAlive;
                        break;
                    }
                }

                if (numAlive == 0)
                {
                    Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
                    phaseEnd = true;
                }

                cooldown -= Constants.Elapsed;

                if (phaseEnd == true)
                    goto end;

                yield return null;
            }

            if (cooldown < 0)
            {
                cooldown = 6f;

                ClearAllNullListItems();

                if (titans.Count < Constants.MechaItan.PortalMaxTitans)
                    titanShooter.Shoot(null);
            }
            yield return null;
        }

    // The taunt is chosen by whether the ice wand is owned. The old men are dropped from the list
    // here without being killed or destroyed.
    end:
        if (Services.Player.IceWand.IsUnlocked == true)
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
        else
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(titans);
        ClearFireBasins(fireBasins);
        oldmen.Clear();

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Without the ice wand only the phase value is advanced; health is not changed here. Otherwise
    /// the boss first moves to (76, 41) at intro speed, then walks back and forth along row 41
    /// between X 72 and X 80, starting with 72. Every 6 s while walking it fires up to two fishbuns
    /// and two lit, centred bombs, each subject to its cap.
    /// </summary>
    private IEnumerator IcePhase()
    {
        if(!Services.Player.IceWand.IsUnlocked)
        {
            if (phase != null)
                phase++;
            yield break;
        }

		yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];

		sprite.Play("Idle");

		Point targetTile;
        targetTile.X = 76;
        targetTile.Y = 41;
        Vector2 position = Position.ToWorldFeetPosition(targetTile);
        position.y = -position.y;

        while (true)
        {
            if (MoveTowards(transform, position, Constants.MechaItan.IntroMoveSpeed))
                break;
            yield return null;
        }

        float cooldown = 0f;
        bool right = false;
        while (true)
        {
            targetTile.X = 72 + ((right) ? (8) : (0));
            right = !right;
            targetTile.Y = 41;
            position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                if (cooldown < 0)
                {
                    cooldown = 6f;
                    ClearAllNullListItems();
                    tempIgnoreTiles.Clear();

                    for (int i = 0; i < 2; ++i)
                    {
                        if (fishbuns.Count < Constants.MechaItan.IceMaxFishbuns)
                            fishbunShooter.Shoot(null);
                        // Bombs are launched through the void overload, which creates the shooter
                        // context.
                        if (bombs.Count < Constants.MechaItan.IceMaxBombs)
                            ShootBomb(true, false, null, true);
                    }
                }

                cooldown -= Constants.Elapsed;

                if (phaseEnd == true)
                    goto end;

                yield return null;
            }

            yield return null;
        }

    end:
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(fishbuns);
        ClearBombs(bombs);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Wraps the bomb coroutine in a bombShooter context so that phase cleanup can cancel it; the
    /// arguments pass straight through to the coroutine.
    /// </summary>
    private void ShootBomb(bool lit = false, bool toprow = false, Point? tile = null, bool keepInCenter = false)
    {
        GeneralShooterContext context = bombShooter.MakeContext();
        bombShooter.Shoot(ShootBomb(context, lit, toprow, tile, keepInCenter), context);
    }

    /// <summary>
    /// Needs both the fire sword and the teleport wand. Roams like FirePhase and, on arrival with
    /// an expired 6 s cooldown, fires a fishbun under its cap and up to two unlit bombs on row 41,
    /// with keepInCenter limiting X to 72 to 80.
    /// </summary>
    private IEnumerator FireAndPortalPhase()
    {
        if(!Services.Player.FireSword.IsUnlocked || !Services.Player.TeleportWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
            yield break;
        }

		yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];

		sprite.Play("Idle");

        float cooldown = 0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);
            Vector2 position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                cooldown -= Constants.Elapsed;

                if (phaseEnd == true)
                    goto end;
                yield return null;
            }

            if (cooldown < 0)
            {
                cooldown = 6f;

                tempIgnoreTiles.Clear();
                ClearAllNullListItems();

                if (fishbuns.Count < Constants.MechaItan.FirePortalMaxPetalslugs)
                    fishbunShooter.Shoot(null);

                for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.FirePortalMaxBombs - bombs.Count); ++i)
                    ShootBomb(false, true, null, true);
			}

            if (phaseEnd == true)
                break;
            yield return null;
        }

    end:
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;

        ClearBombs(bombs);
        KillEnemies(petalSlugs);
        KillEnemies(fishbuns);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Needs the fire sword and the ice wand. After moving to (76, 41) it patrols row 41 like
    /// IcePhase, alternating every 6 s between two volleys. One volley is a bomb on a random tile
    /// with a ring of eight push blocks around it. The other is up to two fishbuns under the cap.
    /// </summary>
    private IEnumerator FireAndIcePhase()
    {
        if(!Services.Player.FireSword.IsUnlocked || !Services.Player.IceWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
            yield break;
        }

		yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];

		sprite.Play("Idle");

		Point targetTile;
        targetTile.X = 76;
        targetTile.Y = 41;
        Vector2 position = Position.ToWorldFeetPosition(targetTile);
        position.y = -position.y;

        while (true)
        {
            if (MoveTowards(transform, position, Constants.MechaItan.IntroMoveSpeed))
                break;
            yield return null;
        }

        // Clears any taunt left from the previous phase before the volleys start.
        RemoveBubble();

        // The eight neighbours of a tile; added to a bomb's tile they surround it. For example, a
        // bomb at (75, 46) gets push blocks on every tile from (74, 45) to (76, 47) except its
        // own.
        Point[] blockOffsets = new Point[]
            {
                new Point(-1, -1), new Point(0, -1), new Point(1, -1),
                new Point(-1, 0), new Point(1, 0),
                new Point(-1, 1), new Point(0, 1), new Point(1, 1)
            };

        float cooldown = 0f;
        bool right = false;
        int state = 0;
        while (true)
        {
            targetTile.X = 72 + ((right) ? (8) : (0));
            right = !right;
            targetTile.Y = 41;
            position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;
                
                if (cooldown < 0)
                {
                    cooldown = 6f;
                    // state is read and then incremented, so case 0 leaves it at 1 and case 1
                    // leaves it at 2, which the case then resets to 0.
                    switch ((state++) % 2)
                    {
                        case 0:
                        {
                            Point landingTile;
                            landingTile.X = 71 + UnityEngine.Random.Range(0, 11);
                            landingTile.Y = 45 + UnityEngine.Random.Range(0, 4);

                            tempIgnoreTiles.Clear();
                            ClearAllNullListItems();

                            if (bombs.Count < Constants.MechaItan.FireIceMaxBombs)
                            {
                                ShootBomb(false, false, landingTile);

                                foreach (Point p in blockOffsets)
                                {
                                    GeneralShooterContext blockContext = pushBlockShooter.MakeContext();
                                    pushBlockShooter.Shoot(ShootPushblock(blockContext, landingTile + p), blockContext);
								}
							}
                            break;
                        }
                        case 1:  // flip-flop
                        {
                            tempIgnoreTiles.Clear();
                            ClearAllNullListItems();

                            for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.FireIceMaxPancakes - fishbuns.Count); ++i)
                                fishbunShooter.Shoot(null);
                            if (state == 2)
                                state = 0;
                            break;
                        }
                    }
                }

                cooldown -= Constants.Elapsed;

                if (phaseEnd == true)
                    goto end;
                yield return null;
            }

            yield return null;
        }

    end:
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;

        KillEnemies(pancakes);
        KillEnemies(fishbuns);
        ClearBombs(bombs);
        ClearPushBlocks(pushBlocks);
        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Needs the teleport and ice items. It drops a centre fire basin and four old men on the outer
    /// corners (70 or 82, 49 or 41), then roams firing fishbuns every 10 s under their cap. As in
    /// PortalPhase the phase ends once no old man is alive, here by jumping straight to cleanup.
    /// </summary>
    private IEnumerator PortalAndIcePhase()
    {
        if(!Services.Player.TeleportWand.IsUnlocked || !Services.Player.IceWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
            yield break;
        }

        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        ShootFireBasin(new Point(76, 46));
        oldManShooter.Shoot(new Point(70, 49));
        oldManShooter.Shoot(new Point(82, 49));
        oldManShooter.Shoot(new Point(70, 41));
        oldManShooter.Shoot(new Point(82, 41));

        yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.World);

		sprite.Play("Idle");

        float cooldown = 0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);
            Vector2 position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                int numAlive = 0;
                foreach (OldMan old in oldmen)
                {
                    if (old.IsAlive == true)
                    {
                        ++numAlive;
                        break;
                    }
                }

                if (numAlive == 0)
                {
                    Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
                    phaseEnd = true;
                    goto end;
                }

                if (cooldown < 0)
                {
                    cooldown = 10f;
                    tempIgnoreTiles.Clear();

                    ClearAllNullListItems();

                    for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.PortalIceMaxPetalslugs - fishbuns.Count); ++i)
                        fishbunShooter.Shoot(null);
                }

                cooldown -= Constants.Elapsed;

                yield return null;
            }
            yield return null;
        }

    // The closing taunt is shown when all three items are owned, a normal taunt when only the fire
    // sword is among them, and none otherwise.
    end:
        if (Services.Player.FireSword.IsUnlocked == true && Services.Player.IceWand.IsUnlocked == true
            && Services.Player.TeleportWand.IsUnlocked == true)
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));
        else if (Services.Player.FireSword.IsUnlocked == true)
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(petalSlugs);
        KillEnemies(fishbuns);
        ClearFireBasins(fireBasins);
        oldmen.Clear();

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// The final phase, which ends the fight through End, or at once when any of the three items is
    /// missing. Nine blocks are dropped on the tiles also stored in ignoreTiles, so random enemy
    /// landings avoid them. While roaming, an expired cooldown either sends a wave of one enemy of
    /// each kind (at most five waves, only while five or fewer enemies are counted, 8 s cooldown)
    /// or a magma ball (4 s cooldown).
    /// </summary>
    private IEnumerator FirePortalIcePhase()
    {
        if(!Services.Player.TeleportWand.IsUnlocked || !Services.Player.IceWand.IsUnlocked || !Services.Player.FireSword.IsUnlocked)
        {
            End();
            yield break;
        }

        ignoreTiles = new List<Point>
            {
                new Point(74, 49), new Point(75, 48), new Point(75, 44), new Point(72, 46),
                new Point(78, 45), new Point(80, 46), new Point(76, 47), new Point(71, 48), new Point(78, 49)
            };

        foreach (Point p in ignoreTiles)
        {
            GeneralShooterContext blockContext = blockShooter.MakeContext();
            blockShooter.Shoot(ShootBlock(blockContext, p), blockContext);
        }

        yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.World);

		sprite.Play("Idle");

        float cooldown = 0f;
        int numWaves = 0;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);
            Vector2 position = Position.ToWorldFeetPosition(targetTile);
            position.y = -position.y;

            while (true)
            {
                if (MoveTowards(transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                if (cooldown < 0)
                {
                    if (activeEnemies <= 5 && numWaves < 5)
                    {
                        cooldown = 8f;
                        tempIgnoreTiles.Clear();

                        fishbunShooter.Shoot(null);
                        titanShooter.Shoot(null);
                        petalslugShooter.Shoot(null);
                        pancakeShooter.Shoot(null);
                        oldManShooter.Shoot(null);
                        ++numWaves;
                    }
                    else
                    {
                        cooldown = 4f;
                        Services.CoroutineManager.StartCoroutine(ShootMagmaball());
                    }
                }

                cooldown -= Constants.Elapsed;
                
                yield return null;
            }
            // Checked after each arrival with destroyed enemies pruned; the fight ends once all
            // five waves are sent and none of their enemies remain.
            ClearAllNullListItems();
            if (numWaves == 5 && activeEnemies == 0)
            {
                phaseEnd = true;
                break;
            }
            yield return null;
        }

        // Magma balls were started outside the shooters, so they are cleared separately before the
        // shooters.
        ClearMagmaBalls(magmaBalls);

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        phaseEnd = false;
        skipShoot = false;

        End();
    }

    /// <summary>
    /// Stops the phase loop and marks the death as final before dealing 99 damage, so OnDeath takes
    /// the real-death path when that hit empties the health.
    /// </summary>
    private void End()
    {
        behaviorCoroutine.Stop();
        behaviorCoroutine = null;
        actuallyDead = true;
        Character.TakeDamage(99, Vector2.zero, DamageType.Bump);
    }

    public override void Tick()
    {
        base.Tick();
    }

    /// <summary>
    /// Plays a movement sound each time the Idle animation wraps back to frame 0, while animation
    /// index 0 is playing and isSpawned is true. For example, frames 3 then 0 trigger it, but 0
    /// then 0 does not.
    /// </summary>
    private void LateUpdate()
    {
        if (isSpawned == false)
            return;

        if (sprite != null && sprite.PackedSprite.CurAnimIndex == 0)
        {
            if (prevFrame != 0 && sprite.GetAnimation("Idle").CurrentFrame == 0)
                Services.AudioManager.PlayOneShot(_movingSounds, transform.position, AudioManager.AudioLayer.World);
            prevFrame = sprite.GetAnimation("Idle").CurrentFrame;
        }
    }

    /// <summary>
    /// In the Fire, Ice, FirePortal and FireIce phases, a collider whose parent carries a Bomb and
    /// touches the hurt box deals one point of explosion damage to the boss; body collisions are
    /// ignored in the other phases.
    /// </summary>
    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        if ((phase == Phases.Fire || phase == Phases.Ice
            || phase == Phases.FirePortal || phase == Phases.FireIce))
        {
            if (self == _hurtBox)
            {
                if (other.transform.parent.GetComponent<Bomb>() != null)
                {
                    Character.TakeDamage(1, Vector2.zero, DamageType.Explosion);
                }
            }
        }
    }

    /// <summary>
    /// The knockback points from the damage box centre to the player's centre, normalised and
    /// scaled by KnockBackForce; when the centres coincide, Normalize leaves a zero vector and the
    /// hit has no push.
    /// </summary>
    private void AttackCollision(RectCollider self, RectCollider other)
    {
        if (self == _damageBox)
        {
            if ((other.CollisionTags & CollisionTags.Player) != 0)
            {
                Vector2 direction = other.Center - self.Center;
                direction.Normalize();
                Vector2 force = direction * Constants.MechaItan.KnockBackForce;

                Services.Player.Character.TakeDamage(Constants.MechaItan.Damage, force, DamageType.Bump);
            }
        }
    }

    /// <summary>
    /// Moves only the sprite child up and down by 0.1 × sin(counter); counter gains 2 per second
    /// and wraps at 2π, so one bob takes π seconds, about 3.14 s.
    /// </summary>
    private IEnumerator Bobbing()
    {
        float counter = 0f;
        float startY = sprite.Transform.localPosition.y;

        while (true)
        {
            counter += Constants.Elapsed * 2f;

            if (counter > 2 * Mathf.PI)
                counter -= 2 * Mathf.PI;

            Vector3 position = sprite.Transform.localPosition;
            float sin = Mathf.Sin(counter) * 0.1f;
            position.y = startY + sin;

            sprite.Transform.localPosition = position;

            yield return null;
        }
    }

    /// <summary>
    /// Sets the sprite's local x to 0.6 for North and 0.5 for the other three directions, keeping
    /// its current y.
    /// </summary>
    private void OffsetChildren(Direction direction)
    {
        switch (direction)
        {
            case Direction.North:
            {
                sprite.Transform.localPosition = new Vector2(0.6f, sprite.Transform.localPosition.y);
                break;
            }
            case Direction.South:
            {
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            }
            case Direction.East:
            {
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            }
            case Direction.West:
            {
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            }
        }
    }

    /// <summary>
    /// With actuallyDead set it runs the base death and shows the shadow. Otherwise a zero-health
    /// event ends the current phase: a taunt chosen from the phase and owned items is started,
    /// health is set for the next phase, and phaseEnd makes the running phase clean up. The
    /// phaseEnd guard keeps a second report before cleanup from skipping a phase.
    /// </summary>
    protected override void OnDeath()
    {
        if (actuallyDead == true)
        {
            base.OnDeath();
            Character.ShadowSprite.Visible = true;
        }
        else
        {
			if (phaseEnd == false)
			{
                switch (phase.Value)
                {
                    case Phases.FirePortal:
                        if (Services.Player.IceWand.IsUnlocked == true)
                            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                        break;
                    case Phases.FireIce:
                        if (Services.Player.TeleportWand.IsUnlocked == true)
                            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                        break;
                    case Phases.Ice:
                        if (Services.Player.TeleportWand.IsUnlocked == false || Services.Player.FireSword == false)
                            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));
                        break;
                    default:
                        Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                        break;
                }

                Character.Health = Constants.MechaItan.PhaseHealths[(int)(++phase)];
			    phaseEnd = true;
            }
        }
	}

    /// <summary>
    /// Death sequence. It releases CurrentBoss, signals boss death to the music, and gives up if
    /// the player is dying. It then waits for the camera to report arrival through
    /// OnDeathCameraMovementDone and plays cutscene 21 in variant a, b or c by owned items and
    /// master completion. After that it drops the chest, resets the fight, fades the boss out,
    /// calls OnDied, waits for the money chest to be opened and drops the stairs.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        CurrentBoss = null;
        Services.AudioManager.MusicPlayer.BossDied("FINALBOSS");

        if (Services.Player.IsDying == true)
        {
			Debug.Log("Player is dying. Aborting boss death");
			yield break;
        }

        sprite.PlaySingleFrame("Talk", 0);
        // Cleared here and set by OnDeathCameraMovementDone, so the loop below waits for the
        // camera.
        deathAnimationRunning = false;

        Services.Player.BossDied = true;

        Services.WorldCamera.BossDeathCutscene(this);

        while (deathAnimationRunning == false)
            yield return null;
        
        if(Services.Player.FireSword.IsUnlocked && Services.Player.IceWand.IsUnlocked && Services.Player.TeleportWand.IsUnlocked)
        {
			if (Profile.ActiveProfile.CompletedMaster.Value == true)
				Services.CutsceneManager.Trigger(21, CameraPosition, "c", 0, true, true);
			else
				Services.CutsceneManager.Trigger(21, CameraPosition, "b", 0, true, true);
		}
		else
		{
			Services.CutsceneManager.Trigger(21, CameraPosition, "a", 0, true, true);
		}

		yield return null;
        // OnDespawn or a phase cleanup may have left skipShoot true, which would make the chest
        // land instantly without its arc.
        skipShoot = false;
        yield return ShootChest();
        // Clearing the static phase makes a later encounter start again from Fire.
        phase = null;

        Character.ShadowSprite.Visible = false;

        // Over 2.5 s the alpha falls linearly while the sprite rises 5 units and moves 5 toward
        // the camera; for example, at 1 s the alpha is 0.6 and the offset is (0, 2, −2).
        float counter = 0f;
        float time = 2.5f;
        Vector3 sprStartPos = sprite.GameObject.transform.localPosition;
        Vector3 sprEndPos = sprStartPos + new Vector3(0, 5f, -5f);
        while (counter < time)
        {
            counter += Constants.Elapsed;
            float percentDone = counter / time;

            sprite.Alpha = 1f - percentDone;

            sprite.GameObject.transform.localPosition = Vector3.Lerp(sprStartPos, sprEndPos, percentDone);
            yield return null;
        }

        sprite.Alpha = 0f;

        deathAnimationRunning = false;

        OnDied();
        while (!Services.Player.HasOpenedMoneyChestRecently)
            yield return null;

        yield return Core.Utility.Coroutines.WaitForTime(0.1f, UpdateLayer.World);
        yield return ShootStairs();
    }

    /// <summary>
    /// After a recorded defeat the base entry is skipped and notSpawned records it, so PreExitBegin
    /// can skip the matching exit.
    /// </summary>
    public override void EnterTransitionEnd()
    {
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value == false)
        {
            notSpawned = false;
            base.EnterTransitionEnd();
        }
        else
            notSpawned = true;
    }

    public override void PreExitBegin()
    {
        if (!notSpawned)
            base.PreExitBegin();
    }

    /// <summary>
    /// Does not call the base; it re-enables room restarts and cancels any boss camera cutscene
    /// when the room is left.
    /// </summary>
    public override void ExitTransitionBegin()
    {
        Services.Player.IgnoreRestartRoom = false;
        Services.WorldCamera.CancelAllBossCutscenes();
    }

    #region IBoss Members

    /// <summary>
    /// Point the death cutscene camera aims at, offset a quarter unit on both axes from the boss
    /// position.
    /// </summary>
    public Vector2 CameraPosition { get { return Position2D.Position + new Vector2(0.25f, 0.25f); } }

    /// <summary>
    /// Exposed through DeathAnimationIsRunning; true from the camera's arrival until the fade-out
    /// ends.
    /// </summary>
    bool deathAnimationRunning = false;
    public bool DeathAnimationIsRunning { get { return deathAnimationRunning; } }

    #region Death Cutscene Hooks
    /// <summary>
    /// Set false when the intro starts and true shortly after the boss has fully faded in.
    /// </summary>
    public bool IntroCutsceneDone { get; private set; }


    public void OnDeathCameraMovementDone()
    {
        deathAnimationRunning = true;
    }

    public void OnDeathCameraArrived()
    {

    }
    #endregion

    #endregion

    #region IBlockableEnemy Members

    /// <summary>
    /// Reports that the boss can block, while Block itself does nothing.
    /// </summary>
    public bool CanBlock
    {
        get { return true; }
    }

    public void Block()
    {

    }

    #endregion

    #region Templated Enemy Shooter

    /// <summary>
    /// Launches enemies along an arc. Each Shoot starts a DoShoot coroutine, reusing the slot of a
    /// finished one. tempList holds enemies still in flight, so Clear can stop the coroutines and
    /// destroy exactly those, while landed enemies stay in the boss's list.
    /// </summary>
    private class EnemyShooter<Type> where Type : Enemy
    {
        public delegate void StartAnimateFunc(Type obj);
        public delegate bool CollisionCheckFunc(RectCollider collider, Point landingTile);
        public delegate SpriteAnimation GetShadowSpriteFunc(Type obj);

        public EnemyShooter(
            MechaItan owner,
            Type prefab,
            AudioSource[] landSounds,
            List<Type> enemyList,
            StartAnimateFunc onAnimate,
            CollisionCheckFunc onCheckCollision)
        {
            this.owner = owner;
            this.prefab = prefab;
            this.landSounds = landSounds;
            this.enemyList = enemyList;
            this.onAnimate = onAnimate;
            this.onCheckCollision = onCheckCollision;

            // Without a custom check, a landing tile is accepted when the collider fits among
            // blocking tiles.
            if (onCheckCollision == null)
                this.onCheckCollision = DefaultCollisionCheck;

			// Default shadow is the enemy character's shadow sprite; Initialize replaces this for
			// old men.
			GetShadowSprite = delegate (Type obj)
			{
				return obj.Character.ShadowSprite;
			};
		}

        public Vector3 PositionAdjust { get; set; }
        public GetShadowSpriteFunc GetShadowSprite { get; set; }
        public bool UseFeetPosition { get; set; }
        public CollisionTags AdditionalCollisionTags { get; set; }

        private MechaItan owner;
        private Type prefab;
        private AudioSource[] landSounds;
        private List<Type> enemyList;
        private StartAnimateFunc onAnimate;
        private CollisionCheckFunc onCheckCollision;

        private List<Type> tempList = new List<Type>();
        private List<ICoroutineID> activeShooters = new List<ICoroutineID>();

        /// <summary>
        /// Temporarily limits the collider to blocking tiles for the test, restoring its tags on
        /// both outcomes.
        /// </summary>
        private bool DefaultCollisionCheck(RectCollider collider, Point landingTile)
        {
            CollisionTags prevTags = collider.CollidesWithTags;
            collider.CollidesWithTags = CollisionTags.BlockingTile;
            if (CollisionManager.CanColliderBeHere(collider, landingTile) == true)
            {
                collider.CollidesWithTags = prevTags;
                return true;
            }
            else
            {
                collider.CollidesWithTags = prevTags;
                return false;
            }
        }

        /// <summary>
        /// Wind-up, landing tile choice, arc flight and landing test for one enemy. Random tiles
        /// come from X 70 to 82 and Y 44 to 49; tiles in either ignore list are redrawn without
        /// using up one of the four attempts. The check tests the boss's own collider at the tile.
        /// After four rejected tiles the last one is used.
        /// </summary>
        private IEnumerator DoShoot(Point? tile)
        {
			Services.AudioManager.PlayOneShot(owner._shootSounds, AudioManager.AudioLayer.World, 0, "itanshoot", 0.2f);
            owner.sprite.Play("Shoot");

			for (int i = 0; i < 12; ++i)
                if (owner.skipShoot == false)
                    yield return null;

            Point landingTile = Point.Zero;
            if (tile != null)
                landingTile = tile.Value;
            else
                for (int i = 0; i < 4; ++i)
                {
                    landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                    landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);

                    if (owner.ShouldBeIgnored(landingTile) == true)
                    {
                        --i;
                        continue;
                    }

                    if (onCheckCollision(owner.Character.Collider, landingTile) == true)
                        break;
                }

            // Recorded before the flight so that later shots in the same volley avoid this tile.
            owner.tempIgnoreTiles.Add(landingTile);

            Type enemy = Instantiate(prefab) as Type;
            enemy.SpawnedByBoss = true;
            enemy.CreateVisuals(landingTile, Services.World.ActiveRoom);

            if (onAnimate != null)
                onAnimate(enemy);
            else
                enemy.Sprite.Play("IdleRight");

            // Listed in both places: enemyList for the boss, and tempList so that Clear can
            // destroy it while it is in the air.
            enemyList.Add(enemy);
            tempList.Add(enemy);

            GameObject spriteObject = enemy.GetComponentInChildren<PackedSprite>().gameObject;

            SpriteAnimation shadowSprite = GetShadowSprite(enemy);
            GameObject shadowObject = shadowSprite.GameObject;
            shadowObject.SetActiveRecursively(true);

            ShootAnimatePositions pos = MechaItan.MakePositionVariables(landingTile, owner.transform.position, spriteObject, shadowObject);

            // The final position is recomputed because the shared helper uses the plain tile
            // position: feet position when UseFeetPosition is set, then PositionAdjust. The shadow
            // returns to the scale its sprite already had instead of (1, 1, 0).
            pos.finalPosition = UseFeetPosition ? (Vector3)Position.ToWorldFeetPosition(landingTile) : (Vector3)Position.ToWorldPosition(landingTile);
            pos.finalPosition.y = -pos.finalPosition.y;
            pos.finalPosition.z = Position2D.GetDepth(pos.finalPosition);
            pos.finalPosition += PositionAdjust;
            
            pos.shadowScaleFinal = shadowSprite.Transform.localScale;

            owner.StartAnimateShootingObject(enemy.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
            yield return owner.AnimateShootingObject(3f, enemy.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

            tempList.Remove(enemy);

            Services.AudioManager.PlayOneShot(landSounds, enemy.transform.position, AudioManager.AudioLayer.World, 0, "enemyland", 0.2f);

            RectCollider rCol = enemy.GetComponentInChildren<RectCollider>();
            CollisionTags oldTags = rCol.CollidesWithTags;
            rCol.CollidesWithTags |= AdditionalCollisionTags;

            // Tested where the enemy's collider now stands, with the extra tags added. A rejected
            // enemy is removed and destroyed, with despawn particles unless the phase is shutting
            // down. An accepted one gets its tags back and enters the room.
            if (owner.skipShoot || !CollisionManager.CanColliderBeHere(rCol, rCol.Position, false))
            {
                enemyList.Remove(enemy);
                if (owner.skipShoot == false)
                {
                    Transform particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                    particleSystem.transform.position = rCol.UnityCenter;
                    GameObject.Destroy(particleSystem.gameObject, 2f);
                }
                GameObject.Destroy(enemy.gameObject);
            }
            else
            {
                rCol.CollidesWithTags = oldTags;
                enemy.EnterTransitionBegin();
                enemy.EnterTransitionEnd();
            }
        }

        /// <summary>
        /// Reuses the first slot whose coroutine has finished, so the slot list grows only to the
        /// largest number of shots in flight at once.
        /// </summary>
        public void Shoot(Point? tile)
        {
            Coroutines.Manager CoroutineManager = Services.CoroutineManager;

            for (int i = 0; i < activeShooters.Count; ++i)
            {
                if (activeShooters[i].Active == false)
                {
                    activeShooters[i] = CoroutineManager.StartCoroutine(DoShoot(tile));
                    return;
                }
            }

            activeShooters.Add(CoroutineManager.StartCoroutine(DoShoot(tile)));
        }

        /// <summary>
        /// Stops every shot coroutine and destroys the enemies they were carrying; the null test
        /// skips enemies Unity has already destroyed.
        /// </summary>
        public void Clear()
        {
            foreach (ICoroutineID spiderCoroutine in activeShooters)
                spiderCoroutine.Stop();
            activeShooters.Clear();

            foreach (Type spider in tempList)
            {
                if (spider != null)
                {
                    enemyList.Remove(spider);
                    GameObject.Destroy(spider.gameObject);
                }
            }
            tempList.Clear();
        }
    }

    #endregion

    #region General Shooter
    /// <summary>
    /// Shared between a shot coroutine and its shooter; the coroutine sets ShotObject while the
    /// object is in flight and clears it after landing.
    /// </summary>
    private class GeneralShooterContext
    {
        public Component ShotObject { get; set; }
    }

    /// <summary>
    /// Keeps a Routine for every shot started since the last Clear, with no slot reuse. Clear stops
    /// the routines that are still running and destroys the objects they were carrying.
    /// </summary>
    private class GeneralShooter<T> where T : Component
    {
        private class Routine
        {
            public ICoroutineID coroutine;
            public GeneralShooterContext context;

            /// <summary>
            /// Acts only on a running coroutine; an object that has landed has already been
            /// released from the context and is not touched. The context reference is dropped in
            /// every case.
            /// </summary>
            public void Destroy(GeneralShooter<T> owner)
            {
                if (coroutine.Active == true)
                {
                    coroutine.Stop();

                    if (context != null)
                    {
                        T objToDestroy = context.ShotObject as T;
                        if (objToDestroy != null)
                        {
                            if (owner.trackList != null)
                                owner.trackList.Remove(objToDestroy);
                            GameObject.Destroy(objToDestroy.gameObject);
                        }
                    }
                }
                context = null;
            }
        }

        private List<Routine> activeShooters = new List<Routine>();
        private List<T> trackList;

        public GeneralShooter(List<T> trackList)
        {
            this.trackList = trackList;
        }

        public GeneralShooterContext MakeContext()
        {
            return new GeneralShooterContext();
        }

        public void Shoot(IEnumerator coroutine, GeneralShooterContext context)
        {
            Routine R = new Routine();
            R.coroutine = Services.CoroutineManager.StartCoroutine(coroutine);
            R.context = context;
            activeShooters.Add(R);
        }

        public void Clear()
        {
            foreach (Routine routine in activeShooters)
                routine.Destroy(this);
            activeShooters.Clear();
        }
	}

	#endregion

    /// <summary>
    /// Uses Unity's overloaded equality, so a component whose object was destroyed counts as null
    /// as well.
    /// </summary>
    private static bool IsNull<T>(T item) where T : UnityEngine.Component
    {
        return item == null;
    }
}
