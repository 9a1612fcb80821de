/*
 * Groups a callback type with an interface that sets material properties by integer name ID,
 * overloaded per value type.
 */
using UnityEngine;

namespace VLB
{
    public static class MaterialModifier
    {
        public delegate void Callback(Interface owner);

        public interface Interface
        {
            void SetMaterialProp(int nameID, float value);
            void SetMaterialProp(int nameID, Vector4 value);
            void SetMaterialProp(int nameID, Color value);
            void SetMaterialProp(int nameID, Matrix4x4 value);
            void SetMaterialProp(int nameID, Texture value);
        }
    }
}
