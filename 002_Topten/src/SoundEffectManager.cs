/*
 * Pools AudioSource objects for one-shot sound effects looked up by name. The constructor loads
 * every known clip up front. playOnce takes a pooled source or creates one, parents it under the
 * live-list object and plays it. doUpdate must be called regularly: it returns finished sources to
 * the free list, reparents them and deactivates them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public class SoundEffectManager
{
    List<AudioSource> freeList = new List<AudioSource>();
    List<AudioSource> liveList = new List<AudioSource>();
    Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>(); 

    public SoundEffectManager()
    {
        // Names are resource paths under Sound/, and the loop below registers footstep00 through
        // footstep09.
        gp("Back", -20);
        gp("Delete", -15);
        gp("Ping", -18);
        gp("PlacePipe", 0);
        for (int i = 0; i < 10; i++)
            gp("footstep0" + i, -25);
    }

    public void playOnce(string name, Vector3? position = null)
    {
        // An unregistered name throws KeyNotFoundException before any source is taken.
        var se = this.soundEffects[name];
        AudioSource audioSource = null;
        if (this.freeList.Count > 0)
        {
            // Taking the last element makes the removal O(1).
            audioSource = this.freeList[this.freeList.Count - 1];
            this.freeList.RemoveAt(this.freeList.Count - 1);
        }
        else
        {
            var newObject = new GameObject("AudioSource");
            audioSource = newObject.AddComponent<AudioSource>();
        }

        this.liveList.Add(audioSource);

        audioSource.gameObject.SetActive(true);
        audioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        // With a position the source is fully 3D. Without one, spatialBlend 0 makes it 2D, so the
        // zero position does not affect loudness.
        if (position.HasValue)
        {
            audioSource.gameObject.transform.position = position.Value;
            audioSource.spatialBlend = 1f;
        }
        else
        {
            audioSource.gameObject.transform.position = Vector3.zero;
            audioSource.spatialBlend = 0f;
        }
        se.play(audioSource);
    }

    public void doUpdate()
    {
        int i = 0;
        while (i < this.liveList.Count)
        {
            if (this.liveList[i].isPlaying)
            {
                // i advances only past a playing source; after RemoveAt the next source slides
                // into index i and is checked next.
                ++i;
                continue;
            }
            else
            {
                var removedValue = this.liveList[i];
                this.liveList.RemoveAt(i);
                this.freeList.Add(removedValue);
                removedValue.transform.parent = PiperMain.p.game.freeListObject.transform;
                removedValue.gameObject.SetActive(false);
            }
        }
    }

    void gp(string name, float volumeAdjustDb)
    {
        this.soundEffects[name] = SoundEffect.load(name, volumeAdjustDb);
    }
}
