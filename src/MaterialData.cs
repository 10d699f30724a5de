/*
 * Loads the material table from the first sheet of a resource once, through a lazily created
 * shared instance, and finds rows by Id. ListItem exposes the whole list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialData
{
    const string data_file = "Data/MaterialData";

    private static MaterialData instance;
    private Entity_MaterialData data;
    private List<Entity_MaterialData.Param> list;

    public List<Entity_MaterialData.Param> ListItem{ get{ return list;} }

    public static MaterialData GetInstance()
    {

        if (instance == null)
        {
            instance = new MaterialData();
        }

        return instance;
    }

    public MaterialData()
    {
        GetExcelData();
    }

    void GetExcelData()
    {

        // A missing or mistyped asset gives null here, which leaves list null.
        data = Resources.Load(data_file) as Entity_MaterialData;

        if (data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }

        list = data.sheets[0].list;
    }

    // id로 원하는 materialData 정보를 가져온다.
    public Entity_MaterialData.Param GetMaterialData(int itemId)
    {
        // -1 is the only id that yields null.
        if (itemId == -1)
        {
            return null;
        }

        foreach (Entity_MaterialData.Param temp in list)
        {
            if (temp.Id == itemId)
            {
                return temp;
            }
        }

        // Unmatched ids return row 0, and only non-negative ones log an error, so -5 falls back
        // silently.
        if (itemId >= 0)
        {
            Debug.LogError("GetMaterialData: invalid itemId = " + itemId);
        }

        return list[0];
    }
}
