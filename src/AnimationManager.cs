using UnityEngine;
using System.Collections.Generic;
using Core;
using Utility = Core.Utility;

/// <summary>
/// Builds sprite animations for the active tileset and caches loaded sprite resources so they can
/// be instantiated again.
/// </summary>
public class AnimationManager : MonoBehaviour, IUpdatable
{

	[SerializeField]
	private AnimationMap _animationMap;

	// Members
	private int currentTileset;

	private Dictionary<string, SpriteResource> spriteMap = new Dictionary<string, SpriteResource>();
	private Dictionary<string, SpriteResource> loadedResources = new Dictionary<string, SpriteResource>();
	private Dictionary<string, SpriteResource> tilesetSprites = new Dictionary<string, SpriteResource>();


	// Properties

	public int UpdateOrder { get { return this.StartOrder; } }

	public int StartOrder { get { return Core.Constants.StartupOrder.AnimationManager; } }

	private void Awake()
	{
		Utility.Components.ShowErrorOnMultipleInstances<AnimationManager>(this);
		Core.UpdateManager.Add(this);
	}

	public SpriteAnimation CreateAnimation(string name, Transform container)
	{
		// Must run first so cache entries from a previous tileset are purged before lookup.
		ChangeTileset();

		if (!_animationMap.HasAnimation(name, currentTileset))
		{
			throw new System.ArgumentException(string.Format("No registered animation with name {0} in tileset {1}", name, currentTileset),
				"name");
		}

		// Get sprite
		PackedSprite sprite = null;
		SpriteResource resource;
		if (spriteMap.TryGetValue(name, out resource))
		{
			// A cached resource can become invalid once nothing references it. Drop the stale
			// entry and reload.
			if (resource.IsValid && (tilesetSprites.ContainsKey(name) || !_animationMap.IsTileset(name, currentTileset)))
			{
				// Valid, so we'll use it
				sprite = resource.Sprite;
			}
			else // we don't have it anymore, remove it
			{
				resource = null;
				spriteMap.Remove(name);
			}
		}

		// We didn't have the sprite in the spriteMap
		if (sprite == null)
		{
			AnimationMap.TableEntry foundSprite = _animationMap.GetAnimation(name, currentTileset);

			// we didn't find the sprite in the _animateMap, so we'll need to load it
			if (foundSprite.Sprite == null)
			{
				// First try to find the sprite in our loadedResources map
				if (loadedResources.TryGetValue(foundSprite._spriteRes, out resource))
				{
					if (resource.IsValid)
					{
						// This resource is still valid, so we'll use that
						sprite = resource.Sprite;
					}
					else // we don't have it anymore, remove it
					{
						resource = null;
						loadedResources.Remove(foundSprite._spriteRes);
					}
				}

				// We can't find the sprite, we need to explicity load it
				if (resource == null)
				{
					// Loading failure throws instead of returning an unusable animation.
					resource = new SpriteResource(foundSprite._spriteRes);
					sprite = resource.Sprite;

					if (sprite == null) throw new System.Exception("sprite " + foundSprite._spriteRes + " is null");
					// Save this sprite in case we need to re-instantiate
					loadedResources.Add(foundSprite._spriteRes, resource);

					// Tileset-specific sprites are tracked separately so ChangeTileset can evict
					// them. They stay cached until the tileset index changes.
					if (_animationMap.IsTileset(name, currentTileset) && !tilesetSprites.ContainsKey(name))
					{
						// This must stick around until the tileset is changed
						tilesetSprites.Add(name, resource);
					}
				}

				// Save this sprite in case we need to re-instantiate
				spriteMap.Add(name, resource);

			}
			else // We found the sprite in the animationMap, so we'll use that
			{
				sprite = foundSprite.Sprite;
			}
		}

		// Instantiate sprite
		PackedSprite anim = (PackedSprite)Object.Instantiate(sprite);
		anim.transform.parent = container;
		// The prefab's world position is used as the local offset under the container.
		anim.transform.localPosition = sprite.transform.position;
		anim.myResource = resource;
		if (resource != null)
		{
			// This object lets the resource know it's still valid
			resource.AddRef();
		}

		return new SpriteAnimation(anim);
	}

	public Texture GetFloorTexture()
	{
		ChangeTileset();

		return _animationMap.GetFloorTexture(currentTileset);
	}

	private void ChangeTileset()
	{
		if (currentTileset != Services.World.ActiveTilesetIndex)
		{
			// Remove tileset sprites
			foreach (var s in tilesetSprites)
			{
				spriteMap.Remove(s.Key);
				// Evicts both the name lookup and the resource-name lookup for each tileset
				// sprite.
				loadedResources.Remove(s.Value.SpriteName);
			}
			tilesetSprites.Clear();

			// Apply new tileset
			currentTileset = Services.World.ActiveTilesetIndex;
		}
	}

	public void Initialize()
	{
		currentTileset = Services.World.ActiveTilesetIndex;
		// Only needs the startup call. It is removed from updates afterwards because Tick and
		// LateTick do nothing.
		Core.UpdateManager.Remove(this);
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
	}

	public void LateTick()
	{
	}
}
