/*
 * Spawns short-lived particle effects at random intervals, each at a position picked at random
 * from the array passed to Create. Create also registers the component with UpdateManager so Tick
 * runs, and OnDestroy unregisters it.
 */
using Core;
using UnityEngine;

public class WorldParticle : MonoBehaviour, IUpdatable
{
    [SerializeField] private UnityEngine.ParticleSystem	_particlePrefab;
	[SerializeField] private float			_minDelay;
	[SerializeField] private float			_maxDelay = 1.0f;
	[SerializeField] private float			_destroyTime = 3.0f;
	private float	delay;
    private Vector2[] positions;

    public int UpdateOrder { get { return 0; } }
    public int StartOrder { get { return 0; } }

    public void Create(Vector2[] positions)
    {
        this.positions = positions;

        transform.localPosition = Vector3.zero;

        UpdateManager.Add(this);
    }

    public void OnDestroy()
    {
        UpdateManager.Remove(this);
    }

    public void Initialize()
    { }

    public void Cleanup()
    { }

    public void Tick()
    {
		// Unity's overloaded == reports a destroyed component as null, so a tick arriving after
		// destruction does nothing.
		if (this == null) return;

        delay -= Constants.Elapsed;
        if (delay < 0)
        {
            Vector2 P = positions[Random.Range(0, positions.Length)];

            Object obj = GameObject.Instantiate(_particlePrefab, Vector3.zero, Quaternion.identity);
            UnityEngine.ParticleSystem _particle = obj as UnityEngine.ParticleSystem;
            _particle.transform.parent = transform;
            // Y is negated and the result is offset by half a unit, so position (2, 3) becomes
            // local (2.5, -3.5).
            _particle.transform.localPosition = new Vector2(P.x, -P.y) + (new Vector2(0.5f, -0.5f));

            Destroy(_particle.gameObject, _destroyTime);

            delay = Random.Range(_minDelay, _maxDelay);
        }
    }

    public void LateTick()
    { }
}
