/*
 * Exercises the main scene: box opening, the card collection and equipped slots, the card info and
 * upgrade panel, slot unlocking, Money and the per-level stat formulas. Tests change
 * DataManager.Instance in the Game.Start setup callback, so the scene starts from those counts and
 * selections. They then act through click commands or Game.Tap and check both DataManager fields
 * and UI text or hierarchy. weaponCardRef and towerCardRef are indexed by card number. The
 * equipped panel's children are ordered slots, which several assertions index by position.
 */
using System.Globalization;
using System.Linq;
using Lanvabex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainSceneTests
{
    static DataManager Data => DataManager.Instance;
    /// <summary>
    /// Looked up by name on each access, so after a new Game.Start it finds the new scene's
    /// manager.
    /// </summary>
    static CardUpgradeManager Cards => Game.Find<CardUpgradeManager>("CardUpgradeManager");

    /// <summary>
    /// Returns positions rather than objects, e.g. { 0, 1, 3 } when children 0, 1 and 3 have that
    /// name.
    /// </summary>
    static int[] Children(Transform panel, string name) =>
        Enumerable.Range(0, panel.childCount).Where(i => panel.GetChild(i).name == name).ToArray();

    [Fact]
    public void OpeningABoxAddsEachRevealedCardToTheCountsAndListsTheResult()
    {
        Game.Start("main");
        // Cards of both kinds are summed so the total gain can be compared with what the result
        // list shows.
        int cardsBefore = Data.weaponCardCurrentPossessNumber.Sum() + Data.towerCardCurrentPossessNumber.Sum();
        int gemsBefore = Data.currentGem;
        var box = Game.Find<BoxOpenManager>("BoxOpenManager");

        // Each round clicks NextCardButton and lets a second pass until CloseBoxButton exists. The
        // bound of 12 rounds makes a stuck reveal fail the assertions instead of looping forever.
        string output = Game.Do("click HighBoxButton");
        for (int i = 0; i < 12 && Program.Buttons("CloseBoxButton").Count == 0; i++)
            output += Game.Do("click NextCardButton", "run 1");

        Assert.Contains("showing result", output);
        var results = Enumerable.Range(0, box.resultCardContent.childCount).Select(i => box.resultCardContent.GetChild(i)).ToArray();
        Assert.InRange(results.Length, 9, 10);
        // getCardNumber has one leading character before the count, which Substring(1) drops.
        // Entries titled GEM add to gems and all others add to cards.
        int Shown(Transform card, bool gem) => (Game.Text(card, "cardTitleText") == "GEM") == gem ? int.Parse(Game.Text(card, "getCardNumber").Substring(1)) : 0;
        Assert.Equal(Data.weaponCardCurrentPossessNumber.Sum() + Data.towerCardCurrentPossessNumber.Sum() - cardsBefore, results.Sum(r => Shown(r, false)));
        Assert.Equal(Data.currentGem - gemsBefore, results.Sum(r => Shown(r, true)));
        // Every tower owned after opening must have a card button, so new towers become tappable.
        Assert.All(Data.towerCardCurrentPossessNumber.Select((n, t) => (n, t)).Where(c => c.n > 0), c => Assert.NotNull(Cards.towerCardRef[c.t].cardButton));

        Game.Do("click CloseBoxButton");
        Assert.False(box.boxOpenPanel.activeSelf);
        // Closing hides the panel, empties the result list and shows the new gem total.
        Assert.Equal(0, box.resultCardContent.childCount);
        Assert.Equal(Data.currentGem.ToString(), Game.Find<MainManager>("MainManager").gemText.text);

        // The upgrade's bonus goes to a copy of the item box's table, so the table stays as set.
        UpgradeManager.upgrade_increaseGetBoxCardAmount = 5;
        // Both openings use the raised bonus, and it is reset right away so later code sees zero.
        Game.Do("click ItemBoxButton", "click ItemBoxButton");
        UpgradeManager.upgrade_increaseGetBoxCardAmount = 0;
        // Each entry keeps its own totalDropCards, 10 and 15, however often the bonus was applied.
        Assert.Equal(new[] { 10, 15 }, box.ingameBoxTable.Select(drop => drop.totalDropCards));
    }

    [Fact]
    public void TheCollectionAtStartShowsOwnedLockedEquippedEmptyAndLockedSlots()
    {
        Game.Start("main", () =>
        {
            Data.towerCardCurrentPossessNumber[3] = 5;
            Data.selectedTowerNum[1] = 3;
        });

        Transform equipped = Cards.equippedPanel;
        // The weapon card sits at child 2, so tower slots 0 and 1 are children 0 and 1, and slots
        // 2 and 3 are children 3 and 4.
        Assert.Equal(new[] { "EmptySlot(Clone)", "TowerCard(Clone)", "WeaponCard(Clone)", "LockedSlot(Clone)", "LockedSlot(Clone)" },
            Enumerable.Range(0, equipped.childCount).Select(i => equipped.GetChild(i).name));
        Assert.Same(Cards.towerCardRef[3].cardGameObject.transform, equipped.GetChild(1));
        Assert.Same(Cards.weaponCardRef[0].cardGameObject.transform, equipped.GetChild(2));
        // Weapon 0 starts with one of the two cards it needs, so the gauge is half full. It is
        // already equipped, so its use button is disabled.
        Assert.Equal("1/2", Cards.weaponCardRef[0].cardPossessText.text);
        Assert.Equal(0.5f, Cards.weaponCardRef[0].cardPossessGuage.fillAmount);
        Assert.Equal("100", Cards.weaponCardRef[0].priceText.text);
        Assert.False(Cards.weaponCardRef[0].useButton.enabled);
        // Weapon 1 isn't owned, so it has no card button and shows the locked overlay instead of
        // its level.
        Assert.Null(Cards.weaponCardRef[1].cardButton);
        Assert.True(Cards.weaponCardRef[1].unlockCardGB.activeSelf);
        Assert.False(Cards.weaponCardRef[1].levelImageGB.activeSelf);
    }

    [Fact]
    public void TappingACardOpensItsSettingPanelAndTappingAgainClosesIt()
    {
        Game.Start("main", () => Data.weaponCardCurrentPossessNumber[1] = 2);
        var weapon = Cards.weaponCardRef[0];
        var upgradable = Cards.weaponCardRef[1];

        // Weapon 0 has one of two cards, so its settings show info but no upgrade. Weapon 1 has
        // two cards and does show upgrade.
        Assert.Contains("clickClip", Game.Tap(weapon.cardButton));
        Assert.True(weapon.cardSetting.gameObject.activeInHierarchy);
        Assert.True(weapon.infoButton.gameObject.activeSelf);
        Assert.False(weapon.upgradeButton.gameObject.activeSelf);

        // Opening another card's settings closes the open one, and tapping the same card again
        // closes it.
        Game.Tap(upgradable.cardButton);
        Assert.False(weapon.cardSetting.gameObject.activeSelf);
        Assert.True(upgradable.upgradeButton.gameObject.activeSelf);

        Game.Tap(upgradable.cardButton);
        Assert.False(upgradable.cardSetting.gameObject.activeSelf);
    }

    [Fact]
    public void TheInfoPanelShowsWeaponAndTowerStats()
    {
        Game.Start("main", () =>
        {
            Data.weaponCardCurrentPossessNumber[0] = 2;
            Data.towerCardCurrentPossessNumber[0] = 1;
            Data.towerCardCurrentPossessNumber[9] = 2;
        });
        var cards = Cards;

        Game.Tap(cards.weaponCardRef[0].cardButton);
        Game.Tap(cards.weaponCardRef[0].upgradeButton);
        Assert.True(cards.cardInfoPanel.activeSelf);
        Assert.Equal("소총", cards.cardInfo_titleText.text);
        // Here only damage carries the next level's increase, in a color tag.
        Assert.Equal(new[] { "10<color=#F00085FF> +1</color>", "0.2/s", "30", "1", "1.5/s" }, cards.cardInfo_statNumber.Select(t => t.text));
        // Upgrade is enabled with two cards and the starting gold. Use is disabled because weapon
        // 0 is equipped.
        Assert.True(cards.cardInfo_upgradeButton.enabled);
        Assert.False(cards.cardInfo_useButton.enabled);
        Game.Do("click CloseCardInfoButton");
        Assert.False(cards.cardInfoPanel.activeSelf);

        Game.Tap(cards.towerCardRef[0].cardButton);
        // Tower 0 has only one card, so it opens through info, with upgrade disabled and the price
        // in the gray material.
        Game.Tap(cards.towerCardRef[0].infoButton);
        Assert.Equal(new[] { "8", "1/s", "조준" }, cards.cardInfo_statNumber.Take(3).Select(t => t.text));
        Assert.Equal(new[] { "ACTIVE", "10s" }, new[] { cards.cardInfo_skillTypeText.text, cards.cardInfo_coolTimeAmountText.text });
        Assert.False(cards.cardInfo_upgradeButton.enabled);
        Assert.Same(cards.grayMat, cards.cardInfo_priceText.material);
        Game.Do("click CloseCardInfoButton");

        // Defending towers show fractions as percent and the next level's increase in percent points.
        Game.Tap(cards.towerCardRef[9].cardButton);
        // Each next-level increase is a tenth of the current value at level 0, e.g. 10% +1%, 5%
        // +0.5%, 1% +0.1%.
        Game.Tap(cards.towerCardRef[9].upgradeButton);
        Assert.Equal(new[] { "10%<color=#F00085FF> +1%</color>", "5%<color=#F00085FF> +0.5%</color>", "1%<color=#F00085FF> +0.1%</color>" },
            cards.cardInfo_statNumber.Take(3).Select(t => t.text));
        Assert.Equal("PASSIVE", cards.cardInfo_skillTypeText.text);
    }

    [Fact]
    public void LevellingUpSpendsGoldAndCardsOrPlaysTheErrorSound()
    {
        // Three cards against a need of two and a 100 gold price leave 1 card, and 500 starting
        // gold becomes 400.
        Game.Start("main", () => Data.weaponCardCurrentPossessNumber[0] = 3);
        var weapon = Cards.weaponCardRef[0];

        Game.Tap(weapon.cardButton);
        Game.Tap(weapon.upgradeButton);
        string output = Game.Do("click cardInfo_upgradeButton");

        Assert.Contains("buyClip", output);
        Assert.Equal(1, Data.weaponCardLevel[0]);
        Assert.Equal(1, Data.weaponCardCurrentPossessNumber[0]);
        Assert.Equal("400", Data.currentGold.ToString());
        Assert.Equal("400", Game.Find<MainManager>("MainManager").goldText.text);
        // Data level 1 is shown as "2", and the next level needs 4 cards and 200 gold.
        Assert.Equal("2", weapon.cardLevelText.text);
        Assert.Equal("1/4", weapon.cardPossessText.text);
        Assert.Equal("200", weapon.priceText.text);
        Assert.False(Cards.cardInfoPanel.activeSelf);

        // With too little gold the button is grayed out, and a purchase only plays the error sound.
        Data.weaponCardCurrentPossessNumber[0] = 4;
        // 150 gold is below the 200 price, so the button is disabled and the click command refuses
        // it. Force-enabling it shows that the purchase still checks gold and only plays
        // errorClip.
        Data.currentGold = new Money(150);
        Game.Tap(weapon.cardButton);
        Game.Tap(weapon.upgradeButton);
        Assert.False(Cards.cardInfo_upgradeButton.enabled);
        Assert.Contains("no active, enabled button", Game.Do("click cardInfo_upgradeButton"));
        Cards.cardInfo_upgradeButton.enabled = true;
        Assert.Contains("errorClip", Game.Do("click cardInfo_upgradeButton"));
        Assert.Equal(1, Data.weaponCardLevel[0]);
        Assert.Equal("150", Data.currentGold.ToString());
    }

    [Fact]
    public void EquippingSwapsTheWeaponAndPutsTowersIntoSlots()
    {
        Game.Start("main", () =>
        {
            Data.weaponCardCurrentPossessNumber[2] = 1;
            Data.towerCardCurrentPossessNumber[3] = 1;
            Data.towerCardCurrentPossessNumber[4] = 1;
        });
        var cards = Cards;

        Game.Tap(cards.weaponCardRef[2].cardButton);
        // Weapon 2 moves into the equipped panel, and weapon 0 returns to the weapon panel with
        // its use button enabled.
        Game.Tap(cards.weaponCardRef[2].useButton);
        Assert.Equal(2, Data.selectedWeaponNum);
        Assert.Same(cards.equippedPanel, cards.weaponCardRef[2].cardGameObject.transform.parent);
        Assert.Same(cards.weaponPanel, cards.weaponCardRef[0].cardGameObject.transform.parent);
        Assert.True(cards.weaponCardRef[0].useButton.enabled);

        Game.Tap(cards.towerCardRef[3].cardButton);
        Game.Tap(cards.towerCardRef[3].useButton);
        // The number is the 1-based index among EmptySlot buttons, so 2 is slot 1.
        Game.Do("click EmptySlot 2");
        Assert.Equal(new[] { -1, 3, -1, -1 }, Data.selectedTowerNum);
        Assert.Equal(new[] { 1 }, Children(cards.equippedPanel, "TowerCard(Clone)"));
        Assert.Single(Children(cards.equippedPanel, "EmptySlot(Clone)"));

        // Tapping an equipped tower while choosing puts the new tower in its place.
        Game.Tap(cards.towerCardRef[4].cardButton);
        Game.Tap(cards.towerCardRef[4].useButton);
        Game.Tap(cards.towerCardRef[3].cardButton);
        // Tower 3 returns to the tower panel, and tower 4 takes child 1 of the equipped panel.
        Assert.Equal(new[] { -1, 4, -1, -1 }, Data.selectedTowerNum);
        Assert.Same(cards.towerPanel, cards.towerCardRef[3].cardGameObject.transform.parent);
        Assert.Same(cards.towerCardRef[4].cardGameObject.transform, cards.equippedPanel.GetChild(1));
    }

    [Fact]
    public void UnlockingASlotCostsGemsByTheNumberOfOpenSlots()
    {
        Game.Start("main", () => Data.currentGem = 200);
        var cards = Cards;

        Game.Do("click LockedSlot");
        // Each open slot adds 50 to the price: two open slots cost 150 and three cost 200. Buying
        // the slot opens slot 2, which is child 3 after the weapon card.
        Assert.Equal("150", cards.unlockSlotPriceText.text);
        Assert.Contains("buyClip", Game.Do("click PurchaseUnlockButton"));
        Assert.Equal(50, Data.currentGem);
        Assert.Equal(new[] { true, true, true, false }, Data.towerEquipable);
        Assert.Equal(new[] { 0, 1, 3 }, Children(cards.equippedPanel, "EmptySlot(Clone)"));
        Assert.Equal("50", Game.Find<MainManager>("MainManager").gemText.text);

        Game.Do("click LockedSlot");
        Assert.Equal("200", cards.unlockSlotPriceText.text);
        // 50 gems are short of 200, so only errorClip plays and nothing changes.
        Assert.Contains("errorClip", Game.Do("click PurchaseUnlockButton"));
        Assert.Equal(50, Data.currentGem);
        Assert.False(Data.towerEquipable[3]);
    }

    [Fact]
    public void MoneyRoundTripsThroughItsTextAndCompares()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German culture uses different separators, so passing under it shows Money's text and
        // parsing don't depend on the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var large = new Money(123456789012345678);
            // The stored amount rounds this 18-digit value to 123456789012345680. The text shows
            // it in full, so parsing it back gives an equal amount.
            Assert.Equal("123456789012345680", large.ToString());
            Assert.Equal(large.amount, ((Money)large.ToString()).amount);
            Assert.Equal("1500", (new Money(2000) - new Money(500)).ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // The comparisons run after the culture is restored, since they don't use text.
        Assert.True(new Money(100) >= new Money(100));
        Assert.False(new Money(99) >= new Money(100));
        Assert.True(new Money(99) <= new Money(100));
        Assert.Equal(0, new Money().amount);
    }

    [Fact]
    public void StatsGrowByTheRatioPerLevel()
    {
        // Setting levels directly feeds the formulas without going through the upgrade panel.
        Game.Start("main", () =>
        {
            Data.weaponCardLevel[1] = 2;
            Data.towerCardLevel[9] = 1;
        });
        var info = CardInfoManager.Instance;

        // Compared to three decimal places because the stats are floats.
        Assert.Equal(18f, info.CurrentWeaponDamage(1), 3);
        Assert.Equal(1.5f, info.NextLevelUpIncreaseWeaponDamage(1), 3);
        // Tower 9's value grows from 0.1, shown as 10% at level 0, to 0.11 at level 1, a growth of
        // a tenth.
        Assert.Equal(0.11f, info.CurrentTowerIncreaseHP(9), 3);
        Assert.Equal(1f, info.NextLevelUpIncreaseTowerHP(9), 3);
    }
}
