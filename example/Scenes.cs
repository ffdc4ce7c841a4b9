/*
 * The example host's scenes: what the Unity scenes would hold, built in code. The objects, their
 * wiring, the scenes' button listeners, the card data and tables, and blank art and sounds named
 * after their fields.
 */
using System;
using System.Linq;
using System.Reflection;
using Lanvabex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's objects in code and wires their fields, listeners, data tables and blank
/// assets the way a saved scene would hold them.
/// </summary>
public static class Scenes
{
    /// <summary>Starts the player on the scene; setup runs after the scene woke and before its first frame.</summary>
    public static bool Load(string name, Action setup = null)
    {
        // Any other name leaves build null, so Load fails without asking the host to load
        // anything.
        Action build = name == "main" ? MainScene : name == "battle" ? BattleScene : (Action)null;
        if (build == null)
        {
            return false;
        }
        Host.LoadScene(name, build);
        // setup runs between the build and the first frame, so a caller can adjust the woken
        // objects before anything updates. The run of 1/60 s then gives the scene its first frame.
        setup?.Invoke();
        Host.Run(1 / 60f);
        return true;
    }

    static void MainScene()
    {
        // Data is built first, so the shared managers and their new-game values exist before this
        // scene's own managers are created.
        Data();
        var tree = Add<TreeManager>("TreeManager");
        tree.changeTime = 600;
        tree.maxFlourishedAmount = 10;
        tree.goldPerChange = 10;
        // treeGoldAmount is set by hand because Fill only fills null fields of asset, GameObject
        // and Component types.
        tree.treeGoldAmount = new Money();
        // Fill gives each remaining null reference field of TreeManager a blank asset or a child
        // named after the field, under the tree manager's object.
        Fill(tree, tree.transform);

        Transform canvas = Make("Canvas").transform;
        var main = Add<MainManager>("MainManager", canvas);
        Fill(main, main.transform);
        Btn("ExitButton", canvas, () => SaveAndLoad.Instance.ExitGame());

        var cards = Add<CardUpgradeManager>("CardUpgradeManager", canvas);
        cards.mainManager = main;
        // The layout groups are created first and their transforms reused as the panels, so each
        // panel field and its layout field point at the same object.
        cards.equipHorizontallayout = Make("EquippedPanel", cards.transform).AddComponent<HorizontalLayoutGroup>();
        cards.weaponGridlayout = Make("WeaponPanel", cards.transform).AddComponent<GridLayoutGroup>();
        cards.towerGridlayout = Make("TowerPanel", cards.transform).AddComponent<GridLayoutGroup>();
        cards.equippedPanel = cards.equipHorizontallayout.transform;
        cards.weaponPanel = cards.weaponGridlayout.transform;
        cards.towerPanel = cards.towerGridlayout.transform;
        cards.weaponCard = CardPrefab("WeaponCard");
        cards.towerCard = CardPrefab("TowerCard");
        // The locked and empty slots are plain buttons without listeners, made into prefabs. A
        // null parent makes them roots.
        cards.towerCard_locked = Host.Prefab(Btn("LockedSlot", null, null));
        cards.towerCard_empty = Host.Prefab(Btn("EmptySlot", null, null));
        // The card info panel starts inactive, so its contents stay hidden until the manager shows
        // it.
        cards.cardInfoPanel = Make("CardInfoPanel", cards.transform, false);
        Transform info = cards.cardInfoPanel.transform;
        cards.cardInfo_statLines = new GameObject[5];
        cards.cardInfo_statLines_upgradable = new GameObject[3];
        cards.cardInfo_statInfo = new Text[5];
        cards.cardInfo_statNumber = new Text[5];
        // Each of the five stat lines gets a description and a number text. Only the first three
        // also get an Upgradable marker, which matches the array sizes 5 and 3.
        for (int i = 0; i < 5; i++)
        {
            cards.cardInfo_statLines[i] = Make("StatLine" + i, info);
            cards.cardInfo_statInfo[i] = Add<Text>("StatInfo", cards.cardInfo_statLines[i].transform);
            cards.cardInfo_statNumber[i] = Add<Text>("StatNumber", cards.cardInfo_statLines[i].transform);
            if (i < 3)
                cards.cardInfo_statLines_upgradable[i] = Make("Upgradable", cards.cardInfo_statLines[i].transform);
        }
        // The filter puts only the cardInfo_ fields under the info panel. The other fields stay
        // null for the later Fill, which puts them under the unlock purchase panel.
        Fill(cards, info, field => field.StartsWith("cardInfo_"));
        // Nest moves the image, texts and gauge that Fill put under the info panel beneath their
        // holder object, so they show and hide with it.
        Nest(cards.cardInfo_weaponImageGB, cards.cardInfo_weaponImage, cards.cardInfo_currentWeaponLevelText, cards.cardInfo_currentWeaponPossessCardText, cards.cardInfo_currentWeaponPossessCardGuage);
        Nest(cards.cardInfo_towerImageGB, cards.cardInfo_towerImage, cards.cardInfo_currentTowerLevelText, cards.cardInfo_currentTowerPossessCardText, cards.cardInfo_currentTowerPossessCardGuage);
        Nest(cards.cardInfo_skillLine, cards.cardInfo_skillExplanation, cards.cardInfo_skillTypeText, cards.cardInfo_coolTimeAmountText);
        Btn("CloseCardInfoButton", info, () => cards.CloseCardInfo());
        cards.unlockPurchasePanel = Make("UnlockPurchasePanel", cards.transform, false);
        // One price per slot unlock.
        cards.unlockSlotPrice = new[] { 50, 100, 150, 200 };
        Fill(cards, cards.unlockPurchasePanel.transform);
        Btn("PurchaseUnlockButton", cards.unlockPurchasePanel.transform, () => cards.PurchaseUnlockSlot());

        var box = Add<BoxOpenManager>("BoxOpenManager", canvas);
        box.mainManager = main;
        box.cardUpgradeManager = cards;
        box.boxOpenPanel = Make("BoxOpenPanel", box.transform, false);
        Transform panel = box.boxOpenPanel.transform;
        box.boxGB = new GameObject[4];
        box.boxAnimator = new Animator[4];
        box.boxTop = new RectTransform[4];
        string[] boxNames = { "ItemBox", "LowBox", "MiddleBox", "HighBox" };
        // Each box kind gets a canvas button, a hidden object under the open panel with an
        // Animator, and a Top child.
        for (int i = 0; i < 4; i++)
        {
            // kind copies i so that each lambda keeps its own value. Capturing i itself would give
            // every button the loop's final value, 4.
            int kind = i;
            Btn(boxNames[i] + "Button", canvas, () => box.BoxOpen(kind));
            box.boxGB[i] = Make(boxNames[i], panel, false);
            box.boxAnimator[i] = box.boxGB[i].AddComponent<Animator>();
            box.boxTop[i] = (RectTransform)Make("Top", box.boxGB[i].transform).transform;
        }
        box.cardInfoPanel = Make("BoxCardInfoPanel", panel);
        box.cardInfoPanelAnimator = box.cardInfoPanel.AddComponent<Animator>();
        box.boxCard = Make("BoxCard", box.cardInfoPanel.transform);
        box.resultCardsScrollRect = Make("ResultCards", panel);
        box.resultCardContent = Make("ResultCardContent", box.resultCardsScrollRect.transform).transform;
        box.showNextCardButtonGB = Btn("NextCardButton", panel, () => box.ShowCardInfo());
        box.closeBoxPanelButtonGB = Btn("CloseBoxButton", panel, () => box.CloseBoxPanel());
        // The box fields still null are filled under BoxCard. Nest then moves each card image
        // under its background object.
        Fill(box, box.boxCard.transform);
        Nest(box.weaponCardBGImageGB, box.weaponCardImage);
        Nest(box.towerCardBGImageGB, box.towerCardImage);
        box.green = new Color(0, 1, 0);
        box.purple = new Color(0.5f, 0, 1);
        // Two entries with rarities 40 and 60 decide between a weapon card and a tower card.
        box.chooseWhichCard = new[]
        {
            new BoxOpenManager.ChooseWhichCard { dropRarity = 40, isWeapon = true },
            new BoxOpenManager.ChooseWhichCard { dropRarity = 60, isWeapon = false },
        };
        // Drops(few, many) pairs rarity 70 with the smaller card count and rarity 30 with the
        // larger. For example, the low box gives 20 cards at 70 and 30 cards at 30.
        box.ingameBoxTable = Drops(10, 15);
        box.lowBoxTable = Drops(20, 30);
        box.middleBoxTable = Drops(60, 80);
        box.highBoxTable = Drops(150, 200);
        // Four entries each, as many as there are box kinds.
        box.gemAppearRatio = new[] { 0.2f, 0.3f, 0.5f, 0.8f };
        box.getGemAverage = new[] { 5, 10, 30, 80 };
    }

