/*
 * Runs a shop window built on the shared item window. OpenWindow records whether the shop is in
 * town or a dungeon, parses the item list into groups and fills the twenty item slots for the
 * current group. The left and right buttons cycle through the groups. Buying checks free space and
 * then gold before deducting the gold, adding the item and saving. Prices are the item price in
 * town and one and a half times it in a dungeon, and closing returns either to the town scenario
 * or to dungeon input.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemShopWindowController : ItemWindowController
{
    public enum AreaType {
        Town,
        Dungeon,
    }
    /// <summary>
    /// １グループごとのアイテム最大数
    /// </summary>
    private const int MAX_SHOP_ITEM = 20;

    /// <summary>
    /// デフォルトで取り扱っているアイテム
    /// </summary>
    private const string EQUIP_ITEM = "1,2,3,4,5,6,7,8,9";

    /// <summary>
    /// ショップで買えるアイテムIDリスト
    /// group,...MAX_SHOP_ITEM
    /// </summary>
    private int[,] listShopItem;

    /// <summary>
    /// 今表示しているグループ
    /// </summary>
    private int currentGroup;
    /// <summary>
    /// １リストに含まれるグループ数
    /// </summary>
    private int groupMax;

    /// <summary>
    /// 「１／３」
    /// </summary>
    [SerializeField]
    private Text textGroup;
    // グループ切替左ボタン
    [SerializeField]
    private Button buttonGroupL;
    // グループ切替右ボタン
    [SerializeField]
    private Button buttonGroupR;

    private AreaType areaType;

    private void Awake()
    {
        IsBuy = true;

        Initialize();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// ショップアイテムリストの作成
    /// </summary>
    public void InitShopItem(string listItem)
    {
        IsBuy = true;
        // A null or empty list falls back to the default stock, nine items in one group.
        if (listItem == null || listItem.Length == 0) {
            listItem = EQUIP_ITEM;
        }
        // ショップアイテムの用意
        // カンマとセミコロン区切りデータを作る
        // 最低１グループ作る
        currentGroup = groupMax = 0;
        // Groups are split on ';' and items on ','. The width is the longest group, capped at
        // MAX_SHOP_ITEM, and shorter groups are padded with -1. For "1,2,3;4,5" this gives 2
        // groups of width 3: [1,2,3] and [4,5,-1]. Items past the twentieth in a group are
        // dropped.
        string[] group = listItem.Split (';');
        if (group == null || group.Length == 0) {
            return;
        }
        groupMax = group.Length;

        // 最大アイテム数設定
        int item_num = 0;
        foreach (string group_item in group) {
            string[] item = group_item.Split (',');
            if (item_num < item.Length) {
                item_num = item.Length;
            }
        }
        if (item_num > MAX_SHOP_ITEM) {
            item_num = MAX_SHOP_ITEM;
        }

        listShopItem = new int[groupMax, item_num];
        int group_no = 0;
        foreach (string group_item in group) {
            string[] item = group_item.Split (',');
            for (int j = 0; j < item_num; j++) {
                listShopItem [group_no, j] = -1;
                if (item.Length > j) {
                    listShopItem [group_no, j] = Lib.StringToInt (item [j]);
                }
                Debug.LogFormat ("{0},{1} = {2}", group_no, j, listShopItem [group_no, j]);
            }
            group_no++;
        }

        // The group buttons appear only when there are at least two groups.
        bool b = group.Length > 1;
        EnableGroupButton(b, b);
    }

    /// <summary>
    /// ショップアイテムのアイテムIDを取得する
    /// </summary>
    private int GetItemId(int index) {
        // A slot past the parsed width, or a call made before any list is built, raises an
        // exception that is caught here and turned into -1.
        try {
            return listShopItem [currentGroup, index];
        } catch (System.Exception ex) {
            Debug.Log (ex.StackTrace);
            return -1;
        }

    }

    /// <summary>
    /// アイテムリストの表示を更新する
    /// </summary>
    public override void UpdateItemList(bool isResetDescription = true)
    {
        Debug.Log ("ShopWindowController.UpdateItemList");

        // All twenty slots are refreshed, including those past the parsed width. A slot with no
        // item data shows the dummy image, hides its price and gets ItemId 0, so ItemSelect
        // ignores presses on it. The base lists need at least MAX_SHOP_ITEM entries.
        for (int i = 0; i < MAX_SHOP_ITEM; i++)
        {
            string str = DUMMY_IMAGE;
            int price = -1;
            Entity_ItemData.Param data = itemManager._ItemStatus.GetItemData (GetItemId (i));
            if (data != null) {
                str = data.ItemImage;
                price = GetItemPrice (data);
            }
            listItemSelect[i].ItemId = (data == null) ? 0 : data.ItemID;
            listItemSelect[i].ItemIndex = i;
            listItemImage[i].sprite = Resources.Load<Sprite>(itemManager.ImagePath + str);
            Text text = listItemSelect [i].gameObject.transform.GetComponentInChildren<Text> ();
            if (text != null) {
                text.text = string.Format ("{0}", price);
                text.enabled = price > -1;
            }
        }

        ResetSelectCursor(isResetDescription);
    }

    public void OnClickGroupLeft()
    {
        soundManager.PlaySE (SoundManager.SE.ButtonPush);
        // Wraps around: with three groups, going left from group 0 lands on group 2.
        currentGroup--;
        if (currentGroup < 0) {
            currentGroup = groupMax - 1;
        }
        UpdateItemList ();
        ResetSelectCursor (true);
    }

    public void OnClickGroupRight()
    {
        soundManager.PlaySE (SoundManager.SE.ButtonPush);
        currentGroup++;
        if (currentGroup >= groupMax) {
            currentGroup = 0;
        }
        UpdateItemList ();
        ResetSelectCursor (true);
    }

    public void OnClickBuy()
    {
        soundManager.PlaySE (SoundManager.SE.ButtonPush);
        if (itemSelect == null) {
            return;
        }
        // Space for one item is checked before the price, so a full inventory shows the dialog
        // even when the gold would not suffice.
        if (!itemManager.IsCanAddItem (1)) {
            ShowDialog (Str.SWC_MSG_ITEM_FULL);
        } else {
                BuyItem ();
        }
    }

    public void BuyItem()
    {
        Entity_ItemData.Param itemData = itemManager._ItemStatus.GetItemData (itemSelect.ItemId);
        if (itemData == null) {
            return;
        }
        int itemPrice = GetItemPrice (itemData);
            // Without enough gold nothing happens and no message is shown. Gold is deducted before
            // the item is added and the data saved, and the cursor is reset with false to keep the
            // description.
            if (playerData.CoinCount >= itemPrice) {
                playerData.MinusGold (itemPrice);

                itemManager.AddItem (itemData.ItemID);
                playerData.Save (true);
                PlayerStatus.GetInstance().UpdateStatus();
                string s = StringData.Get(Str.SWC_MSG_ITHANKS);
                ShowMessage (s, "");
                ResetSelectCursor (false);
            }
    }

    public void OnClickExit()
    {
        soundManager.PlaySE (SoundManager.SE.ButtonPush);
        CloseWindow ();
    }

    private void ShowDialog(Str str)
    {
        DialogOk.Show (0, gameObject.transform.parent.gameObject, str, (int dialogId, DialogOk.Result result) => {
        });
    }

    private void ShowDialogBuyCantEquipItem()
    {
        // A confirmation that buys the item anyway on Yes.
        DialogYesNo.Show (0, gameObject.transform.parent.gameObject, Str.EWC_DIALOG_BUY_CANT_USE_ITEM, Str.SWC_BUTTON_BUY, Str.EWC_DIALOG_BUTTON_CANCEL,
            (int dialogId, DialogYesNo.Result result) => {
                if (result == DialogYesNo.Result.ButtonYes) {
                    BuyItem ();	
                }
            });
    }
    /// <summary>
    /// 武器、防具、道具、魔石を購入できるウィンドウを開く
    /// </summary>
    /// <param name="itemIdList">カンマ,区切りで取扱品目（；区切りでグループ化が可能）</param>
    public void OpenWindow(string itemIdList, AreaType areaType = AreaType.Town) {
        this.areaType = areaType;
        gameObject.SetActive(true);

        InitShopItem(itemIdList);
        UpdateItemList (true);
    }

    /// <summary>
    /// The base close runs first. Control then goes back to the town scenario, or dungeon input is
    /// re-enabled, matching the area given to OpenWindow.
    /// </summary>
    public override void CloseWindow()
    {
        base.CloseWindow();
        // 戻る
        if (areaType == AreaType.Town) {
            townManager.ReturnScenario();
        } else {
            townManager.GetDungeonController().DisableInput(false);
        }
    }

    /// <summary>
    /// グループ切替ボタンの表示・非表示
    /// </summary>
    public void EnableGroupButton(bool isEnableL, bool isEnableR)
    {
        buttonGroupL.gameObject.SetActive (isEnableL);
        buttonGroupR.gameObject.SetActive (isEnableR);
    }

    public bool IsDungeon()
    {
        return areaType == AreaType.Dungeon;
    }

    /// <summary>
    /// ショップの装備価格
    /// </summary>
    public override int GetItemPrice(Entity_ItemData.Param equipData)
    {
        if (!IsDungeon()) {
            return equipData.ItemPrice;
        } else {
            // The dungeon price is truncated after scaling: a price of 15 becomes 22, not 23.
            return (int)(equipData.ItemPrice * 1.5f);
        }
    }

    public bool IsOpen() {
        return gameObject.activeSelf;
    }
}
