/*
 * Keeps the character table loaded from the Data/CharacterData resource, together with each
 * character's saved friendship, unlock flag and a record of who was talked to on which day. The
 * constructor loads the asset, then Load copies values from PlayerPrefs (the PreviewLabs class
 * aliased here) into the rows. Save writes them back, and AddTalkedCharacter and
 * InitializeAllFriendShip call Save themselves. Selection methods filter rows by place and time,
 * by unlock state or by name, and the place-and-time filter draws on the talked record kept in
 * lastTalkedDay and listTodayTalked.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class CharacterData
{
    private const string data_file = "Data/CharacterData";
    private static CharacterData instance;
    /// <summary>
    /// Filled as index then key, so index 3 with Friendship gives CharacterData3.Friendship before
    /// SettingData.GetKey is applied.
    /// </summary>
    private const string KEY_FORMAT = "CharacterData{0}.{1}";
    private const string KEY_FRIENDSHIP = "Friendship";
    private const string KEY_IS_UNLOCK = "IsUnlock";

    /// <summary>
    /// Stored once under index 0 rather than per character.
    /// </summary>
    private const string KEY_LIST_TODAY_TALKED = "CF_ListTodayTalked";

    private Entity_CharacterData data = null;

    public static CharacterData GetInstance()
    {
        if (instance == null)
        {
            instance = new CharacterData();
        }
        return instance;
    }

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public CharacterData()
    {
        // Load reads this.data, so the asset must be loaded first.
        this.GetExcelData();
        this.Load();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_CharacterData;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }

    }

    /// <summary>
    /// Day the talked list belongs to, where -1 means no record; listTodayTalked only counts while
    /// this matches the day being asked about.
    /// </summary>
    private int lastTalkedDay = -1;
    private List<int> listTodayTalked = new List<int>();

    private string GetKey(string key, int index) {
        return SettingData.GetKey(string.Format(KEY_FORMAT, index, key));
    }

    public void Load() {
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            data.InitString();
            // Missing keys default to friendship 0 and locked.
            data.SetFriendship(PlayerPrefs.GetInt(GetKey(KEY_FRIENDSHIP, data.Id), 0));
            data.SetFlagUnlock(PlayerPrefs.GetBool(GetKey(KEY_IS_UNLOCK, data.Id), false));
        }

        string txt = PlayerPrefs.GetString(GetKey(KEY_LIST_TODAY_TALKED, 0), "");
        lastTalkedDay = -1;
        listTodayTalked.Clear();
        // The saved form is the day and the list joined by a bar. Anything that does not split
        // into exactly two parts, such as the empty default on a first run, leaves no record.
        var strWord = txt.Split('|');
        if (strWord.Length == 2) {
            lastTalkedDay = Lib.StringToInt(strWord[0]);
            Lib.SetIntListByString(listTodayTalked, strWord[1]);
        }
    }
    public void Save() {
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            PlayerPrefs.SetInt(GetKey(KEY_FRIENDSHIP, data.Id), data.Friendship);
            PlayerPrefs.SetBool(GetKey(KEY_IS_UNLOCK, data.Id), data.IsUnlock);
        }

        // Mirrors the parse in Load, so the two formats must change together.
        string txt = string.Format("{0}|{1}", lastTalkedDay, Lib.GetStringByIntList(listTodayTalked));
        PlayerPrefs.SetString(GetKey(KEY_LIST_TODAY_TALKED, 0), txt);
    }

    public Entity_CharacterData.Param GetCharacterByPlaceTime(TownData.Place place, int day, int hour) {
        var list = GetCharacterListByPlaceTime(place, day, hour);
        if (list.Count > 0) {
            // Unity's int Random.Range excludes its upper bound, so every index of the list can be
            // chosen with equal chance.
            var data = list[Random.Range(0, list.Count)];
            Debug.LogFormat("GetCharacterByPlaceTime:{0} {1} {2} = {3}", place.ToString(), day, hour, data.Name);
            return data;
        }
        return null;
    }

    public List<Entity_CharacterData.Param> GetCharacterListByPlaceTime(TownData.Place place, int day, int hour)
    {
        var list = new List<Entity_CharacterData.Param>();
        // 本日、会話しているか
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            if (data.IsMatchPlaceTime(place, day, hour))
            {
                // A character is left out only when the record is for this same day and holds its
                // Id; a record from another day excludes nobody.
                if (lastTalkedDay != day || !IsTodayTalked(data.Id, day))
                {
                    list.Add(data);
                }
            }
        }
        return list;
    }
    public List<Entity_CharacterData.Param> GetCharacterListForChangeSoul(Entity_CharacterData.Param currentCharacter)
    {
        var list = new List<Entity_CharacterData.Param>();
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            if (IsChangeCharacter(data))
            {
                // Compared by reference, so only that same row object is excluded.
                if(currentCharacter != data)
                {
                    list.Add(data);
                }
            }
        }
        return list;
    }

    public bool IsChangeCharacter(Entity_CharacterData.Param data)
    {
        // NPCはダメ
        if (data.IsNPC)
        {
            return false;
        }
        return data.IsUnlockedCharacter();
    }

    public Entity_CharacterData.Param GetCharacterByIndex(int index) {
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            if (data.Id == index) {
                return data;
            }
        }
        return null;
    }

    public static string GetFriendshipText(Entity_CharacterData.Param data) {
        // A null row and zero friendship both show the literal 0 instead of a text entry.
        if(data == null || data.Friendship == 0) {
            return "0";
        }

        Str str = Str.TOWN_BAR__FRIENDSHOP_LOW;
        if (data.IsFriendshipMiddle()) {
            str = Str.TOWN_BAR__FRIENDSHOP_MIDDLE;
        }
        // Checked after the middle test, so when both hold, the high text wins.
        if (data.IsFriendshipHigh()) {
            str = Str.TOWN_BAR__FRIENDSHOP_HIGH;
        }

        return StringData.Get(str);
    }

    public Entity_CharacterData.Param GetCharacterByNameId(string name) {
        // Both sides are upper-cased, which makes the match case-insensitive across the four name
        // fields; the first matching row in table order is returned.
        name = name.ToUpper();
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            if (data.NameId.ToUpper() == name ||
                data.FirstLookNameId.ToUpper() == name ||
                data.JumpName.ToUpper() == name || 
                data.SecondNameId.ToUpper() == name)
            {
                return data;
            }
        }
        return null;
    }
    /// <summary>
    /// Only friendship is reset and unlock flags stay as they are; the cleared talked record is
    /// saved at once.
    /// </summary>
    public void InitializeAllFriendShip() {
        foreach (Entity_CharacterData.Param data in this.data.sheets[0].list)
        {
            data.SetFriendship(0);
        }
        lastTalkedDay = -1;
        listTodayTalked.Clear();
        Save();
    }
    public void AddTalkedCharacter(int charaId, int day) {
        // A different day starts a fresh list. For example, a record for day 4 holding 2 becomes
        // day 5 holding only 5 after AddTalkedCharacter(5, 5).
        if (lastTalkedDay != day)
        {
            lastTalkedDay = day;
            listTodayTalked.Clear();
        }
        // Duplicates are skipped so the saved list holds each Id once, and every call saves.
        if(!listTodayTalked.Contains(charaId))
        {
            listTodayTalked.Add(charaId);
        }
        Save();
    }
    public bool IsTodayTalked(int charaId, int day) {
        if (lastTalkedDay != day)
        {
            return false;
        }
        return listTodayTalked.Contains(charaId);
    }
}
