// Stand-in for Unity's audio; not Unity. Nothing is heard: a source keeps its clip and settings,
// isPlaying is true after Play until Stop or the clip's length has passed (a looping one plays on),
// and every one-shot is recorded.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        private float startedAt = -1f;
        /// <summary>Clips played with PlayOneShot on this source, with their volume scale; the stand-in's record of what was heard.</summary>
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        public bool isPlaying =>
            startedAt >= 0f && clip != null && enabled && gameObject.activeInHierarchy
            && (loop || Time.time - startedAt < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play() => startedAt = Time.time;
        public void Stop() => startedAt = -1f;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShots.Add((clip, volumeScale)); }

        /// <summary>Clips played at a point, with their position and volume; the stand-in's record.</summary>
        public static readonly List<(AudioClip clip, Vector3 position, float volume)> playedAtPoint = new List<(AudioClip, Vector3, float)>();
        static AudioSource() { Engine.ResetStatics += playedAtPoint.Clear; }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip != null) playedAtPoint.Add((clip, position, volume));
        }
    }
}
