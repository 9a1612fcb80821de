/*
 * Tags an object with the socket type ObjectSocket compares before snapping.
 */
using UnityEngine;

namespace GrabMaster
{
    public class SocketableItem : MonoBehaviour
    {
        [Tooltip("Which socket type this item fits into")]
        public SocketType type;
    }
}
