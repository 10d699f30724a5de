/*
 * Keeps the player's equipment state in one lazily created shared instance: a capped list of
 * carried items, a storage list, and a ten-entry array of worn items indexed by EquipType. Chest,
 * reward and merchant items are drawn from the master equipment table by rarity lists taken from
 * the dungeon area table. Every change to the lists is written as comma-and-colon strings under
 * PlayerPrefs keys, and the constructor reads them back through Load. EquipItem and
 * GetTotalWeightByEquip follow the same weapon and shield case tree, one to make the swap and one
 * to predict the resulting weight, so a change to either usually needs the same change in the
 * other. Stat, weight, resistance and attribute queries all walk the worn array slot by slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each method reads or changes three collections: listItem for carried items, listStorage for
/// storage, and listEquip for worn slots.
/// </summary>
public class EquipManager
{
    /// <summary>
    /// The numeric value of each member is also its index into listEquip, and the order here is the
    /// order of the saved equip string. Max is a sentinel meaning "no slot": lookups return null
    /// for it, and the loops over all values skip it.
    /// </summary>
    public enum EquipType
    {
        Weapon,     // [0]	武器 
        Shield,     // [1]	盾 
        Accessory1, // [2]	装飾1 
        Accessory2, // [3]	装飾2 
        Accessory3, // [4]	装飾3 
        Helm,       // [5]	アイテム(ヘルム)
        Armor,      // [6]	アイテム(鎧)
        Mantle,     // [7]	アイテム(マント)
        Gloves,     // [8]	アイテム(篭手)
        Shoes,      // [9]	アイテム(靴)
        Max
    }

    /// <summary>
    /// Shared master equipment table; every id lookup and random draw goes through it.
    /// </summary>
    public EquipData _EquipData;        // 装備データ
    /// <summary>
    /// Holds the item most recently rolled by the Show methods, so that a later GetItem can add
    /// exactly what was shown.
    /// </summary>
    public EquipItemInfo _EquipItemInfo;      // 表示している装備品情報

    private PlayerData playerData;
    /// <summary>
    /// Created on the first GetInstance call and reused after that.
    /// </summary>
    private static EquipManager instance;

    /// <summary>
    /// Prefix for equipment image paths.
    /// </summary>
    public string ImagePath     { get { return imagePath; } }
    // 所持可能数 装備は含まない
    public int MaxItemCount     { get { return maxItemCount; } }
    /// <summary>
    /// These return the live collections, not copies, so changes made by a caller skip the
    /// automatic Save that the methods here perform.
    /// </summary>
    public List<EquipItemInfo> ListItem { get { return listItem; } }
    public List<EquipItemInfo> ListStorage { get { return listStorage; } }
    public EquipItemInfo[] ListEquip { get { return listEquip; } }

    /// <summary>
    /// Each key is passed through GetKey before use. The backup keys are these same names with
    /// BACKUP_SUFFIX appended.
    /// </summary>
    private const string KEY_ITEM_DATALIST   = "EquipLoad.DataList";
    private const string KEY_ITEM_EQUIP_LIST = "EquipLoad.EquipList";
    private const string KEY_ITEM_STORAGE_LIST = "EquipLoad.StorageList";
    private const string BACKUP_SUFFIX = "Backup";

    /// <summary>
    /// The first call runs the constructor, and the constructor loads saved data, so any caller
    /// gets already-loaded lists.
    /// </summary>
    public static EquipManager GetInstance()
    {
        // A new instance is made only when none exists; later calls reuse it.
        if (instance == null)
        {
            instance = new EquipManager();
        }
        return instance;
    }
    /// <summary>
    /// Ten comma-separated ids, one per slot in EquipType order; a zero parses to an empty slot.
    /// Load uses this string only when no saved equip list exists.
    /// </summary>
    string DefaultEquipItems = "0,0,0,0,0,0,11010,14020,12010,13030"; // No.44 亜人のハット, No.59 狂人魂, No.39 ユニコーン皮のマント, No.49 亜人拳
    string DefaultHaveItems = "4020,1060,4120,6090,1070,2140,9010,9100,7010"; // No.14 覇獄の鎧, 6 ヒュドラの兜, No.16 闇衛のグローブ, No.28 疾風の靴, No.7 バスターメイル, No.23 雷刃の籠手, No.51 ハイヒール, No.58 狂戦士の血, No.64 獣拳デス

    private string imagePath = "Images/Equip/"; // 画像パス

    /// <summary>
    /// Limits listItem only. Worn items in listEquip are not counted against it.
    /// </summary>
    private int maxItemCount = 10;
    private List<EquipItemInfo> listItem = new List<EquipItemInfo>();    // 獲得済みアイテム
    private List<EquipItemInfo> listStorage = new List<EquipItemInfo>();    // 倉庫
    /// <summary>
    /// Length 10 matches EquipType.Max, so each real slot has exactly one entry and null means
    /// nothing is worn there.
    /// </summary>
    private EquipItemInfo[] listEquip = new EquipItemInfo[10];        // 装備

    /// <summary>
    /// playerData and _EquipData must be set before Load, because parsing the saved strings looks
    /// up every id through GetEquipData.
    /// </summary>
    public EquipManager()
    {
        playerData = PlayerData.GetInstance();

        _EquipData = EquipData.GetInstance();

        Load();
    }

    // 装備出力
    public EquipItemInfo ShowEquip(int stageId, int floor)
    {
        // ダンジョン情報を取得
        Entity_DungeonAreaTable.Param areaParam = DungeonAreaTable.GetInstance().GetData(stageId, floor);

        // 発生判定
        bool isRare = Probability.DetectFromPercent(areaParam.PercentRareEquip);
        // The rarity roll picks between the rare table and the normal treasure table of the
        // current stage and floor.
        Debug.LogFormat("isRare {0}% = {1}", areaParam.PercentRareEquip, isRare);
        // テーブルを切り替え
        string table = (isRare) ? areaParam.RareEquipLvList : areaParam.TreasureLvList;
        // テーブルに合わせたアイテムリストを生成
        List<Entity_EquipData.Param> itemList = CreateTreasureItemListByRareLv(table);

        // ランダムに装備選択
        Entity_EquipData.Param param = itemList[UnityEngine.Random.Range(0, itemList.Count)];

        // The uniform pick above needs a non-empty list. Random.Range with ints excludes the upper
        // bound, so a list of 4 gives an index from 0 to 3.
        _EquipItemInfo = new EquipItemInfo(param);
        // The crystal chest roll passes these two flags the other way round, as (false, true).
        _EquipItemInfo.SetInitRandomStatus(true, false);

        return _EquipItemInfo;
    }

    // 戦闘終了後の報酬で装備出力
    public void ShowItemForBattleEnd(int itemId)
    {
        // The item is only staged in _EquipItemInfo. It joins the carried list only when GetItem
        // or AddItem is called.
        Entity_EquipData.Param param = _EquipData.GetItemData(itemId);
        _EquipItemInfo = new EquipItemInfo(param);
        _EquipItemInfo.SetInitRandomStatus(true, false);
    }

    // 装備のImageをセットする
    private void ShowItemImage(GameObject equip)
    {
        // The GameObject must carry a UI Image component. The sprite is loaded from Resources at
        // the path stored in the item's table data.
        equip.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>(_EquipItemInfo.EquipData.ImagePath);
    }

    // 取得可能数を取得
    public bool IsCanAddItem()
    {
        // Strict less-than: with a cap of 10, an 11th item is refused when 10 are carried.
        return listItem.Count < maxItemCount;
    }

    // 所持アイテムに追加
    public bool AddItem(EquipItemInfo equipItemInfo)
    {
        // When the list is full this returns false and neither adds nor saves. On success the data
        // is saved and flushed at once.
        bool result = false;
        if (!IsCanAddItem()) return result;
        listItem.Add(equipItemInfo);
        result = true;
        Save(isFlush: true);
        return result;
    }

    // 宝箱から装備を取得
    public void GetItem()
    {
        // The result of AddItem is discarded, so when the list is full the staged item is silently
        // not added; check IsCanAddItem first.
        AddItem(_EquipItemInfo);
    }

    // 所持アイテムから削除する
    public void DropItem(int index)
    {
        // RemoveAt shifts every later item down one index, so any index a caller still holds for a
        // later item must be lowered by one.
        listItem.RemoveAt(index);
        Save(isFlush: true);
    }
    // 所持アイテムをスワップする
    public void ReplaceItem(int index, EquipItemInfo equipItemInfo)
    {
        // A null argument means the target slot was empty, so nothing comes back and the carried
        // item just leaves the list. Otherwise the item taken off the slot takes over the same
        // index, which keeps the list order. For example, equipping listItem[3] into an empty helm
        // slot shrinks the list by one.
        if(equipItemInfo == null)
        {
            listItem.RemoveAt(index);
        }
        else
        {
            listItem[index] = equipItemInfo;
        }
        Save(isFlush: true);
    }

    // EquipDataを取得する
    public Entity_EquipData.Param GetEquipData(int equipId)
    {
        return _EquipData.GetItemData(equipId);
    }
    /// <summary>
    /// 各キーを取得
    /// <param name="key">取得するkey</param>
    /// <returns>string型</returns>
    /// </summary>
    private string GetKey(string key)
    {
        // Every read, write and delete in this class goes through SettingData.GetKey, so saving
        // and loading only match when both use it.
        return SettingData.GetKey(key);
    }

    // データをセーブする
    public void Save(bool isFlush = false)
    {
        // The worn array is copied into a list so that its empty slots serialize as "0:0:0:0" and
        // keep their positions. The storage list is saved as well, but Backup and Restore do not
        // cover it.
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST), GetStringEquipItemInfoList(listItem));
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_EQUIP_LIST), GetStringEquipItemInfoList(new List<EquipItemInfo>(listEquip)));
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_STORAGE_LIST), GetStringEquipItemInfoList(listStorage));
        if (isFlush)
        {
            // Only a flushing call runs PlayerPrefs.Save. Calls without the flag only set the
            // values in PlayerPrefs.
            PreviewLabs.PlayerPrefs.Save();
            Debug.Log("EquipLoad.Save: isFlush = " + isFlush.ToString());
        }
    }

    // データをバックアップする
    public void Backup()
    {
        // A snapshot is taken only while the backup is empty, so repeated calls keep the first one
        // until Restore clears it.
        if (PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST + BACKUP_SUFFIX), "").Length == 0)
        {
            PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST + BACKUP_SUFFIX), GetStringEquipItemInfoList(listItem));
            PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_EQUIP_LIST + BACKUP_SUFFIX), GetStringEquipItemInfoList(new List<EquipItemInfo>(listEquip)));
        }
    }

    // データを復元する
    public void Restore()
    {
        // The backup strings are copied over the live keys, and then the backup is emptied so that
        // a later Backup can take a new snapshot. The lists in memory are left as they are; Load
        // must run afterward for them to show the restored data.
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST), PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST + BACKUP_SUFFIX)));
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_EQUIP_LIST), PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_EQUIP_LIST + BACKUP_SUFFIX)));
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST + BACKUP_SUFFIX), "");
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_EQUIP_LIST + BACKUP_SUFFIX), "");
    }

    // チュートリアル用の装備品を設定する
    public void SetTutorialEquip()
    {
        // The carried list is rebuilt from the single id 1, with rank 0, known and Normal status,
        // and every worn slot is emptied. The save that follows does not flush.
        SetEquipItemInfoListByString(listItem, "1");
        int size = 10;
        for (int i = 0; i < size; i++)
        {
            listEquip[i] = null;
        }
        Save(isFlush: false);
    }

    // EquipItemInfo配列から、データ保存用の文字列を作る
    public string GetStringEquipItemInfoList(List<EquipItemInfo> list)
    {
        // Each entry becomes id:plusAtk:unknown:status, with unknown as 1 or 0 and status as its
        // integer, and entries are joined by commas. A known Normal item with id 500 and +2 gives
        // "500:2:0:0". A null entry gives "0:0:0:0", and an empty list gives "".
        string result = "";
        foreach (var info in list)
        {
            if (result.Length > 0) result += ",";
            result += (info == null) ? "0:0:0:0" : string.Format("{0}:{1}:{2}:{3}", info.Id, info.PlusAtk, info.IsUnknown ? 1 : 0, (int)info.Status);
        }
        return result;
    }

    // データ保存用の文字列から、EquipItemInfo配列のデータを一部をコピーする
    private void SetEquipItemInfoListByString(List<EquipItemInfo> list, string data)
    {
        // The list is cleared first, so an empty or missing string leaves it empty. Only the id
        // field is required: "500:2" gives id 500, rank 2, known, Normal. The third and fourth
        // fields go through Lib.StringToInt, while the id and rank go through int.Parse and must
        // be numeric.
        list.Clear();
        foreach (var dataRow in data.Split(','))
        {
            if (dataRow.Length == 0) continue;
            var vals = dataRow.Split(':');
            if (vals.Length <= 0 ) continue;
            var id =        int.Parse(vals[0]);
            var rank =      (vals.Length > 1) ? int.Parse(vals[1]) : 0;
            var isUnknown = false;
            var status =    EquipItemInfo.StatusType.Normal;

            if (vals.Length >= 3)
            {
                isUnknown = (Lib.StringToInt(vals[2]) == 1);
            }

            if (vals.Length >= 4)
            {
                status = (EquipItemInfo.StatusType)Lib.StringToInt(vals[3]);
            }

            // Id 0 becomes a null entry rather than being skipped, which keeps empty worn slots at
            // their index when the equip string is read back.
            list.Add((id == 0) ? null : new EquipItemInfo(GetEquipData(id), rank, isUnknown, status));
        }
    }

    // データをロードする
    public void Load()
    {
        // The carried and storage lists default to empty when nothing is saved; the worn slots
        // fall back to DefaultEquipItems.
        string data = "";
        List<EquipItemInfo> tmpList = new List<EquipItemInfo>();
        bool isChanged = false;

        // アイテム情報を取得 装備中 + 未装備
        data = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST), data);
        SetEquipItemInfoListByString(listItem, data);

        // 倉庫
        data = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_STORAGE_LIST), "");
        SetEquipItemInfoListByString(listStorage, data);

        // 装備中のアイテムを取得
        data = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_EQUIP_LIST), DefaultEquipItems);
        SetEquipItemInfoListByString(tmpList, data);
        int size = 10;
        // An empty parsed equip list clears every slot. Otherwise the entries are copied by
        // position, entry i going to slot i in EquipType order.
        if (tmpList.Count == 0)
        {
            for (int i = 0; i < size; i++)
            {
                listEquip[i] = null;
            }
        }
        else
        {
            for (int i = 0; i < size; i++)
            {
                listEquip[i] = tmpList[i];
            }
        }

        if (isChanged)
        {
            Save();
        }
    }

    // テスト用の装備を追加する
    public void AddTestItem(int itemId, bool isUnknown = false, EquipItemInfo.StatusType statusType = EquipItemInfo.StatusType.Normal)
    {
        // An unknown id gives no table entry and adds nothing. A test item always starts with rank
        // 0 and is still subject to the carried cap through AddItem.
        Entity_EquipData.Param param = GetEquipData(itemId);
        if (param != null)
        {
            AddItem(new EquipItemInfo(param, 0, isUnknown, statusType));
        }
    }

    // 報酬の装備を追加する
    public void AddRewardItem(int itemId)
    {
        // A reward item is always added unidentified with Normal status and rank 0, and is refused
        // silently when the carried list is full.
        Entity_EquipData.Param param = GetEquipData(itemId);
        if (param != null)
        {
            AddItem(new EquipItemInfo(param, 0, true, EquipItemInfo.StatusType.Normal));
        }
    }

    // テスト用の装備を置き換える
    private void TestEquipReplace()
    {
        // 全て削除
        int minId = -1;
        // Empties the carried list from the front, flushing a save on each DropItem, and remembers
        // the id of the last item removed.
        while (listItem.Count > 0)
        {
            EquipItemInfo last = listItem[0];
            minId = last.Id;
            DropItem(0);
        }

        int index = 0;
        // Finds where that id sits in the master list and starts one past it. If it is found at
        // position 4, index ends at 5. If it is not found, index ends at the list count and
        // nothing is added. If nothing was carried, the fill starts from the first master entry.
        if (minId != -1)
        {
            foreach (var equip in _EquipData.listEquip)
            {
                if (equip.Id == minId)
                {
                    index++;
                    break;
                }
                index++;
            }
        }

        if (index >= 0)
        {
            for (int i = index; i < _EquipData.listEquip.Count; i++)
            {
                // The fill stops as soon as the carried cap is reached.
                if (!IsCanAddItem()) break;
                AddItem(new EquipItemInfo(_EquipData.listEquip[i]));
            }
        }
    }

    /// <summary>
    /// テスト用装備追加
    /// </summary>
    IEnumerator AddRandomEquipForTest()
    {
        // Waits until the master table has entries, then adds maxItemCount random picks drawn with
        // replacement, so the same item can appear more than once. Once the cap is reached, the
        // remaining AddItem calls add nothing.
        yield return new WaitUntil(() => (_EquipData.listEquip.Count > 0));
        for (int i = 0;i<maxItemCount;++i)
        {
            int randam = UnityEngine.Random.Range(0, _EquipData.listEquip.Count);
            AddItem(new EquipItemInfo(_EquipData.listEquip[randam]));
        }
    }

    //-------------------------------------
    // スロット装備に関する処理
    //-------------------------------------

    // 該当部位のアイテムを取得する
    public EquipItemInfo GetEquipSlotItem(EquipType type)
    {
        // Max gives null instead of indexing one past the end of the array.
        if (type == EquipType.Max) return null;
        return listEquip[(int)type];
    }

    // 該当部位のEquipDataを取得する
    public EquipItemInfo GetEquipDataSlotItem(EquipType type)
    {
        // Same result as GetEquipSlotItem; the weight, attack and defence helpers below read slots
        // through this name.
        return GetEquipSlotItem(type);
    }

    // 該当部位のアイテムを入れ替えるだけ
    public void SetEquipSlotItem(EquipType type, EquipItemInfo equipItemInfo)
    {
        // No checks and no save: the caller must handle curses, room and persistence. Passing Max
        // indexes past the array and throws.
        listEquip[(int)type] = equipItemInfo;
    }

    // 所持アイテムの空きスロット数を返す
    public int GetCountEmptySlot()
    {
        // With the cap at 10 and 7 items carried, this returns 3.
        int equipNum = ListItem.Count;
        return MaxItemCount - equipNum;
    }

    // 指定した部位から装備を外せるかのチェック
    public bool isRemoveEquip(EquipType type)
    {
        // An item can come off only when the slot is worn and there is a free carried place to
        // receive it.
        if (isEmptyEquipSlot(type))
        {
            // 指定した部位にアイテムを付けていない
            return false;
        }
        return GetCountEmptySlot() >= 1;
    }

    // 指定したアイテムスロットを外す
    public EquipItemInfo RemoveEquipSlotItem(EquipType type, bool isAdd = false, bool isForceRemove = false)
    {
        // isForceRemove skips both checks. The callers that force a removal have already checked
        // room themselves or put the item into an existing index.
        if (isForceRemove == false && isRemoveEquip(type) == false)
        {
            return null;
        }

        // The item is read before the slot is cleared, because the cleared slot can no longer
        // supply it to return.
        EquipItemInfo replaceData = GetEquipSlotItem(type);

        // 切り替え
        SetEquipSlotItem(type, null);

        // 外したアイテムを所持アイテムに戻す(戻さないと盾を外した扱いにした鎧が手に入る)
        if (isAdd)
        {
            AddItem(replaceData);
        }

        Save(isFlush: true);

        // Returns null when the checks fail or the slot was already empty.
        return replaceData;
    }

    // 指定部位に装備してないならtrue
    public bool isEmptyEquipSlot(EquipType type)
    {
        return GetEquipSlotItem(type) == null;
    }

    // 装備品を装備できるならtrue
    public bool isCanEquipItem(int equipId)
    {
        Entity_EquipData.Param info = GetEquipData(equipId);
        if (isTwoHandedWeapon(equipId))
        {
            if (isEmptyEquipSlot(EquipType.Weapon) == false && isEmptyEquipSlot(EquipType.Shield) == false)
            {
                return GetCountEmptySlot() >= 1;
            }
        }
        return true;
    }
    // EquipDataを取得する
    public EquipItemInfo GetEquipDataBySlotIndex(int index)
    {
        // Indexes the carried list, not the worn slots, and throws for an index outside it.
        return listItem[index];
    }

    // 装備スロット部位を選択する
    public bool EquipItem(int index, EquipType equipSlotType = EquipType.Max)
    {
        // Moves carried item listItem[index] into a worn slot. The slot item it displaces usually
        // takes the same carried index through ReplaceItem, so the carried count does not change.
        // It returns false with no changes when the item has no slot, a cursed item is in the way,
        // there is no room, or strength is too low.
        EquipItemInfo equipItemInfo = GetEquipDataBySlotIndex(index);
        if (equipItemInfo == null) return false;
        if (equipItemInfo.EquipData == null) return false;

        Entity_EquipData.Param equipData = equipItemInfo.EquipData;
        // Accessories go to the first empty accessory slot. When all three are worn the type comes
        // back Max and the call fails here, whatever equipSlotType says.
        EquipType equipType = GetEquipTypeByEquipItem(equipData.Id);

        if (equipType == EquipType.Max) return false;
        EquipItemInfo weaponEquipItemInfo = GetEquipSlotItem(EquipType.Weapon);
        int currentWeaponId = (weaponEquipItemInfo != null) ? weaponEquipItemInfo.Id : 0;
        Entity_EquipData.Param weaponEquipData = (weaponEquipItemInfo != null) ? weaponEquipItemInfo.EquipData : null;

        EquipItemInfo shieldEquipItemInfo = GetEquipSlotItem(EquipType.Shield);
        // 入れ替える際に外す装備
        EquipItemInfo replaceEquipItemInfo = GetEquipSlotItem(equipType);

        // A forced slot changes which worn item is displaced, for example a weapon placed in the
        // shield slot displaces the shield.
        if (equipSlotType != EquipType.Max)
        {
            replaceEquipItemInfo = GetEquipSlotItem(equipSlotType);
        }
        // A cursed item in the slot being replaced blocks the whole swap before anything is
        // changed.
        if (replaceEquipItemInfo != null && replaceEquipItemInfo.IsCursed)
        {
            // 外せない
            ShowDialogCursedItem();
            return false;
        }

        // 武器スロットの有無
        bool isEmptyWeaponSlot = isEmptyEquipSlot(EquipType.Weapon);
        // 盾スロットの有無
        bool isEmptyShieldSlot = isEmptyEquipSlot(EquipType.Shield);
        // 二手武器のチェック
        bool isTwoHand = IsHaveTwoHandWeapon();
        // 武器が二手武器か
        bool isEquipTwoHand = equipItemInfo.EquipData.isTwoHandWeapon();

        // Weapons are tried in this order: forced into the shield slot, two-handed, able to stay
        // with the current shield, then held alone with the shield taken off. With Str 20, a
        // shield of weight 8 and a weapon of weight 15, the third test fails (23 > 20) and the
        // fourth passes (15 <= 20), so the shield comes off.
        switch (equipType)
        {
            case EquipType.Weapon:

                // The forced branch checks only the curse on the shield it displaces, which then
                // takes the carried index.
                if (equipSlotType == EquipType.Shield)  // 強制指定
                {
                    // 盾スロットに装備する
                    if (isEmptyShieldSlot == false && shieldEquipItemInfo.IsCursed)
                    {
                        // 外せない
                        ShowDialogCursedItem();
                        return false;
                    }
                    SetEquipSlotItem(equipSlotType, equipItemInfo);
                    ReplaceItem(index, replaceEquipItemInfo);                        // 入れ替え
                }
                else if (isEquipTwoHand)                     // 二手武器
                {
                    // Fails with a dialog when the shield is cursed, or when both hands are worn
                    // and no carried place is free.
                    if (IsCanRemoveOtherHand(EquipType.Shield, EquipType.Weapon) == false)
                    {
                        return false;
                    }
                    // 武器スロットに装備する
                    SetEquipSlotItem(equipType, equipItemInfo);
                    ReplaceItem(index, replaceEquipItemInfo);       // 入れ替え
                    // The shield is force-removed after the weapon is set. It is appended through
                    // AddItem, which has room: IsCanRemoveOtherHand asked for a free place.
                    if (isEmptyShieldSlot == false)
                    {
                        // 盾を外す
                        EquipItemInfo removeData = RemoveEquipSlotItem(EquipType.Shield, false, true);
                        AddItem(removeData);
                    }
                }
                else if (IsCanEquipWeaponWithWeaponSlot(equipItemInfo))      // 武器スロットに装備できるか？
                {
                    // 武器スロットに装備する
                    SetEquipSlotItem(equipType, equipItemInfo);
                    ReplaceItem(index, replaceEquipItemInfo);       // 入れ替え
                }
                else if (IsCanEquipWithTwoHand(equipItemInfo))
                {
                    if (IsCanRemoveOtherHand(EquipType.Shield, EquipType.Weapon) == false)
                    {
                        return false;
                    }
                    // Here the weapon fits by strength but not together with the current shield,
                    // so the case is settled by which hands are worn.
                    if (isEmptyWeaponSlot && isEmptyShieldSlot)
                    {
                        // 武器も盾も装備してない
                        SetEquipSlotItem(equipType, equipItemInfo);
                        ReplaceItem(index, replaceEquipItemInfo);
                    }
                    else if (isEmptyWeaponSlot == false && isEmptyShieldSlot)
                    {
                        // 盾だけ装備してない

                        SetEquipSlotItem(equipType, equipItemInfo);
                        ReplaceItem(index, replaceEquipItemInfo);
                    }
                    else if (isEmptyWeaponSlot && isEmptyShieldSlot == false)
                    {
                        // 武器だけ装備してない

                        // 盾を外す
                        SetEquipSlotItem(equipType, equipItemInfo);
                        // Only the shield is worn: it is taken off by force and put into the
                        // carried index the weapon left, so no extra place is needed.
                        EquipItemInfo removeData = RemoveEquipSlotItem(EquipType.Shield, false, true);
                        ReplaceItem(index, removeData);
                    }
                    else
                    {
                        // 両方とも装備済み

                        // 武器を外す
                        EquipItemInfo removeData1 = RemoveEquipSlotItem(EquipType.Weapon, false, true);
                        SetEquipSlotItem(equipType, equipItemInfo);
                        ReplaceItem(index, removeData1);

                        // 盾を外す
                        EquipItemInfo removeData2 = RemoveEquipSlotItem(EquipType.Shield, false, true);
                        AddItem(removeData2);
                    }
                }
                else
                {
                    // 筋力が足りず装備できない
                    return false;
                }
                break;
            case EquipType.Shield:

                // Equipping a shield beside a two-handed weapon, or one too heavy to hold with it,
                // takes that weapon off, so a cursed weapon blocks the shield, and so does a full
                // inventory when the old shield takes the new one's place.
                bool isRemoveWeapon = isEmptyWeaponSlot == false && (isTwoHand || GetWeaponSlotWeight() + equipData.Weight > playerData.PlayerStr);
                if (isRemoveWeapon && IsCanRemoveOtherHand(EquipType.Weapon, EquipType.Shield) == false)
                {
                    return false;
                }
                // 盾スロットに装備する
                SetEquipSlotItem(equipType, equipItemInfo);
                ReplaceItem(index, replaceEquipItemInfo);        // 入れ替え
                // This repeats the test made before the swap, now with the new shield counted in
                // the total. With Str 20, a weapon of 14 and a new shield of 9, 23 > 20 and the
                // weapon goes back to the carried list through isAdd. isTwoHand was read before
                // the swap, so it describes the weapon that was worn then.
                if (isEmptyWeaponSlot == false && (isTwoHand || GetTotalWeaponShieldEquip() > playerData.PlayerStr))
                {
                    // 二手武器または筋力を超える場合は武器を外して所持アイテムに戻す
                    RemoveEquipSlotItem(EquipType.Weapon, true, true);
                }
                break;

            default:
                // Armor pieces and accessories have no strength or curse rule beyond the check on
                // the displaced item.
                SetEquipSlotItem(equipType, equipItemInfo);
                ReplaceItem(index, replaceEquipItemInfo);   // 外した装備を所持スロットに移動
                break;
        }

        // A successful equip identifies the item.
        equipItemInfo.IsUnknown = false;    // 解析済みにする

        // The curse sound and message come after the item is already worn; from then on it blocks
        // its own removal.
        if (equipItemInfo.IsCursed)
        {
            SoundManager.GetInstance().PlaySE(SoundManager.SE.Monster_Curse, true);
            DialogOk.Show(0, null, Str.EWC_MSG_EQUIP_CURSED_ITEM);
        }

        return true;
    }


    // equipTypeに装備するためにもう片方の手(removeType)の装備を外せるか。
    // 呪われているか、外した装備を戻す空きがなければダイアログを出してfalse
    private bool IsCanRemoveOtherHand(EquipType removeType, EquipType equipType)
    {
        // An empty other hand can always give way.
        EquipItemInfo removeEquipItemInfo = GetEquipSlotItem(removeType);
        if (removeEquipItemInfo == null) return true;
        if (removeEquipItemInfo.IsCursed)
        {
            // 外せない
            ShowDialogCursedItem();
            return false;
        }
        // 装備先が空なら外した装備はその場所に入る
        if (isEmptyEquipSlot(equipType) == false && GetCountEmptySlot() < 1)
        {
            // 外した装備を戻す空きがない
            DialogOk.Show(0, null, Str.EWC_ERROR_EQUIP_FULL);
            return false;
        }
        return true;
    }

    //外せないダイアログを表示
    public void ShowDialogCursedItem()
    {
        // Shared by every path that refuses because of a curse: plays the curse sound, then shows
        // the message.
        SoundManager.GetInstance().PlaySE(SoundManager.SE.Monster_Curse, true);
        DialogOk.Show(0, null, Str.EWC_MSG_CANNOT_REMOVE_BY_CURSED);
    }

    // 指定した装備にすると、最大所持重量を超えてしまうかどうか
    public bool IsOverEquipItemWeight(int index, EquipType equipSlotType = EquipType.Max)
    {
        // Invalid items predict a weight of 0, so they never count as over the limit.
        return GetTotalWeightByEquip(GetEquipDataBySlotIndex(index), equipSlotType) > playerData.GetAllowableWeight();
    }

    // 指定した装備にした後の装備の総重量（外れる装備を除く）。装備できない場合は0
    public float GetTotalWeightByEquip(EquipItemInfo equipItemInfo, EquipType equipSlotType = EquipType.Max)
    {
        // Predicts the total weight of all worn items after EquipItem would run, with removed
        // items left out, so despite its name increaseWeight holds a whole total. A weapon that
        // cannot be held at all leaves it at 0.
        if (equipItemInfo == null) return 0.0f;
        if (equipItemInfo.EquipData == null) return 0.0f;

        Entity_EquipData.Param equipData = equipItemInfo.EquipData;
        EquipType equipType = GetEquipTypeByEquipItem(equipData.Id);

        if (equipType == EquipType.Max) return 0.0f;
        EquipItemInfo weaponEquipItemInfo = GetEquipSlotItem(EquipType.Weapon);
        int currentWeaponId = (weaponEquipItemInfo != null) ? weaponEquipItemInfo.Id : 0;
        Entity_EquipData.Param weaponEquipData = (weaponEquipItemInfo != null) ? weaponEquipItemInfo.EquipData : null;
        EquipItemInfo replaceEquipItemInfo = GetEquipSlotItem(equipType);

        if (equipSlotType != EquipType.Max)
        {
            replaceEquipItemInfo = GetEquipSlotItem(equipSlotType);
        }

        // 武器スロットの有無
        bool isEmptyWeaponSlot = isEmptyEquipSlot(EquipType.Weapon);
        // 盾スロットの有無
        bool isEmptyShieldSlot = isEmptyEquipSlot(EquipType.Shield);
        // 二手武器のチェック
        bool isTwoHand = IsHaveTwoHandWeapon();
        // 武器が二手武器か
        bool isEquipTwoHand = equipItemInfo.EquipData.isTwoHandWeapon();
        // 増えた重さ
        float increaseWeight = 0.0f;

        switch (equipType)
        {
            case EquipType.Weapon:

                if (equipSlotType == EquipType.Shield)  // 強制指定
                {
                    // Every slot except the shield is counted, plus the new weapon.
                    increaseWeight = GetTotalOtherSlotWeight(equipSlotType) + equipData.Weight;
                }
                else if (isEquipTwoHand)                     // 二手武器：武器と盾を外す
                {
                    // Both hands are replaced: the shield slot is skipped, the current weapon is
                    // subtracted from the rest, and the new weapon is added.
                    increaseWeight = GetTotalOtherSlotWeight(EquipType.Shield) - GetWeaponSlotWeight() + equipData.Weight;
                }
                else if (isEmptyWeaponSlot)                     // 武器スロットが空
                {
                    // With the weapon slot empty, the shield stays counted unless weapon plus
                    // shield exceed Str, in which case EquipItem would take the shield off and its
                    // weight is subtracted.
                    increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                    if (isEmptyShieldSlot == false && IsCanEquipWeaponWithWeaponSlot(equipItemInfo) == false)
                    {
                        // 盾スロットの重さを減算する
                        increaseWeight -= GetShieldSlotWeight();
                    }
                }
                else if (IsCanEquipWeaponWithWeaponSlot(equipItemInfo))      // 武器スロットに装備できるか？
                {
                    increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                }
                else if (IsCanEquipWithTwoHand(equipItemInfo))
                {
                    // These cases mirror the weapon-alone branch of EquipItem: a worn shield is
                    // dropped from the sum, and a worn weapon is replaced as well when both hands
                    // are worn.
                    if (isEmptyWeaponSlot && isEmptyShieldSlot)
                    {
                        // 武器も盾も装備してない
                        increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                    }
                    else if (isEmptyWeaponSlot == false && isEmptyShieldSlot)
                    {
                        // 盾だけ装備してない
                        increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                    }
                    else if (isEmptyWeaponSlot && isEmptyShieldSlot == false)
                    {
                        // 武器だけ装備してない
                        increaseWeight = GetTotalOtherSlotWeight(EquipType.Shield) + equipData.Weight;
                    }
                    else
                    {
                        // 両方とも装備済み
                        increaseWeight = GetTotalOtherSlotWeight(EquipType.Shield) - GetWeaponSlotWeight() + equipData.Weight;
                    }
                }
                break;
            case EquipType.Shield:

                // The weapon test matches isRemoveWeapon in EquipItem: current hands, less the old
                // shield, plus the new one. With a weapon of 14, an old shield of 5, a new shield
                // of 9 and Str 20, 14 - 5 + 9 + 5 = 23 > 20, so the weapon's 14 is taken off the
                // total.
                increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                if (isEmptyWeaponSlot == false && (isTwoHand || GetTotalWeaponShieldEquip() - GetShieldSlotWeight() + equipData.Weight > playerData.PlayerStr))
                {
                    // 武器を外す場合は武器の重さを減算する
                    increaseWeight -= GetWeaponSlotWeight();
                }
                break;

            default:
                // Armor pieces and accessories: the target slot's current weight is replaced by
                // the new item's weight.
                increaseWeight = GetTotalOtherSlotWeight(equipType) + equipData.Weight;
                break;
        }

        return increaseWeight;
    }

    // 装備種別を取得する
    public EquipType GetEquipTypeByEquipItem(int equipId)
    {
        // Maps the table type onto a slot. Accessories choose the first empty slot among
        // Accessory1 to Accessory3. The default branch checks weapon first and then shield, so an
        // item that passes both checks ends up in the shield slot.
        Entity_EquipData.Param equipData = GetEquipData(equipId);
        EquipType equipType = EquipType.Max;
        

        if (equipData != null)
        {
            switch (equipData.GetEquipType())
            {
                case Entity_EquipData.Param.Type.Shield:
                    equipType = EquipType.Shield;
                    break;

                case Entity_EquipData.Param.Type.Armor:
                    equipType = EquipType.Armor;
                    break;

                case Entity_EquipData.Param.Type.Helm:
                    equipType = EquipType.Helm;
                    break;

                case Entity_EquipData.Param.Type.Gloves:
                    equipType = EquipType.Gloves;
                    break;

                case Entity_EquipData.Param.Type.Mantle:
                    equipType = EquipType.Mantle;
                    break;

                case Entity_EquipData.Param.Type.Shoes:
                    equipType = EquipType.Shoes;
                    break;

                case Entity_EquipData.Param.Type.Accessory:
                    if (GetEquipSlotItem(EquipType.Accessory1) == null)
                    {
                        equipType = EquipType.Accessory1;
                    }
                    else if (GetEquipSlotItem(EquipType.Accessory2) == null)
                    {
                        equipType = EquipType.Accessory2;
                    }
                    else if (GetEquipSlotItem(EquipType.Accessory3) == null)
                    {
                        equipType = EquipType.Accessory3;
                    }
                    else
                    {
                        equipType = EquipType.Max;
                    }
                    break;
                default:
                    if (equipData.IsWeaponSlotItem())
                    {
                        equipType = EquipType.Weapon;
                    }

                    if (equipData.IsShieldSlotItem())
                    {
                        equipType = EquipType.Shield;
                    }
                    break;

            }
        }

        // Max is logged as an error both for an unknown id and for an accessory when all three
        // accessory slots are worn.
        if (equipType == EquipType.Max)
        {
            Debug.LogError("GetEquipTypeByEquipItem: invalid equipId = " + equipId);
        }

        return equipType;
    }
    
    // 両手武器かどうか
    public bool isTwoHandedWeapon(int equipId)
    {
        return false;
    }

    // 戦闘後の報酬用にアイテムブックを作成する
    public List<Entity_EquipData.Param> CreateTreasureItemList(int stageId, int floor)
    {
        // Uses the ordinary treasure rarity list of the given stage and floor.
        string table = DungeonAreaTable.GetInstance().GetData(stageId, floor).TreasureLvList;
        return CreateTreasureItemListByRareLv(table);
    }
    public List<Entity_EquipData.Param> CreateTreasureItemListByRareLv(string listRareLv)
    {
        List<int> listTreasureRare = new List<int>(); //Rareのリスト
        // A null or empty list falls back to "1".
        if (listRareLv == null || listRareLv.Length == 0) listRareLv = "1"; //未設定
        // テーブル内の文字列を整数にしてリストにする
        Lib.SetIntListByString(listTreasureRare, listRareLv);
        List<Entity_EquipData.Param> list = new List<Entity_EquipData.Param>();
        // Each master item is added once for every matching rarity in the parsed list, so a list
        // that repeats a rarity adds its items twice, doubling their odds in the uniform picks
        // callers make. The order follows the master table.
        foreach (Entity_EquipData.Param itemParam in _EquipData.listEquip)
        {
            // 一致する全てアイテム持ってくる
            foreach (int rareLv in listTreasureRare)
            {
                if (itemParam.Rare == rareLv)
                {
                    list.Add(itemParam);
                }
            }
        }
        return list;
    }

    // 商人で売る装備をリストに格納する(商人用)
    public string GetEquipIdListForMerchant(int dungeonId, int floor)
    {
        // 設定出来るだけの装備品リスト
        List<Entity_EquipData.Param> list = CreateTreasureItemList(dungeonId, floor);
        // リストに格納する装備品リスト
        List<int> listEquipId = new List<int> ();
        // Draws up to 5 entries, removing each one after it is picked, so an item listed only once
        // cannot be offered twice. When fewer than 5 candidates exist, all of them are returned.
        while (list.Count > 0 && listEquipId.Count < 5)
        {
            Entity_EquipData.Param param = list[Lib.GetRandomValue(list.Count)];
            listEquipId.Add(param.Id);
            list.Remove(param);
        }

        return Lib.GetStringByIntList(listEquipId);
    }

    //------------------------------------
    // アイテム選択
    //------------------------------------
    public EquipItemInfo ShowCrystalTreasureBoxItem(int stageId, int floor)
    {
        // ターン宝箱の結晶のレア判定を行い、アイテムレアリティテーブルから装備品を抽出（高レアリティ）
        string table = DungeonAreaTable.GetInstance().GetData(stageId, floor).TreasureExLvList;

        // Uses the area's TreasureExLvList instead of the normal treasure list.
        List<Entity_EquipData.Param> itemList = CreateTreasureItemListByRareLv(table);

        // ランダムに装備選択
        Entity_EquipData.Param param = itemList[UnityEngine.Random.Range(0, itemList.Count)];

        // The pick above has the same need for a non-empty list as ShowEquip.
        _EquipItemInfo = new EquipItemInfo(param);
        _EquipItemInfo.SetInitRandomStatus(false, true);

        return _EquipItemInfo;
    }


    // アイテムパワーを取得
    // @param int      monsterAtt   モンスタの属性
    // @param float    weaponPlusRate   武器属性のレート 
    // @param float    otherPlusRate    その他属性のレート 
    public float GetAttributePower(int monsterAtt, float weaponPlusRate, float otherPlusRate)
    {
        // Returns 1 when the weak attribute is None. Otherwise there is a bonus only when the
        // weapon matches: the total starts at weaponPlusRate and gains otherPlusRate for each
        // other matching slot. With rates 1.5 and 0.1 and a matching shield and helm, the result
        // is 1.7. A weapon that does not match gives 1 whatever else is worn.
        Entity_MonsterData.Param.AttrType monsterAttrType = Entity_MonsterData.Param.GetWeakAttrType(monsterAtt);

        // None属性の場合は、属性無し状態を返します
        if (monsterAttrType == Entity_MonsterData.Param.AttrType.None)
        {
            return 1;
        }

        float totalPlusRate = 1f;

        // 武器に属性が付与されていたら武器属性レートを加算
        if (IsMatchAttribute(monsterAttrType, EquipType.Weapon))
        {
            totalPlusRate = weaponPlusRate;

            // その他属性レートを加算
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Shield)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Armor)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Helm)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Accessory1)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Accessory2)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Accessory3)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Mantle)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Gloves)) ? otherPlusRate : 0;
            totalPlusRate += (IsMatchAttribute(monsterAttrType, EquipType.Shoes)) ? otherPlusRate : 0;
        }

        Debug.Log("GetAttributePower:" + totalPlusRate);

        return totalPlusRate;
    }

    // 現在のアイテムパワーを得る
    public float GetCurrentAttributePower(float weaponPlusRate, float otherPlusRate)
    {
        // With no weapon worn, 1 is returned before any attribute is read.
        EquipItemInfo equipItemInfo = GetEquipSlotItem(EquipType.Weapon);

        // 武器無しの場合は、属性無し状態を返します
        if (equipItemInfo == null)
        {
            return 1;
        }

        // The weapon's own monster type is passed in as monsterAtt, so GetAttributePower runs its
        // weak-attribute lookup on it.
        return GetAttributePower((int)equipItemInfo.EquipData.GetValidateMonsterType(),
             weaponPlusRate, otherPlusRate);
    }

    // 武器に属性が付与されているかどうかを判定する
    private bool IsMatchAttribute(Entity_MonsterData.Param.AttrType monsterWeakAttrType, EquipType type)
    {
        EquipItemInfo equipItemInfo = GetEquipSlotItem(type);

        // An empty slot never matches.
        if (equipItemInfo != null &&
            (equipItemInfo.EquipData.GetValidateMonsterType() == monsterWeakAttrType))
        {
            return true;
        }

        return false;
    }

    //毒無効のお守りを持っているか
    public bool IsResistPoison()
    {
        // Adds up SpecialFuncParam of every worn item that resists poison and makes one roll at
        // the summed percent: two items at 30 and 40 give a single 70% roll. With no such item it
        // returns false without rolling.
        bool result = false;
        float percent = 0f;
        EquipItemInfo equipItemInfo;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;

            equipItemInfo = GetEquipSlotItem(type);
            bool isResist = (equipItemInfo != null && equipItemInfo.EquipData.IsResistPoison());
            result |= isResist;
            percent += isResist ? equipItemInfo.EquipData.SpecialFuncParam : 0f;
        }

        return result && Probability.DetectFromPercent(percent);
    }
    
    //麻痺無効のお守りを持っているか
    public bool IsResistPalysis()
    {
        // Same summing and single roll as IsResistPoison, for paralysis.
        bool result = false;
        float percent = 0f;
        EquipItemInfo equipItemInfo;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;

            equipItemInfo = GetEquipSlotItem(type);
            bool isResist = (equipItemInfo != null && equipItemInfo.EquipData.IsResistParalysis());
            result |= isResist;
            percent += isResist ? equipItemInfo.EquipData.SpecialFuncParam : 0f;
        }

        return result && Probability.DetectFromPercent(percent);
    }

    //出血無効のお守りを持っているか
    public bool IsResistBleed()
    {
        // Same summing and single roll as IsResistPoison, for bleeding.
        bool result = false;
        float percent = 0f;
        EquipItemInfo equipItemInfo;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;

            equipItemInfo = GetEquipSlotItem(type);
            bool isResist = (equipItemInfo != null && equipItemInfo.EquipData.IsResistBleed());
            result |= isResist;
            percent += isResist ? equipItemInfo.EquipData.SpecialFuncParam : 0f;
        }

        return result && Probability.DetectFromPercent(percent);
    }

    //石化無効のお守りを持っているか
    public bool IsResistStone()
    {
        // Same summing and single roll as IsResistPoison, for petrification.
        bool result = false;
        float percent = 0f;
        EquipItemInfo equipItemInfo;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;

            equipItemInfo = GetEquipSlotItem(type);
            bool isResist = (equipItemInfo != null && equipItemInfo.EquipData.IsResistStone());
            result |= isResist;
            percent += isResist ? equipItemInfo.EquipData.SpecialFuncParam : 0f;
        }

        return result && Probability.DetectFromPercent(percent);
    }

    //呪い無効のお守りを持っているか
    public bool IsResistCurse()
    {
        // Same summing and single roll as IsResistPoison, for curses.
        bool result = false;
        float percent = 0f;
        EquipItemInfo equipItemInfo;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;

            equipItemInfo = GetEquipSlotItem(type);
            bool isResist = (equipItemInfo != null && equipItemInfo.EquipData.IsResistCurse());
            result |= isResist;
            percent += isResist ? equipItemInfo.EquipData.SpecialFuncParam : 0f;
        }

        return result && Probability.DetectFromPercent(percent);
    }

    // カーソル画面のテスト用(現状未使用)
    public void ShowEquipAccessory(int stageId, int floor, GameObject equip)
    {
        //テーブル内のアイテムから装飾品1つを探して表示 
        Entity_EquipData.Param param = new Entity_EquipData.Param();
        List<Entity_EquipData.Param> itemList = CreateTreasureItemList(stageId, floor);
        List<Entity_EquipData.Param> paramList = new List<Entity_EquipData.Param>();
        // Only items whose id lies in the inclusive range minId to maxId are kept.
        int minId = 240;

        int maxId = 273;

        foreach (Entity_EquipData.Param data in itemList)
        {
            if( minId <= data.Id && data.Id <= maxId)// 装飾品のみ取得
            {
                paramList.Add(data);
            }
        }

        int size = paramList.Count;
        // ランダムに装備選択
        if (size > 0)
        {
            param = paramList[UnityEngine.Random.Range(0, size)];
        }

        // When no item in the range was found, param is still the freshly built default entry, and
        // that entry is what gets staged and shown.
        _EquipItemInfo = new EquipItemInfo(param);

        // 装備のImageを入れ替える
        ShowItemImage(equip);
    }

    // 特定のレアリティ以下まで出力
    public List<Entity_EquipData.Param> CreateTreasureItemListByMaxRareLv(int rareLv)
    {
        // Keeps every item whose rarity is at or below the limit: a limit of 3 keeps rarities 3,
        // 2, 1 and any lower.
        List<Entity_EquipData.Param> list = new List<Entity_EquipData.Param>();
        foreach (Entity_EquipData.Param itemParam in _EquipData.listEquip)
        {
            // 一致する全てアイテム持ってくる
            if (itemParam.Rare <= rareLv)
            {
                list.Add(itemParam);
            }
        }
        return list;
    }

    // 装備出力(レベルに合った装備を探す)
    public void ShowEquipByRareLv(int rareLv, GameObject equip)
    {
        //指定したレアリティのアイテムから1つを探して表示 
        Entity_EquipData.Param param = new Entity_EquipData.Param();
        // The rarity is turned into a one-number list, so only that exact rarity is drawn. When
        // none match, the default entry built above is staged instead.
        List<Entity_EquipData.Param> itemList = CreateTreasureItemListByRareLv(rareLv.ToString());
        // ランダムに装備選択
        int size = itemList.Count;
        if (size > 0)
        {
            param = itemList[UnityEngine.Random.Range(0, size)];
        }
        _EquipItemInfo = new EquipItemInfo(param);

        _EquipItemInfo.SetInitRandomStatus(true, false);

        // 装備のImageを入れ替える
        ShowItemImage(equip);
        Debug.Log(param.Id + "," + param.Image);
    }

    private void RemoveEquipItemData()
    {
        // Deletes the carried and equip keys only. Storage and backup keys stay, and the lists in
        // memory are unchanged.
        PreviewLabs.PlayerPrefs.DeleteKey(GetKey(KEY_ITEM_DATALIST));
        PreviewLabs.PlayerPrefs.DeleteKey(GetKey(KEY_ITEM_EQUIP_LIST));
    }

    //-----------------------
    // 装備
    //-----------------------
    // 装備しているPhysical攻撃力を返します
    public int GetEquippedItemPhysicalAtk()
    {
        // A worn weapon always wins. The shield slot counts only when it holds an item that passes
        // IsPhysicalWeapon, and nothing worn gives 0.
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Weapon);
        if (equipItemInfo != null)
        {
            return equipItemInfo.Atk;
        }
        
        equipItemInfo = GetEquipDataSlotItem(EquipType.Shield);
        if (equipItemInfo != null && equipItemInfo.EquipData.IsPhysicalWeapon())
        {
            return equipItemInfo.Atk;
        }
        return 0;
    }
    // 装備しているMagical攻撃力を返します
    public int GetEquippedItemMagicalAtk()
    {
        // ※ここでは使用しませんが、弓矢から魔弾に切り替わった時は影響してくるところ
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Weapon);
        // Same slot order and the same IsPhysicalWeapon test on the shield slot as the physical
        // version, but returning Mag.
        if (equipItemInfo != null)
        {
            return equipItemInfo.Mag;
        }

        equipItemInfo = GetEquipDataSlotItem(EquipType.Shield);
        if (equipItemInfo != null && equipItemInfo.EquipData.IsPhysicalWeapon())
        {
            return equipItemInfo.Mag;
        }
        return 0;
    }
    // 装備による物理攻撃力を取得
    public int GetTotalPhysicalAtk()
    {
        // Adds Atk from every worn slot, armor and accessories included, with empty slots giving
        // 0.
        int total = 0;
        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);
            total += (info != null) ? info.Atk : 0;
        }
        return total;
    }
    // 装備による魔法攻撃力を取得
    public int GetTotalMagicalAtk()
    {
        int total = 0;
        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);
            total += (info != null) ? info.Mag : 0;
        }
        return total;
    }
    // 装備による特殊効果を取得する
    public int GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType specialFumcType)
    {
        // Each matching item's parameter is cut to an int before it is added: 2.5 and 1.7 give 2 +
        // 1 = 3.
        int total = 0;
        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);

            // 特効がもし同じ役割の効果を持っていたら、特効の値をtotalに加算する
            if (info != null && info.EquipData.SpecialEffect == specialFumcType)
            {
                total += (int) info.EquipData.SpecialFuncParam;
            }

        }
        return total;
    }
    // 装備による体力強化値を取得
    public int GetTotalVit()
    {
        // The six stat helpers below differ only in the effect type they pass in.
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusVit);
    }
    // 装備による筋力強化値を取得
    public int GetTotalStr()
    {
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusStr);
    }
    // 装備による知力強化値を取得
    public int GetTotalInt()
    {
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusInt);
    }
    // 装備による素早さ強化値を取得
    public int GetTotalAgi()
    {
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusAgi);
    }
    // 装備による器用さ強化値を取得
    public int GetTotalDex()
    {
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusDex);
    }
    // 装備による精神強化値を取得
    public int GetTotalMen()
    {
        return GetTotalSpecialParam(Entity_EquipData.Param.SpecialFumcType.PlusMen);
    }

    // 装備による物理防御力を取得
    public int GetTotalPhysicalDef()
    {
        int total = 0;
        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);
            // Empty slots add nothing to either defence total.
            total += (info != null) ? info.DefPhy : 0;
        }
        return total;
    }
    // 装備による魔力防御力を取得
    public int GetTotalMagicalDef()
    {
        int total = 0;
        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);
            total += (info != null) ? info.DefMag : 0;
        }
        return total;
    }

    /// <summary>
    /// The combined weight of both hands; EquipItem compares it with PlayerStr.
    /// </summary>
    public float GetTotalWeaponShieldEquip()
    {
        return GetWeaponSlotWeight() + GetShieldSlotWeight();
    }

    // 装備の重さを取得
    public float GetTotalEquipWeight()
    {
        // Adds table weight from every worn slot. GetAttackEvasionRate with no arguments uses this
        // total.
        float totalWeight = 0.0f;

        EquipItemInfo info;
        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            info = GetEquipSlotItem(type);
            totalWeight += (info != null) ? info.EquipData.Weight : 0f;
        }

        return totalWeight;
    }

    // 武器の重さを取得
    public float GetWeaponSlotWeight()
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Weapon);
        if (equipItemInfo == null)
        {
            return 0.0f;
        }
        
        return equipItemInfo.EquipData.Weight;
    }
    // 盾の重さを取得
    public float GetShieldSlotWeight()
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Shield);
        if (equipItemInfo == null)
        {
            return 0.0f;
        }
        
        return equipItemInfo.EquipData.Weight;
    }
    public float GetSlotItemWeight(EquipType type)
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(type);
        if (equipItemInfo == null)
        {
            return 0.0f;
        }

        return equipItemInfo.EquipData.Weight;
    }
    // 指定部位以外の装備の重さの合計を取得する
    public float GetTotalOtherSlotWeight(EquipType ignoreType = EquipType.Max)
    {
        // The default Max skips nothing, so a call with no argument returns the weight of all worn
        // items.
        float totalWeight = 0.0f;

        foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
        {
            if (type == EquipType.Max) continue;
            if (ignoreType == type) continue;
            totalWeight += GetSlotItemWeight(type);
        }

        return totalWeight;
    }

    // 装備しているPhysicalブロック値を返します
    public int GetEquippedItemPhysicalBlock()
    {
        // Block comes only from a real shield in the shield slot, so a sub-weapon worn there gives
        // 0.
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Shield);
        if (equipItemInfo != null && equipItemInfo.EquipData.IsShield())
        {
            return equipItemInfo.EvaPhy;
        }

        return 0;
    }
    // 装備しているPhysical守備力を返します
    public int GetEquippedItemPhysicalDefence(EquipType type)
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(type);
        // Only armor and accessories add defence, so a weapon given as the slot returns 0.
        if (equipItemInfo != null && equipItemInfo.EquipData.IsArmorOrAccessory())
        {
            return equipItemInfo.DefPhy;
        }

        return 0;
    }
    // 装備しているMagical守備力を返します
    public int GetEquippedItemMagicalDefence(EquipType type)
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(type);
        if (equipItemInfo != null && equipItemInfo.EquipData.IsArmorOrAccessory())
        {
            return equipItemInfo.DefMag;
        }

        return 0;
    }
    // キャラクターの攻撃回避率
    public float GetAttackEvasionRate()
    {
        return GetAttackEvasionRate(GetTotalEquipWeight(), 0);
    }
    // キャラクターの攻撃回避率(特性加味しない場合)
    public float GetAttackEvasionRate(float totalWeight, float equipAgi)
    {
        // The value is clamped to 0..99 and then divided by 100. Agi 30 with weight 12 gives 18,
        // so 0.18. Agi 10 with weight 25 goes negative and gives 0. The result never goes above
        // 0.99.
        return Mathf.Clamp(playerData.PlayerAgi + equipAgi - totalWeight, 0, 99) / 100.0f;
    }

    // 武器の命中率を取得
    public float GetWeaponHitRate()
    {
        // Hit値の取得（現在は装備品からの値のみ）
        EquipItemInfo info = GetEquipDataSlotItem(EquipType.Weapon);
        if (info == null)
        {
            // With no weapon the fixed value 50 is returned; otherwise the table HitRate is used.
            return 50;
        }

        return info.EquipData.HitRate;
    }

    // 置き換え状態を初期化する
    private void ReplaceTempInit()
    {
        // Clears the record of a pending temporary swap.
        oldEquipItemInfo = null;
        oldEquipType = EquipType.Max;
    }

    // 一時的に装備品を置き換える
    private EquipItemInfo oldEquipItemInfo = null;
    /// <summary>
    /// Snapshot taken by TestStorageMax so that TestRestore can put storage back.
    /// </summary>
    private int oldStoragePageNum = 0;
    private string oldStorageData = "";
    EquipType oldEquipType = EquipType.Max;
    /// <summary>
    /// Puts an armor or accessory into its slot in memory only, with no save, and keeps the
    /// previous occupant for RestoreTempEquipItem. Any earlier pending swap is dropped without
    /// being undone, so each call should be paired with a restore before the next one.
    /// </summary>
    public void ReplaceTempEquipItem(EquipItemInfo equipItemInfo)
    {
        ReplaceTempInit();   // ボタン連打で同時に置き換えない対策

        if (equipItemInfo == null) return;

        Entity_EquipData.Param equipData = equipItemInfo.EquipData;
        if (equipData == null) return;
        // 武器と盾は対象にしない
        if (equipData.IsWeaponSlotItem() || equipData.IsShieldSlotItem())
        {
            return;
        }

        // An accessory goes to the first empty accessory slot; when all three are worn nothing is
        // swapped.
        oldEquipType = GetEquipTypeByEquipItem(equipItemInfo.EquipData.Id);
        if (oldEquipType == EquipType.Max) return;

        // 取っておく
        oldEquipItemInfo = listEquip[(int)oldEquipType];

        // 入れ替える
        listEquip[(int)oldEquipType] = equipItemInfo;
    }

    // 置き換えた装備品を戻す
    public void RestoreTempEquipItem()
    {
        // Does nothing when no swap is pending. Otherwise the saved occupant is put back, even
        // when that occupant is null, and the record is cleared.
        if (oldEquipType == EquipType.Max) return;

        listEquip[(int)oldEquipType] = oldEquipItemInfo;

        ReplaceTempInit();
    }

    // 武器スロットにその武器を装備できるか
    public bool IsCanEquipWeaponWithWeaponSlot( EquipItemInfo equipItemInfo)
    {
        // Strength must carry the new weapon together with the current shield: Str 20, a weapon of
        // 12 and a shield of 9 give 21, so this is false.
        if (equipItemInfo == null || equipItemInfo.EquipData == null) return false;
        if (equipItemInfo.EquipData.IsWeaponSlotItem() == false) return false;

        float allowableWeight = playerData.PlayerStr;
        float  weaponWeight = equipItemInfo.EquipData.Weight;
        float shieldWeight = GetShieldSlotWeight();
        return allowableWeight >= weaponWeight + shieldWeight;
    }

    // 盾スロットにその武器を装備できるか
    public bool IsCanEquipWeaponWithShieldSlot( EquipItemInfo equipItemInfo)
    {
        // Only sub-weapons qualify for the shield slot, and strength must cover them together with
        // the worn weapon.
        if (equipItemInfo == null || equipItemInfo.EquipData == null) return false;
        if (equipItemInfo.EquipData.isSubWeapon() == false) return false;

        float allowableWeight = playerData.PlayerStr;
        float weaponWeight = equipItemInfo.EquipData.Weight;
        float otherWeaponWeight = GetWeaponSlotWeight();
        return allowableWeight >= weaponWeight + otherWeaponWeight;
    }

    // 武器スロットまたは盾スロットにその武器を装備できるか
    public bool IsCanEquipWeaponWithAnySlot( EquipItemInfo equipItemInfo)
    {
        return false;   // 未使用
    }

    // 両手で装備できるか
    public bool IsCanEquipWithTwoHand(EquipItemInfo equipItemInfo)
    {
        // Checks the weapon's weight alone, as if the shield slot would be emptied.
        if (equipItemInfo == null || equipItemInfo.EquipData == null) return false;
        if (equipItemInfo.EquipData.IsWeaponSlotItem() == false) return false;

        float allowableWeight = playerData.PlayerStr;
        float newWeight = equipItemInfo.EquipData.Weight;
        return allowableWeight >= newWeight;
    }

    // 二手武器を装備しているかどうか
    public bool IsHaveTwoHandWeapon()
    {
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Weapon);
        return (equipItemInfo != null && equipItemInfo.EquipData.isTwoHandWeapon());
    }

    // 武器スロットの攻撃力に加算するWeaponTypeを取得
    public Entity_EquipData.Param.Type GetSkillWeaponType()
    {
        // Returns the Knuckle type when no weapon is worn.
        EquipItemInfo equipItemInfo = GetEquipDataSlotItem(EquipType.Weapon);

        if (equipItemInfo == null) return Entity_EquipData.Param.Type.Knuckle;

        return equipItemInfo.EquipData.GetEquipType();
    }
    // 同じアイテムの個数を数える
    public int GetCountEquipItem(int id)
    {
        // Counts carried items only, not worn ones.
        int result = 0;
        foreach (var info in ListItem)
        {
            if (info.Id == id)
            {
                result++;
            }
        }
        return result;
    }
    // 同じアイテムの個数を数分削除する
    public void RemoveEquipItemCount(int id, int count)
    {
        // Matches are collected first and removed afterwards, because removing from a list while
        // enumerating it throws. The earliest matches are removed first. A count of zero or less
        // never reaches zero in the loop, so every matching item is removed. The save that follows
        // does not flush.
        List<EquipItemInfo> removeList = new List<EquipItemInfo>();
        foreach (var info in ListItem)
        {
            if (info.Id == id)
            {
                removeList.Add(info);
                count--;
                if (count == 0) break;
            }
        }
        foreach (var info in removeList)
        {
            listItem.Remove(info);
        }
        Save();
    }
    // 未鑑定アイテムの個数を取得
    public int GetCountUnknownItem()
    {
        int result = 0;

        foreach (var info in ListItem)
        {
            if (info.IsUnknown)
            {
                result++;
            }
        }
        return result;
    }
    // 未鑑定装備を全て鑑定する 基礎鑑定のアイテムも鑑定出来る
    public void IdentifyAllItem()
    {
        // Identifies carried items only; worn items are not touched.
        foreach (var info in ListItem)
        {
            if (info.IsUnknown == true)
            {
                info.IsUnknown = false;
            }
        }
        Save(isFlush: true);
    }
    // 呪われているアイテムの個数を取得する(装備中含む)
    public int GetCountCursedItem()
    {
        // Only identified items are counted, so an unidentified cursed item adds nothing.
        int result = 0;

        // 装備
        foreach (var info in ListEquip)
        {
            if (info != null && info.IsUnknown == false && info.IsCursed)
            {
                result++;
            }
        }
        // 所持アイテム
        foreach (var info in ListItem)
        {
            if (info.IsUnknown == false && info.IsCursed)
            {
                result++;
            }
        }
        return result;
    }
    // 呪いを全て解く
    public void ReleaseCurseAllItem()
    {
        // 装備
        foreach (var info in ListEquip)
        {
            // Lifts the curse only from identified items; unidentified cursed ones keep their
            // status.
            if (info != null && info.IsUnknown == false && info.IsCursed)
            {
                info.Status = EquipItemInfo.StatusType.Normal;
            }
        }
        // 所持アイテム
        foreach (var info in ListItem)
        {
            if (info.IsUnknown == false && info.IsCursed)
            {
                info.Status = EquipItemInfo.StatusType.Normal;
            }
        }


        Save(isFlush: true);
    }

    // 倉庫にアイテムを追加できるならTrue
    public bool IsCanStoreItem()
    {
        // Each storage page holds 20 items: 3 pages allow 60.
        return ListStorage.Count < playerData.StoragePageNum * 20;
    }

    // 倉庫にアイテムを追加()
    public bool AddStore(EquipItemInfo info)
    {
        // When storage is full, an error is logged and false is returned without any change.
        if (IsCanStoreItem())
        {
            listStorage.Add(info);
            Save(isFlush: true);
            return true;
        }
        Debug.LogError("AddStore: Storage is full!");
        return false;
    }

    // 倉庫からアイテムを取り出す
    public bool RemoveFromStorage(EquipItemInfo info)
    {
        // Gated on free carried room, but this only takes the item out of storage and does not
        // call AddItem.
        if (IsCanAddItem())
        {
            listStorage.Remove(info);
            Save(isFlush: true);
            return true;
        }
        return false;
    }

    //　テスト用ストレージを限界数まで入れ込む
    public void TestStorageMax()
    {
        // Saves the page count and the serialized storage before overwriting them.
        oldStoragePageNum = playerData.StoragePageNum;
        oldStorageData = GetStringEquipItemInfoList(listStorage);
        int pageNum = 30;
        playerData.SetStoragePageNum(pageNum);
        // 30 pages give room for 600. The loop makes up to ten times that many attempts, and
        // AddStore stops being called once storage is full. Each add flushes a save.
        int size = pageNum * 20;
        EquipData equipData = EquipData.GetInstance();
        int maxEquipCount = equipData.listEquip.Count;
        for (int i = 0; i < size * 10; ++i)
        {
            if(IsCanStoreItem())
            {
                AddStore(new EquipItemInfo(EquipData.GetInstance().listEquip[Lib.GetRandomValue(maxEquipCount)]));
            }
        }
    }
    // テスト前の倉庫に戻す
    public void TestRestore()
    {
        // Rebuilds storage from the snapshot taken by TestStorageMax, then restores the page count
        // and flushes the player data.
        listStorage.Clear();
        SetEquipItemInfoListByString(listStorage, oldStorageData);
        Save();
        playerData.SetStoragePageNum(oldStoragePageNum);
        playerData.Save(isFlush: true);
    }
}
