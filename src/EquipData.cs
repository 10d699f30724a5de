/*
 * Loads the equipment table once through a lazily created singleton, looks rows up by Id, and
 * holds checks that report table mistakes. CheckRecipeError fills the dic and dicArmor fields with
 * each row's recipe text, split by whether the row is a weapon. It then has CheckRecipe compare
 * every non-empty recipe against the others of the same kind.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipData
{
    private const string data_file = "Data/EquipData";
    private static EquipData instance;

    private Entity_EquipData data = null;
    private List<Entity_EquipData.Param> list = null;
    public List<Entity_EquipData.Param> listEquip { get { return list; } }

    public static EquipData GetInstance()
    {
        if (instance == null)
        {
            instance = new EquipData();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public EquipData()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_EquipData;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

     public Entity_EquipData.Param GetItemData(int itemId)
    {
        foreach (Entity_EquipData.Param param in list)
        {
            if(itemId ==  param.Id)
            {
                return param;
            }
        }
        // Unknown Ids give null.
        return null;
    }

    // この先：　ユーザエラー防止用ソースコード
    private Dictionary<int, string> dic = new Dictionary<int, string>();
    /// <summary>
    /// Filled by CheckRecipeError: dic maps weapon Ids, and this maps every non-weapon Id, to its
    /// recipe text.
    /// </summary>
    private Dictionary<int, string> dicArmor = new Dictionary<int, string>();

    private void CheckRecipeError() {
        var listError = new List<string>();
        var dic2 = new Dictionary<int, string>();
        foreach (Entity_EquipData.Param data in list)
        {
            try
            {
                if (data.IsWeapon())
                {
                    dic.Add(data.Id, data.GetRecipeString());
                }
                else
                {
                    dicArmor.Add(data.Id, data.GetRecipeString());
                }
                // Dictionary.Add throws on a repeated key. dic2 takes every row regardless of
                // kind, so a weapon and an armor sharing an Id are also caught and logged as a
                // duplicate.
                dic2.Add(data.Id, data.GetRecipeString());
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("EquipData.xlsx ID:{0} is duplicate error! \n{1}", data.Id, e.StackTrace);
            }
        }

        var listErrorId = new List<int>();
        var armorlistErrorId = new List<int>();
        foreach (Entity_EquipData.Param data in list)
        {
            // Rows without a recipe are not compared, so many empty recipes are never reported as
            // matching.
            if (data.GetRecipeString().Length == 0) continue;
            if (data.IsWeapon())
            {
                CheckRecipe(data, dic, listErrorId);
            }
            else
            {
                CheckRecipe(data, dicArmor, armorlistErrorId);
            }
        }
    }

    private void CheckRecipe(Entity_EquipData.Param data, Dictionary<int, string> dic, List<int> listErrorId) {
        string str = data.GetRecipeString();
        foreach (int key in dic.Keys) {
            // Only keys above the current Id are reported, and each key once. With three weapons
            // 3, 7 and 9 sharing a recipe, row 3 reports 7 and 9, and row 7 finds 9 already
            // listed.
            if (data.Id < key && str == dic[key] && !listErrorId.Contains(key)) {
                listErrorId.Add(key);
                Debug.LogErrorFormat("ID={0}の{1}のレシピは、ID={2}の{3}のレシピと同一です", data.Id, data.Name, key, GetItemData(key).Name);
            }
        }
    }
}
