using UnityEngine;

namespace World.Settings
{
	/// <summary>A prefab of the world's prefab list; the factory finds it by its object type.</summary>
	public abstract class PrefabListItem : MonoBehaviour
	{
		public abstract ObjectType Type { get; }
	}
}
