/*
 * Keeps the player's owned items as a list of item IDs, capped at maxItemCount, and stores that
 * list as one PlayerPrefs string under a key built by SettingData.GetKey. One shared instance
 * comes from GetInstance, and its constructor loads the saved list. In the treasure flow, ShowItem
 * draws a candidate from CreateTreasureItemList into _ItemData, and GetItem then adds it to the
 * list. Each change to the list calls Save(false), which writes the value without flushing it.
 * Backup and Restore copy the stored string to a second key and back.
 */
using System.Collections.Generic;
using UnityEngine;
using PreviewLabs;

/// <summary>
/// アイテム管理クラス.
/// </summary>
public class ItemManager 
{
	public string ImagePath { get { return imagePath; } }

	/// <summary>
	/// 所持数の上限.
	/// </summary>
	public int MaxItemCount { get { return maxItemCount; } }

	/// <summary>
	/// 入手アイテム情報.
	/// </summary>
	public Entity_ItemData.Param _ItemData = null;

	/// <summary>
	/// 所持アイテム情報.
	/// </summary>
	public ItemData _ItemStatus;

	/// <summary>
	/// 所持アイテム情報.
	/// </summary>
	public List<int> ListItem { get { return listItem; } }

	/// <summary>
	/// 表示用アイテムチェスト.
	/// </summary>
	public GameObject Item;

	private string imagePath = "Images/Item/";

	/// <summary>
	/// アイテムの所持数.
	/// </summary>
	private int maxItemCount = 20;

	/// <summary>
	/// アイテム所持リスト.
	/// </summary>
	private List<int> listItem = new List<int>();

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public ItemManager() 
	{
		Load();
	}

	/// <summary>
	/// インスタンスを取得.
	/// </summary>
	public static ItemManager GetInstance()
	{
		// The instance is created on first request, so the first call reads PlayerPrefs through
		// the constructor's Load.
		if (instance == null)
		{
			instance = new ItemManager();
		}

		return instance;
	}

	/// <summary>
	/// 宝箱演出用にアイテムをリストする.
	/// </summary>
	public Entity_ItemData.Param ShowItem(int stageId, int floor)
	{
		// Resetting to a fresh Param first means an empty candidate list returns an empty entry
		// instead of the previous draw.
		_ItemData = new Entity_ItemData.Param();
		List<Entity_ItemData.Param> list = CreateTreasureItemList(stageId, floor);

		int count = list.Count;
		if (count > 0)
		{
			// The upper bound of the int overload is exclusive, so with count 4 the index is 0 to
			// 3.
			_ItemData = list[Random.Range(0, count)];
		}
		Debug.Log(_ItemData.ItemID + "," + _ItemData.ItemImage);
		return _ItemData;
	}
	/// <summary>
	/// バトル演出用にアイテムをリストする.
	/// </summary>
	public void ShowItemForBattleEnd(int itemId)
	{
		_ItemData = _ItemStatus.GetItemData(itemId);
	}

	/// <summary>
	/// アイテムを追加可能かどうか.
	/// </summary>
	public bool IsCanAddItem(int count = 1)
	{
		// With 19 items held, a count of 1 gives 20 <= 20 (allowed) and a count of 2 gives 21
		// (refused).
		return (listItem.Count + count) <= maxItemCount;
	}
	/// <summary>
	/// アイテムを所持リストに追加する.
	/// </summary>
	public bool AddItem(int itemId)
	{
		bool result = false;
		if (IsCanAddItem(1))
		{
			listItem.Add(itemId);
			result = true;
			// The value is written but not flushed; only Save(true) calls PlayerPrefs.Save.
			Save(false);
		}
		return result;
	}

	/// <summary>
	/// 入手アイテムを所持リストに追加する.
	/// </summary>
	public void GetItem()
	{
		// This uses whatever ShowItem or ShowItemForBattleEnd last set; when the list is full,
		// AddItem returns false and the item is not added.
		AddItem(_ItemData.ItemID);
	}
	/// <summary>
	/// アイテムを所持リストから削除する.
	/// </summary>
	public void DropItem(int index)
	{
		// index is a position in listItem, not an item ID.
		listItem.RemoveAt(index);
		Save(false);
	}

	/// <summary>
	/// プレイヤーズプレフスのキーを取得.
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	private string GetKey(string key)
	{
		return SettingData.GetKey(key);
	}

