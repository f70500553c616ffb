/*
 * Waits a set time, then fades an audio source's volume linearly to zero over fadeOutTime and
 * destroys that source's game object, and this one too when destroySelf is set. The source is the
 * assigned _audioSource, or else the AudioSource on a scene object found by objectName.
 */
using UnityEngine;

class FadeOutAndDestroy : MonoBehaviour
{
    [SerializeField]
    private AudioSource _audioSource;

    [SerializeField]
    private string objectName = string.Empty;

    [SerializeField]
    private float waitTime;

    [SerializeField]
    private float fadeOutTime = 1f;

    [SerializeField]
    private bool destroySelf;


    float counter;
    int state; // 0: waiting; 1: fadeout; 2: done
    float startVolume;
    AudioSource audioSource;

    private void Start() {
        counter = 0f;
        state = 0;
    }

    private void FixedUpdate() {
        if(state == 0) {
            // Time.deltaTime read inside FixedUpdate gives the fixed step length, so counter
            // accumulates seconds.
            counter += Time.deltaTime;
            if(counter > waitTime) {
                state = 1;
                counter = 0f;
                audioSource = (_audioSource != null) ? _audioSource : null;
                if(audioSource == null && objectName != null && objectName != string.Empty) {
                    GameObject go = GameObject.Find(objectName);
                    if(go != null) {
                        audioSource = go.GetComponent<AudioSource>();
                    }
                }
                if(audioSource == null) {
                    Debug.LogWarning("FadeOutAndDestroy - Could not find audio source.");
                    // With no source found the component jumps straight to done, so nothing is
                    // faded or destroyed.
                    state = 2;
                    return;
                }

                startVolume = audioSource.volume;
            }
        } else if(state == 1) {
            counter += Time.deltaTime;
            if(counter < fadeOutTime) {
                float t = counter / fadeOutTime;
                // Linear fade: with startVolume 0.8 and t 0.25 the volume becomes 0.8 - 0.2 = 0.6.
                audioSource.volume = startVolume - (startVolume * t);
            } else {
                state = 2;
                Destroy(audioSource.gameObject);
                if(destroySelf) {
                    Destroy(gameObject);
                }
            }
        }
    }
}
