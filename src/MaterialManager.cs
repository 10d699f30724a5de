/*
 * Keeps the player's materials as one id and count pair per ID, with each count clamped to
 * MIN_VALUE..MAX_VALUE. The pairs are stored as a single PlayerPrefs string of "id:count" entries
 * joined by commas. A shared instance is created on demand and loads on construction. ShowItem
 * draws a candidate into _MaterialData, which GetItem adds with a count of 1. Every AddItem saves
 * without flushing.
 */
using System.Collections.Generic;
using UnityEngine;
using PreviewLabs;

/// <summary>
/// 素材管理クラス.
/// </summary>
public class MaterialManager 
{
	public string ImagePath { get { return imagePath; } }

	/// <summary>
	/// 入手アイテム情報.
	/// </summary>
	public Entity_MaterialData.Param _MaterialData = null;

	/// <summary>
	/// 所持アイテム情報.
	/// </summary>
	public MaterialData materialData;

	/// <summary>
	/// 所持アイテム情報.
	/// </summary>
	public List<Material> ListItem { get { return listItem; } }

	private string imagePath = "Images/Item/";

	/// <summary>
	/// アイテム所持リスト.
	/// </summary>
	private List<Material> listItem = new List<Material>();

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public MaterialManager() 
	{
		Load();
	}

	/// <summary>
	/// インスタンスを取得.
	/// </summary>
	public static MaterialManager GetInstance()
	{
		if (instance == null)
		{
			instance = new MaterialManager();
		}

		return instance;
	}

	/// <summary>
	/// 宝箱演出用にアイテムをリストする.
	/// </summary>
	public Entity_MaterialData.Param ShowItem(int stageId, int floor)
	{
		// Resetting to a fresh Param first means an empty candidate list returns an empty entry
		// instead of the previous draw.
		_MaterialData = new Entity_MaterialData.Param();
		List<Entity_MaterialData.Param> list = CreateTreasureItemList(stageId, floor);

		int count = list.Count;
		if (count > 0)
		{
			_MaterialData = list[Random.Range(0, count)];
		}
		Debug.Log(_MaterialData.Id + "," + _MaterialData.ImagePath);
		return _MaterialData;
	}
	/// <summary>
	/// バトル演出用にアイテムをリストする.
	/// </summary>
	public void ShowItemForBattleEnd(int itemId)
	{
		_MaterialData = materialData.GetMaterialData(itemId);
	}

	/// <summary>
	/// アイテムを所持リストに追加する.
	/// </summary>
	public bool AddItem(int itemId, int count = 1)
	{
		bool result = false;
		// Get scans the list and returns the first Material with that ID, or null.
		Material material = Get(itemId);
		if (material == null)
		{
			// This constructor stores count as given; clamping happens only through Set, Add and
			// Sub.
			material = new Material(itemId, count);
			ListItem.Add(material);
			result = true;
		}
		else
		{
			// The result reports whether there was room before adding. A count of 18 plus 5
			// returns true and clamps to 20; a count already at 20 returns false and stays at 20.
			result = material.Count < MAX_VALUE;
			material.Add(count);
		}
		// The list is saved even when the count was already at the cap.
		Save();
		return result;
	}

	public Material Get( int itemId )
	{
		foreach(Material material in ListItem)
		{
			if (material.Id == itemId)
			{
				return material;
			}
		}

		return null;
	}

