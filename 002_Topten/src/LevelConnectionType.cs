/// <summary>
/// Declares no members, so without a cast its only value is the default 0.
/// </summary>
public enum LevelConnectionType
{
}
