// Stand-in for Unity's Animator; not Unity. No clips play: it keeps the parameters the scripts set
// and read, and a trigger stays set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand, LeftFoot, RightFoot, LastBone }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>The parameters set so far, typed by their value (a trigger counts as a bool).</summary>
        public AnimatorControllerParameter[] parameters => values
            .Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value is float ? AnimatorControllerParameterType.Float : AnimatorControllerParameterType.Bool })
            .ToArray();
        /// <summary>No humanoid rig in the stand-in: an animator is never human, so it has no bones.</summary>
        public bool isHuman => false;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetTrigger(string name) => values[name] = true;
    }

    public enum AnimatorControllerParameterType { Float = 1, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }
}
