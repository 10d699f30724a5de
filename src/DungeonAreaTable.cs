/*
 * Loads the dungeon area table once through a lazily created singleton and finds the row for a
 * given dungeon and floor.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonAreaTable
{
    private const string data_file = "Data/DungeonAreaTable";
    private static DungeonAreaTable instance;

    private Entity_DungeonAreaTable data = null;
    private List<Entity_DungeonAreaTable.Param> list = null;
    public List<Entity_DungeonAreaTable.Param> List { get { return list; } }

    public static DungeonAreaTable GetInstance()
    {
        if (instance == null)
        {
            instance = new DungeonAreaTable();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public DungeonAreaTable()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_DungeonAreaTable;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

    public Entity_DungeonAreaTable.Param GetData(int dungeonId, int floor)
    {
        foreach (Entity_DungeonAreaTable.Param param in list)
        {
            // The floor argument counts from 0 while the table's Floor counts from 1, so floor 0
            // matches a row with Floor 1; the error message adds 1 back to show the table's
            // numbering.
            if (param.DungeonId == dungeonId && param.Floor - 1 == floor)
            {
                return param;
            }
        }
        Debug.LogErrorFormat("GetData is not found: dungeonId = {0}, floor = {1}", dungeonId, floor + 1);
        // A failed lookup still returns a row, the first one, so callers never receive null here.
        return list[0];
    }
}
