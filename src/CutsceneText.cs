/*
 * Shows a line of cutscene text on a ConfigText, either at once or after a delay that runs as a
 * coroutine on the Always update layer.
 */
using System.Collections;
using Core.Utility;
using UnityEngine;

public class CutsceneText : MonoBehaviour
{
    [SerializeField]
    private ConfigText _realText;

    public void SetText(string text, float delay = 0f)
    {
        // A delay of zero or less sets the text at once; an immediate call made while a delayed
        // one is pending is overwritten when that delay ends.
        if (delay > 0f)
        {
            Services.CoroutineManager.StartCoroutine(SettingText(text, delay));
        }
        else
        {
            _realText.String = text;
        }
    }

    private IEnumerator SettingText(string text, float delay)
    {
        yield return Core.Utility.Coroutines.WaitForTime(delay, Core.UpdateLayer.Always);
        _realText.String = text;
    }
}
