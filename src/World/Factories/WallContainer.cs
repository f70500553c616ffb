using Core.Collision;
using UnityEngine;

namespace World.Factories
{
	/// <summary>Holds a room's generated wall colliders and puts them in the collision pass.</summary>
	public class WallContainer : MonoBehaviour
	{
		private void Start()
		{
			foreach (var wall in GetComponentsInChildren<RectCollider>())
				wall.Register();
		}
	}
}
