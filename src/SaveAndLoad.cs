/*
 * Saves game progress from DataManager into ObscuredPrefs and restores it at startup. It also
 * records a timestamp so the time between sessions can be measured, and it keeps a counter of
 * pause requests. One instance survives scene loads, and the first Awake in the process loads
 * saved data and picks the language. SaveData and LoadData must use matching keys: numbered keys
 * for single values, and an index-prefixed name for each array element. Data is saved on quit and
 * when the app is paused in the main scene, together with the timestamp that
 * CalculateDifferenceTime compares against the current time.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Lanvabex;
using CodeStage.AntiCheat.ObscuredTypes;

public class SaveAndLoad : MonoBehaviour
{
    /// <summary>
    /// Static, so it stays true across scene reloads and any later SaveAndLoad instances; the load
    /// and language setup in Awake then run once per process.
    /// </summary>
    static bool isNotFirst; //is first opened

    #region Singleton
    private static SaveAndLoad instance;
    public static SaveAndLoad Instance
    {
        get
        {
            return instance;
        }
    }
    #endregion
    /// <summary>
    /// 1 when the device's system language is Korean, otherwise 0; set once at startup by
    /// SetLanguage.
    /// </summary>
    public static int languageNum = 0;

    /// <summary>
    /// Set by LoadFromString when the string is empty or parsing throws; nothing in this class
    /// resets it to false.
    /// </summary>
    public static bool errorOccur = false;

    public bool moveUpStage;

    /// <summary>
    /// Number of outstanding TimeScaleStopController calls; time stays frozen while it is above
    /// zero.
    /// </summary>
    [HideInInspector]
    public int timeScaleZeroNumber = 0;

    /// <summary>
    /// Switches that let SaveData and LoadData return immediately without touching ObscuredPrefs.
    /// </summary>
    public bool save = true;
    public bool load = true;

    /// <summary>
    /// The first instance is kept across scene loads and later copies destroy their own GameObject.
    /// LoadData reads DataManager.Instance, so DataManager must already be set up here; otherwise
    /// the resulting exception is caught and only logged.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
        else
        {
            DestroyObject(gameObject);
        }

        if(!isNotFirst)
        {
            LoadData();
            SetLanguage();
            isNotFirst = true;
        }
    }

    /// <summary>
    /// Picks the language once from the device's system language rather than from any saved value.
    /// </summary>
    void SetLanguage()
    {
        if (Application.systemLanguage == SystemLanguage.Korean)
        {
            languageNum = 1;

        }
        else
        {
            languageNum = 0;

        }

    }

    /// <summary>
    /// The timestamp is saved before the data and the quit, so the next launch measures offline
    /// time from this moment.
    /// </summary>
    public void ExitGame()
    {
        SaveTimeData();
        SaveData();
        Application.Quit();
    }

    /// <summary>
    /// Called with true when the app goes to the background and false when it returns. The saves
    /// and the tree-gold recalculation only happen in the scene named "main".
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // Skips saving during the first 10 seconds since startup.
            if (Time.time > 10.0f)
            {
                if (SceneManager.GetActiveScene().name == "main")
                {
                    SaveTimeData();
                    SaveData();
                }
            }
        }
        else
        {
            // The first resume notification is ignored through isFirst; every later resume
            // recalculates tree gold and then refreshes the timestamp, without saving DataManager
            // fields.
            if (!isFirst)
            {
                if (Time.time > 10.0f)
                {
                    if (SceneManager.GetActiveScene().name == "main")
                    {
                        // Looks the object up by name each time; if no object named "TreeManager"
                        // exists, this throws.
                        GameObject.Find("TreeManager").GetComponent<TreeManager>().CalculateHowManyTimesChangedAndSetTreeGoldAmount();
                        SaveTimeData();
                    }
                }
            }

            isFirst = false;
        }
    }

    /// <summary>
    /// Starts true so that only the first resume notification is skipped; OnApplicationPause clears
    /// it.
    /// </summary>
    bool isFirst = true;

    System.DateTime currentDate;
    System.TimeSpan difference;

    /// <summary>
    /// Returns the seconds elapsed since the last SaveTimeData call, or 0 if no timestamp has been
    /// stored. For example, a save at 10:00:00 and a call at 10:05:00 give 300.
    /// </summary>
    public float CalculateDifferenceTime()
    {
        // difference between now and last logout
        if (ObscuredPrefs.HasKey("sysString"))
        {
            currentDate = UnbiasedTime.Instance.Now();
            // The stored value is a DateTime.ToBinary result written as decimal text;
            // Convert.ToInt64 throws on non-numeric text, and this method does not catch it.
            System.DateTime oldDate = DateTime.FromBinary(Convert.ToInt64(ObscuredPrefs.GetString("sysString")));

            difference = currentDate.Subtract(oldDate);

            // Clamps to 0 so that a current time earlier than the saved one never produces a
            // negative duration.
            return Mathf.Max((float)difference.TotalSeconds, 0);
        }
        else
            return 0f;
    }
    /// <summary>
    /// Stores the current time in the binary text form that CalculateDifferenceTime parses back.
    /// </summary>
    public void SaveTimeData()
    {
        ObscuredPrefs.SetString("sysString", UnbiasedTime.Instance.Now().ToBinary().ToString());
    }

    /// <summary>
    /// Writes the single-string save built by GetSaveString under its own key, separate from the
    /// per-field keys used by SaveData.
    /// </summary>
    public void SaveDataByString()
    {
        //save data

        ObscuredPrefs.SetString("SaveString", GetSaveString());
    }


    /// <summary>
    /// Passes the stored string to LoadFromString, which flags errorOccur if the string is empty.
    /// </summary>
    public void LoadDataByString()
    {
        //load data

        LoadFromString(ObscuredPrefs.GetString("SaveString"));
    }

    /// <summary>
    /// Writes every DataManager field under a fixed key; LoadData reads the same keys back, so
    /// renaming or renumbering a key here requires the same change there.
    /// </summary>
    public void SaveData()
    {

        if (!save)
        {
            return;
        }
        // Gold is stored as text through Money.ToString and read back with an explicit Money
        // conversion from string.
        ObscuredPrefs.SetString("0", DataManager.Instance.currentGold.ToString());
        ObscuredPrefs.SetInt("1", DataManager.Instance.currentGem);
        ObscuredPrefs.SetInt("2", DataManager.Instance.currentStage);
        ObscuredPrefs.SetInt("3", DataManager.Instance.selectedWeaponNum);
        ObscuredPrefs.SetInt("4", DataManager.Instance.treeLevel);
        ObscuredPrefs.SetFloat("5", DataManager.Instance.treeFlourishedAmount);
        ObscuredPrefs.SetInt("6", DataManager.Instance.currentPossessRainbowBoxNumber);
        ObscuredPrefs.SetBool("7", DataManager.Instance.bgmOff);
        ObscuredPrefs.SetBool("8", DataManager.Instance.sfxOff);
        ObscuredPrefs.SetInt("9", DataManager.Instance.shop_upgradeUnlock);
        ObscuredPrefs.SetInt("10", DataManager.Instance.loseCount);

        //save arrays
        for (int i = 0; i < DataManager.Instance.weaponCardLevel.Length; i++)
        {
            // Array elements are keyed as index plus name, e.g. element 3 of towerCardLevel
            // becomes "3towerCardLevel". The loop count comes from the current array length, so
            // elements beyond the length in use are not written.
            ObscuredPrefs.SetInt(i.ToString() + "weaponCardLevel", DataManager.Instance.weaponCardLevel[i]);
        }
        for (int i = 0; i < DataManager.Instance.weaponCardCurrentPossessNumber.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "weaponCardCurrentPossessNumber", DataManager.Instance.weaponCardCurrentPossessNumber[i]);
        }

        for (int i = 0; i < DataManager.Instance.towerCardLevel.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "towerCardLevel", DataManager.Instance.towerCardLevel[i]);
        }

        for (int i = 0; i < DataManager.Instance.weaponCardLevel.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "weaponCardLevel", DataManager.Instance.weaponCardLevel[i]);
        }
        for (int i = 0; i < DataManager.Instance.towerCardCurrentPossessNumber.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "towerCardCurrentPossessNumber", DataManager.Instance.towerCardCurrentPossessNumber[i]);
        }
        for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "selectedTowerNum", DataManager.Instance.selectedTowerNum[i]);
        }
        for (int i = 0; i < DataManager.Instance.towerEquipable.Length; i++)
        {
            ObscuredPrefs.SetBool(i.ToString() + "towerEquipable", DataManager.Instance.towerEquipable[i]);
        }
        for (int i = 0; i < DataManager.Instance.upgradeLevel.Length; i++)
        {
            ObscuredPrefs.SetInt(i.ToString() + "upgradeLevel", DataManager.Instance.upgradeLevel[i]);
        }
        for (int i = 0; i < DataManager.Instance.inhouseInstalled.Length; i++)
        {
            ObscuredPrefs.SetBool(i.ToString() + "inhouseInstalled", DataManager.Instance.inhouseInstalled[i]);
        }
        for (int i = 0; i < DataManager.Instance.notNewWeaponcard.Length; i++)
        {
            ObscuredPrefs.SetBool(i.ToString() + "notNewWeaponcard", DataManager.Instance.notNewWeaponcard[i]);
        }
        for (int i = 0; i < DataManager.Instance.notNewTowercard.Length; i++)
        {
            ObscuredPrefs.SetBool(i.ToString() + "notNewTowercard", DataManager.Instance.notNewTowercard[i]);
        }

    }

    /// <summary>
    /// Copies saved values back into DataManager using the keys written by SaveData. It returns
    /// early when load is off or when no gold string exists, leaving DataManager's current values
    /// in place.
    /// </summary>
    public void LoadData()
    {

        if (!load)
        {
            return;
        }

        try
        {
            // An empty gold string is treated as having no save, so a first launch keeps the
            // defaults.
            if (ObscuredPrefs.GetString("0") == string.Empty)
            {
                return;
            }

            // Fields are assigned in order, so if an exception is thrown partway, the fields
            // before it hold loaded values and the later ones keep their previous values.
            DataManager.Instance.currentGold = (Money)ObscuredPrefs.GetString("0");
            DataManager.Instance.currentGem = ObscuredPrefs.GetInt("1");
            DataManager.Instance.currentStage = ObscuredPrefs.GetInt("2");
            DataManager.Instance.selectedWeaponNum = ObscuredPrefs.GetInt("3");
            DataManager.Instance.treeLevel = ObscuredPrefs.GetInt("4");
            DataManager.Instance.treeFlourishedAmount = ObscuredPrefs.GetFloat("5");
            DataManager.Instance.currentPossessRainbowBoxNumber = ObscuredPrefs.GetInt("6");
            DataManager.Instance.bgmOff = ObscuredPrefs.GetBool("7");
            DataManager.Instance.sfxOff = ObscuredPrefs.GetBool("8");
            DataManager.Instance.shop_upgradeUnlock = ObscuredPrefs.GetInt("9");
            DataManager.Instance.loseCount = ObscuredPrefs.GetInt("10");


            // Arrays are filled up to their current DataManager length; a key that was never saved
            // yields whatever ObscuredPrefs returns for an absent key.
            for (int i = 0; i < DataManager.Instance.weaponCardLevel.Length; i++)
            {
                DataManager.Instance.weaponCardLevel[i] = ObscuredPrefs.GetInt(i.ToString() + "weaponCardLevel");
            }
            for (int i = 0; i < DataManager.Instance.weaponCardCurrentPossessNumber.Length; i++)
            {
                DataManager.Instance.weaponCardCurrentPossessNumber[i] = ObscuredPrefs.GetInt(i.ToString() + "weaponCardCurrentPossessNumber");
            }

            for (int i = 0; i < DataManager.Instance.towerCardLevel.Length; i++)
            {
                DataManager.Instance.towerCardLevel[i] = ObscuredPrefs.GetInt(i.ToString() + "towerCardLevel");
            }

            for (int i = 0; i < DataManager.Instance.weaponCardLevel.Length; i++)
            {
                DataManager.Instance.weaponCardLevel[i] = ObscuredPrefs.GetInt(i.ToString() + "weaponCardLevel");
            }
            for (int i = 0; i < DataManager.Instance.towerCardCurrentPossessNumber.Length; i++)
            {
                DataManager.Instance.towerCardCurrentPossessNumber[i] = ObscuredPrefs.GetInt(i.ToString() + "towerCardCurrentPossessNumber");
            }
            for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
            {
                DataManager.Instance.selectedTowerNum[i] = ObscuredPrefs.GetInt(i.ToString() + "selectedTowerNum");
            }
            for (int i = 0; i < DataManager.Instance.towerEquipable.Length; i++)
            {
                DataManager.Instance.towerEquipable[i] = ObscuredPrefs.GetBool(i.ToString() + "towerEquipable");
            }
            for (int i = 0; i < DataManager.Instance.upgradeLevel.Length; i++)
            {
                DataManager.Instance.upgradeLevel[i] = ObscuredPrefs.GetInt(i.ToString() + "upgradeLevel");
            }
            for (int i = 0; i < DataManager.Instance.inhouseInstalled.Length; i++)
            {
                DataManager.Instance.inhouseInstalled[i] = ObscuredPrefs.GetBool(i.ToString() + "inhouseInstalled");
            }
            for (int i = 0; i < DataManager.Instance.notNewWeaponcard.Length; i++)
            {
                DataManager.Instance.notNewWeaponcard[i] = ObscuredPrefs.GetBool(i.ToString() + "notNewWeaponcard");
            }
            for (int i = 0; i < DataManager.Instance.notNewTowercard.Length; i++)
            {
                DataManager.Instance.notNewTowercard[i] = ObscuredPrefs.GetBool(i.ToString() + "notNewTowercard");
            }
        }
        catch (Exception e)
        {
            // Any exception ends the load and is only logged; nothing else here marks the failure.
            Debug.Log(e.Message);
        }
    }
    /// <summary>
    /// Parses the single-string save format; only the first '%'-separated field, gold, is read.
    /// </summary>
    public void LoadFromString(string savedData)
    {
        if (savedData == string.Empty)
        {
            errorOccur = true;
            Debug.Log("load error");
            return;
        }

        try
        {
            // With the string from GetSaveString, e.g. "12345", the split yields one element, and
            // that element becomes gold.
            string[] savedValues = savedData.Split('%');
            DataManager.Instance.currentGold = (Money)savedValues[0];
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            Debug.Log("load error");

            errorOccur = true;
        }
    }

    /// <summary>
    /// Produces the string that LoadFromString parses: currently only the gold amount, with no '%'
    /// separators.
    /// </summary>
    public string GetSaveString()
    {
        string saveString = DataManager.Instance.currentGold.ToString();

        return saveString;
    }

    /// <summary>
    /// Each call must be paired with one TimeScaleStopController → TimeScaleRestoreController call;
    /// nested pauses keep time frozen until all of them are released.
    /// </summary>
    public void TimeScaleStopController()
    {
        timeScaleZeroNumber++;
        Time.timeScale = 0;
    }

    /// <summary>
    /// Example: two stops followed by one restore leave the count at 1, so time stays frozen; the
    /// second restore brings it to 0 and sets timeScale back to 1.
    /// </summary>
    public void TimeScaleRestoreController()
    {
        timeScaleZeroNumber--;
        // Any count of zero or less restores normal speed, including a count that has gone
        // negative.
        if (timeScaleZeroNumber > 0)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }
}
