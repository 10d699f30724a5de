/*
 * Loads the dungeon table from the Data/DungeonData resource once through a lazily created
 * singleton, exposes the rows through List and finds a row by Id.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonData
{
    private const string data_file = "Data/DungeonData";
    private static DungeonData instance;

    private Entity_DungeonData data = null;
    private List<Entity_DungeonData.Param> list = null;
    /// <summary>
    /// Returns the stored list itself, not a copy.
    /// </summary>
    public List<Entity_DungeonData.Param> List { get { return list; } }

    public static DungeonData GetInstance()
    {
        if (instance == null)
        {
            instance = new DungeonData();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public DungeonData()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_DungeonData;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

    public Entity_DungeonData.Param GetData(int id)
    {
        // Linear search in table order where the first row with a matching Id wins; an unknown Id
        // gives null rather than a fallback row.
        foreach (Entity_DungeonData.Param data in list)
        {
            if (data.Id == id)
            {
                return data;
            }
        }
        return null;
    }
}
