/*
 * Shows a context-sensitive hint screen over a paused game, choosing one tip name from the nearby
 * boss, the current zone and the active profile's progress. Begin hides HUD pieces, moves input to
 * the Tippsie layer, pauses through Pauser.Tippsie, shows the four sprites and sets the text from
 * GetTip. End reverses those steps. End is reached from the Interact action, a full mouse click,
 * the back button, or the start of any room, pre-room or zone transition. The component registers
 * itself with the world once Services.World exists, so that it receives those transition
 * callbacks.
 */
using Core;
using Input;
using World;
using World.Interfaces;
using UnityEngine;

public class TippsiesTips : MonoBehaviour, IWorldObject
{
    [SerializeField] private PackedSprite	_screen;
	[SerializeField] private PackedSprite	_tippsie;
	[SerializeField] private PackedSprite	_title;
    [SerializeField] private TextMesh		_textMesh;
    [SerializeField] private ConfigText		_text;
    /// <summary>
    /// HIDDENSWAMP rooms for which GetSpookyCaveString yields no crypt tip.
    /// </summary>
    private static Point[] notSpookyRooms = new[]
    {
        new Point(4, 4),
        new Point(4, 2),
        new Point(2, 3),
        new Point(0, 2),
        new Point(6, 4),
    };

    private Vector3 startPosition;
    private bool isInitialized;
    private bool mouseDown;

    /// <summary>
    /// True only when all four parts are active. The setter turns all four on or off together
    /// through one chained assignment.
    /// </summary>
    public bool Visible
    {
        get { return _title.gameObject.active && _screen.gameObject.active && _tippsie.gameObject.active
            && _textMesh.gameObject.active; }
        set { _title.gameObject.active = _screen.gameObject.active = _tippsie.gameObject.active 
            = _textMesh.gameObject.active = value; }
    }

    public Profile Profile
    {
        get { return Services.ProfileManager.ActiveProfile; }
    }

    /// <summary>
    /// Set true between the begin and end callbacks of each pre-room, room and zone transition.
    /// </summary>
    public bool IsLocked
    {
        get;
        set;
    }

    public void Start()
    {
        Visible = false;
    }

    private void Update()
    {
        // Polled every frame until the world service exists, then registers exactly once so the
        // transition callbacks below reach this object.
        if (!isInitialized && Services.World != null)
        {
            Services.World.AddObject(this);
            isInitialized = true;
        }
    }

    public void Begin()
    {
        // Pausing is locked under the "tippsie" key, and End releases it with the same key.
        PauseMenuController.LockPausing("tippsie");

        Services.HUD.Map.IsLocked = true;

        Services.Player.StopFingMoving();

        // Both bindings sit on Layer.Tippsie and are removed in End using the same handler
        // delegates.
        Manager.Bind("Tippsie", SkipInput, Layer.Tippsie);
        Manager.BindMouse(MouseInput, Layer.Tippsie, 5);

        // Cleared so that a mouse release from a press made before the screen opened does not
        // close it at once.
        mouseDown = false;

        Services.HUD.HidePaper();
        Services.HUD.HideTools();
        Services.HUD.HideTippsie();
        Services.HUD.HideMapIcon();

        Visible = true;

        _title.PlayAnim("Title");
        _screen.PlayAnim("Screen");
        _tippsie.PlayAnim("Drunk");

        // The chosen tip name goes to the ConfigText. The text is then lifted 1.75 units above its
        // saved local position, which End restores.
        _text.String = GetTip();
		_textMesh.font.material.color = Color.black;
        startPosition = _textMesh.transform.localPosition;
		_textMesh.transform.localPosition = startPosition + new Vector3(0, 1.75f, 0);
        Services.HUD.BlinkTippsie = false;
		
		// Pauser.Tippsie switches the pause mode, and End returns it with Pauser.Game.
		Pauser.Tippsie();
        MenuSounds.Play(MenuSounds.BrowseSound, AudioManager.Listener.camera);
		
		// Registers End as the back action; End pops the same delegate first.
		BackButton.PushBackAction(End);
    }

