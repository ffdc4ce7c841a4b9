/*
 * Keeps the card definitions and the upgrade cost tables, and turns a card's base stat and its
 * level into the value at that level. Growth is linear: each level adds increaseRatio times the
 * base, so with 0.1 a damage of 20 becomes 26 at level 3. The current values read levels from
 * DataManager.Instance, which must exist by then. The next-level increases need only the card.
 */
using UnityEngine;
using Lanvabex;

/// <summary>
/// The weapon and tower cards and the tables indexed by card level. Each level adds increaseRatio
/// of a card's base stat.
/// </summary>
public class CardInfoManager : MonoBehaviour
{
    private static CardInfoManager instance;

    public UpgradableCard[] weapons;
    public UpgradableCard[] towers;
    public int[] needCardNumber;
    public int[] needCardNumberForTower;
    public Money[] needGoldAmount;
    public Money[] needGoldAmountForTower;
    public float increaseRatio;

    #region Singleton
    public static CardInfoManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        // The first instance to wake is kept across scene loads. A later scene's copy is
        // destroyed, along with whatever values that scene gave it.
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            DestroyObject(gameObject);
        }
    }
    #endregion

    float CurrentLevelValue(float value, int level)
    {
        return value * (1 + increaseRatio * level);
    }

    public float CurrentWeaponDamage(int weaponNum)
    {
        // weapons must hold PlayerWeapon entries, and weaponNum indexes both this array and the
        // level array.
        return CurrentLevelValue(((PlayerWeapon)weapons[weaponNum]).damage, DataManager.Instance.weaponCardLevel[weaponNum]);
    }

    public float NextLevelUpIncreaseWeaponDamage(int weaponNum)
    {
        // The increase is the same at every level because growth is linear in the base value.
        return ((PlayerWeapon)weapons[weaponNum]).damage * increaseRatio;
    }

    public float CurrentTowerDamage(int towerNum)
    {
        return CurrentLevelValue(((Tower)towers[towerNum]).damage, DataManager.Instance.towerCardLevel[towerNum]);
    }

    public float NextLevelUpIncreaseTowerDamage(int towerNum)
    {
        return ((Tower)towers[towerNum]).damage * increaseRatio;
    }

    // The current values are fractions (the screen multiplies them by 100); the next level's
    // increases are already percent points.
    public float CurrentTowerIncreaseHP(int towerNum)
    {
        return CurrentLevelValue(((Tower)towers[towerNum]).increaseHP, DataManager.Instance.towerCardLevel[towerNum]);
    }

    public float CurrentTowerIncreaseDP(int towerNum)
    {
        return CurrentLevelValue(((Tower)towers[towerNum]).increaseDP, DataManager.Instance.towerCardLevel[towerNum]);
    }

    public float CurrentTowerIncreaseRegeneration(int towerNum)
    {
        return CurrentLevelValue(((Tower)towers[towerNum]).regeneration, DataManager.Instance.towerCardLevel[towerNum]);
    }

    public float NextLevelUpIncreaseTowerHP(int towerNum)
    {
        // For example, an increaseHP of 0.1 with a ratio of 0.1 gives 1 percent point per level.
        return ((Tower)towers[towerNum]).increaseHP * increaseRatio * 100;
    }

    public float NextLevelUpIncreaseTowerDP(int towerNum)
    {
        return ((Tower)towers[towerNum]).increaseDP * increaseRatio * 100;
    }

    public float NextLevelUpIncreaseTowerRegeneration(int towerNum)
    {
        return ((Tower)towers[towerNum]).regeneration * increaseRatio * 100;
    }
}
