/*
 * Loads the character skill table once through a lazily created singleton, exposes its rows
 * through ListItem and looks rows up by Id.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSkill
{
    private const string data_file = "Data/CharacterSkill";
    private static CharacterSkill instance;

    private Entity_CharacterSkill data = null;
    private List<Entity_CharacterSkill.Param> list = null;
    /// <summary>
    /// Returns the stored list itself, so changes made through it affect later lookups.
    /// </summary>
    public List<Entity_CharacterSkill.Param> ListItem { get { return list; } }

    public static CharacterSkill GetInstance()
    {
        if (instance == null)
        {
            instance = new CharacterSkill();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public CharacterSkill()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_CharacterSkill;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

     public Entity_CharacterSkill.Param GetItemData(int itemId)
    {
        // -1 is treated as no skill and yields null without a search.
        if (itemId == -1)
        {
            return null;
        }

        foreach (Entity_CharacterSkill.Param param in list)
        {
            if(itemId ==  param.Id)
            {
                return param;
            }
        }
        // An unknown Id of 0 or more is logged, while other negative Ids such as -2 fall back
        // silently. Either way the first row is returned, not null.
        if (itemId >= 0)
        {
            Debug.LogError("GetItemData: invalid itemId = " + itemId);
        }
        return list[0];
    }
}
