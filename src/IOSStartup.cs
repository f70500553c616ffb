using UnityEngine;

/// <summary>
/// Checks the login at start and passes LoginDone as both callbacks, so either outcome loads
/// _nextLevel.
/// </summary>
public class IOSStartup : MonoBehaviour
{
    [SerializeField]
    private string _nextLevel;

    // Use this for initialization
    void Start()
    {
        GameCenterLoggerInner.CheckLogin(LoginDone, LoginDone);
    }

    private void LoginDone()
    {
        Application.LoadLevel(_nextLevel);
    }
}
