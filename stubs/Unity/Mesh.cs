// Stand-in for Unity's meshes (Mesh, MeshFilter, MeshCollider); not Unity. A mesh keeps the arrays
// the scripts set and its bounds; a MeshCollider is a collider whose bounds are its mesh's bounds.

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        private int[] tris = new int[0];

        /// <summary>Copies in and out, as Unity's arrays do.</summary>
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        /// <summary>Assigning triangles recalculates the bounds, as in Unity.</summary>
        public int[] triangles { get => (int[])tris.Clone(); set { tris = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get; set; }

        /// <summary>No shading here: nothing reads normals.</summary>
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }
}
