// Stand-in for the Cinemachine package (virtual cameras); not the package. Nothing is rendered:
// the cameras keep what the scripts set, such as their priority.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int Priority { get; set; } = 10;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase { }

    /// <summary>Sits on the Unity camera; keeps the default blend the scripts set.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition { m_Time = 2f };
    }

    [System.Serializable]
    public struct CinemachineBlendDefinition
    {
        public float m_Time;
    }
}
