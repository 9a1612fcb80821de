/*
 * Empty MonoBehaviour: Start and Update have no bodies, so attaching it changes nothing.
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
