/*
 * Keeps the save data for one selected slot plus a global profile shared across slots, and
 * persists both through a platform-chosen profile interface. Awake picks a Steam or Windows
 * interface and loads the global profile once. Restart either builds a fresh Profile or loads the
 * slot through coroutines. SaveActive records where the player should resume, then runs Save as a
 * coroutine. It stores the coroutine id in savingCoroutine, which doubles as the IsSaving flag.
 * CompletedGame grades a finished run into achievements and best times, then saves and uploads
 * stats.
 */
using Core;
using Coroutines;
using Core.Utility;
using Save;
using System;
using System.Collections;
using UnityEngine;
using World.Interfaces;

public class ProfileManager : MonoBehaviour {
    /// <summary>
    /// Fifteen minutes in seconds (15 × 60 = 900), so a completion under 900 SecondsPlayed unlocks
    /// JustDewIt.
    /// </summary>
    private const float JUST_DEW_IT_TIME = 15 * 60;

    public IProFileInterface ProFileInterface { get; private set; }
    public Profile ActiveProfile { get; private set; }
    public GlobalProfile GlobalProfile { get; private set; }
    /// <summary>
    /// True from the moment SaveActive stores the coroutine id until Saving clears it after the
    /// interface save completes, which blocks overlapping saves.
    /// </summary>
    public bool IsSaving { get { return !ReferenceEquals(savingCoroutine, null); } }
    public bool SuccessfulLoad { get; private set; }
    /// <summary>
    /// Static slot number read whenever a new Profile is built in Restart or LoadOrCreate.
    /// </summary>
    public static int SelectedSaveIndex { get; set; }

    private ICoroutineID savingCoroutine;
    private ITransportationObject transportationObject;
    private bool createNew;

    public void CompletedGame() {
        // The else-if chain awards at most one item-combination achievement per completion, and
        // having all three items takes precedence over any pair.
        if (ActiveProfile.FireSwordUnlocked.Value && ActiveProfile.PortalWandUnlocked.Value && ActiveProfile.IceWandUnlocked.Value) {
            GlobalProfile.UnlockAchivement(Achivement.ToolAssisted);
            // A stored time of zero or less means no record yet. For example, FastestAllItems 0
            // with SecondsPlayed 5400 stores 5400, and a later 6000 leaves it unchanged.
            if (GlobalProfile.FastestAllItems <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestAllItems)
                GlobalProfile.FastestAllItems = ActiveProfile.SecondsPlayed;
        }
        else if (ActiveProfile.FireSwordUnlocked.Value && ActiveProfile.IceWandUnlocked.Value) {
            GlobalProfile.UnlockAchivement(Achivement.Elementary);
            if (GlobalProfile.FastestFireIce <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestFireIce)
                GlobalProfile.FastestFireIce = ActiveProfile.SecondsPlayed;
        }
        else if (ActiveProfile.PortalWandUnlocked.Value && ActiveProfile.IceWandUnlocked.Value){
            GlobalProfile.UnlockAchivement(Achivement.Wanderer);
            if (GlobalProfile.FastestPortalIce <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestPortalIce)
                GlobalProfile.FastestPortalIce = ActiveProfile.SecondsPlayed;
        }
        else if (ActiveProfile.FireSwordUnlocked.Value && ActiveProfile.PortalWandUnlocked.Value) {
            GlobalProfile.UnlockAchivement(Achivement.KeepYourCool);
            if (GlobalProfile.FastestFirePortal <= 0 || ActiveProfile.SecondsPlayed < GlobalProfile.FastestFirePortal)
                GlobalProfile.FastestFirePortal = ActiveProfile.SecondsPlayed;
        }
        if (ActiveProfile.SecondsPlayed < JUST_DEW_IT_TIME)
            GlobalProfile.UnlockAchivement(Achivement.JustDewIt);
        // 3 × 60 × 60 = 10800 seconds. An 800-second run therefore unlocks both this and
        // JustDewIt.
        if(ActiveProfile.SecondsPlayed < 3 * 60 * 60)
            GlobalProfile.UnlockAchivement(Achivement.ThreeHoursDungeon);
        if(ActiveProfile.JennysKilled == 0)
            GlobalProfile.UnlockAchivement(Achivement.KeepinItJenny);
        
        // Saves before the uploads so the new achievements and best times are written to the
        // profile interface first.
        SaveActive();
        SteamStats.UploadStats();
        SteamLeaderboards.UploadLeaderboardTimes();
    }

    private void Awake() {
        DontDestroyOnLoad(this);
        // In the editor the interface is chosen from Platform.Current, and in builds from
        // Platform.IsSteam; both fall back to the Windows interface.
        if (Application.isEditor) {
            if(Platform.Current == Platform.Platforms.Steam)
                ProFileInterface = new SteamProFileInterface();
            else
                ProFileInterface = new WindowsProFileInterface();
        }
        else {
            if (Platform.IsSteam)
                ProFileInterface = new SteamProFileInterface();
            else
                ProFileInterface = new WindowsProFileInterface();
        }
        
        GlobalProfile = new GlobalProfile();
        ProFileInterface.LoadGlobal(GlobalProfile);
    }

