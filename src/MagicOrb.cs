/*
 * Runs an enemy orb that keeps firing volleys of three bullets at the player. Awake registers it
 * with UpdateManager, and Initialize starts the Behavior coroutine, joins the active room,
 * registers the collider and starts a looping world sound. Behavior and Shoot share the bullets
 * list, which Destroy walks to force-remove live bullets. Leaving the room calls Destroy, which
 * stops the sound, the coroutine and the updates.
 */
using UnityEngine;
using Coroutines;
using Core;
using Core.Utility;
using Core.Collision;
using World.Interfaces;

class MagicOrb : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    [SerializeField]
    UnityEngine.ParticleSystem _orbParticle;

    [SerializeField]
    MagicOrbBullet _bulletPrefab;

    [SerializeField]
    RectCollider _collider;

    [SerializeField]
    AudioSource _despawnSound;

    [SerializeField]
    AudioSource[] _loopSound;

    [SerializeField]
    AudioSource[] _shootBulletSounds;

    ICoroutineID behaviourCoroutine;

    System.Collections.Generic.List<MagicOrbBullet> bullets;

    AudioSource loopSound;

    void Awake()
    {
        UpdateManager.Add (this);
    }

    public int UpdateOrder
    {
        get
        {
            return Constants.UpdateOrder.DynamicObjects;
        }
    }

    public int StartOrder
    {
        get
        {
            return Constants.StartupOrder.DynamicObjects;
        }
    }

    public void Initialize ()
    {
        behaviourCoroutine = Services.CoroutineManager.StartCoroutine (Behavior ());

        Services.World.ActiveRoom.AddObject (this);

        bullets = new System.Collections.Generic.List<MagicOrbBullet> ();

        // Offsets the particle one unit toward negative z; the offset adds up if Initialize runs
        // more than once.
        _orbParticle.transform.localPosition += new Vector3 (0f, 0f, -1f);

        _collider.Register();

        loopSound = Services.AudioManager.Play (_loopSound, AudioManager.AudioLayer.World);
        // The returned source is kept so Destroy can stop it and destroy its object.
        loopSound.loop = true;
        loopSound.transform.position = AudioManager.ToAudioPosition (transform.position);
    }

    public void Cleanup ()
    {
        _collider.Unregister();

        Services.World.ActiveRoom.RemoveObject (this);
        _orbParticle.Stop ();
        // Destruction is delayed by the particle system's current playback time.
        Destroy (gameObject, _orbParticle.time);
    }

    public void Tick ()
    { }

    public void LateTick ()
    { }

    public void Destroy ()
    {
        Services.AudioManager.PlayOneShot (_despawnSound, AudioManager.AudioLayer.World);
        loopSound.Stop ();
        Destroy (loopSound.gameObject);
        _collider.Unregister();

        behaviourCoroutine.Stop ();
        behaviourCoroutine = null;

        UpdateManager.Remove (this);

        // The null check skips bullets that are already destroyed, since Unity's equality treats
        // destroyed objects as null.
        foreach (var bullet in bullets) {
            if (bullet != null) {
                bullet.ForceRemove();
            }
        }
        bullets.Clear ();
    }

    System.Collections.IEnumerator Behavior ()
    {
        // Each cycle lasts 5.8 seconds: 1 s idle, three shots each followed by 0.6 s, then 3 s of
        // rest.
        for (;;) {
            yield return Core.Utility.Coroutines.WaitForTime (1f);

            // Drops the previous volley, so Destroy force-removes only the bullets of the current
            // volley.
            bullets.Clear ();

            for (int i = 0; i < 3; ++i) {
                Vector2 playerPosition = (Vector2)Services.Player.Character.Collider.UnityCenter - (Vector2)transform.position;
                playerPosition.Normalize ();

                // The y component is negated, which matches the flipped y of the origin that Shoot
                // passes to Fire.
                var angle = Mathf.Atan2 (-playerPosition.y, playerPosition.x);

                // Spread grows with the shot index: shot 0 is aimed exactly, and shot 2 deviates
                // by up to 0.15 radians.
                Shoot (angle + Random.Range (-0.075f, 0.075f) * i);
                yield return Core.Utility.Coroutines.WaitForTime (0.6f);
            }

            yield return Core.Utility.Coroutines.WaitForTime (3f);
        }
    }

    void Shoot (float angle)
    {
        var bullet = Instantiate(_bulletPrefab) as MagicOrbBullet;
        bullet.Fire (new Vector2 (Mathf.Cos (angle), Mathf.Sin (angle)), new Vector2 (transform.position.x, -transform.position.y + 0.5f));

        bullets.Add (bullet);

        Services.AudioManager.PlayOneShot (_shootBulletSounds, AudioManager.AudioLayer.World);
    }

    #region IRoomObjectTransitions implementation
    public void EnterTransitionBegin ()
    { }

    public void EnterTransitionTick (float f)
    { }

    public void EnterTransitionEnd ()
    { }

    public void PreExitBegin ()
    { }

    public void PreExitTick (float f)
    { }

    public void PreExitEnd ()
    { }

    public void ExitTransitionBegin ()
    {
        Destroy();
    }

    public void ExitTransitionTick (float f)
    { }

    public void ExitTransitionEnd ()
    { }
    #endregion
}
