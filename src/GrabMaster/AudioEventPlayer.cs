using UnityEngine;

namespace GrabMaster
{
    /// <summary>
    /// 클립 기반의 정밀한 음향 제어를 담당하는 독립형 재생기.
    /// AudioClipSettings 에셋이 클립, 볼륨, 피치 범위를 모두 보유한다.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioEventPlayer : MonoBehaviour
    {
        // 전용 AudioSource - RequireComponent로 같은 오브젝트에 보장됨
        private AudioSource source;

        private void Awake()
        {
            source = GetComponent<AudioSource>();
        }

        /// <summary>
        /// AudioClipSettings에 정의된 볼륨으로 단발 재생.
        /// settings가 null이거나 clip이 없으면 조용히 종료.
        /// </summary>
        public void PlayClip(AudioClipSettings settings)
        {
            // Source stays null until Awake runs, so calls made before then are ignored instead of
            // throwing.
            if (settings == null || settings.clip == null || source == null) return;
            PlayInternal(settings, 1f);
        }

        /// <summary>
        /// 에셋 볼륨에 volumeScale(0~1)을 곱해 최종 볼륨을 계산한 뒤 재생.
        /// </summary>
        public void PlayClip(AudioClipSettings settings, float volumeScale)
        {
            if (settings == null || settings.clip == null || source == null) return;
            // Out-of-range scales are clamped: 1.5 plays at full asset volume, and a negative
            // scale plays silently.
            PlayInternal(settings, Mathf.Clamp01(volumeScale));
        }

        // 피치 계산 후 PlayOneShot 실행 - 두 오버로드가 중복 로직을 공유하기 위한 내부 헬퍼
        private void PlayInternal(AudioClipSettings settings, float finalScale)
        {
            // 피치를 source에 먼저 반영 - PlayOneShot은 source.pitch로 재생됨
            float finalPitch = settings.pitch * Random.Range(
                settings.randomPitchRange.x, settings.randomPitchRange.y);
            // Pitch stays on the source after this call; pitch 1 with range (0.9, 1.1) gives 0.9
            // to 1.1.
            source.pitch = finalPitch;

            // 에셋 볼륨 × 볼륨 스케일로 최종 볼륨 결정
            source.PlayOneShot(settings.clip, settings.volume * finalScale);
        }
    }
}
