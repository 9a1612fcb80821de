/*
 * Plays an impact clip when this rigidbody hits something fast enough, scaling volume with
 * collision speed and optionally filtering by the other object's layer.
 */
using UnityEngine;

namespace GrabMaster
{
    [RequireComponent(typeof(Rigidbody), typeof(Collider))]
    public class ImpactSound : MonoBehaviour
    {
        [Header("Impact Audio")]
        [SerializeField] AudioEventPlayer audioPlayer;
        [SerializeField] AudioClipSettings impactClip;

        [SerializeField, Tooltip("Only play on these layers, unless IgnoreMask is on")]
        LayerMask surfaceLayers;
        [Header("Threshold & Layer Mask")]
        [SerializeField] float minImpactSpeed = 1.5f;

        [Header("Options")]
        [SerializeField, Tooltip("When ON, skip the layer‐mask check and play on every collision")]
        bool ignoreLayerMask = false;


        void OnCollisionEnter(Collision collision)
        {
            // 1) speed must be enough
            float speed = collision.relativeVelocity.magnitude;
            // Relative velocity covers both bodies' motion, so a still object struck by a moving
            // one also counts.
            if (speed < minImpactSpeed) return;

            // 2) layer‐mask check (unless ignoring)
            if (!ignoreLayerMask)
            {
                // A layer index becomes its mask bit, e.g. layer 8 gives 256.
                int layerBit = 1 << collision.gameObject.layer;
                if ((surfaceLayers.value & layerBit) == 0)
                    return;
            }
            // Maps speed to a clamped 0..1: with the default 1.5, an impact at 5.75 gives 0.5 and
            // 10 or more gives full volume.
            float volume = Mathf.InverseLerp(minImpactSpeed, 10f, speed);
            audioPlayer.PlayClip(impactClip, volume);
        }
    }
}
