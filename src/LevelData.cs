/*
 * Loads the level table from the first sheet of a resource once, through a lazily created shared
 * instance, and answers per-level lookups. GetData does a linear search by Level. The experience
 * and grow-point helpers both go through GetData and return 0 when no row matches.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelData
{
    const string data_file = "Data/LevelData";

    private static LevelData instance;
    private Entity_LevelData data;
    private List<Entity_LevelData.Param> list;

    public static LevelData GetInstance()
    {
        if (instance == null)
        {
            instance = new LevelData();
        }

        return instance;
    }

    public LevelData()
    {
        GetExcelData();
    }

    void GetExcelData()
    {

        // A missing or mistyped asset gives null here, which leaves list null.
        data = Resources.Load(data_file) as Entity_LevelData;

        if (data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }

        list = data.sheets[0].list;
    }

    /// <summary>
    /// Returns the first row whose Level equals the argument, or null if no row does.
    /// </summary>
    public Entity_LevelData.Param GetData(int level)
    {
        foreach (Entity_LevelData.Param temp in list)
        {
            if (temp.Level == level)
            {
                return temp;
            }
        }

        return null;
    }

    public int GetNextExperienceByLevelUp(int currentLevel)
    {
        // Reads Exp from the row of currentLevel itself, not from the row of currentLevel + 1.
        Entity_LevelData.Param data = GetData(currentLevel);

        if (data != null)
            return data.Exp;
        
        return 0;
    }

    public int GetGrowPointByGrowTypeAndLevel(PlayerData.GrowType type, int level)
    {
        int growPoint = 0;

        Entity_LevelData.Param data = GetData(level);
        if (data == null)
            return growPoint;

        // Each grow type maps to one column. For example, Balance at level 3 returns GrowType3 of
        // the level-3 row, while None and any unlisted value give 0.
        switch (type)
        {
            case PlayerData.GrowType.None:
                growPoint = 0;
                break;
            case PlayerData.GrowType.Precocious:
                growPoint = data.GrowType1;
                break;
            case PlayerData.GrowType.LateMaturity:
                growPoint = data.GrowType2;
                break;
            case PlayerData.GrowType.Balance:
                growPoint = data.GrowType3;
                break;
            case PlayerData.GrowType.Type4:
                growPoint = data.GrowType4;
                break;
            case PlayerData.GrowType.Type5:
                growPoint = data.GrowType5;
                break;
        }

        return growPoint;
    }
}
