/*
 * Fades the serialized overlay by driving its Multiplier between 0 and 1 in a coroutine started
 * through the shared coroutine manager. FadeIn ramps the value up and FadeOut ramps it down, and
 * both finish on the exact limit.
 */
using UnityEngine;
using System.Collections;
using Coroutines;

[RequireComponent(typeof(Camera))]
public class PostProcessCamera : MonoBehaviour
{
    [SerializeField] private Overlay _overlayShader;

    public Overlay Overlay { get { return _overlayShader; } }

    public void FadeOut(float time)
    {
        Services.CoroutineManager.StartCoroutine(Fade(time, false));
    }

    public void FadeIn(float time)
    {
        Services.CoroutineManager.StartCoroutine(Fade(time, true));
    }

    public IEnumerator Fade(float time, bool fadeIn)
    {
        if(fadeIn)
        {
            float counter = 0.0f;
            // The counter advances by Elapsed before each test, so with time 2 the multiplier
            // climbs from Elapsed/2 toward 1 and is then pinned to exactly 1.0.
            while((counter = counter + Core.Constants.Elapsed) < time)
            {
                Overlay.Multiplier = counter / time;
                yield return null;
            }
            Overlay.Multiplier = 1.0f;
            yield return null;
        }
        else
        {
            float counter = time;
            // Mirrors the fade-in by counting down from time, so the multiplier falls toward 0 and
            // is pinned to 0.0 after the loop.
            while((counter = counter - Core.Constants.Elapsed) > 0.0f)
            {
                Overlay.Multiplier = counter / time;
                yield return null;
            }
            Overlay.Multiplier = 0.0f;
            yield return null;
        }
    }
}
