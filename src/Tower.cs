/*
 * Tower card asset that extends the upgradable card with three groups of settings: attack values,
 * defensive boosts to HP, DP and regeneration, and skill settings such as cooldown and ability
 * increase.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Tower", menuName = "ScriptableObject/AttackableTower")]
public class Tower : UpgradableCard
{
    [TextArea]
    public string skillExplanation_en;
    [TextArea]
    public string skillExplanation_kr;
    public bool isAttackable;
    [Header("Attackable")]
    public float damage;
    public float shootDelay;
    public int oneShotBulletNumber;
    public float bulletSpeed;
    public string bulletType;
    public int shootType;
    [Header("Defendable")]
    public float increaseHP;
    public float increaseDP;
    public float regeneration;
    [Header("Skill Info")]
    public bool isActive;
    public float coolTime;
    public float skillAbilityIncreaseAmount;
}
