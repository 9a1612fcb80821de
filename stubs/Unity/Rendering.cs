// Stand-in for Unity's rendering components (cameras, lights, renderers, materials); not Unity.
// Nothing is drawn: they keep what the scripts set, and the camera does its projections.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;
        /// <summary>World to camera space; camera space looks down -Z, as in Unity.</summary>
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f))
            * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(transform.rotation), Vector3.one)
            * Matrix4x4.TRS(-transform.position, Quaternion.identity, Vector3.one);

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Ray ViewportPointToRay(Vector3 p)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((p.x * 2f - 1f) * h * aspect, (p.y * 2f - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>x and y in 0..1 across the view, z the distance in front of the camera (negative behind).</summary>
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            if (orthographic)
                return new Vector3(local.x / (orthographicSize * aspect) * 0.5f + 0.5f, local.y / orthographicSize * 0.5f + 0.5f, local.z);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(local.x / (z * h * aspect) * 0.5f + 0.5f, local.y / (z * h) * 0.5f + 0.5f, local.z);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)] public sealed class ImageEffectAllowedInSceneView : System.Attribute { }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Nothing is emitted.</summary>
    public sealed class ParticleSystem : Component
    {
        public void Play() { }
    }

    /// <summary>Scene-view drawing; nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
