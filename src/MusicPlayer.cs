using System.Collections.Generic;
using Core;
using UnityEngine;
using World.Interfaces;

/// <summary>
/// Plays the music, one track at a time: the track of the zone and floor the player is in
/// (Resources Music/ZONE plus the floor number from 1, else Music/ZONE), a boss track (Music/BOSS) from
/// the boss's spawn to its end, after which the zone's track plays again. It follows the zone changes
/// of the world, which it joins when the player starts. StopAllMusic stops with or without a fade and
/// keeps what it stopped for RestartPreviousTracks.
/// </summary>
public class MusicPlayer : IWorldObject {
    private static float musicMultiplier = 1;
    private static MusicPlayer active;

    private IWorld world;
    private string zoneTrack;
    private List<Tracks.Base> previousTracks = new List<Tracks.Base>();

    /// <summary>The music volume, 0 to 1 (saved in the global profile); it applies to the playing tracks at once.</summary>
    public static float MusicMultiplier {
        get { return musicMultiplier; }
        set {
            musicMultiplier = Mathf.Clamp(value, 0.0f, 1.0f);
            if (active != null) {
                foreach (Tracks.Base track in active.Tracks.Values) {
                    track.UpdateVolume();
                }
            }
        }
    }

    /// <summary>Every track loaded so far, by name.</summary>
    public Dictionary<string, Tracks.Base> Tracks { get; private set; }

    public void Initialize() {
        Tracks = new Dictionary<string, Tracks.Base>();
        active = this;
    }

    public void OnDestroy() {
        foreach (Tracks.Base track in Tracks.Values) {
            track.Destroy();
        }
        Tracks.Clear();
        if (active == this) {
            active = null;
        }
    }

    public void PlayerStart(string zoneName, int floorIndex, Point roomIndex) {
        if (world != Services.World) {
            world = Services.World;
            world.AddObject(this);
        }
        ZoneChange(zoneName, floorIndex, roomIndex);
    }

    /// <summary>Plays the zone's track, unless it plays already. The music does not change by room.</summary>
    public void ZoneChange(string zoneName, int floorIndex, Point roomIndex) {
        zoneTrack = GetTrack(zoneName + (floorIndex + 1)) != null ? zoneName + (floorIndex + 1) : zoneName;
        Play(zoneTrack);
    }

    public void BossSpawn(string trackName) {
        Play(trackName);
    }

    /// <summary>The boss's end, by death or by leaving its room: its track fades and the zone's track plays.</summary>
    public void BossDied(string trackName) {
        Play(zoneTrack);
    }

    public void StopAllMusic(bool fadeOut = false) {
        previousTracks.Clear();
        foreach (Tracks.Base track in Tracks.Values) {
            if (track.IsPlaying) {
                previousTracks.Add(track);
                track.Stop(fadeOut);
            }
        }
    }

    /// <summary>Starts again the tracks the last StopAllMusic stopped, but the ones named.</summary>
    public void RestartPreviousTracks(string[] except) {
        foreach (Tracks.Base track in previousTracks) {
            if (System.Array.IndexOf(except, track.Name) < 0) {
                track.Play();
            }
        }
    }

    /// <summary>Plays the named track and fades out any other; no such track leaves silence.</summary>
    private void Play(string trackName) {
        Tracks.Base next = GetTrack(trackName);
        foreach (Tracks.Base track in Tracks.Values) {
            if (track != next && track.IsPlaying) {
                track.Stop(true);
            }
        }
        if (next == null) {
            Debug.Log("No music track " + trackName);
        }
        else if (!next.IsPlaying) {
            next.Play();
        }
    }

    private Tracks.Base GetTrack(string trackName) {
        Tracks.Base track;
        if (!Tracks.TryGetValue(trackName, out track)) {
            AudioClip clip = Resources.Load("Music/" + trackName, typeof(AudioClip)) as AudioClip;
            if (clip != null) {
                track = new Tracks.Base(trackName, Services.AudioManager.CreateMusicSource(clip));
                Tracks.Add(trackName, track);
            }
        }
        return track;
    }

    #region IWorldObject

    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {}
    public void PreRoomTransitionTick(float f) {}
    public void PreRoomTransitionEnd() {}
    public void RoomTransitionBegin(ITransportationObject triggeredObject) {}
    public void RoomTransitionTick(float f) {}
    public void RoomTransitionEnd() {}

    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom) {
        // Restarting a room keeps the zone; its music is restarted by the player's death sequence.
        if (!restartingRoom) {
            var room = triggeredObject.Target.RoomID.Data;
            ZoneChange(room.Floor.Zone.Name, room.Floor.Index, room.Index);
        }
    }

    public void ZoneTransitionFadeOutTick(float f) {}
    public void ZoneTransitionFadeOutEnd() {}
    public void ZoneTransitionFadeInBegin() {}
    public void ZoneTransitionFadeInTick(float f) {}
    public void ZoneTransitionEnd() {}

    #endregion
}
