/// <summary>
/// Music playback state, which can be stopped, starting the first track, or playing.
/// </summary>
public enum MusicState
{
    Stopped,
    PlayFirstTrack,
    Playing,
}
