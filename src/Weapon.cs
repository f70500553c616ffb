/// <summary>
/// Base-class for weapon tools, which are a kind of tools used from the hand. Weapons contain tool behaviours and some weapon-related parameters.
/// </summary>
public abstract class Weapon : Tool
{
	/// <summary>
	/// Damage dealt by the weapon.
	/// </summary>
	public abstract int Damage { get; }

	/// <summary>
	/// Whether the weapon is a burning type weapon.
	/// </summary>
	public abstract bool IsBurning { get; }
}
