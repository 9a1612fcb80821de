/*
 * Watches a set of sockets and fires one event when all become filled and another when that solved
 * state is lost; each socket calls in on change.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GrabMaster
{
    public class PuzzleSocketGroup : MonoBehaviour
    {
        [Tooltip("Sockets that must all be filled")]
        [SerializeField] ObjectSocket[] sockets;

        [Tooltip("Called when all sockets are filled")]
        [SerializeField] UnityEvent onAllSocketsFilled;

        [Tooltip("Called when any socket becomes unfilled")]
        [SerializeField] UnityEvent onAnySocketUnfilled;

        /// <summary>
        /// Latches the last result so each event fires only on a transition.
        /// </summary>
        private bool wasSolved = false;

        public void NotifySocketChanged()
        {
            // With an empty array all stays true, so the first notification counts as solved.
            bool all = true;
            foreach (var s in sockets)
                if (!s.IsFilled())
                {
                    all = false;
                    break;
                }

            if (all && !wasSolved)
            {
                wasSolved = true;
                onAllSocketsFilled?.Invoke();
            }
            else if (!all && wasSolved)
            {
                wasSolved = false;
                onAnySocketUnfilled?.Invoke();
            }
        }
    }
}
