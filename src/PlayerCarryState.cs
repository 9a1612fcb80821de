using UnityEngine;

/// <summary>
/// What the player carries in the hands (the cup of the altar puzzle).
/// </summary>
public class PlayerCarryState : MonoBehaviour
{
    public enum CarryItemType
    {
        None,
        EmptyCup,
        WaterCup
    }

    [SerializeField] private CarryItemType currentItem = CarryItemType.None;

    public CarryItemType CurrentItem => currentItem;

    public void SetItem(CarryItemType item)
    {
        currentItem = item;
        Debug.Log("[CarryState] Item = " + item);
    }

    public bool HasItem(CarryItemType item)
    {
        return currentItem == item;
    }

    // カップを持っている間は手が塞がる
    public bool IsHandsBusy()
    {
        return currentItem != CarryItemType.None;
    }
}
