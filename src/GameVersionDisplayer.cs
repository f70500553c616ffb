using UnityEngine;

/// <summary>
/// Writes the asset's version, prefixed with "v", into a TextMesh once at Start.
/// </summary>
public class GameVersionDisplayer : MonoBehaviour
{
    [SerializeField]
    private GameVersionObject _versionObject;

    [SerializeField]
    private TextMesh _text;

    void Start()
    {
        _text.text = "v" + _versionObject.Version;        
    }
}
