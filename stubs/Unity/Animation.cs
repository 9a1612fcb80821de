// Stand-in for Unity's Animator; not Unity. No clips play: it keeps the parameters the scripts set
// and read, and a trigger stays set until it is reset.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand, LeftFoot, RightFoot, LastBone }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>The parameters set so far, typed by their value (a trigger counts as a bool).</summary>
        public AnimatorControllerParameter[] parameters => values.Where(p => !(p.Value is string))
            .Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value is float ? AnimatorControllerParameterType.Float : p.Value is int ? AnimatorControllerParameterType.Int : AnimatorControllerParameterType.Bool })
            .ToArray();
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        /// <summary>No humanoid rig in the stand-in: an animator is never human, so it has no bones.</summary>
        public bool isHuman => false;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => values.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => values[name] = true;
        public void ResetTrigger(string name) => values[name] = false;
        public void Play(string stateName) => values["__state"] = stateName;
        public void Play(string stateName, int layer, float normalizedTime = 0f) => Play(stateName);
        public void CrossFade(string stateName, float duration) => Play(stateName);
        public void Rebind() => values.Clear();
    }

    public class Avatar : Object { }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }
}
