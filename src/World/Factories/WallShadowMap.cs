using Core;
using UnityEngine;

namespace World.Factories
{
	/// <summary>
	/// The wall shadow prefabs of a room, by shape: a wall above the tile, a wall to its left, or
	/// both. The shadows it creates are its children, so they go with the room.
	/// </summary>
	public class WallShadowMap : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] _shadows;

		public void Create(int shape, Point tile)
		{
			var shadow = (GameObject)Instantiate(_shadows[shape - 1]);
			shadow.transform.parent = transform;
			Position2D.Set2DPosition(shadow.transform, Core.Utility.Position.ToWorldPosition(tile), 0);
		}
	}
}
