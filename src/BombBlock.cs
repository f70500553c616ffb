/*
 * A bombable block that blows up only once and may drop a heart.
 */
using Core;
using UnityEngine;
using World;
using World.Settings;

public class BombBlock : Block
{
    [SerializeField] Heart _heartPrefab;
    bool isAlive;

    [SerializeField]
    float _percentageOfHeartDrop = 50f;

    public BombBlock() : base()
    {
        isAlive = true;
    }

    public override ObjectType Type { get { return ObjectType.BombBlock; } }
    public override bool IsBombable { get { return true; } }

    /// <summary>
    /// isAlive stops repeat calls from running base.BlowUp or the heart roll again. With the
    /// default 50, a roll from 0 to 100 below 50 drops a heart offset half a unit from the block.
    /// </summary>
    public override void BlowUp()
    {
        if (isAlive)
        {
            base.BlowUp();
            isAlive = false;

            if (Random.Range(0f, 100f) < _percentageOfHeartDrop)
            {
                Heart heart = (Heart)Object.Instantiate(_heartPrefab);
                Vector3 offset = new Vector3(0.5f, -0.5f, 0);
                heart.Create(transform.position + offset, 1f);
            }
        }
    }
}
