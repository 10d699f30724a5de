/*
 * Fills the slots from EquipManager's equip slots and carried items, then lets the player pick one
 * slot and act on it. OnClickItem stores the picked EquipSelect in equipSelect and decides
 * isCanEquipSelectItem, and ResetSelectCursor clears both. Every action handler reads equipSelect
 * first and returns if it does not fit the action. After a successful action the handler calls
 * UpdateItemList, which redraws the slots and drops the selection, and then writes its result
 * message. The mode flags decide the slot text, which buttons show and where CloseWindow returns,
 * and CloseWindow clears all of them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Equipment window: the ten equip slots (slots 0..9, in EquipManager.EquipType order) and the
/// carried items (slots 10..19, in EquipManager.ListItem order). Selecting shows the item's data.
/// With no mode set it equips, takes off and drops; the scenario sets IsShop (sell), IsBlacksmith
/// (power up) or IsStore (move to storage). Shop and storage windows derive from it and fill the
/// slots themselves.
/// </summary>
public class EquipWindowController : MonoBehaviour
{
    /// <summary>
    /// Sprite path for an empty slot.
    /// </summary>
    protected const string DUMMY_IMAGE = "Images/Equip/Dummy";

    /// <summary>
    /// The attribute's sprite is this path plus the AttributeType name, e.g. "Images/Icon/Attribute_Fire".
    /// </summary>
    private const string ATTRIBUTE_IMAGE_PATH = "Images/Icon/Attribute_";

    /// <summary>
    /// 鍛冶屋でのパワーアップ１回の値段（魔石）
    /// </summary>
    private const int POWERUP_STONE_PRICE = 1;

    #region UI Element

    /// <summary>
    /// Used for two things: closing the window through OnClickEquip in the tutorial, and
    /// ReturnScenario when a scenario-mode window closes.
    /// </summary>
    [SerializeField]
    protected TownManager townManager = null;
    // 装備スロット＋所持品スロット（子にText）
    [SerializeField]
    protected EquipSelect[] listItemSelect = null;
    /// <summary>
    /// Runs parallel to listItemSelect: UpdateItemList uses index i in both arrays for the same
    /// slot, so this array must be at least as long as listItemSelect.
    /// </summary>
    [SerializeField]
    protected Image[] listItemImage = null;
    // 選択カーソル
    [SerializeField]
    private GameObject selectCursor = null;
    // 選択中の装備の情報
    [SerializeField]
    private Text textItemName = null;
    [SerializeField]
    private Image imageAttribute = null;
    [SerializeField]
    private Text textItemData = null;
    [SerializeField]
    private Text textMessage = null;
    [SerializeField]
    private Button buttonEquip = null;
    [SerializeField]
    private Button buttonTakeOff = null;
    [SerializeField]
    private Button buttonDrop = null;
    [SerializeField]
    private Button buttonSell = null;
    [SerializeField]
    private Button buttonPowerUp = null;
    [SerializeField]
    private Button buttonStore = null;
    [SerializeField]
    private Button buttonClose = null;

    #endregion

    /// <summary>
    /// Singletons cached by Initialize; they stay null until Awake has run, and every handler reads
    /// them.
    /// </summary>
    protected PlayerData    playerData;
    protected SoundManager  soundManager;
    protected EquipManager  equipManager;

    // 選択中のスロット（null = 選択無し）
    protected EquipSelect   equipSelect;
    // 選択中の装備を装備できるか
    protected bool          isCanEquipSelectItem;

    // 購入（ShopWindowController）
    public bool IsBuy { get; set; }
    // 売却
    public bool IsShop { get; set; }
    // 倉庫に入れる
    public bool IsStore { get; set; }
    // 倉庫から出す（StorageWindowController）
    public bool IsTakeOut { get; set; }
    // 鍛冶屋
    public bool IsBlacksmith { get; set; }


    void Awake()
    {
        Initialize();
    }

    /// <summary>
    /// Protected so that a derived window can fetch the three singletons itself.
    /// </summary>
    protected void Initialize()
    {
        playerData   = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        equipManager = EquipManager.GetInstance();
    }

    /// <summary>
    /// 属性のアイコン
    /// </summary>
    public static Sprite GetAttributeImage(Entity_EquipData.Param.AttributeType attribute)
    {
        // The enum member name becomes part of the path, so an AttributeType member without a
        // sprite of that name gets no image.
        return Lib.LoadSprite(ATTRIBUTE_IMAGE_PATH + attribute.ToString());
    }

    public virtual void UpdateItemList()
    {
        // Slot i below EquipType.Max shows that equip slot, and a higher slot shows carried item i
        // - Max, or nothing if the list is shorter. With Max at 10 and three carried items, slot
        // 12 shows item 2 and slot 13 is empty.
        int equipSlotNum = (int)EquipManager.EquipType.Max;
        for (int i = 0; i < listItemSelect.Length; i++)
        {
            EquipItemInfo info;
            EquipSelect.Type slotType;
            int index;
            if (i < equipSlotNum) {
                // 装備スロット
                slotType = EquipSelect.Type.EquipSlot;
                index    = i;
                info     = equipManager.GetEquipSlotItem((EquipManager.EquipType)i);
            }
            else {
                // 所持品
                slotType = EquipSelect.Type.ItemSlot;
                index    = i - equipSlotNum;
                info     = (index < equipManager.ListItem.Count) ? equipManager.ListItem[index] : null;
            }

            // The slot keeps its type, index and item, so the button handlers can act on it later
            // without looking it up again.
            listItemSelect[i].SlotType  = slotType;
            listItemSelect[i].ItemIndex = index;
            listItemSelect[i].ItemInfo  = info;

            // An empty slot still gets the dummy sprite, but its image is hidden.
            listItemImage[i].sprite  = Resources.Load<Sprite>((info == null) ? DUMMY_IMAGE : info.EquipData.ImagePath);
            listItemImage[i].enabled = (info != null);

            // Carried items show their sell price while selling, every other slot its name.
            Text text = listItemSelect[i].gameObject.transform.GetComponentInChildren<Text>();
            if (text != null) {
                // The text is cleared first, so an empty slot shows no leftover name or price.
                text.text = "";
                if (info != null) {
                    text.text = (IsShop && slotType == EquipSelect.Type.ItemSlot) ? string.Format("{0}", GetItemPrice(info.EquipData)) : info.Name;
                }
            }
        }

        // カーソルを初期位置に表示
        ResetSelectCursor(true);
    }

    /// <summary>
    /// スロットが押された（EquipSelectから）
    /// </summary>
    public void OnClickItem(GameObject obj, EquipItemInfo itemInfo)
    {
        // An empty equip slot (or a shop slot whose type was never set) also calls this, with no
        // item: that clears the selection.
        if (itemInfo == null) {
            ResetSelectCursor(true);
            return;
        }

        // The clicked object must carry an EquipSelect; its slot type and index decide which
        // buttons work.
        equipSelect = obj.GetComponent<EquipSelect>();
        selectCursor.SetActive(true);
        selectCursor.transform.position = obj.transform.position;

        Entity_EquipData.Param data = itemInfo.EquipData;

        // 名前と属性
        textItemName.text = itemInfo.Name;
        bool isAttribute = !itemInfo.IsUnknown && data.Attribute != Entity_EquipData.Param.AttributeType.None;
        if (isAttribute) {
            // The sprite changes only when the icon will be shown; otherwise the icon is just
            // disabled.
            imageAttribute.sprite = GetAttributeImage(data.Attribute);
        }
        imageAttribute.enabled = isAttribute;

        // 性能
        string text = data.TypeName;
        if (data.IsWeapon()) {
            text += " " + data.HandTypeName;
        }
        // When IsUnknown is set, the stat lines, special effect and description are skipped, but
        // the type, weight and equip check still show.
        if (!itemInfo.IsUnknown) {
            if (data.IsWeapon()) {
                text += "\n" + GetParamText(Str.EWC_LABEL_PHYSICAL_ATK, itemInfo.Atk);
                text += "\n" + GetParamText(Str.EWC_LABEL_MAGICAL_ATK, itemInfo.Mag);
                text += "\n" + GetParamText(Str.EWC_LABEL_HITRATE, data.HitRate);
            }
            else {
                // Only shields add the block line, above the two defence lines.
                if (data.IsShield()) {
                    text += "\n" + GetParamText(Str.EWC_LABEL_PHYSICAL_BLOCK, itemInfo.EvaPhy);
                }
                text += "\n" + GetParamText(Str.EWC_LABEL_PHYSICAL_DEF, itemInfo.DefPhy);
                text += "\n" + GetParamText(Str.EWC_LABEL_MAGICAL_DEF, itemInfo.DefMag);
            }
            if (data.SpecialEffect != Entity_EquipData.Param.SpecialFumcType.None) {
                text += "\n" + data.SpecialFuncName;
            }
        }
        text += "\n" + GetParamText(Str.EWC_LABEL_WEIGHT, data.Weight);

        // 装備中でなければ、装備できるかどうか
        bool isEquipped = IsOwnItemList() && equipSelect.SlotType == EquipSelect.Type.EquipSlot;
        isCanEquipSelectItem = true;
        if (!isEquipped) {
            float weight = GetTotalWeightByEquip(itemInfo);
            // A main weapon heavier than STR fits no hand, so EquipItem would not put it on.
            isCanEquipSelectItem = weight <= playerData.GetAllowableWeight()
                && (!data.isMainWeapon() || equipManager.IsCanEquipWithTwoHand(itemInfo));
            // For example, with a total of 32 after equipping and an allowable weight of 30, this
            // line shows 32 and 30, and OnClickEquip later refuses the item.
            text += "\n" + (isCanEquipSelectItem ? StringData.Get(Str.EWC_LABEL_EQUIP_OK)
                : string.Format(StringData.Get(Str.EWC_FMT_PARAM_OVER_WEIGHT), weight, playerData.GetAllowableWeight()));
        }
        if (!itemInfo.IsUnknown) {
            text += "\n" + data.Desc;
        }
        // The stone price is added in blacksmith mode whatever slot is picked.
        if (IsBlacksmith) {
            text += "\n" + StringData.Format(Str.EWC_FMT_STONE_PRICE, POWERUP_STONE_PRICE);
        }
        textItemData.text = text;

        // Clears the message from the last action, then sets the buttons for the new selection.
        ShowMessage("");
        UpdateButton();
    }

    /// <summary>
    /// The value is turned into text by string concatenation, so ints and floats print in their
    /// default format.
    /// </summary>
    private string GetParamText(Str label, object value)
    {
        return StringData.Get(label) + " " + value;
    }

    // この画面の装備・所持品を表示しているか（ショップ、倉庫以外）
    private bool IsOwnItemList()
    {
        // False in buy and take-out modes, where the slots hold items that are not the player's
        // own.
        return !IsBuy && !IsTakeOut;
    }

    /// <summary>
    /// 装備した場合の装備の総重量
    /// </summary>
    private float GetTotalWeightByEquip(EquipItemInfo info)
    {
        Entity_EquipData.Param data = info.EquipData;
        // 武器と盾は一時置き換えの対象外なので、装備時に外れる装備を除いた重さにする
        if (data.IsWeaponSlotItem() || data.IsShieldSlotItem()) {
            return equipManager.GetTotalWeightByEquip(info);
        }
        // The trial swap is undone before returning, so the weight is read while the other slots
        // hold the selected item, and the equipment is put back afterwards.
        equipManager.ReplaceTempEquipItem(info);
        float weight = equipManager.GetTotalEquipWeight();
        equipManager.RestoreTempEquipItem();
        return weight;
    }

    /// <summary>
    /// With false, only the selection, cursor and buttons reset, and the name, data text, icon and
    /// message stay.
    /// </summary>
    protected void ResetSelectCursor(bool isResetDescription = true)
    {
        equipSelect = null;
        isCanEquipSelectItem = false;
        selectCursor.SetActive(false);

        if (isResetDescription) {
            textItemName.text = "";
            textItemData.text = "";
            imageAttribute.enabled = false;
            ShowMessage("");
        }
        // With equipSelect null, every slot-dependent button ends up disabled; only Close stays
        // enabled.
        UpdateButton();
    }

    protected void ShowMessage(string message)
    {
        textMessage.text = message;
    }

    // モードと選択に合わせてボタンを表示
    private void UpdateButton()
    {
        // For example, with only IsShop set, isNormal is false, so Sell and Close show and Sell
        // works only on a carried item. With only IsBuy set, none of these buttons show.
        bool isScenario = IsShop || IsBlacksmith || IsStore;
        bool isNormal   = IsOwnItemList() && !isScenario;
        bool isEquipSlot = equipSelect != null && equipSelect.SlotType == EquipSelect.Type.EquipSlot;
        bool isItemSlot  = equipSelect != null && equipSelect.SlotType == EquipSelect.Type.ItemSlot;

        SetButton(buttonEquip,   isNormal, isItemSlot);
        SetButton(buttonTakeOff, isNormal, isEquipSlot);
        SetButton(buttonDrop,    isNormal, isItemSlot);
        SetButton(buttonSell,    IsShop, isItemSlot);
        // Power-up accepts any picked slot, equipped or carried.
        SetButton(buttonPowerUp, IsBlacksmith, equipSelect != null);
        SetButton(buttonStore,   IsStore, isItemSlot);
        // The bottom bar is covered in the scenario modes, so the window closes itself there.
        SetButton(buttonClose,   isScenario, true);
    }

    private void SetButton(Button button, bool isVisible, bool isEnable)
    {
        // Visibility and enabled state are set apart, so a shown button can still be greyed out.
        button.gameObject.SetActive(isVisible);
        Lib.SetButtonEnable(button, isEnable);
    }

    /// <summary>
    /// 装備する
    /// </summary>
    public void OnClickEquip()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null || equipSelect.SlotType != EquipSelect.Type.ItemSlot) {
            return;
        }
        int index = equipSelect.ItemIndex;
        EquipItemInfo info = equipSelect.ItemInfo;

        // Both must pass: the check made when the item was picked and EquipManager's own check by
        // carried-item index.
        if (!isCanEquipSelectItem || equipManager.IsOverEquipItemWeight(index)) {
            ShowMessage(StringData.Format(Str.EWC_FMT_EQUIP_ITEM_WEIGHT_OVER, info.Name));
            return;
        }

        // A cursed item in the slot refuses the change, and EquipItem shows the dialog itself.
        if (equipManager.EquipItem(index)) {
            soundManager.PlaySE(SoundManager.SE.Equipping);
            UpdateItemList();
            // The message comes after UpdateItemList, because UpdateItemList resets the selection
            // and clears the message text.
            ShowMessage(StringData.Format(Str.EWC_FMT_EQUIP_ITEM, info.Name));
            // The player's stats are recalculated from the new equipment.
            PlayerStatus.GetInstance().ChangeParamByEquip();
            // バトルチュートリアル：装備したらウィンドウを閉じて次へ（下ボタンは無効）
            if (TutorialController.GetInstance().IsInTutorial()) {
                townManager.OnClickEquip();
                TutorialController.GetInstance().PlayNext();
            }
        }
    }

    /// <summary>
    /// 装備を外す
    /// </summary>
    public void OnClickTakeOff()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null || equipSelect.SlotType != EquipSelect.Type.EquipSlot) {
            return;
        }
        EquipItemInfo info = equipSelect.ItemInfo;

        // 呪われていると外せない
        if (info.IsCursed) {
            equipManager.ShowDialogCursedItem();
            return;
        }
        // 外した装備は所持品に戻す
        if (!equipManager.IsCanAddItem()) {
            ShowMessage(StringData.Get(Str.EWC_ERROR_EQUIP_FULL));
            return;
        }

        // For an equip slot, ItemIndex is its EquipType value, as set by UpdateItemList.
        equipManager.RemoveEquipSlotItem((EquipManager.EquipType)equipSelect.ItemIndex, true);
        soundManager.PlaySE(SoundManager.SE.Equipping);
        UpdateItemList();
        // Written after UpdateItemList, which would otherwise clear it.
        ShowMessage(StringData.Format(Str.EWC_FMT_TAKEOFF_ITEM, info.Name));
        PlayerStatus.GetInstance().ChangeParamByEquip();
    }

    /// <summary>
    /// 所持品を捨てる
    /// </summary>
    public void OnClickDrop()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null || equipSelect.SlotType != EquipSelect.Type.ItemSlot) {
            return;
        }
        int index = equipSelect.ItemIndex;
        EquipItemInfo info = equipSelect.ItemInfo;

        // Dialog id 0 is DialogId.None. The index and info are captured now, so the callback drops
        // the item that was picked when Drop was pressed.
        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, Str.WS_MSG_DROP_CONFIRM, Str.EWC_BUTTON_DROP, Str.EWC_BUTTON_CANCEL, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                equipManager.DropItem(index);
                UpdateItemList();
                ShowMessage(StringData.Format(Str.EWC_FMT_DROP_ITEM, info.Name));
            }
        });
    }

    /// <summary>
    /// 売却
    /// </summary>
    public void OnClickSell()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null || equipSelect.SlotType != EquipSelect.Type.ItemSlot) {
            return;
        }
        int index = equipSelect.ItemIndex;
        // The price comes from the virtual GetItemPrice before the dialog opens, so a derived
        // window's pricing is used.
        int price = GetItemPrice(equipSelect.ItemInfo.EquipData);

        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, Str.SW_DIALOG_SELL, Str.EWC_BUTTON_SELL, Str.EWC_BUTTON_CANCEL, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                // Gold is added and the item removed before Save runs.
                playerData.AddGold(price);
                equipManager.DropItem(index);
                playerData.Save(true);

                UpdateItemList();
                ShowMessage(StringData.Get(Str.WS_MSG_THANKS));
                PlayerStatus.GetInstance().UpdateStatus();
            }
        });
    }

    /// <summary>
    /// 鍛冶屋でパワーアップ（装備中も所持品も）
    /// </summary>
    public void OnClickPowerUp()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null) {
            return;
        }
        EquipItemInfo info = equipSelect.ItemInfo;

        // Two separate refusals: the item cannot be powered up at all, or it cannot be powered up
        // again.
        if (!info.IsPowerUpTarget()) {
            ShowMessage(StringData.Get(Str.EWC_CAN_NOT_POWERUP));
            return;
        }
        if (!info.IsCanPowerUp()) {
            ShowMessage(StringData.Get(Str.EWC_BLACKSMITH_ALREADY_POWERUP));
            return;
        }

        string message = string.Format(StringData.Get(Str.EWC_BLACKSMITH_FMT_DIALOG), info.Name, StringData.Format(Str.EWC_FMT_STONE_PRICE, POWERUP_STONE_PRICE));
        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, message, Str.EWC_BUTTON_REQUEST, Str.EWC_BUTTON_CANCEL, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                PowerUpItem(info);
            }
        });
    }

    private void PowerUpItem(EquipItemInfo info)
    {
        // 魔石が足りない
        if (playerData.StoneCount < POWERUP_STONE_PRICE) {
            ShowMessage(StringData.Get(Str.TE_NO_STONE));
            return;
        }
        // The stone is paid before the item changes, and then both the equipment and the player
        // data are saved.
        playerData.MinusStone(POWERUP_STONE_PRICE);
        info.PowerUp();
        equipManager.Save(true);
        playerData.Save(true);

        soundManager.PlaySE(SoundManager.SE.Equipping);
        UpdateItemList();
        ShowMessage(StringData.Format(Str.EWC_BLACKSMITH_FMT_RESULT, info.Name));
        PlayerStatus.GetInstance().ChangeParamByEquip();
    }

    /// <summary>
    /// 倉庫に入れる
    /// </summary>
    public void OnClickStore()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null || equipSelect.SlotType != EquipSelect.Type.ItemSlot) {
            return;
        }
        if (!equipManager.IsCanStoreItem()) {
            ShowMessage(StringData.Get(Str.EWC_ERROR_STORAGE_FULL));
            return;
        }
        EquipItemInfo info = equipSelect.ItemInfo;

        // 所持品から倉庫へ移す
        equipManager.AddStore(info);
        equipManager.DropItem(equipSelect.ItemIndex);
        playerData.Save(true);

        soundManager.PlaySE(SoundManager.SE.Equipping);
        UpdateItemList();
        ShowMessage(StringData.Format(Str.EWC_FMT_STORAGE_STORE, info.Name));
    }

    /// <summary>
    /// 閉じるボタン（売却、鍛冶屋、倉庫）
    /// </summary>
    public void OnClickClose()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);
        CloseWindow();
    }

    public virtual void CloseWindow()
    {
        // Sell and power up go back to the shop's place, storing to the dialog's label.
        bool isReturnScenario = IsShop || IsBlacksmith || IsStore;
        // The flags are read before they are cleared. IsStore returns to the scenario without
        // going back to the place, IsShop and IsBlacksmith do both, and with no mode set the
        // window only hides.
        bool isBackPlace = !IsStore;

        gameObject.SetActive(false);
        // All five flags are cleared, so the next opening is plain equip mode unless a mode is set
        // again.
        IsBuy = IsShop = IsStore = IsTakeOut = IsBlacksmith = false;

        if (isReturnScenario) {
            // Shows the bottom buttons again; the scenario modes leave them covered.
            UIManager.GetInstance().EnableBottomButton(true);
            townManager.ReturnScenario(null, isBackPlace);
        }
    }

    /// <summary>
    /// 売値
    /// </summary>
    public virtual int GetItemPrice(Entity_EquipData.Param equipData)
    {
        // Virtual so that derived windows can price items another way; here it is the table's
        // SellPrice.
        return equipData.SellPrice;
    }
}
