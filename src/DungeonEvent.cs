/*
 * Loads the dungeon event table once through a lazily created singleton and finds the event row
 * for a given dungeon and floor.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonEvent
{
    private const string data_file = "Data/DungeonEvent";
    private static DungeonEvent instance;

    private Entity_DungeonEvent data = null;
    private List<Entity_DungeonEvent.Param> list = null;
    public List<Entity_DungeonEvent.Param> List { get { return list; } }

    public static DungeonEvent GetInstance()
    {
        if (instance == null)
        {
            instance = new DungeonEvent();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public DungeonEvent()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_DungeonEvent;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

    public Entity_DungeonEvent.Param GetData(int dungeonId, int floor)
    {
        foreach (Entity_DungeonEvent.Param param in list)
        {
            // floor is zero-based against the one-based Floor column, so floor 2 matches a row
            // with Floor 3.
            if (param.DungeonId == dungeonId && param.Floor - 1 == floor)
            {
                return param;
            }
        }
        // A miss is logged with the floor shown one-based, and the first row comes back instead of
        // null. A caller therefore cannot tell a miss from a real first-row match by the result
        // alone.
        Debug.LogErrorFormat("GetData is not found: dungeonId = {0}, floor = {1}", dungeonId, floor + 1);
        return list[0];
    }
}
