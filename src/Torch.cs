using UnityEngine;

/// <summary>A torch: the Tag of a collider tagged Torch; the stick kindles on it while it burns.</summary>
public class Torch : MonoBehaviour {
    [SerializeField]
    private bool _isBurning = true;

    public bool IsBurning { get { return _isBurning; } }
}
