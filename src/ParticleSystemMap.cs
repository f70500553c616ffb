/*
 * A serializable table of particle prefabs, each with an ID and a pool size. GetMap turns the rows
 * into an ID-to-prefab dictionary for the particle system manager, and GetPoolSize reads a row by
 * its position in the serialized array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemMap : ScriptableObject
{
	[Serializable]
	private class TableEntry
	{
		[SerializeField]
		private string _id;
		
		[SerializeField]
		private Transform _sprite;

		[SerializeField]
		private int _poolSize;

		public string Id
		{
			get { return this._id; }
		}
		
		public Transform Sprite
		{
			get { return this._sprite; }
		}
		
		public int PoolSize
		{
			get { return this._poolSize; }
		}
	}

	[SerializeField]
	private TableEntry[] _entries;

	/// <summary>
	/// The index is the row's position in _entries, and that position still counts rows that GetMap
	/// skipped.
	/// </summary>
	public int GetPoolSize(int index)
	{
	    return this._entries[index].PoolSize;
	}
	
    /// <summary>
    /// Gets the map.
    /// </summary>
    /// <returns>
    /// The map.
    /// </returns>
    public Dictionary<string, Transform> GetMap()
	{
		Dictionary<string, Transform> result = new Dictionary<string, Transform>();
		for (int i = 0; i < this._entries.Length; i++)
		{
			TableEntry tableEntry = this._entries[i];
			if (tableEntry.Sprite == null)
			{
				Debug.LogWarning(String.Format("No prefab link for {0}.", tableEntry.Id), this);
                continue;
			}
	        // A zero pool size only logs a warning; the entry is still added to the map.
	        if (tableEntry.PoolSize == 0)
		    {
			    Debug.LogWarning(String.Format("Poolsize equals zero for {0}.", tableEntry.Id), this);
		    }


			// A duplicate or null Id makes Add throw. The exception is logged, and for a
			// duplicated Id the first row is kept.
			try
			{
				result.Add(tableEntry.Id, tableEntry.Sprite);
			}
			catch (Exception arg)
			{
				Debug.LogWarning(String.Format("Invalid entry in particle system map at index {0}.\n{1}", i, arg), this);
			}
		}
		return result;
	}
}
