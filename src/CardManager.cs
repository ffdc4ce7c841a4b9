using UnityEngine;

/// <summary>
/// The in-game cards' effects on the battle; 0 until an in-game card raises them.
/// </summary>
public class CardManager : MonoBehaviour
{
    [HideInInspector]
    public float card_enemyMoveSlow;
    [HideInInspector]
    public float card_getBoxIncrease;
}
