/// <summary>The money bag cutscene, played on leaving a room after a gold chest.</summary>
public static class CutsceneType
{
	public const int MoneyBag = 13;
}

/// <summary>The ice boss's intro cutscene.</summary>
public static class NonPersistentSaveID
{
	public const int IceBossHasSpawned = 18;
}

/// <summary>The portal boss's intro cutscene.</summary>
public static class ExitTrigger
{
	public static class Type
	{
		public const int BOSS = 19;
	}
}
