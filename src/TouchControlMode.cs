/// <summary>The touch mode in which the player follows the finger relative to where it touched (no on-screen icons).</summary>
public static class TouchControlMode {
    public const GlobalProfile.TouchMode Relative = GlobalProfile.TouchMode.TouchScreen;
}
