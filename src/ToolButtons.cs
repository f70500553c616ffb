/*
 * Controls the visibility of the HUD buttons for the weapon, ice wand, portal wand and portal
 * block. Hide turns every renderer in them off. Show turns the weapon on and lets Set pick, for
 * each wand group, which child renderers appear according to the player's tool state.
 */
using UnityEngine;

public class ToolButtons : MonoBehaviour
{
    [SerializeField] private GameObject _weapon;
    [SerializeField] private GameObject _icewand;
    [SerializeField] private GameObject _teleportWand;
    [SerializeField] private GameObject _teleportTarget;
    [SerializeField] private Transform _alternateParent;
	
    private bool isShowing = true;

    private void Start()
    {
        // On screens shorter than 650 pixels, the buttons move under _alternateParent when one is
        // assigned.
        if (Screen.height < 650 && _alternateParent != null)
        {
            Vector3 scale = transform.localScale;
            Vector3 position = transform.localPosition;

            // Setting parent keeps the world transform and rewrites the local values, so the saved
            // local scale and position are put back afterwards.
            transform.parent = _alternateParent;
            transform.localScale = scale;
            transform.localPosition = position;
        }
    }

    public void Tick()
    {

    }



    public void Hide()
    {
        foreach (MeshRenderer meshRenderer in _weapon.GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = false;
        }
        foreach (MeshRenderer meshRenderer in _icewand.GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = false;
        }
        foreach (MeshRenderer meshRenderer in _teleportWand.GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = false;
        }
        foreach (MeshRenderer meshRenderer in _teleportTarget.GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = false;
        }
        // Together these two lines switch off both the Sword and the Stick child, whatever the
        // unlock state.
        _weapon.transform.FindChild(Services.Player.FireSword.IsUnlocked ? "Sword" : "Stick").gameObject.renderer.enabled = false;
        _weapon.transform.FindChild(Services.Player.FireSword.IsUnlocked ? "Stick" : "Sword").gameObject.renderer.enabled = false;

        isShowing = false;
    }

    public void Show()
    {
        foreach (MeshRenderer meshRenderer in _weapon.GetComponentsInChildren<MeshRenderer>())
        {
            meshRenderer.enabled = true;
        }
        foreach (MeshRenderer meshRenderer in _icewand.GetComponentsInChildren<MeshRenderer>())
        {
            Set("IceWand", meshRenderer, Services.Player.IceWand);
        }
        foreach (MeshRenderer meshRenderer in _teleportWand.GetComponentsInChildren<MeshRenderer>())
        {
            Set("PortalWand", meshRenderer, Services.Player.TeleportWand);
        }
        foreach (MeshRenderer meshRenderer in _teleportTarget.GetComponentsInChildren<MeshRenderer>())
        {
            Set("PortalBlock", meshRenderer, Services.Player.TeleportTarget);
        }

        // Exactly one of Sword or Stick stays lit: Sword once the fire sword is unlocked,
        // otherwise Stick.
        _weapon.transform.FindChild(Services.Player.FireSword.IsUnlocked ? "Sword" : "Stick").gameObject.renderer.enabled = true;
        _weapon.transform.FindChild(Services.Player.FireSword.IsUnlocked ? "Stick" : "Sword").gameObject.renderer.enabled = false;

        isShowing = true;
    }

    /// <summary>
    /// Enables a renderer only if its name matches the tool's state. For "IceWand", a temporarily
    /// blocked tool shows "IceWandLocked" and "ButtonLocked", an unlocked tool shows "IceWand" and
    /// "Button", and a locked tool shows only "Empty".
    /// </summary>
    private void Set(string name, MeshRenderer meshRenderer, Tool tool)
    {
        if (tool.Unlocked)
        {
            if (tool.TemporaryBlock)
            {
                meshRenderer.enabled = meshRenderer.name == name.ToString() + "Locked" || meshRenderer.name == "ButtonLocked";
            }
            else
            {
                meshRenderer.enabled = meshRenderer.name == name.ToString() || meshRenderer.name == "Button";
            }
        }
        else
        {
            meshRenderer.enabled = meshRenderer.gameObject.name == "Empty";
        }
    }

    /// <summary>
    /// Reflects the last Hide or Show call, and is true before either has run.
    /// </summary>
    public bool Visible
    {
        get { return isShowing; }
    }
}
