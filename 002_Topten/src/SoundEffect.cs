/*
 * Pairs a loaded AudioClip with a fixed decibel offset and plays it through a caller-supplied
 * AudioSource. The stored and per-call offsets are added, then converted to Unity's linear volume.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public struct SoundEffect
{
    private AudioClip clip;
    public float volumeAdjustDb { get; private set; }

    public void play(AudioSource audioSource, float volumeAdjustDb = 0)
    {
        audioSource.clip = this.clip;
        float fullDbAdjust = this.volumeAdjustDb + volumeAdjustDb;
        // At or below -60 dB the source is muted outright. Above that the conversion applies, so
        // for example -20 dB gives 10^(-1) = 0.1.
        if (fullDbAdjust <= -60)
            audioSource.volume = 0;
        else
            audioSource.volume = decibelToLinear(fullDbAdjust);
        audioSource.Play();
    }

    public static SoundEffect load(string name, float volumeAdjustDb)
    {
        var clip = Resources.Load<AudioClip>("Sound/" + name);
        SUtil.ReleaseAssert(clip != null, "");
        return new SoundEffect{ 
            clip=clip, 
            volumeAdjustDb = volumeAdjustDb, 
        };
    }

    public static float linearToDecibel(float linear)
    {
        return 20f * MathF.Log10(linear);
    }
    public static float decibelToLinear(float decibel)
    {
        return MathF.Pow(10, decibel / 20f);
    }
}
