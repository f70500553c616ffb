using System;
using UnityEngine;

namespace Core.ConstantTypes {
    /// <summary>Placement of one tree version: offsets in tiles from its tile, sprite scale and body collider.</summary>
    [Serializable]
    public class Tree {
        public Vector2 MainOffset;
        public Vector3 Scaling = Vector3.one;
        public Vector3 GraphicalOffset;
        public Vector3 ColliderOffset;
        public Vector2 ColliderSize = Vector2.one;
    }
}