    static void BattleScene()
    {
        Data();
        var game = Add<GameManager>("GameManager");
        game.maxHP = 100;
        game.hpText = Add<Text>("HPText", game.transform);
        // The text starts at the full HP because GameManager changes it only when damage is taken.
        game.hpText.text = "100";
        game.shotPos = Make("ShotPos", game.transform).transform;
        // The player's shots start from (0, -4).
        game.shotPos.position = new Vector3(0, -4, 0);
        Add<CardManager>("CardManager");

        // Each entry is a pool name, its prefab and its size. The names are the ones the spawner's
        // tables below refer to.
        var enemies = Pooler("EnemyObjectPooler",
            ("Melee", Enemy<MeleeEnemy>("Melee", 30, 1.5f, 5), 5),
            ("Range", RangeEnemyPrefab("Range", 20, 2, 3, false), 5),
            ("Bomber", Enemy<SelfDestructiveEnemy>("Bomber", 15, 1.2f, 10), 5),
            ("Trash", Enemy<SelfDestructiveEnemy>("Trash", 5, 2, 2, e => e.trash = true), 5),
            ("MiniBoss", Enemy<MeleeEnemy>("MiniBoss", 150, 1, 15, e => e.boss = true), 1),
            ("Boss", RangeEnemyPrefab("Boss", 300, 1, 10, true), 1));
        var boxes = Pooler("BoxObjectPooler", ("Box", Enemy<Enemy>("Box", 10, 0, 0), 2));
        // The pools Bullet0 to Bullet3 match each weapon's bulletType "Bullet" + i.
        // EnemyProjectile matches the ranged enemies' projectileName. Each pool holds 20.
        Pooler("BulletObjectPooler", Enumerable.Range(0, 4)
            .Select(i => ("Bullet" + i, Collider(Make("Bullet" + i).AddComponent<Bullet>(), 0.2f, 0.4f), 20))
            .Append(("EnemyProjectile", Collider(Make("EnemyProjectile").AddComponent<EnemyProjectile>(), 0.2f, 0.2f), 20)).ToArray());
        Pooler("ParticleObjectPooler", ("Explosion", Host.Prefab(Make("Explosion")), 3));

        var spawner = Add<Spawner>("Spawner");
        spawner.enemyObjectPooler = enemies;
        spawner.boxObjectPooler = boxes;
        // Five spawn points sit at y 6, at x = i − 2, so from −2 to 2.
        spawner.spawnPos = Enumerable.Range(0, 5).Select(i => At(Make("SpawnPos" + i, spawner.transform), i - 2, 6)).ToArray();
        spawner.bossSpawnPos = At(Make("BossSpawnPos", spawner.transform), 0, 6);
        string[] names = { "Melee", "Range", "Bomber" };
        // Eight themes rotate the same three names. Theme 0 gives Melee, Range, Bomber. Theme 1
        // gives Range, Bomber, Melee. Theme 3 repeats theme 0.
        spawner.enemies = Enumerable.Range(0, 8).Select(theme => new Spawner.EnemyName
        {
            enemyName = new[] { names[theme % 3], names[(theme + 1) % 3], names[(theme + 2) % 3] },
            trashName = new[] { "Trash" },
            mini = "MiniBoss",
            boss = "Boss",
            enemySpawnRate = 3,
            trashSpawnRate = 5,
            maxSpecies = new[] { 1, 2, 3, 3, 3 },
        }).ToArray();
        spawner.boxName = new[] { "Box" };

        // TouchPanel gets the battle's GameManager directly rather than looking it up.
        Add<TouchPanel>("TouchPanel").gameManager = game;
        var warning = Add<WarningSFX>("Warning");
        warning.spawner = spawner;
        warning.gameObject.AddComponent<Animator>();
        // Each wall is tagged with its own name. The two Endline walls, at y 8 and y −6.5, are
        // what Bullet deactivates on.
        Wall("Base", 0, -4.5f, 8, 1);
        Wall("Barrier", -2, -3, 1.5f, 0.3f);
        Wall("Endline", 0, 8, 20, 1);
        Wall("Endline", 0, -6.5f, 20, 1);
    }

