/*
 * Shows one gallery picture at a time on a mesh renderer. It loads the texture from Resources,
 * puts it on a per-renderer material copy and scales the mesh to the picture's aspect ratio, while
 * Cleanup unloads the texture, destroys the copy and restores the material saved in Awake.
 */
using UnityEngine;

public class GalleryViewer : MonoBehaviour
{
    [SerializeField] MeshRenderer _renderer;
    Material savedMat;
    Material mat;
    Texture2D currentTex;

    void Awake()
    {
        // Saved before any instance copy exists, so Cleanup can put the shared original back.
        savedMat = _renderer.sharedMaterial;
    }

    void OnDestroy()
    {
        Cleanup();
    }
            
    public void Cleanup()
    {
        if (currentTex != null)
        {
            Resources.UnloadAsset(currentTex);
            currentTex = null;
        }

        if (mat != null)
        {
            Destroy(mat);
            mat = null;
        }

        if (_renderer != null)
        {
            _renderer.sharedMaterial = savedMat;
        }
    }
    
    public void ShowPicture(GalleryItem item)
    {
        if (currentTex != null)
        {
            Resources.UnloadAsset(currentTex);
            currentTex = null;
        }

        string resourceName = "Gallery/" + item.GalleryPic;

        currentTex = Resources.Load(resourceName, typeof(Texture2D)) as Texture2D;

        if (currentTex == null)
        {
            Debug.LogError("Gallery pic not found: " + resourceName + ", for gallery item " + item.name);
            Cleanup();
            return;
        }

        if (mat == null)
        {
            // Reading .material creates an instance copy; it is made once, reused for later
            // pictures and destroyed in Cleanup.
            mat = _renderer.material;
        }
        mat.mainTexture = currentTex;

        Transform t = _renderer.transform;
        var scale = t.localScale;
        // The longer side becomes 1: 200x100 gives scale (1, 0.5), 100x200 gives (0.5, 1), and a
        // square falls to the else branch giving (1, 1).
        if (currentTex.width > currentTex.height)
        {
            scale.x = 1;
            scale.y = (float)currentTex.height / (float)currentTex.width;
        }
        else
        {            
            scale.x = (float)currentTex.width / (float)currentTex.height;
            scale.y = 1;
        }

        t.localScale = scale;
    }
}
