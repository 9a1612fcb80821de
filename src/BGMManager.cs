/*
 * Plays one of two looping clips on a single AudioSource, reached through the static Instance that
 * Awake sets. Awake also falls back to an AudioSource on the same object. Both public calls go
 * through Switch, which leaves a clip alone if it is already playing; otherwise it swaps the clip,
 * turns looping on and starts playback.
 */
using UnityEngine;

/// <summary>
/// 通常BGMと追跡BGMを1つのAudioSourceで切り替える。
/// 敵の発見で追跡BGM、巡回復帰や安全地帯で通常BGMに戻す。
/// </summary>
public class BGMManager : MonoBehaviour
{
    public static BGMManager Instance { get; private set; }

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip normalBGM;
    [SerializeField] private AudioClip chaseBGM;

    private void Awake()
    {
        Instance = this;
        if (audioSource == null) audioSource = GetComponent<AudioSource>();
    }

    public void PlayChaseBGM()
    {
        Switch(chaseBGM);
    }

    public void PlayNormalBGM()
    {
        Switch(normalBGM);
    }

    private void Switch(AudioClip clip)
    {
        // 同じ曲が鳴っている間は頭から鳴らし直さない
        if (audioSource.clip == clip && audioSource.isPlaying) return;

        audioSource.clip = clip;
        audioSource.loop = true;
        audioSource.Play();
        Debug.Log($"[BGMManager] Play {(clip != null ? clip.name : "null")}");
    }
}
