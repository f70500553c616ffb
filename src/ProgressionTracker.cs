using System.Linq;
using Core;
using World.Factories;
using World.Interfaces;

/// <summary>
/// Follows the player through the zones: which zone counts as the current one (the shop's exits set
/// it before the world gets there), and the steps of progress that entering and leaving zones mean.
/// </summary>
public static class ProgressionTracker {
    private static string forcedZone;
    private static string zoneWhenForced;
    private static string lastZone;
    private static Profile lastProfile;

    public static string CurrentZone {
        get {
            string zone = ActiveZone;
            // A forced zone holds until the world itself moves to another zone.
            if (forcedZone != null && zone != zoneWhenForced) {
                forcedZone = null;
            }
            return forcedZone ?? zone;
        }
    }

    public static Point CurrentRoom { get { return Services.World.ActiveRoomID.Data.Index; } }

    private static string ActiveZone {
        get { return Services.World == null || Services.World.ActiveZone == null ? null : Services.World.ActiveZone.Name; }
    }

    public static void ForceSetCurrentZone(string zone) {
        forcedZone = zone;
        zoneWhenForced = ActiveZone;
    }

    /// <summary>Runs every frame; on a zone change it records what reaching that zone means.</summary>
    public static void Tick(Profile profile) {
        string zone = ActiveZone;
        if (profile != lastProfile) {
            lastProfile = profile;
            lastZone = null;
        }
        if (profile == null || zone == null || zone == lastZone) {
            return;
        }
        string from = lastZone;
        lastZone = zone;

        if (zone == "TUTORIAL")
            profile.EnteredTutorial = Reached(profile, profile.EnteredTutorial);
        if (zone == "MAINPATH" && profile.EnteredTutorial.Value)
            profile.CompletedTutorial = Reached(profile, profile.CompletedTutorial);
        if (zone == "CASTLE")
            profile.EnteredCastle = Reached(profile, profile.EnteredCastle);

        // A temple is cleared when the player leaves it with its item; the way back ends on the main path.
        if (from == "FIRE" && profile.FireSwordUnlocked.Value)
            profile.ClearedFireTemple = Reached(profile, profile.ClearedFireTemple);
        if (from == "PORTAL" && profile.PortalWandUnlocked.Value)
            profile.ClearedPortalTemple = Reached(profile, profile.ClearedPortalTemple);
        if (from == "ICE" && profile.IceWandUnlocked.Value)
            profile.ClearedIceTemple = Reached(profile, profile.ClearedIceTemple);
        if (zone == "MAINPATH" && profile.ClearedFireTemple.Value)
            profile.ReturnedFromFireTemple = Reached(profile, profile.ReturnedFromFireTemple);
        if (zone == "MAINPATH" && profile.ClearedPortalTemple.Value)
            profile.ReturnedFromPortalTemple = Reached(profile, profile.ReturnedFromPortalTemple);
        if (zone == "MAINPATH" && profile.ClearedIceTemple.Value)
            profile.ReturnedFromIceTemple = Reached(profile, profile.ReturnedFromIceTemple);
    }

    /// <summary>
    /// Marks on the map where to go next: on the main path, the room of Itan's shop while the gold
    /// pays for a weapon not bought yet.
    /// </summary>
    public static void CheckForNextRecommendedRoom() {
        Profile profile = Profile.ActiveProfile;
        bool toShop = CurrentZone == "MAINPATH" && !profile.AllWeaponsBought && profile.MoneyForAnotherWeapon;
        Services.HUD.Map.RecommendedDestination = new RoomVariable<bool>("MAINPATH", 0, 3, 2, toShop);
    }

    /// <summary>Heart pieces (papers) in the current zone's chests: how many are taken, how many there are.</summary>
    public static void CountNumPapersInCurrentZone(out int found, out int max) {
        CountChests(prize => prize == ChestPrize.HeartPiece, out found, out max);
    }

    /// <summary>Cards in the current zone's chests: how many are taken, how many there are.</summary>
    public static void CountNumCardsInCurrentZone(out int found, out int max) {
        CountChests(prize => prize >= ChestPrize.Worm && prize <= ChestPrize.Buu, out found, out max);
    }

    private static void CountChests(System.Func<ChestPrize, bool> kind, out int found, out int max) {
        found = max = 0;
        var zone = (Zone)Services.World.ActiveZone;
        foreach (var room in zone.Floors.SelectMany(f => f.Rooms)) {
            foreach (var chest in room.StaticObjects.OfType<StaticRoomObject>().Where(o => o.Type == World.ObjectType.Chest)) {
                if (kind((ChestPrize)chest.Get<int>("Contents"))) {
                    max++;
                    if (Profile.ActiveProfile.IsChestOpen(zone.Name, room.Floor.Index, room.Index))
                        found++;
                }
            }
        }
    }

    /// <summary>A step already reached keeps the time it was first reached at.</summary>
    private static Profile.Progress Reached(Profile profile, Profile.Progress step) {
        return step.Value ? step : new Profile.Progress(true, profile.SecondsPlayed);
    }
}
