/*
 * Holds the four cameras passed at construction and turns zone-transition callbacks into curtain
 * movements on the world camera's Curtains. A zone transition opens the curtains at its start,
 * closes them gradually as the fade-out tick value rises, snaps them shut, then reopens them as
 * the fade-in value rises and forces them open at the end. The room, pre-room and plain fade hooks
 * do nothing. Impact is passed on to the world camera reached through Services.
 */
using World;
using World.Interfaces;

public class CameraEffects : IWorldObject
{
    private WorldCamera worldCamera;
    private PlayerCamera playerCamera;
    private PostProcessCamera postProcessCamera;
    private HUDCamera hudCamera;

    /// <summary>
    /// Keeps the four cameras as passed; the zone hooks reach Curtains through worldCamera, so it
    /// must be non-null by then.
    /// </summary>
    public CameraEffects(WorldCamera worldCamera, PlayerCamera playerCamera, PostProcessCamera postProcessCamera, HUDCamera hudCamera)
    {
        this.worldCamera = worldCamera;
        this.playerCamera = playerCamera;
        this.postProcessCamera = postProcessCamera;
        this.hudCamera = hudCamera;
    }

    public WorldCamera WorldCamera
    {
        get { return worldCamera; }
    }

    public PlayerCamera PlayerCamera
    {
        get { return playerCamera; }
    }

    public PostProcessCamera PostProcessCamera
    {
        get { return postProcessCamera; }
    }

    public HUDCamera HUDCamera
    {
        get { return hudCamera; }
    }

    /// <summary>
    /// Looked up through worldCamera on each access rather than stored.
    /// </summary>
    private Curtains Curtains
    {
        get { return worldCamera.Curtains; }
    }

    /// <summary>
    /// Forwards to Services.WorldCamera, not to the worldCamera field.
    /// </summary>
    public void Impact(float strength, float negation)
    {
        Services.WorldCamera.Impact(strength, negation);
    }

    public bool AreCurtainsOpen { get; private set; }

    public void FadeOut(float fadeTime)
    {
    }

    public void FadeIn(float fadeTime)
    {
    }

    public void RoomTransitionBegin(ITransportationObject triggeredObject)
    {
    }

    public void RoomTransitionTick(float f)
    {
    }

    public void RoomTransitionEnd()
    {
    }

    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        Curtains.ForceOpen();
    }

    public void ZoneTransitionFadeOutTick(float f)
    {
        // f goes straight to the curtains: 0 leaves them open, 1 shuts them and 0.5 gives half
        // width.
        Curtains.SetCurtainStage(f);
    }

    public void ZoneTransitionFadeOutEnd()
    {
        Curtains.ForceClose();
    }

    public void ZoneTransitionFadeInBegin()
    {
        Curtains.ForceClose();
    }

    public void ZoneTransitionFadeInTick(float f)
    {
        // Reversed so the fade-in opens the curtains: f 0 gives stage 1 (shut) and f 1 gives stage
        // 0 (open).
        Curtains.SetCurtainStage(1f - f);
    }

    public void ZoneTransitionEnd()
    {
        // Ends fully open whatever the last fade-in tick value was.
        Curtains.ForceOpen();
    }

    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
    }

    public void PreRoomTransitionTick(float f)
    {
    }

    public void PreRoomTransitionEnd()
    {
    }
}
