namespace UI.HUD
{
	/// <summary>
	/// A tile of a floor's HUD map. The map also reads raw codes: 52/53 an opened lock, 54/55 a locked
	/// one, 61 a chest, 62/63 stairs, 68 gold, 69-83 hidden chests.
	/// </summary>
	public enum MapTile
	{
		Empty = 0,
		VERTICAL_OPEN_DOOR_UP = 30,
		VERTICAL_OPEN_DOOR_RIGHT,
		VERTICAL_OPEN_DOOR_DOWN,
		VERTICAL_OPEN_DOOR_LEFT,
		VERTICAL_LOCK_DOOR_UP,
		VERTICAL_LOCK_DOOR_RIGHT,
		VERTICAL_LOCK_DOOR_DOWN,
		VERTICAL_LOCK_DOOR_LEFT,
		Switch_Vertical_Open_UpByRight,
		Switch_Vertical_Open_RightByDown,
		Switch_Vertical_Open_DownByLeft,
		Switch_Vertical_Open_LeftByUp,
		Switch_Vertical_Locked_UpByRight,
		Switch_Vertical_Locked_RightByDown,
		Switch_Vertical_Locked_DownByLeft,
		Switch_Vertical_Locked_LeftByUp,
		HORIZONTAL_OPEN_DOOR = 52,
		HORIZONTAL_OPEN_DOOR_RIGHT = 53,
		DCV_Horizontal_Locked = 54,
		DCV_Horizontal_Locked_Right = 55,
		DCV_Horizontal_Locked_Left = 56,
		DCV_Horizontal_Locked_DownByLeft = 57,
	}
}
