/*
 * Shows the carried items in a fixed set of slots and carries out use, drop or sell on the
 * selected one. UpdateItemList refills every slot from ItemManager.ListItem by position and clears
 * the selection, and OnClickItem records the pressed slot and shows its text. UpdateButton decides
 * which buttons appear from the mode flags and which are enabled from whether a slot is selected.
 * Each action reads the slot's ItemIndex and ItemId, changes ItemManager and PlayerData, saves
 * with a flush and refills the list. CloseWindow clears all three mode flags, so a caller must set
 * the mode again before every opening.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Item window: one slot per carried item (ItemManager.ListItem order). Selecting shows the item's
/// name and text. With no mode set items are used or dropped; IsShop sells them, and
/// IsInOrganizeForItemFull (a find with a full bag) only drops and then hands control back to the
/// caller. The item shop derives from it and fills the slots itself.
/// </summary>
public class ItemWindowController : MonoBehaviour
{
    /// <summary>
    /// 空きスロットの画像（itemManager.ImagePath 以下のファイル名）
    /// </summary>
    protected const string DUMMY_IMAGE = "Dummy";

    #region UI Element

    /// <summary>
    /// Its OnClickItem is what closes this window from inside, after a use in battle or a drop
    /// while organizing. Its ReturnScenario resumes the scenario after selling.
    /// </summary>
    [SerializeField]
    protected TownManager townManager = null;
    // 所持品スロット（子にText）
    [SerializeField]
    protected ItemSelect[] listItemSelect = null;
    /// <summary>
    /// Parallel to listItemSelect: UpdateItemList indexes both with the same i, so this array must
    /// be at least as long.
    /// </summary>
    [SerializeField]
    protected Image[] listItemImage = null;
    // 選択カーソル
    [SerializeField]
    private GameObject selectCursor = null;
    // 説明（２行）
    [SerializeField]
    private Text textMessage1 = null;
    /// <summary>
    /// Receives the second line: Comment1 when an item is selected, Comment2 after a use.
    /// </summary>
    [SerializeField]
    private Text textMessage2 = null;
    /// <summary>
    /// Each of the four buttons is shown or hidden by mode and made interactable or not by
    /// selection, both in UpdateButton.
    /// </summary>
    [SerializeField]
    private Button buttonUse = null;
    [SerializeField]
    private Button buttonDrop = null;
    [SerializeField]
    private Button buttonSell = null;
    [SerializeField]
    private Button buttonClose = null;

    #endregion

    /// <summary>
    /// Filled by Initialize from Awake, so they are null before the object wakes.
    /// </summary>
    protected PlayerData    playerData;
    protected SoundManager  soundManager;
    protected ItemManager   itemManager;

    // 選択中のスロット（null = 選択無し）
    protected ItemSelect    itemSelect;

    // 購入（ItemShopWindowController）
    public bool IsBuy { get; set; }
    // 売却
    public bool IsShop { get; set; }
    // 所持品が一杯で、入手のために整理中
    public bool IsInOrganizeForItemFull { get; set; }


    void Awake()
    {
        Initialize();
    }

    protected void Initialize()
    {
        playerData   = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        itemManager  = ItemManager.GetInstance();
    }

    /// <summary>
    /// Example: with 3 items and 8 slots, slots 0 to 2 show the items, and slots 3 to 7 get ItemId
    /// 0, a hidden image and empty text. isResetDescription false keeps the message lines as they
    /// are.
    /// </summary>
    public virtual void UpdateItemList(bool isResetDescription = true)
    {
        for (int i = 0; i < listItemSelect.Length; i++)
        {
            // Slots past the end of ListItem get null data and become empty slots.
            Entity_ItemData.Param data = (i < itemManager.ListItem.Count) ? itemManager._ItemStatus.GetItemData(itemManager.ListItem[i]) : null;

            // ItemIndex is always the slot position, which is the index later handed to
            // ItemManager.DropItem.
            listItemSelect[i].ItemId    = (data == null) ? 0 : data.ItemID;
            listItemSelect[i].ItemIndex = i;
            // The Dummy sprite is still loaded for an empty slot; the next line hides it.
            listItemImage[i].sprite  = Resources.Load<Sprite>(itemManager.ImagePath + ((data == null) ? DUMMY_IMAGE : data.ItemImage));
            listItemImage[i].enabled = (data != null);

            // While selling the slot shows the sell price, otherwise the name.
            Text text = listItemSelect[i].gameObject.transform.GetComponentInChildren<Text>();
            // A slot without a Text child is left without a label.
            if (text != null) {
                text.text = "";
                if (data != null) {
                    // GetItemPrice is virtual, so a derived window shows the price from its own
                    // override here.
                    text.text = IsShop ? string.Format("{0}", GetItemPrice(data)) : data.Name;
                }
            }
        }

        // Every refill drops the selection, so the action buttons stay disabled until a slot is
        // picked again.
        ResetSelectCursor(isResetDescription);
    }

    /// <summary>
    /// スロットが押された（ItemSelectから、アイテムのあるスロットのみ）
    /// </summary>
    public void OnClickItem(GameObject obj, int itemId)
    {
        itemSelect = obj.GetComponent<ItemSelect>();
        selectCursor.SetActive(true);
        selectCursor.transform.position = obj.transform.position;

        // Reads the data from the itemId argument rather than from the slot component.
        Entity_ItemData.Param data = itemManager._ItemStatus.GetItemData(itemId);
        ShowMessage(data.Name, data.Comment1);
        // itemSelect is now set, so the visible action buttons become interactable.
        UpdateButton();
    }

    protected void ResetSelectCursor(bool isResetDescription)
    {
        // With itemSelect null, every action handler returns right after its sound.
        itemSelect = null;
        selectCursor.SetActive(false);

        if (isResetDescription) {
            ShowMessage("", "");
        }
        UpdateButton();
    }

    protected void ShowMessage(string message, string message2)
    {
        textMessage1.text = message;
        textMessage2.text = message2;
    }

    // モードと選択に合わせてボタンを表示
    private void UpdateButton()
    {
        // Example: organizing with a full bag shows only Drop. Selling shows Sell and Close, with
        // Close always enabled. With no mode, Use and Drop are shown. With only IsBuy set, all
        // four are hidden.
        bool isNormal = !IsBuy && !IsShop;
        bool isSelect = itemSelect != null;

        SetButton(buttonUse,   isNormal && !IsInOrganizeForItemFull, isSelect);
        SetButton(buttonDrop,  isNormal, isSelect);
        SetButton(buttonSell,  IsShop, isSelect);
        // The bottom bar is covered while selling, so the window closes itself there.
        SetButton(buttonClose, IsShop, true);
    }

    private void SetButton(Button button, bool isVisible, bool isEnable)
    {
        // A hidden button still gets its interactable state set.
        button.gameObject.SetActive(isVisible);
        Lib.SetButtonEnable(button, isEnable);
    }

    /// <summary>
    /// 使う
    /// </summary>
    public void OnClickUse()
    {
        // The sound plays even when nothing is selected.
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (itemSelect == null) {
            return;
        }
        // Index and data are taken now, because the refill after the drop clears itemSelect.
        int index = itemSelect.ItemIndex;
        Entity_ItemData.Param itemData = itemManager._ItemStatus.GetItemData(itemSelect.ItemId);

        BattleEvent battleEvent = BattleEvent.GetInstance();
        bool isInBattle = battleEvent.IsInBattle;
        // Formatted before the item is dropped, while its name is still at hand.
        string message = string.Format(StringData.Get(Str.IWC_FMT_USE_ITEM), playerData.PlayerName, itemData.Name);

        // 使えない場面
        if (itemData.Type == Entity_ItemData.Param.EffectType.ProtectCurseDead) {
            // 呪い死の時に自動で使われる
            ShowMessage(StringData.Get(Str.IWC_DESC_ITEM_FOR_AUTO), "");
            return;
        }
        // Outside battle only items that target the player may be used; PlayerInBattle items and
        // the rest get different refusal messages.
        if (!isInBattle && itemData.Target != Entity_ItemData.Param.TargetType.Player) {
            // 戦闘中のみ
            ShowMessage(StringData.Get(itemData.Target == Entity_ItemData.Param.TargetType.PlayerInBattle ? Str.IWC_DESC_ITEM_FOR_PLAYER_IN_BATTLE : Str.IWC_DESC_ITEM_FOR_MONSTER), "");
            return;
        }

        // Every case that returns keeps the item; only cases that reach break lead to the drop.
        switch (itemData.Type) {
            case Entity_ItemData.Param.EffectType.Healing:
                if (playerData.PlayerHp >= playerData.PlayerMaxHp) {
                    ShowMessage(StringData.Get(Str.IWC_ERROR_HP_FULL), "");
                    return;
                }
                // EffectVolume is the percent of max HP recovered.
                playerData.RecoveryHpPercent(itemData.EffectVolume);
                soundManager.PlaySE(SoundManager.SE.HpRecoverry);
                PlayerStatus.GetInstance().UpdateStatus();
                break;
            // These need no check here; the battle plays their effect further down.
            case Entity_ItemData.Param.EffectType.Damage:
            case Entity_ItemData.Param.EffectType.Escape:
                break;
            case Entity_ItemData.Param.EffectType.Blinding:
                // 足止め済みのモンスターしかいない
                if (!battleEvent.IsValidateBinding()) {
                    ShowMessage(StringData.Get(Str.IWC_NO_EFFECT), "");
                    return;
                }
                break;
            case Entity_ItemData.Param.EffectType.BossWeakning:
                if (!battleEvent.IsCanUseItemLastBossWeakening()) {
                    ShowMessage(StringData.Get(Str.IWC_NO_EFFECT), "");
                    return;
                }
                break;
            // Any other type has no effect and the item is kept.
            default:
                ShowMessage(StringData.Get(Str.IWC_NO_EFFECT), "");
                return;
        }

        // 使ったアイテムは無くなる
        itemManager.DropItem(index);
        // Save(true) also flushes PlayerPrefs, so the change is stored at once.
        playerData.Save(true);

        // Outside battle the heal has already been applied above; only the list and the message
        // change.
        if (!isInBattle) {
            UpdateItemList(false);
            ShowMessage(message, itemData.Comment2);
            return;
        }

        // In battle the window closes through the bottom button and the battle plays the item,
        // which ends the player's turn.
        townManager.OnClickItem();
        // Input and cards are disabled so the player cannot act while the battle plays the item.
        battleEvent.DisableInput(true);
        CardManager.GetInstance().SetEnableCard(false);
        // Healing has already restored HP above, so its case only shows text and animates. The
        // other types hand the item and the prepared message to BattleEvent.
        switch (itemData.Type) {
            case Entity_ItemData.Param.EffectType.Healing:
                battleEvent.SetMessage(message + "\n" + itemData.Comment2, true);
                UIManager.GetInstance().DelayFunc(battleEvent.StartPlayerHealAnimation(), () => battleEvent.AddTurn());
                break;
            case Entity_ItemData.Param.EffectType.Damage:
                battleEvent.UseItemDamage(itemData, message);
                break;
            case Entity_ItemData.Param.EffectType.Blinding:
                battleEvent.UseItemBlinding(itemData, message);
                break;
            case Entity_ItemData.Param.EffectType.Escape:
                battleEvent.UseItemEscape(itemData, message);
                break;
            case Entity_ItemData.Param.EffectType.BossWeakning:
                battleEvent.UseItemLastBossWeakening(itemData, message);
                break;
        }
    }

    /// <summary>
    /// 捨てる
    /// </summary>
    public void OnClickDrop()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (itemSelect == null) {
            return;
        }
        // Captured before the dialog, because the callback runs later, when itemSelect may have
        // changed.
        int index = itemSelect.ItemIndex;
        Entity_ItemData.Param itemData = itemManager._ItemStatus.GetItemData(itemSelect.ItemId);

        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, Str.WS_MSG_DROP_CONFIRM, Str.EWC_BUTTON_DROP, Str.EWC_BUTTON_CANCEL, (dialogId, result) => {
            // Any other result leaves the bag untouched.
            if (result == DialogYesNo.Result.ButtonYes) {
                itemManager.DropItem(index);
                playerData.Save(true);

                // 整理中なら、空きができたので呼び出し元に戻る（閉じた時のアクションが実行される）
                if (IsInOrganizeForItemFull) {
                    townManager.OnClickItem();
                    return;
                }
                UpdateItemList(false);
                ShowMessage(StringData.Format(Str.EWC_FMT_DROP_ITEM, itemData.Name), "");
            }
        });
    }

    /// <summary>
    /// 売却
    /// </summary>
    public void OnClickSell()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (itemSelect == null) {
            return;
        }
        int index = itemSelect.ItemIndex;
        // The price is fixed before the dialog, so the amount paid is the amount shown in the
        // slot.
        int price = GetItemPrice(itemManager._ItemStatus.GetItemData(itemSelect.ItemId));

        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, Str.SW_DIALOG_SELL, Str.EWC_BUTTON_SELL, Str.EWC_BUTTON_CANCEL, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                // Gold is added before the item is removed, and both are saved with one flushed
                // Save.
                playerData.AddGold(price);
                itemManager.DropItem(index);
                playerData.Save(true);

                UpdateItemList(false);
                ShowMessage(StringData.Get(Str.IWC_MSG_THANKS), "");
                // Refreshes the status display so the new gold shows.
                PlayerStatus.GetInstance().UpdateStatus();
            }
        });
    }

    /// <summary>
    /// 閉じるボタン（売却）
    /// </summary>
    public void OnClickClose()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);
        CloseWindow();
    }

    public virtual void CloseWindow()
    {
        // Read before the flags are cleared on the next lines.
        bool isReturnScenario = IsShop;

        gameObject.SetActive(false);
        // Every mode flag is reset, so the next opening starts in normal mode unless the caller
        // sets one.
        IsBuy = IsShop = IsInOrganizeForItemFull = false;

        // 売却から戻る
        if (isReturnScenario) {
            // Only a sell session re-enables the bottom bar and resumes the scenario.
            UIManager.GetInstance().EnableBottomButton(true);
            townManager.ReturnScenario(null, true);
        }
    }

    /// <summary>
    /// 売値
    /// </summary>
    public virtual int GetItemPrice(Entity_ItemData.Param equipData)
    {
        // The sell price is taken straight from the item data; a derived window can override this.
        return equipData.SellPrice;
    }
}
