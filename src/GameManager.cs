using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle's player: its HP, and the equipped weapon's shots from shotPos.
/// </summary>
public class GameManager : MonoBehaviour
{
    public float maxHP;
    public Text hpText;
    public Transform shotPos;

    [HideInInspector]
    public float towerSkill_getBoxAmountUp;

    private float currentHP;
    private float lastShootTime = float.MinValue;
    private ObjectPooler bulletObjectPooler;

    void Awake()
    {
        currentHP = maxHP;
        bulletObjectPooler = GameObject.Find("BulletObjectPooler").GetComponent<ObjectPooler>();
    }

    public void TakePlayerDamage(float damage)
    {
        currentHP = Mathf.Max(currentHP - damage, 0);
        hpText.text = currentHP.ToString("0.#");
    }

    public void ShootBullet(Vector2 pos)
    {
        int weaponNum = DataManager.Instance.selectedWeaponNum;
        PlayerWeapon weapon = (PlayerWeapon)CardInfoManager.Instance.weapons[weaponNum];
        if (Time.time - lastShootTime < weapon.shootDelay)
        {
            return;
        }
        lastShootTime = Time.time;

        Vector2 direction = pos - (Vector2)shotPos.position;
        // The bullet flies along its up axis, so the angle is measured from up.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
        for (int i = 0; i < weapon.oneShotBulletNumber; i++)
        {
            // Bullets fan out 10 degrees apart around the aimed direction.
            float fanAngle = angle + (i - (weapon.oneShotBulletNumber - 1) * 0.5f) * 10f;
            GameObject bulletObject = bulletObjectPooler.GetPooledObject(weapon.bulletType, shotPos.position, Quaternion.Euler(0, 0, fanAngle));
            Bullet bullet = bulletObject.GetComponent<Bullet>();
            bullet.bulletDamage = CardInfoManager.Instance.CurrentWeaponDamage(weaponNum);
            bullet.bulletSpeed = weapon.bulletSpeed;
        }

        SoundManager.Instance.WeaponShootSound(weapon.weaponNumber);
    }
}
