using UnityEngine;

/// <summary>
/// Sets the camera's orthographic size to a fixed 3.75 when the object awakes.
/// </summary>
public class InfoCam : MonoBehaviour
{
    void Awake()
    {
        float width = Screen.width;
        float height = Screen.height;
        float aspect = width / height;
        float orthoSize = 3.75f;
        camera.orthographicSize = orthoSize;
    }
}
