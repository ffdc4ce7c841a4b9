/*
 * Upgrade asset holding titles, a sprite, level limits, the increase per level and Money prices
 * with an increase ratio.
 */
using Lanvabex;
using UnityEngine;
[CreateAssetMenu(fileName = "Upgrade00", menuName = "ScriptableObject/UpgradeProperty")]
public class UpgradeProperty : ScriptableObject
{
    public string engTitle;
    public string korTitle;
    public Sprite cardSprite;
    public int maxLevel;
    public float increaseAmount;
    [HideInInspector]
    public Money currentPrice;
    public Money basicPrice;
    public float increasePriceRatio;
    public int unlockLevel;
}
