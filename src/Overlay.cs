using Core;
using Core.ConstantTypes.Lightings;
using UnityEngine;

/// <summary>
/// The post-process overlay on the post-process camera: it holds what its shader lays over the picture,
/// the brightness multiplier (fades), short flashes, the light map texture with its texture
/// coordinates and the room's lighting preset. Nothing is drawn.
/// </summary>
public class Overlay : MonoBehaviour {
    private float flashIntensity = 1f;
    private float flashTime;
    private float flashCounter;
    private LightSettings lighting;

    /// <summary>The brightness: 0 is black, 1 the picture as lit.</summary>
    public float Multiplier { get; set; } = 1f;

    public RenderTexture Texture { get; set; }

    public Vector2 TexCoordStart { get; set; }

    public Vector2 TexCoordEnd { get; set; }

    /// <summary>The brightness the flash adds now: the intensity at its start, falling to 1 (none) in its time.</summary>
    private float FlashBrightness { get { return flashCounter < flashTime ? Mathf.Lerp(flashIntensity, 1f, flashCounter / flashTime) : 1f; } }

    /// <summary>Brightens the picture to intensity times its brightness, back to normal within time seconds.</summary>
    public void Flash(float intensity, float time) {
        flashIntensity = intensity;
        flashTime = time;
        flashCounter = 0f;
    }

    public void SetLighting(int lightingIndex) {
        lighting = Constants.Lightings.GetLighting(lightingIndex);
    }

    private void Update() {
        flashCounter += Time.deltaTime;
    }
}
