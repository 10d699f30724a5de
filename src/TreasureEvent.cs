/*
 * Resolves a treasure-chest event in a dungeon. It rolls a chain of percent checks to choose a
 * trap, mimic, item, gold or equipment outcome, shows the open-chest image, an icon animation and
 * a message, then grants the reward. Granting goes through TreasureGet, which branches on the
 * shared _eventType field. When the inventory is full, TreasureGet switches to a Replace state and
 * offers a dialog for organizing, after which CheckItemSlotAndGetTreasure retries. A successful
 * grant waits intervalTreasureGet, ends the random event, restores input and fires the stored end
 * callback once; monster drops and an ad-rewarded chest feed the same path.
 */
using System;
using System.Collections;
using UnityEngine;

public class TreasureEvent : MonoBehaviour
{
    public const string IMAGE_TREASURE_CHEST = "Images/Event/Treasure/TreasureChest";
    public const string IMAGE_TREASURE_CHEST_EX = "Images/Event/Treasure/TreasureChest2";
    public const string IMAGE_TREASURE_CHEST_OPEN = "Images/Event/Treasure/TreasureChestOpen";
    public const string IMAGE_TREASURE_CHEST_EX_OPEN = "Images/Event/Treasure/TreasureChestOpen2";


    #region 変数宣言

    /// <summary>
    /// Each percentage is rolled on its own, in the order DoGetTreasure checks them, so a later one
    /// only applies after the earlier rolls fail; if each roll succeeds at its percent, the
    /// defaults give trap 40%, mimic 0.6×0.2 = 12%, item 0.48×0.4 = 19.2%, gold 0.288×0.3 ≈ 8.6%,
    /// and equipment the remaining ≈ 20.2%.
    /// </summary>
    [Header("イベント発生確率（通常）")]
    [SerializeField]
    private int percentTrap = 40;           //罠の確率
    [SerializeField]
    private int percentMimic = 20;          //ミミックの確率
    [SerializeField]
    private int percentItem = 40;           //アイテム入手の確率
    [SerializeField]
    private int percentGold = 30;         //ゴールド入手の確率
    [Header("トラップ宝箱で毒霧の確率")]
    [SerializeField]
    private int percentTrapPoison = 50;     //トラップ宝箱の毒ガスの確率
    [Header("通常の宝箱が出る確率（100 - この値 = 魔石宝箱の確率になります）")]
    [SerializeField]
    private int percentNormalTreasureBox = 75; //通常の宝箱の確率
    [Header("宝箱入手時のメッセージウェイト")]
    [SerializeField]
    private float intervalTreasureGet = 2.5f; //宝箱入手時のメッセージ表示ウェイト
    [SerializeField]
    private int UseCrystalToOpen = 5;
    [SerializeField]
    private Color colorNote = Color.yellow;

    public BattleEvent _BattleEvent;
    public RandomEvent _RandomEvent;
    public ItemManager _ItemLoad;
    public EquipManager _EquipLoad;
    public MaterialManager materialManager;

    [SerializeField] private SpriteAnimation BombAnim;
    [SerializeField] private SpriteAnimation PoisonAnim;

    public enum EventType{
        Normal,
        Trap,               //罠
        TrapMonster,        //罠を踏んでモンスター遭遇
        Itemget,            //アイテム入手
        Equipget,           //装備アイテム入手
        ItemReplace,        //入手アイテムのみ
        EquipReplace,       //入手装備のみ
        CrystalTreasureBox, // 魔石の宝箱
        BuyCrystal,         // 魔石課金
        CrystalGet,
        MaterialGet,
    }

    /// <summary>
    /// Shared state linking the steps: the start coroutines and MonsterDropItemGet set it,
    /// TreasureGet grants by it, and the full-inventory path moves it between the Get and Replace
    /// values.
    /// </summary>
    public EventType _eventType;

    private PlayerData playerData;
    private SoundManager soundManager;
    private RandomEvent randomEvent;
    private DungeonController dungeonController;
    /// <summary>
    /// Replaced on every TreasureGet call, so a call without an argument clears any earlier
    /// callback; TreasureEventEnd runs it and then nulls it.
    /// </summary>
    private Action callbackTreasureEnd;

    #endregion

