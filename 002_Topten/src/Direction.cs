/// <summary>
/// Four directions on a grid, plus All for every direction at once.
/// </summary>
public enum Direction
{
    Up,
    Down,
    Left,
    Right,
    All,
}
