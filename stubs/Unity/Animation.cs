// Stand-in for Unity's Animator; not Unity. No clips play: it keeps the parameters the scripts set
// and read, and a trigger stays set until it is reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand, LeftFoot, RightFoot, LastBone }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        /// <summary>No humanoid rig in the stand-in: an animator is never human, so it has no bones.</summary>
        public bool isHuman => false;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void Play(string stateName) => parameters["__state"] = stateName;
        public void Play(string stateName, int layer, float normalizedTime = 0f) => Play(stateName);
        public void CrossFade(string stateName, float duration) => Play(stateName);
        public void Rebind() => parameters.Clear();
    }

    public class Avatar : Object { }
}