	public int GetCount(int itemId)
	{
		Material material = Get(itemId);
		if (material!=null) {
			return material.Count;
		}
		return 0;
	}
	/// <summary>
	/// 入手アイテムを所持リストに追加する.
	/// </summary>
	public void GetItem()
	{
		AddItem(_MaterialData.Id, 1);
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
		string strData = "";
		// Materials (3,2) and (7,20) become "3:2,7:20"; the separator goes only between entries.
		foreach (Material material in listItem)
		{
			if (strData.Length > 0)
			{
				strData += DATA_SEPARATOR;
			}
			strData += material.StringData;
		}
		PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_ITEM_DATALIST), strData);

		if (isFlush)
		{
			PreviewLabs.PlayerPrefs.Save();
			Debug.Log("MaterialManager.Save: isFlush = " + isFlush);
		}
	}

	/// <summary>
	/// チュートリアル用にアイテムをセットする.
	/// </summary>
	public void SetTutorialItem()
	{
		listItem.Clear();
		listItem.Add(new Material(1, 1));
		Save();
	}

	/// <summary>
	/// ロード.
	/// </summary>
	public void Load()
	{
		materialData = MaterialData.GetInstance();

		string strItemLoad		= "";
		strItemLoad = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_ITEM_DATALIST), "");

		// An empty stored string splits into one empty element, which parses to Id -1 and is
		// skipped. Entries are appended to listItem.
		string[] dataList = strItemLoad.Split(DATA_SEPARATOR);
		foreach (string d in dataList)
		{
			Material material = new Material(d);
			if (material.Id >= 0)
			{
				listItem.Add(material);
			}
		}
	}

	/// <summary>
	/// ランダムにアイテムを追加.
	/// </summary>
	private void AddRandomItemForTest()
	{
		MaterialData materialData = MaterialData.GetInstance();
		// Repeated draws of the same material raise its count until the clamp at MAX_VALUE.
		for (int i = 0; i < 100; i++)
		{
			int itemIndex = Random.Range(0, materialData.ListItem.Count);
			AddItem(materialData.ListItem[itemIndex].Id);
		}
	}

	/// <summary>
	/// 生成できるアイテムリストを作成.
	/// </summary>
	public List<Entity_MaterialData.Param> CreateTreasureItemList(int stageId, int floor)
	{
		// アイテムレア度の生成テーブルを取得
		string itemLvList
			= DungeonAreaTable.GetInstance().GetData(stageId, floor).ItemeLvList;
		List<int> listItemlv = new List<int>();
		if ((itemLvList == null) || (itemLvList.Length == 0))
		{
			itemLvList = "1";
		}
		Lib.SetIntListByString(listItemlv, itemLvList);

		List<Entity_MaterialData.Param> list = new List<Entity_MaterialData.Param>();
		foreach (Entity_MaterialData.Param itemData in materialData.ListItem)
		{
			foreach (int lv in listItemlv)
			{
				// Every material is added once per listed level, and rarity is not checked. With
				// "1,1,2" each material appears three times, so the draw is even across materials.
				list.Add(itemData);
			}
		}
		return list;
	}

	// --------------------------------------------------------------------
	//  インナークラス
	// --------------------------------------------------------------------
	public class Material
	{
		private int id;
		private int count;

		public Material(int id, int count)
		{
			this.id = id;
			this.count = count;
		}
		public Material(string data)
		{
			// Text that does not split into exactly two parts gets Id -1, which Load uses to skip
			// it; a parsed count is clamped through Set.
			string[] dataList = data.Split(DATA_SEPARATOR_KEY_VALUE);
			if (dataList.Length==2) {
				id = Lib.StringToInt(dataList[0]);
				Set(Lib.StringToInt(dataList[1]));
			} else {
				id = -1;
			}
		}

		public int Id { get { return id; } }
		public int Count { get { return count; } }
		public string StringData
		{
			get
			{
				return string.Format("{0}{1}{2}",
					id, DATA_SEPARATOR_KEY_VALUE, count);
			}
		}

		public void Set( int count )
		{
			this.count = Mathf.Clamp(count, MIN_VALUE, MAX_VALUE);
		}
		public void Add(int add)
		{
			Set(this.count+ add);
		}
		public bool Sub(int sub)
		{
			// When the count is below sub, nothing changes and false is returned: a count of 3
			// with sub 5 fails.
			if (count >= sub)
			{
				Set(this.count - sub);
				return true;
			}
			return false;
		}
	}
	private const char DATA_SEPARATOR = ',';
	private const char DATA_SEPARATOR_KEY_VALUE = ':';
	private const int MIN_VALUE = 0;
	/// <summary>
	/// These bounds drive the clamp in Set and the room check in AddItem.
	/// </summary>
	private const int MAX_VALUE = 20;

	private static MaterialManager	instance = null;

	private const string KEY_ITEM_DATALIST = "MaterialLoad.DataList";
}