    // The managers that both scenes hold, with a new game's data.
    static void Data()
    {
        // The new-game values. SaveAndLoad overwrites them with saved ones.
        var data = Add<DataManager>("DataManager");
        data.currentGold = new Money(500);
        data.currentGem = 300;
        data.weaponCardLevel = new int[4];
        // Only weapon 0 starts with a card, and only it is marked as not new.
        data.weaponCardCurrentPossessNumber = new[] { 1, 0, 0, 0 };
        data.towerCardLevel = new int[10];
        data.towerCardCurrentPossessNumber = new int[10];
        // All four tower slots start empty (−1), and only the first two can be equipped.
        data.selectedTowerNum = new[] { -1, -1, -1, -1 };
        data.towerEquipable = new[] { true, true, false, false };
        data.upgradeLevel = new int[6];
        data.inhouseInstalled = new bool[3];
        data.notNewWeaponcard = new[] { true, false, false, false };
        data.notNewTowercard = new bool[10];

        var info = Add<CardInfoManager>("CardInfoManager");
        string[] weaponNames = { "소총", "산탄총", "레이저", "로켓" };
        // Weapon stats grow with the index. Weapon 2, for example, does 20 damage with a 0.4 s
        // delay and fires 3 bullets.
        info.weapons = Enumerable.Range(0, 4).Select(i => (UpgradableCard)new PlayerWeapon
        {
            name = "Weapon" + i, title_en = "Weapon" + i, title_kr = weaponNames[i], type_kr = "무기", explanation_kr = weaponNames[i] + " 설명",
            sprite = new Sprite { name = "Weapon" + i },
            statName_kr = new[] { "공격력", "공격 속도", "탄창", "발사 수", "재장전" },
            damage = 10 + 5 * i, shootDelay = 0.2f + 0.1f * i, maxBulletNumber = 30, oneShotBulletNumber = i + 1,
            reloadDelay = 1.5f, bulletSpeed = 15, bulletType = "Bullet" + i, weaponNumber = i,
        }).ToArray();
        // Towers 0 to 5 attack and towers 6 to 9 defend. The buffs go to 6 (HP), 7 (defense) and 8
        // (regeneration), and tower 9 gets all three.
        info.towers = Enumerable.Range(0, 10).Select(i => (UpgradableCard)new Tower
        {
            name = "Tower" + i, title_en = "Tower" + i, title_kr = "타워" + i, type_kr = i < 6 ? "공격" : "방어", explanation_kr = "타워 설명",
            sprite = new Sprite { name = "Tower" + i },
            statName_kr = i < 6 ? new[] { "공격력", "공격 속도", "발사 방식" } : new[] { "체력", "방어력", "회복" },
            skillExplanation_kr = "스킬 설명", isActive = i % 2 == 0, coolTime = 10,
            isAttackable = i < 6, damage = 8 + 2 * i, shootDelay = 1, oneShotBulletNumber = 1, bulletSpeed = 10, bulletType = "Bullet0", shootType = i % 3,
            increaseHP = i == 6 || i == 9 ? 0.1f : 0, increaseDP = i == 7 || i == 9 ? 0.05f : 0, regeneration = i == 8 || i == 9 ? 0.01f : 0,
        }).ToArray();
        // Weapons and towers share one card table and one gold table. Cards needed are 2 << level
        // (2, 4, … 1024 at level 9), and gold is 100 << level (100, 200, … 51200).
        info.needCardNumber = info.needCardNumberForTower = Enumerable.Range(0, 10).Select(level => 2 << level).ToArray();
        info.needGoldAmount = info.needGoldAmountForTower = Enumerable.Range(0, 10).Select(level => new Money(100 << level)).ToArray();
        info.increaseRatio = 0.1f;

        Add<SaveAndLoad>("SaveAndLoad");
        var sound = Add<SoundManager>("SoundManager");
        // Fill does not handle arrays, so the clip arrays are built here, each clip named after
        // the field plus its index.
        Fill(sound, sound.transform);
        sound.weaponBulletClip = Clips("weaponBulletClip", 4);
        sound.towerBulletClip = Clips("towerBulletClip", 3);
        sound.multiShotClip = Clips("multiShotClip", 3);
        sound.bulletHittedClip = Clips("bulletHittedClip", 3);
        sound.enemyNormalShotClip = Clips("enemyNormalShotClip", 2);
        sound.enemyMultiShotClip = Clips("enemyMultiShotClip", 2);
        sound.enemyNormalDeathClip = Clips("enemyNormalDeathClip", 2);
        sound.enemyTrashDeathClip = Clips("enemyTrashDeathClip", 2);
    }

