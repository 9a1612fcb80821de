/*
 * Relays trigger entries on this collider to the bound breach QTE. The QTE is set by Bind or in
 * the Inspector, and when none is bound, entries are ignored.
 */
using UnityEngine;

public class FinalTunnelBreachTrigger : MonoBehaviour
{
    [SerializeField]
    private FinalTunnelBreachQTE qte;

    public void Bind(FinalTunnelBreachQTE owner)
    {
        qte = owner;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (qte != null)
        {
            qte.HandleTriggerEnter(other);
        }
    }
}