    public void End()
    {
		// Runs Begin's steps roughly in reverse: back action, pause mode, text position,
		// visibility, input, HUD, map lock and finally the pausing lock.
		BackButton.PopBackAction(End);
        MenuSounds.Play(MenuSounds.BackSound, AudioManager.Listener.camera);

        Pauser.Game();

		_textMesh.transform.localPosition = startPosition;
        
        Visible = false;

        Manager.Unbind("Tippsie", SkipInput);
        Manager.UnbindMouse(MouseInput);

        Services.HUD.ShowPaper();
        Services.HUD.ShowTools();
        Services.HUD.ShowTippsie();
        Services.HUD.ShowMapIcon();

        Services.HUD.Map.IsLocked = false;

        PauseMenuController.UnlockPausing("tippsie");
    }

    /// <summary>
    /// Only the Interact action closes the screen; every other action is ignored.
    /// </summary>
    private void SkipInput(InputAction action)
    {
        if (action == InputAction.Interact)
        {
            End();
        }
    }

    /// <summary>
    /// Closes on button release, but only after a press seen since Begin. True is returned for
    /// every mouse mode.
    /// </summary>
    private bool MouseInput(MouseMode mode, Vector2 P)
    {
        if (mode == MouseMode.Down)
        {
            mouseDown = true;
        }
        else if (mode == MouseMode.Up)
        {
            if (mouseDown)
            {
                End();
            }
        }

        return true;
    }

    /// <summary>
    /// Maps a living boss to a tip name by its concrete type, or returns null. MechaItan appends
    /// the name of its current phase's enum member, unless the phase is Num, in which case null is
    /// returned.
    /// </summary>
    private string GetAliveBossString(Enemy boss)
    {
        if (boss is TheRuby)
        {
            return "TippsieFireBoss";
        }

        if (boss is TheLichousTurnip)
        {
            return "TippsieIceBoss";
        }

        if (boss is DeerJenny)
        {
            return "TippsiePortalBoss";
        }

        if (boss is Fishbunjin)
        {
            return "TippsieFishbunjin";
        }

        if (boss is MechaItan)
        {
            MechaItan.Phases phase = ((MechaItan)boss).CurrentPhase;
            if (phase != MechaItan.Phases.Num)
            {
                return "TippsieCastleBossPhase" + phase;
            }
        }

        return null;
    }

    /// <summary>
    /// Tip names for a dead boss. A dead MechaItan gives "TippsieJustBeforeArtifact" only while the
    /// artifact is still missing; otherwise it gives null, so GetTip falls through to the zone
    /// rules.
    /// </summary>
    private string GetDeadBossString(Enemy boss)
    {
        if (boss is TheRuby)
        {
            return "TippsieInFireTempleCompleted";
        }

        if (boss is TheLichousTurnip)
        {
            return "TippsieInIceTempleCompleted";
        }

        if (boss is DeerJenny)
        {
            return "TippsieInPortalTempleCompleted";
        }

        if (boss is Fishbunjin)
        {
            return "TippsieFishbunjin";
        }

        if (boss is MechaItan)
        {
            if (!Services.ProfileManager.ActiveProfile.GotArtifact.Value)
            {
                return "TippsieJustBeforeArtifact";
            }
        }

        return null;
    }

    /// <summary>
    /// Null when no boss is found or the type mapping has no entry; GetTip treats null and empty
    /// strings alike.
    /// </summary>
    private string GetBossString()
    {
        Enemy boss = CurrentBoss;
        if (boss == null)
        {
            return null;
        }

        if (boss.IsAlive)
        {
            return GetAliveBossString(boss);
        }
        else
        {
            return GetDeadBossString(boss);
        }
    }

