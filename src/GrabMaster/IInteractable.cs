/*
 * Single-method interaction contract in GrabMaster, separate from the global interface of the same
 * name.
 */
namespace GrabMaster
{
    public interface IInteractable
    {
        void Interact();
    }
}
