namespace World
{
	/// <summary>What opens a door or gate: doors use Mundane/Monster/Bombable/Boss, gates Monsters/Triggers.</summary>
	public enum DoorType
	{
		Mundane,
		Monster,
		Bombable,
		Boss,
		Triggers,
		Monsters = Monster,
	}
}
