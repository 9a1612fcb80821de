/*
 * Per-target screen-space values bundled for mosaic rendering: viewport bounds, pixel half-size,
 * rotation, eye depth, pixel size, shape and depth-test options.
 */
using UnityEngine;

public struct MosaicScreenData
{
    public Vector2 viewportCenter;
    public Vector2 viewportHalfSize;
    public Vector2 viewportMin;
    public Vector2 viewportMax;
    public Vector2 screenHalfSizePixels;
    public float rotationRadians;
    public float eyeDepth;
    public float pixelSize;
    public MosaicTarget.MosaicShape shape;
    public bool ignoreDepthOcclusion;
    public float depthBias;
}
