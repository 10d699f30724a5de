/*
 * Tracks which quest ids the player has taken and which are cleared, and saves both lists plus
 * each quest's key amounts through PreviewLabs.PlayerPrefs under keys from SettingData.GetKey. One
 * lazily created instance loads saved state when it is built, and the methods that change state
 * (AddQuest, AddDestroyMonster, SetClearedQuest, InitializeAllQuest) end by calling Save, which
 * also saves player data. GetQuestList filters the QuestData catalogue into the quests on offer,
 * and the other queries scan the working or cleared id lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class QuestManager
{
    private const string KEY_LIST_WORKING = "QuestManager.listWorking";
    private const string KEY_LIST_CLEARED = "QuestManager.listCleared";
    private const string KEY_LIST_GET_KEY_AMOUNT = "QuestManager.listGetKeyAmount";
    private QuestData questData;
    public const int MAX_QUEST_COUNT = 6;

    /// <summary>
    /// Returns the list the manager itself saves, so a caller's edits to it are written on the next
    /// Save.
    /// </summary>
    public List<int> ListWorking
    {
        get
        {
            return listWorking;
        }
    }
    public List<int> ListCleared
    {
        get
        {
            return listCleared;
        }
    }
    private List<int> listWorking = new List<int>();
    private List<int> listCleared = new List<int>();
    PlayerData playerData;
    /// <summary>
    /// Created by the first GetInstance call and reused after that.
    /// </summary>
    static QuestManager instance;

    public static QuestManager GetInstance()
    {
        if (instance == null)
        {
            instance = new QuestManager();
        }
        return instance;
    }

    /// <summary>
    /// questData must be set before Load, because Load passes the saved key amounts into it.
    /// </summary>
    public QuestManager()
    {
        playerData = PlayerData.GetInstance();
        questData = QuestData.GetInstance();
        Load();
    }

    private string GetKey(string key)
    {
        return SettingData.GetKey(key);
    }

    /// <summary>
    /// Writes the working ids, the cleared ids and the key amounts as strings, then saves player
    /// data as well.
    /// </summary>
    public void Save()
    {
        string strWorking = Lib.GetStringByIntList(listWorking);
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_WORKING), strWorking);
        string strCleared = Lib.GetStringByIntList(listCleared);
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_CLEARED), strCleared);
        string strKeyAmount = questData.GetStringKeyAmountList();
        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_GET_KEY_AMOUNT), strKeyAmount);
        playerData.Save(true);
    }

    /// <summary>
    /// A key that has never been saved reads back as an empty string.
    /// </summary>
    public void Load()
    {
        string strWorking = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_LIST_WORKING), "");
        Lib.SetIntListByString(listWorking, strWorking);
        string strCleared = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_LIST_CLEARED), "");
        Lib.SetIntListByString(listCleared, strCleared);
        string strKeyAmountList = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_LIST_GET_KEY_AMOUNT), "");
        questData.InitGetKeyAmount(strKeyAmountList);
    }

    /// <summary>
    /// Returns up to maxQuestCount offerable quests, lowest Level first; a count of zero or less
    /// gives an empty list.
    /// </summary>
    public List<Entity_QuestData.Param> GetQuestList(int maxQuestCount, bool isDebug = false)
    {
        List<Entity_QuestData.Param> listData = new List<Entity_QuestData.Param>(questData.ListQuest);
        List<Entity_QuestData.Param> removeList = new List<Entity_QuestData.Param>();

        foreach (Entity_QuestData.Param data in listData)
        {
            // In debug mode every quest that is neither working nor cleared is kept, without the
            // bar and unlock checks below.
            if (IsWorkingQuest(data.Id) == false && IsClearedQuest(data.Id) == false)
            {
                if (isDebug)
                {
                    continue;
                }
            }

            if (IsWorkingQuest(data.Id) == false && IsClearedQuest(data.Id) == false)
            {
                if (data.IsBarQuest)
                {
                    if (data.IsUnlock(playerData.GetDay(), playerData.PlayerLv))
                    {
                        continue;
                    }
                }
            }

            // Reached by working or cleared quests, by quests that are not bar quests and by bar
            // quests that are still locked.
            removeList.Add(data);
        }

        // Removal happens after the scan because removing from listData inside its own foreach
        // would throw.
        foreach (Entity_QuestData.Param removeData in removeList)
        {
            listData.Remove(removeData);
        }

        // Sorts ascending by Level; List.Sort is not stable, so quests of equal Level may come
        // back in any order.
        listData.Sort(delegate(Entity_QuestData.Param a, Entity_QuestData.Param b)
        {
            return a.Level - b.Level;
        }
        );

        List<Entity_QuestData.Param> retList = new List<Entity_QuestData.Param>();
        foreach (Entity_QuestData.Param data in listData)
        {
            // With levels 1, 2 and 3 after sorting and maxQuestCount 2, only the Level 1 and Level
            // 2 quests are returned.
            if (retList.Count >= maxQuestCount)
            {
                break;
            }

            retList.Add(data);
        }

        return retList;
    }

    /// <summary>
    /// The result follows catalogue order, not the order the quests were taken, and working ids
    /// missing from the catalogue are left out.
    /// </summary>
    public List<Entity_QuestData.Param> GetWorkingQuestList()
    {
        List<Entity_QuestData.Param> retList = new List<Entity_QuestData.Param>();
        foreach (Entity_QuestData.Param data in questData.ListQuest)
        {
            if (IsWorkingQuest(data.Id))
            {
                retList.Add(data);
            }
        }
        return retList;
    }

    /// <summary>
    /// 現在受注しているクエストか
    /// </summary>
    public bool IsWorkingQuest(int questId)
    {
        foreach (int id in ListWorking)
        {
            if (id == questId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// クリア済のクエストか
    /// </summary>
    public bool IsClearedQuest(int questId)
    {
        foreach (int id in ListCleared)
        {
            if (id == questId)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsMaxQuestNum()
    {
        return false;
    }

    /// <summary>
    /// Appends the id without checking for duplicates, registers the quest's stage with
    /// DungeonManager, then saves.
    /// </summary>
    public void AddQuest(int questId)
    {
        listWorking.Add(questId);
        DungeonManager.GetInstance().AddDungeon(questData.GetItemData(questId).StageId);
        Save();
    }

    public bool IsQuestClear(int questId)
    {
        Entity_QuestData.Param data = questData.GetItemData(questId);

        return false;
    }

    /// <summary>
    /// Clears both lists and resets the key amounts, then saves so the reset persists.
    /// </summary>
    public void InitializeAllQuest()
    {
        ListWorking.Clear();
        ListCleared.Clear();
        questData.InitAllKeyAmount();
        Save();
    }

    /// <summary>
    /// Skips cleared ids that have no catalogue entry or are not character quests.
    /// </summary>
    public bool IsClearCharacterQuest(int characterId)
    {
        foreach (int id in listCleared)
        {
            Entity_QuestData.Param param = questData.GetItemData(id);
            if (param == null ||
                param.IsCharacterQuest == false)
            {
                continue;
            }
            if (param.RequestCharacterId == characterId)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsWorkingCharacterQuest(int characterId)
    {
        foreach (int id in listWorking)
        {
            Entity_QuestData.Param param = questData.GetItemData(id);
            if (param == null ||
                param.IsCharacterQuest == false)
            {
                continue;
            }
            if (param.RequestCharacterId == characterId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds one kill to each working Examination quest whose key monster matches, and returns true
    /// only if at least one of them became complete on this kill.
    /// </summary>
    public bool AddDestroyMonster(int monsterId)
    {
        bool ret = false;
        foreach (int id in listWorking)
        {
            Entity_QuestData.Param param = questData.GetItemData(id);
            if (param == null)
            {
                continue;
            }
            if (param.Type != Entity_QuestData.Param.QuestType.Examination)
            {
                continue;
            }
            if (param.KeyMonsterId != monsterId)
            {
                continue;
            }

            // The state before the increment is kept so that only the change to complete counts:
            // with a target of 3, a count going from 2 to 3 returns true, and one going from 3 to
            // 4 does not.
            bool isComplete = param.IsCompleteKeyAmount();
            param.AddKeyAmount(1);
            if (isComplete == false && param.IsCompleteKeyAmount() == true)
            {
                ret = true;
            }
        }
        // Saves even when no quest matched.
        Save();
        return ret;
    }

    /// <summary>
    /// Removes the first matching working entry, if there is one, and adds the id to the cleared
    /// list only once.
    /// </summary>
    public void SetClearedQuest(int id)
    {
        for (int i = 0; i < this.listWorking.Count; i++)
        {
            if (this.listWorking[i] == id)
            {
                this.listWorking.RemoveAt(i);
                break;
            }
        }
        if (this.listCleared.Contains(id) == false)
        {
            this.listCleared.Add(id);
        }

        Save();
    }
}
