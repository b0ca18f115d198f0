/// <summary>
/// The game's top-level mode: menu, local play or load, joining, or replay.
/// </summary>
public enum GameState
{
    MainMenu,
    Local,
    LocalLoad,
    Join,
    PlayReplay,
}