    /// <summary>
    /// Runs FindObjectsOfType over Enemy on every read and returns the first result that implements
    /// IBoss. Cost therefore grows with the enemy count, and the choice among several bosses
    /// depends on search order.
    /// </summary>
    private Enemy CurrentBoss
    {
        get
        {
            Object[] allEnemies = FindObjectsOfType(typeof(Enemy));
            foreach (var obj in allEnemies)
            {
                if (obj is IBoss)
                {
                    return (Enemy)obj;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Returns false with a null result for the listed rooms. Room (4, 3) gives "TippsieCrypt2",
    /// and any other room, such as (1, 1), gives "TippsieCrypt".
    /// </summary>
    private static bool GetSpookyCaveString(Point room, out string result)
    {
        foreach (Point notSpooky in notSpookyRooms)
        {
            if (room == notSpooky)
            {
                result = null;
                return false;
            }
        }

        if (room.X == 4 && room.Y == 3)
        {
            result = "TippsieCrypt2";
        }
        else
        {
            result = "TippsieCrypt";
        }

        return true;
    }

    /// <summary>
    /// Returns the first tip whose conditions match, so the order of the checks is their priority:
    /// boss, artifact progress in the outdoor zones, hidden swamp crypt rooms, tutorial progress,
    /// then zone and purchase state. "TippsieInvalid" is returned when nothing matches.
    /// </summary>
    private string GetTip()
    {
        string bossString = GetBossString();
        if (!string.IsNullOrEmpty(bossString))
        {
            return bossString;
        }

        string zone = ProgressionTracker.CurrentZone;
        // Example: in MAINPATH after DefeatedCastleBoss but before GotArtifact, the result is
        // "TippsieDefeatedCastleBossBeforeArtifact". Once GotArtifact is set, any of these five
        // zones gives "TippsieAfterGettingArtifactNotInMaster".
        if (zone == "CASTLE" || zone == "MAINPATH" || zone == "EASTERN"
            || zone == "WESTERN" || zone == "SWAMP")
        {
            if (Profile.DefeatedCastleBoss.Value)
            {
                if (!Profile.GotArtifact.Value)
                {
                    return "TippsieDefeatedCastleBossBeforeArtifact";        
                }
            }

            if (Profile.GotArtifact.Value)
            {
                return "TippsieAfterGettingArtifactNotInMaster";
            }
        }

        string spookyFloor;
        // A listed room makes GetSpookyCaveString return false, so HIDDENSWAMP continues to the
        // tutorial checks and then to "TippsieHiddenSwamp".
        if (zone == "HIDDENSWAMP"
            && GetSpookyCaveString(ProgressionTracker.CurrentRoom, out spookyFloor))
        {
            return spookyFloor;
        }

        // The tutorial checks apply in every zone not already answered above.
        if (!Profile.EnteredTutorial.Value)
        {
            return "TippsieBeforeTutorial";
        }

        if (!Profile.CompletedTutorial.Value)
        {
            return "TippsieDuringTutorial";
        }

        if (zone == "TUTORIAL")
        {
            if (!Profile.EnteredCastle.Value)
            {
                return "TippsieDuringTutorial";
            }
        }

        if (zone == "MAINPATH")
        {
            if (!Profile.EnteredCastle.Value)
            {
                return "TippsieAfterTutorial";
            }
        }

        if (zone == "MAINPATH")
        {
            if (Profile.EnteredCastle.Value
                && !Profile.AnyChestOpen)
            {
                return "TippsieGetBackInCastle";
            }
        }

        if (zone == "CAVE")
        {
            return "TippsieCave";
        }

        if (zone == "HIDDENWEST")
        {
            return "TippsieHiddenWest";
        }

        if (zone == "HIDDENEAST")
        {
            return "TippsieHiddenEast";
        }

        if (zone == "HIDDENSWAMP")
        {
            return "TippsieHiddenSwamp";
        }

        // Example: in CASTLE with no weapon bought, VisitedItan set and 150 gold, this returns
        // "TippsieVisitedItanCantBuy". With 200 gold or more it continues, and it reaches
        // "TippsieVisitedItanCanBuy" below unless an earlier castle or portal rule matches first.
        if (!Profile.AnyWeaponBought)
        {
            if (Profile.VisitedItan.Value && Profile.Gold < 200)
            {
                return "TippsieVisitedItanCantBuy";
            }
        }

        if (zone == "CASTLE"
            && !Profile.AnyActiveWarp)
        {
            if (Profile.EnteredCastle.Value)
            {
                return "TippsieEnteredCastleNoPortal";
            }
        }

        // In any zone that reaches this point, an opened chest with no warp used yet gives the
        // portal hint.
        if (!Profile.UsedWarp.Value
            && Profile.AnyChestOpen)
        {
            return "TippsieOpenedPortalNotUsedYet";
        }

        if (zone == "MAINPATH")
        {
            if (Profile.UsedWarp.Value
                && Profile.AnyChestOpen
                && !Profile.AnyWeaponBought)
            {
                return "TippsieFirstPortalUsed";
            }
        }

        if (zone == "CASTLE")
        {
            if (Profile.UsedWarp.Value
                && Profile.AnyChestOpen
                && !Profile.AnyWeaponBought)
            {
                return "TippsieFirstPortalUsed";
            }
        }

        if (!Profile.AnyWeaponBought)
        {
            if (Profile.VisitedItan.Value && Profile.Gold >= 200)
            {
                return "TippsieVisitedItanCanBuy";
            }
        }

        if (zone == "MAINPATH"
            && Profile.AnyWeaponBought
            && !Profile.AllWeaponsBought
            && !Profile.MoneyForAnotherWeapon)
        {
            return "Tippsie1or2ItemsNoMoneyForAnother";
        }

        if (zone == "MAINPATH"
            && Profile.AnyWeaponBought
            && !Profile.AllWeaponsBought
            && Profile.MoneyForAnotherWeapon)
        {
            return "Tippsie1or2ItemsMoneyForAnother";
        }

        if (zone == "MAINPATH"
            && Profile.AllWeaponsBought)
        {
            return "TippsieAllItemsOnMainPath";
        }

        // Inside CASTLE, one or two weapons plus money for another are checked first.
        // Single-weapon cases then split on LatestBoughtTool, and two-weapon cases on which pair
        // of bought flags is set.
        if (zone == "CASTLE")
        {
            if (Profile.NumWeapons == 1
                && Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithOneItemAndEnoughMoney";
            }

            if (Profile.NumWeapons == 2
                && Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithTwoItemsAndEnoughMoney";
            }

            if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "FIRE" && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithFireSwordNotEnoughMoney";
            }

            if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "PORTAL" && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithPortalWandNotEnoughMoney";
            }

            if (Profile.NumWeapons == 1 && Profile.LatestBoughtTool == "ICE" && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithIceWandNotEnoughMoney";
            }

            if (!Profile.AllWeaponsBought
                && Profile.FireSwordBought.Value
                && Profile.PortalWandBought.Value
                && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithFireAndPortalNotEnoughMoney";
            }

            if (!Profile.AllWeaponsBought
                && Profile.FireSwordBought.Value
                && Profile.IceWandBought.Value
                && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithFireAndIceNotEnoughMoney";
            }

            if (!Profile.AllWeaponsBought
                && Profile.PortalWandBought.Value
                && Profile.IceWandBought.Value
                && !Profile.MoneyForAnotherWeapon)
            {
                return "TippsieInCastleWithPortalAndIceNotEnoughMoney";
            }

            if (Profile.AllWeaponsBought)
            {
                return "TippsieInCastleWithAllItems";
            }
        }

        // Each temple zone combines its tool-unlocked flag with its cleared flag. A combination
        // not listed falls through to the later checks.
        if (zone == "FIRE")
        {
            if (!Profile.FireSwordUnlocked.Value
                && !Profile.ClearedFireTemple.Value)
            {
                return "TippsieInFireTemple";
            }

            if (Profile.FireSwordUnlocked.Value
                && !Profile.ClearedFireTemple.Value)
            {
                return "TippsieInFireTempleAfterItem";
            }

            if (Profile.FireSwordUnlocked.Value
                && Profile.ClearedFireTemple.Value)
            {
                return "TippsieInFireTempleCompleted";
            }
        }

        if (zone == "PORTAL")
        {
            if (!Profile.PortalWandUnlocked.Value
                && !Profile.ClearedPortalTemple.Value)
            {
                return "TippsieInPortalTemple";
            }

            if (Profile.PortalWandUnlocked.Value
                && !Profile.ClearedPortalTemple.Value)
            {
                return "TippsieInPortalTempleAfterItem";
            }

            if (Profile.PortalWandUnlocked.Value
                && Profile.ClearedPortalTemple.Value)
            {
                return "TippsieInPortalTempleCompleted";
            }
        }

        if (zone == "ICE")
        {
            if (!Profile.IceWandUnlocked.Value
                && !Profile.ClearedIceTemple.Value)
            {
                return "TippsieInIceTemple";
            }

            if (Profile.IceWandUnlocked.Value
                && !Profile.ClearedIceTemple.Value)
            {
                return "TippsieInIceTempleAfterItem";
            }

            if (Profile.IceWandUnlocked.Value
                && Profile.ClearedIceTemple.Value)
            {
                return "TippsieInIceTempleCompleted";
            }
        }

        // Losing any of the three tools after buying all of them is checked before the general
        // pre-completion tip, so it wins when both apply.
        if (zone == "MASTER")
        {
            if (!Profile.CompletedMaster.Value
                && !Profile.AllWeaponsBought)
            {
                return "TippsieInMasterWithoutAllItems";
            }

            if (!Profile.CompletedMaster.Value
                && Profile.AllWeaponsBought
                && (Profile.LostFireSword || Profile.LostIceWand || Profile.LostPortalWand))
            {
                return "TippsieInMasterWithAllItemsLocked";
            }

            if (!Profile.CompletedMaster.Value
                && Profile.AllWeaponsBought)
            {
                return "TippsieInMasterWithAllItemsBeforeCompletion";
            }

            if (Profile.CompletedMaster.Value)
            {
                return "TippsieInMasterAfterCompletion";
            }
        }

        if (zone == "WESTERN")
        {
            if (!Profile.ReturnedFromFireTemple.Value)
            {
                return "TippsieInWesternOnTheWayBack";
            }

            if (Profile.ReturnedFromFireTemple.Value)
            {
                return "TippsieInWesternAfterGettingBack";
            }
        }

        if (zone == "EASTERN")
        {
            if (!Profile.ReturnedFromPortalTemple.Value)
            {
                return "TippsieInEasternOnTheWayBack";
            }

            if (Profile.ReturnedFromPortalTemple.Value)
            {
                return "TippsieInEasternAfterGettingBack";
            }
        }

        if (zone == "SWAMP")
        {
            if (!Profile.ReturnedFromIceTemple.Value)
            {
                return "TippsieInSwampOnTheWayBack";
            }

            if (Profile.ReturnedFromIceTemple.Value)
            {
                return "TippsieInSwampAfterGettingBack";
            }
        }

        return "TippsieInvalid";
    }

    /// <summary>
    /// Closes an open tip screen before the transition starts, then stays locked until
    /// PreRoomTransitionEnd.
    /// </summary>
    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        if (Visible)
        {
            End();
        }
        IsLocked = true;
    }

    public void PreRoomTransitionTick(float f)
    {
    }

    public void PreRoomTransitionEnd()
    {
        IsLocked = false;
    }

    /// <summary>
    /// Same close-and-lock step for room transitions, released by RoomTransitionEnd.
    /// </summary>
    public void RoomTransitionBegin(ITransportationObject triggeredObject)
    {
        if (Visible)
        {
            End();
        }
        IsLocked = true;
    }

    public void RoomTransitionTick(float f)
    {
    }

    public void RoomTransitionEnd()
    {
        IsLocked = false;
    }

    /// <summary>
    /// Zone transitions stay locked until ZoneTransitionEnd; the fade callbacks in between do
    /// nothing here.
    /// </summary>
    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        if (Visible)
        {
            End();
        }
        IsLocked = true;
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
        IsLocked = false;
    }
}
