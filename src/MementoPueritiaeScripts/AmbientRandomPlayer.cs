/*
 * Plays random sequences of ambient clips through the AudioSource on the same object, one clip at
 * a time, with randomized volume and pitch and either a stereo pan or a local position offset.
 * StartPlaying launches the PlayAmbientSequence coroutine, which asks PickRandomClips for each
 * batch. playRoutine is the one handle shared by StartPlaying, StopPlaying and the enable/disable
 * hooks, and it keeps more than one sequence from running at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class AmbientRandomPlayer : MonoBehaviour
    {
        public List<AudioClip> audioClips = new List<AudioClip>();
        public int clipsPerSequence = 3;
        public float baseInterval = 5f;
        public float randomIntervalRange = 2f;
        public float baseVolume = 1f;
        public float volumeVariance = 0.1f;
        public float basePitch = 1f;
        public float pitchVariance = 0.1f;
        public bool allowRepeats = false;
        public bool enableSpatialRandomization = true;
        public float spatialIntensity = 0.5f; // Overall strength
        public float stereoPanRange = 0.3f; // Used for 2D sounds
        public float spatialRadius = 2f; // Used for 3D sounds
        public bool playOnStart = true;
        public bool loopSequence = true;

        private AudioSource source;
        private Coroutine playRoutine;
        /// <summary>
        /// Captured once in Awake. Every 3D offset is measured from it and each clip restores it,
        /// so the sound jitters around this spot.
        /// </summary>
        private Vector3 originalPosition;
        private bool resumeOnEnable;

        void Awake()
        {
            source = GetComponent<AudioSource>();
            originalPosition = transform.localPosition;
        }

        void Start()
        {
            if (playOnStart)
                StartPlaying();
        }

        public void StartPlaying()
        {
            // The null check stops a second call from starting a parallel sequence. The handle is
            // cleared by StopPlaying or when a non-looping sequence ends.
            if (playRoutine == null)
                playRoutine = StartCoroutine(PlayAmbientSequence());
        }

        // Disabling the object ends the routine, so it is stopped here and started again when
        // the object is enabled.
        void OnDisable()
        {
            // Records whether a sequence was running before stopping it, so OnEnable resumes only
            // what was playing. On first enable this is still false, and Start does the starting.
            resumeOnEnable = playRoutine != null;
            StopPlaying();
        }

        void OnEnable()
        {
            if (resumeOnEnable)
                StartPlaying();
        }

        public void StopPlaying()
        {
            if (playRoutine != null)
            {
                StopCoroutine(playRoutine);
                playRoutine = null;
            }
        }

        IEnumerator PlayAmbientSequence()
        {
            do
            {
                List<AudioClip> toPlay = PickRandomClips();
                // With no clip that can play (none picked, or only missing ones) this waits one
                // frame and loops again, so the list is checked every frame while loopSequence is set.
                if (toPlay.TrueForAll(clip => clip == null))
                    yield return null;

                foreach (var clip in toPlay)
                {
                    if (clip == null) continue;

                    // With baseVolume 1 and variance 0.1 the draw is 0.9–1.1, clamped to 0.9–1.0.
                    // Pitch is clamped to 0.1–3.
                    source.volume = Mathf.Clamp(baseVolume + Random.Range(-volumeVariance, volumeVariance), 0f, 1f);
                    source.pitch = Mathf.Clamp(basePitch + Random.Range(-pitchVariance, pitchVariance), 0.1f, 3f);

                    if (enableSpatialRandomization)
                    {
                        // Any blend below fully 3D counts as 2D here. A pan range of 0.3 times
                        // intensity 0.5 gives a pan within ±0.15, while a 3D source moves up to 2
                        // × 0.5 = 1 unit from its origin.
                        if (source.spatialBlend < 1f) // 2D sound
                        {
                            source.panStereo = Random.Range(-stereoPanRange, stereoPanRange) * spatialIntensity;
                        }
                        else // 3D sound
                        {
                            Vector3 offset = Random.insideUnitSphere * spatialRadius * spatialIntensity;
                            transform.localPosition = originalPosition + offset;
                        }
                    }

                    source.clip = clip;
                    source.Play();

                    // Waits for the clip plus a gap: a 4 s clip with interval 5 and range 2 waits
                    // 7–11 s before the next clip.
                    float waitTime = clip.length + baseInterval + Random.Range(-randomIntervalRange, randomIntervalRange);
                    yield return new WaitForSeconds(waitTime);

                    // Reset position after playback
                    if (enableSpatialRandomization && source.spatialBlend >= 1f)
                    {
                        transform.localPosition = originalPosition;
                    }
                }
            } while (loopSequence);

            // Reached only when loopSequence is false. Clearing the handle lets StartPlaying run a
            // new sequence.
            playRoutine = null;
        }

        private List<AudioClip> PickRandomClips()
        {
            List<AudioClip> chosen = new List<AudioClip>();
            // With no source clips this returns an empty list, which the coroutine treats as
            // nothing to play.
            if (audioClips.Count == 0) return chosen;

            // Works on a copy, so removing picks when repeats are off leaves audioClips untouched.
            List<AudioClip> pool = new List<AudioClip>(audioClips);

            // Without repeats, picking stops at clipsPerSequence or the list size, whichever comes
            // first; 3 requested from 2 clips yields both once. With repeats the pool never
            // shrinks, so exactly clipsPerSequence picks are made.
            for (int i = 0; i < clipsPerSequence && (pool.Count > 0 || allowRepeats); i++)
            {
                // Integer Random.Range excludes the maximum, so index runs from 0 to Count−1.
                int index = Random.Range(0, pool.Count);
                chosen.Add(pool[index]);
                if (!allowRepeats)
                    pool.RemoveAt(index);
            }

            return chosen;
        }
    }
}