	/// <summary>
	/// 保存.
	/// </summary>
	public void Save(bool isFlush = false)
	{
		// アイテム所持数を保存
		PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST), Lib.GetStringByIntList(listItem));
		if (isFlush )
		{
			PreviewLabs.PlayerPrefs.Save();
			Debug.Log("ItemLoad.Save: isFlush = "+ isFlush);
		}
	}

	/// <summary>
	/// Backup.
	/// </summary>
	public void Backup()
	{
		// アイテム所持数を保存
		if (PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST_BACKUP), "" ).Length == 0 )
		{
			// The backup is written only while the backup key is empty, so a later call keeps the
			// first snapshot until Restore clears it.
			PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST_BACKUP), Lib.GetStringByIntList(listItem));
		}
	}
	/// <summary>
	/// Restore.
	/// </summary>
	public void Restore()
	{
		// Only the stored strings change here; the in-memory listItem is not rebuilt by this
		// method.
		PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST), PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST_BACKUP)));
		PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST_BACKUP), "");
	}

	/// <summary>
	/// チュートリアル用にアイテムをセットする.
	/// </summary>
	public void SetTutorialItem()
	{
		Lib.SetIntListByString(listItem, "1");
		Save(false);
	}

	/// <summary>
	/// ロード.
	/// </summary>
	public void Load()
	{
		// _ItemStatus must be set before the lookups in CreateTreasureItemList and the
		// curse-protection checks.
		_ItemStatus = ItemData.GetInstance();

		string strItemLoad		= "";
		int bSave				= 0;
		strItemLoad = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST), "");

		Lib.SetIntListByString(listItem, strItemLoad);

		if (bSave != 0)
		{
			Save(false);
		}
	}

	/// <summary>
	/// ランダムにアイテムを追加.
	/// </summary>
	private void AddRandomItemForTest()
	{
		ItemData itemData = ItemData.GetInstance();
		for (int i = 0; i < maxItemCount; i++)
		{
			int itemIndex = Random.Range(0, itemData.ListItem.Count);
			AddItem(itemData.ListItem[itemIndex].ItemID);
		}
	}

	/// <summary>
	/// 生成できるアイテムリストを作成.
	/// </summary>
	public List<Entity_ItemData.Param> CreateTreasureItemList(int stageId, int floor)
	{
		// アイテムレア度の生成テーブルを取得
		string itemLvList
			= DungeonAreaTable.GetInstance().GetData(stageId, floor).ItemeLvList;
		List<int> listItemlv = new List<int>();
		// A missing or empty level table falls back to rarity 1.
		if ((itemLvList == null) || (itemLvList.Length == 0))
		{
			itemLvList = "1";
		}
		Lib.SetIntListByString(listItemlv, itemLvList);

		List<Entity_ItemData.Param> list = new List<Entity_ItemData.Param>();
		foreach (Entity_ItemData.Param itemData in _ItemStatus.ListItem)
		{
			foreach (int lv in listItemlv)
			{
				// An item is added once for every listed level equal to its rarity, so repeated
				// levels weight the draw.
				if (itemData.ItemRare == lv)
				{
					list.Add(itemData);
				}
			}
		}
		// With levels "1,1,2", a rarity-1 item appears twice and a rarity-2 item once, and
		// rarities not in the table never appear.
		return list;
	}

	public bool IsHaveItemProtectCurseDead()
	{
		foreach(int itemId in listItem)
		{
			Entity_ItemData.Param data = _ItemStatus.GetItemData(itemId);
			if (data.Type == Entity_ItemData.Param.EffectType.ProtectCurseDead)
			{
				return true;
			}
		}
		return false;
	}

	public Entity_ItemData.Param DropItemProtectCurseDead()
	{
		// Only the first matching position is removed; DropItem saves, and null means no item of
		// that type is held.
		for(int nIndex = 0; nIndex < listItem.Count; nIndex++)
		{
			int itemId = listItem[nIndex];
			Entity_ItemData.Param data = _ItemStatus.GetItemData(itemId);
			if (data.Type == Entity_ItemData.Param.EffectType.ProtectCurseDead)
			{
				DropItem(nIndex);
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// アイテムの個数を数える.
	/// </summary>
	/// <param name="id">アイテムID</param>
	/// <returns>アイテムの個数</returns>
	public int GetCountItem(int id)
	{
		int count = 0;
		foreach (int itemId in listItem)
		{
			if (itemId == id)
			{
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// アイテムを削除する.
	/// </summary>
	/// <param name="id">アイテムID</param>
	/// <param name="count">削除数</param>
	public void RemoveItemWithCount(int id, int count)
	{
		// Each pass removes the first occurrence and rescans from the start. For [28,5,28] with id
		// 28 and count 5, two entries are removed and the loop stops. Nothing is saved here.
		while ((count > 0) && (GetCountItem(id) > 0))
		{
			for(int index = 0; index < listItem.Count; index++)
			{
				if (listItem[index] == id)
				{
					listItem.RemoveAt(index);
					--count;
					break;
				}
			}
		}
	}

	public const int ID_LIFE_ORB = 28;
	public void RemoveLifeOrb()
	{
		// 20 equals the default item cap, so this removes every life orb the list can hold.
		RemoveItemWithCount(ID_LIFE_ORB, 20);
		Save(false);
	}

	private static ItemManager	instance = null;

	private const string KEY_ITEM_DATALIST = "ItemLoad.DataList";
	private const string BACKUP_SUFFIX = "Backup";
	/// <summary>
	/// The backup key is the main key plus the suffix, and both pass through SettingData.GetKey.
	/// </summary>
	private const string KEY_ITEM_DATALIST_BACKUP = KEY_ITEM_DATALIST+ BACKUP_SUFFIX;
}
