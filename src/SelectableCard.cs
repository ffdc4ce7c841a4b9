/*
 * Asset holding English and Korean title and explanation, a sprite, satellite flag, maximum level
 * and per-level increase.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "SelectableCard00", menuName = "ScriptableObject/SelectableCard")]
public class SelectableCard : ScriptableObject
{
    public string engTitle;
    public string korTitle;
    [TextArea]
    public string engExplanation;
    [TextArea]
    public string korExplanation;
    public Sprite cardSprite;
    public bool isSatellite;
    public int maxLevel;
    public float increaseAmount;
}
