/*
 * Loads the monster table from the first sheet of a resource once, through a lazily created shared
 * instance, and finds rows by MonsterID. ListItem exposes the whole list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterDataTable
{
    const string data_file = "Data/MonsterData";

    private static MonsterDataTable instance;
    private Entity_MonsterData data;
    private List<Entity_MonsterData.Param> list;

    public List<Entity_MonsterData.Param> ListItem{ get{ return list;} }

    public static MonsterDataTable GetInstance() {
        
        if (instance == null) {
            instance = new MonsterDataTable ();
        }
        
        return instance;
    }

    public MonsterDataTable() {
        GetExcelData ();
    }

    void GetExcelData() {

        // A missing or mistyped asset gives null here, which leaves list null.
        data = Resources.Load (data_file) as Entity_MonsterData;

        if (data == null) {
            Debug.Log("Excel Data Read Error!");
            return;
        }

        list = data.sheets [0].list;
    }

    // id로 원하는 몬스터 정보를 가져온다.
    public Entity_MonsterData.Param GetItemData(int itemId) {

        if (itemId == -1) {
            return null;
        }
        
        foreach ( Entity_MonsterData.Param temp in list ) {
            if ( temp.MonsterID == itemId ) {
                return temp;
            }
        }

        // Unmatched ids return row 0, and only non-negative ones log, so -5 falls back silently
        // while -1 has already returned null.
        if (itemId >= 0) {
            Debug.LogError("GetItemData: invalid itemId = " + itemId);
        }

        return list [0];
    }
}
