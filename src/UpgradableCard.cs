/*
 * Base card asset holding the English and Korean title, type and explanation, a sprite, and the
 * stat names in each language.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "New Card", menuName = "ScriptableObject/Card")]
public class UpgradableCard : ScriptableObject
{
    public string title_en;
    public string type_en;
    [TextArea]
    public string explanation_en;

    public string title_kr;
    public string type_kr;
    [TextArea]
    public string explanation_kr;

    public Sprite sprite;
    public string[] statName_en;
    public string[] statName_kr;
}
