/*
 * Draws a beam as a unit quad whose length follows collision. SetDirection rotates it, and each
 * Tick while shown casts Services.CollisionManager.Beam up to maxLength. The returned length goes
 * to SetActualLength, which stretches the scale object and tiles the UVs. Show and Hide toggle the
 * rotate object, which also gates Tick.
 */
using UnityEngine;
using Core.Collision;

class Beam : MonoBehaviour {
	[SerializeField]
	private Material _material;
	[SerializeField]
	private GameObject _rotateObject;
	[SerializeField]
	private GameObject _scaleObject;
	[SerializeField]
	private MeshFilter _meshFilter;

	bool IsActive {
		get {
			return _rotateObject.active;
		}
	}
	
	public CollisionTags CollisionTags {
		get;
		set;
	}

	Vector2 vector;
	float maxLength;
	
	Vector3[] vertices = new Vector3[4];
	Vector2[] uv = new Vector2[4];
	int[] triangles = new int[6];
	
	void Awake() {
		_meshFilter.mesh = new Mesh();
		// The quad spans x 0 to 1 and y -0.5 to 0.5, so it starts at the origin, extends along +x
		// and is centred on its width before scaling.
		vertices = new Vector3[] { new Vector3(0, -0.5f, 0), new Vector3(1, -0.5f, 0),
									new Vector3(0,  0.5f, 0), new Vector3(1,  0.5f, 0) };
		uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0),
								new Vector2(0, 1), new Vector2(1, 1) };
		triangles = new int[] { 2, 3, 1, 2, 1, 0 };
	
		_meshFilter.renderer.material = _material;
		
		CollisionTags = 0;
		
		Hide();
	}

	void Start() {
		transform.localPosition = new Vector3(0.5f, -0.5f, 0);
	}

	public void Show() {
		_rotateObject.SetActiveRecursively(true);
	}

	public void Hide() {
		_rotateObject.SetActiveRecursively(false);
	}

	public void SetWidth(float width) {
		Vector3 scale = _scaleObject.transform.localScale;
		scale.y = width;
		_scaleObject.transform.localScale = scale;
	}

	public void SetMaxLength(float maxLength) {
		this.maxLength = maxLength;
	}

	public void SetActualLength(float length) {
		Vector3 scale = _scaleObject.transform.localScale;
		scale.x = length;
		_scaleObject.transform.localScale = scale;

		// u runs from 0 to length, so a length of 3 spans three texture widths across the
		// stretched quad.
		uv[0] = new Vector3(0, 0);
		uv[1] = new Vector3(length, 0);
		uv[2] = new Vector3(0, 1);
		uv[3] = new Vector3(length, 1);

		_meshFilter.mesh.Clear();
		_meshFilter.mesh.vertices = vertices;
		_meshFilter.mesh.uv = uv;
		_meshFilter.mesh.triangles = triangles;
	}
	
	public void SetDirection(Vector2 vector) {
		// A zero input stays zero, which Tick treats as having no direction.
		vector = vector.normalized;
		_rotateObject.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(vector.y, vector.x) * Mathf.Rad2Deg);
		this.vector = vector;
	}
	
	public void Tick() {
		if(IsActive && vector != Vector2.zero) {
			SetActualLength(Services.CollisionManager.Beam(_meshFilter.transform.position, vector * maxLength, CollisionTags));
		}
	}
}
