using UnityEngine;

/// <summary>
/// Names a gallery picture resource; the description key is the asset name plus "desc".
/// </summary>
public class GalleryItem : ScriptableObject
{
    public string GalleryPic { get { return _galleryPic; } }
    public string GalleryDesc { get { return name + "desc"; } }
    
    [SerializeField]
    private string _galleryPic;

}
