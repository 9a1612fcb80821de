/*
 * Bobs the object up and down along world Y around its Start position, by a sine of amplitude size
 * at frequency radians per second.
 */
using UnityEngine;

namespace Highlighters
{
    public class FloatingObject : MonoBehaviour
    {
        public float amplitude = 0.5f;
        public float frequency = 1f;
        private Vector3 startPos;

        void Start()
        {
            startPos = transform.position;
        }

        void Update()
        {
            float yOffset = amplitude * Mathf.Sin(Time.time * frequency);
            transform.position = startPos + new Vector3(0, yOffset, 0);
        }
    }
}
