using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    public static float upgrade_increaseGetBoxCardAmount;
}
