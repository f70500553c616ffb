using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>
    /// Layout of the HUD (serialized on it): local offsets and scales of the health paper, its four hearts
    /// and the coin counter; the coin's jump and timing.
    /// </summary>
    [Serializable]
    public class HUD {
        public Vector2 PaperOffset16By9 = new Vector2(0f, 0.39f);
        public Vector2 PaperScale = new Vector2(0.9f, 0.18f);
        // The hearts and the coin counter's sprites are children of their paper.
        public Vector2[] HeartOffsets = {
            new Vector2(-0.4f, 0.25f), new Vector2(-0.3f, 0.25f), new Vector2(-0.4f, -0.25f), new Vector2(-0.3f, -0.25f)
        };
        public Vector2[] HeartScales = { new Vector2(0.08f, 0.4f), new Vector2(0.08f, 0.4f), new Vector2(0.08f, 0.4f), new Vector2(0.08f, 0.4f) };
        public Vector2 CoinPaperOffset16By9 = new Vector2(0.7f, 0.25f);
        public Vector2 CoinPaperScale = new Vector2(0.3f, 0.1f);
        public Vector2 CoinOffset = new Vector2(5.0f, 3.2f);
        public Vector2 CoinScale = new Vector2(0.5f, 0.5f);
        public Vector2 CoinCoinOffset = new Vector2(-0.33f, 0f);
        public Vector2 CoinCoinScale = new Vector2(0.27f, 0.8f);
        public Vector2 CoinNumberOffset1 = new Vector2(-0.05f, 0f);
        public Vector2 CoinNumberOffset2 = new Vector2(0.15f, 0f);
        public Vector2 CoinNumberOffset3 = new Vector2(0.35f, 0f);
        public Vector2 CoinNumberScale1 = new Vector2(0.2f, 0.8f);
        public Vector2 CoinNumberScale2 = new Vector2(0.2f, 0.8f);
        public Vector2 CoinNumberScale3 = new Vector2(0.2f, 0.8f);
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