    public void ForceReset() {
        this.createNew = true;
    }
    /// <summary>
    /// With the ForceReset flag set, a blank Profile is made synchronously and the flag is
    /// consumed. Otherwise loading runs asynchronously, and SuccessfulLoad is only meaningful once
    /// it finishes.
    /// </summary>
    public void Restart() {
        if (createNew) {
            ActiveProfile = new Profile(SelectedSaveIndex, GlobalProfile);
            SuccessfulLoad = false;
            createNew = false;
        }
        else {
            ProFileInterface.Start();
            StartCoroutine(Loading());
        }
    }
    private IEnumerator Loading() {
        yield return StartCoroutine(LoadOrCreate());
        // Runs only after the whole load coroutine has completed.
        Application.backgroundLoadingPriority = ThreadPriority.Low;
    }

    public void SaveGlobal() {
        if (ProFileInterface == null) {
            Debug.Log("ProFileInterface == null");
        }
        ProFileInterface.SaveGlobal(GlobalProfile);
    }
    public void SaveActive(bool instant = false, bool editorQuit = false) {
        // Ouya demo players never save.
        if (Platform.IsOuya && !Platform.BoughtFullgame)
            return;
        
        bool itan = false;
        if (IsSaving || ActiveProfile == null || Services.World == null)
            return;

        // Inside the shop no transportation object is read; a fixed room marker is stored instead.
        if (Services.World.ItansShoppe.IsInItan) {
            itan = true;
        }
        else if (Services.World.TransitionActive) {
            StartCoroutine(SaveNext());
            return;
        }

        if (transportationObject == null)
            transportationObject = Services.World.LastUsedEntryObject;

        if (itan) {
            // Zone "ITAN" with RoomX 1 or -1 records whether the shop was entered from the
            // teleport room; Services.Tick reads RoomX < 0 to choose the spawn point.
            ActiveProfile.CurrentRoom = new RoomVariable<Point>("ITAN", 0,
                (Services.World.ItansShoppe.CameFromTeleportRoom) ? 1 : -1, 0, Point.Zero);
        }
        else {
            // The player position is truncated to integers, so (12.7, 3.9) is stored as (12, 3).
            ActiveProfile.CurrentRoom = new RoomVariable<Point>(Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index,
                transportationObject.RoomID.Data.Index.X, transportationObject.RoomID.Data.Index.Y,
                new Point((int)transportationObject.PlayerPosition.x, (int)transportationObject.PlayerPosition.y));            
        }
        // Cleared so the next save reads Services.World.LastUsedEntryObject again.
        transportationObject = null;

        savingCoroutine = Services.CoroutineManager.StartCoroutine(Saving());
        if (instant) {
            // Instant mode steps the coroutine to completion inside this call, which is what lets
            // an application-quit save finish before exit.
            while (savingCoroutine.Step()) {
            }
        }

        if (!editorQuit) {
            SteamStats.UploadStats();
        }
    }
    private IEnumerator SaveNext() {
        while ((Services.World.TransitionActive)) {
            yield return null;
            // Services.OnDestroy nulls Instance, so the deferred save is abandoned when the
            // services are torn down.
            if (Services.Instance == null) {
                yield break;
            }
        }
        // Waits one extra frame after the transition ends before saving.
        yield return null;
        SaveActive(true);
    }
    private IEnumerator Saving() {
        yield return Save();
        savingCoroutine = null;
    }
    private IEnumerator LoadOrCreate() {
        ActiveProfile = new Profile(SelectedSaveIndex, GlobalProfile);
        yield return StartCoroutine(Load());
    }
    private IEnumerator Save() {
        ActiveProfile.DateTime = DateTime.UtcNow;
        // Stamps UTC time and current health, then yields a frame before handing the profile to
        // the interface.
        ActiveProfile.CurrentHealth = Services.Player.Character.Health;
        yield return null;

        if (ProFileInterface == null) {
            Debug.Log("ProFileInterface == null");
        }
        if (ActiveProfile == null) {
            Debug.Log("ActiveProfile == null");
        }

        yield return ProFileInterface.Save(ActiveProfile, GlobalProfile);
    }
    private IEnumerator Load() {
        // The debug flag skips loading and sets ForceReset, so the next Restart starts a blank
        // profile; SuccessfulLoad is left unchanged.
        if (!Core.Constants.LocalDebug.AlwaysNewSaveFile) {
            yield return StartCoroutine(ProFileInterface.Load(ActiveProfile));
            SuccessfulLoad = ProFileInterface.SuccessfulLoad;
        }
        else {
            ForceReset();
        }
    }
}
