/// <summary>
/// Names the Left, Right and Scroll buttons, numbered 0, 1 and 2.
/// </summary>
public enum SCInputButton
{
    Left,
    Right,
    Scroll,
}