    /// <summary>
    /// SetParent with false keeps the new object's local values. A null parent makes it a root, and
    /// the active flag is set after parenting.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Make(name, parent).AddComponent<T>();

    /// <summary>
    /// A button gets an Image as well. A null action leaves onClick without listeners.
    /// </summary>
    static GameObject Btn(string name, Transform parent, UnityAction action)
    {
        var go = Make(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        if (action != null)
            button.onClick.AddListener(action);
        return go;
    }

    // Gives each still-empty field of comp that which picks a blank asset or a new child named after the field.
    static void Fill(object comp, Transform parent, Func<string, bool> which = null)
    {
        // Only public instance fields are considered. Fields already set, or rejected by which,
        // are skipped. Sprite, Material and AudioClip get new blank instances, and GameObject,
        // Transform, Button and other Component types get a new child named after the field. Other
        // types, such as ints, arrays and Money, are left alone.
        foreach (FieldInfo field in comp.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            if (field.GetValue(comp) != null || (which != null && !which(field.Name)))
                continue;
            if (type == typeof(Sprite) || type == typeof(Material) || type == typeof(AudioClip))
                field.SetValue(comp, Activator.CreateInstance(type));
            else if (type == typeof(GameObject))
                field.SetValue(comp, Make(field.Name, parent));
            else if (type == typeof(Transform) || type == typeof(RectTransform))
                field.SetValue(comp, Make(field.Name, parent).transform);
            else if (type == typeof(Button))
                field.SetValue(comp, Btn(field.Name, parent, null).GetComponent<Button>());
            else if (typeof(Component).IsAssignableFrom(type))
                field.SetValue(comp, Make(field.Name, parent).AddComponent(type));
            // Blank assets are given the field's name here. Components are skipped because their
            // name is their object's, which Make already set.
            if (field.GetValue(comp) is UnityEngine.Object asset && !(asset is Component))
                asset.name = field.Name;
        }
    }

    // Puts the parts that a panel shows or hides with it under it.
    static void Nest(GameObject panel, params Component[] parts)
    {
        // SetParent with its default keeps each part's world position.
        foreach (Component part in parts)
            part.transform.SetParent(panel.transform);
    }

    static AudioClip[] Clips(string name, int count) => Enumerable.Range(0, count).Select(i => new AudioClip { name = name + i }).ToArray();

    static BoxOpenManager.DropCard[] Drops(int few, int many) => new[]
    {
        new BoxOpenManager.DropCard { dropRarity = 70, totalDropCards = few },
        new BoxOpenManager.DropCard { dropRarity = 30, totalDropCards = many },
    };

    /// <summary>
    /// A card prefab is a background button holding the image, level, gauge and count texts. It
    /// also has hidden UnlockCard, New and CardSetBG objects, the last holding the Info, Use and
    /// Upgrade buttons.
    /// </summary>
    static GameObject CardPrefab(string name)
    {
        var card = Make(name);
        card.AddComponent<Animator>();
        var bg = Btn("CardBG", card.transform, null).transform;
        Add<Image>("MainImage", bg);
        Add<Text>("LevelText", Make("LevelImage", bg).transform);
        var gauge = Add<Image>("CardGuageBG", bg).transform;
        Add<Image>("CardGuageFG", gauge);
        Add<Text>("CardNumberText", gauge);
        Make("UnlockCard", bg, false);
        Make("New", bg, false);
        var setting = Make("CardSetBG", card.transform, false).transform;
        Add<Text>("InfoText", Btn("InfoButton", setting, null).transform);
        Add<Text>("UseText", Btn("UseButton", setting, null).transform);
        Add<Text>("PriceText", Btn("UpgradeButton", setting, null).transform);
        return Host.Prefab(card);
    }

    static ObjectPooler Pooler(string name, params (string name, GameObject prefab, int size)[] pools)
    {
        var pooler = Add<ObjectPooler>(name);
        // One Pool per tuple, in the given order.
        pooler.pools = pools.Select(p => new ObjectPooler.Pool { name = p.name, prefab = p.prefab, size = p.size }).ToArray();
        return pooler;
    }

    static GameObject Collider(Component comp, float width, float height)
    {
        // The collider gets the given width and height before the object is made into a prefab.
        comp.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return Host.Prefab(comp.gameObject);
    }

    static GameObject Enemy<T>(string name, float hp, float speed, float damage, Action<T> set = null) where T : Enemy
    {
        var go = Make(name);
        // The Enemy tag is what Bullet checks before calling TakeDamage.
        go.tag = "Enemy";
        var enemy = go.AddComponent<T>();
        enemy.hp = hp;
        enemy.speed = speed;
        enemy.basicDamage = damage;
        // Bombers explode with the "Explosion" pool in ParticleObjectPooler.
        if (enemy is SelfDestructiveEnemy bomber)
            bomber.explosionParticleName = "Explosion";
        // set runs after the defaults, so it can change any of them.
        set?.Invoke(enemy);
        return Collider(enemy, 0.8f, 0.8f);
    }

    // A ranged enemy's shotPos child holds its shot points: one for a normal enemy, four fanned ones for the boss.
    static GameObject RangeEnemyPrefab(string name, float hp, float speed, float damage, bool boss)
    {
        // The boss fires 3 shots and stops at y 4, while a normal ranged enemy fires 1 and stops
        // at y 3. The boss's four shot points turn by −30 + 20i degrees: −30, −10, 10 and 30.
        return Enemy<RangeEnemy>(name, hp, speed, damage, enemy =>
        {
            enemy.boss = boss;
            enemy.projectileName = "EnemyProjectile";
            enemy.projectileSpeed = 6;
            enemy.shootCount = boss ? 3 : 1;
            enemy.minimumGoalY = boss ? 4 : 3;
            Transform shotPos = Make("shotPos", enemy.transform).transform;
            for (int i = 0; i < (boss ? 4 : 1); i++)
            {
                Make("ShotPoint" + i, shotPos).transform.localRotation = Quaternion.Euler(0, 0, boss ? -30 + 20 * i : 0);
            }
        });
    }

    static Transform At(GameObject go, float x, float y)
    {
        // The position is set in world space, with z 0.
        go.transform.position = new Vector3(x, y, 0);
        return go.transform;
    }

    static void Wall(string tag, float x, float y, float width, float height)
    {
        var go = At(Make(tag), x, y).gameObject;
        // The tag equals the object's name, so both Endline walls share one tag.
        go.tag = tag;
        go.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
    }
}
