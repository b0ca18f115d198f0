/*
 * Plays background music and a looping ambient track on two AudioSources created at construction.
 * setState switches between stopped, a first track started partway in, and a playing mode in which
 * doUpdate, called each frame, waits a random 60 to 179 seconds after a track ends before starting
 * a random one. doUpdate also recomputes both volumes every frame from the stored per-track dB and
 * the user's music setting, and lowers the ambient track while music plays.
 */
using System.Diagnostics;
using UnityEngine;

public class MusicManager
{
    private SoundEffect[] tracks;
    private SoundEffect ambientTrack;
    private AudioSource musicAudioSource;
    private AudioSource ambientAudioSource;
    private MusicState currentState = MusicState.Stopped;

    private Stopwatch stopwatch = new Stopwatch();
    /// <summary>
    /// Stopwatch time after which the next random track may start; -1 means no start is scheduled.
    /// </summary>
    private long nextStartTimeMs = -1;

    private float volumeAdjustDb = 0f;
    private float currentTrackBaseDb = 0f;  // per-track dB used when last started

    public MusicManager()
    {
        tracks = new SoundEffect[]
        {
            SoundEffect.load("Music/MyVeryOwnDeadShip", -7f),
            SoundEffect.load("Music/Factory", -7f),
            SoundEffect.load("Music/ObservingTheStar", -10f),
            SoundEffect.load("Music/Searching", -11f),
        };
        ambientTrack = SoundEffect.load("Music/ambiance", 0f);

        ambientAudioSource = new GameObject("AmbientAudioSource").AddComponent<AudioSource>();
        ambientAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        ambientAudioSource.loop = true;
        ambientTrack.play(ambientAudioSource, 0f);

        musicAudioSource = new GameObject("MusicAudioSource").AddComponent<AudioSource>();
        musicAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;

        stopwatch.Start();
        SetMusicVolume(PiperMain.p.settings.musicVolume);
    }

    // linear 0–1 from settings; converts to dB and the existing pipeline scales per-track
    public void SetMusicVolume(float linear) =>
        volumeAdjustDb = linear <= 0.001f ? -80f : SoundEffect.linearToDecibel(linear);

    public void doUpdate()
    {
        // Once the first track finishes, control passes to the random-track cycle.
        if (currentState == MusicState.PlayFirstTrack && !musicAudioSource.isPlaying)
            setState(MusicState.Playing);

        if (currentState == MusicState.Playing)
            updatePlayingState();

        // Apply live-adjustable offsets each frame so settings changes take effect immediately
        if (musicAudioSource.isPlaying)
        {
            float totalDb = currentTrackBaseDb + volumeAdjustDb;
            // At or below -60 dB the source is muted outright.
            musicAudioSource.volume = totalDb > -60f ? SoundEffect.decibelToLinear(totalDb) : 0f;
        }

        float ambientBase = volumeAdjustDb > -60f ? SoundEffect.decibelToLinear(volumeAdjustDb) : 0f;
        // Ambient volume follows the music setting too: with no music playing it sits at its own
        // level, and while music plays it drops by a further 10 dB.
        ambientAudioSource.volume = SoundEffect.decibelToLinear((musicAudioSource.isPlaying ? -10f : 0f) + ambientTrack.volumeAdjustDb) * ambientBase;
    }

    private void updatePlayingState()
    {
        if (musicAudioSource.isPlaying) return;
        if (nextStartTimeMs == -1)
            nextStartTimeMs = stopwatch.ElapsedMilliseconds + 1000 * Random.Range(60, 180);

        if (stopwatch.ElapsedMilliseconds > nextStartTimeMs)
        {
            int index = Random.Range(0, tracks.Length);
            currentTrackBaseDb = tracks[index].volumeAdjustDb;
            tracks[index].play(musicAudioSource, volumeAdjustDb);
            // Clearing the schedule lets the next silence pick a fresh wait.
            nextStartTimeMs = -1;
        }
    }

    public void setState(MusicState state)
    {
        // Requesting the current state again does nothing, so PlayFirstTrack does not restart a
        // first track that is already playing.
        if (state == currentState) return;

        currentState = state;

        switch (state)
        {
            case MusicState.Stopped:
                musicAudioSource.Stop();
                break;
            case MusicState.PlayFirstTrack:
                musicAudioSource.Stop();
                currentTrackBaseDb = tracks[0].volumeAdjustDb;
                tracks[0].play(musicAudioSource, volumeAdjustDb);
                // Track 0 begins 4.72 seconds in rather than from its start.
                musicAudioSource.time = 4.72f;
                break;
            case MusicState.Playing:
                // Called at once so the wait before the first random track is scheduled on entry.
                updatePlayingState();
                break;
        }
    }
}
