using UnityEngine;

namespace World.Factories
{
	/// <summary>Marks the object that holds a room's generated wall colliders.</summary>
	public class WallContainer : MonoBehaviour
	{
	}
}