    #region Public Methods
    /// <summary>
    /// randomEvent and dungeonController come from GetComponent, so both components must sit on the
    /// same GameObject as this one; the manager fields are overwritten here even if set in the
    /// inspector.
    /// </summary>
    private void Awake()
    {
        playerData = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        randomEvent = GetComponent<RandomEvent>();
        dungeonController = GetComponent<DungeonController>();

        _ItemLoad = ItemManager.GetInstance();
        _EquipLoad = EquipManager.GetInstance();

        materialManager = MaterialManager.GetInstance();
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public bool IsCrystalTreasureChest()
    {
        // True when the normal-chest roll fails, so with the default 75 a crystal chest comes
        // about 25% of the time.
        return !Probability.DetectFromPercent(percentNormalTreasureBox);
    }

    public string GetCrystalTreasureMessage()
    {
        var messageBase = StringData.Get(Str.TE_EVENT_START_STONE);
        // The cost note is wrapped in a colorNote color tag and appended after the base text.
        var useMessage = string.Format(StringData.Get(Str.TE_FMT_DESC_USE_STONE), UseCrystalToOpen);
        var useMessageHaco = Lib.GetStringWithColorTag(useMessage, colorNote);
        return messageBase + useMessageHaco;
    }

    public bool IsTrap()
    {
        return Probability.DetectFromPercent(percentTrap);
    }

    public bool IsMimic()
    {
        return Probability.DetectFromPercent(percentMimic);
    }
    public bool IsItemGet()
    {
        return Probability.DetectFromPercent(percentItem);
    }

    public bool IsGold()
    {
        return Probability.DetectFromPercent(percentGold);
    }

    public IEnumerator DoGetTreasure()
    {
        // Input stays disabled for the chosen branch; the trap branch restores it at once, while
        // the coroutine branches restore it themselves when they finish.
        randomEvent.DisableInput(true);

        if (IsTrap())
        {
            randomEvent.InitEvent(RandomEvent.Type.TreasureLocked, dungeonController);
            randomEvent.DisableInput(false);
            yield break;
        }

        // Each branch ends with yield break, so exactly one outcome is started per chest.
        if (IsMimic())
        {
            StartCoroutine(DoMimicStart());
            yield break;
        }

        if (IsItemGet())
        {
            StartCoroutine(DoGetItemStart());
            yield break;
        }

        if (IsGold())
        {
            StartCoroutine(DoGetGoldStart());
            yield break;
        }

        StartCoroutine(DoGetEquipStart());
        yield break;
    }

    public void OpenTreasureForSuccess()
    {
        // Skips every roll and always gives equipment.
        StartCoroutine(DoGetEquipStart());
    }

    public bool IsTrapPoison()
    {
        return Probability.DetectFromPercent(percentTrapPoison);
    }

    #endregion

    #region Coroutine
    IEnumerator DoMimicStart()
    {

        // The random event is closed before the battle is raised, so the mimic fight replaces the
        // chest screen.
        randomEvent.EndEvent(true);

        //敵用
        int floor = dungeonController.GetCurrentFloor();
        // Enemy data is looked up by dungeon id and current floor.
        var data = DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, floor);

        BattleEvent.GetInstance().BattleEventRaise(data, BattleEvent.EnemyType.Mimic, false);

        _eventType = EventType.TrapMonster;
        yield return new WaitForSeconds(intervalTreasureGet);

        randomEvent.DisableInput(false);
    }

    IEnumerator DoGetItemStart()
    {
        randomEvent.SetImage(IMAGE_TREASURE_CHEST_OPEN);

        // TreasureGet later reads the name from _ItemLoad._ItemData rather than from param.
        var param = _ItemLoad.ShowItem(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());

        var messageBase = StringData.Get(Str.TE_FMT_FIND_ITEM);
        var message = string.Format(messageBase, param.Name);

        ShowGetItem(param.ImagePath, message);

        yield return new WaitForSeconds(intervalTreasureGet);

        _eventType = EventType.Itemget;

        TreasureGet();
    }

    IEnumerator DoGetGoldStart()
    {
        randomEvent.SetImage(IMAGE_TREASURE_CHEST_OPEN);

        _EquipLoad.ShowEquip(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());

        // Gold grows with the square of the dungeon level: level 3 gives 3×3×10 = 90.
        int addGold = dungeonController.DungeonData.Level * dungeonController.DungeonData.Level * 10;

        playerData.AddGold(addGold);

        var messageBase = StringData.Get(Str.TE_FMT_GET_GOLD);
        var message = string.Format(messageBase, addGold);

        ShowGetItem("Images/Icon/Coin", message);

        yield return new WaitForSeconds(intervalTreasureGet);

        // Gold ends the event here without calling TreasureGet, so no end callback runs on this
        // path.
        randomEvent.EndEvent(true);
        randomEvent.DisableInput(false);
    }

    IEnumerator DoGetEquipStart()
    {
        // Input is disabled here as well because OpenTreasureForSuccess starts this coroutine
        // without going through DoGetTreasure.
        randomEvent.DisableInput(true);
        randomEvent.SetImage(IMAGE_TREASURE_CHEST_OPEN);

        var param = _EquipLoad.ShowEquip(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());

        var messageBase = StringData.Get(Str.TE_FMT_FIND_ITEM);
        var message = string.Format(messageBase, param.Name);

        ShowGetItem(param.EquipData.ImagePath, message);


        yield return new WaitForSeconds(intervalTreasureGet);
        _eventType = EventType.Equipget;
        TreasureGet();
    }

