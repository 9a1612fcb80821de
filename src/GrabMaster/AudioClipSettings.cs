/*
 * Holds an audio clip together with a volume, a pitch and a pitch range vector that the Inspector
 * can set.
 */
using UnityEngine;

namespace GrabMaster
{
    [System.Serializable]
    public class AudioClipSettings
    {
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 1f;
        public float pitch = 1f;
        public Vector2 randomPitchRange = new Vector2(1f, 1f);
    }
}
