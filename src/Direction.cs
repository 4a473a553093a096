/// <summary>
/// Bit flags, so directions combine; for example, North | East = 5.
/// </summary>
[System.Flags]
public enum Direction
{
    None = 0,
    North = 1,
    South = 2,
    East = 4,
    West = 8
}
