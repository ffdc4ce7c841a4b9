/*
 * Keeps the player's progress in one object that outlives scene loads. The first DataManager to
 * wake becomes Instance and later ones destroy themselves, so values set in a later scene are
 * dropped. The arrays are indexed by card, slot or upgrade number, and their sizes come from
 * whoever fills them.
 */
using UnityEngine;
using Lanvabex;

/// <summary>
/// Holds the player's progress. The values set in the scene are a new game's; SaveAndLoad
/// overwrites them with the saved ones.
/// </summary>
public class DataManager : MonoBehaviour
{
    private static DataManager instance;

    public Money currentGold;
    public int currentGem;
    public int currentStage;
    public int selectedWeaponNum;
    public int treeLevel;
    public float treeFlourishedAmount;
    public int currentPossessRainbowBoxNumber;
    public bool bgmOff;
    public bool sfxOff;
    public int shop_upgradeUnlock;
    public int loseCount;

    public int[] weaponCardLevel;
    public int[] weaponCardCurrentPossessNumber;
    public int[] towerCardLevel;
    public int[] towerCardCurrentPossessNumber;
    public int[] selectedTowerNum;  // 4 slots, -1 empty
    public bool[] towerEquipable;
    public int[] upgradeLevel;
    public bool[] inhouseInstalled;
    public bool[] notNewWeaponcard;
    public bool[] notNewTowercard;

    #region Singleton
    public static DataManager Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        // Only the first instance marks itself to survive scene loads and takes the static slot.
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
}
