using System.Linq;
using UnityEngine;

namespace World.Settings
{
	/// <summary>
	/// What the world is built from: the prefab list (one prefab per object type), the world data and
	/// the room-mesh tileset textures by tileset index.
	/// </summary>
	public class WorldFactorySettings : ScriptableObject
	{
		[SerializeField]
		private PrefabListItem[] _prefabs;

		[SerializeField]
		private TextAsset _world;

		[SerializeField]
		private Texture[] _roomMeshTilesets;

		[SerializeField]
		private float _timeForLoadingPerFrame = 0.005f;

		public string World { get { return _world.text; } }
		public float TimeForLoadingPerFrame { get { return _timeForLoadingPerFrame; } }

		public PrefabListItem GetPrefab(ObjectType type)
		{
			var prefab = _prefabs.FirstOrDefault(p => p.Type == type);
			if (prefab == null)
				throw new System.ArgumentException("No prefab for " + type + " in the prefab list");
			return prefab;
		}

		public Texture GetRoomMeshTileset(int tilesetIndex)
		{
			return _roomMeshTilesets[tilesetIndex];
		}
	}
}
