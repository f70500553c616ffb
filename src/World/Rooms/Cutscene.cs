namespace World.Rooms
{
	/// <summary>Cutscenes the rich Jennies start when the player comes close.</summary>
	public static class Cutscene
	{
		public const int JennyRichClose = 11;
		public const int JennyRichMed = 12;
	}
}
