namespace Core {
    /// <summary>
    /// The four facings, in the order of the game's direction tables (Right, Up, Left, Down = 0..3;
    /// Up is North, toward smaller y). The compass and upper-case names are aliases. ToString gives
    /// the first name of a value, so animation names are built as "WalkRight", "FrozenUp".
    /// </summary>
    public enum Direction {
        Right,
        Up,
        Left,
        Down,
        Count,
        NorthWest,
        None = -1,

        East = Right,
        North = Up,
        West = Left,
        South = Down,

        RIGHT = Right,
        UP = Up,
        LEFT = Left,
        DOWN = Down,
        COUNT = Count,
    }
}
