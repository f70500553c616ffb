/*
 * Keeps an ordered list of gallery items and maps between positions and items in both directions.
 */
using UnityEngine;

public class GalleryHolder : MonoBehaviour
{
    public int NumPictures { get { return _allPictures.Length; } }

    [SerializeField]
    private GalleryItem[] _allPictures;

    public GalleryItem GetPictureForIndex(int index)
    {
        // An out-of-range index yields null instead of throwing.
        if (index < 0 || index >= _allPictures.Length)
            return null;
        return _allPictures[index];
    }

    public int GetIndexForPicture(GalleryItem card)
    {
        // Linear search by reference; the first match wins, and -1 means not found.
        for (int i = 0; i < _allPictures.Length; i++)
        {
            if (_allPictures[i] == card)
            {
                return i;
            }
        }

        return -1;
    }

    public void SetPics(GalleryItem[] pics)
    {
        _allPictures = pics;
    }
}
