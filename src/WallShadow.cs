using UnityEngine;
using Core;

/// <summary>
/// Creates a "Decoration" animation at Start, freezes it on the serialized frame, and places it at
/// shadow depth.
/// </summary>
public class WallShadow : MonoBehaviour
{
	[SerializeField] private int _frame;
	SpriteAnimation spriteAnimation;
	
	// Use this for initialization
	void Start()
	{
		spriteAnimation = Services.AnimationManager.CreateAnimation("Decoration", transform);
		spriteAnimation.PlaySingleFrame("Decoration", _frame);
		Position2D.SetDepth(transform, Constants.DepthOrder.Shadow);
	}
}
