/*
 * Keeps a mesh showing the text loader's current flag texture. On Awake it takes the renderer's
 * material, sets that material's texture to the current flag and subscribes to the loader's update
 * event so that each update reapplies the flag. OnDestroy destroys the material and unsubscribes.
 */
using UnityEngine;

/// <summary>
/// Copy over the mesh flag 
/// Change material and disable old auto language flag
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("Text/Config lang flag")]
public class ConfigLangFlag : MonoBehaviour
{
    [SerializeField]
    private TextLoader _textLoader;

    private Material meshMat;

    void Awake ()
    {
        Setup();
    }

    private void Setup ()
    {
        if (_textLoader != null)
        {
            MeshRenderer r = GetComponent<MeshRenderer>();
            if (r != null)
            {
                // Reading Renderer.material gives this renderer its own material instance, which
                // is why OnDestroy destroys it.
                meshMat = r.material;
                meshMat.mainTexture = _textLoader.CurrentFlag;
                _textLoader.OnUpdated += TextUpdated;
            }
        }
    }

    private void TextUpdated ()
    {
        meshMat.mainTexture = _textLoader.CurrentFlag;
    }

    void OnDestroy ()
    {
        if (meshMat != null)
        {
            Destroy(meshMat);
        }
        if (_textLoader != null)
        {
            _textLoader.OnUpdated -= TextUpdated;
        }
    }
}