    public void TreasureGet(Action action = null)
    {
        // Item and equipment grants need a free slot; material and crystal grants always go
        // through.
        callbackTreasureEnd = action;

        var format = StringData.Get(Str.TE_FMT_GET_ITEM);
        string itemName = "";

        switch (_eventType)
        {
            case EventType.Itemget:
                itemName = _ItemLoad._ItemData.Name;
                // A full inventory does not end the event; the state becomes a Replace value so
                // the dialog result can retry the grant.
                if (_ItemLoad.IsCanAddItem(1))
                {
                    _ItemLoad.GetItem();
                    TreasureGetEnd(format, itemName);
                }
                else
                {
                    SetItemFullMessage();
                    _eventType = EventType.ItemReplace;
                }
                break;

            case EventType.Equipget:
                itemName = _EquipLoad._EquipItemInfo.Name;
                if (_EquipLoad.IsCanAddItem())
                {
                    _EquipLoad.GetItem();
                    TreasureGetEnd(format, itemName);
                }
                else
                {
                    SetItemFullMessage();
                    _eventType = EventType.EquipReplace;
                }
                break;

            case EventType.MaterialGet:
                itemName = materialManager._MaterialData.Name;
                materialManager.GetItem();
                TreasureGetEnd(format, itemName);
                break;

            case EventType.CrystalGet:
                var messageBase = StringData.Get(Str.TE_FMT_GET_STONE);
                // The crystal count equals the dungeon level, or 1 when there is no dungeon data.
                int amount = dungeonController.DungeonData != null ? dungeonController.DungeonData.Level : 1;
                playerData.AddCrystal(amount, true);
                // The amount fills the slot that holds the item name in the other cases.
                TreasureGetEnd(messageBase, amount.ToString());
                break;

            default:
                Debug.LogError("TreasureGet no handling!");
                break;
        }
    }

    // 各で行う共通処理
    private void SetItemFullMessage()
    {
        // Input is re-enabled so the player can use the dialog and the windows it opens.
        randomEvent.DisableInput(false);
        var itemName = "";
        // On the first call the state is still Itemget or Equipget; on retries from
        // CheckItemSlotAndGetTreasure it is already a Replace value, so both map to the same name.
        switch (_eventType)
        {
            case EventType.Itemget:
            case EventType.ItemReplace:
                itemName = _ItemLoad._ItemData.Name;
                break;
            case EventType.Equipget:
            case EventType.EquipReplace:
                itemName = _EquipLoad._EquipItemInfo.Name;
                break;
            default:
                Debug.LogError("SetItemFullMessage no handling!");
                break;
        }
        // Yes opens the item or equipment window so slots can be freed; No drops the reward, ends
        // the event and runs the end callback.
        DialogYesNo.Show(0, null, StringData.Format(Str.TE_DIALOG_ITEM_FULL, itemName), Str.TE_BUTTON_ORGANIZE, Str.TE_BUTTON_CANCE_GET,
            (int dialogId, DialogYesNo.Result result) => {
                if (result == DialogYesNo.Result.ButtonYes)
                {
                    UIManager.GetInstance().EnableBottomButton(true);
                    // Only ItemReplace opens the item window; every other state, in practice
                    // EquipReplace, opens the equipment window.
                    bool isItemReplace = _eventType == EventType.ItemReplace;
                    TownManager.WindowType windowType = isItemReplace ? TownManager.WindowType.Item : TownManager.WindowType.Equip;

                    if (isItemReplace)
                    {
                        UIManager.GetInstance().SetEnableBottomItemOnly();
                        dungeonController.TownManager.SetItemWindowControllerIsInOrganize(true);
                    }
                    else
                    {
                        UIManager.GetInstance().SetEnableBottomEquipOnly();
                    }
                    // When the window closes, the bottom buttons are restored and the slot check
                    // runs again, which can reopen this dialog and repeat until a slot frees up or
                    // the player cancels.
                    dungeonController.TownManager.OpenWindow(windowType, () => {
                        UIManager.GetInstance().ResetEnableBottomBottun();
                        UIManager.GetInstance().EnableBottomButton(false);
                        CheckItemSlotAndGetTreasure();
                    });
                }
                else
                {
                    randomEvent.EndEvent(true);
                    TreasureEventEnd();
                }
            });
    }


    public void CheckItemSlotAndGetTreasure()
    {
        // Only the Replace states are handled; any other state does nothing.
        switch (_eventType)
        {
            case EventType.ItemReplace:
                if (_ItemLoad.IsCanAddItem(1))
                {
                    // The state is reset to a Get value because TreasureGet only grants from
                    // those, and the stored callback is passed back so the call does not clear it.
                    _eventType = EventType.Itemget;
                    TreasureGet(callbackTreasureEnd);
                }
                else
                {
                    SetItemFullMessage();
                }
                break;

            case EventType.EquipReplace:
                if (_EquipLoad.IsCanAddItem())
                {
                    _eventType = EventType.Equipget;
                    TreasureGet(callbackTreasureEnd);
                }
                else
                {
                    SetItemFullMessage();
                }
                break;
        }
    }


