/*
 * Capture stages in order; Captured is pinned to 100, so Released takes 101.
 */
using UnityEngine;

public enum CapturePhase
{
    None,
    Cinematic,
    QTE,
    Damage,
    Captured = 100,
    Released
}
