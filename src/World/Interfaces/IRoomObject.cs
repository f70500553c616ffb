using Core;

namespace World.Interfaces
{
	/// <summary>An object a room creates from its static objects.</summary>
	public interface IRoomObject : IRoomObjectTransitions
	{
		void CreateVisuals(Point tilePosition, IRoom owningRoom);
		void DestroyVisuals(IRoom owningRoom);
	}
}
