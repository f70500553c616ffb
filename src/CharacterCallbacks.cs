/*
 * Delegate signatures only: all take no arguments except TakeDamageCallback, and only
 * BurnedCallback returns a value, a bool, to whoever raises it.
 */
using UnityEngine;

// The events a Character raises.
public delegate void DeathCallback();
public delegate void TakeDamageCallback(int damage, Vector2 force, DamageType type);
public delegate void KnockbackStartCallback();
public delegate void KnockbackEndCallback();
public delegate void InvincibleStartCallback();
public delegate void InvincibleEndCallback();
public delegate void TeleportCallback();
public delegate bool BurnedCallback();
