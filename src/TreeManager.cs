using UnityEngine;
using UnityEngine.UI;
using Lanvabex;

/// <summary>
/// The gold tree of the main scene: it changes once per changeTime seconds away, up to
/// maxFlourishedAmount, and each change adds goldPerChange per tree level.
/// </summary>
public class TreeManager : MonoBehaviour
{
    public float changeTime;
    public float maxFlourishedAmount;
    public float goldPerChange;
    public Money treeGoldAmount;
    public Text treeGoldText;

    public void CalculateHowManyTimesChangedAndSetTreeGoldAmount()
    {
        int times = (int)(SaveAndLoad.Instance.CalculateDifferenceTime() / changeTime);
        DataManager.Instance.treeFlourishedAmount = Mathf.Min(DataManager.Instance.treeFlourishedAmount + times, maxFlourishedAmount);

        treeGoldAmount = new Money(goldPerChange * (DataManager.Instance.treeLevel + 1) * DataManager.Instance.treeFlourishedAmount);
        treeGoldText.text = treeGoldAmount.ToString();
    }
}
