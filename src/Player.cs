/*
 * Drives the player character: it turns bound button, movement and touch input into walking and
 * tool use, animates the sprite, plays footstep and damage sounds, and follows room and zone
 * transitions that an outside caller steps through their Begin, Tick and End methods. Awake
 * registers it for updates, and Initialize must run afterwards to build the animator, hook
 * collider callbacks and input bindings, unlock tools from the active profile and publish the
 * player to Services. Input callbacks set moveDirection, which Tick applies. Collision callbacks
 * add pushables that LateTick resolves into one push and then clears. Coins, health and tool state
 * are written back to the active profile and HUD, and death runs as a coroutine chain that
 * restarts the room and revives the player.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Input;
using Manager = Input.Manager;
using Core;
using Core.Collision;
using Coroutines;
using Core.Utility;
using World.Interfaces;

/// <summary>
/// Awake fetches Position2D and Character with GetComponent, so these attributes make sure both
/// lookups find a component on the same GameObject.
/// </summary>
[RequireComponent(typeof(Position2D))]
[RequireComponent(typeof(Character))]
public class Player : MonoBehaviour, IUpdatable, IWorldObject
{
    #region Member Variables

#pragma warning disable 0649
    /// <summary>
    /// Default weapon. CurrentWeapon falls back to it whenever the fire sword is locked or
    /// temporarily blocked, and Initialize unlocks it without checking the profile.
    /// </summary>
    [SerializeField]
    private Stick _stick;
    [SerializeField]
    private IceWand _iceWand;
    [SerializeField]
    private TeleportWand _teleportWand;
    /// <summary>
    /// Unlocked, blocked and restored together with _teleportWand, and both share the PortalWand
    /// profile flags.
    /// </summary>
    [SerializeField]
    private TeleportWandTarget _teleportWandTarget;
    [SerializeField]
    private FireSword _fireSword;
    /// <summary>
    /// Handed to PlayerAnimator.Initialize, which builds the animated sprite under this object.
    /// </summary>
    [SerializeField]
    private GameObject _animationContainer;
    /// <summary>
    /// Instantiated once for each coin that GainingCoins spawns.
    /// </summary>
    [SerializeField]
    private Coin _coinPrefab;

    /// <summary>
    /// PlayStepSound picks from these arrays by zone, floor and tile or decoration under the feet.
    /// </summary>
    [SerializeField] private AudioSource[] _dirtStepSound;
    [SerializeField] private AudioSource[] _carpetStepSounds;
    [SerializeField] private AudioSource[] _grassStepSounds;
    [SerializeField] private AudioSource[] _sandStepSounds;
    [SerializeField] private AudioSource[] _stoneStepSounds;
    /// <summary>
    /// Played once at the start of each RoomTransitionBegin.
    /// </summary>
    [SerializeField] private AudioSource[] _roomTransitionSounds;
    /// <summary>
    /// _deathSound starts the Dying sequence, and _deathSoundLand plays once the death animation
    /// passes frame 34.
    /// </summary>
    [SerializeField] private AudioSource _deathSound;
    [SerializeField] private AudioSource _deathSoundLand;
    /// <summary>
    /// TakeDamage picks one of these arrays by DamageType, and a type with no matching case plays
    /// nothing.
    /// </summary>
    [SerializeField] private AudioSource[] _takeDamageBumpSounds;
    [SerializeField] private AudioSource[] _takeDamageFireballSounds;
    [SerializeField] private AudioSource[] _takeDamageSpikeSounds;
    [SerializeField] private AudioSource[] _takeDamageSwordSounds;
    [SerializeField] private AudioSource[] _takeDamageElectricitySounds;
    /// <summary>
    /// The find and count sounds play together when a 100 or 200 coin chest is opened.
    /// </summary>
    [SerializeField] private AudioSource _find100CoinsSound;
    [SerializeField] private AudioSource _find200CoinsSound;
    [SerializeField] private AudioSource _100CoinsCountSound;
    [SerializeField] private AudioSource _200CoinsCountSound;

    [SerializeField] private SpeechBubble _speechBubblePrefab;
#pragma warning restore 0649
    /// <summary>
    /// Created from the prefab in Initialize and parented to this transform. ShowRemark places it,
    /// and LateUpdate keeps it above the character while it is active.
    /// </summary>
    private SpeechBubble speechBubble;

    /// <summary>
    /// Copied from the active profile at the start of every Tick.
    /// </summary>
    public float SecondsPlayed;

    /// <summary>
    /// Clears the current walk direction and drops any tracked touch, so neither the movement input
    /// nor UpdateTouchInput keeps the character walking. A pending SendMoveInput direction is left
    /// in place.
    /// </summary>
    public void StopFingMoving()
    {
        moveDirection = Vector2.zero;
        hasMousePos = false;
    }

    public Color Color
    {
        get { return Animator.Color; }
        set { Animator.Color = value; }
    }

    /// <summary>
    /// The setter also scales the shadow, so its alpha is ShadowDefaultAlpha times value: at 0.5
    /// the shadow is half its default strength, and at 0 both sprite and shadow vanish.
    /// </summary>
    public float Alpha
    {
        get { return Animator.Color.a; }
        set
        {
            Color col = Animator.Color;
            col.a = value;
            Animator.Color = col;
            Character.ShadowSprite.Alpha = Character.ShadowDefaultAlpha * value;
        }
    }

    // Components
    private Position2D position2D;

    /// <summary>
    /// Null until Initialize. CollisionWithPushable adds candidates during the frame, and
    /// TryPushBlock empties the list on each LateTick that isn't spike-stopped.
    /// </summary>
    private List<Pushable> pushables = null;
    /// <summary>
    /// Seconds of continuous aligned pushing. It is reset when a push fires, when no candidate is
    /// found, and on every tool attempt that passes UseTool's rejection checks.
    /// </summary>
    private float pushCounter = 0.0f;

    /// <summary>
    /// The object that started the current transition. PreRoomTransitionBegin sets it, and the
    /// transition Tick methods and ZoneTransitionFadeInBegin read its type without a null check, so
    /// that method must run first.
    /// </summary>
    private ITransportationObject triggeredObject = null;
    private bool inRoomChange = false;
    /// <summary>
    /// Set by Push and cleared in LateTick just before TryPushBlock. Tick reads it to keep the Push
    /// animation instead of switching to Walk.
    /// </summary>
    private bool pushThisFrame = false;
    /// <summary>
    /// Reset at the start of Tick, so UseTool accepts at most one tool press per tick.
    /// </summary>
    private bool usedToolThisFrame = false;
    /// <summary>
    /// Last walk animation frame seen by LateUpdate. The step sound fires on a change into a foot
    /// frame, not on every update that shows it.
    /// </summary>
    private int previousFrame = 0;
    private PlayerAnimation previousState;
    /// <summary>
    /// Set by collisions with NoFreeMovement colliders and cleared in Tick whenever movement is
    /// processed. While it is set, LateTick skips all push handling.
    /// </summary>
    private bool spikeStopped = false;

    /// <summary>
    /// Non-null while GainingCoins runs. Transitions test it to move the source of coins still
    /// being spawned.
    /// </summary>
    private ICoroutineID gainingCoinsCoroutine = null;
    /// <summary>
    /// Copied into each Coin's DownCurve. Only an upward stair fade-in sets it to true, and
    /// GainingCoins resets it when it finishes.
    /// </summary>
    private bool coinDownCurve = false;
    /// <summary>
    /// Lets Map and Tippsie toggle only once per frame. LateUpdate clears it.
    /// </summary>
    private bool overlayInputThisFrame = false;

    // Touch input
    private bool hasMousePos = false;
    /// <summary>
    /// After a swipe attack, this blocks hold-to-walk until mousePauseTimer runs down.
    /// </summary>
    private bool mousePause = false;
    /// <summary>
    /// Set when the touch trail stops being straight or after a swipe has attacked, so one touch
    /// causes at most one swipe attack.
    /// </summary>
    private bool preventTouchAttack = false;
    /// <summary>
    /// Screen-space touch samples. mouseStartPos is where the touch went down, and lastMouseTime is
    /// the Time.time of that Down, not of the latest move.
    /// </summary>
    private Vector2 lastMousePos;
    private Vector2 mouseStartPos;
    private float lastMouseTime;
    private float mousePauseTimer;
    /// <summary>
    /// lastLastMousePos is the start of the current trail segment, and the next two fields hold
    /// CheckStraightLine's running state. The -10 written on Down is the "no first dot yet" marker,
    /// tested as below -2.
    /// </summary>
    private Vector2 lastLastMousePos;
    private float mouseTrailAccum;
    private float lastMouseTrailDot;

    /// <summary>
    /// Destination of the running transition. PreRoomTransitionBegin sets it to the trigger's
    /// Target, a restart sets it to the trigger itself, and both End methods clear it.
    /// </summary>
    private ITransportationObject transportationTarget = null;

    public int UpdateOrder
    {
        get { return Constants.UpdateOrder.Player; }
    }

    public int StartOrder
    {
        get { return Constants.StartupOrder.Player; }
    }

    public Character Character
    {
        get;
        private set;
    }

    public Vector2 Position
    {
        get { return position2D.Position; }
        set { position2D.Position = value; }
    }

    /// <summary>
    /// Feet coordinates are truncated to ints, so feet at (3.7, 5.2) give tile (3, 5). The cast
    /// rounds toward zero, so -0.5 also becomes 0.
    /// </summary>
    public Point TilePosition
    {
        get { return new Point((int)Character.FeetPosition.x, (int)Character.FeetPosition.y); }
    }

    /// <summary>
    /// Turning a transition on disables the character collider, so nothing collides with the player
    /// while it is hidden and moved between rooms.
    /// </summary>
    public bool InRoomOrFloorChange
    {
        get { return inRoomChange; }

        set
        {
            inRoomChange = value;
            // Assigning false re-enables the collider, which both End methods rely on.
            Character.Collider.enabled = !inRoomChange;
        }
    }

    /// <summary>
    /// Checks CurrentWeapon, which is only one of the stick and the fire sword, depending on
    /// whether the sword is usable.
    /// </summary>
    public bool ToolInUse
    {
        get { return CurrentWeapon.InUse || _iceWand.InUse || _teleportWandTarget.InUse || _teleportWand.InUse; }
    }

    public bool CanUseTool
    {
        get
        {
            return CurrentWeapon.IsReady && _iceWand.IsReady && _teleportWandTarget.IsReady &&
                _teleportWand.IsReady && !Services.WorldCamera.IsInCutscene;
        }
    }

    /// <summary>
    /// Tick skips all movement and touch handling while any of these conditions holds, including a
    /// cutscene that is only about to start.
    /// </summary>
    public bool IgnoreMoveInput
    {
        get
        {
            return Character.IsKnocked || InRoomOrFloorChange || ToolInUse || IsDying || Services.WorldCamera.IsInCutscene ||
                Services.CutsceneManager.IsAboutToCutscene;
        }
    }

    /// <summary>
    /// Unlike IgnoreMoveInput, a running tool doesn't block input here. UseTool aborts that tool
    /// instead and starts the new one, subject to CanUseTool.
    /// </summary>
    public bool IgnoreToolInput
    {
        get { return Character.IsKnocked || InRoomOrFloorChange || IsDying || PauseMenuController.JustLeftPauseMenu; }
    }

    private bool ignoreRestartRoom;
    /// <summary>
    /// Countdown behind ignoreRestartRoom. Assigning true sets it to 2. Each RoomTransitionEnd
    /// lowers it by one, and when it reaches 0 it resets the flag. So true, then 1 after the first
    /// room change, then 0 and false after the second.
    /// </summary>
    private int _ignoreRestartRoom;
    public bool IgnoreRestartRoom
    {
        get
        {
            return Character.IsKnocked || InRoomOrFloorChange || IsDying || ToolInUse ||
                Services.WorldCamera.IsInCutscene || ignoreRestartRoom;
        }
        set
        {
            ignoreRestartRoom = value;
            _ignoreRestartRoom = value ? 2 : 0;
        }
    }

    /// <summary>
    /// Set by Death and cleared by Revive once the room has restarted.
    /// </summary>
    public bool IsDying
    {
        get;
        private set;
    }

    /// <summary>
    /// Death sets this to false. Nothing in this class sets it to true.
    /// </summary>
    public bool BossDied
    {
        get;
        set;
    }

    /// <summary>
    /// Created in Initialize. LateUpdate checks for null so that it does nothing in frames before
    /// Initialize.
    /// </summary>
    public PlayerAnimator Animator
    {
        get;
        private set;
    }

    public TeleportTarget ActiveTeleportTarget
    {
        get;
        private set;
    }

    /// <summary>
    /// Assigning Coins also writes the profile's Gold and refreshes the HUD. Initialize writes
    /// _coins directly and uses ForceSetCoinNumber instead.
    /// </summary>
    private int _coins;
    public int Coins
    {
        get { return _coins; }
        set
        {
            _coins = value;
            Services.ProfileManager.ActiveProfile.Gold = _coins;
            Services.HUD.GetCoins();
        }
    }

    /// <summary>
    /// Each component is -1, 0 or 1 after MoveInput, or a diagonal scaled down by
    /// DiagonalSpeedFactor.
    /// </summary>
    private Vector2 moveDirection = Vector2.zero;
    /// <summary>
    /// A direction sent by SendMoveInput, which replaces the input on the next MoveInput call and
    /// is then cleared.
    /// </summary>
    private Vector2 wantedMoveDirection = Vector2.zero;
    /// <summary>
    /// Where new coins appear while not zero. The zero value means "use the chest position", and
    /// GainingCoins resets it to zero when it finishes.
    /// </summary>
    private Vector2 goldThroughStairPosition = Vector2.zero;
    /// <summary>
    /// Every coin GainingCoins spawns is added here, so a transition can move their source and
    /// curve while they are in flight.
    /// </summary>
    private List<Coin> coins = new List<Coin>();

    public Direction Facing
    {
        get { return Animator.LookDirection; }
    }

    public int Health
    {
        get { return Character.Health; }
    }

    /// <summary>
    /// The fire sword only replaces the stick while it is unlocked and not temporarily blocked, as
    /// in zones handled by LostTools.
    /// </summary>
    public Tool CurrentWeapon
    {
        get { return _fireSword.IsUnlocked && !_fireSword.TemporaryBlock ? FireSword : Stick; }
    }

    public Tool IceWand
    {
        get { return _iceWand; }
    }

    public Tool TeleportWand
    {
        get { return _teleportWand; }
    }

    public Tool TeleportTarget
    {
        get { return _teleportWandTarget; }
    }

    public Tool FireSword
    {
        get { return _fireSword; }
    }

    public Tool Stick
    {
        get { return _stick; }
    }

    /// <summary>
    /// Set by the coin chests and the artifact chest. Nothing in this class clears it.
    /// </summary>
    public bool HasOpenedMoneyChestRecently { get; set; }

    #endregion

    #region Unity Methods

    /// <summary>
    /// DontDestroyOnLoad keeps the player across scene loads. Both this object and its Character
    /// are ticked on the Player update layer.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        position2D = GetComponent<Position2D>();
        Character = GetComponent<Character>();

        UpdateManager.Add(this, UpdateLayer.Player);
        UpdateManager.Add(Character, UpdateLayer.Player);

        // The OS cursor shows only in windowed mode.
        Screen.showCursor = !Screen.fullScreen;
    }



	/// <summary>
	/// The order of steps matters. The pushables list exists before the collision callback can
	/// fire, and the animator exists before Character.Set takes its GameObject. Tools are
	/// initialized and unlocked before LostTools restores their blocks, and Services.Player is set
	/// before the HUD and profile steps that follow.
	/// </summary>
	public void Initialize()
    {
        pushables = new List<Pushable>(3);

        Animator = new PlayerAnimator();
        Animator.Initialize(_animationContainer.gameObject, Constants.PlayerAnimator);

        Character.Collider.Register();
        Character.Collider.CollisionCallback += Collision;
        // Being beamed deals 1 bump damage along the normalized beam vector.
        Character.Collider.BeamedCallback += (v) => this.Character.TakeDamage(1, v.normalized, DamageType.Bump);
        // During knockback the player drops its own Tool tag and starts colliding with Player and
        // AugerBall colliders. The end callback reverses exactly these three changes.
        Character.KnockbackStartCallback += () =>
        {
            Character.Collider.CollisionTags &= ~CollisionTags.Tool;
            Character.Collider.CollidesWithTags |= CollisionTags.Player;
            Character.Collider.CollidesWithTags |= CollisionTags.AugerBall;
        };
        Character.KnockbackEndCallback += () =>
        {
            Character.Collider.CollisionTags |= CollisionTags.Tool;
            Character.Collider.CollidesWithTags &= ~CollisionTags.Player;
            Character.Collider.CollidesWithTags &= ~CollisionTags.AugerBall;
        };
        // While invincible the player neither picks up collectables nor takes bomb hits. The end
        // callback restores both.
        Character.InvincibleStartCallback += () =>
        {
            Character.Collider.CollidesWithTags &= ~CollisionTags.Collectable;
            Character.Collider.CollidesWithTags &= ~CollisionTags.Bomb;
        };
        Character.InvincibleEndCallback += () =>
        {
            Character.Collider.CollidesWithTags |= CollisionTags.Collectable;
            Character.Collider.CollidesWithTags |= CollisionTags.Bomb;

            // Check that we aren't about to suck back into a wall, bad stuff can happen there!
            if (!CollisionManager.CanColliderBeHere(Character.Collider))
            {
                // A zero-damage bump in a random direction knocks the player out of a wall overlap
                // without costing health.
                Character.TakeDamage(0, UnityEngine.Random.insideUnitCircle, DamageType.Bump);
            }
        };
        // TakeDamage only plays sounds and refreshes the HUD. Death is reported separately through
        // DeathCallback.
        Character.TakeDamageCallback += TakeDamage;
        Character.DeathCallback += Death;

        // The final false is passed through unchanged to Character.Set.
        Character.Set(Constants.Player, Animator.GameObject, this, false);
        Character.ShadowSprite.Visible = true;

        // Input
        Manager.BindMovement(MoveInput, Layer.Overworld);
        // All bindings are on the Overworld layer, so switching Manager.CurrentLayer, as OpenChest
        // and Dying do, silences them until the layer is set back.
        Manager.Bind("Attack", AttackInput, Layer.Overworld);
        Manager.Bind("IceWand", IceWandInput, Layer.Overworld);
        Manager.Bind("TeleportBullet", TeleportWandInput, Layer.Overworld);
        Manager.Bind("TeleportTarget", TeleportTargetInput, Layer.Overworld);
        Manager.Bind("Map", Map, Layer.Overworld);
        Manager.Bind("Tippsie", Tippsie, Layer.Overworld);

        Manager.BindMouse(GotMouseEvent, Layer.Overworld, 10);

        // Initialize Tools
        _stick.Initialize();
        // The stick is unlocked without a profile check, while the other tools unlock below only
        // from profile flags or the debug switch.
        _iceWand.Initialize();
        _teleportWand.Initialize();
        _teleportWandTarget.Initialize();
        _fireSword.Initialize();
        _stick.Unlock();

        // Services setup
        Services.Player = this;
        var profile = Services.ProfileManager.ActiveProfile;

        // A saved health of zero or less starts the player at full health. See SetHealth.
        SetHealth(profile.CurrentHealth);

		Services.HUD.Paper = profile.PaperPieces;
		
		// Debug switch that replaces the saved gold without writing it back, because _coins
		// bypasses the Coins setter.
		if (Constants.LocalDebug.StartWith900Gold) {
			_coins = 900;
		}
		else {
			_coins = profile.Gold;
		}
		
		Services.HUD.ForceSetCoinNumber(_coins);
        Services.HUD.ShowCoin();

        // Each profile flag is read through Value. The debug switch unlocks every tool regardless
        // of the profile.
        if (Constants.LocalDebug.UnlockAllTools || profile.FireSwordUnlocked.Value)
        {
            _fireSword.Unlock();
        }
        if (Constants.LocalDebug.UnlockAllTools || profile.PortalWandUnlocked.Value)
        {
            _teleportWand.Unlock();
            _teleportWandTarget.Unlock();
        }
        if (Constants.LocalDebug.UnlockAllTools || profile.IceWandUnlocked.Value)
        {
            _iceWand.Unlock();
        }

        // Register Player
        Services.World.AddObject(this);

        // The map is ticked on the Global layer rather than the Player layer.
        UpdateManager.Add(Services.HUD.Map, UpdateLayer.Global);

        Services.HUD.ShowTools();

        // Explore starting room
        Services.ProfileManager.ActiveProfile.ExploreRoom(Services.World.ActiveRoomID.Data);

        // Starts music for the current zone, floor index and room index.
        Services.AudioManager.MusicPlayer.PlayerStart(Services.World.ActiveZone.Name, Services.World.ActiveZone.ActiveFloorIndex, Services.World.ActiveRoomID.Data.Index);

        Pauser.Game();

        // Instantiate a speech bubble as a child so we can depth sort it later
        speechBubble = (SpeechBubble)Instantiate(_speechBubblePrefab);
        // Parenting makes the bubble move with the player, and LateUpdate still sets its position
        // and depth each frame.
        speechBubble.transform.parent = this.transform;

        // Chooses the opening cutscene: on Ouya, 29 without the full game and 1 with "b" with it,
        // and 1 with "a" on every other platform.
        if (Platform.IsOuya)
        {
            if (!Platform.BoughtFullgame)
            {
                Services.CutsceneManager.Trigger(29, null, string.Empty, 0.6f, false, false);
            }
            else
            {
                Services.CutsceneManager.Trigger(1, null, "b", 0.6f, false, false);
            }
        }
        else
        {
            Services.CutsceneManager.Trigger(1, null, "a", 0.6f, false, false);
        }

        // loadSave true means the zone name is ignored, and temporary blocks come from the
        // profile's Lost flags.
        LostTools(null, true);
	}

    /// <summary>
    /// Returns true when the event is consumed. Outside TouchScreen mode, tracking is dropped and
    /// every event is passed on.
    /// </summary>
    bool GotMouseEvent(MouseMode mode, Vector2 P)
    {
        if (GlobalProfile.Instance.TouchControlMode != GlobalProfile.TouchMode.TouchScreen)
        {
            hasMousePos = false;
            return false;
        }

        if (mode == MouseMode.Down)
        {
            // A second Down while a touch is still tracked, within 0.1 s of that touch's Down and
            // within 250 pixels of its start (62500 is 250 squared), fires the ice wand.
            if (hasMousePos && Time.time - lastMouseTime < 0.1f)
            {
                Vector2 D = P - mouseStartPos;
                if (D.sqrMagnitude < 62500 && IceWand.IsUnlocked && !IceWand.TemporaryBlock)
                {
                    // Queue up fire
                    hasMousePos = false;

                    Camera T = Services.PlayerCamera.camera;
                    // The screen point is pushed 20 units in front of the camera to get a world
                    // point. The facing vector is then measured from the transform, shifted by the
                    // feet's x offset.
                    Vector3 WT = T.ScreenToWorldPoint(new Vector3(mouseStartPos.x, mouseStartPos.y, 20));
                    WT.x -= Character.FeetOffset.x;
                    Vector2 V = WT - this.transform.position;
                    TurnToDir(new Vector2(V.x, V.y));

                    IceWandInput(InputAction.ButtonPress);
                    return true;
                }
            }
                
            // A normal Down starts a new touch and resets all trail and swipe state.
            preventTouchAttack = false;
            mousePause = false;
            hasMousePos = true;
            this.mouseStartPos = this.lastMousePos = P;
            this.lastMouseTime = Time.time;
            this.lastLastMousePos = this.lastMousePos;
            this.mouseTrailAccum = 0;
            this.lastMouseTrailDot = -10;
            return true;
        }
        else if (mode == MouseMode.Move && hasMousePos)
        {
            if (!preventTouchAttack)
            {
                // The line check runs only once the current segment is longer than 0.1 screen
                // units, so small jitter is gathered into longer segments before comparing
                // directions.
                Vector2 V = lastMousePos - lastLastMousePos;
                if (V.sqrMagnitude > 0.01f)
                {
                    // One bend beyond tolerance disables the swipe attack for the rest of this
                    // touch.
                    if (!CheckStraightLine(lastLastMousePos, lastMousePos, P, 0.05f, ref lastMouseTrailDot, ref mouseTrailAccum))
                        preventTouchAttack = true;
                    lastLastMousePos = lastMousePos;
                }
            }

            lastMousePos = P;
            return true;
        }
        else if (mode == MouseMode.Up)
        {
            // A tap must be released within 0.15 s of its Down and move less than about 4.5 pixels
            // (squared 20).
            if (hasMousePos && Time.time - lastMouseTime < .15f)
            {
                if ((lastMousePos - mouseStartPos).sqrMagnitude < 20.0f)
                {
                    // Tap! Warp!


                    Camera T = Services.PlayerCamera.camera;
                    Vector3 WT = T.ScreenToWorldPoint(new Vector3(mouseStartPos.x, mouseStartPos.y, 20.0f));

                    // Same feet point as UpdateTouchInput: the transform plus the feet offset,
                    // with y negated.
                    Vector2 WP = new Vector2(this.transform.position.x, this.transform.position.y) +
                        new Vector2(Character.FeetOffset.x, -Character.FeetOffset.y);

                    Vector2 D = new Vector2(WT.x, WT.y) - WP;
                    // A tap more than 0.5 world units from the feet (squared 0.25) turns toward it
                    // and fires the teleport wand.
                    if (D.sqrMagnitude > 0.25f)
                    {
                        TurnToDir(D);
                        TeleportWandInput(InputAction.ButtonPress);
                    }
                    else
                    {
                        // A tap on the player instead uses the teleport target. x is shrunk by
                        // 0.75 first, so (0.4, 0.3), at exactly 0.25 squared, becomes (0.3, 0.3)
                        // at 0.18 and triggers it.
                        D.x *= 0.75f;
                        if (D.sqrMagnitude < 0.25f)
                            TeleportTargetInput(InputAction.ButtonPress);
                    }
                }
            }

            // Any Up ends tracking, whether or not it counted as a tap.
            lastMousePos = P;
            hasMousePos = false;
            return true;
        }

        return false;
    }

    public void ShowRemark(Remarkable remarkableObject)
    {
        // Character.Center's y is negated to get transform space, the same conversion LateUpdate
        // uses to keep the bubble in place.
        Vector3 p = new Vector3(Character.Center.x, -Character.Center.y, transform.position.z)+ Constants.Sign.SpeechBubbleOffset;

        speechBubble.Activate(remarkableObject.MessageID, p, transform, false);
    }

    public void HideRemark(Remarkable remarkableObject)
    {
        // The remark argument is not read. Whatever bubble is shown is deactivated.
        speechBubble.Deactivate(false, false);
    }

    public void Cleanup()
    {
    }

    /// <summary>
    /// Four health, plus four for every full set of four paper pieces, using integer division. With
    /// 9 pieces, 9/4 = 2 gives 12, and with 3 pieces it stays 4.
    /// </summary>
    public int MaxHealth { get { return (4 + (Services.ProfileManager.ActiveProfile.PaperPieces / 4) * 4); } }
    /// <summary>
    /// Values at or below zero become MaxHealth instead of being clamped to zero, and values above
    /// MaxHealth are clamped down. The result goes to both Character and the HUD.
    /// </summary>
    public void SetHealth(int health)
    {
        if (health <= 0)
        {
            health = MaxHealth;
        }
        else if (health > MaxHealth)
        {
            health = MaxHealth;
        }
        Character.Health = health;
        Services.HUD.Health = health;
    }

    public void Map(InputAction action)
    {
        // Acts only on a press, once per frame, and only while the map isn't locked. Walking stops
        // before the map toggles.
        if (action == InputAction.ButtonPress && !overlayInputThisFrame && !Services.HUD.Map.IsLocked)
        {
            overlayInputThisFrame = true;
            StopFingMoving();

            Services.HUD.Map.ToggleShow();
        }
    }

    public void Tippsie(InputAction action)
    {
        // Same once-per-frame guard as Map, toggling the tips screen with Begin or End.
        if (action == InputAction.ButtonPress && !overlayInputThisFrame && !Services.WorldCamera.InfoScreen.TippsiesTips.IsLocked)
        {
            overlayInputThisFrame = true;
            TippsiesTips screen = Services.WorldCamera.InfoScreen.TippsiesTips;
            if (!screen.Visible)
            {
                screen.Begin();
            }
            else
            {
                screen.End();
            }
        }
    }

    // Call this method from a sequence instead of in MoveInput
    public void SendMoveInput(Vector2 direction)
    {
        // Not applied at once: the next MoveInput call, from the movement binding or
        // UpdateTouchInput, uses it in place of its own direction.
        wantedMoveDirection = direction;
    }

    /// <summary>
    /// Snaps each axis to -1, 0 or 1 with a 0.01 dead zone. A diagonal has |x| + |y| = 2, above
    /// 1.1, so it is divided by DiagonalSpeedFactor: (0.7, -0.7) becomes (1, -1) / factor. A zero
    /// direction returns early and is stored unchanged.
    /// </summary>
    private void MoveInput(Vector2 direction, float strength)
    {
        if (wantedMoveDirection.sqrMagnitude > 0.001f)
        {
            direction = wantedMoveDirection;
            wantedMoveDirection = Vector2.zero;
        }

        moveDirection = direction;

        if (moveDirection == Vector2.zero)
        {
            return;
        }

        // The fuzzy logic tho
        moveDirection.x = FuzzySign(moveDirection.x, 0.01f);
        moveDirection.y = FuzzySign(moveDirection.y, 0.01f);
        
        // Basically no fuzz here, since we are running off of a key based input

        if (Mathf.Abs(moveDirection.x) + Mathf.Abs(moveDirection.y) > 1.1f)
            moveDirection /= Constants.Player.DiagonalSpeedFactor;
    }

    public void AttackInput(InputAction action)
    {
        UseTool(CurrentWeapon, action);
    }

    public void IceWandInput(InputAction action)
    {
        UseTool(_iceWand, action);
    }

    public void TeleportWandInput(InputAction action)
    {
        UseTool(_teleportWand, action);
    }

    public void TeleportTargetInput(InputAction action)
    {
        UseTool(_teleportWandTarget, action);
    }

    /// <summary>
    /// A rejected attempt returns before touching pushCounter. Any attempt that passes these checks
    /// cancels the push wind-up, even if the tool is not ready.
    /// </summary>
    private void UseTool(Tool tool, InputAction action, bool force = false)
    {
        // Reject tool use if we are not supposed to be using any right now
        if (usedToolThisFrame || IgnoreToolInput || !tool.IsUnlocked || tool.TemporaryBlock || UpdateManager.GetPause(UpdateLayer.Player))
        {
            return;
        }
        pushCounter = 0.0f;

        // force skips only the CanUseTool readiness check, not the rejections above.
        if (CanUseTool || force)
        {
            // Only ButtonPress starts a tool, and other actions change nothing further.
            if (action == InputAction.ButtonPress)
            {
                usedToolThisFrame = true;

                // Running tools are aborted first, so only the new tool stays in use. The current
                // move direction goes to the animator before Use takes the facing.
                AbortActiveTools();
                Animator.MoveDirection = moveDirection;
                tool.Use(Animator.LookDirection);
            }
        }
    }

    /// <summary>
    /// Uses CurrentWeapon, so a tool that is not current is not aborted even if it is in use.
    /// </summary>
    private void AbortActiveTools()
    {
        if (CurrentWeapon.InUse)
        {
            CurrentWeapon.Abort();
        }
        if (_iceWand.InUse)
        {
            _iceWand.Abort();
        }
        if (_teleportWandTarget.InUse)
        {
            _teleportWandTarget.Abort();
        }
        if (_teleportWand.InUse)
        {
            _teleportWand.Abort();
        }
    }

    public void SetActiveTeleportTarget(TeleportTarget newTarget, bool skipResolveCall = false)
    {
        // The previous target is resolved before it is replaced, unless the caller asks to skip
        // that.
        if (!skipResolveCall && ActiveTeleportTarget != null)
        {
            ActiveTeleportTarget.Resolve();
        }

        ActiveTeleportTarget = newTarget;
    }

    /// <summary>
    /// Values within ±fuzz, boundaries included, give 0. With fuzz 0.01, 0.005 gives 0 and -0.3
    /// gives -1.
    /// </summary>
    private static float FuzzySign(float x, float fuzz)
    {
        if (x < -fuzz)
        {
            return -1.0f;
        }
        if (x > fuzz)
        {
            return 1.0f;
        }
        return 0.0f;
    }

    private static Vector2 FuzzyVector(Vector2 delta, float fuzz)
    {
        float x = FuzzySign(delta.x, fuzz);
        float y = FuzzySign(delta.y, fuzz);

        // Never give back a zero vector, fall back on the dominant axis
        if (x == 0.0f && y == 0.0f)
        {
            // When neither axis passes fuzz, the larger one wins. With fuzz 1, (0.6, -0.4) gives
            // (1, 0), and a tie picks the y axis.
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                x = Mathf.Sign(delta.x);
            }
            else
            {
                y = Mathf.Sign(delta.y);
            }
        }

        return new Vector2(x, y);
    }

    /// <summary>
    /// A tie in magnitude goes to the vertical axis, so (2, -2) faces South. A zero vector leaves
    /// facing unchanged.
    /// </summary>
    private void TurnToDir(Vector2 dir)
    {
        if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
        {
            if (dir.x > 0.0f)
            {
                Animator.LookDirection = Direction.East;
            }
            else if (dir.x < 0.0f)
            {
                Animator.LookDirection = Direction.West;
            }
        }
        else if (dir.y > 0.0f)
        {
            Animator.LookDirection = Direction.North;
        }
        else if (dir.y < 0.0f)
        {
            Animator.LookDirection = Direction.South;
        }
    }

    // Checks that the trail a -> b -> c keeps bending in the same way as when it started
    private static bool CheckStraightLine(Vector2 a, Vector2 b, Vector2 c, float tolerance, ref float prevDot, ref float accumDiff)
    {
        // Normalizing a zero-length segment gives a zero vector, which the next check treats as
        // straight.
        Vector2 first = (b - a).normalized;
        Vector2 second = (c - b).normalized;

        if (first.sqrMagnitude < 0.01f || second.sqrMagnitude < 0.01f)
        {
            return true;
        }

        float dot = Vector2.Dot(first, second);
        // The first call only records the first dot product. prevDot is never updated afterwards,
        // so accumDiff sums each later dot's difference from that first one.
        if (prevDot < -2.0f)
        {
            prevDot = dot;
        }
        else
        {
            accumDiff += dot - prevDot;
            // With tolerance 0.05, a first dot of 1.0 followed by three dots of 0.98 accumulates
            // -0.02, -0.04 and -0.06, so the third one fails. Even a slight, steady bend fails in
            // the end.
            if (Mathf.Abs(accumDiff) > tolerance)
            {
                return false;
            }
        }

        return true;
    }

    private void UpdateTouchInput()
    {
        // The pause counts down in Elapsed time. The tick in which it ends does nothing else.
        if (mousePause)
        {
            mousePauseTimer -= Constants.Elapsed;
            if (mousePauseTimer <= 0.0f)
            {
                mousePause = false;
                return;
            }
        }

        if (!hasMousePos)
        {
            return;
        }

        Camera cam = Services.PlayerCamera.camera;
        // The last touch point is converted to a world point at depth 20 and measured from the
        // feet.
        Vector3 touchWorld = cam.ScreenToWorldPoint(new Vector3(lastMousePos.x, lastMousePos.y, 20.0f));
        Vector2 feet = new Vector2(transform.position.x, transform.position.y) +
            new Vector2(Character.FeetOffset.x, -Character.FeetOffset.y);
        Vector2 delta = new Vector2(touchWorld.x, touchWorld.y) - feet;

        // Facing follows the touch once it is more than about 0.22 world units away (squared
        // 0.05).
        if (delta.sqrMagnitude > 0.05f)
        {
            TurnToDir(delta);
        }

        // Within 0.5 world units of the feet, neither swipe nor walking applies.
        if (delta.sqrMagnitude <= 0.25f)
        {
            return;
        }

        // A quick swipe attacks
        if (!preventTouchAttack && Time.time - lastMouseTime < 0.15f && (lastMousePos - mouseStartPos).sqrMagnitude > 0.1f)
        {
            // A swipe needs less than 0.15 s since Down, more than about 0.3 pixels of screen
            // movement, and more than about 1.41 world units (squared 2) between start and end
            // points.
            Vector3 swipeStart = cam.ScreenToWorldPoint(new Vector3(mouseStartPos.x, mouseStartPos.y, 20.0f));
            Vector3 swipeEnd = cam.ScreenToWorldPoint(new Vector3(lastMousePos.x, lastMousePos.y, 20.0f));
            if ((swipeStart - swipeEnd).sqrMagnitude > 2.0f)
            {
                TurnToDir(lastMousePos - mouseStartPos);
                AttackInput(InputAction.ButtonPress);
                // After attacking, walking pauses for 0.3 s, and preventTouchAttack stops a second
                // swipe during the same touch.
                mousePause = true;
                mousePauseTimer = 0.3f;
                preventTouchAttack = true;
                return;
            }
        }

        // Holding the touch walks towards it
        if (Time.time - lastMouseTime > 0.075f && !mousePause)
        {
            // While pushing, fuzz 3 usually leaves both axes at zero, so the dominant axis alone
            // is used and the push stays straight. CollisionWithPushable ignores diagonal
            // movement. With fuzz 1, (1.5, 1.2) gives a diagonal (1, 1).
            Vector2 move = FuzzyVector(delta, Animator.State == PlayerAnimation.Push ? 3.0f : 1.0f);
            // The movement space's y runs opposite to world y, the same flip seen for
            // Character.Center elsewhere.
            move.y = -move.y;
            // Walking starts only after the touch has been held 0.075 s, so a quick tap or swipe
            // does not step first.
            MoveInput(move, 1.0f);
        }
    }

    public void Tick()
    {
        SecondsPlayed = Services.ProfileManager.ActiveProfile.SecondsPlayed;
        // Reset here so input callbacks and touch handling in this tick may start one tool.
        usedToolThisFrame = false;

        if (!InRoomOrFloorChange && !IgnoreMoveInput && !IsDying)
        {
            // Touch handling runs before the animation state is chosen, so the direction it sets
            // is used in the same tick.
            UpdateTouchInput();
            spikeStopped = false;

            if (moveDirection != Vector2.zero)
            {
                // Push changes back to Walk only when the last LateTick did not push, so a held
                // push keeps its animation.
                if (Animator.State == PlayerAnimation.Standing || (Animator.State == PlayerAnimation.Push && !pushThisFrame))
                {
                    Animator.State = PlayerAnimation.Walk;
                }
            }
            else if (Animator.State == PlayerAnimation.Walk || Animator.State == PlayerAnimation.Push)
            {
                Animator.State = PlayerAnimation.Standing;
            }

            Animator.MoveDirection = moveDirection;
            // The move is applied every processed tick, a zero direction included.
            Character.Move(moveDirection, 0.0f);
        }
    }

    /// <summary>
    /// Unity callback, so it runs every frame, independent of the Tick and LateTick order.
    /// </summary>
    private void LateUpdate()
    {
        if (Animator == null)
        {
            return;
        }

        // Keep the speech bubble above the player
        if (speechBubble.IsActivated)
        {
            // Repositions the bubble each frame and sets its depth, so it keeps up with the moving
            // character.
            Vector3 p = new Vector3(Character.Center.x, -Character.Center.y, transform.position.z);
            speechBubble.transform.position = p + Constants.Sign.SpeechBubbleOffset;
            Position2D.SetDepth(speechBubble.transform, Constants.DepthOrder.SpeechBubble);
        }

        if (Animator.State == PlayerAnimation.Walk)
        {
            // Step on the frames where a foot hits the ground
            if ((previousFrame != 6 && Animator.CurrentFrame == 6) || (previousFrame != 13 && Animator.CurrentFrame == 13))
            {
                // Both foot frames are detected as a change into frame 6 or 13, so a frame held
                // over several updates plays one step.
                PlayStepSound();
            }
            previousFrame = Animator.CurrentFrame;
        }
        else if (Animator.State == PlayerAnimation.Standing && previousState != PlayerAnimation.Standing)
        {
            // Stopping plays one more step sound on the first frame that is Standing.
            PlayStepSound();
        }
        else if (Animator.State == PlayerAnimation.Unwarp && Animator.IsDone)
        {
            // Once the unwarp from a portal finishes, the character stands facing South.
            Animator.State = PlayerAnimation.Standing;
            Animator.LookDirection = Direction.South;
        }

        // Recorded here for the Standing edge test in the next frame.
        previousState = Animator.State;
        overlayInputThisFrame = false;
    }

    public void LateTick()
    {
        // Adds elapsed time to the profile timer for the active zone.
        Services.ProfileManager.ActiveProfile.AddTimer(Services.World.ActiveZone.Name, Constants.Elapsed);
        Services.HUD.Health = Character.Health;
        Animator.Tick();

        // A spike stop skips both the push flag reset and TryPushBlock for this tick.
        if (!spikeStopped)
        {
            pushThisFrame = false;
            TryPushBlock();
        }
    }

    #endregion
  
    #region Zone Transition

    /// <summary>
    /// The triggeredObject parameter hides the field, so this method reads the passed object, not
    /// the one PreRoomTransitionBegin stored.
    /// </summary>
    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        // Only a real move explores the target room and moves the map. A restart does neither.
        if (triggeredObject != null && !restartingRoom)
        {
            Services.ProfileManager.ActiveProfile.ExploreRoom(triggeredObject.Target.RoomID.Data);

            Services.HUD.Map.ChangeZone(triggeredObject);
        }

        // On a restart the trigger object itself becomes transportationTarget, and facing is set
        // as if the player had just entered through it, with the direction flipped.
        if (restartingRoom)
        {
            // We must initialize the instance variable here because the room has already been unloaded when FadeIn is called
            transportationTarget = triggeredObject;

            // Remove any loaded in effects that may have been in the current room at the time the player died
            Animator.RemoveEffects();

            // We need to set the player's facing direction as if we just came into the room through transportationTarget
            TransportationObjectType transportType = triggeredObject.TransportationType;
            if (transportType == TransportationObjectType.DoorOnly || transportType == TransportationObjectType.DoorWithMapState)
            {
                Animator.LookDirection = Core.Utility.Position.FlipDirection(triggeredObject.Door.Direction);
            }
            else if (transportType == TransportationObjectType.EdgeScroll)
            {
                Animator.LookDirection = Core.Utility.Position.FlipDirection(triggeredObject.EdgeScroll.Direction);
            }
            else if (transportType == TransportationObjectType.ManualDoor)
            {
                Animator.LookDirection = Core.Utility.Position.FlipDirection(transportationTarget.Door.Direction);
            }
        }
        else
        {
            TransportationObjectType transportType = triggeredObject.TransportationType;
            // Only portals change state here. Other types keep the animation they had.
            if (transportType == TransportationObjectType.Portal)
            {
                // Instant state, since we are going away soon enough
                Animator.State = PlayerAnimation.Warp;
            }
        }
    }

    public void ZoneTransitionFadeOutTick(float f)
    {
        // Reads the stored field. For portals the player fades from 1 to 0 over DoorFadeInTime,
        // then stays invisible.
        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.Portal)
        {
            // Make the player disappear
            if (f <= Constants.Player.DoorFadeInTime)
            {
                Alpha = Mathf.SmoothStep(1.0f, 0.0f, f / Constants.Player.DoorFadeInTime);
            }
            else
            {
                Alpha = 0.0f;
            }
        }
    }

    public void ZoneTransitionFadeOutEnd()
    {
        // Saves the active profile once the fade-out is done.
        Services.ProfileManager.SaveActive(true);
    }

    public void ZoneTransitionFadeInBegin()
    {
        Services.HUDCamera.gameObject.active = true;

        // Setting Walk and then Standing makes the animator go through a state change even if it
        // was already Standing.
        Animator.State = PlayerAnimation.Walk;
        Animator.State = PlayerAnimation.Standing;
        Animator.StopEffects = false;

        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.Stairs)
        {
            Animator.State = PlayerAnimation.Standing;

            // A stair trigger whose target has no Stair takes the stair from that target's own
            // Target.
            if (transportationTarget.Stair == null)
            {
                transportationTarget = transportationTarget.Target;
            }

            // The weird stair direction stuff is hand tuned for looks, don't need to be accurate
            if (transportationTarget.Stair.GoingUp)
            {
                Animator.LookDirection = Direction.East;

                // Update coinDropPoint
                if (gainingCoinsCoroutine != null)
                {
                    // Moves the source of coins still being spawned next to the stair and negates
                    // y for coin space. With PlayerPosition (10, 4), going up gives (9.1, -3.2)
                    // and the down curve, and going down gives (10, -3.65).
                    goldThroughStairPosition.x = transportationTarget.Stair.PlayerPosition.x - 0.9f;
                    goldThroughStairPosition.y = -(transportationTarget.Stair.PlayerPosition.y - 0.8f);
                    coinDownCurve = true;
                    foreach (Coin coin in coins)
                    {
                        coin.DownCurve = coinDownCurve;
                        coin.SourcePosition = goldThroughStairPosition;
                    }
                }
            }
            else
            {
                Animator.LookDirection = Direction.West;

                if (gainingCoinsCoroutine != null)
                {
                    goldThroughStairPosition.x = transportationTarget.Stair.PlayerPosition.x;
                    goldThroughStairPosition.y = -(transportationTarget.Stair.PlayerPosition.y - 0.35f);
                    coinDownCurve = false;
                    foreach (Coin coin in coins)
                    {
                        coin.DownCurve = coinDownCurve;
                        coin.SourcePosition = goldThroughStairPosition;
                    }
                }
            }
        }
        else if (transportType == TransportationObjectType.DoorWithMapState)
        {
            Animator.State = PlayerAnimation.Walk;
            Animator.LookDirection = Core.Utility.Position.FlipDirection(transportationTarget.Door.Direction);
        }
        else if (transportType == TransportationObjectType.EdgeScroll)
        {
            Animator.State = PlayerAnimation.Walk;
            Animator.LookDirection = Core.Utility.Position.FlipDirection(transportationTarget.EdgeScroll.Direction);
        }
        else if (transportType == TransportationObjectType.ManualDoor)
        {
            Animator.State = PlayerAnimation.Standing;
            Animator.LookDirection = transportationTarget.Door.Direction;
        }
        else if (transportType == TransportationObjectType.Portal)
        {
            // LateUpdate changes Unwarp to Standing, facing South, once the animation is done.
            Animator.State = PlayerAnimation.Unwarp;

            // Update coinDropPoint
            if (gainingCoinsCoroutine != null)
            {
                // A portal moves the coin source half a unit off the arrival point, without the
                // down curve.
                goldThroughStairPosition.x = transportationTarget.PlayerTransitionPosition.x - 0.5f;
                goldThroughStairPosition.y = -(transportationTarget.PlayerTransitionPosition.y - 0.5f);
                coinDownCurve = false;
                foreach (Coin coin in coins)
                {
                    coin.DownCurve = coinDownCurve;
                    coin.SourcePosition = goldThroughStairPosition;
                }
            }
        }
        else if (transportType == TransportationObjectType.DoorOnly)
        {
            // During a death restart the player arrives standing instead of walking in.
            Animator.State = IsDying ? PlayerAnimation.Standing : PlayerAnimation.Walk;
            Animator.LookDirection = Core.Utility.Position.FlipDirection(transportationTarget.Door.Direction);
        }
        else
        {
            Animator.State = PlayerAnimation.Standing;
        }

        // Prep the player position to the transition position
        Character.SetFeetPosition(transportationTarget.PlayerTransitionPosition);
    }

    public void ZoneTransitionFadeInTick(float f)
    {
        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.Stairs)
        {
            // On stairs the player walks unseen during StairFadeInDelay and then fades in while
            // standing. The position is not moved here.
            if (f <= Constants.Player.StairFadeInDelay)
            {
                Animator.State = PlayerAnimation.Walk;
            }
            else if (f <= Constants.Player.StairFadeInDelay + Constants.Player.StairFadeInTime)
            {
                Animator.State = PlayerAnimation.Standing;

                // Alpha simulates the walk through
                Alpha = Mathf.SmoothStep(
                    0.0f,
                    1.0f,
                    (f - Constants.Player.StairFadeInDelay) / Constants.Player.StairFadeInTime);
            }
            else
            {
                Alpha = 1.0f;
            }
        }
        else
        {
            // Make the player alpha go from 0.0f to 1.0f
            if (f <= Constants.Player.DoorFadeInTime)
            {
                Alpha = Mathf.SmoothStep(
                    0.0f,
                    1.0f,
                    f / Constants.Player.DoorFadeInTime);
            }
            else
            {
                Alpha = 1.0f;
            }

            // Iterpolate the player position from the transition position to the position
            float t = Mathf.SmoothStep(0.0f, 1.0f, f);
            // Mathf.SmoothStep clamps f to 0..1, so f = 0.5 lands at the midpoint and any f of 1
            // or more is at PlayerPosition.
            Vector2 position = Vector2.Lerp(
                transportationTarget.PlayerTransitionPosition,
                transportationTarget.PlayerPosition,
                t);
            Character.SetFeetPosition(position);
        }
    }

    public void ZoneTransitionEnd()
    {
        // Make sure the player's position ends up where it should be
        Alpha = 1.0f;
        // Snaps to the final position in case the last tick stopped short.
        Character.SetFeetPosition(transportationTarget.PlayerPosition);

        // Special stuff
        TransportationObjectType transportType = transportationTarget.TransportationType;
        // Reads the target's type, not the trigger's. Only a manual-door arrival explores the new
        // active room here.
        if (transportType == TransportationObjectType.ManualDoor)
        {
            Services.ProfileManager.ActiveProfile.ExploreRoom(Services.World.ActiveRoomID.Data);
        }

        // Always make sure we are not in a transition when we leave
        InRoomOrFloorChange = false;
        // Clearing the target ends this transition. The next one must start again with
        // PreRoomTransitionBegin.
        transportationTarget = null;
    }

    #endregion // Zone Transition

    #region Room Transition

    /// <summary>
    /// Starts every transition sequence: it hides the collider, resets alpha and stores the trigger
    /// and its target for the later steps.
    /// </summary>
    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        InRoomOrFloorChange = true;
        Alpha = 1.0f;

        this.triggeredObject = triggeredObject;

        TransportationObjectType transportType = triggeredObject.TransportationType;
        transportationTarget = triggeredObject.Target;

        if (restartingRoom)
        {
            // On a restart the animator's effects are stopped and facing is not changed.
            Animator.StopEffects = true;
        }
        else if (transportType == TransportationObjectType.DoorOnly || transportType == TransportationObjectType.DoorWithMapState)
        {
            // Look in the direction of the door
            Animator.LookDirection = triggeredObject.Door.Direction;
        }
        else if (transportType == TransportationObjectType.EdgeScroll)
        {
            // Look in the direction of the scroll
            Animator.LookDirection = triggeredObject.EdgeScroll.Direction;
        }
        else if (transportType == TransportationObjectType.ManualDoor)
        {
            // Look in the direction of the transition
            Animator.LookDirection = transportationTarget.Door.Direction;
        }
    }


    /// <summary>
    /// Only door, map-state door and stair exits fade the player out, following f through
    /// SmoothStep.
    /// </summary>
    public void PreRoomTransitionTick(float f)
    {
        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.DoorOnly ||
            transportType == TransportationObjectType.DoorWithMapState ||
            transportType == TransportationObjectType.Stairs)
        {
            // Make the player disappear
            Alpha = Mathf.SmoothStep(1.0f, 0.0f, f);
        }
    }

    public void PreRoomTransitionEnd()
    {
        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.DoorOnly ||
            transportType == TransportationObjectType.DoorWithMapState ||
            transportType == TransportationObjectType.Stairs)
        {
            // Forces the end of the fade-out, since the last tick may not reach f = 1.
            Alpha = 0.0f;

            // When we fade out, we want to make sure that the Player is walking, just in case a previous
            // tool use finished before the fade was complete. Alpha will be ~ 0.0f so no one will notice
            // that the player is not facing the right was while walking and will be none the wiser
            Animator.State = PlayerAnimation.Standing;
        }
    }

    public void RoomTransitionBegin(ITransportationObject triggeredObject)
    {
        // Explores the destination room before the player arrives.
        Services.ProfileManager.ActiveProfile.ExploreRoom(triggeredObject.Target.RoomID.Data);
        Services.AudioManager.PlayOneShot(_roomTransitionSounds);
    }

    public void RoomTransitionTick(float f)
    {
        // Unlike the zone version, only DoorOnly fades back in here. Every type has its position
        // moved from the transition point to PlayerPosition.
        TransportationObjectType transportType = triggeredObject.TransportationType;
        if (transportType == TransportationObjectType.DoorOnly)
        {
            // Make the player alpha go from 0.0f to 1.0f
            if (f <= Constants.Player.DoorFadeInTime)
            {
                Alpha = Mathf.SmoothStep(
                    0.0f,
                    1.0f,
                    f / Constants.Player.DoorFadeInTime);
            }
            else
            {
                Alpha = 1.0f;
            }
        }

        // Iterpolate the player position from the transition position to the position
        float t = Mathf.SmoothStep(0.0f, 1.0f, f);
        Vector2 position = Vector2.Lerp(
            transportationTarget.PlayerTransitionPosition,
            transportationTarget.PlayerPosition,
            t);
        Character.SetFeetPosition(position);
    }

    public void RoomTransitionEnd()
    {
        // Make sure the player's position ends up where it should be
        Alpha = 1.0f;
        // Same final snap as ZoneTransitionEnd, followed by the IgnoreRestartRoom countdown.
        Character.SetFeetPosition(transportationTarget.PlayerPosition);

        // Always make sure we are not in a transition when we leave
        InRoomOrFloorChange = false;
        transportationTarget = null;

        // Each finished room transition uses up one step of the two-step window set by
        // IgnoreRestartRoom.
        if (_ignoreRestartRoom > 0)
        {
            _ignoreRestartRoom--;
            if (_ignoreRestartRoom == 0)
            {
                // Do this here so we don't refer to the wrong object
                IgnoreRestartRoom = false;
            }
        }
    }

    #endregion

    #region Found / Lost tools

    public void FoundTools()
    {
        // Each chained assignment clears the profile's Lost flag and the tool's temporary block
        // together. The portal flag is written twice because both portal tools share it.
        FireSword.TemporaryBlock = Profile.ActiveProfile.LostFireSword = false;
        TeleportWand.TemporaryBlock = Profile.ActiveProfile.LostPortalWand = false;
        TeleportTarget.TemporaryBlock = Profile.ActiveProfile.LostPortalWand = false;
        IceWand.TemporaryBlock = Profile.ActiveProfile.LostIceWand = false;

        Services.HUD.ShowTools();
    }

    /// <summary>
    /// loadSave copies the saved Lost flags back onto the tools. Otherwise the zone name decides:
    /// that zone's own tool stays usable and the other tools are blocked. A name outside the three
    /// cases changes nothing.
    /// </summary>
    public void LostTools(string zoneName, bool loadSave = false)
    {
        if (loadSave)
        {
            FireSword.TemporaryBlock = Profile.ActiveProfile.LostFireSword;
            TeleportWand.TemporaryBlock = Profile.ActiveProfile.LostPortalWand;
            TeleportTarget.TemporaryBlock = Profile.ActiveProfile.LostPortalWand;
            IceWand.TemporaryBlock = Profile.ActiveProfile.LostIceWand;

            Services.HUD.ShowTools();
        }
        else
        {
            switch (zoneName)
            {
                case "FIRE":
                    Profile.ActiveProfile.LostFireSword = false;
                    // Only unlocked tools are recorded as lost, so a reload doesn't mark a tool
                    // the player never had. Every other tool is still blocked, and a locked tool
                    // is rejected by UseTool anyway.
                    Profile.ActiveProfile.LostPortalWand = TeleportWand.Unlocked;
                    Profile.ActiveProfile.LostIceWand = IceWand.Unlocked;

                    FireSword.TemporaryBlock = false;
                    TeleportWand.TemporaryBlock = TeleportTarget.TemporaryBlock = true;
                    IceWand.TemporaryBlock = true;

                    Services.HUD.ShowTools();
                    break;
                case "PORTAL":
                    Profile.ActiveProfile.LostFireSword = FireSword.Unlocked;
                    Profile.ActiveProfile.LostPortalWand = false;
                    Profile.ActiveProfile.LostIceWand = IceWand.Unlocked;

                    FireSword.TemporaryBlock = true;
                    TeleportWand.TemporaryBlock = TeleportTarget.TemporaryBlock = false;
                    IceWand.TemporaryBlock = true;

                    Services.HUD.ShowTools();
                    break;
                case "ICE":
                    Profile.ActiveProfile.LostFireSword = FireSword.Unlocked;
                    Profile.ActiveProfile.LostPortalWand = TeleportWand.Unlocked;
                    Profile.ActiveProfile.LostIceWand = false;

                    FireSword.TemporaryBlock = true;
                    TeleportWand.TemporaryBlock = TeleportTarget.TemporaryBlock = true;
                    IceWand.TemporaryBlock = false;

                    Services.HUD.ShowTools();
                    break;
            }
        }
    }

    #endregion // Found / Lost tools

    #region Miscellaneous

    // Open a chest
    public void OpenChest(Chest chest)
    {
        // Layer.None turns off every overworld binding. EndGainItemAnimation sets Overworld again,
        // and the heart piece, map, tool and card cases don't call it here.
        Manager.CurrentLayer = Layer.None;
        // The artifact and master cave chests play Standing. Every other prize plays the item-gain
        // pose facing South.
        if (chest.Prize != ChestPrize.Artifact &&
            chest.Prize != ChestPrize.MasterCaveReward)
        {
            Animator.Play(PlayerAnimation.GainItem);
            Animator.LookDirection = Direction.South;
        }
        else
        {
            Animator.Play(PlayerAnimation.Standing);
        }

        StopFingMoving();

        // The map is told about the chest before the prize is handled.
        Services.HUD.Map.OpenChest(chest);
        switch (chest.Prize)
        {
            case ChestPrize.OneHundred:
                Services.AudioManager.PlayOneShot(_find100CoinsSound);
                Services.AudioManager.PlayOneShot(_100CoinsCountSound, AudioManager.AudioLayer.World, 1.7f);
                // Coins go into Coins at once inside GainingCoins. The spawned coins are visual,
                // and they end the gain animation from the coroutine.
                GainCoins(100, chest.transform.position, chest);
                HasOpenedMoneyChestRecently = true;
                break;

            case ChestPrize.TwoHundred:
                Services.AudioManager.PlayOneShot(_find200CoinsSound);
                Services.AudioManager.PlayOneShot(_200CoinsCountSound, AudioManager.AudioLayer.World, 1.7f);
                GainCoins(200, chest.transform.position, chest);
                HasOpenedMoneyChestRecently = true;
                break;

            case ChestPrize.HeartPiece:
                Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.Paper, chest);
                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.Artifact:
                Services.ProfileManager.ActiveProfile.GotArtifact = new Profile.Progress(true);
                Services.ProfileManager.SaveActive(false);

                EndGainItemAnimation();
                Services.CutsceneManager.Trigger(26, null, string.Empty, 0.0f, false, false);
                HasOpenedMoneyChestRecently = true;
                // The artifact also records the castle boss as defeated, with the current seconds
                // played.
                Services.ProfileManager.ActiveProfile.DefeatedCastleBoss = new Profile.Progress(true, Services.ProfileManager.ActiveProfile.SecondsPlayed);
                break;

            case ChestPrize.Map:
                Services.ProfileManager.ActiveProfile.NumMaps++;
                // Once a second map is collected, the fill rooms are explored as well.
                if (Services.ProfileManager.ActiveProfile.NumMaps >= 2)
                {
                    Profile.ActiveProfile.ExploreFillRooms();
                }

                Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.Map, chest);
                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.Fire:
                _fireSword.Unlock();
                Services.ProfileManager.ActiveProfile.FireSwordUnlocked = new Profile.Progress(true);

                Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.FireSword, chest);
                Services.HUD.ShowTools();
                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.Portal:
                _teleportWand.Unlock();
                _teleportWandTarget.Unlock();
                Services.ProfileManager.ActiveProfile.PortalWandUnlocked = new Profile.Progress(true);

                Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.PortalWand, chest);
                Services.HUD.ShowTools();
                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.Ice:
                _iceWand.Unlock();
                Services.ProfileManager.ActiveProfile.IceWandUnlocked = new Profile.Progress(true);

                Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.IceWand, chest);
                Services.HUD.ShowTools();
                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.MasterCaveReward:
                EndGainItemAnimation();
                Services.ProfileManager.GlobalProfile.UnlockedGallery = true;
                Services.CutsceneManager.Trigger(30, null, string.Empty, 0.0f, false, false);

                Services.ProfileManager.SaveActive(false);
                break;

            case ChestPrize.SpookyCaveReward:
                EndGainItemAnimation();
                Services.ProfileManager.GlobalProfile.UnlockAchivement(Achivement.SpookyCaveCompleted);
                Services.CutsceneManager.Trigger(34, null, string.Empty, 0.0f, false, false);

                Services.ProfileManager.SaveActive(false);
                break;

            default:
                // Prizes from Worm to Buu inclusive are cards. Their offset from Worm is the card
                // id, so Worm unlocks card 0 and the enum value after it card 1.
                if (chest.Prize >= ChestPrize.Worm && chest.Prize <= ChestPrize.Buu)
                {
                    int id = (int)chest.Prize - (int)ChestPrize.Worm;
                    Services.ProfileManager.ActiveProfile.UnlockCard(id);

                    Services.ProfileManager.SaveActive(false);

                    Services.WorldCamera.InfoScreen.Begin(InfoScreen.Screen.Card, chest);
                    Services.CutsceneManager.Trigger(25, null, string.Empty, 0.0f, false, false);
                }
                else
                {
                    // An unknown prize only logs a warning. Input stays on Layer.None, since
                    // EndGainItemAnimation is not called.
                    Debug.LogWarning("unknown chest prize: " + chest.Prize);
                }
                break;
        }
    }

    public void EndGainItemAnimation()
    {
        // Undoes OpenChest: standing pose, overworld input back, and Pauser.Game.
        Animator.Play(PlayerAnimation.Standing);
        Manager.CurrentLayer = Layer.Overworld;

        Pauser.Game();
    }

    #endregion // Miscellaneous

    #region Coins

    public void GainCoins(int numCoins, Vector2 position, Chest chest)
    {
        // The handle is kept so transitions can tell that coins are still spawning. It runs on the
        // GamePlay coroutine layer.
        gainingCoinsCoroutine = Services.CoroutineManager.StartCoroutine(
            GainingCoins(numCoins, position, chest), null, CoroutineLayer.GamePlay);
    }

    private IEnumerator GainingCoins(int numCoins, Vector2 sourcePosition, Chest chest)
    {
        // The whole amount is added at once, updating the profile and HUD. The loop below is
        // visual only.
        Coins += numCoins;

        // One coin is spawned per Coin.CoinWorth. A 200 chest spreads its coins over 5 s and any
        // other amount over 2.5 s, split evenly between spawns. If numCoins is below CoinWorth,
        // numSpawn is 0 and nothing is spawned.
        int numSpawn = numCoins / Coin.CoinWorth;
        float time = (numCoins == 200 ? 5.0f : 2.5f) / numSpawn;

        for (int c = 0; c < numSpawn; c++)
        {
            // Reads the shared source on every spawn, so a transition that starts mid-gain moves
            // the rest of the coins.
            Vector2 spawnPos = goldThroughStairPosition != Vector2.zero ? goldThroughStairPosition : sourcePosition;

            Coin coin = Instantiate(_coinPrefab) as Coin;
            coins.Add(coin);
            coin.DownCurve = coinDownCurve;
            // Each coin gets the HUD's coin update delay plus 0.4 s.
            coin.Initialize(spawnPos, Services.HUD.CoinUpdateDelay + 0.4f);

            // Drain gold from chest graphics
            chest.Drained = (float)c / (float)numSpawn;

            // End item gain animation
            if (c == 5)
            {
                // This must be called before, because when we checkForNextRecommendedRoom
                // we could trigger opening of room and then we are in the mid of transition
                EndGainItemAnimation();
            }

            // Waits the per-coin interval, so a 100 chest spawning n coins waits 2.5/n s between
            // them.
            yield return Core.Utility.Coroutines.WaitForTime(time);
        }

        // Clears the shared coin state, so later transitions no longer move coin sources, and
        // saves the new gold.
        gainingCoinsCoroutine = null;
        coinDownCurve = false;
        goldThroughStairPosition = Vector2.zero;
        Services.ProfileManager.SaveActive(false);

        // Runs only after the last coin has spawned.
        ProgressionTracker.CheckForNextRecommendedRoom();
        yield return null;
    }

    #endregion 
    #region Push Block
    
    /// <summary>
    /// Pushable, fireball and bomb tags are checked in that order, and only the first match
    /// applies. The NoFreeMovement check below runs regardless.
    /// </summary>
    private void Collision(RectCollider self, RectCollider other)
    {
        if ((other.CollisionTags & CollisionTags.Pushable) != 0)
        {
            // Cache the pushable for later use
            Pushable pushable = other.Tag as Pushable;
            // The pushable is looked up from the collider's Tag first and otherwise from the
            // collider's parent object.
            if (pushable == null)
            {
                pushable = other.transform.parent.GetComponent<Pushable>();
            }

            if (pushable != null)
            {
                CollisionWithPushable(pushable);
            }
        }
        else if ((other.CollisionTags & CollisionTags.Fireball) != 0)
        {
            // A fireball does zero damage and knocks the player along the main compass direction
            // pointing away from the fireball.
            Direction dir = Core.Utility.Position.GeneralDirectionFromVector(Character.Center - other.Center);
            Character.TakeDamage(0, Core.Utility.Position.GetVectorFromDirection(dir), DamageType.Fire);
        }
        else if ((other.CollisionTags & CollisionTags.Bomb) != 0)
        {
            // Each as-cast is tested through UnityEngine.Object's implicit bool conversion, true
            // only for a live object of that type.
            if (other.Tag as Bomb)
            {
                Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
                Character.TakeDamage(
                    Constants.Bomb.IttleDamage,
                    Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.IttleExplosionKnockBackForce,
                    DamageType.Fire);
            }
            else if (other.Tag as MagmaBall)
            {
                Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
                Character.TakeDamage(
                    Constants.Volcano.ExplosionDamage,
                    Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.IttleExplosionKnockBackForce,
                    DamageType.Fire);
            }
            else if (other.Tag as Turdinacart)
            {
                // Uses the volcano explosion damage with Bump as the damage type, so the bump
                // sounds play.
                Direction dir = Core.Utility.Position.GeneralDirectionFromVector(self.Center - other.Center);
                Character.TakeDamage(
                    Constants.Volcano.ExplosionDamage,
                    Core.Utility.Position.GetVectorFromDirection(dir) * Constants.Bomb.IttleExplosionKnockBackForce,
                    DamageType.Bump);
            }

        }

        // Marks the player as spike-stopped for this tick, which makes LateTick skip pushing.
        if ((other.CollisionTags & CollisionTags.NoFreeMovement) != 0)
        {
            spikeStopped = true;
        }
    }

    /// <summary>
    /// Runs after Character has applied the damage, so the HUD reads the health that is left.
    /// </summary>
    private void TakeDamage(int amount, Vector2 force, DamageType damageType)
    {
        switch (damageType)
        {
            case DamageType.Fire:
                Services.AudioManager.PlayOneShot(_takeDamageFireballSounds);
                break;
            case DamageType.Sword:
                Services.AudioManager.PlayOneShot(_takeDamageSwordSounds);
                break;
            case DamageType.Spike:
                Services.AudioManager.PlayOneShot(_takeDamageSpikeSounds);
                break;
            case DamageType.Bump:
                Services.AudioManager.PlayOneShot(_takeDamageBumpSounds);
                break;
            case DamageType.Electricity:
                Services.AudioManager.PlayOneShot(_takeDamageElectricitySounds);
                break;
        }
                

        Services.HUD.Health = Character.Health;
    }

    private void Death()
    {
        BossDied = false;
        IsDying = true;
        // The first step runs as a MonoBehaviour coroutine, and the rest runs on the
        // CoroutineManager's GamePlay layer.
        StartCoroutine(CheckDeath());
    }

    private IEnumerator CheckDeath()
    {
        // Wait a frame before starting the death sequence
        yield return null;

        // Deactivate all of the enemies
        Services.World.ActiveRoom.DeactivateAllEnemies();

        // Dying runs on the CoroutineManager rather than on this component.
        Services.CoroutineManager.StartCoroutine(Dying(), null, CoroutineLayer.GamePlay);
    }

    private IEnumerator Dying()
    {
        // All music stops. The one-frame wait below comes before input is switched off.
        Services.AudioManager.MusicPlayer.StopAllMusic(true);

        yield return null;

        // The Void input layer turns off all overworld bindings until the end of the sequence.
        Input.Manager.CurrentLayer = Input.Layer.Void;
        StopFingMoving();

        // Allow visible animations, etc to be updated
        Services.PlayerCamera.camera.targetTexture = Services.WorldCamera.camera.targetTexture;
        // Points the player camera at the world camera's render texture and enables it, so the
        // death animation stays visible.
        Services.PlayerCamera.camera.enabled = true;

        Services.HUD.FadeOut(0.5f);

        // Give the player a quick defeat animation
        Services.AudioManager.PlayOneShot(_deathSound);
        Animator.Play(PlayerAnimation.Death);

        // Have curtains open and close
        Services.WorldCamera.Curtains.ForceOpen();

        float counter = 0.0f;
        // The curtain stage runs from 0 toward 1 in Elapsed steps, about one second, and then the
        // curtains snap closed.
        while ((counter += Constants.Elapsed) < 1.0f)
        {
            Services.WorldCamera.Curtains.SetCurtainStage(counter);

            yield return null;
        }
        Services.WorldCamera.Curtains.ForceClose();

        // Wait for the animation to end
        bool hasPlayed = false;
        while (!Animator.IsDone)
        {
            // The landing sound plays once, on the first update past frame 34.
            if (!hasPlayed && Animator.CurrentFrame > 34)
            {
                Services.AudioManager.PlayOneShot(_deathSoundLand);
                hasPlayed = true;
            }

            yield return null;
        }

        // One more second for a dramatic pause
        yield return Core.Utility.Coroutines.WaitForTime(1.0f);

        // Then, restart the room and fade back in
        yield return Services.PostProcessCamera.Fade(0.5f, false);

        // Now that the screen is black, set the brightness to 0 so we don't see the player restart the room
        Services.PostProcessCamera.Overlay.Multiplier = 0.0f;

        // The room is restarted while the overlay is black, and Revive runs after the fade back
        // in.
        Services.World.RestartRoom(true);


        yield return Core.Utility.Coroutines.WaitForTime(0.5f);

        // Have the curtains up when we see everything again
        Services.WorldCamera.Curtains.ForceOpen();

        // Fade back in
        yield return Services.PostProcessCamera.Fade(0.5f, true);

        // Now just lighten up the overlay
        Services.PostProcessCamera.Overlay.Multiplier = 1.0f;

        Revive();

        Services.HUD.FadeIn(0.5f);
        // If a boss is still active, the HUD blinks Tippsie.
        if (Enemy.CurrentBoss != null)
        {
            Services.HUD.BlinkTippsie = true;
        }

        // Disable the player's camera so that it doesn't mess up subsequent updates
        Services.PlayerCamera.camera.enabled = false;

        // Go back to previous input
        Input.Manager.CurrentLayer = Input.Layer.Overworld;

        // With no boss active, the previous tracks restart, given these five boss track names.
        if (Enemy.CurrentBoss == null)
        {
            Services.AudioManager.MusicPlayer.RestartPreviousTracks(new string[] { "ICEBOSS", "FIREBOSS", "PORTALBOSS", "FINALBOSS", "MASTERBOSS" });
        }
    }

    /// <summary>
    /// The second half of Dying without Revive, the Tippsie blink or music: wait, open the
    /// curtains, fade in, restore the overlay and HUD, disable the player camera and go back to
    /// overworld input.
    /// </summary>
    public IEnumerator AfterRestartRoomFadeBack()
    {
        // Then, restart the room and fade back in
        yield return Core.Utility.Coroutines.WaitForTime(0.5f);

        // Have the curtains up when we see everything again
        Services.WorldCamera.Curtains.ForceOpen();

        // Fade back in
        yield return Services.PostProcessCamera.Fade(0.5f, true);

        // Now just lighten up the overlay
        Services.PostProcessCamera.Overlay.Multiplier = 1.0f;

        Services.HUD.FadeIn(0.5f);

        // Disable the player's camera so that it doesn't mess up subsequent updates
        Services.PlayerCamera.camera.enabled = false;

        // Go back to previous input
        Input.Manager.CurrentLayer = Input.Layer.Overworld;
    }

    private void Revive()
    {
        IsDying = false;
        // Returns the player to full health.
        SetHealth(MaxHealth);
    }

    private void CollisionWithPushable(Pushable pushable)
    {
        if (moveDirection != Vector2.zero)
        {
            // Only straight movement records a pushable, so a diagonal never pushes. The same
            // pushable may be added more than once in a frame.
            if (moveDirection.x == 0.0f || moveDirection.y == 0.0f)
            {
                pushables.Add(pushable);
            }
        }
    }

    private void TryPushBlock()
    {
        if (pushables.Count > 0)
        {
            // The push direction comes from this tick's move direction. Only candidates whose main
            // direction from the player matches it are considered.
            Direction dir = Core.Utility.Position.GetDirection(moveDirection);
            Pushable pushable = null;
            float minDistance = float.MaxValue;

            // Find the pushable closest to the player
            foreach (Pushable p in pushables)
            {
                // Entries destroyed or being removed since they were recorded are skipped.
                if (p == null || p.IsBeeingRemoved || p.Collider == null)
                {
                    continue;
                }

                Vector2 delta = p.Collider.Center - Character.Collider.Center;
                Direction pushableDir = Core.Utility.Position.GeneralDirectionFromVector(delta);

                if (pushableDir != dir)
                {
                    continue;
                }

                float distance;
                // The distance is measured across the push direction. Pushing North with blocks
                // 0.2 and 0.6 units off to the side picks the 0.2 one.
                if (dir == Direction.North || dir == Direction.South)
                {
                    distance = Mathf.Abs(p.Position.x - Position.x);
                }
                else
                {
                    distance = Mathf.Abs(p.Position.y - Position.y);
                }

                if (distance < minDistance)
                {
                    pushable = p;
                    minDistance = distance;
                }
            }

            // Found a pushable block
            if (pushable != null && !pushable.IsBeeingRemoved)
            {
                // Exactly one block, the best aligned, gets a push step per tick.
                Push(pushable);
            }
            else
            {
                pushCounter = 0.0f;
            }
        }
        else
        {
            pushCounter = 0.0f;
        }

        // The list is emptied on every call, so only collisions from this frame count next time.
        pushables.Clear();
    }

    /// <summary>
    /// The player must be inside the Constants window on the axis across the push. Inside it, the
    /// push pose shows and the counter runs. After PushWaitTime seconds of steady pushing the block
    /// moves one step and the counter starts again.
    /// </summary>
    private void Push(Pushable pushable)
    {
        // Tensed up
        bool toPush = false;

        Direction dir = Core.Utility.Position.GetDirection(moveDirection);

        // Align horizontal
        if (dir == Direction.North || dir == Direction.South)
        {
            // The offset is signed, player minus block, so the window may be uneven on the two
            // sides.
            float x = Position.x - pushable.Position.x;
            if (x >= Constants.Player.PushHorizontalMin && x <= Constants.Player.PushHorizontalMax)
            {
                toPush = true;
            }
        }

        // Align vertical
        else if (dir != Direction.None)
        {
            float y = Position.y - pushable.Position.y;
            if (y >= Constants.Player.PushVerticalMin && y <= Constants.Player.PushVerticalMax)
            {
                toPush = true;
            }
        }

        if (toPush)
        {
            // Count to get pushing animation
            pushCounter += Constants.Elapsed;
            // Setting pushThisFrame stops Tick from switching back to Walk on the next tick.
            Animator.State = PlayerAnimation.Push;
            pushThisFrame = true;

            // If the player pushes in one direction continously for a while, push the block
            if (pushCounter >= Constants.Player.PushWaitTime)
            {
                pushable.Push(dir);
                pushCounter = 0.0f;
            }
        }
        else
        {
            pushCounter = 0.0f;
        }
    }

    #endregion

    #region Sounds
    /// <summary>
    /// True for decoration types 72 to 76 inclusive.
    /// </summary>
    private bool IsBeach(int d)
    {
        return d > 71 && d < 77;
    }

    /// <summary>
    /// True for decoration type 0 and for types 2 to 8.
    /// </summary>
    bool IsCaveStoneTile(int d)
    {
        return d == 0 || (d > 1 && d < 9);
    }

    /// <summary>
    /// True for four inclusive ranges: 10–15, 26–31, 42–47 and 56–63.
    /// </summary>
    bool IsCastleCarpet(int d)
    {
        return
            (d > 9 && d < 16) ||
            (d > 25 && d < 32) ||
            (d > 41 && d < 48) ||
            (d > 55 && d < 64);
    }

    /// <summary>
    /// A sand tile under the feet wins over every zone rule. Otherwise the zone name, and for some
    /// zones the floor or the decoration under the feet, chooses the sound set.
    /// </summary>
    void PlayStepSound()
    {
        if (Services.World.GetTileTypeAt(TilePosition) == World.TileType.Sand)
        {
            Services.AudioManager.PlayOneShot(_sandStepSounds);
            return;
        }

        switch (Services.World.ActiveZone.Name)
        {
            case "PORTAL":

                // In PORTAL, floor index 0 plays stone steps and every other floor plays grass.
                if (Services.World.ActiveFloor.Index == 0)
                    Services.AudioManager.PlayOneShot(_stoneStepSounds);
                else
                    Services.AudioManager.PlayOneShot(_grassStepSounds);
                break;
            case "MAINPATH":
                if (IsBeach(Services.World.GetDecorationTypeAt(TilePosition)))
                     Services.AudioManager.PlayOneShot(_sandStepSounds);
                else
                    Services.AudioManager.PlayOneShot(_grassStepSounds);
                break;
            case "EASTERN":
            case "WESTERN":
            case "SWAMP":
                Services.AudioManager.PlayOneShot(_grassStepSounds);
                break;
            case "TUTORIAL":
            case "CAVE":
            case "HIDDENEAST":
            case "HIDDENWEST":
            case "HIDDENSWAMP":
                // If on hidden path, play stone sound

                if (IsCaveStoneTile(Services.World.GetDecorationTypeAt(TilePosition)))
                    Services.AudioManager.PlayOneShot(_stoneStepSounds);
                else
                    Services.AudioManager.PlayOneShot(_dirtStepSound);
                break;
            case "FIRE": // Fire volcano goes here
            case "MASTER":
                Services.AudioManager.PlayOneShot(_dirtStepSound);
                break;
            case "ICE":
                Services.AudioManager.PlayOneShot(_stoneStepSounds);
                break;
            case "CASTLE":
                if (IsCastleCarpet(Services.World.GetDecorationTypeAt(TilePosition)))
                {
                    Services.AudioManager.PlayOneShot(_carpetStepSounds);
                }
                else
                {
                    Services.AudioManager.PlayOneShot(_stoneStepSounds);
                }
                break;
            // Zones not named here play no footstep.
            default:
                break;
        }
    }
    #endregion
}
