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

	/// <summary>Itan's shop, held by the world, which runs it from Initialize to Cleanup while the player is inside.</summary>
	public interface IItansShoppe
	{
		bool IsInItan { get; }
		bool CameFromTeleportRoom { get; set; }
		Camera Camera { get; }
		bool IsAnimating { get; }
		bool QuitToOutro { get; }
		ETeleportDestinations TeleportDestination { get; }
		void Initialize();
		void Intro();
		/// <summary>True once the player leaves the shop.</summary>
		bool Tick();
		void Outro();
		void Cleanup();
	}
}