    private void TreasureGetEnd(string format, string itemName)
    {
        // Input stays locked during the message wait and is restored together with EndEvent in the
        // delayed action.
        randomEvent.DisableInput(true);

        var message = string.Format(format, itemName);
        dungeonController.SetMessage(message, true);

        dungeonController.WaitAction(intervalTreasureGet, () => {
            randomEvent.EndEvent(true);
            randomEvent.DisableInput(false);
            TreasureEventEnd();
        });
    }

    private void TreasureEventEnd()
    {
        if (callbackTreasureEnd != null)
        {
            callbackTreasureEnd();
            // Clearing after the call keeps a later TreasureEventEnd from running the same
            // callback twice.
            callbackTreasureEnd = null;
        }
    }

    public void MonsterDropItemGet(Entity_MonsterData.Param monsterData)
    {
        var messageBase = StringData.Get(Str.TE_FMT_FIND_MONSTER_ITEM);
        string itemName = "";
        string imagePath = "";

        // Drop kinds are checked in this order and the first match wins; a monster with no drop
        // returns without any sound or message.
        if (monsterData.IsHaveDropItem())
        {
            _ItemLoad.ShowItemForBattleEnd(monsterData.DropItemId);
            itemName = _ItemLoad._ItemData.Name;
            imagePath = _ItemLoad._ItemData.ImagePath;
            // Nothing is granted here; the state is left set so that a later TreasureGet can grant
            // the shown drop.
            _eventType = EventType.Itemget;
        }
        else if (monsterData.IsHaveDropEquip())
        {
            _EquipLoad.ShowItemForBattleEnd(monsterData.DropEquipId);
            itemName = _EquipLoad._EquipItemInfo.Name;
            imagePath = _EquipLoad._EquipItemInfo.EquipData.ImagePath;
            _eventType = EventType.Equipget;
        }
        else if (monsterData.IsHaveDropMaterial())
        {
            materialManager.ShowItemForBattleEnd(monsterData.DropMaterialId);
            itemName = materialManager._MaterialData.Name;
            imagePath = materialManager._MaterialData.Path;
            _eventType = EventType.MaterialGet;
        }
        else if (monsterData.IsHaveDropCrystal())
        {
            itemName = StringData.Get(Str.QWC_STONE);
            imagePath = "Images/Icon/Stone";
            _eventType = EventType.CrystalGet;
        }
        else
        {
            return;
        }

        soundManager.PlaySE(SoundManager.SE.TresureGet, true);
        // The message takes the monster name first and the item name second.
        var message = string.Format(messageBase, monsterData.MonsterName, itemName);
        ShowGetItem(imagePath, message);
    }

    public IEnumerator DoGetTreasureExStart(RandomEvent randomEvent)
    {
        // The parameter randomEvent hides the field of the same name, so the ad callbacks act on
        // the instance passed in; the chest style is captured before the ad plays.
        bool isTreasureEx = dungeonController.CurrentDungeonArea.Area == DungeonArea.TypeArea.Straight;
        GameAdManager.Instance.ShowVideo(() => {
            _eventType = EventType.Equipget;
            randomEvent.DisableInput(true);
            randomEvent.SetImage(isTreasureEx ? IMAGE_TREASURE_CHEST_EX_OPEN : IMAGE_TREASURE_CHEST_OPEN);

            // On a rewarded view, equipment comes from the crystal-chest pool and is granted at
            // once through TreasureGet; if the ad fails, only the rare-event state is reset.
            var param = _EquipLoad.ShowCrystalTreasureBoxItem(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());

            var messageBase = StringData.Get(Str.TE_FMT_FIND_ITEM);
            var message = string.Format(messageBase, param.Name);

            ShowGetItem(param.EquipData.ImagePath, message);

            TreasureGet();
            randomEvent.ResetTreasureRareEvent();
        }, () => {
            randomEvent.ResetTreasureRareEvent();
        });


        // This wait is not tied to either ad callback.
        yield return new WaitForSeconds(intervalTreasureGet);
        yield break;
    }
    #endregion

    public void ShowGetItem(string imagePath, string msg)
    {
        // Plays the item-get animation prefab with the given icon, then the sound, then shows the
        // message.
        SpriteAnimation.ShowItemImage(null, "Prefabs/Event/ItemGetAnimation", imagePath, null, 0f);
        soundManager.PlaySE(SoundManager.SE.TresureGet, true);
        dungeonController.SetMessage(msg, true);
    }
}
