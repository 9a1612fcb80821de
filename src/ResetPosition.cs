/*
 * Records the position at Start and, checked every frame, snaps the object back once it is
 * distanceToReset or farther away from that point.
 */
using UnityEngine;

public class ResetPosition : MonoBehaviour
{
    #region Private Variables

    private Vector3 startPosition;

    #endregion

    #region Public Variables

    public float distanceToReset = 5;

    #endregion

    #region Main Methods

    void Start ()
    {
        startPosition = transform.position;
    }

    void Update ()
    {
        if (Vector3.Distance(startPosition, transform.position) >= distanceToReset)
            transform.position = startPosition;
    }

    #endregion
}
