/*
 * Lets a collider-backed object report clicks. TestClick is called by ClickObjectOwner with a
 * screen ray; it checks CanClick, raycasts up to 10000 units, then raises OnClick and OnPosClick
 * with the hit point and returns true.
 */
using UnityEngine;

public class ClickableObject : MonoBehaviour
{
	public delegate void OnClickFunc(GameObject obj);
	public delegate void OnPosClickFunc(Vector3 P, GameObject obj);
	
	public event OnClickFunc OnClick;
	public event OnPosClickFunc OnPosClick;
	
	private Collider realCollider;
	
	private void Awake()
	{
		realCollider = GetComponent<Collider>();
	}
	
	public bool CanClick
	{
		get { return gameObject.active && realCollider.enabled; }
	}
	
	public bool TestClick(Ray ray)
	{
		if (!CanClick)
			return false;
		
		RaycastHit hit;
		
		if (realCollider.Raycast(ray, out hit, 10000.0f))
		{
			if (OnClick != null)
				OnClick(gameObject);
			
			if (OnPosClick != null)
				OnPosClick(hit.point, gameObject);
				
			return true;
		}
		return false;
	}
}
