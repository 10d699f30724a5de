/*
 * Runs the equipment shop window on top of EquipWindowController. OpenWindow records whether the
 * shop is in town or in a dungeon, parses an item id list into groups, and fills up to
 * MAX_SHOP_ITEM slots for the current group; the left and right buttons cycle through the groups.
 * Buying checks the selection, inventory space and whether the item can be equipped, then deducts
 * the price and adds a copy of the selected item. Closing hands control back to the town scenario
 * in town, or just re-enables dungeon input. Dungeon prices are one and a half times the base
 * price.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopWindowController : EquipWindowController
{
    public enum AreaType {
        Town = 0,
        Dungeon,
    }

    /// <summary>
    /// Number of slots UpdateItemList fills, and also the cap on how many ids are read from each
    /// group.
    /// </summary>
    public const int MAX_SHOP_ITEM = 20;

    /// <summary>
    /// Default stock used when OpenWindow gets a null or empty list. Semicolons split groups and
    /// commas split ids, which gives two groups here: the first with 20 ids and the second with 17.
    /// </summary>
    private const string EQUIP_ITEM = 
              "32,33,34,38,35,"
                + "3,1,11,"
                + "5,6,24,25,26,27,28,"
                + "39,12,15,20,23;"
            + "47,48,49,50,51,52,53,54,55,56,57,58,59,60,61,62,63"
            ;

    #region UI Element

    [SerializeField]
    private Text    textGroup = null;
    [SerializeField]
    private Button  buttonGroupL = null;
    [SerializeField]
    private Button  buttonGroupR = null;

    #endregion

    // データ
    private int[,]  listShopItem;
    /// <summary>
    /// Index into the first dimension of listShopItem. It starts at 0 and is kept between 0 and
    /// groupMax - 1 by the wrapping group buttons.
    /// </summary>
    private int     currentGroup;
    private int     groupMax;

    private AreaType areaType;


    void Awake()
    {
        // 買取メニュー表示
        IsBuy = true;

        // 初期化
        Initialize();
    }

    // Start is called before the first frame update
    void Start()
    {}

    // Update is called once per frame
    void Update()
    {}

    /// <summary>
    /// 各グループに商品ひとつで開始
    /// </summary>
    public void InitShopItem(string listItem)
    {
        IsBuy = true;

        // 指定が無い場合はデフォ
        if (listItem == null || listItem.Length == 0) {
            listItem = EQUIP_ITEM;
        }

        // Reset before parsing, so a new list always opens on its first group.
        currentGroup = groupMax = 0;

        // ３次元配列にしたいが、１次元配列にしてしまう。
        // { 1,2, 3, 4, -1, 5, 6, -1, -1 }
        // [0,0] = 1, [0,1] = 2, [0,2] = 3, [0,3] = 4, [0,4] = -1, [1,0] = 5, [1,1] = 6, [1,2] = -1 [1,3] = -1

        string[] arrayGroup = listItem.Split(';');
        if (arrayGroup == null || arrayGroup.Length == 0) {
            return;
        }
        groupMax = arrayGroup.Length;

        // 最大値
        int maxItem = 0;
        foreach (string item in arrayGroup) {
            string[] temp = item.Split(',');
            if (maxItem < temp.Length) {
                maxItem = temp.Length;
            }
        }
        // Ids past MAX_SHOP_ITEM in a group are dropped. Example with the default list: group
        // lengths of 20 and 17 give maxItem 20, so the array is 2 by 20.
        if (maxItem > MAX_SHOP_ITEM) {
            maxItem = MAX_SHOP_ITEM;
        }
        listShopItem = new int[groupMax, maxItem];

        // 配列にぶっこむ
        int ctGroup = 0;
        foreach (string item in arrayGroup) {
            string[] temp = item.Split(',');
            for (int i = 0; i < maxItem; i++) {
                // Slots beyond a group's own length stay -1. In the default list, the second
                // group's indices 17 to 19 are -1.
                listShopItem[ctGroup, i] = -1;
                if (temp.Length > i) {
                    listShopItem[ctGroup, i] = Lib.StringToInt(temp[i]);
                }
            }
            ctGroup++;
        }

        // たくさんあるなら、グループ切り替えが必要
        bool isEnableGroup = arrayGroup.Length > 1;
        // Both arrows are shown only when there are two or more groups, and both are hidden
        // otherwise.
        EnableGroupButton(isEnableGroup, isEnableGroup);
    }

    /// <summary>
    /// Returns -1 for any index the array lacks, so UpdateItemList can always ask for MAX_SHOP_ITEM
    /// slots even when the parsed groups are narrower.
    /// </summary>
    private int GetItemId(int index)
    {
        try {
            return listShopItem[currentGroup, index];
        }
        catch (System.Exception) {}
        return -1;
    }

    public override void UpdateItemList()
    {
        for (int i = 0; i < MAX_SHOP_ITEM; i++)
        {
            string imagePath   = DUMMY_IMAGE;
            // Ids of -1 are looked up too. A null result leaves the slot with DUMMY_IMAGE, price
            // -1 and no ItemInfo.
            Entity_EquipData.Param equipData = equipManager._EquipData.GetItemData(GetItemId(i));

            int    price       = -1;
            if (equipData != null) {
                imagePath = equipData.ImagePath;
                price     =  GetItemPrice(equipData);
            }

            // 選択情報更新しておく
            listItemSelect[i].ItemInfo = (equipData == null) ? null : new EquipItemInfo(equipData, 0);
            listItemSelect[i].ItemIndex = i;

            listItemImage[i].sprite = Resources.Load<Sprite>(imagePath);
            Text text = listItemSelect[i].gameObject.transform.GetComponentInChildren<Text>();
            if (text != null) {
                text.text = string.Format("{0}", price);
                // A price of -1 marks an empty slot and hides its label.
                text.enabled = price > -1;
            }
        }

        // カーソルを初期位置に表示
        ResetSelectCursor(true);
    }


    // 前のグループへ
    public void OnClickGroupLeft()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        // Wraps around: going left from group 0 lands on groupMax - 1.
        currentGroup--;
        if (currentGroup < 0) {
            currentGroup = groupMax - 1;
        }
        UpdateItemList();

        ResetSelectCursor(true);
    }

    // 次のグループへ
    public void OnClickGroupRight()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        // Wraps around from the last group back to 0.
        currentGroup++;
        if (currentGroup >= groupMax) {
            currentGroup = 0;
        }
        UpdateItemList();

        ResetSelectCursor(true);
    }

    /// <summary>
    /// アイテム購入
    /// </summary>
    public void OnClickBuy()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        if (equipSelect == null) {
            return;
        }

        // 所持数チェック
        if (! equipManager.IsCanAddItem()) {
            ShowDialog(Str.SWC_MSG_ITEM_FULL);
            return;
        }

        // 装備できない場合、わかっているか確認
        if (! isCanEquipSelectItem) {
            // The purchase then goes ahead only through the Yes button of that dialog, which calls
            // BuyItem directly and skips the earlier checks.
            ShowDialogBuyCantEquipItem();
            return;
        }

        BuyItem();
    }

    /// <summary>
    /// 実際に商品を変える
    /// </summary>
	public void BuyItem()
    {
        // お金処理
        int price = GetItemPrice(equipSelect.ItemInfo.EquipData);
        // Nothing happens, and no message appears, when the player has fewer coins than the price.
        if (playerData.CoinCount >= price) {
            playerData.MinusGold(price);
            // A new EquipItemInfo is built from the selected item's data, bonus, unknown flag and
            // status, so the shop slot's own object is not put into the inventory.
            equipManager.AddItem(new EquipItemInfo(equipSelect.ItemInfo.EquipData, equipSelect.ItemInfo.PlusAtk, equipSelect.ItemInfo.IsUnknown, equipSelect.ItemInfo.Status));
            playerData.Save(true);
            PlayerStatus.GetInstance().UpdateStatus();

            string message = StringData.Get(Str.SWC_MSG_ITHANKS);
            ShowMessage(message);

            // カーソルを選択無しに表示
            ResetSelectCursor(false);
        }
    }

    /// <summary>
    /// 終了ボタン
    /// </summary>
    public void OnClickExit()
    {
        CloseWindow();
    }

    /// <summary>
    /// ダイアログを表示
    /// </summary>
    private void ShowDialog(Str str)
    {
        // 犬猫UI下地タグが適用されてしまうので、親オブジェクトを渡す
        DialogOk.Show(0, gameObject.transform.parent.gameObject, str, (dialogId, result) => {
            // 何もしない
        });
    }

    /// <summary>
    /// 装備できないアイテム購入確認
    /// </summary>
    private void ShowDialogBuyCantEquipItem()
    {
        DialogYesNo.Show(0, gameObject.transform.parent.gameObject, Str.EWC_DIALOG_BUY_CANT_USE_ITEM, Str.SWC_BUTTON_BUY, Str.EWC_DIALOG_BUTTON_CANCEL, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                BuyItem();
            }
        });
    }

    public void OpenWindow(string itemIdList, AreaType areaType = AreaType.Town)
    {
        // Stored before InitShopItem and UpdateItemList run, so GetItemPrice already applies the
        // dungeon markup when the slots are filled.
        this.areaType = areaType;

        gameObject.SetActive(true);

        InitShopItem(itemIdList);
        UpdateItemList();
    }

    public override void CloseWindow()
    {
        base.CloseWindow();

        // areaType is set only by OpenWindow, where it defaults to Town.
        if (areaType == AreaType.Town) {
            // タウンの場合は、終了処理まで実行
            townManager.ReturnScenario(null, true);
        }
        else {
            // ダンジョンの場合は、キー入力を解除するだけ
            townManager.GetDungeonController().DisableInput(false);
        }
    }

    // メニューのグループ左右ボタン
	public void EnableGroupButton(bool isEnableL, bool isEnableR)
    {
        // 個別に設定
        buttonGroupL.gameObject.SetActive(isEnableL);
        buttonGroupR.gameObject.SetActive(isEnableR);
    }

    public bool IsDungeon()
    {
        return (areaType == AreaType.Dungeon);
    }

    public override int GetItemPrice(Entity_EquipData.Param equipData)
    {
        if (IsDungeon()) {
            // The cast truncates: a base price of 101 gives 151.5, which becomes 151.
            return (int)(equipData.Price * 1.5f);
        }
        return equipData.Price;
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }
}
