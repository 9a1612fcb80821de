/*
 * Describes a hiding place by an entrance transform and an array of search points. The entrance
 * falls back to the spot's own transform when unset. Configure overwrites each value only with a
 * non-null entrance or a non-empty point array. A serializable UnityEvent type carries a found
 * spot.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// プレイヤーが隠れる場所の統一定義。
/// <see cref="EntrancePoint"/> を隠れ場所の入口として定義する。
/// </summary>
public class HidingSpot : MonoBehaviour
{
    // 入口と捜索点は共通クラスで扱う。
    [SerializeField] private Transform entrancePoint;
    [SerializeField] private Transform[] searchPoints;

    public Transform EntrancePoint => entrancePoint != null ? entrancePoint : transform;
    public Transform[] SearchPoints => searchPoints;

    public Vector3 GetApproachPosition()
    {
        return EntrancePoint.position;
    }

    public void Configure(Transform entrance, Transform[] points)
    {
        if (entrance != null)
        {
            entrancePoint = entrance;
        }

        if (points != null && points.Length > 0)
        {
            searchPoints = points;
        }
    }
}

[System.Serializable]
public class HidingSpotFoundEvent : UnityEvent<HidingSpot>
{
}
