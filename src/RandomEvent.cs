/*
 * Picks and runs the non-combat encounters in a dungeon area: a weighted roll picks an event type,
 * a fixed table gives each type its message, image and up to four command buttons, and button
 * presses are sent to coroutines that apply the outcome. The roll uses percentages loaded per
 * dungeon and floor by InitPercent. InitEvent stores the current EventData, and DoSelection reads
 * it when a button is pressed. IsEventRunning also reads it, and EndEvent or ExitEvent clear it.
 * Most outcome coroutines share one order: disable input, show a message, wait, apply the effect,
 * call EndEvent, then re-enable input. Some outcomes hand off to card selection, a shop window or
 * a battle instead.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RandomEvent : MonoBehaviour
{
    /// <summary>
    /// GetRandomEvent draws only from the values before Max, mapping Max itself to None and
    /// swapping Treasure for TreasureEx. The values after Max are reached only when InitEvent is
    /// called with them directly, as the follow-up screens below do.
    /// </summary>
    public enum Type
    {
        None,
        Monster,
        RockFall,
        Damage,
        Merchant,
        Heal,
        PowerUp,
        Switch,
        Shining,
        DevilStatue,
        GodStatue,
        Chase,
        Treasure,
        Max,

        Heal2,
        PowerUpBuyLuxury,
        PowerUpBuyCheep,
        TreasureEx,
        TreasureLocked,
        TreasureUnlocked,
        Rope,
        TreasureRare,
    }

    [Header("全確率を０にリセット（デバッグ用）")]
    [SerializeField] bool isResetPercentForDebug;

    [Header("各イベントの発生確率。ダンジョン階層ごとにExcelから以下に読み出されるが、実行中に変更も可能とする")]
    [SerializeField] int percentNone = 25;
    [SerializeField] int percentMonster = 25;
    [SerializeField] int percentMerchant = 5;
    [SerializeField] int percentHeal = 5;
    [SerializeField] int percentPowerUp = 5;
    [SerializeField] int percentShining = 5;
    [SerializeField] int percentDevilStatue = 5;
    [SerializeField] int percentGodStatue = 5;
    [SerializeField] int percentTreasure = 35;
    [SerializeField] int percentChase = 10;

    /// <summary>
    /// Comma-separated item id list, passed unchanged to OpenItemShopWindow when the merchant's
    /// item button is chosen.
    /// </summary>
    [Header("商人亡者の消費アイテム品ぞろえ")]
    [SerializeField] private string listShopItemId = "1,2,3,4,5";

    /// <summary>
    /// Chance for the cheap potion to level the player up. The luxury potion skips this roll and
    /// only fails when the player is already at max level.
    /// </summary>
    [Header("強化亡者で安い薬で強化される確率")]
    [SerializeField] int percentDeadmanPowerup = 40;

    /// <summary>
    /// Chance that declining to pay still gives a full heal. When it fails, LostHalfGold is called
    /// instead.
    /// </summary>
    [Header("回復亡者でタダで回復する確率")]
    [SerializeField] int percentDeadmanHeal = 70;

    [Header("女神像でステータス回復する確率")]
    [SerializeField] int percentGodRecoverStatus = 50;

    /// <summary>
    /// This roll is made only after the status-recovery roll has failed. With 50 and 15, the
    /// effective chance is 0.5 × 0.15 = 7.5%.
    /// </summary>
    [Header("女神像でステータス回復＋レベルアップする確率")]
    [SerializeField] int percentGodLevelUp = 15;

    [Header("邪神像でカードが強化される確率")]
    [SerializeField] int percentDevilCardPowerUp = 80;

    /// <summary>
    /// When this roll fails, DoFloorTrap runs after the trap animation, and the player can take
    /// damage.
    /// </summary>
    [Header("光る床で魔石が出る確率(ハズレはトゲ罠)")]
    [SerializeField] int percentFloorFindStone = 40;

    /// <summary>
    /// DoRopeStart checks this as the band [0, 40) of its roll and the rock fall as the next band
    /// [40, 80). A roll past both bands turns the rope into a treasure event.
    /// </summary>
    [Header("ひもトラップ魔法の壁の確率")]
    [SerializeField] int percentRopeTrapMagicWall = 40;
    [Header("ひもトラップ落石の確率")]
    [SerializeField] int percentRopeTrapRockFall = 40;
    /// <summary>
    /// Wait after the card-result message in StartRopeTrapAddDamageAndEnd. This field has no
    /// SerializeField, so the value is set here in code.
    /// </summary>
    [Header("ひもトラップ：カードを切った後のメッセージウェイト")]
    float intervalRopeTrapMessageWait = 3f;

    [Header("後方に何かの気配イベントの１番目の敵が出る確率")]
    [SerializeField] public int percentChaseSelect1 = 50;

    [Header("ウェイト関連")]
    [SerializeField] float intervalEvent = 2f;
    [SerializeField] float intervalEventAfter = 3f;

    [SerializeField] UnityEngine.UI.Image imageEvent;
    /// <summary>
    /// Returns null while the image object is inactive, so callers can use a null check to see
    /// whether an event image is on screen.
    /// </summary>
    public UnityEngine.UI.Image ImageEvent
    {
        get
        {
            if (!imageEvent.gameObject.activeSelf)
            {
                return null;
            }
            return imageEvent;
        }
    }

    [SerializeField] StoneAddWindowController stoneAddWindowController;

    /// <summary>
    /// Set in Start, then replaced by the argument of every InitEvent call.
    /// </summary>
    DungeonController dungeonController;
    /// <summary>
    /// Filled when a Merchant event starts and read later when the equip-shop button is pressed. It
    /// keeps the previous merchant's list until the next Merchant event.
    /// </summary>
    string equipItemList = "";

    // 1イベントの情報
    public class EventData
    {
        /// <summary>
        /// Every cmdSet array in listEventData has exactly four slots, one for each button that
        /// SetUIInfo passes on. A null slot is handed to UpdateAreaSelection as null.
        /// </summary>
        public readonly Type type;
        public readonly Str strMsg;
        public readonly string image;
        public readonly DungeonArea.CmdSet[] cmdSet;
        public EventData(Type type, Str str, string image, DungeonArea.CmdSet[] cmdSet)
        {
            this.type = type;
            this.strMsg = str;
            this.image = image;
            this.cmdSet = cmdSet;
        }
    }

    /// <summary>
    /// The heal and power-up follow-up screens (Heal2, PowerUpBuyLuxury, PowerUpBuyCheep) reuse
    /// these images, so the picture stays the same while their buttons change. Table rows with
    /// Str.DUMMY_TEXT get their real message from the caller right after InitEvent.
    /// </summary>
    const string IMAGE_DEADMAN_HEAL = "Images/Event/Deadman/Deadman_Priest";
    const string IMAGE_DEADMAN_POWERUP = "Images/Event/Deadman/Deadman_Pharmacist";

    // 全イベント情報
    EventData[] listEventData = new EventData[]
    { 
        new EventData(Type.Merchant, Str.SE_EVENT_START, "Images/Event/Deadman/Deadman_Shop", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_MERCHANT_BUY_ITEM, Str.SE_BUTTON_BUY_ITEM), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_MERCHANT_BUY_EQUIP, Str.SE_BUTTON_BUY_EQUIP), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE),null }),
        new EventData(Type.Heal, Str.RE_HEAL_START2, IMAGE_DEADMAN_HEAL, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_HEAL, Str.RE_BUTTON_REST), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE),null, null }),
        new EventData(Type.Heal2, Str.DUMMY_TEXT, IMAGE_DEADMAN_HEAL, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_HEAL_PAY, Str.YND_BUTTON_YES), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_HEAL_NOPAY, Str.YND_BUTTON_NO),null, null }),
        new EventData(Type.PowerUp, Str.RE_POWERUP_START, IMAGE_DEADMAN_POWERUP, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP, Str.SE_BUTTON_BUY), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP_CANCEL, Str.SE_BUTTON_IGNORE),null,null  }),
        new EventData(Type.PowerUpBuyLuxury, Str.DUMMY_TEXT, IMAGE_DEADMAN_POWERUP, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP_BUY_LUXURY, Str.SE_BUTTON_BUY), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP_CANCEL_LUXURY, Str.RE_BUTTON_NO_BUY),null, null }),
        new EventData(Type.PowerUpBuyCheep, Str.DUMMY_TEXT, IMAGE_DEADMAN_POWERUP, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP_BUY_CHEEP, Str.SE_BUTTON_BUY), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_POWERUP_CANCEL, Str.RE_BUTTON_NO_BUY),null, null }),
        new EventData(Type.Shining, Str.RE_FLOOR_START, null, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_CHECK_FLOOR, Str.RE_BUTTON_CHECK_FLOOR), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE),null,null  }),
        new EventData(Type.DevilStatue, Str.RE_DEVILSTATUE_START, "Images/Event/Statue/Devilstatue", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_DEVIL, Str.RE_BUTTON_GIVE), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE),null, null }),
        new EventData(Type.GodStatue, Str.RE_GODSTATUE_START, "Images/Event/Statue/Godstatue", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_GOD, Str.RE_BUTTON_PRAY), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE),null, null }),
        new EventData(Type.Chase, Str.RE_CHASE_START, null, new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_CHASE, Str.RE_BUTTON_CHECK_BACK), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_HIDE, Str.RE_BUTTON_CHECK_HIDE),null, null }),
        new EventData(Type.Treasure, Str.TE_EVENT_START,"Images/Event/Treasure/TreasureChest", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_TREASURE, Str.TE_BUTTON_CHECK), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE), null, null }),
        new EventData(Type.TreasureLocked, Str.TE_TRAP,"Images/Event/Treasure/TreasureChest", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_TREASURE_UNLOCK, Str.TE_BUTTON_CLEAR_TRAP), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.TE_BUTTON_GIVEUP), null, null }),
        new EventData(Type.TreasureUnlocked, Str.TE_CLEAR_TRAP_START, "Images/Event/Treasure/TreasureChest", new DungeonArea.CmdSet[]{ null, new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.TE_BUTTON_GIVEUP), null, null }),
        new EventData(Type.TreasureEx, Str.DUMMY_TEXT, "Images/Event/Treasure/TreasureChest2", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_TREASURE_EX, Str.TE_BUTTON_USE_STONE), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE, Str.SE_BUTTON_IGNORE), null, null}),
        new EventData(Type.Rope, Str.RE_ROPE_START,"Images/Event/Rope/Rope", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_ROPE_PULL, Str.RE_BUTTON_PULL), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_ROPE_IGNORE, Str.SE_BUTTON_IGNORE), null, null }),
        new EventData(Type.TreasureRare, Str.TE_EVENT_START, "Images/Event/Treasure/TreasureChest", new DungeonArea.CmdSet[]{ new DungeonArea.CmdSet(DungeonArea.Command.EVENT_TREASURE_EX, Str.TE_BUTTON_CHECK), new DungeonArea.CmdSet(DungeonArea.Command.EVENT_IGNORE_TREASURE_RARE, Str.SE_BUTTON_IGNORE), null, null }),
    };

    /// <summary>
    /// The event whose buttons are on screen. DoSelection(int) reads its cmdSet, and it is null
    /// between events and after a Monster event.
    /// </summary>
    EventData eventData;

    /// <summary>
    /// Looks up the GameObject named "DungeonController" and returns its RandomEvent component.
    /// Returns null when no such object exists.
    /// </summary>
    public static RandomEvent GetInstance()
    {
        GameObject go = GameObject.Find("DungeonController");
        if(go != null)
        {
            return go.GetComponent<RandomEvent>();
        }
        return null;
    }

    PlayerData playerData;
    SoundManager soundManager;
    TreasureEvent treasureEvent;
    CardManager cardManager;
    /// <summary>
    /// Caches the singletons and sibling components that the event coroutines use.
    /// </summary>
    void Start()
    {
        playerData = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        treasureEvent = GetComponent<TreasureEvent>();
        cardManager = CardManager.GetInstance();
        dungeonController = GetComponent<DungeonController>();
    }

    void Update()
    {
    }

    /// <summary>
    /// Overwrites the ten percentage fields with the row for this dungeon and floor, discarding any
    /// values changed in the inspector.
    /// </summary>
    public void InitPercent(int dungeonId, int floor)
    {
        Entity_DungeonEvent.Param param = DungeonEvent.GetInstance().GetData(dungeonId, floor);
        percentNone = param.None;
        percentMonster = param.Monster;
        percentMerchant = param.Merchant;
        percentHeal = param.Heal;
        percentPowerUp = param.PowerUp;
        percentShining = param.Shining;
        percentDevilStatue = param.Devil;
        percentGodStatue = param.God;
        percentChase = param.Chase;
        percentTreasure = param.Treasure;
    }


    // ランダムイベントを決定
    public Type GetRandomEvent()
    {
        // The roll is compared against a running sum of weights. The first type whose sum exceeds
        // the roll wins.
        int target = Lib.GetRandomValue(100);
        int add = 0;
        // Enum.GetValues returns the values sorted by numeric value, which here is declaration
        // order. With the default weights and a roll of 27, Monster brings the sum to 25, RockFall
        // and Damage add 0, and Merchant brings it to 30, so 27 < 30 selects Merchant.
        foreach (Type type in Enum.GetValues(typeof(Type)))
        {
            if (type == Type.None)
            {
                continue;
            }
            // Zero weights, such as RockFall, or Heal when the player can't pay, add nothing, so
            // those types can never be selected.
            add += GetPercent(type);
            if (target < add)
            {
                // Max gets weight 100 from GetPercent, so it takes whatever the listed types leave
                // uncovered and reports it as None. With the defaults, the listed weights already
                // sum to 100.
                Type returnType = type == Type.Max ? Type.None : type;
                // Every Treasure roll becomes the crystal chest event when TreasureEvent says a
                // crystal chest applies.
                if (type == Type.Treasure && treasureEvent.IsCrystalTreasureChest())
                {
                    returnType = Type.TreasureEx;
                }
                return returnType;
            }
            // The loop stops at Max, so the types declared after it are never weighed.
            if (type == Type.Max)
            {
                Debug.LogError("おそらくここは通らない");
                break;
            }
        }
        return Type.None;
    }

    // 確率取得
    private int GetPercent(Type type)
    {
        // Any type without a case here, including Max, falls through to 100.
        switch (type)
        {
            case Type.Monster:
                return percentMonster;
            case Type.RockFall:
                return 0;
            case Type.Damage:
                return 0;
            case Type.Merchant:
                return percentMerchant;
            case Type.Heal:
                // Heal is offered only when the player has at least PlayerLv × 5 coins. For
                // example, level 6 needs 30 coins. This is a different amount from the price
                // GetInnPrice charges.
                if (!IsInnValidate())
                {
                    return 0;
                }
                return percentHeal;
            case Type.PowerUp:
                // A player at max level never gets the power-up merchant.
                if (playerData.IsLevelMax())
                {
                    return 0;
                }
                return percentPowerUp;
            case Type.Switch:
                return 0;
            case Type.Shining:
                return percentShining;
            case Type.DevilStatue:
                return percentDevilStatue;
            case Type.GodStatue:
                return percentGodStatue;
            case Type.Chase:
                return percentChase;
            case Type.Treasure:
                return percentTreasure;
        }
        return 100;
    }

    // エリア名からエリアデータ取得
    public EventData GetAreaData(Type type)
    {
        // Linear search of listEventData that returns the first row with this type. Monster, None,
        // RockFall, Damage and Switch have no row, so they reach the error log and get null.
        foreach (EventData data in listEventData)
        {
            if (data.type == type)
            {
                return data;
            }
        }
        // Logs an error and returns null. InitEvent handles a null result by showing the raw type
        // name as the message.
        Debug.LogError("GetAreaData: area data is not defined." + type);
        return null;
    }

    // エリアデータに合わせてパーツそろえる
    public void InitEvent(Type type, DungeonController dungeonController)
    {
        // Replaces the cached controller, so all later calls use the controller given here.
        this.dungeonController = dungeonController;
        // Monster starts a normal battle straight away and returns before eventData is set, so
        // IsEventRunning stays false for it.
        if (type == Type.Monster)
        {
            {
                BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor()), BattleEvent.EnemyType.Normal, false);
            }
            return;
        }
        EventData data = GetAreaData(type);
        if (data == null)
        {
            Debug.LogError("invalid ");
            dungeonController.SetMessage("イベント：" + type);
            return;
        }

        // Stored before the UI is built, so a button press after this point is resolved against
        // this event's commands.
        eventData = data;

        string message = "";
        switch(type)
        {
            case Type.Merchant:
                // The equip list is fetched once per merchant visit and kept for the equip-shop
                // button.
                equipItemList = EquipManager.GetInstance().GetEquipIdListForMerchant(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());
                message = StringData.Get(data.strMsg);
                break;
            // TreasureEx has a placeholder string in the table, so its message comes from
            // TreasureEvent instead.
            case Type.TreasureEx:
                message = treasureEvent.GetCrystalTreasureMessage();
                break;
            default:
                message = StringData.Get(data.strMsg);
                break;
        }
        // All four slots are passed even when some are null. Callers that need a formatted message
        // call SetMessage again right after this.
        SetUIInfo(message, data.image, data.cmdSet[0], data.cmdSet[1], data.cmdSet[2], data.cmdSet[3]);
    }

    // メッセージ、ボタン、イメージを設定
    public void SetUIInfo(Str str, string image,
        DungeonArea.CmdSet cmd1 = null, DungeonArea.CmdSet cmd2 = null,
        DungeonArea.CmdSet cmd3 = null, DungeonArea.CmdSet cmd4 = null)
    {
        // Resolves the Str key through StringData and then uses the string overload.
        SetUIInfo(StringData.Get(str), image, cmd1, cmd2, cmd3, cmd4);
    }
    public void SetUIInfo(string msg, string image,
        DungeonArea.CmdSet cmd1 = null, DungeonArea.CmdSet cmd2 = null,
        DungeonArea.CmdSet cmd3 = null, DungeonArea.CmdSet cmd4 = null)
    {
        // Sets the message, then the buttons, then the image. A null image hides the event
        // picture.
        dungeonController.SetMessage(msg);
        dungeonController.UpdateAreaSelection(cmd1, cmd2, cmd3, cmd4);
        SetEventImage(image);
    }

    private void SetEventImage(string image)
    {
        // Loads the new sprite. A fade-in starts only if the image was hidden, so switching
        // between two event screens that both show a picture does not fade again.
        if (image != null)
        {
            SetImage(image);
            if (!imageEvent.gameObject.activeSelf)
            {
                dungeonController.FadeImage(imageEvent, dungeonController.IntervalEventImage, true);
            }
        }
        // Runs after the activeSelf check above, so that check sees the state from before this
        // call.
        imageEvent.gameObject.SetActive(image != null);
    }

    // ボタンの選択を更新
    void SetButtonSelection(EventData data)
    {
        // Rebuilds the four buttons from an EventData without changing the message or image.
        dungeonController.UpdateAreaSelection(data.cmdSet[0], data.cmdSet[1], data.cmdSet[2], data.cmdSet[3]);
    }

    // インデックスでコマンド判定
    public void DoSelection(int index)
    {
        // ハイドをとるかしないかはデビルカードの有無で変わるので、とらない方へ変更
        if (index == 2 && eventData.cmdSet[index] == null)
        {
            // Example: a Heal event has slots [EVENT_HEAL, EVENT_IGNORE, null, null], so pressing
            // button 2 runs EVENT_IGNORE. Only index 2 is remapped.
            index = 1;
        }
        DoSelection(eventData.cmdSet[index].command);
    }
    /// <summary>
    /// Sends a command to its handler. Short steps run directly, and timed outcomes run as
    /// coroutines that disable and re-enable input themselves.
    /// </summary>
    public void DoSelection(DungeonArea.Command command)
    {
        Debug.Log("OnSelection:" + command);
        switch (command)
        {
            case DungeonArea.Command.EVENT_MERCHANT_BUY_ITEM:
                dungeonController.OpenItemShopWindow(listShopItemId);
                break;
            case DungeonArea.Command.EVENT_MERCHANT_BUY_EQUIP:
                dungeonController.OpenEquipShopWindow(equipItemList);
                break;
            // The first power-up button does not buy anything yet. It moves to the luxury-potion
            // confirmation screen.
            case DungeonArea.Command.EVENT_POWERUP:
                DoDeadmanPowerupBuyLuxuryPotion();
                break;
            case DungeonArea.Command.EVENT_POWERUP_CANCEL:
                StartCoroutine(DoDeadmanPowerupCancelStart());
                break;
            case DungeonArea.Command.EVENT_POWERUP_CANCEL_LUXURY:
                // Declining the luxury potion offers the cheap one. Declining that one
                // (EVENT_POWERUP_CANCEL) ends the event.
                DoDeadmanPowerupBuyCheepPotion();
                break;
            case DungeonArea.Command.EVENT_POWERUP_BUY_LUXURY:
                StartCoroutine(DoDeadmanPowerupStart(true));
                break;
            case DungeonArea.Command.EVENT_POWERUP_BUY_CHEEP:
                StartCoroutine(DoDeadmanPowerupStart(false));
                break;
            case DungeonArea.Command.EVENT_HEAL:
                DoDeadmanHeal();
                break;
            case DungeonArea.Command.EVENT_HEAL_PAY:
                StartCoroutine(DoDeadmanHealStart(true));
                break;
            case DungeonArea.Command.EVENT_HEAL_NOPAY:
                StartCoroutine(DoDeadmanHealStart(false));
                break;
            case DungeonArea.Command.EVENT_CHECK_FLOOR:
                StartCoroutine(DoFloorStart());
                break;
            case DungeonArea.Command.EVENT_DEVIL:
                StartCoroutine(DoDevilStart());
                break;
            case DungeonArea.Command.EVENT_GOD:
                StartCoroutine(DoGodStart());
                break;
            case DungeonArea.Command.EVENT_CHASE:
                StartCoroutine(DoChaseStart());
                break;
            case DungeonArea.Command.EVENT_TREASURE:
                StartCoroutine(treasureEvent.DoGetTreasure());
                break;
            case DungeonArea.Command.EVENT_TREASURE_UNLOCK:
                DoTreasureUnlock();
                break;
            case DungeonArea.Command.EVENT_TREASURE_EX:
                // TreasureEvent receives this component so its coroutine can call back into the
                // event UI.
                StartCoroutine(treasureEvent.DoGetTreasureExStart(this));
                break;
            case DungeonArea.Command.EVENT_HIDE:
                StartCoroutine(ChaseCancelStart());
                break;
            case DungeonArea.Command.EVENT_ROPE_PULL:
                // Both rope choices mark the area's event as RopeEnd before anything else happens.
                SetAreaEvent(DungeonArea.TypeEvent.RopeEnd);
                StartCoroutine(DoRopeStart());
                break;
            case DungeonArea.Command.EVENT_ROPE_IGNORE:
                SetAreaEvent(DungeonArea.TypeEvent.RopeEnd);
                EndEvent();
                break;
            case DungeonArea.Command.EVENT_IGNORE:
                EndEvent();
                break;
            case DungeonArea.Command.EVENT_IGNORE_TREASURE_RARE:
                // レア宝箱無視
                ResetTreasureRareEvent();
                EndEvent();
                break;
            case DungeonArea.Command.EVENT_TREASURE_BUY_STONE:
                UIManager.GetInstance().DisableBottomButton();
                // Disables the bottom buttons while the stone window is open. The callback
                // re-enables dungeon input when the window closes.
                stoneAddWindowController.OpenWindow(()=>
                {
                    dungeonController.DisableInput(false);
                });
                break;
        }
    }

    // イベントを終了。大概外部から触る。
    public void EndEvent(bool isUpdateArea = true)
    {
        // Cleared before the death check, so the event counts as finished even when the game-over
        // path runs.
        eventData = null;
        if (playerData.IsDead())
        {
            DisableInput(true);
            // When the player is dead, input stays disabled and the area refresh, if requested,
            // runs only from MoveGameOver's callback.
            dungeonController.MoveGameOver(StringData.Format(Str.BE_FMT_PLAYER_DEAD, playerData.PlayerName),
                () =>
                {
                    if (isUpdateArea)
                    {
                        dungeonController.UpdateArea(false, false, true);
                    }
                });
            return;
        }
        // Passing false leaves the area as it is. DoChaseStart does this before starting a battle.
        if (isUpdateArea)
        {
            dungeonController.UpdateArea(false, false, true);
        }
    }

    // 画像を非活性にする
    public void RemoveEventImage()
    {
        // Hides the picture at once with no fade.
        imageEvent.gameObject.SetActive(false);
    }

    // イベントが進行中か
    public bool IsEventRunning()
    {
        // True from InitEvent, for any type except Monster, until EndEvent or ExitEvent.
        return (eventData != null);
    }

    // 必要な石の数
    int GetStoneNumLevelUpPotion()
    {
        // Number of stones the luxury potion costs.
        return 3;
    }

    // 安いやつの値段
    public int GetPriceCheapLevelUpPotion()
    {
        // Coin price of the cheap potion. For example, level 4 gives 4 × 30 = 120 coins.
        return playerData.PlayerLv * 30;
    }

    // 亡者：レベルアップの薬を買う時の確認
    void DoDeadmanPowerupBuyLuxuryPotion()
    {
        // Sets up the luxury screen's buttons and image, then replaces its placeholder message
        // with one formatted with the stone cost.
        InitEvent(Type.PowerUpBuyLuxury, dungeonController);
        string message = string.Format(StringData.Get(Str.RE_POWERUP_START2), GetStoneNumLevelUpPotion());
        dungeonController.SetMessage(message);
        // Re-enables input for the new buttons.
        DisableInput(false);
    }
    void DoDeadmanPowerupBuyCheepPotion()
    {
        // Same pattern as the luxury screen, with the message formatted with the coin price from
        // GetPriceCheapLevelUpPotion.
        InitEvent(Type.PowerUpBuyCheep, dungeonController);
        string message = string.Format(StringData.Get(Str.RE_POWERUP_START3), GetPriceCheapLevelUpPotion());
        dungeonController.SetMessage(message);
        DisableInput(false);
    }

    // 亡者：レベルアップの薬を買わないとき
    IEnumerator DoDeadmanPowerupCancelStart()
    {
        // Short cancel sequence: message, one-second wait, end of event, input back on.
        DisableInput(true);
        dungeonController.SetMessage(Str.RE_POWERUP_CANCEL);
        yield return new WaitForSeconds(1);
        EndEvent();
        DisableInput(false);
    }
    // 隠れる/やりすごすでヒットした時
    IEnumerator ChaseCancelStart()
    {
        // Same one-second sequence as the power-up cancel, using the hide message.
        DisableInput(true);
        dungeonController.SetMessage(Str.RE_EVENT_HIDE);
        yield return new WaitForSeconds(1);
        EndEvent();
        DisableInput(false);
    }

    // 亡者：レベルアップの薬を買った時
    IEnumerator DoDeadmanPowerupStart(bool isLuxury)
    {
        DisableInput(true);
        bool isCheepPotion = !isLuxury;
        // Despite its name, needGold holds stones for the luxury potion and coins for the cheap
        // one, and the check below compares it against the matching counter.
        int needGold = isCheepPotion ? GetPriceCheapLevelUpPotion() : GetStoneNumLevelUpPotion();
        // The player must have enough of the right currency before anything is spent. Otherwise no
        // currency is taken and only the shortage message is shown.
        if ((isCheepPotion && playerData.CoinCount >= needGold) || (!isCheepPotion && playerData.StoneCount >= needGold))
        {
            dungeonController.SetMessage(StringData.Get(Str.RE_POWERUP_DRINK));
            if (isCheepPotion)
            {
                playerData.MinusGold(needGold);
            }
            else
            {
                playerData.MinusStone(needGold);
            }
            PlayerStatus.GetInstance().UpdateStatus();
            FadeOutImage();
            yield return new WaitForSeconds(intervalEvent);
            // The luxury potion always succeeds unless the player is at max level. The cheap one
            // also needs the percentDeadmanPowerup roll. Currency has already been spent, so at
            // max level the payment is lost and the failure message is shown.
            if ((isLuxury || Probability.DetectFromPercent(percentDeadmanPowerup)) && !playerData.IsLevelMax())
            {
                playerData.LevelUpByItem();
                dungeonController.SetMessage(string.Format(StringData.Get(Str.RE_POWERUP_SUCCESS), playerData.PlayerName));
                PopupTextController.Show(PopupTextController.Type.PlayerLVup);
                soundManager.PlaySE(SoundManager.SE.LvUp);
            }
            else
            {
                dungeonController.SetMessage(StringData.Get(Str.RE_POWERUP_FAILURE));
            }
            yield return new WaitForSeconds(intervalEvent);
        }
        else
        {
            // The shortage message follows the currency: coins for the cheap potion, stones for
            // the luxury one.
            Str msg = isCheepPotion ? Str.RE_POWERUP_NO_MONEY : Str.RE_POWERUP_NO_STONE;
            dungeonController.SetMessage(StringData.Get(msg));
            yield return new WaitForSeconds(intervalEvent);
        }
        EndEvent();
        DisableInput(false);
    }

    private int GetInnPrice()
    {
        // The heal price scales with the dungeon level. For example, level 3 costs 150 coins.
        return dungeonController.DungeonData.Level * 50;
    }

    private bool IsInnValidate()
    {
        // Threshold that GetPercent uses to decide whether the healer can appear.
        return playerData.CoinCount >= playerData.PlayerLv * 5;
    }

    // 亡者：体力・魔力回復時の確認
    void DoDeadmanHeal()
    {
        // Switches to the pay / don't-pay buttons, then formats the message with GetInnPrice.
        InitEvent(Type.Heal2, dungeonController);
        string message = string.Format(StringData.Get(Str.RE_HEAL_DIALOG), GetInnPrice());
        dungeonController.SetMessage(message);
        DisableInput(false);
    }

    // 亡者：体力・魔力回復の実施
    IEnumerator DoDeadmanHealStart(bool isPay)
    {
        DisableInput(true);
        // The coin check is made only when paying. Declining skips it.
        if (isPay && playerData.CoinCount < GetInnPrice())
        {
            dungeonController.SetMessage(StringData.Get(Str.RE_POWERUP_NO_MONEY));
            yield return new WaitForSeconds(intervalEvent);
            EndEvent();
            DisableInput(false);
            yield break;
        }
        // Coins are taken before the rest message, and the status display is refreshed to show the
        // new total.
        if (isPay)
        {
            playerData.MinusGold(GetInnPrice());
            PlayerStatus.GetInstance().UpdateStatus();
        }
        FadeOutImage();
        dungeonController.SetMessage(Str.RE_POWERUP_REST);
        yield return new WaitForSeconds(intervalEvent);
        // Paying always gives a full heal. Declining heals only on the percentDeadmanHeal roll.
        if (isPay || Probability.DetectFromPercent(percentDeadmanHeal))
        {
            dungeonController.SetMessage(StringData.Get(Str.RE_HEAL_SUCCESS));
            playerData.RecoveryHpFull();
            soundManager.PlaySE(SoundManager.SE.HpRecoverry);
            yield return new WaitForSeconds(intervalEvent);
        }
        else
        {
            dungeonController.SetMessage(Str.RE_HEAL_FAILURE);
            // A failed free heal halves the player's gold and refreshes the status display.
            playerData.LostHalfGold();
            PlayerStatus.GetInstance().UpdateStatus();
            yield return new WaitForSeconds(intervalEvent);
        }
        EndEvent();
        DisableInput(false);
    }

    // 女神像
    IEnumerator DoGodStart()
    {
        // The three outcomes are checked in order: status recovery, then recovery with a level-up,
        // then a battle against the goddess.
        DisableInput(true);
        dungeonController.SetMessage(Str.RE_GODSTATUE_PRAY);
        yield return new WaitForSeconds(intervalEvent);
        // With the defaults, recovery happens 50% of the time, the level-up branch 7.5% of the
        // time, and the battle in the remaining 42.5%.
        if (Probability.DetectFromPercent(percentGodRecoverStatus))
        {
            dungeonController.SetMessage(StringData.Get(Str.RE_GODSTATUE_SUCCESS));
            playerData.RecoveryAllStatus();
            soundManager.PlaySE(SoundManager.SE.HpRecoverry);
            yield return new WaitForSeconds(intervalEventAfter);
            EndEvent();
        }
        else if (Probability.DetectFromPercent(percentGodLevelUp))
        {
            dungeonController.SetMessage(string.Format(StringData.Get(Str.RE_GODSTATUE_SUCCESS_LVUP), playerData.PlayerName));
            playerData.LevelUpByItem();
            playerData.RecoveryAllStatus();
            soundManager.PlaySE(SoundManager.SE.LvUp);
            PopupTextController.Show(PopupTextController.Type.PlayerLVup);
            yield return new WaitForSeconds(intervalEventAfter);
            EndEvent();
        }
        else
        {
            // The event is ended before the battle is raised, and the area is refreshed as part of
            // EndEvent.
            EndEvent();
            BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor()), BattleEvent.EnemyType.Goddess, false);
        }
        DisableInput(false);
    }

    // 邪神像
    IEnumerator DoDevilStart()
    {
        // HP is paid first, whatever the later roll gives.
        DisableInput(true);
        dungeonController.SetMessage(Str.RE_DEVILSTATUE_GIVE);
        soundManager.PlaySE(SoundManager.SE.Monster_Cut);
        // Integer division rounds the cost down. For example, 37 HP gives 18 damage.
        playerData.AddDamage(playerData.PlayerHp / 2);
        PlayerStatus.GetInstance().UpdateStatus();
        yield return new WaitForSeconds(intervalEvent);
        // On success a card level-up is attempted. LevelUp returning false switches the message to
        // the no-effect text.
        if (Probability.DetectFromPercent(percentDevilCardPowerUp))
        {
            CardManager.GetInstance().ShowCardGuard(false, true);
            Str msg = Str.RE_DEVILSTATUE_SUCCESS;
            if (CardManager.GetInstance().LevelUp(1))
            {
                soundManager.PlaySE(SoundManager.SE.CardMatch);
            }
            else
            {
                msg = Str.RE_DEVILSTATUE_NO_EFFECT;
            }
            dungeonController.SetMessage(msg);
            yield return new WaitForSeconds(intervalEvent);
        }
        else
        {
            dungeonController.SetMessage(Str.RE_DEVILSTATUE_FAILURE);
            soundManager.PlaySE(SoundManager.SE.Monster_Curse);
            // On failure the player is cursed, and IsCursedInThisBattle is explicitly set to
            // false.
            playerData.SetCurse(true);
            playerData.IsCursedInThisBattle = false;
            yield return new WaitForSeconds(intervalEvent);
        }
        EndEvent();
        DisableInput(false);
    }

    // 光る床
    IEnumerator DoFloorStart()
    {
        // On success this coroutine ends the event itself. On failure it hands off to DoFloorTrap
        // through the animation callback, and input stays disabled until then.
        DisableInput(true);
        dungeonController.SetMessage(Str.RE_FLOOR_CHECKING);
        yield return new WaitForSeconds(intervalEvent);
        if (Probability.DetectFromPercent(percentFloorFindStone))
        {
            // The material comes from a random pick on the current floor's event data.
            int materialId = DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor()).GetRandomMaterial();
            int num = 1;
            Entity_MaterialData.Param mData = MaterialData.GetInstance().GetMaterialData(materialId);
            // AddItem's result picks the message: the normal found-material text, or the
            // inventory-full text. Either way the item picture is shown.
            string msg = string.Format(StringData.Get(MaterialManager.GetInstance().AddItem(materialId, num) ? Str.RE_FLOOR_FMT_MATERIAL : Str.RE_FLOOR_FMT_MATERIAL_FIULL), mData.Name, num);
            treasureEvent.ShowGetItem(mData.Path, msg);
            yield return new WaitForSeconds(intervalEventAfter);
            EndEvent();
            DisableInput(false);
        }
        else
        {
            dungeonController.SetMessage(StringData.Get(Str.RE_FLOOR_FAILURE));
            // The trap coroutine is started only after the trap animation has finished playing.
            SpriteAnimation.Show(null, "Prefabs/Event/TrapAnimation", () =>
            {
                StartCoroutine(DoFloorTrap());
            });
        }
    }

    IEnumerator DoFloorTrap()
    {
        PlayerStatus playerStatus = PlayerStatus.GetInstance();
        // The player's evasion points are used as a percent chance to avoid the damage.
        if (Probability.DetectFromPercent(playerStatus.EvasionPt))
        {
            dungeonController.SetMessage(string.Format(StringData.Get(Str.RE_FLOOR_FMT_AVOID_DAMAGE), playerData.PlayerName));
            soundManager.PlaySE(SoundManager.SE.AttackMiss);
        }
        else
        {
            // Damage grows with the square of the dungeon level. For example, level 2 gives 2 × 2
            // × 5 + 25 = 45.
            int damage = dungeonController.DungeonData.Level * dungeonController.DungeonData.Level * 5 + 25;
            dungeonController.SetMessage(string.Format(StringData.Get(Str.RE_FLOOR_FMT_DAMAGE), playerData.PlayerName, damage));
            playerData.AddDamage(damage);
            playerStatus.UpdateStatus();
            soundManager.PlaySE(SoundManager.SE.MonsterAttack);
            BattleEvent.GetInstance().StartPlayerGuardAnimation();
        }
        yield return new WaitForSeconds(intervalEvent);
        EndEvent();
        // EndEvent leads to game over when the player is dead, so input is re-enabled only for a
        // living player.
        if (!playerData.IsDead())
        {
            DisableInput(false);
        }
    }

    // パッド入力受付停止
    public void DisableInput(bool isDisable)
    {
        // Clears the current selection before input is disabled.
        if(isDisable)
        {
            dungeonController.ClearSelection();
        }
        dungeonController.DisableInput(isDisable);
    }

    // イメージを消す
    public void FadeOutImage()
    {
        // Fades the image out, then deactivates it through RemoveEventImage once the fade has
        // finished.
        dungeonController.FadeImage(imageEvent, dungeonController.IntervalEventImage, false, () =>
        {
            RemoveEventImage();
        });
    }

    public void SetImage(string path)
    {
        imageEvent.sprite = Lib.LoadSprite(path);
        // Sizes the UI rect to the sprite's own pixel size, so each event image shows at its
        // native dimensions.
        imageEvent.GetComponent<RectTransform>().sizeDelta = new Vector2(imageEvent.sprite.rect.width, imageEvent.sprite.rect.height);
    }

    IEnumerator DoRopeStart()
    {
        DisableInput(true);
        FadeOutImage();
        yield return new WaitForSeconds(intervalEvent);

        // add holds the start of the next band and moves forward only after the magic-wall band
        // has been checked.
        int add = 0;
        int target = Lib.GetRandomValue(100);
        int rate = percentRopeTrapMagicWall;
        CardManager cardManager = CardManager.GetInstance();
        // With the defaults, a roll below 40 is a magic wall, 40 to 79 is a rock fall, and
        // anything higher falls through to a treasure chest.
        if (target < rate)
        {
            SetEventImage("Images/Event/Rope/MagicWall");
            soundManager.PlaySE(SoundManager.SE.Trap_MagicWall);
            dungeonController.SetMessage(Str.RE_ROPE_TRAP_MAGICWALL);
            yield return new WaitForSeconds(intervalEvent);

            // When a magic card is held, the card hand opens limited to magic cards, and the
            // coroutine stops with input still disabled and the event unfinished.
            // DragCardInRopeMagicWall, called with a card level, carries the trap on from here.
            if (cardManager.IsExistMagicCard())
            {
                dungeonController.SetMessage(Str.RE_ROPE_AVOID_MAGICWALL);
                yield return new WaitForSeconds(intervalEvent);
                cardManager.OpenCard(true);
                cardManager.ModeType = CardManager.Mode.MagicalOnly;
                dungeonController.CardWaitType = DungeonController.CardWait.RopeMagicWall;
                yield break;
            }
            // With no usable card, level 0 is passed, so the full damage from GetDamageMagicWall
            // applies.
            DragCardInRopeMagicWall(0);
            yield break;
        }
        else {
            add += rate;
            rate = percentRopeTrapRockFall;
            // Rock fall follows the same pattern as the magic wall, with physical cards.
            if (target < add + rate)
            {
                SetEventImage("Images/Event/Rope/Fallrock");
                soundManager.PlaySE(SoundManager.SE.Trap_FallRock);
                dungeonController.SetMessage(Str.RE_ROPE_TRAP_ROCKFALL);
                yield return new WaitForSeconds(intervalEvent);

                if (cardManager.IsExistPhysicalCard())
                {
                    dungeonController.SetMessage(Str.RE_ROPE_AVOID_ROCKFALL);
                    yield return new WaitForSeconds(intervalEvent);
                    cardManager.OpenCard(true);
                    cardManager.ModeType = CardManager.Mode.PhygicalOnly;
                    dungeonController.CardWaitType = DungeonController.CardWait.RopeRockFall;
                    yield break;
                }
                DragCardInRopeRockFall(0);
                yield break;
            }
        }
        // When neither trap band is hit, the rope event is replaced by a plain treasure chest
        // event.
        DisableInput(false);
        InitEvent(Type.Treasure, dungeonController);
    }

    /// <summary>
    /// Resolves the magic-wall trap: a card of the given level reduces the damage, and the shared
    /// coroutine applies the damage and ends the event.
    /// </summary>
    public void DragCardInRopeMagicWall(int cardLevel)
    {
        StartCoroutine(StartRopeTrapAddDamageAndEnd(Str.RE_ROPE_TRAP_MAGICWALL_FMT, GetDamageMagicWall(cardLevel), "Event/TrapRopeMagicWall"));
    }

    /// <summary>
    /// Same as the magic-wall case, with the rock-fall message and animation. The damage comes from
    /// the same formula.
    /// </summary>
    public void DragCardInRopeRockFall(int cardLevel)
    {
        StartCoroutine(StartRopeTrapAddDamageAndEnd(Str.RE_ROPE_TRAP_ROCKFALL_FMT, GetDamageRockFalll(cardLevel), "Event/TrapRopeFallRock"));
    }

    /// <summary>
    /// Shows the card result, waits, then either plays the trap animation and deals damage or shows
    /// the avoided message. It then ends the event and closes the card hand.
    /// </summary>
    IEnumerator StartRopeTrapAddDamageAndEnd(Str strFormat, int damage, string pathAnimation)
    {
        soundManager.PlaySE(SoundManager.SE.CardMatch);
        dungeonController.SetMessage(StringData.Format(strFormat, playerData.PlayerName));
        yield return new WaitForSeconds(intervalRopeTrapMessageWait);

        if(damage > 0)
        {
            SpriteAnimation anim = SpriteAnimation.Show(null, "Prefabs/"+pathAnimation);
            dungeonController.SetMessage(Str.RE_ROPE_AVOID_TRAP_FAILURE);
            // Waits for as long as the trap animation lasts before the damage is applied.
            yield return new WaitForSeconds(anim.GetAnimationSecond());
            AddDamage(damage);
        }
        else
        {
            soundManager.PlaySE(SoundManager.SE.AttackMiss);
            dungeonController.SetMessage(Str.RE_ROPE_AVOID_TRAP);
        }
        yield return new WaitForSeconds(intervalEventAfter);
        EndEvent();
        if (!playerData.IsDead())
        {
            DisableInput(false);
        }
        // Runs after EndEvent, so the card hand closes even when the player died.
        cardManager.CloseCard();
    }
    // 魔法の壁で使われる値
    int GetDamageMagicWall(int cardLv)
    {
        // A level 5 card cancels the damage completely. The formula below also gives 0 at level 5.
        if(cardLv == 5)
        {
            return 0;
        }
        // Damage falls linearly with the card level. For example, dungeon level 2 gives a base of
        // 100, and card level 3 leaves 100 − 100 × 3 / 5 = 40. Card level 0 leaves the full 100.
        float baseDamage = dungeonController.DungeonData.Level * 50;
        return (int)(baseDamage - (baseDamage * cardLv / 5));
    }
    // 落石で使われる値
    int GetDamageRockFalll(int cardLv)
    {
        // Rock fall uses exactly the magic-wall damage.
        return GetDamageMagicWall(cardLv);
    }
    // ダメージ？
    void AddDamage(int damage)
    {
        // Shared damage step for rope and chest traps. It reuses the floor-trap damage message,
        // applies the damage, refreshes the status display, and plays the hit sound and guard
        // animation.
        UIManager.GetInstance().DisableInput();
        dungeonController.SetMessage(string.Format(StringData.Get(Str.RE_FLOOR_FMT_DAMAGE), playerData.PlayerName, damage));
        playerData.AddDamage(damage);
        PlayerStatus.GetInstance().UpdateStatus();
        soundManager.PlaySE(SoundManager.SE.MonsterAttack);
        BattleEvent.GetInstance().StartPlayerGuardAnimation();
    }

    // イベント状態にする
    public void SetAreaEvent(DungeonArea.TypeEvent type)
    {
        // Writes the event state onto the current dungeon area.
        dungeonController.CurrentDungeonArea.Event = type;
    }

    #region 宝箱
    // 宝箱トラップ解除
    void DoTreasureUnlock()
    {
        // Shows the trap-clearing screen, opens the card hand in treasure-open mode, and sets the
        // card wait type to TreasureChestOpen. TreasureUnlock is the public entry that takes the
        // chosen card.
        InitEvent(Type.TreasureUnlocked, dungeonController);
        CardManager cardManager = CardManager.GetInstance();
        cardManager.OpenCard(true);
        cardManager.ModeType = CardManager.Mode.TreasureOpen;
        dungeonController.CardWaitType = DungeonController.CardWait.TreasureChestOpen;
        DisableInput(false);
        // Button index 1 is disabled after input has been re-enabled.
        dungeonController.SetEnableSelectButton(1, false);
    }

    /// <summary>
    /// Entry point that takes the chosen card and starts the unlock coroutine.
    /// </summary>
    public void TreasureUnlock(CardStatus cardStatus)
    {
        StartCoroutine(TreasureUnlockStart(cardStatus));
    }

    IEnumerator TreasureUnlockStart(CardStatus cardStatus)
    {
        DisableInput(true);
        // The success chance comes from the card and the dungeon level. The roll is made before
        // any message is shown.
        float per = cardStatus.GetOpenTreasureBoxPercent(dungeonController.GetDungeonLevel());
        bool isSuccess = Probability.DetectFromPercent(per);
        Debug.LogFormat("Trap unlock success: per = {0:0.0} result = {1}", per, isSuccess);

        soundManager.PlaySE(SoundManager.SE.Unlock);
        dungeonController.SetMessage(string.Format(StringData.Get(Str.TE_FMT_UNLOCK_KEY), playerData.PlayerName));
        yield return new WaitForSeconds(intervalEvent);
        // The card hand is closed on both the success and the failure path.
        CardManager.GetInstance().CloseCard();

        if (isSuccess)
        {
            // On success the rest of the flow is left to TreasureEvent. This coroutine does not
            // call EndEvent on that path.
            treasureEvent.OpenTreasureForSuccess();
        }
        else
        {
            // Set by the animation callback, so WaitUntil holds the coroutine until the trap
            // effect has been applied.
            bool isEnd = false;
            FadeOutImage();
            if (treasureEvent.IsTrapPoison())
            {
                soundManager.PlaySE(SoundManager.SE.Monster_Poison);
                dungeonController.SetMessage(Str.TE_POISONED);
                SpriteAnimation.Show(null, "Prefabs/Event/ChestPoisonAnimation", () =>
                {
                    dungeonController.SetMessage(string.Format(StringData.Get(Str.BE_FMT_STATUS_POISON), playerData.PlayerName));
                    playerData.SetPoison(true);
                    PlayerStatus.GetInstance().UpdateStatus();
                    UIManager.GetInstance().DisableInput();
                    BattleEvent.GetInstance().StartPlayerGuardAnimation();
                    isEnd = true;
                });
                // Waits for the poison to be applied in the animation callback, then holds for
                // intervalEvent.
                yield return new WaitUntil(() => { return isEnd; });
                yield return new WaitForSeconds(intervalEvent);
            }
            else
            {
                soundManager.PlaySE(SoundManager.SE.TresureBomb);
                dungeonController.SetMessage(Str.TE_EXPLOSION);
                SpriteAnimation.Show(null, "Prefabs/Event/ChestBombAnimation", () =>
                {
                    // Bomb damage grows with the square of the dungeon level. For example, level 3
                    // gives 3 × 3 × 20 = 180.
                    int damage = dungeonController.DungeonData.Level * dungeonController.DungeonData.Level * 20;
                    AddDamage(damage);
                    isEnd = true;
                });
                yield return new WaitUntil(() => { return isEnd; });
                yield return new WaitForSeconds(intervalEvent);
            }
            EndEvent();
            if (!playerData.IsDead())
            {
                DisableInput(false);
            }
        }
    }
    #endregion

    // 後ろに何かの気配
    IEnumerator DoChaseStart()
    {
        // The event is ended without an area refresh, and a Cross-type battle starts at once on
        // the current floor.
        DisableInput(true);
        EndEvent(false);
        BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor()), BattleEvent.EnemyType.Cross, false);
        DisableInput(false);
        yield return null;
    }
    // 宝箱(レア)リセット
    public void ResetTreasureRareEvent()
    {
        // Only a BrightRoom area has its event state set to RoomEventEnd. Other areas are left
        // unchanged.
        if (dungeonController.CurrentDungeonArea.Area == DungeonArea.TypeArea.BrightRoom)
        {
            SetAreaEvent(DungeonArea.TypeEvent.RoomEventEnd);
        }
    }

    /// <summary>
    /// イベントを終了する。
    /// </summary>
    public void ExitEvent()
    {
        // Clears the event and hides the image at once, without the death check or the area
        // refresh that EndEvent does.
        eventData = null;
        RemoveEventImage();
    }

}
