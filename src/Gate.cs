/*
 * A gate that blocks passage until its trigger group reports every trigger activated, then plays a
 * disappear sound, animates open and stops colliding. While it is closed, melee weapon hits send
 * sparkles toward whatever still holds it shut: the group's trigger objects for trigger gates, or
 * living room enemies for monster gates. The collider, and the gate's place in the group's
 * PortalObjects, last from the end of the enter transition to the start of pre-exit.
 */
using System.Collections;
using UnityEngine;
using Core;
using Utility = Core.Utility;
using Coroutines;
using World.Settings;
using World.Interfaces;

public class Gate : PrefabListItem, IRoomObjectTransitions, IGate
{
	[SerializeField] private Core.Collision.RectCollider _bodyCollider;
	[SerializeField] private AudioSource _redDisappear;
	[SerializeField] private AudioSource _grayDisappear;
	[SerializeField] private AudioSource[] _hitByStickSounds;
	[SerializeField] private AudioSource[] _hitBySwordSounds;

	public override World.ObjectType Type { get { return World.ObjectType.Gate; } }
	public Transform Transform { get { return transform; } }
	public ITriggerGroup TriggerGroup { get; set; }
	public World.DoorType DoorType { get; set; }

	private SpriteAnimation sprite;
    private ICoroutineID sparklesCooldown;

	private bool isMonster { get { return DoorType == World.DoorType.Monsters; } }
	public bool IsOpen { get; private set; }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		transform.Set2DPositionAutoDepth(tilePosition);

		sprite = Services.AnimationManager.CreateAnimation("Gate", transform);
		sprite.Play(isMonster ? "MonsterClosed" : "Closed");
	
		TriggerGroup.AllTriggersActivated += Unlock;
        _bodyCollider.CollisionCallback += OnCollision;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		sprite.Destroy();
        _bodyCollider.CollisionCallback -= OnCollision;
		TriggerGroup.AllTriggersActivated -= Unlock;
	}

	public void EnterTransitionBegin()
	{

	}

	public void EnterTransitionTick(float f)
	{

	}

	public void EnterTransitionEnd()
	{
		_bodyCollider.Register();
		TriggerGroup.PortalObjects.Add(gameObject);
	}

	public void PreExitBegin()
	{
		TriggerGroup.PortalObjects.Remove(gameObject);
		_bodyCollider.Unregister();
	}

	public void PreExitTick(float f)
	{
		
	}

	public void PreExitEnd()
	{
		
	}

	public void ExitTransitionBegin()
	{

	}

	public void ExitTransitionTick(float f)
	{

	}

	public void ExitTransitionEnd()
	{

	}

	private void Unlock(ITriggerGroup triggerGroup)
	{
		Services.AudioManager.PlayOneShot(isMonster ? _redDisappear : _grayDisappear, transform.position, AudioManager.AudioLayer.World, 0f, "gate", 0.25f);
		Services.CoroutineManager.StartCoroutine(UnlockAnimation());
		// IsOpen flips at once, before the animation, so hits during the 0.25 s delay and the
		// opening animation no longer spawn sparkles.
		IsOpen = true;

		if (DoorType == World.DoorType.Triggers)
			Services.SparkleManager.TriggerUnlocked(triggerGroup);
	}

	private IEnumerator UnlockAnimation()
	{
		yield return Utility.Coroutines.WaitForTime(0.25f);

        sprite.Play(isMonster ? "MonsterOpen" : "Open");

		while (sprite.IsDone == false)
			yield return null;

        // The collider is dropped only after the open animation finishes, so the gate keeps
        // blocking until it is visually open.
        _bodyCollider.Unregister();
		Position2D.SetDepth(transform, Constants.DepthOrder.Gates);
	}

	private void OnCollision(Core.Collision.RectCollider self, Core.Collision.RectCollider other)
	{
		// sparklesCooldown stays non-null for 0.35 s after a hit, so repeated collisions in that
		// window do nothing.
		if (sparklesCooldown == null && IsOpen == false)
		{
			var weapon = other.Tag as MeleeWeapon;

			if (weapon != null)
			{
				if (DoorType == World.DoorType.Triggers)
				{
					foreach (var trigger in TriggerGroup.TriggerObjects)
					{
						// Sparkles start from a point offset by (0.5, -0.5) from the gate's
						// transform position.
						Services.SparkleManager.CreateSingle(transform.position + new Vector3(0.5f, -0.5f), trigger.SparklePosition, false);
					}
				}
				else if (DoorType == World.DoorType.Monsters)
				{
					foreach (var enemy in (Services.World.ActiveRoom as Room).Enemies)
					{
						if (enemy.IsAlive)
						{
							Services.SparkleManager.CreateSingle(transform.position + new Vector3(0.5f, -0.5f), enemy, true);
						}
					}
				}

				// Only Stick and FireSword have hit sounds; other melee weapons still spawn
				// sparkles but play nothing.
				if (weapon is Stick)
					Services.AudioManager.PlayOneShot(_hitByStickSounds, transform.position);
				else if (weapon is FireSword)
					Services.AudioManager.PlayOneShot(_hitBySwordSounds, transform.position);
			}

            // The cooldown starts for any collision while the gate is closed, including ones whose
            // Tag is not a MeleeWeapon.
            sparklesCooldown = Services.CoroutineManager.StartCoroutine(Cooldown());
		}
	}

    private IEnumerator Cooldown()
    {
        yield return Utility.Coroutines.WaitForTime(0.35f);
        sparklesCooldown = null;
    }
}
