using UnityEngine;

/// <summary>
/// Holds a short version string and, on first request, builds a detail string from the first two
/// lines of a text resource.
/// </summary>
public class GameVersionObject : ScriptableObject
{
    [SerializeField]
    private string _versionResource = "VersionInfo";
    
    [SerializeField]
    private string _version;
    
    public string Version { get { return _version; } }

    string versionInfo;

    public string DetailVersion
    {
        get
        {
            // Load version details lazily to avoid unneccessary startup performance costs
            if (string.IsNullOrEmpty(versionInfo))
            {
                TextAsset version = Resources.Load(_versionResource) as TextAsset;
                if (version != null)                
                {
                    string[] lines = version.text.Split(new char[] { '\n' });
                    // The resource needs at least two lines; indexing lines[1] throws if there is
                    // only one.
                    versionInfo = lines[0] + " " + lines[1];
                }
                else
                {
                    Debug.Log("Resource not found: " + _versionResource);
                }
            }
            // If the resource is missing, versionInfo stays empty, so the result looks like "1.2
            // ()" and loading is retried on the next read.
            return _version + " (" + versionInfo + ")";
        }
    }
}
