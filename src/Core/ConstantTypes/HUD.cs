using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>
    /// Layout of the HUD (serialized on it): local offsets and scales of the health paper, its four hearts
    /// and the coin counter; the coin's jump and timing.
    /// </summary>
    [Serializable]
    public class HUD {
        public Vector2 PaperOffset16By9 = new Vector2(-5.6f, 3.1f);
        public Vector2 PaperScale = Vector2.one;
        // The hearts and the coin counter's sprites are children of their paper.
        public Vector2[] HeartOffsets = {
            new Vector2(-0.3f, 0.3f), new Vector2(0.3f, 0.3f), new Vector2(-0.3f, -0.3f), new Vector2(0.3f, -0.3f)
        };
        public Vector2[] HeartScales = { Vector2.one, Vector2.one, Vector2.one, Vector2.one };
        public Vector2 CoinPaperOffset16By9 = new Vector2(5.6f, 3.2f);
        public Vector2 CoinPaperScale = Vector2.one;
        public Vector2 CoinOffset = new Vector2(5.0f, 3.2f);
        public Vector2 CoinScale = new Vector2(0.5f, 0.5f);
        public Vector2 CoinCoinOffset = new Vector2(-0.5f, 0f);
        public Vector2 CoinCoinScale = Vector2.one;
        public Vector2 CoinNumberOffset1 = new Vector2(-0.1f, 0f);
        public Vector2 CoinNumberOffset2 = new Vector2(0.2f, 0f);
        public Vector2 CoinNumberOffset3 = new Vector2(0.5f, 0f);
        public Vector2 CoinNumberScale1 = Vector2.one;
        public Vector2 CoinNumberScale2 = Vector2.one;
        public Vector2 CoinNumberScale3 = Vector2.one;
        // Height of the coin's jump when a coin arrives, and how fast it falls back (units per second).
        public float CoinCoinJump = 0.25f;
        public float CoinCoinFall = 2f;
        // The z a flying coin ends at (in front of the world), and its flight time in seconds.
        public float CoinDepth = 98f;
        public float CoinTime = 1f;
        public float CoinIncrementDelay = 0.05f;

        public Vector2 GetHeartOffset(int heart) {
            return HeartOffsets[heart];
        }

        public Vector2 GetHeartScale(int heart) {
            return HeartScales[heart];
        }
    }
}
