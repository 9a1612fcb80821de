using UnityEngine;

/// <summary>
/// The player's HP: full at the start, lowered by ApplyDamage, never below 0.
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [SerializeField] private int maxHP = 100;

    private int currentHP;

    public int CurrentHP => currentHP;

    private void Awake()
    {
        currentHP = maxHP;
    }

    public void ApplyDamage(int damage)
    {
        currentHP = Mathf.Max(currentHP - damage, 0);
        Debug.Log($"[PlayerHealth] Damage {damage} -> HP {currentHP}/{maxHP}");
    }
}
