/// <summary>
/// What a chest holds (its Contents). Gold prizes come before Gold25 and items after it; the 26
/// cards run from Worm (the blue card) to Buu (the green card).
/// </summary>
public enum ChestPrize
{
	Nothing,
	OneHundred,
	TwoHundred,
	Gold25,
	HeartPiece,
	Map,
	Fire,
	Portal,
	Ice,
	Artifact,
	MasterCaveReward,
	SpookyCaveReward,
	Worm,
	Buu = Worm + 25,
	BlueCard = Worm,
	GreenCard = Buu,
}
