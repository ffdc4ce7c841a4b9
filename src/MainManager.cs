using UnityEngine;
using UnityEngine.UI;

public class MainManager : MonoBehaviour
{
    public Text goldText;
    public Text gemText;

    void Start()
    {
        ResetText();
    }

    public void ResetText()
    {
        goldText.text = DataManager.Instance.currentGold.ToString();
        gemText.text = DataManager.Instance.currentGem.ToString();
    }
}
