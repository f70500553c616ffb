using System;

namespace Core.ConstantTypes {
    /// <summary>Data of the player's animator: sprite offsets while using each tool, and the run frames that kick up dust.</summary>
    [Serializable]
    public class PlayerAnimator {
        public DirectionalOffset StickAnimationOffset = new DirectionalOffset();
        public DirectionalOffset FireSwordAnimationOffset = new DirectionalOffset();
        public DirectionalOffset IceWandAnimationOffset = new DirectionalOffset();
        public DirectionalOffset TeleportTargetAnimationOffset = new DirectionalOffset();
        public DirectionalOffset TeleportTrapperAnimationOffset = new DirectionalOffset();
        public int[] RunDustFramesRight = new int[0];
        public int[] RunDustFramesUp = new int[0];
        public int[] RunDustFramesLeft = new int[0];
        public int[] RunDustFramesDown = new int[0];
    }
}
