/// <summary>What a collider tagged Torch holds as its Tag: a stick held to it catches fire while it burns.</summary>
public interface Torch
{
	bool IsBurning { get; }
}
