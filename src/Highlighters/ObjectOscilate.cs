/*
 * Slides the object's local X back and forth between minX and maxX, taking 1/speed seconds per
 * leg, while keeping local Y and Z.
 */
using UnityEngine;

namespace Highlighters
{
    public class ObjectOscilate : MonoBehaviour
    {
        public float speed = 1f;

        public float minX;
        public float maxX;

        void Update()
        {
            float t = Mathf.PingPong(Time.time * speed, 1f);

            float x = Mathf.Lerp(minX, maxX, t);
            transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);

        }
    }
}
