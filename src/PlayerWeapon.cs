/*
 * Weapon card asset that extends the upgradable card with firing stats: damage, shot and reload
 * delays, bullet counts, speed and type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon", menuName = "ScriptableObject/Weapon")]
public class PlayerWeapon : UpgradableCard
{
    public float damage;
    public float shootDelay;
    public int maxBulletNumber;
    public int oneShotBulletNumber;
    public float reloadDelay;
    public float reloadStartDelay;
    public float bulletSpeed;
    public string bulletType;
    public int weaponNumber;
}
