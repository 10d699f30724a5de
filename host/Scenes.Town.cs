// The Town scene (the town, the dungeon and its battles share it) and the EndingScene. The windows
// start switched off and the dungeon and battle UI hidden, as the town shows them; the Texts a window
// shows are its children. Layout, in canvas units (1080 x 1920, origin at the centre, y up): the
// battle panel (panelDark, 1080 x 600) is centred at (0, 200) with the monsters on its middle line;
// the hand of five cards (200 x 280 each) lies below it at y = -500, at x = -432, -216, 0, 216, 432.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    const string CardPrefab = "Prefabs/Battle/Card";

    /// <summary>
    /// Fields are addressed by their names as strings throughout, so renaming a field in any
    /// component wired here needs the same change in this method.
    /// </summary>
    static void Town()
    {
        Engine.ArraySizes["DungeonController.listImageMarkerIcon"] = 6;   // one per MarkerType
        Engine.ArraySizes["HeatGaugeManager.listSpriteHeatRate"] = 5;     // heat rate 1..5

        GameObject canvas = Canvas();
        CanvasScaler canvasScaler = canvas.AddComponent<CanvasScaler>();
        // This width also spaces the card screens and covers below: 1080 / 5 cards = 216 apart.
        canvasScaler.referenceResolution = new Vector2(1080, 1920);

        // Managers without a place on the screen
        ScenarioManager scenarioManager = Root("ScenarioManager", typeof(ScenarioManager)).GetComponent<ScenarioManager>();
        Root("Purchaser", typeof(Purchaser));
        Root("AdManager", typeof(AdManager));

        // Town: background, character, message and the four choices
        TownManager town = Child(canvas, "TownManager", typeof(TownManager)).GetComponent<TownManager>();
        Under(town.gameObject, town, "imageBG", "imageCharacter");
        GameObject messageWindow = Child(town.gameObject, "messageWindow2", typeof(Image));
        GameObject selectWindow = Child(town.gameObject, "selectWindow2");
        Set(town, "messageWindow2", messageWindow);
        Set(town, "selectWindow2", selectWindow);
        Under(messageWindow, town, "textMessage");
        for (int i = 1; i <= 4; i++)
        {
            Under(Child(selectWindow, "buttonSelect" + i, typeof(Button)), town, "textSelect" + i);
        }
        Under(town.gameObject, town, "inputDisablePanel", "imageFadeScreen");
        Inactive(town, "inputDisablePanel");
        // The fade screen starts transparent and switched off, so the town opens unfaded.
        Image fadeScreen = (Image)Get(town, "imageFadeScreen");
        fadeScreen.color = Color.clear;
        fadeScreen.gameObject.SetActive(false);

        TextMessageManager textMessageManager = Child(canvas, "TextMessageManager", typeof(TextMessageManager)).GetComponent<TextMessageManager>();
        // The town's message Text is shared, so this must come after the town's textMessage is
        // created above, or it would copy an empty field.
        Set(textMessageManager, "textMessage", Get(town, "textMessage"));
        Under(messageWindow, textMessageManager, "lockTextObject");
        Inactive(textMessageManager, "lockTextObject");

        // "UIManager": the status bar at the top, the bottom bar and the input locks
        GameObject uiObject = Child(canvas, "UIManager", typeof(UIManager), typeof(PlayerStatus));
        UIManager ui = uiObject.GetComponent<UIManager>();
        PlayerStatus status = uiObject.GetComponent<PlayerStatus>();
        GameObject statusBar = Child(uiObject, "panelStatus", typeof(Image));
        Under(statusBar, status, "imageFace", "imageMoon", "textDays", "textTime", "textHp", "textHpMax", "imageHpGauge",
            "imageStaGauge", "textStamina", "textCoinCount", "textStoneCount", "imageTired",
            "imageBleed", "imagePoison", "imageParalysis", "imageStone", "imageCurse",
            "imageBoostAtk", "imageBoostMag", "imageBoostDef", "imageBoostAgi");
        // Obj reads fields filled by the Under call just above, so these lines must follow it.
        Under(Obj(status, "imageStone"), status, "textBadStoneCount");
        Under(Obj(status, "imageCurse"), status, "textCurseCount");
        Under(Obj(status, "imageBoostAtk"), status, "textBoostAtk");
        Under(Obj(status, "imageBoostMag"), status, "textBoostMag");
        Under(Obj(status, "imageBoostDef"), status, "textBoostDef");
        Under(Obj(status, "imageBoostAgi"), status, "textBoostAgi");
        Inactive(status, "imageStone", "imageCurse", "imageBoostAtk", "imageBoostMag", "imageBoostDef", "imageBoostAgi");
        Set(status, "imageWindowChangeColor", statusBar.GetComponent<Image>());
        // The HP text doubles as the status bar's recoloured text.
        Set(status, "textChangeColor", Get(status, "textHp"));
        Set(status, "imageTownWindowChangeColor", messageWindow.GetComponent<Image>());
        Set(status, "textTownChangeColor", Get(town, "textMessage"));

        GameObject bottomBar = Child(uiObject, "panelBottom");
        // Each row gives the child's name and TownManager field, the UIManager field and the lock
        // child's field. The move button is UIManager's buttonDungeon.
        string[][] bottomButtons = {
            new[] { "buttonItem", "buttonItem", "buttonItemLock" },
            new[] { "buttonEquip", "buttonEquip", "buttonEquipLock" },
            new[] { "buttonMove", "buttonDungeon", "buttonDungeonLock" },
            new[] { "buttonStatus", "buttonStatus", "buttonStatusLock" },
            new[] { "buttonSetting", "buttonOption", "buttonOptionLock" },
        };
        foreach (string[] b in bottomButtons)
        {
            GameObject button = Child(bottomBar, b[0], typeof(Button));
            // One Button sits in two fields, TownManager's and UIManager's.
            Set(town, b[0], button.GetComponent<Button>());
            Set(ui, b[1], button.GetComponent<Button>());
            Under(button, ui, b[2]);
        }
        Under(bottomBar, ui, "lockBottomButtonObject");
        Under(uiObject, ui, "panelInputDisable", "cardLock");
        Inactive(ui, "buttonItemLock", "buttonEquipLock", "buttonDungeonLock", "buttonStatusLock", "buttonOptionLock",
            "lockBottomButtonObject", "panelInputDisable", "cardLock");

        // Status window: everything else PlayerStatus shows (filled at the end); the cursor blinks
        // over the stat icons
        GameObject statusWindow = Child(canvas, "statusWindow", typeof(Image));
        statusWindow.SetActive(false);
        Set(town, "statusWindow", statusWindow);
        Under(statusWindow, status, "buttonSelect", "buttonUp");
        Under(Obj(status, "buttonSelect"), status, "textLabelButtnL");
        Under(Obj(status, "buttonUp"), status, "textLabelButtnR");

        // Bottom-bar windows
        ItemWindowController itemWindow = Window<ItemWindowController>(canvas, "itemWindow");
        Slots(itemWindow, typeof(ItemSelect), "itemWindowController", 20);
        Under(itemWindow.gameObject, itemWindow, "buttonUse", "buttonDrop", "buttonSell");
        Label(Obj(itemWindow, "buttonUse"), "Text", Str.IWC_BUTTON_USE);
        Label(Obj(itemWindow, "buttonDrop"), "Text", Str.EWC_BUTTON_DROP);
        Label(Obj(itemWindow, "buttonSell"), "Text", Str.EWC_BUTTON_SELL);
        Set(town, "itemWindow", itemWindow.gameObject);
        Set(town, "itemWindowController", itemWindow);

        EquipWindowController equipWindow = Window<EquipWindowController>(canvas, "equipWindow");
        // 20 slots: the equip slots below EquipType.Max come first, then the carried items.
        Slots(equipWindow, typeof(EquipSelect), "equipWindowController", 20);
        Under(equipWindow.gameObject, equipWindow, "buttonEquip", "buttonTakeOff", "buttonDrop", "buttonSell", "buttonStore");
        Label(Obj(equipWindow, "buttonEquip"), "Text", Str.EWC_BUTTON_EQUIP);
        Label(Obj(equipWindow, "buttonTakeOff"), "Text", Str.EWC_BUTTON_TAKEOFF);
        Label(Obj(equipWindow, "buttonDrop"), "Text", Str.EWC_BUTTON_DROP);
        Label(Obj(equipWindow, "buttonSell"), "Text", Str.EWC_BUTTON_SELL);
        Label(Obj(equipWindow, "buttonStore"), "Text", Str.EWC_BUTTON_STORE);
        Set(town, "equipWindow", equipWindow.gameObject);
        Set(town, "equipWindowController", equipWindow);

        SettingWindowController settingWindow = Window<SettingWindowController>(canvas, "settingWindow");
        Set(town, "settingWindow", settingWindow.gameObject);

        StageSelectWindowController stageSelect = Window<StageSelectWindowController>(canvas, "stageSelectWindow");
        Button[] stageButtons = new Button[8];
        for (int i = 0; i < stageButtons.Length; i++)
        {
            GameObject button = Child(stageSelect.gameObject, "button" + i, typeof(Button));
            Child<Text>(button, "TextName");
            Child<Text>(button, "TextLevel");
            stageButtons[i] = button.GetComponent<Button>();
        }
        // Eight stage buttons; each carries TextName and TextLevel children not held in any field.
        Set(stageSelect, "listButton", stageButtons);
        Under(Child(stageSelect.gameObject, "buttonDungeon", typeof(Button)), stageSelect, "textButtonDungeon");
        Under(Child(stageSelect.gameObject, "buttonQuest", typeof(Button)), stageSelect, "textButtonQuest");
        Set(town, "stageSelectWindow", stageSelect.gameObject);

        // Scenario windows
        TalkWindowController talk = Window<TalkWindowController>(canvas, "talkWindow");
        for (int i = 1; i <= 3; i++)
        {
            Under(talk.gameObject, talk, "imageChara" + i);
            Under(Obj(talk, "imageChara" + i), talk, "textName" + i);
        }
        Set(town, "talkWindow", talk.gameObject);

        QuestWindowController quest = Window<QuestWindowController>(canvas, "questWindow");
        for (int i = 1; i <= 6; i++)
        {
            Under(quest.gameObject, quest, "buttonQuest" + i);
            Under(Obj(quest, "buttonQuest" + i), quest, "textQuestName" + i, "textQuestLevel" + i);
        }
        Under(Child(quest.gameObject, "buttonSelect", typeof(Button)), quest, "textButtonSelect");
        Under(Child(quest.gameObject, "buttonCancel", typeof(Button)), quest, "textButtonCancel");
        Set(town, "questWindow", quest.gameObject);

        ShopWindowController shop = Window<ShopWindowController>(canvas, "shopWindow");
        // ShopWindowController derives from EquipWindowController, so its slots point back at it
        // through the same EquipSelect field.
        Slots(shop, typeof(EquipSelect), "equipWindowController", ShopWindowController.MAX_SHOP_ITEM);
        ItemShopWindowController itemShop = Window<ItemShopWindowController>(canvas, "itemShopWindow");
        Slots(itemShop, typeof(ItemSelect), "itemWindowController", 20);
        StorageWindowController storage = Window<StorageWindowController>(canvas, "storageWindow");
        Slots(storage, typeof(EquipSelect), "equipWindowController", StorageWindowController.MAX_STORAGE_ITEM);

        CharacterSelectWindowController characterSelect = Window<CharacterSelectWindowController>(canvas, "characterSelectWindow");
        Under(Child(characterSelect.gameObject, "buttonSelect", typeof(Button)), characterSelect, "textButtonSelect");
        Under(Child(characterSelect.gameObject, "buttonCancel", typeof(Button)), characterSelect, "textButtonCancel");

        // Store windows, the purchase lock screen (also the ad lock screen) and the game over window
        StoneAddWindowController stoneAdd = Window<StoneAddWindowController>(canvas, "stoneAddWindow");
        OnAdTimeClick adTime = Child(stoneAdd.gameObject, "AdTime", typeof(OnAdTimeClick)).GetComponent<OnAdTimeClick>();
        Under(adTime.gameObject, adTime, "TimeInfo", "WatchBtn");
        Window<RemoveAdsWindowController>(canvas, "removeAdsWindow");

        GameOverWindowController gameOver = Window<GameOverWindowController>(canvas, "gameOverWindow");
        gameOver.gameObject.AddComponent<CanvasGroup>();

        LockScreenForPurchase lockScreen = Window<LockScreenForPurchase>(canvas, "lockScreenForPurchase");
        Under(lockScreen.gameObject, lockScreen, "textTitle", "textMessage", "imageIcon", "buttonQuit");
        Under(Obj(lockScreen, "buttonQuit"), lockScreen, "textQuit");
        // The scenario manager and the game over window share one lock screen and its two Texts.
        foreach (Component c in new Component[] { scenarioManager, gameOver })
        {
            Set(c, "lockScreenForPurchase", lockScreen.gameObject);
            Set(c, "textLockScreen", Get(lockScreen, "textTitle"));
            Set(c, "textLockScreenMessage", Get(lockScreen, "textMessage"));
        }
        Set(gameOver, "imageLockScreen", Get(lockScreen, "imageIcon"));

        BadStatusHelpController badStatusHelp = Child(canvas, "BadStatusHelp", typeof(BadStatusHelpController)).GetComponent<BadStatusHelpController>();
        Under(badStatusHelp.gameObject, badStatusHelp, "badStatusBasePanel");
        Under(Obj(badStatusHelp, "badStatusBasePanel"), badStatusHelp, "textDescription", "imageIcon");
        Inactive(badStatusHelp, "badStatusBasePanel");

        // "BattleEvent": the monster panel with the battle message and buttons, shown only in battle
        GameObject battleObject = Child(canvas, "BattleEvent", typeof(BattleEvent), typeof(HeatGaugeManager), typeof(TutorialController));
        BattleEvent battle = battleObject.GetComponent<BattleEvent>();
        HeatGaugeManager heatGauge = battleObject.GetComponent<HeatGaugeManager>();
        TutorialController tutorial = battleObject.GetComponent<TutorialController>();
        battle.intervalPlayerAttackPre = 0.5f;     // the scene's pauses around a card's result
        battle.intervalPlayerAttackAfter = 1.5f;
        // Clear, so it shows nothing until its colour changes. As an Image it still catches the
        // pointer while active.
        Image flash = Child<Image>(battleObject, "InputDisablePanel");
        flash.color = Color.clear;
        Set(battle, "InputDisablePanel", flash.gameObject);
        Under(battleObject, battle, "SkillWindow");
        Under(Obj(battle, "SkillWindow"), battle, "SkillMainText");
        Inactive(battle, "SkillWindow");

        GameObject panelMonster = Child(battleObject, "panelMonster");
        panelMonster.SetActive(false);
        panelMonster.transform.localPosition = new Vector3(0, 200, 0);
        Set(battle, "panelMonster", panelMonster);
        GameObject panelDark = Child(panelMonster, "panelDark", typeof(Image));
        ((RectTransform)panelDark.transform).sizeDelta = new Vector2(1080, 600);
        Set(battle, "panelDark", panelDark);
        for (int i = 1; i <= 3; i++)
        {
            Under(panelDark, battle, "imageMonster" + i, "textMonster" + i);
            GameObject monster = Obj(battle, "imageMonster" + i);
            monster.SetActive(false);
            // This is relative to panelDark, the text's parent, not to the monster image.
            Obj(battle, "textMonster" + i).transform.localPosition = new Vector3(0, 130, 0);
            Child<Text>(Child(monster, "imageDefDown"), "textDefDownPercent");
            Under(monster, battle, "imageMonster" + i + "HpBar", "textMonsterMiss" + i, "textMonsterDamage" + i, "textMonsterRecovery" + i);
        }
        GameObject battleMessage = Child(panelMonster, "messageWindow", typeof(Image));
        // In panelMonster's space this is 650 on the canvas, 150 above panelDark's top edge (200 +
        // 300 = 500).
        battleMessage.transform.localPosition = new Vector3(0, 450, 0);
        Under(battleMessage, battle, "textMessage");
        Set(status, "imageBattleWindowChangeColor", battleMessage.GetComponent<Image>());
        Set(status, "textBattleChangeColor", Get(battle, "textMessage"));
        Under(panelMonster, battle, "buttonTop", "buttonBottom", "panelParalysisDisable");
        Under(Obj(battle, "buttonTop"), battle, "textButtonTop");
        Under(Obj(battle, "buttonBottom"), battle, "textButtonBottom");
        // The escape button and the bottom button are the same Button.
        Set(battle, "buttonEscape", Get(battle, "buttonBottom"));
        Inactive(battle, "panelParalysisDisable");
        Under(battleObject, tutorial, "TutorialLockPanel", "CardLock", "ItemLock", "StatusLock", "AdvanceLock", "OptionLock");
        Inactive(tutorial, "TutorialLockPanel", "CardLock", "ItemLock", "StatusLock", "AdvanceLock", "OptionLock");
        Under(panelMonster, tutorial, "panelButton", "panelHeatGauge");
        Inactive(tutorial, "panelButton");
        Under(Obj(tutorial, "panelHeatGauge"), heatGauge, "imageHeatBar", "textWeaponSkill_1", "textWeaponSkill_2", "imageHeatButton",
            "imageGaugeFrame", "imageHeatRate", "imageWeapon", "imageWeaponSymbol", "textWeaponSymbolRate");
        // At 50 units per gauge point the bars are 350, 400, 450 and 500 wide.
        HeatGaugeManager.GaugeInfo[] gauges = new HeatGaugeManager.GaugeInfo[4];
        for (int i = 0; i < gauges.Length; i++)
        {
            // ゲージ7～10（拳、短剣、剣・槍、それ以外）
            gauges[i] = new HeatGaugeManager.GaugeInfo { maxGauge = 7 + i, barWidth = (7 + i) * 50 };
        }
        Set(heatGauge, "listGaugeInfo", gauges);

        // "DungeonController": the dungeon's message, choices and marker (hidden in town), the event
        // image and the hand of cards
        GameObject dungeonObject = Child(canvas, "DungeonController", typeof(DungeonController), typeof(RandomEvent), typeof(TreasureEvent), typeof(CardManager));
        DungeonController dungeon = dungeonObject.GetComponent<DungeonController>();
        RandomEvent randomEvent = dungeonObject.GetComponent<RandomEvent>();
        TreasureEvent treasure = dungeonObject.GetComponent<TreasureEvent>();
        CardManager cardManager = dungeonObject.GetComponent<CardManager>();
        Under(dungeonObject, dungeon, "messageWindow1", "selectWindow1", "textDungeonName", "buttonMarker", "lockObject", "inputDisablePanel");
        // The field is a GameObject, so Under gave it a bare child. The Image is added here.
        Obj(dungeon, "messageWindow1").AddComponent<Image>();
        Under(Obj(dungeon, "messageWindow1"), dungeon, "textMessage");
        for (int i = 1; i <= 4; i++)
        {
            Under(Child(Obj(dungeon, "selectWindow1"), "button" + i, typeof(Button)), dungeon, "textButton" + i);
        }
        Under(Obj(dungeon, "buttonMarker"), dungeon, "imageMarker");
        Inactive(dungeon, "messageWindow1", "selectWindow1", "textDungeonName", "buttonMarker", "lockObject", "inputDisablePanel");
        Under(dungeonObject, randomEvent, "imageEvent");
        Inactive(randomEvent, "imageEvent");
        foreach (string anim in new[] { "BombAnim", "PoisonAnim" })
        {
            Set(treasure, anim, Child(dungeonObject, anim, typeof(SpriteAnimation)).GetComponent<SpriteAnimation>());
            Obj(treasure, anim).SetActive(false);
        }

        // The size is set on the loaded prefab, so every card made from it is 200 x 280, and the
        // covers below copy that size.
        GameObject cardPrefab = Resources.Load(CardPrefab) as GameObject;
        ((RectTransform)cardPrefab.transform).sizeDelta = new Vector2(200, 280);
        Set(cardManager, "canvasScaler", canvasScaler);
        Set(cardManager, "cardPrefab", cardPrefab);
        GameObject cardParent = Child(dungeonObject, "cardParent");
        cardParent.transform.localPosition = new Vector3(0, -500, 0);
        ((RectTransform)cardParent.transform).sizeDelta = new Vector2(1080, 300);
        Set(cardManager, "cardParent", cardParent.transform);
        Under(dungeonObject, cardManager, "cardGuard", "cardScreen", "imageSkillButtonEffect");
        GameObject cardScreen = Obj(cardManager, "cardScreen");
        // The screens and the guard sit on the hand's line at y = -500, so each child's x alone
        // places it over a card.
        cardScreen.transform.localPosition = cardParent.transform.localPosition;
        cardScreen.SetActive(false);
        for (int i = 0; i < cardManager.CardMax; i++)
        {
            // x = (i - 2) * 216 gives -432, -216, 0, 216, 432. Subtracting 2 centres the row only
            // when CardMax is 5.
            Child<Image>(cardScreen, "screen" + i).transform.localPosition = new Vector3((i - 2) * canvasScaler.referenceResolution.x / cardManager.CardMax, 0, 0);
        }
        GameObject cardGuard = Obj(cardManager, "cardGuard");
        cardGuard.transform.localPosition = cardParent.transform.localPosition;
        // The stone's covers, one over each card (drawn above the hand, so a shown cover catches
        // the pointer); CardManager shows them two turns apart
        GameObject[] covers = new GameObject[cardManager.CardMax];
        for (int i = 0; i < covers.Length; i++)
        {
            Image cover = Child<Image>(cardGuard, "cover" + i);
            cover.rectTransform.sizeDelta = ((RectTransform)cardPrefab.transform).sizeDelta;
            cover.transform.localPosition = new Vector3((i - 2) * canvasScaler.referenceResolution.x / cardManager.CardMax, 0, 0);
            covers[i] = cover.gameObject;
            covers[i].SetActive(false);
        }
        Set(cardManager, "listCardGuard", covers);

        DungeonScenarioManager dungeonScenario = Child(canvas, "DungeonScenarioManager", typeof(DungeonScenarioManager)).GetComponent<DungeonScenarioManager>();
        Under(dungeonScenario.gameObject, dungeonScenario, "panelScenarioUI");
        GameObject scenarioUI = Obj(dungeonScenario, "panelScenarioUI");
        scenarioUI.SetActive(false);
        Under(scenarioUI, dungeonScenario, "imageCharacter", "textMessage", "buttonSelect1", "buttonSelect2");
        Under(Obj(dungeonScenario, "buttonSelect1"), dungeonScenario, "textSelect1");
        Under(Obj(dungeonScenario, "buttonSelect2"), dungeonScenario, "textSelect2");

        // This must run last so that only fields left empty get children of the status window.
        // Fields placed earlier keep their own parents.
        UnderRest(statusWindow, status);
    }

    static void EndingScene()
    {
        GameObject canvas = Canvas();
        // The ending's one button, wired to SceneFadeManager.MoveScene("Title")
        Label(Child(canvas, "buttonTitle", typeof(Button)), "Text", Str.SETTING_BACK_TITLE);
    }

    // A window under parent carrying its controller, closed as the scene starts.
    static T Window<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = Child(parent, name, typeof(T));
        go.SetActive(false);
        return go.GetComponent<T>();
    }

    // The slots of an equipment or item window: each carries the select component (pointing back at
    // the window) and the slot's Image, with a child Text for the name or price.
    static void Slots(Component window, Type select, string selectField, int count)
    {
        // The array is built with the select type, so it can be stored in a field typed
        // EquipSelect[] or ItemSelect[]. An object[] would not assign.
        Array selects = Array.CreateInstance(select, count);
        Image[] images = new Image[count];
        for (int i = 0; i < count; i++)
        {
            GameObject slot = Child(window.gameObject, "slot" + i, select, typeof(Image));
            Child<Text>(slot, "Text");
            // Each slot's select points back at the window, which receives its clicks.
            Set(slot.GetComponent(select), selectField, window);
            selects.SetValue(slot.GetComponent(select), i);
            images[i] = slot.GetComponent<Image>();
        }
        Set(window, "listItemSelect", selects);
        Set(window, "listItemImage", images);
    }

    // Gives the named fields (GameObject, Text, Image, Button...) new children of parent named as the
    // fields, as the blank fill would but placed under that parent.
    static void Under(GameObject parent, Component component, params string[] fields)
    {
        foreach (string field in fields)
        {
            Type type = FieldOf(component, field).FieldType;
            // A GameObject field gets a bare child. Any other field gets a child carrying a
            // component of the field's type.
            GameObject go = (type == typeof(GameObject)) ? Child(parent, field) : Child(parent, field, type);
            Set(component, field, (type == typeof(GameObject)) ? go : (object)go.GetComponent(type));
        }
    }

    // Every serialized GameObject or engine-component field still empty gets a child of parent.
    static void UnderRest(GameObject parent, Component component)
    {
        // This walks the class chain up to MonoBehaviour. DeclaredOnly reads each class's own
        // fields, including private ones, exactly once.
        for (Type t = component.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                bool isSerialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                // Only GameObject and component types from GameObject's own assembly qualify, so
                // the project's own script types are never created here.
                bool isEngine = f.FieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(GameObject).Assembly);
                // A field already filled is left alone.
                if (isSerialized && isEngine && f.GetValue(component) == null) Under(parent, component, f.Name);
            }
        }
    }

    static void Inactive(Component component, params string[] fields)
    {
        foreach (string field in fields) Obj(component, field).SetActive(false);
    }

    static object Get(Component component, string field)
    {
        return FieldOf(component, field).GetValue(component);
    }

    // The object a GameObject or component field points at.
    static GameObject Obj(Component component, string field)
    {
        object value = Get(component, field);
        // A GameObject field gives itself. Any other value is cast to Component, so the field must
        // hold one.
        return value as GameObject ?? ((Component)value).gameObject;
    }
}
