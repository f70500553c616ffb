using UnityEngine;

namespace World.Interfaces
{
	/// <summary>Where the shop sends the player when leaving it; the fly cutscene names the temples by their places.</summary>
	public enum ETeleportDestinations
	{
		TeleportRoom,
		SpecialRoom,
		PokemonGround,
		Fire,
		Ice,
		Portal,
		Outro,
		Tryskellion = Fire,
		Crescent = Ice,
		Deuterogamy = Portal,
	}

	/// <summary>Itan's shop, held by the world.</summary>
	public interface IItansShoppe
	{
		bool IsInItan { get; }
		bool CameFromTeleportRoom { get; }
		Camera Camera { get; }
	}
}
