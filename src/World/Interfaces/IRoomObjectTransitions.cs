namespace World.Interfaces
{
	/// <summary>What a room relays to its objects while it is entered and left.</summary>
	public interface IRoomObjectTransitions
	{
		void EnterTransitionBegin();
		void EnterTransitionTick(float f);
		void EnterTransitionEnd();
		void PreExitBegin();
		void PreExitTick(float f);
		void PreExitEnd();
		void ExitTransitionBegin();
		void ExitTransitionTick(float f);
		void ExitTransitionEnd();
	}
}
