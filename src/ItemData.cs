/*
 * Loads the item table from the first sheet of a resource once, through a lazily created shared
 * instance, and finds rows by ItemID.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemData
{
	const string data_file = "Data/ItemData";

	private static ItemData instance;
	private Entity_ItemData data;
	private List<Entity_ItemData.Param> list;

	public List<Entity_ItemData.Param> ListItem{ get{ return list;} }

	public static ItemData GetInstance() {
		
		if (instance == null) {
			instance = new ItemData ();
		}
		
		return instance;
	}

	public ItemData() {
		GetExcelData ();
	}

	void GetExcelData() {

		// A missing or mistyped asset gives null here, which leaves list null.
		data = Resources.Load (data_file) as Entity_ItemData;

        if (data == null) {
            Debug.Log("Excel Data Read Error!");
            return;
        }

		list = data.sheets [0].list;
	}

	// id로 원하는 accessory 정보를 가져온다.
	public Entity_ItemData.Param GetItemData(int itemId) {

		if (itemId == -1) {
			return null;
		}
		
		foreach ( Entity_ItemData.Param temp in list ) {
			if ( temp.ItemID == itemId ) {
				return temp;
			}
		}

        // Unmatched ids fall back to row 0, and negative ids other than -1, such as -5, get it
        // without a log.
        if (itemId >= 0) {
            Debug.LogError("GetItemData: invalid itemId = " + itemId);
        }

        return list [0];
	}
}
