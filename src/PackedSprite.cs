using UnityEngine;

/// <summary>
/// The sprite plug-in's packed sprite (its animation and size are the plug-in's SpriteBase), with the
/// game's own addition: the loaded sprite resource it was made from, released when the sprite goes so
/// the resource knows when nothing uses it any more.
/// </summary>
public class PackedSprite : SpriteBase {
    public SpriteResource myResource;

    private void OnDestroy() {
        if (myResource != null) {
            myResource.Release();
        }
    }
}
