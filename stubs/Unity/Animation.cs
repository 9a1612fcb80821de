// Stand-in for Unity's Animator; not Unity. No clips play: it keeps the parameters the scripts set
// and read, and a trigger stays set. A scene gives it its controller's parameters and its humanoid
// avatar's bones through the host, as a scene file sets any other serialized value.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand, LeftFoot, RightFoot, LastBone }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private AnimatorControllerParameter[] controllerParameters = new AnimatorControllerParameter[0];
        /// <summary>The transform of each bone of a humanoid avatar; without an avatar it is not human.</summary>
        private Dictionary<HumanBodyBones, Transform> humanBones;

        /// <summary>The parameters its controller declares, with their types.</summary>
        public AnimatorControllerParameter[] parameters => controllerParameters;
        public bool isHuman => humanBones != null;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) =>
            humanBones != null && humanBones.TryGetValue(humanBoneId, out Transform bone) ? bone : null;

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
