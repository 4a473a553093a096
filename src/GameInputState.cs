/// <summary>
/// Phase of a button in one frame: none, down, held, up.
/// </summary>
public enum GameInputState
{
    none,
    down,
    held,
    up
}
