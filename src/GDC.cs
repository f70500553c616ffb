/*
 * Waits one frame, restarts the profile manager, then loads the World scene.
 */
using UnityEngine;
using System.Collections;

public class GDC : MonoBehaviour
{
    public IEnumerator Start()
    {
        yield return null;
        GameObject.Find("Profile Manager").GetComponent<ProfileManager>().Restart();
        Application.LoadLevel("World");
    }
}
