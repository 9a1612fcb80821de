// Stand-in for the Cinemachine package (virtual cameras); not the package. Nothing is rendered:
// the cameras keep what the scripts set, such as their priority.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int Priority { get; set; } = 10;
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase { }
}
