/// <summary>The player's tools, as the HUD hints and help screens name them.</summary>
public enum ETool
{
	Stick,
	FireSword,
	IceWand,
	TeleportWand,
}
