using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Mapping between an animation/prefab ID and a prefab/PackedSprite.
/// </summary>
public class AnimationMap : ScriptableObject
{
	/// <summary>
	/// Defines a map entry for linking prefabs or packed sprites to the AnimationManager.
	/// </summary>
	[Serializable]
	public class TableEntry
	{
		[SerializeField]
		private string _id;

		[SerializeField]
		private PackedSprite _sprite;
		
		public string _spriteRes;
		
		/// <summary>
		/// The ID associated with the prefab.
		/// </summary>
		public string Id
		{
			get { return _id; }
		}

		/// <summary>
		/// The sprite associated with the prefab.
		/// </summary>
		public PackedSprite Sprite
		{
			get { return _sprite; }
		}
		
		public void ClearSprite()	{	this._sprite=null;	}
	}

	/// <summary>
	/// A tileset used by the animation map.
	/// </summary>
	[Serializable]
	private class Tileset
	{
		[SerializeField]
		private string _tilesetName;

		public Texture _floorTexture;
		public AnimationMap.TableEntry[] _entries;

		/// <summary>
		/// The name of the tileset.
		/// </summary>
		public string TileSetName
		{
			get { return _tilesetName; }
		}
	}

	[SerializeField]
	private Texture _floorTexture;

	[SerializeField]
	private TableEntry[] _entries;

    [SerializeField]
    private Tileset[] _tileSets;

    private Dictionary<string, TableEntry>[] cached;
	private Dictionary<string, TableEntry>[] tilesets;
	private Texture[] floors;

	private void Initialize()
	{
		// Entries in the shared table are the base for every tileset; an entry in a tileset with
		// the same ID replaces the shared one for that tileset only.
		Dictionary<string, AnimationMap.TableEntry> lookup = AnimationMap.ToDictionary(this._entries);
		// One lookup per tileset, so a tileset index must be below the number of serialized
		// tilesets.
		this.cached = new Dictionary<string, AnimationMap.TableEntry>[this._tileSets.Length];
		this.tilesets = new Dictionary<string, AnimationMap.TableEntry>[this._tileSets.Length];
		this.floors = new Texture[this.cached.Length];
		for (int tilesetIndex = 0; tilesetIndex < this.cached.Length; tilesetIndex++)
		{
			this.tilesets[tilesetIndex] = AnimationMap.ToDictionary(this._tileSets[tilesetIndex]._entries);
			this.cached[tilesetIndex] = AnimationMap.CreateTileset(lookup, this.tilesets[tilesetIndex]);
			// A tileset without its own floor texture falls back to the map-wide floor texture,
			// which may itself be null.
			if (this._tileSets[tilesetIndex]._floorTexture == null)
			{
				this.floors[tilesetIndex] = this._floorTexture;
			}
			else
			{
				this.floors[tilesetIndex] = this._tileSets[tilesetIndex]._floorTexture;
			}
		}
	}

	/// <summary>
	/// Determines whether this map has a associated sprite or prefab with the specified name.
	/// </summary>
	/// <param name='name'>
	/// Name of the prefab to find.
	/// </param>
	/// <returns>
	/// True if this instance has a sprite or prefab associated with the speficied name; otherwise false.
	/// </returns>
	public bool HasAnimation(string name, int tilesetIndex)
	{
		// The lookups are built lazily on first use and never rebuilt, so changes to the
		// serialized arrays after that are not seen.
		if (this.cached == null)
		{
			this.Initialize();
		}
		return this.cached[tilesetIndex].ContainsKey(name);
	}

	/// <summary>
	/// Gets the animation.
	/// </summary>
	/// <returns>
	/// The animation.
	/// </returns>
	/// <param name='name'>
	/// Name.
	/// </param>
	public TableEntry GetAnimation(string name, int tilesetIndex)
	{
		if (this.cached == null)
		{
			this.Initialize();
		}
		TableEntry result;
		// Returns null when the name is in neither the tileset nor the shared table.
		cached[tilesetIndex].TryGetValue(name, out result);
		return result;
	}

	/// <summary>
	/// Checks only the tileset's own entries, not the shared ones. Unlike the other lookups this
	/// does not build the tables first, so it needs an earlier call to HasAnimation, GetAnimation
	/// or GetFloorTexture.
	/// </summary>
	public bool IsTileset(string name, int tilesetIndex)
	{
		TableEntry tableEntry;
		return this.tilesets[tilesetIndex].TryGetValue(name, out tableEntry);
	}
	
	public Texture GetFloorTexture(int tilesetIndex)
	{
		if (this.floors == null)
		{
			this.Initialize();
		}
		return this.floors[tilesetIndex];
	}
	
	private static Dictionary<string, TableEntry> ToDictionary(TableEntry[] entries)
	{
		Dictionary<string, TableEntry> result = new Dictionary<string, TableEntry>();
		for (int i = 0; i < entries.Length; i++)
		{
			TableEntry tableEntry = entries[i];
			// A null ID or a duplicate ID makes Add throw; that entry is skipped with a warning,
			// so for duplicates the first one wins.
			try
			{
				result.Add(tableEntry.Id, tableEntry);
			}
			catch (Exception arg)
			{
				Debug.LogWarning(string.Format("Invalid entry in prefab map at index {0}.\n{1}", i, arg));
			}
		}
		return result;
	}
	
	private static Dictionary<string, TableEntry> CreateTileset(Dictionary<string, TableEntry> main, Dictionary<string, TableEntry> tileset)
	{
		// Copies the shared table so that overrides never change the shared lookup used by the
		// other tilesets.
		Dictionary<string, TableEntry> result = new Dictionary<string, TableEntry>(main);
		foreach (KeyValuePair<string, TableEntry> entry in tileset)
		{
			result[entry.Key] = entry.Value;
		}
		return result;
	}
}
