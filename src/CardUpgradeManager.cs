/*
 * Builds and drives a card collection screen with three areas: a weapon card grid, a tower card
 * grid and a panel of equipped cards. At Start it instantiates one card object per weapon and
 * tower entry in DataManager and fills their labels from CardInfoManager tables. It then wires
 * each card's buttons and moves the selected weapon and towers into the equipped panel, with
 * placeholder objects for empty and locked tower slots. Clicking a card opens its setting overlay.
 * From there the player can open a shared info panel, pay gold to level the card up, or start an
 * equip swap. During a swap the changingState flag blocks other overlays until ChangeEquippedCard
 * finishes. The class reads and writes the saved state in DataManager directly, including levels,
 * owned counts, gold, gems, the selected cards and which slots are unlocked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using Lanvabex;

/// <summary>
/// Every method here indexes DataManager arrays by card number, so weaponCardRef and towerCardRef
/// must stay the same length as the matching DataManager possession arrays.
/// </summary>
public class CardUpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Used only to call ResetText after gold or gems are spent.
    /// </summary>
    public MainManager mainManager;

    /// <summary>
    /// These three layout groups are always toggled together. Opening a card setting disables them,
    /// and equipping, opening the info panel or ResetCardInfoPanel enables them again.
    /// </summary>
    public HorizontalLayoutGroup equipHorizontallayout;
    public GridLayoutGroup weaponGridlayout;
    public GridLayoutGroup towerGridlayout;

    /// <summary>
    /// The card setting object that is currently open, or null when none is open. It is always
    /// paired with prevSiblingIndex.
    /// </summary>
    private GameObject prevCardSetting;

    // Create Cards
    public GameObject weaponCard;
    /// <summary>
    /// towerCard_locked and towerCard_empty are not cards. They are placeholders that
    /// InitSetEquippedCard and PurchaseUnlockSlot put into equippedPanel for tower slots that have
    /// no card.
    /// </summary>
    public GameObject towerCard;
    public GameObject towerCard_locked;
    public GameObject towerCard_empty;
    /// <summary>
    /// The sibling order inside equippedPanel encodes the slot order: tower slots 0 and 1 sit at
    /// indices 0 and 1, the weapon at index 2, and tower slots 2 and 3 at indices 3 and 4.
    /// </summary>
    public Transform equippedPanel;
    public Transform weaponPanel;
    public Transform towerPanel;

    /// <summary>
    /// Caches the child components of one instantiated card so later updates skip the hierarchy
    /// search. For a card that starts locked, only the three lock objects are filled and cardImage
    /// stays null. For a card that starts unlocked, the lock objects stay null until AddCreateCard
    /// fills every field.
    /// </summary>
    [System.Serializable]
    public class UpgradableCardReferences
    {
        /// <summary>
        /// Picks which DataManager arrays and price table SetCardInfo and AddCard use for this
        /// card.
        /// </summary>
        public bool weapon;
        /// <summary>
        /// The catalog entry from CardInfoManager. OpenCardInfo casts it to PlayerWeapon or Tower
        /// depending on which array holds it.
        /// </summary>
        public UpgradableCard cardInfo;
        public GameObject cardGameObject;
        public Button cardButton;
        public Image cardImage;
        public Text cardLevelText;
        public Text cardPossessText;
        public Image cardPossessGuage;
        public Text infoText;   // "특수능력"+"조준한다"+"부가기능"(유지,회전)
        public Text useText;    // "장착하기"
        public Text priceText;    // "100"
        public Transform cardSetting;
        public Button infoButton;   // "더보기"
        public Button useButton;    // "장착하기"
        public Button upgradeButton;   // "레벨업!"

        /// <summary>
        /// These three objects are looked up only for locked cards at creation, and by
        /// AddCreateCard when the card is unlocked later.
        /// </summary>
        public GameObject unlockCardGB;
        public GameObject levelImageGB;
        public GameObject cardGuageBG;
        /// <summary>
        /// Set only by OpenCardSettingPanel, from whether owned cards reach the count needed for
        /// the next level. OpenCardInfo reads it to decide whether the level-up button is active.
        /// </summary>
        public bool upgradable;
        public GameObject newCard;
    }
    /// <summary>
    /// Both arrays are replaced in InitCreateCard at Start, so whatever is assigned in the
    /// Inspector is discarded.
    /// </summary>
    public UpgradableCardReferences[] weaponCardRef;
    public UpgradableCardReferences[] towerCardRef;
    /// <summary>
    /// Assigned to button images and texts to show them as inactive. Setting material back to null
    /// restores the default look.
    /// </summary>
    public Material grayMat;

    [Header("Card Info Panel")]
    public GameObject cardInfoPanel;
    public GameObject cardInfo_weaponImageGB;
    public GameObject cardInfo_towerImageGB;

    public Image cardInfo_weaponImage;
    public Image cardInfo_towerImage;
    public Text cardInfo_titleText;
    public Text cardInfo_subtitleText;
    public Text cardInfo_explanationText;
    public Text cardInfo_currentWeaponLevelText;
    public Text cardInfo_currentWeaponPossessCardText;
    public Image cardInfo_currentWeaponPossessCardGuage;
    public Text cardInfo_currentTowerLevelText;
    public Text cardInfo_currentTowerPossessCardText;
    public Image cardInfo_currentTowerPossessCardGuage;

    /// <summary>
    /// Weapons show every stat line, while towers show only the first three plus the skill line.
    /// The _upgradable lines are shown only for stats whose next-level gain is displayed.
    /// </summary>
    public GameObject[] cardInfo_statLines;
    public GameObject[] cardInfo_statLines_upgradable;
    public Text[] cardInfo_statInfo;
    public Text[] cardInfo_statNumber;

    public GameObject cardInfo_skillLine;
    public Text cardInfo_skillExplanation;  // 특수능력 설명
    public Text cardInfo_skillTypeText; // "액티브/패시브"
    public Text cardInfo_coolTimeAmountText;    // "3초"

    public Image cardInfo_upgradeButtonImage;
    public Text cardInfo_levelUpText;   // "레벨업!"
    public Image cardInfo_upgradeButtonGoldImage;
    public Text cardInfo_priceText;
    public Text cardInfo_useButtonText; //"장착하기"

    public Button cardInfo_upgradeButton;
    public Button cardInfo_useButton;

    public GameObject unlockPurchasePanel;
    public Text unlockSlotPriceText;
    /// <summary>
    /// Indexed by how many slots are already unlocked, not by slot number.
    /// OpenUnlockSlotPurchasePanel computes that count.
    /// </summary>
    public int[] unlockSlotPrice;  // 4개니까 가격도 4개
    /// <summary>
    /// One cost per card at the card's current level. Entries are created by InitCreatePriceObject
    /// and overwritten by SetCardInfo whenever the levels change.
    /// </summary>
    private Money[] weaponUpgradePrice;
    private Money[] towerUpgradePrice;

    /// <summary>
    /// True from ReadyToChangeEquippedCard until ChangeEquippedCard completes. While it is set,
    /// OpenCardSettingPanel and OpenUnlockSlotPurchasePanel return immediately.
    /// </summary>
    [HideInInspector]
    public bool changingState = false;

    /// <summary>
    /// Child object names that FindDescendentTransform looks up inside each card prefab. The
    /// trailing comments give the index that the creation methods use for each name.
    /// </summary>
    private string[] refName = { "CardBG", // 0
        "MainImage", "LevelText", "CardNumberText",  "CardGuageFG", // 1, 2, 3, 4
        "InfoText", "UseText", "PriceText",  // 5, 6, 7
        "CardSetBG","InfoButton", "UseButton", "UpgradeButton"  // 8, 9, 10, 11
        , "UnlockCard", "LevelImage", "CardGuageBG", "New"}; // 12, 13, 14, 15
    /// <summary>
    /// The sibling index the open card had before OpenCardSettingPanel moved it to the end of its
    /// panel, or -1 when no setting is open. Closing a setting, equipping or resetting puts the
    /// card back at this index.
    /// </summary>
    private int prevSiblingIndex = -1;
    /// <summary>
    /// Card numbers being moved into the equipped panel during a swap. They are -1 outside a swap.
    /// </summary>
    private int changingWeaponNum = -1;
    private int changingTowerNum = -1;
    /// <summary>
    /// One entry per tower slot, holding the placeholder object for that slot. An entry is null
    /// when the slot holds a real tower card. The fixed size of 4 matches the four slot indices
    /// that the selection checks test.
    /// </summary>
    private GameObject[] lockedTowerCards = new GameObject[4];
    private GameObject[] emptyTowerCards = new GameObject[4];

    /// <summary>
    /// Everything is built from DataManager and CardInfoManager here, so both must already hold
    /// loaded data when this component starts.
    /// </summary>
    private void Start()
    {
        InitCreateAndSetUpgradableCards();
    }

    #region 카드 만들기
    /// <summary>
    /// The order matters. Price objects must exist before SetCardInfo writes into them, and the
    /// card references must exist before listeners are added. Equipping runs last, because
    /// SetCardInfo moves every card to the front of its current parent, which would otherwise
    /// reorder the equipped panel.
    /// </summary>
    private void InitCreateAndSetUpgradableCards()
    {
        InitCreatePriceObject();
        // ref on the DataManager arrays lets InitCreateCard read them without copying. Only
        // cardRef is actually reassigned.
        InitCreateCard(ref weaponCardRef, ref DataManager.Instance.weaponCardCurrentPossessNumber, weaponCard, weaponPanel, ref DataManager.Instance.weaponCardLevel, ref CardInfoManager.Instance.weapons, true);
        InitCreateCard(ref towerCardRef, ref DataManager.Instance.towerCardCurrentPossessNumber, towerCard, towerPanel, ref DataManager.Instance.towerCardLevel, ref CardInfoManager.Instance.towers, false);

        // Fills the labels only for unlocked cards, whose cardImage reference was found during
        // creation.
        SetCardInfo(ref weaponCardRef, ref DataManager.Instance.weaponCardCurrentPossessNumber, ref DataManager.Instance.weaponCardLevel);
        SetCardInfo(ref towerCardRef, ref DataManager.Instance.towerCardCurrentPossessNumber, ref DataManager.Instance.towerCardLevel);

        // Only cards with a cardButton get listeners. That is exactly the set of cards unlocked at
        // creation.
        InitAddButtonListener();

        // Moves the selected cards into equippedPanel and adds placeholders for the tower slots
        // with no card.
        InitSetEquippedCard();
    }

    /// <summary>
    /// Turns an existing locked card object into a usable card. It fills all the references,
    /// refreshes every label in the card's group, wires the card's buttons, and closes any open
    /// card setting. The card object must already have been created by InitCreateCard.
    /// </summary>
    public void AddCard(int cardNum, ref UpgradableCardReferences[] cardRef)
    {
        AddCreateCard(cardNum, ref cardRef);

        if(cardRef[cardNum].weapon)
        {
            SetCardInfo(ref cardRef, ref DataManager.Instance.weaponCardCurrentPossessNumber, ref DataManager.Instance.weaponCardLevel);
        }
        else
        {
            SetCardInfo(ref cardRef, ref DataManager.Instance.towerCardCurrentPossessNumber, ref DataManager.Instance.towerCardLevel);
        }

        AddButtonListener(cardRef[cardNum].weapon, cardNum);
        ResetCardInfoPanel();
    }
    /// <summary>
    /// Instantiates one card per entry of cardCurrentPossessNumber under parentPanel. cardInfo and
    /// cardLevel must be at least that long, or the loop throws IndexOutOfRangeException.
    /// </summary>
    private void InitCreateCard(ref UpgradableCardReferences[] cardRef, ref int[] cardCurrentPossessNumber,
        GameObject card, Transform parentPanel, ref int[] cardLevel, ref UpgradableCard[] cardInfo, bool weapon)
    {
        // The array length comes from the possession array, so the number of cards shown follows
        // the saved data.
        cardRef = new UpgradableCardReferences[cardCurrentPossessNumber.Length];
        for (int i = 0; i < cardCurrentPossessNumber.Length; i++)
        {
            cardRef[i] = new UpgradableCardReferences();

            // Each card is instantiated in index order, so initially a card's sibling position
            // matches its card number.
            var c = Instantiate(card, parentPanel);
            var t = c.transform;

            cardRef[i].weapon = weapon;
            cardRef[i].cardInfo = cardInfo[i];
            cardRef[i].cardGameObject = c;

            // A card counts as unlocked if the player owns at least one copy or has ever leveled
            // it. For example, owning 0 copies at level 2 still counts as unlocked.
            if (cardCurrentPossessNumber[i] > 0 || cardLevel[i] > 0)
            {
                // Every name in refName must exist under the prefab. FindDescendentTransform
                // returns null for a missing name, and the GetComponent call on that null then
                // throws NullReferenceException.
                cardRef[i].cardButton = FindDescendentTransform(t, refName[0]).GetComponent<Button>();
                cardRef[i].cardImage = FindDescendentTransform(t, refName[1]).GetComponent<Image>();
                cardRef[i].cardLevelText = FindDescendentTransform(t, refName[2]).GetComponent<Text>();
                cardRef[i].cardPossessText = FindDescendentTransform(t, refName[3]).GetComponent<Text>();
                cardRef[i].cardPossessGuage = FindDescendentTransform(t, refName[4]).GetComponent<Image>();
                cardRef[i].infoText = FindDescendentTransform(t, refName[5]).GetComponent<Text>();
                cardRef[i].useText = FindDescendentTransform(t, refName[6]).GetComponent<Text>();
                cardRef[i].priceText = FindDescendentTransform(t, refName[7]).GetComponent<Text>();
                cardRef[i].cardSetting = FindDescendentTransform(t, refName[8]).GetComponent<Transform>();
                cardRef[i].infoButton = FindDescendentTransform(t, refName[9]).GetComponent<Button>();
                cardRef[i].useButton = FindDescendentTransform(t, refName[10]).GetComponent<Button>();
                cardRef[i].upgradeButton = FindDescendentTransform(t, refName[11]).GetComponent<Button>();
                cardRef[i].newCard = FindDescendentTransform(t, refName[15]).gameObject;
                if (weapon)
                {
                    // The 0.9 scale is kept even after SetCardInfo calls SetNativeSize, because
                    // SetNativeSize changes the rect size, not the transform scale.
                    cardRef[i].cardImage.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                }
            }
            else
            {
                // Locked cards get only the lock overlay. The level badge and owned-count gauge
                // are hidden, and cardImage stays null, which makes SetCardInfo skip this card.
                cardRef[i].unlockCardGB = FindDescendentTransform(t, refName[12]).gameObject;
                cardRef[i].levelImageGB = FindDescendentTransform(t, refName[13]).gameObject;
                cardRef[i].cardGuageBG = FindDescendentTransform(t, refName[14]).gameObject;
                cardRef[i].unlockCardGB.SetActive(true);
                cardRef[i].levelImageGB.SetActive(false);
                cardRef[i].cardGuageBG.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Looks up the same children as the unlocked branch of InitCreateCard, plus the lock objects.
    /// It then switches the visuals from locked to unlocked.
    /// </summary>
    private void AddCreateCard(int cardNum, ref UpgradableCardReferences[] cardRef)
    {
        var t = cardRef[cardNum].cardGameObject.transform;
        cardRef[cardNum].cardButton = FindDescendentTransform(t, refName[0]).GetComponent<Button>();
        cardRef[cardNum].cardImage = FindDescendentTransform(t, refName[1]).GetComponent<Image>();
        cardRef[cardNum].cardLevelText = FindDescendentTransform(t, refName[2]).GetComponent<Text>();
        cardRef[cardNum].cardPossessText = FindDescendentTransform(t, refName[3]).GetComponent<Text>();
        cardRef[cardNum].cardPossessGuage = FindDescendentTransform(t, refName[4]).GetComponent<Image>();
        cardRef[cardNum].infoText = FindDescendentTransform(t, refName[5]).GetComponent<Text>();
        cardRef[cardNum].useText = FindDescendentTransform(t, refName[6]).GetComponent<Text>();
        cardRef[cardNum].priceText = FindDescendentTransform(t, refName[7]).GetComponent<Text>();
        cardRef[cardNum].cardSetting = FindDescendentTransform(t, refName[8]).GetComponent<Transform>();
        cardRef[cardNum].infoButton = FindDescendentTransform(t, refName[9]).GetComponent<Button>();
        cardRef[cardNum].useButton = FindDescendentTransform(t, refName[10]).GetComponent<Button>();
        cardRef[cardNum].upgradeButton = FindDescendentTransform(t, refName[11]).GetComponent<Button>();
        cardRef[cardNum].unlockCardGB = FindDescendentTransform(t, refName[12]).gameObject;
        cardRef[cardNum].levelImageGB = FindDescendentTransform(t, refName[13]).gameObject;
        cardRef[cardNum].cardGuageBG = FindDescendentTransform(t, refName[14]).gameObject;
        cardRef[cardNum].newCard = FindDescendentTransform(t, refName[15]).gameObject;
        // This reverses the three SetActive calls that InitCreateCard made for locked cards.
        cardRef[cardNum].unlockCardGB.SetActive(false);
        cardRef[cardNum].levelImageGB.SetActive(true);
        cardRef[cardNum].cardGuageBG.SetActive(true);
        if (cardRef[cardNum].weapon)
        {
            cardRef[cardNum].cardImage.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
        }
    }
    /// <summary>
    /// Refreshes every unlocked card in one group from its level and owned count. It also stores
    /// the current level's upgrade cost in the price array, which OpenCardInfo and
    /// PurchaseUpgradeCard use later.
    /// </summary>
    private void SetCardInfo(ref UpgradableCardReferences[] cardRef, ref int[] cardCurrentPossessNumber, ref int[] cardLevel)
    {
        for (int i = 0; i < cardCurrentPossessNumber.Length; i++)
        {
            // A null cardImage marks a locked card, so locked cards are left untouched.
            if (cardRef[i].cardImage != null)
            {
                // Stored levels start at 0 but are shown from 1. A stored level of 0 displays as
                // "1".
                cardRef[i].cardLevelText.text = "" + (cardLevel[i] + 1);
                if (cardRef[i].weapon)
                {
                    // The cost table is indexed by the current level. A level past the end of
                    // needGoldAmount throws IndexOutOfRangeException.
                    weaponUpgradePrice[i] = CardInfoManager.Instance.needGoldAmount[cardLevel[i]];
                    cardRef[i].priceText.text = weaponUpgradePrice[i].ToString();

                    cardRef[i].cardPossessText.text = "" + cardCurrentPossessNumber[i] + "/" + CardInfoManager.Instance.needCardNumber[cardLevel[i]];
                    // The gauge fill is owned divided by needed. Owning 3 of 5 shows "3/5" with a
                    // fill of 0.6. The float cast keeps integer division from truncating that to
                    // 0.
                    cardRef[i].cardPossessGuage.fillAmount = (float)cardCurrentPossessNumber[i] / CardInfoManager.Instance.needCardNumber[cardLevel[i]];

                    // The "new" badge shows until OpenCardInfo marks the card as seen.
                    cardRef[i].newCard.SetActive(!DataManager.Instance.notNewWeaponcard[i]);
                }
                else
                {
                    towerUpgradePrice[i] = CardInfoManager.Instance.needGoldAmountForTower[cardLevel[i]];
                    cardRef[i].priceText.text = towerUpgradePrice[i].ToString();

                    cardRef[i].cardPossessText.text = "" + cardCurrentPossessNumber[i] + "/" + CardInfoManager.Instance.needCardNumberForTower[cardLevel[i]];
                    cardRef[i].cardPossessGuage.fillAmount = (float)cardCurrentPossessNumber[i] / CardInfoManager.Instance.needCardNumberForTower[cardLevel[i]];

                    cardRef[i].newCard.SetActive(!DataManager.Instance.notNewTowercard[i]);
                }
                cardRef[i].cardImage.sprite = cardRef[i].cardInfo.sprite;
                cardRef[i].cardImage.SetNativeSize();
                // Each unlocked card that is not equipped is moved to the front in ascending index
                // order, so the last one processed ends up first. With cards 0 and 2 unlocked and
                // card 1 locked, the panel order becomes 2, 0, 1.
                if (cardRef[i].cardGameObject.transform.parent != equippedPanel)
                {
                    cardRef[i].cardGameObject.transform.SetAsFirstSibling();
                }
            }
        }
    }
    /// <summary>
    /// Creates one Money object per card level entry, so SetCardInfo always has a slot to assign
    /// into.
    /// </summary>
    private void InitCreatePriceObject()
    {
        weaponUpgradePrice = new Money[DataManager.Instance.weaponCardLevel.Length];
        towerUpgradePrice = new Money[DataManager.Instance.towerCardLevel.Length];

        for (int i = 0; i < weaponUpgradePrice.Length; i++)
        {
            weaponUpgradePrice[i] = new Money();
        }
        for (int i = 0; i < towerUpgradePrice.Length; i++)
        {
            towerUpgradePrice[i] = new Money();
        }
    }
    #endregion

    #region 카드 버튼
    /// <summary>
    /// Wires the four buttons of each card that was unlocked at creation. Locked cards have null
    /// buttons and are skipped.
    /// </summary>
    private void InitAddButtonListener()
    {
        for (int i = 0; i < weaponCardRef.Length; i++)
        {
            // A separate copy per iteration is needed because C# for-loop variables are shared
            // across iterations. Without it, every lambda would see the final value of i.
            int cardNum = i;
            if (weaponCardRef[i].cardButton != null)
            {
                // Only the card button's listeners are cleared first. The info, upgrade and use
                // buttons simply have a listener added.
                weaponCardRef[i].cardButton.onClick.RemoveAllListeners();
                weaponCardRef[i].cardButton.onClick.AddListener(() => OpenCardSettingPanel(weaponCardRef[cardNum].cardSetting, cardNum, true));
                weaponCardRef[i].infoButton.onClick.AddListener(() => OpenCardInfo(true, cardNum));
                weaponCardRef[i].upgradeButton.onClick.AddListener(() => OpenCardInfo(true, cardNum));
                weaponCardRef[i].useButton.onClick.AddListener(() => ReadyToChangeEquippedCard(true, cardNum));
            }
        }
        for (int i = 0; i < towerCardRef.Length; i++)
        {
            int cardNum = i;
            if (towerCardRef[i].cardButton != null)
            {
                towerCardRef[i].cardButton.onClick.RemoveAllListeners();
                towerCardRef[i].cardButton.onClick.AddListener(() => OpenCardSettingPanel(towerCardRef[cardNum].cardSetting, cardNum, false));
                towerCardRef[i].infoButton.onClick.AddListener(() => OpenCardInfo(false, cardNum));
                towerCardRef[i].upgradeButton.onClick.AddListener(() => OpenCardInfo(false, cardNum));
                towerCardRef[i].useButton.onClick.AddListener(() => ReadyToChangeEquippedCard(false, cardNum));
            }
        }
    }

    /// <summary>
    /// Wires a single card the same way InitAddButtonListener does. AddCard calls it after a locked
    /// card becomes usable.
    /// </summary>
    private void AddButtonListener(bool weapon, int cardNum)
    {
        if (weapon)
        {
            if (weaponCardRef[cardNum].cardButton != null)
            {
                weaponCardRef[cardNum].cardButton.onClick.RemoveAllListeners();
                weaponCardRef[cardNum].cardButton.onClick.AddListener(() => OpenCardSettingPanel(weaponCardRef[cardNum].cardSetting, cardNum, true));
                weaponCardRef[cardNum].infoButton.onClick.AddListener(() => OpenCardInfo(true, cardNum));
                weaponCardRef[cardNum].upgradeButton.onClick.AddListener(() => OpenCardInfo(true, cardNum));
                weaponCardRef[cardNum].useButton.onClick.AddListener(() => ReadyToChangeEquippedCard(true, cardNum));
            }
        }
        else
        {
            if (towerCardRef[cardNum].cardButton != null)
            {
                towerCardRef[cardNum].cardButton.onClick.RemoveAllListeners();
                towerCardRef[cardNum].cardButton.onClick.AddListener(() => OpenCardSettingPanel(towerCardRef[cardNum].cardSetting, cardNum, false));
                towerCardRef[cardNum].infoButton.onClick.AddListener(() => OpenCardInfo(false, cardNum));
                towerCardRef[cardNum].upgradeButton.onClick.AddListener(() => OpenCardInfo(false, cardNum));
                towerCardRef[cardNum].useButton.onClick.AddListener(() => ReadyToChangeEquippedCard(false, cardNum));
            }
        }
    }

    /// <summary>
    /// Starts an equip swap. It closes the info panel, sets changingState, and disables every card
    /// button except those of the cards already equipped in the group being changed. A weapon swap
    /// then completes at once. A tower swap waits for the player to pick the slot to replace.
    /// </summary>
    private void ReadyToChangeEquippedCard(bool weapon, int changingCardNum)
    {
        SoundManager.Instance.ClickSound();
        cardInfoPanel.SetActive(false);

        changingState = true;

        for (int i = 0; i < weaponCardRef.Length; i++)
        {
            if (weaponCardRef[i].cardButton != null)
            {
                // For a weapon swap, every weapon card except the equipped one is disabled. For a
                // tower swap, all weapon cards are disabled.
                if (i != DataManager.Instance.selectedWeaponNum || !weapon)
                {
                    weaponCardRef[i].cardButton.enabled = false;
                }
            }
        }
        for (int i = 0; i < towerCardRef.Length; i++)
        {
            if (towerCardRef[i].cardButton != null)
            {
                // && binds tighter than ||, so this reads as "not in any of the four slots, or
                // this is a weapon swap". A tower swap therefore leaves only the equipped towers
                // clickable, and a weapon swap disables every tower.
                if (i != DataManager.Instance.selectedTowerNum[0] && i != DataManager.Instance.selectedTowerNum[1]
                    && i != DataManager.Instance.selectedTowerNum[2] && i != DataManager.Instance.selectedTowerNum[3] || weapon)
                {
                    towerCardRef[i].cardButton.enabled = false;
                }
            }
        }

        if (weapon)
        {
            changingWeaponNum = changingCardNum;
            // Hides the setting overlay of the card being equipped. Its sibling index is still
            // held in prevSiblingIndex, and ChangeEquippedCard uses that index to place the card
            // it swaps out.
            weaponCardRef[changingWeaponNum].cardSetting.gameObject.SetActive(false);

            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardButton.onClick.RemoveAllListeners();
            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardButton.onClick.AddListener(() => ChangeEquippedCard(true, -1, false));
            // There is only one weapon slot, so no choice is needed. The listener added just above
            // is replaced inside this call.
            ChangeEquippedCard(true, -1, false);
        }
        else
        {
            changingTowerNum = changingCardNum;
            towerCardRef[changingTowerNum].cardSetting.gameObject.SetActive(false);

            // Each equipped tower's button now picks its own slot, and its "Changable" animation
            // flag marks it as selectable. Empty slots that are unlocked and have a placeholder
            // are also made selectable, and ChangeEquippedCard destroys the placeholder when one
            // is chosen.
            for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
            {
                if (DataManager.Instance.selectedTowerNum[i] >= 0)
                {
                    int slotNum = i;
                    towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardButton.onClick.RemoveAllListeners();
                    towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardButton.onClick.AddListener(() => ChangeEquippedCard(false, slotNum, false));
                    towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardGameObject.GetComponent<Animator>().SetBool("Changable", true);
                }
                else if (DataManager.Instance.selectedTowerNum[i] < 0 && DataManager.Instance.towerEquipable[i] && emptyTowerCards[i] != null)
                {
                    int slotNum = i;
                    Button btn = emptyTowerCards[i].GetComponentInChildren<Button>();
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => ChangeEquippedCard(false, slotNum, true));
                }
            }
        }
    }

    /// <summary>
    /// Finishes a swap. The card leaving a slot goes back to its grid at prevSiblingIndex, and the
    /// card being equipped moves into equippedPanel at the slot's index. The DataManager selection
    /// is updated, and every card button is restored to its normal behavior. towerSlotNum is
    /// ignored for weapons, and emptyCard tells whether the chosen tower slot held a placeholder
    /// rather than a card.
    /// </summary>
    private void ChangeEquippedCard(bool weapon, int towerSlotNum, bool emptyCard)
    {
        // 장착 가능하도록
        equipHorizontallayout.enabled = true;
        // The layouts were frozen while a setting was open. They must be active again so the
        // reparented cards get arranged in their new parents.
        weaponGridlayout.enabled = true;
        towerGridlayout.enabled = true;

        if (weapon)
        {
            // The index is copied into a local, so the new listener keeps pointing at this card
            // after selectedWeaponNum changes below.
            int weaponNum = DataManager.Instance.selectedWeaponNum;
            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardButton.onClick.RemoveAllListeners();
            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardButton.onClick.AddListener(() => OpenCardSettingPanel(weaponCardRef[weaponNum].cardSetting,
                weaponNum, true));

            // The outgoing weapon takes the sibling index that the incoming card had in the grid,
            // so the two cards trade places.
            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardGameObject.transform.SetParent(weaponPanel);
            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardGameObject.transform.SetSiblingIndex(prevSiblingIndex);

            weaponCardRef[DataManager.Instance.selectedWeaponNum].useButton.enabled = true;
            weaponCardRef[DataManager.Instance.selectedWeaponNum].useButton.GetComponent<Image>().material = null;
            weaponCardRef[DataManager.Instance.selectedWeaponNum].useText.material = null;

            // Clears the open-setting tracking, because the card that owned it is leaving the
            // grid.
            weaponCardRef[changingWeaponNum].cardSetting.gameObject.SetActive(false);
            prevSiblingIndex = -1;
            prevCardSetting = null;

            weaponCardRef[changingWeaponNum].cardGameObject.transform.SetParent(equippedPanel);
            // Index 2 is the weapon's fixed position between tower slots 1 and 2 in equippedPanel.
            weaponCardRef[changingWeaponNum].cardGameObject.transform.SetSiblingIndex(2);

            weaponCardRef[changingWeaponNum].useButton.enabled = false;
            weaponCardRef[changingWeaponNum].useButton.GetComponent<Image>().material = grayMat;
            weaponCardRef[changingWeaponNum].useText.material = grayMat;

            // changingWeaponNum is reset to -1 once it has been committed to DataManager.
            DataManager.Instance.selectedWeaponNum = changingWeaponNum;
            changingWeaponNum = -1;

            weaponCardRef[DataManager.Instance.selectedWeaponNum].cardGameObject.GetComponent<Animator>().SetTrigger("Change");
        }
        else
        {
            // Only the tower branch plays a click here. The weapon path already played one in
            // ReadyToChangeEquippedCard.
            SoundManager.Instance.ClickSound();
            // When replacing an equipped tower, that tower's button goes back to opening its
            // setting. The empty-slot listeners are cleared, and the outgoing tower returns to the
            // tower grid with its use button active again.
            if (!emptyCard)
            {
                for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
                {
                    if (DataManager.Instance.selectedTowerNum[i] >= 0)
                    {
                        int towerNum = DataManager.Instance.selectedTowerNum[i];
                        towerCardRef[towerNum].cardButton.onClick.RemoveAllListeners();
                        towerCardRef[towerNum].cardButton.onClick.AddListener(() => OpenCardSettingPanel(towerCardRef[towerNum].cardSetting,
                            towerNum, false));
                    }
                }
                for (int i = 0; i < emptyTowerCards.Length; i++)
                {
                    if (emptyTowerCards[i] != null)
                    {
                        emptyTowerCards[i].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    }
                }

                towerCardRef[DataManager.Instance.selectedTowerNum[towerSlotNum]].cardGameObject.transform.SetParent(towerPanel);
                towerCardRef[DataManager.Instance.selectedTowerNum[towerSlotNum]].cardGameObject.transform.SetSiblingIndex(prevSiblingIndex);

                towerCardRef[DataManager.Instance.selectedTowerNum[towerSlotNum]].useButton.enabled = true;
                towerCardRef[DataManager.Instance.selectedTowerNum[towerSlotNum]].useButton.GetComponent<Image>().material = null;
                towerCardRef[DataManager.Instance.selectedTowerNum[towerSlotNum]].useText.material = null;

                // Turns off the "Changable" flag that ReadyToChangeEquippedCard set on every
                // equipped tower.
                for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
                {
                    if (DataManager.Instance.selectedTowerNum[i] >= 0)
                    {
                        towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardGameObject.GetComponent<Animator>().SetBool("Changable", false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < emptyTowerCards.Length; i++)
                {
                    if (emptyTowerCards[i] != null)
                    {
                        emptyTowerCards[i].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    }
                }
                for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
                {
                    if (DataManager.Instance.selectedTowerNum[i] >= 0)
                    {
                        int towerNum = DataManager.Instance.selectedTowerNum[i];
                        towerCardRef[towerNum].cardButton.onClick.RemoveAllListeners();
                        towerCardRef[towerNum].cardButton.onClick.AddListener(() => OpenCardSettingPanel(towerCardRef[towerNum].cardSetting,
                            towerNum, false));
                    }
                }

                // Choosing an empty slot removes its placeholder so the incoming tower can take
                // its place in the panel.
                Destroy(emptyTowerCards[towerSlotNum]);
                for (int i = 0; i < DataManager.Instance.selectedTowerNum.Length; i++)
                {
                    if (DataManager.Instance.selectedTowerNum[i] >= 0)
                    {
                        towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardGameObject.GetComponent<Animator>().SetBool("Changable", false);
                    }
                }
            }

            // The steps from here are shared by both tower cases: place the incoming card, gray
            // out its use button and record it in the chosen slot.
            towerCardRef[changingTowerNum].cardSetting.gameObject.SetActive(false);
            prevSiblingIndex = -1;
            prevCardSetting = null;

            towerCardRef[changingTowerNum].cardGameObject.transform.SetParent(equippedPanel);
            // Slot indices are mapped past the weapon at index 2. Slot 1 becomes index 1, while
            // slot 2 becomes index 3 and slot 3 becomes index 4.
            int siblingNum = 0;
            if (towerSlotNum < 2)
            {
                siblingNum = towerSlotNum;
            }
            else
            {
                siblingNum = towerSlotNum + 1;
            }
            towerCardRef[changingTowerNum].cardGameObject.transform.SetSiblingIndex(siblingNum);

            towerCardRef[changingTowerNum].useButton.enabled = false;
            towerCardRef[changingTowerNum].useButton.GetComponent<Image>().material = grayMat;
            towerCardRef[changingTowerNum].useText.material = grayMat;

            // Writes the swap into the saved selection. towerSlotNum must be a valid slot index,
            // which the listeners set up in ReadyToChangeEquippedCard supply.
            DataManager.Instance.selectedTowerNum[towerSlotNum] = changingTowerNum;
            changingTowerNum = -1;
        }

        // Leaves swap mode and re-enables every card button that ReadyToChangeEquippedCard
        // disabled.
        changingState = false;

        for (int i = 0; i < weaponCardRef.Length; i++)
        {
            if (weaponCardRef[i].cardButton != null)
                weaponCardRef[i].cardButton.enabled = true;
        }
        for (int i = 0; i < towerCardRef.Length; i++)
        {
            if (towerCardRef[i].cardButton != null)
                towerCardRef[i].cardButton.enabled = true;
        }
    }

    /// <summary>
    /// Opens a card's setting overlay, or closes it if the same card is clicked again. First it
    /// decides whether the level-up button or the info button is shown. Then it freezes the
    /// layouts, puts back any card that was previously raised, and raises the clicked card to the
    /// end of its panel so its overlay is drawn above its neighbors.
    /// </summary>
    private void OpenCardSettingPanel(Transform settingPanel, int cardNum, bool weapon)
    {
        // Ignored during a swap, so card clicks there reach only the listeners that
        // ReadyToChangeEquippedCard installed.
        if (changingState) return;
        SoundManager.Instance.ClickSound();
        if (weapon)
        {
            // The card can be upgraded once owned copies reach the count needed for its level.
            // With 5 needed, owning 5 or more shows the level-up button instead of the info
            // button.
            if (DataManager.Instance.weaponCardCurrentPossessNumber[cardNum] >= CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[cardNum]])
            {
                weaponCardRef[cardNum].upgradable = true;
                weaponCardRef[cardNum].upgradeButton.gameObject.SetActive(true);
                weaponCardRef[cardNum].infoButton.gameObject.SetActive(false);
            }
            else
            {
                weaponCardRef[cardNum].upgradable = false;
                weaponCardRef[cardNum].upgradeButton.gameObject.SetActive(false);
                weaponCardRef[cardNum].infoButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if (DataManager.Instance.towerCardCurrentPossessNumber[cardNum] >= CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[cardNum]])
            {
                towerCardRef[cardNum].upgradable = true;
                towerCardRef[cardNum].upgradeButton.gameObject.SetActive(true);
                towerCardRef[cardNum].infoButton.gameObject.SetActive(false);
            }
            else
            {
                towerCardRef[cardNum].upgradable = false;
                towerCardRef[cardNum].upgradeButton.gameObject.SetActive(false);
                towerCardRef[cardNum].infoButton.gameObject.SetActive(true);
            }
        }


        // With the layouts disabled, moving the card to the last sibling changes only the draw
        // order and does not move cards on screen.
        equipHorizontallayout.enabled = false;
        weaponGridlayout.enabled = false;
        towerGridlayout.enabled = false;

        // Puts back the card raised by the previous click and hides its overlay before handling
        // this one.
        if (prevSiblingIndex >= 0)
        {
            prevCardSetting.transform.parent.SetSiblingIndex(prevSiblingIndex);
            prevCardSetting.SetActive(false);
        }

        /////////////다시 누르면 닫기
        if ((prevSiblingIndex == settingPanel.parent.GetSiblingIndex() && prevCardSetting.transform.parent.parent == settingPanel.parent.parent)
            || changingState)
        {

            // This runs when the click lands on the card that was just put back, judged by the
            // same sibling index under the same panel, and it acts as a close. If prevSiblingIndex
            // is -1, the index comparison fails first, so prevCardSetting is never read while it
            // is null.
            prevSiblingIndex = -1;
            prevCardSetting = null;

            return;
        }

        // The index is recorded before the move, so it can be restored later.
        prevSiblingIndex = settingPanel.parent.GetSiblingIndex();
        prevCardSetting = settingPanel.gameObject;

        settingPanel.parent.SetAsLastSibling();

        settingPanel.gameObject.SetActive(true);
    }
    #endregion

    #region 장착된 슬롯 초기설정
    /// <summary>
    /// Fills equippedPanel in slot order: each slot gets its tower card, an empty placeholder if
    /// the slot is unlocked, or a locked placeholder otherwise. The weapon is then added and moved
    /// to index 2, which pushes slots 2 and 3 to indices 3 and 4.
    /// </summary>
    private void InitSetEquippedCard()
    {
        // A negative entry in selectedTowerNum means the slot has no tower.
        for (int i=0; i < DataManager.Instance.selectedTowerNum.Length; i++)
        {
            if (DataManager.Instance.selectedTowerNum[i] >= 0)
            {
                towerCardRef[DataManager.Instance.selectedTowerNum[i]].cardGameObject.transform.SetParent(equippedPanel);
                // Equipped cards cannot be equipped again, so their use buttons are disabled and
                // grayed.
                towerCardRef[DataManager.Instance.selectedTowerNum[i]].useButton.enabled = false;
                towerCardRef[DataManager.Instance.selectedTowerNum[i]].useButton.GetComponent<Image>().material = grayMat;
                towerCardRef[DataManager.Instance.selectedTowerNum[i]].useText.material = grayMat;
            }
            else
            {
                if (DataManager.Instance.towerEquipable[i])
                {
                    // Empty placeholders get no listener here. ReadyToChangeEquippedCard wires
                    // them only during a tower swap.
                    emptyTowerCards[i] = Instantiate(towerCard_empty, equippedPanel);
                }
                else
                {
                    int slotNum = i;
                    // Locked placeholders open the slot-purchase panel. The slot index is copied
                    // into a local so each lambda keeps its own slot.
                    lockedTowerCards[i] = Instantiate(towerCard_locked, equippedPanel);
                    Button btn = lockedTowerCards[i].GetComponentInChildren<Button>();
                    btn.onClick.RemoveAllListeners();
                    btn.onClick.AddListener(() => OpenUnlockSlotPurchasePanel(slotNum));
                }
            }
        }

        // Reparenting appends the weapon at the end, after all four slot objects, and the final
        // SetSiblingIndex(2) moves it into position.
        weaponCardRef[DataManager.Instance.selectedWeaponNum].cardGameObject.transform.SetParent(equippedPanel);


        weaponCardRef[DataManager.Instance.selectedWeaponNum].useButton.enabled = false;
        weaponCardRef[DataManager.Instance.selectedWeaponNum].useButton.GetComponent<Image>().material = grayMat;
        weaponCardRef[DataManager.Instance.selectedWeaponNum].useText.material = grayMat;

        weaponCardRef[DataManager.Instance.selectedWeaponNum].cardGameObject.transform.SetSiblingIndex(2);
    }
    #endregion

    #region 카드 정보 띄우기
    /// <summary>
    /// Fills the shared info panel for one card and rewires the panel's level-up and use buttons
    /// for that card. It also marks the card as seen, puts the card back at its grid position, and
    /// decides which stats show a next-level gain.
    /// </summary>
    private void OpenCardInfo(bool weapon, int cardNumber)
    {
        if(weapon)
        {
            // Saving the seen flag here makes the badge stay hidden the next time SetCardInfo
            // runs.
            DataManager.Instance.notNewWeaponcard[cardNumber] = true;
            weaponCardRef[cardNumber].newCard.SetActive(!DataManager.Instance.notNewWeaponcard[cardNumber]);
        }
        else
        {
            DataManager.Instance.notNewTowercard[cardNumber] = true;
            towerCardRef[cardNumber].newCard.SetActive(!DataManager.Instance.notNewTowercard[cardNumber]);
        }


        SoundManager.Instance.ClickSound();

        // Re-enabled because opening the info panel replaces the raised setting overlay.
        equipHorizontallayout.enabled = true;
        weaponGridlayout.enabled = true;
        towerGridlayout.enabled = true;

        cardInfoPanel.SetActive(true);

        // The use button starts active and is grayed only if the card is already equipped.
        cardInfo_useButton.enabled = true;
        cardInfo_useButton.GetComponent<Image>().material = null;
        cardInfo_useButtonText.material = null;

        // All optional lines start hidden. Each branch below shows only the lines that apply.
        for (int i = 0; i < cardInfo_statLines_upgradable.Length; i++)
        {
            cardInfo_statLines_upgradable[i].SetActive(false);
        }

        if (weapon)
        {
            if (DataManager.Instance.selectedWeaponNum == cardNumber)
            {
                cardInfo_useButton.enabled = false;
                cardInfo_useButton.GetComponent<Image>().material = grayMat;
                cardInfo_useButtonText.material = grayMat;
            }
        }
        else
        {
            // A tower counts as equipped if any of the four slots holds its number.
            if (DataManager.Instance.selectedTowerNum[0] == cardNumber || DataManager.Instance.selectedTowerNum[1] == cardNumber
                || DataManager.Instance.selectedTowerNum[2] == cardNumber || DataManager.Instance.selectedTowerNum[3] == cardNumber)
            {
                cardInfo_useButton.enabled = false;
                cardInfo_useButton.GetComponent<Image>().material = grayMat;
                cardInfo_useButtonText.material = grayMat;
            }
        }

        cardInfo_skillLine.SetActive(false);
        for (int i = 0; i < cardInfo_statLines.Length; i++)
        {
            cardInfo_statLines[i].SetActive(false);
        }

        if (weapon)
        {
            weaponCardRef[cardNumber].cardSetting.gameObject.SetActive(false);
            // Puts the card back where OpenCardSettingPanel raised it from. prevSiblingIndex
            // itself is kept so a swap started from this panel can still use it.
            weaponCardRef[cardNumber].cardGameObject.transform.SetSiblingIndex(prevSiblingIndex);

            cardInfo_weaponImageGB.SetActive(true);
            cardInfo_towerImageGB.SetActive(false);

            for (int i = 0; i < cardInfo_statLines.Length; i++)
            {
                cardInfo_statLines[i].SetActive(true);
            }

            // The cast assumes the weapon catalog holds PlayerWeapon entries. Any other type
            // throws InvalidCastException.
            PlayerWeapon wpn = (PlayerWeapon)weaponCardRef[cardNumber].cardInfo;

            cardInfo_weaponImage.sprite = wpn.sprite;
            cardInfo_weaponImage.SetNativeSize();

            cardInfo_titleText.text = wpn.title_kr;
            cardInfo_subtitleText.text = "TYPE: " + wpn.type_kr;
            cardInfo_explanationText.text = wpn.explanation_kr;

            // The same 1-based level and owned/needed ratio that SetCardInfo shows on the card.
            cardInfo_currentWeaponLevelText.text = "" + (DataManager.Instance.weaponCardLevel[cardNumber] + 1);
            cardInfo_currentWeaponPossessCardText.text = "" + DataManager.Instance.weaponCardCurrentPossessNumber[cardNumber] + "/" +
                CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[cardNumber]];
            cardInfo_currentWeaponPossessCardGuage.fillAmount = (float)DataManager.Instance.weaponCardCurrentPossessNumber[cardNumber] / CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[cardNumber]];

            for (int i = 0; i < cardInfo_statLines.Length; i++)
            {
                cardInfo_statInfo[i].text = wpn.statName_kr[i];
            }
            // "0.#" keeps at most one decimal and drops a trailing zero, so 1.5 shows as "1.5" and
            // 2.0 as "2".
            cardInfo_statNumber[1].text = wpn.shootDelay.ToString("0.#") + "/s";
            cardInfo_statNumber[2].text = wpn.maxBulletNumber.ToString("0");
            cardInfo_statNumber[3].text = wpn.oneShotBulletNumber.ToString("0");
            cardInfo_statNumber[4].text = wpn.reloadDelay.ToString("0.#") + "/s";


            cardInfo_priceText.text = weaponUpgradePrice[cardNumber].ToString();
            // The next-level gain appears only if the player can afford the upgrade and the card's
            // upgradable flag is set.
            if (DataManager.Instance.currentGold >= weaponUpgradePrice[cardNumber] && weaponCardRef[cardNumber].upgradable)
            {
                cardInfo_statLines_upgradable[0].SetActive(true);
                // Unity UI rich text colors the "+gain" part, and the first stat line is switched
                // on to show it.
                cardInfo_statNumber[0].text = CardInfoManager.Instance.CurrentWeaponDamage(cardNumber).ToString("0.#") + "<color=#F00085FF> +" +
                    CardInfoManager.Instance.NextLevelUpIncreaseWeaponDamage(cardNumber).ToString("0.#") + "</color>";

                cardInfo_upgradeButtonGoldImage.material = null;
                cardInfo_upgradeButtonImage.material = null;
                cardInfo_levelUpText.material = null;
                cardInfo_priceText.material = null;
                cardInfo_upgradeButton.enabled = true;
            }
            else
            {
                // Without an affordable upgrade, only the current damage is shown and every part
                // of the level-up button is grayed and disabled.
                cardInfo_statNumber[0].text = CardInfoManager.Instance.CurrentWeaponDamage(cardNumber).ToString("0.#");

                cardInfo_upgradeButtonGoldImage.material = grayMat;
                cardInfo_upgradeButtonImage.material = grayMat;
                cardInfo_levelUpText.material = grayMat;
                cardInfo_priceText.material = grayMat;
                cardInfo_upgradeButton.enabled = false;
            }
        }
        else
        {
            towerCardRef[cardNumber].cardSetting.gameObject.SetActive(false);
            towerCardRef[cardNumber].cardGameObject.transform.SetSiblingIndex(prevSiblingIndex);

            cardInfo_weaponImageGB.SetActive(false);
            cardInfo_towerImageGB.SetActive(true);

            cardInfo_skillLine.SetActive(true);
            // Towers use only the first three stat lines.
            for (int i = 0; i < 3; i++)
            {
                cardInfo_statLines[i].SetActive(true);
            }

            // The cast assumes the tower catalog holds Tower entries.
            Tower twr = (Tower)towerCardRef[cardNumber].cardInfo;

            cardInfo_towerImage.sprite = twr.sprite;
            cardInfo_towerImage.SetNativeSize();

            cardInfo_titleText.text = twr.title_kr;
            cardInfo_subtitleText.text = "TYPE: " + twr.type_kr;
            cardInfo_explanationText.text = twr.explanation_kr;

            cardInfo_currentTowerLevelText.text = "" + (DataManager.Instance.towerCardLevel[cardNumber] + 1);
            cardInfo_currentTowerPossessCardText.text = "" + DataManager.Instance.towerCardCurrentPossessNumber[cardNumber] + "/" +
                CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[cardNumber]];
            cardInfo_currentTowerPossessCardGuage.fillAmount = (float)DataManager.Instance.towerCardCurrentPossessNumber[cardNumber] / CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[cardNumber]];

            for (int i = 0; i < 3; i++)
            {
                cardInfo_statInfo[i].text = twr.statName_kr[i];
            }

            cardInfo_skillExplanation.text = twr.skillExplanation_kr;
            // Active skills show their cooldown, and passive skills show a dash.
            if (twr.isActive)
            {
                cardInfo_skillTypeText.text = "ACTIVE";
                cardInfo_coolTimeAmountText.text = twr.coolTime.ToString("0.#") + "s";
            }
            else
            {
                cardInfo_skillTypeText.text = "PASSIVE";
                cardInfo_coolTimeAmountText.text = "-";
            }

            cardInfo_priceText.text = towerUpgradePrice[cardNumber].ToString();

            // The upgrade condition is the same as for weapons. Attacking towers show damage, fire
            // delay and a firing-mode label, while support towers show percentage bonuses.
            if (DataManager.Instance.currentGold >= towerUpgradePrice[cardNumber] && towerCardRef[cardNumber].upgradable)
            {
                if (twr.isAttackable)
                {
                    cardInfo_statLines_upgradable[0].SetActive(true);
                    cardInfo_statNumber[0].text = CardInfoManager.Instance.CurrentTowerDamage(cardNumber).ToString("0.#") + "<color=#F00085FF> +" +
                        CardInfoManager.Instance.NextLevelUpIncreaseTowerDamage(cardNumber).ToString("0.#") + "</color>";
                    cardInfo_statNumber[1].text = twr.shootDelay.ToString("0.#") + "/s";
                    // shootType 0, 1 and 2 each set a fixed label. Any other value leaves the
                    // third stat text unchanged from before.
                    if (twr.shootType == 0)
                    {
                        cardInfo_statNumber[2].text = "조준";
                    }
                    else if (twr.shootType == 1)
                    {
                        cardInfo_statNumber[2].text = "회전";
                    }
                    else if (twr.shootType == 2)
                    {
                        cardInfo_statNumber[2].text = "유도";
                    }
                }
                else
                {
                    // Support bonuses are stored as fractions and shown as percentages, so 0.05
                    // displays as "5%". All three lines get their current value first, and only
                    // the bonuses this tower actually has are then rewritten with a next-level
                    // gain.
                    cardInfo_statNumber[0].text = (CardInfoManager.Instance.CurrentTowerIncreaseHP(cardNumber) * 100).ToString("0.#") + "%";
                    cardInfo_statNumber[1].text = (CardInfoManager.Instance.CurrentTowerIncreaseDP(cardNumber) * 100).ToString("0.#") + "%";
                    cardInfo_statNumber[2].text = (CardInfoManager.Instance.CurrentTowerIncreaseRegeneration(cardNumber) * 100).ToString("0.#") + "%/s";

                    if (twr.increaseHP > 0)
                    {
                        cardInfo_statLines_upgradable[0].SetActive(true);
                        cardInfo_statNumber[0].text = (CardInfoManager.Instance.CurrentTowerIncreaseHP(cardNumber) * 100).ToString("0.#") + "%<color=#F00085FF> +" +
                            CardInfoManager.Instance.NextLevelUpIncreaseTowerHP(cardNumber).ToString("0.#") + "%</color>";
                    }
                    if (twr.increaseDP > 0)
                    {
                        cardInfo_statLines_upgradable[1].SetActive(true);
                        cardInfo_statNumber[1].text = (CardInfoManager.Instance.CurrentTowerIncreaseDP(cardNumber) * 100).ToString("0.#") + "%<color=#F00085FF> +" +
                            CardInfoManager.Instance.NextLevelUpIncreaseTowerDP(cardNumber).ToString("0.#") + "%</color>";
                    }
                    if (twr.regeneration > 0)
                    {
                        cardInfo_statLines_upgradable[2].SetActive(true);
                        cardInfo_statNumber[2].text = (CardInfoManager.Instance.CurrentTowerIncreaseRegeneration(cardNumber) * 100).ToString("0.#") + "%<color=#F00085FF> +" +
                            CardInfoManager.Instance.NextLevelUpIncreaseTowerRegeneration(cardNumber).ToString("0.#") + "%</color>";
                    }
                }

                cardInfo_upgradeButtonGoldImage.material = null;
                cardInfo_upgradeButtonImage.material = null;
                cardInfo_levelUpText.material = null;
                cardInfo_priceText.material = null;
                cardInfo_upgradeButton.enabled = true;
            }
            else
            {
                if (twr.isAttackable)
                {
                    cardInfo_statNumber[0].text = CardInfoManager.Instance.CurrentTowerDamage(cardNumber).ToString("0.#");
                    cardInfo_statNumber[1].text = twr.shootDelay.ToString("0.#") + "/s";
                    if (twr.shootType == 0)
                    {
                        cardInfo_statNumber[2].text = "조준";
                    }
                    else if (twr.shootType == 1)
                    {
                        cardInfo_statNumber[2].text = "회전";
                    }
                    else if (twr.shootType == 2)
                    {
                        cardInfo_statNumber[2].text = "유도";
                    }
                }
                else
                {
                    cardInfo_statNumber[0].text = (CardInfoManager.Instance.CurrentTowerIncreaseHP(cardNumber) * 100).ToString("0.#") + "%";
                    cardInfo_statNumber[1].text = (CardInfoManager.Instance.CurrentTowerIncreaseDP(cardNumber) * 100).ToString("0.#") + "%";
                    cardInfo_statNumber[2].text = (CardInfoManager.Instance.CurrentTowerIncreaseRegeneration(cardNumber) * 100).ToString("0.#") + "%/s";
                }

                cardInfo_upgradeButtonGoldImage.material = grayMat;
                cardInfo_upgradeButtonImage.material = grayMat;
                cardInfo_levelUpText.material = grayMat;
                cardInfo_priceText.material = grayMat;
                cardInfo_upgradeButton.enabled = false;
            }
        }

        // The panel buttons are shared by all cards, so old listeners must be removed or one click
        // would act on every card viewed earlier.
        cardInfo_upgradeButton.onClick.RemoveAllListeners();
        cardInfo_upgradeButton.onClick.AddListener(() => PurchaseUpgradeCard(weapon, cardNumber));

        cardInfo_useButton.onClick.RemoveAllListeners();
        cardInfo_useButton.onClick.AddListener(() => ReadyToChangeEquippedCard(weapon, cardNumber));
    }
    #endregion

    #region 카드 레벨업
    /// <summary>
    /// Spends gold and cards to raise one card's level, then refreshes that group and closes the
    /// info panel. With too little gold it plays an error sound and changes nothing.
    /// </summary>
    private void PurchaseUpgradeCard(bool weapon, int cardNumber)
    {
        if (weapon)
        {
            if (DataManager.Instance.currentGold >= weaponUpgradePrice[cardNumber])
            {
                SoundManager.Instance.BuySound();
                // Money must support >= and -= against currentGold, as used here.
                DataManager.Instance.currentGold -= weaponUpgradePrice[cardNumber];
                // Owned cards are reduced by the requirement of the old level, so this must run
                // before the level is incremented. At level 0 with 7 owned and 5 needed, the card
                // ends up at level 1 with 2 owned.
                DataManager.Instance.weaponCardCurrentPossessNumber[cardNumber] -= CardInfoManager.Instance.needCardNumber[DataManager.Instance.weaponCardLevel[cardNumber]];
                DataManager.Instance.weaponCardLevel[cardNumber]++;
                // Recomputes the price and labels for the new level. This also moves the group's
                // unlocked, unequipped cards to the front again.
                SetCardInfo(ref weaponCardRef, ref DataManager.Instance.weaponCardCurrentPossessNumber, ref DataManager.Instance.weaponCardLevel);
                cardInfoPanel.SetActive(false);

                // The card was already put back by OpenCardInfo, so only the tracking is cleared.
                prevSiblingIndex = -1;
                prevCardSetting = null;
            }
            else
            {
                SoundManager.Instance.ErrorSound();
            }
        }
        else
        {
            if (DataManager.Instance.currentGold >= towerUpgradePrice[cardNumber])
            {
                SoundManager.Instance.BuySound();
                DataManager.Instance.currentGold -= towerUpgradePrice[cardNumber];
                DataManager.Instance.towerCardCurrentPossessNumber[cardNumber] -= CardInfoManager.Instance.needCardNumberForTower[DataManager.Instance.towerCardLevel[cardNumber]];
                DataManager.Instance.towerCardLevel[cardNumber]++;
                SetCardInfo(ref towerCardRef, ref DataManager.Instance.towerCardCurrentPossessNumber, ref DataManager.Instance.towerCardLevel);
                cardInfoPanel.SetActive(false);

                prevSiblingIndex = -1;
                prevCardSetting = null;
            }
            else
            {
                SoundManager.Instance.ErrorSound();
            }
        }
        // Refreshes the currency display, even after a failed purchase.
        mainManager.ResetText();
    }
    #endregion

    /// <summary>
    /// Only clears the tracking. OpenCardInfo had already restored the card's position and hidden
    /// its overlay.
    /// </summary>
    public void CloseCardInfo()
    {
        SoundManager.Instance.ClickSound();
        
        prevSiblingIndex = -1;
        prevCardSetting = null;

        cardInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Puts back any raised card, hides its overlay and re-enables the layouts. AddCard uses it,
    /// and it can also be called from outside this class.
    /// </summary>
    public void ResetCardInfoPanel()
    {
        Debug.Log("changingTowerNum:" + changingTowerNum);
        if (prevCardSetting != null)
        {
            prevCardSetting.transform.parent.SetSiblingIndex(prevSiblingIndex);
            prevCardSetting.SetActive(false);
            prevSiblingIndex = -1;
            prevCardSetting = null;
        }
        towerGridlayout.enabled = true;
        weaponGridlayout.enabled = true;
        equipHorizontallayout.enabled = true;
    }

    /// <summary>
    /// Set by OpenUnlockSlotPurchasePanel and read by PurchaseUnlockSlot, so the panel must be
    /// opened before a purchase.
    /// </summary>
    private int howManySlotUnlock;
    private int whichSlotWannaUnlock;
    private void OpenUnlockSlotPurchasePanel(int slotNum)
    {
        // Ignored during a swap or while a card setting is open.
        if(changingState || prevCardSetting != null)
        {
            return;
        }

        SoundManager.Instance.ClickSound();
        unlockPurchasePanel.SetActive(true);

        howManySlotUnlock = 0;
        whichSlotWannaUnlock = slotNum;
        // Counts the unlocked slots to pick the price. With two slots already unlocked, the price
        // shown is unlockSlotPrice[2].
        for (int i=0; i < DataManager.Instance.towerEquipable.Length; i++)
        {
            if(DataManager.Instance.towerEquipable[i])
            {
                howManySlotUnlock++;
            }
        }
        unlockSlotPriceText.text = "" + unlockSlotPrice[howManySlotUnlock];
    }
    /// <summary>
    /// Spends gems to unlock the slot chosen in OpenUnlockSlotPurchasePanel. It swaps that slot's
    /// locked placeholder for an empty one at the same panel position.
    /// </summary>
    public void PurchaseUnlockSlot()
    {
        // The gems are checked against the same count-based price shown on the panel.
        if(DataManager.Instance.currentGem >= unlockSlotPrice[howManySlotUnlock])
        {
            SoundManager.Instance.BuySound();
            DataManager.Instance.currentGem -= unlockSlotPrice[howManySlotUnlock];
            mainManager.ResetText();

            DataManager.Instance.towerEquipable[whichSlotWannaUnlock] = true;
            // The listener is cleared first, and then the locked placeholder is destroyed.
            lockedTowerCards[whichSlotWannaUnlock].GetComponentInChildren<Button>().onClick.RemoveAllListeners();
            Destroy(lockedTowerCards[whichSlotWannaUnlock]);
            emptyTowerCards[whichSlotWannaUnlock] = Instantiate(towerCard_empty, equippedPanel);

            // Uses the same slot-to-index mapping as ChangeEquippedCard, so the new placeholder
            // skips the weapon at index 2.
            int siblingNum = 0;
            if (whichSlotWannaUnlock < 2)
            {
                siblingNum = whichSlotWannaUnlock;
            }
            else
            {
                siblingNum = whichSlotWannaUnlock + 1;
            }
            emptyTowerCards[whichSlotWannaUnlock].transform.SetSiblingIndex(siblingNum);

            unlockPurchasePanel.SetActive(false);
        }
        else
        {
            SoundManager.Instance.ErrorSound();
        }
    }

    #region Tool 함수
    /// <summary>
    /// Depth-first search for the first descendant with the given name, checking children in order.
    /// It returns null if no descendant matches.
    /// </summary>
    public Transform FindDescendentTransform(Transform searchTransform, string descendantName)
    {
        Transform returnTransform = null;
        int count = searchTransform.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform childTransform = searchTransform.GetChild(i);
            // A child that does not match but has children is searched before moving on. A
            // matching child is returned without searching inside it. If a subtree has no match,
            // the loop continues with the next sibling.
            if (childTransform.name != descendantName && childTransform.childCount > 0)
            {
                Transform found = FindDescendentTransform(childTransform, descendantName);
                if (found != null)
                {
                    returnTransform = found;
                    break; // exit the for loop
                }
            }
            else if (childTransform.name == descendantName)
            {
                returnTransform = childTransform;
                break; // exit the for loop
            }
        }
        // Returns null when nothing matches. Callers that call GetComponent on the result need
        // every name in refName to exist.
        return returnTransform;
    }
    #endregion
}
