/*
 * Runs the box-opening flow: BoxOpen resets the box visuals and works out the whole reward up
 * front, then ShowCardInfo reveals one slot per button press before switching to a scrolling
 * summary. The setup draws a slot count, an optional gem at slot 0, and a total card amount from a
 * weighted table. It splits that amount across the slots, marks each slot weapon or tower, and
 * fills queues of distinct indices that ShowCardInfo dequeues in order. Weighted draws go through
 * DecideProbability, whose chosen entry writes its result into static fields read right after.
 * CloseBoxPanel destroys the summary clones and hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoxOpenManager : MonoBehaviour {

    public MainManager mainManager;
    public CardUpgradeManager cardUpgradeManager;

    public GameObject boxOpenPanel;
    public GameObject cardInfoPanel;

    public GameObject resultCardsScrollRect;
    public Transform resultCardContent;
    public GameObject showNextCardButtonGB;
    public GameObject closeBoxPanelButtonGB;

    public GameObject boxCard;

    public GameObject weaponCardBGImageGB;
    public GameObject towerCardBGImageGB;
    public Image weaponCardImage;
    public Image towerCardImage;

    public Text getCardNumber;
    public Text cardTitleText;
    public Text cardCurrentLevelText;
    public Text cardCurrentPossessText;
    public Image cardCurrentPossessGuageBG;
    public Image cardCurrentPossessGuage;

    public Color green;
    public Color purple;

    public Sprite weaponPossessGuageBGSprite;
    public Sprite weaponPossessGuageFGSprite;

    public Sprite towerPossessGuageBGSprite;
    public Sprite towerPossessGuageFGSprite;

    public Sprite gemSprite;

    /// <summary>
    /// Sizes the per-slot arrays in Start; the slot counts BoxOpen asks for (up to 10) index these
    /// arrays.
    /// </summary>
    public int maxCardCount = 10;

    /// <summary>
    /// Clones shown in the summary list, one per revealed slot; CloseBoxPanel destroys them.
    /// </summary>
    Queue<GameObject> resultCards = new Queue<GameObject>();
    /// <summary>
    /// Distinct weapon and tower indices drawn in SetWhichCardAndHowMany and dequeued by
    /// ShowCardInfo in slot order.
    /// </summary>
    Queue<int> whichWeaponNumbers = new Queue<int>();
    Queue<int> whichTowerNumbers = new Queue<int>();

    public ChooseWhichCard[] chooseWhichCard;
    public DropCard[] ingameBoxTable;
    public DropCard[] lowBoxTable;
    public DropCard[] middleBoxTable;
    public DropCard[] highBoxTable;
    /// <summary>
    /// Per-open copy of ingameBoxTable with the upgrade bonus added, so the serialized table itself
    /// keeps its values.
    /// </summary>
    DropCard[] finalIngameBoxTable;

    /// <summary>
    /// Both indexed by box kind 0 to 3, like boxGB and boxAnimator.
    /// </summary>
    public float[] gemAppearRatio;
    public int[] getGemAverage;

    int cardCount = 0;
    int currentShowingCardCount = 0;
    /// <summary>
    /// When true, slot 0 is the gem and card slots start at 1.
    /// </summary>
    bool gemAppear;
    int kindOfBoxNumber;


    /// <summary>
    /// Static so the nested DropCard and ChooseWhichCard can write their draw result here; read
    /// straight after each DecideProbability call.
    /// </summary>
    static int totalDropCardCount;

    int[] eachDropCardCount;
    static bool isWeaponCard;

    /// <summary>
    /// Per slot: true means weapon, false means tower.
    /// </summary>
    bool[] whichCardWillBeShowArray;

    void Start()
    {
        finalIngameBoxTable = new DropCard[ingameBoxTable.Length];
        eachDropCardCount = new int[maxCardCount];
        whichCardWillBeShowArray = new bool[maxCardCount];
    }

    public Animator cardInfoPanelAnimator;

    public GameObject[] boxGB;
    public Animator[] boxAnimator;
    public RectTransform[] boxTop;
    public GameObject newIcon;

    /// <summary>
    /// 상자 오픈 창을 여는 메서드.
    /// </summary>
    /// <param name="kindOfBox">상자의 종류. 아이템 상자: 0, 낮은 등급: 1, 중간 등급: 2, 높은 등급: 3</param>
    public void BoxOpen(int kindOfBox)
    {
        boxOpenPanel.SetActive(true);
        cardInfoPanel.SetActive(true);
        resultCardsScrollRect.SetActive(false);
        showNextCardButtonGB.SetActive(true);
        closeBoxPanelButtonGB.SetActive(false);

        for (int i = 0; i < boxGB.Length; ++i)
        {
            boxGB[i].SetActive(false);
        }

        // Resets all four boxTop entries to fixed heights before the chosen box is shown.
        boxTop[0].localPosition = new Vector3(boxTop[0].localPosition.x, 208.483f, 0f);
        boxTop[1].localPosition = new Vector3(boxTop[1].localPosition.x, 192.127f, 0f);
        boxTop[2].localPosition = new Vector3(boxTop[2].localPosition.x, 150f, 0f);
        boxTop[3].localPosition = new Vector3(boxTop[3].localPosition.x, 186f, 0f);

        // kindOfBox also indexes gemAppearRatio, boxAnimator and getGemAverage, so it has to be 0
        // to 3.
        boxGB[kindOfBox].SetActive(true);
        kindOfBoxNumber = kindOfBox;

        switch (kindOfBox)
        {
            case 0:
                for(int i=0;i<finalIngameBoxTable.Length;++i)
                {
                    // A new DropCard per entry, so adding the upgrade bonus never piles up on
                    // ingameBoxTable across opens.
                    finalIngameBoxTable[i] = new DropCard { dropRarity = ingameBoxTable[i].dropRarity, totalDropCards = ingameBoxTable[i].totalDropCards };
                    finalIngameBoxTable[i].totalDropCards += (int)UpgradeManager.upgrade_increaseGetBoxCardAmount;
                }
                // The two numbers are the inclusive minimum and maximum slot counts; the high box,
                // for example, gives 9 or 10 slots.
                SetWhichCardAndHowMany(2, 3, gemAppearRatio[kindOfBox], ref finalIngameBoxTable);
                break;
            case 1:
                SetWhichCardAndHowMany(3, 4, gemAppearRatio[kindOfBox], ref lowBoxTable);
                break;
            case 2:
                SetWhichCardAndHowMany(6, 7, gemAppearRatio[kindOfBox], ref middleBoxTable);
                break;
            case 3:
                SetWhichCardAndHowMany(9, 10, gemAppearRatio[kindOfBox], ref highBoxTable);
                break;
        }
    }

    /// <summary>
    /// The maxCardCount parameter hides the field of the same name inside this method.
    /// </summary>
    void SetWhichCardAndHowMany(int minCardCount, int maxCardCount, float gemProbability, ref DropCard[] table)
    {
        // Both arrays are reused between opens, so the last open's values are cleared first.
        for (int i = 0; i < eachDropCardCount.Length; ++i)
        {
            eachDropCardCount[i] = 0;
        }
        for (int i = 0; i < whichCardWillBeShowArray.Length; ++i)
        {
            whichCardWillBeShowArray[i] = false;
        }

        // Integer Random.Range excludes its upper bound, hence the +1: (2, 3) yields 2 or 3.
        cardCount = Random.Range(minCardCount, maxCardCount + 1);
        int cardStartIndex = 0;

        gemAppear = Random.Range(0f, 1f) < gemProbability;
        if (gemAppear)
        {
            cardStartIndex = 1;
        }
        else
        {
            cardStartIndex = 0;
        }


        // Sets totalDropCardCount through the chosen DropCard's Function.
        DecideProbability(table);

        int remainingDropCardCount = totalDropCardCount;
        for (int i = cardStartIndex; i < cardCount; ++i)
        {
            if (i == cardCount - 1)
            {
                eachDropCardCount[i] = remainingDropCardCount;
            }
            else
            {
                // Each slot but the last gets an even share scaled by 0.5–1.5, capped to leave
                // some of the total for the slots after it. With 20 cards, 3 slots and no gem, a
                // factor of 1.2 gives 8; 0.9 then gives 6; the last slot takes the 6 left.
                eachDropCardCount[i] = (int)Mathf.Min((float)totalDropCardCount / (cardCount - cardStartIndex) * Random.Range(0.5f, 1.5f), remainingDropCardCount - (cardCount - i));
                remainingDropCardCount -= eachDropCardCount[i];
            }
        }

        for (int i = cardStartIndex; i < cardCount; ++i)
        {
            // Draws weapon or tower for this slot into isWeaponCard.
            DecideProbability(chooseWhichCard);
            whichCardWillBeShowArray[i] = isWeaponCard;

            int weaponCardNumber = 0;
            for(int j=0;j<whichCardWillBeShowArray.Length;++j)
            {
                if(whichCardWillBeShowArray[j]==true)
                {
                    weaponCardNumber++;
                    // Earlier slots already hold at most 4 weapons, so a fifth can only be the
                    // slot just set; it becomes a tower, which caps each box at 4 weapon slots.
                    if (weaponCardNumber > 4)
                    {
                        whichCardWillBeShowArray[i] = false;
                        break;
                    }
                }
            }
        }

        // Counts weapon slots to size the weapon index queue.
        weaponCardNumbers = 0;
        for (int i = cardStartIndex; i < whichCardWillBeShowArray.Length; ++i)
        {
            if (whichCardWillBeShowArray[i] == true)
            {
                weaponCardNumbers++;
            }
        }

        // Indices are drawn without repeats, so no weapon or tower shows twice in one box.
        MakeDifferentNumberQueue(0, CardInfoManager.Instance.weapons.Length, weaponCardNumbers, ref whichWeaponNumbers);
        MakeDifferentNumberQueue(0, CardInfoManager.Instance.towers.Length, whichCardWillBeShowArray.Length - weaponCardNumbers, ref whichTowerNumbers);

    }
    int weaponCardNumbers;

    /// <summary>
    /// 미리 결정된 카드를 순서대로 보여주는 버튼에 붙일 메서드.
    /// </summary>
    public void ShowCardInfo()
    {
        // Every slot is revealed: show the summary and reset the counter so the next open starts
        // at slot 0.
        if (cardCount == currentShowingCardCount)
        {
            Debug.Log("showing result");

            cardInfoPanel.SetActive(false);
            resultCardsScrollRect.SetActive(true);
            
            showNextCardButtonGB.SetActive(false);
            closeBoxPanelButtonGB.SetActive(true);

            currentShowingCardCount = 0;
            
            boxAnimator[kindOfBoxNumber].SetTrigger("wait");
        }
        else
        {
            SoundManager.Instance.OpenBoxSound();

            // Hides the next-card button and shows it again after one second, so the next slot
            // cannot be revealed during that time.
            StartCoroutine(ControlshowNextCardButtonGB());

            boxAnimator[kindOfBoxNumber].SetTrigger("open");
            cardInfoPanelAnimator.SetTrigger("spread");

            // The gem is only ever slot 0, so it appears on the first press.
            if (currentShowingCardCount == 0 && gemAppear == true)
            {
                // Integer Random.Range excludes the top, so an average of 100 gives 60 to 139
                // gems.
                int gemValue = Random.Range((int)(getGemAverage[kindOfBoxNumber] * 0.6f), (int)(getGemAverage[kindOfBoxNumber] * 1.4f));

                newIcon.SetActive(false);
                weaponCardBGImageGB.SetActive(true);
                towerCardBGImageGB.SetActive(false);

                weaponCardImage.sprite = gemSprite;
                weaponCardImage.transform.localScale = Vector3.one;
                weaponCardImage.SetNativeSize();
                getCardNumber.text = "X" + gemValue;
                // Rewards are added to saved data as each slot is revealed, not in BoxOpen.
                DataManager.Instance.currentGem += gemValue;

                cardTitleText.text = "GEM";
                cardCurrentLevelText.text = string.Empty;
                cardCurrentPossessText.text = string.Empty + DataManager.Instance.currentGem;
                cardCurrentPossessGuage.fillAmount = 0;
            }
            else
            {
                // Cards are drawn at 0.85 scale; the gem branch sets scale back to 1.
                weaponCardImage.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

                if (whichCardWillBeShowArray[currentShowingCardCount] == true)
                {
                    int whichWeapon = whichWeaponNumbers.Dequeue();

                    {
                        // The new icon shows while the weapon's notNewWeaponcard flag is false.
                        newIcon.SetActive(DataManager.Instance.notNewWeaponcard[whichWeapon] == false);

                        weaponCardBGImageGB.SetActive(true);
                        towerCardBGImageGB.SetActive(false);

                        weaponCardImage.sprite = CardInfoManager.Instance.weapons[whichWeapon].sprite;
                        weaponCardImage.SetNativeSize();
                        getCardNumber.text = "X" + eachDropCardCount[currentShowingCardCount];
                        DataManager.Instance.weaponCardCurrentPossessNumber[whichWeapon] += eachDropCardCount[currentShowingCardCount];
                        

                        cardTitleText.text = string.Empty + CardInfoManager.Instance.weapons[whichWeapon].title_en;
                        cardTitleText.color = green;
                        // Stored levels are 0-based and shown 1-based; the stored level also picks
                        // the needed count from needCardNumber.
                        cardCurrentLevelText.text = "LV." + (DataManager.Instance.weaponCardLevel[whichWeapon] + 1);
                        cardCurrentPossessText.text = string.Empty + DataManager.Instance.weaponCardCurrentPossessNumber[whichWeapon] + "/" + CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[whichWeapon]];
                        // The float cast avoids integer division: holding 6 of a needed 10 fills
                        // 0.6.
                        cardCurrentPossessGuage.fillAmount = (float)DataManager.Instance.weaponCardCurrentPossessNumber[whichWeapon] / CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[whichWeapon]];

                        cardCurrentPossessGuageBG.sprite = weaponPossessGuageBGSprite;
                        cardCurrentPossessGuage.sprite = weaponPossessGuageFGSprite;

                        // Passes the weapon index to the upgrade screen through its weaponCardRef
                        // collection.
                        cardUpgradeManager.AddCard(whichWeapon, ref cardUpgradeManager.weaponCardRef);
                    }
                }
                else
                {
                    // Tower slots use their own index queue, filled alongside the weapon queue.
                    int whichTower = whichTowerNumbers.Dequeue();

                    {
                        newIcon.SetActive(DataManager.Instance.notNewTowercard[whichTower] == false);

                        weaponCardBGImageGB.SetActive(false);
                        towerCardBGImageGB.SetActive(true);

                        towerCardImage.sprite = CardInfoManager.Instance.towers[whichTower].sprite;
                        towerCardImage.SetNativeSize();
                        getCardNumber.text = "X" + eachDropCardCount[currentShowingCardCount];
                        DataManager.Instance.towerCardCurrentPossessNumber[whichTower] += eachDropCardCount[currentShowingCardCount];

                        cardTitleText.text = string.Empty + CardInfoManager.Instance.towers[whichTower].title_en;
                        cardTitleText.color = purple;
                        cardCurrentLevelText.text = "LV." + (DataManager.Instance.towerCardLevel[whichTower] + 1);
                        // Towers read their needed counts from needCardNumberForTower instead of
                        // needCardNumber.
                        cardCurrentPossessText.text = string.Empty + DataManager.Instance.towerCardCurrentPossessNumber[whichTower] + "/" + (CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[whichTower]]);
                        cardCurrentPossessGuage.fillAmount = (float)DataManager.Instance.towerCardCurrentPossessNumber[whichTower] / CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[whichTower]];

                        cardCurrentPossessGuageBG.sprite = towerPossessGuageBGSprite;
                        cardCurrentPossessGuage.sprite = towerPossessGuageFGSprite;

                        cardUpgradeManager.AddCard(whichTower, ref cardUpgradeManager.towerCardRef);
                    }
                }
            }

            // The clone is taken after this slot's display is filled, so the summary keeps one
            // copy per revealed slot.
            SaveCardInfo(boxCard);
            currentShowingCardCount++;
        }
    }

    IEnumerator ControlshowNextCardButtonGB()
    {
        showNextCardButtonGB.SetActive(false);
        yield return new WaitForSeconds(1f);
        showNextCardButtonGB.SetActive(true);
    }

    public void CloseBoxPanel()
    {
        SoundManager.Instance.ClickSound();

        // Count is read first because Dequeue shrinks the queue inside the loop.
        int queueCount = resultCards.Count;

        for (int i = 0; i < queueCount; ++i)
        {
            Destroy(resultCards.Dequeue());
        }
        resultCards.Clear();

        boxOpenPanel.SetActive(false);
        mainManager.ResetText();
    }

    void SaveCardInfo(GameObject info)
    {
        GameObject newCard = Instantiate(info, resultCardContent);

        resultCards.Enqueue(newCard);
    }

    /// <summary>
    /// Fills the queue with count distinct integers in [minRange, maxRange) by redrawing repeats;
    /// count must not exceed maxRange - minRange, or the while loop can never finish.
    /// </summary>
    void MakeDifferentNumberQueue(int minRange, int maxRange, int count, ref Queue<int> differentNumbers)
    {
        differentNumbers.Clear();
        int random = 0;
        for (int i = 0; i < count; ++i)
        {
            random = Random.Range(minRange, maxRange);
            while (differentNumbers.Contains(random))
            {
                random = Random.Range(minRange, maxRange);
            }
            differentNumbers.Enqueue(random);
        }
    }


    /// <summary>
    /// 주사위 게임 결과 결정 함수.
    /// </summary>
    /// <param name="lootTable">결정 대상이 될 테이블. </param>
    void DecideProbability(DecideRarity[] lootTable)
    {
        // Roulette pick: weights [5, 3, 2] sum to 10 and a roll of 6 skips the first (6 ≥ 5),
        // becomes 1, then picks the second (1 < 3). Zero-weight entries are never picked; if all
        // weights are 0, no Function runs and the static fields keep their old values.
        int totalDropRarity = 0;

        for (int i = 0; i < lootTable.Length; ++i)
        {
            totalDropRarity += lootTable[i].dropRarity;
        }

        int dropRarity = Random.Range(0, totalDropRarity);

        for (int i = 0; i < lootTable.Length; ++i)
        {
            if (dropRarity < lootTable[i].dropRarity)
            {
                lootTable[i].Function();
                return;
            }
            else
            {
                dropRarity -= lootTable[i].dropRarity;
            }
        }
    }

    /// <summary>
    /// Base entry of a weighted table: dropRarity is its weight and Function applies the outcome
    /// when it is picked.
    /// </summary>
    [System.Serializable]
    public class DecideRarity
    {
        public int dropRarity;

        public virtual void Function()
        {

        }
    }


    [System.Serializable]
    public class DropCard : DecideRarity
    {
        public int totalDropCards;

        public override void Function()
        {
            // The float range includes both ends and the cast truncates, so 10 gives 8 to 12
            // cards.
            totalDropCardCount = (int)Random.Range(this.totalDropCards * 0.8f, totalDropCards * 1.2f);
        }
    }

    [System.Serializable]
    public class ChooseWhichCard : DecideRarity
    {
        public bool isWeapon;
        public override void Function()
        {
            // Read by SetWhichCardAndHowMany right after the draw.
            isWeaponCard = this.isWeapon;
        }
    }
}
