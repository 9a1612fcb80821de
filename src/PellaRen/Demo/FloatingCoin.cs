/*
 * Spins the object about its local up axis at rotationSpeed degrees per second, while bobbing it
 * along world Y around its Start position by floatHeight at floatSpeed radians per second.
 */
using UnityEngine;

namespace PellaRen.Demo
{
    public class FloatingCoin : MonoBehaviour
    {
        public float rotationSpeed = 100f;
        public float floatSpeed = 0.5f;
        public float floatHeight = 0.5f;
        private Vector3 startPosition;

        void Start()
        {
            startPosition = transform.position;
        }

        void Update()
        {
            transform.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
            Vector3 newPosition = startPosition + new Vector3(0f, Mathf.Sin(Time.time * floatSpeed) * floatHeight, 0f);
            transform.position = newPosition;
        }
    }
}
