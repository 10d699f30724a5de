/*
 * Loads the card level table once through a lazily created singleton and maps a numeric value to
 * the row whose cumulative ParamSum band contains it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardLevelData
{
    private const string data_file = "Data/CardLevelData";
    private static CardLevelData instance;

    private Entity_CardLevelData data = null;
    private List<Entity_CardLevelData.Param> list = null;

    public static CardLevelData GetInstance()
    {
        if (instance == null)
        {
            instance = new CardLevelData();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public CardLevelData()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_CardLevelData;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

    /// <summary>
    /// Rows are read in order as bands from the previous ParamSum up to but not including this
    /// ParamSum, and the first band starts at 0. With sums 10, 25 and 50, a value of 12 returns the
    /// second row. Values past every band, and negative ones, fall through to the last row; an
    /// empty table gives null.
    /// </summary>
    public Entity_CardLevelData.Param GetData(int param) {
        float start = 0;
        Entity_CardLevelData.Param prevData = null;
        foreach (Entity_CardLevelData.Param data in list)
        {
            if (start <= param && param < data.ParamSum) {
                return data;
            }
            start = data.ParamSum;
            prevData = data;
        }
        return prevData;
    }
}
