using UnityEngine;

class EnableListener : MonoBehaviour
{
    [SerializeField]
    private GameObject[] _children;

    /// <summary>
    /// Get the count of children
    /// </summary>
    public int Count { get { return children.Length; } }

    /// <summary>
    /// Get wether or not a child is active
    /// </summary>
    public bool GetIsActive(int childIndex) { return children[childIndex].IsActive; }

    /// <summary>
    /// Get the GameObejct at the specified index
    /// </summary>
    public GameObject GetObject(int childIndex) { return children[childIndex].GameObjects; }

    /// <summary>
    /// Unity Callback - Event Handler
    /// </summary>
    private void OnEnable()
    {
        isActive = true;
        Refresh();
    }

    /// <summary>
    /// Unity Callback - Event Handler
    /// </summary>
    private void OnDisable()
    {
        isActive = false;
        Refresh();
    }

    /// <summary>
    /// Refresh the children active property based on the cached settings
    /// </summary>
    private void Refresh()
    {
        // OnEnable can run before Initialize, so nothing is touched until the cached child states
        // exist.
        if (!isInitialized) return;

        // Check if the active state has changed
        if (prevActive != isActive)
        {
            // Active the children
            if (isActive)
            {
                for (int i = 0; i < children.Length; i++)
                {
                    // Destroyed or unassigned children are skipped; their slot keeps its cached
                    // flag.
                    if (children[i].GameObjects != null)
                        children[i].GameObjects.active = children[i].IsActive;
                }
            }

            // Deactivate the children
            else
            {
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].GameObjects != null)
                    {
                        // The child's current flag is saved before it is switched off, so a child
                        // that was off stays off when this object comes back.
                        children[i].IsActive = children[i].GameObjects.active;
                        children[i].GameObjects.active = false;
                    }
                }
            }

            // Update the cached state
            prevActive = isActive;
        }
    }

    /// <summary>
    /// Initializes the EnableListener
    /// </summary>
    public void Initialize(GameObject[] children)
    {
        // Replaces the serialized list, then rebuilds the cached states from it.
        _children = children;
        Initialize();
    }

    /// <summary>
    /// Initialize the children
    /// </summary>
    public void Initialize()
    {
        // The starting state comes from this object's own active flag, so Refresh only acts on a
        // later change, not on the first enable.
        prevActive = gameObject.active;
        isActive = prevActive;

        // Each child's active flag is captured here so a later disable and enable restores the
        // children to how they were, not all to on.
        children = new Children[_children.Length];
        for (int i = 0; i < _children.Length; i++)
        {
            children[i].GameObjects = _children[i];
            children[i].IsActive = _children[i].active;
        }

        isInitialized = true;
    }

    #region private data

    // Holds the state of the the children
    private struct Children
    {
        public GameObject GameObjects;
        public bool IsActive;
    }

    // Holds the GameObjects
    private Children[] children;

    // Holds the state of the EnableListener
    private bool prevActive;
    private bool isActive;

    // Flag for determining wether or not this component has been initialized
    private bool isInitialized;

    #endregion
}
