using UnityEngine;

/// <summary>
/// A sprite prefab loaded from Resources, counted by the sprites made from it (AddRef, and Release when
/// one goes). It stays valid while one of them lives; once the last one goes it lets go of the prefab.
/// </summary>
public class SpriteResource {
    private int refCount;

    public SpriteResource(string resourcePath) {
        SpriteName = resourcePath;
        Sprite = Resources.Load(resourcePath, typeof(PackedSprite)) as PackedSprite;
    }

    /// <summary>The Resources path it was loaded from.</summary>
    public string SpriteName { get; private set; }

    public PackedSprite Sprite { get; private set; }

    public bool IsValid { get { return Sprite != null; } }

    public void AddRef() {
        refCount++;
    }

    public void Release() {
        if (--refCount == 0) {
            Sprite = null;
        }
    }
}
