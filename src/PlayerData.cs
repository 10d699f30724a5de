using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

/// <summary>
/// プレイヤーの状態と規則。保存はモードごと(SettingData.GetKey)
/// </summary>
public class PlayerData
{
    /// <summary>
    /// LevelData reads GrowType1..5 for Precocious..Type5; None gives no growth points.
    /// </summary>
    public enum GrowType
    {
        None,
        Precocious,
        LateMaturity,
        Balance,
        Type4,
        Type5,
    }

    private static PlayerData instance;

    private const string KEY_CHARACTER_ID = "PlayerData.CharacterId";
    private const string KEY_HP = "PlayerData.Hp";
    private const string KEY_COIN = "PlayerData.Coin";
    private const string KEY_STONE = "PlayerData.Stone";
    private const string KEY_MINUTES = "PlayerData.Minutes";
    private const string KEY_TIRED = "PlayerData.Tired";
    private const string KEY_TOWN_PLACE = "PlayerData.TownPlace";
    private const string KEY_IS_IN_DUNGEON = "PlayerData.IsInDungeon";
    private const string KEY_DUNGEON_ID = "PlayerData.DungeonId";
    private const string KEY_DUNGEON_AREA_INDEX = "PlayerData.DungeonAreaIndex";
    private const string KEY_STORAGE_PAGE_NUM = "PlayerData.StoragePageNum";
    private const string KEY_IS_SHOWN_FIRST_DUNGEON_POPUP = "PlayerData.IsShownFirstDungeonPopup";
    private const string KEY_IS_POISON = "PlayerData.IsPoison";
    private const string KEY_IS_BLEED = "PlayerData.IsBleed";
    private const string KEY_IS_PARALYSIS = "PlayerData.IsParalysis";
    private const string KEY_IS_STONE = "PlayerData.IsStone";
    private const string KEY_IS_CURSE = "PlayerData.IsCurse";
    private const string KEY_COUNT_BLEED = "PlayerData.CountBleed";
    private const string KEY_COUNT_STONE = "PlayerData.CountStone";
    private const string KEY_COUNT_CURSE = "PlayerData.CountCurse";
    private const string KEY_IS_CURSED_IN_THIS_BATTLE = "PlayerData.IsCursedInThisBattle";
    private const string KEY_VALUES = "PlayerData.Values";

    /// <summary>
    /// For example, id 3 and "Lv" give "PlayerData.Character3.Lv" before SettingData.GetKey is applied.
    /// </summary>
    private const string KEY_CHARACTER_FORMAT = "PlayerData.Character{0}.{1}";

    /// <summary>
    /// Purchases belong to the device, not to a mode, so these two keys have no mode prefix.
    /// </summary>
    private const string KEY_IS_DELETED_AD = "PlayerData.IsDeletedAd";
    private const string KEY_IS_GROWTH_BOOST = "PlayerData.IsGrowthBoost";

    private const int DEFAULT_PARAM = 10;           // 各パラメータの初期値
    private const int DEFAULT_COIN = 100;           // 初期所持金
    private const int DEFAULT_STONE = 0;            // 初期魔石
    private const int DEFAULT_STORAGE_PAGE_NUM = 1;
    private const int MAX_STORAGE_PAGE_NUM = 10;
    private const int HP_PER_VIT = 10;              // 最大HP = VIT x 10

    private const int MINUTES_PER_DAY = 24 * 60;
    private const int START_HOUR = 6;               // 初日の開始時刻
    private const int LAST_DAY = 30;                // 30日目が最終日。月齢もこの周期
    private const int NIGHT_START_HOUR = 18;
    private const int NIGHT_END_HOUR = 6;
    private const int MIDNIGHT_START_HOUR = 22;
    private const int MIDNIGHT_END_HOUR = 4;

    private const int TIRED_LITTLE = 100;           // 少し疲れ
    private const int TIRED = 200;                  // 疲れ(能力0.7倍)

    private const int BLEED_TURN = 10;
    private const int STONE_TURN = 10;              // 10ターンで石化死。2ターンごとにカード1枚が石になる
    private const int CURSE_TURN = 20;
    private const int PARALYSIS_RECOVER_PERCENT = 20;
    private const float SKILL_PARAM_MINUS_BY_TURN = 0.05f;
    private const int SPRING_RECOVER_PERCENT = 50;
    private const int REST_RECOVER_PERCENT = 30;

    // 現在のキャラクター
    private Entity_CharacterData.Param currentCharacter;
    private GrowType growType;

    private int playerLv;
    private int playerExp;
    private int playerGp;
    private int playerHp;
    private int playerVit;
    private int playerStr;
    private int playerInt;
    private int playerAgi;
    private int playerDex;
    private int playerMen;

    private int coinCount;
    private int stoneCount;
    private int storagePageNum;

    // 状態異常
    private bool isPoison;
    private bool isBleed;
    private bool isParalysis;
    private bool isStone;
    private bool isCurse;
    private int countBleed;
    private int countStone;
    private int countCurse;

    // バトル中のスキルによる上昇率(0.25 = 25%)
    private float skillUpPercentAtk;
    private float skillUpPercentDef;
    private float skillUpPercentMagic;
    private float skillUpPercentAvoid;

    // 初日0時からの経過分
    private int totalMinutes;
    private int tired;

    private bool isDeletedAd;
    private bool isGrowthBoost;

    private Dictionary<string, int> dictValue = new Dictionary<string, int>();

    public string currentTownPlace;
    public int dungeonId;
    public int dungeonAreaIndex;

    public bool IsInDungeon { get; set; }
    public bool IsShownFirstDungeonPopup { get; set; }
    public bool IsCursedInThisBattle { get; set; }
    public bool IsCheetMode { get; set; }
    public int CharacterId { get; set; }

    public static PlayerData GetInstance()
    {
        if (instance == null)
        {
            instance = new PlayerData();
        }
        return instance;
    }

    public PlayerData()
    {
        Load();
    }

    private string GetKey(string key)
    {
        return SettingData.GetKey(key);
    }

    private string GetCharacterKey(int characterId, string key)
    {
        return SettingData.GetKey(string.Format(KEY_CHARACTER_FORMAT, characterId, key));
    }

    #region Save & Load
    /// <summary>
    /// A missing key gives the start of a new game: the first character that can be chosen for a
    /// soul transfer, level 1, full HP, day 1 at START_HOUR.
    /// </summary>
    public void Load()
    {
        int firstCharacterId = CharacterData.GetInstance().GetCharacterListForChangeSoul(null)[0].Id;
        CharacterId = PlayerPrefs.GetInt(GetKey(KEY_CHARACTER_ID), firstCharacterId);
        LoadCharacterData(CharacterId);
        UpdateCharacterInfo();

        playerHp = PlayerPrefs.GetInt(GetKey(KEY_HP), PlayerMaxHp);
        coinCount = PlayerPrefs.GetInt(GetKey(KEY_COIN), DEFAULT_COIN);
        stoneCount = PlayerPrefs.GetInt(GetKey(KEY_STONE), DEFAULT_STONE);
        totalMinutes = PlayerPrefs.GetInt(GetKey(KEY_MINUTES), START_HOUR * 60);
        tired = PlayerPrefs.GetInt(GetKey(KEY_TIRED), 0);

        currentTownPlace = PlayerPrefs.GetString(GetKey(KEY_TOWN_PLACE), ScenarioManager.SCENARIO_ID_RESTART_FIRST_DAY);
        IsInDungeon = PlayerPrefs.GetBool(GetKey(KEY_IS_IN_DUNGEON), false);
        dungeonId = PlayerPrefs.GetInt(GetKey(KEY_DUNGEON_ID), 0);
        dungeonAreaIndex = PlayerPrefs.GetInt(GetKey(KEY_DUNGEON_AREA_INDEX), 0);
        storagePageNum = PlayerPrefs.GetInt(GetKey(KEY_STORAGE_PAGE_NUM), DEFAULT_STORAGE_PAGE_NUM);
        IsShownFirstDungeonPopup = PlayerPrefs.GetBool(GetKey(KEY_IS_SHOWN_FIRST_DUNGEON_POPUP), false);

        isPoison = PlayerPrefs.GetBool(GetKey(KEY_IS_POISON), false);
        isBleed = PlayerPrefs.GetBool(GetKey(KEY_IS_BLEED), false);
        isParalysis = PlayerPrefs.GetBool(GetKey(KEY_IS_PARALYSIS), false);
        isStone = PlayerPrefs.GetBool(GetKey(KEY_IS_STONE), false);
        isCurse = PlayerPrefs.GetBool(GetKey(KEY_IS_CURSE), false);
        countBleed = PlayerPrefs.GetInt(GetKey(KEY_COUNT_BLEED), 0);
        countStone = PlayerPrefs.GetInt(GetKey(KEY_COUNT_STONE), 0);
        countCurse = PlayerPrefs.GetInt(GetKey(KEY_COUNT_CURSE), 0);
        IsCursedInThisBattle = PlayerPrefs.GetBool(GetKey(KEY_IS_CURSED_IN_THIS_BATTLE), false);

        dictValue = JsonConvert.DeserializeObject<Dictionary<string, int>>(PlayerPrefs.GetString(GetKey(KEY_VALUES), "{}"));

        isDeletedAd = PlayerPrefs.GetBool(KEY_IS_DELETED_AD, false);
        isGrowthBoost = PlayerPrefs.GetBool(KEY_IS_GROWTH_BOOST, false);

        ResetBattleParameter();
    }

    public void Save(bool isFlush = false)
    {
        PlayerPrefs.SetInt(GetKey(KEY_CHARACTER_ID), CharacterId);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Lv"), playerLv);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Exp"), playerExp);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Gp"), playerGp);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Vit"), playerVit);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Str"), playerStr);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Int"), playerInt);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Agi"), playerAgi);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Dex"), playerDex);
        PlayerPrefs.SetInt(GetCharacterKey(CharacterId, "Men"), playerMen);

        PlayerPrefs.SetInt(GetKey(KEY_HP), playerHp);
        PlayerPrefs.SetInt(GetKey(KEY_COIN), coinCount);
        PlayerPrefs.SetInt(GetKey(KEY_STONE), stoneCount);
        PlayerPrefs.SetInt(GetKey(KEY_MINUTES), totalMinutes);
        PlayerPrefs.SetInt(GetKey(KEY_TIRED), tired);

        PlayerPrefs.SetString(GetKey(KEY_TOWN_PLACE), currentTownPlace);
        PlayerPrefs.SetBool(GetKey(KEY_IS_IN_DUNGEON), IsInDungeon);
        PlayerPrefs.SetInt(GetKey(KEY_DUNGEON_ID), dungeonId);
        PlayerPrefs.SetInt(GetKey(KEY_DUNGEON_AREA_INDEX), dungeonAreaIndex);
        PlayerPrefs.SetInt(GetKey(KEY_STORAGE_PAGE_NUM), storagePageNum);
        PlayerPrefs.SetBool(GetKey(KEY_IS_SHOWN_FIRST_DUNGEON_POPUP), IsShownFirstDungeonPopup);

        PlayerPrefs.SetBool(GetKey(KEY_IS_POISON), isPoison);
        PlayerPrefs.SetBool(GetKey(KEY_IS_BLEED), isBleed);
        PlayerPrefs.SetBool(GetKey(KEY_IS_PARALYSIS), isParalysis);
        PlayerPrefs.SetBool(GetKey(KEY_IS_STONE), isStone);
        PlayerPrefs.SetBool(GetKey(KEY_IS_CURSE), isCurse);
        PlayerPrefs.SetInt(GetKey(KEY_COUNT_BLEED), countBleed);
        PlayerPrefs.SetInt(GetKey(KEY_COUNT_STONE), countStone);
        PlayerPrefs.SetInt(GetKey(KEY_COUNT_CURSE), countCurse);
        PlayerPrefs.SetBool(GetKey(KEY_IS_CURSED_IN_THIS_BATTLE), IsCursedInThisBattle);

        PlayerPrefs.SetString(GetKey(KEY_VALUES), JsonConvert.SerializeObject(dictValue));

        // Without isFlush the values stay in PreviewLabs.PlayerPrefs memory until a later Save.
        if (isFlush)
        {
            PlayerPrefs.Save();
        }
    }
    #endregion

    #region キャラクター
    /// <summary>
    /// Reads a character's saved level, exp, GP and stats into the current ones. A character never
    /// played starts at level 1 with every stat at DEFAULT_PARAM.
    /// </summary>
    public void LoadCharacterData(int characterId)
    {
        playerLv = LoadCharacterLv(characterId);
        playerExp = PlayerPrefs.GetInt(GetCharacterKey(characterId, "Exp"), 0);
        playerGp = PlayerPrefs.GetInt(GetCharacterKey(characterId, "Gp"), 0);
        playerVit = LoadCharacterVit(characterId);
        playerStr = LoadCharacterStr(characterId);
        playerInt = LoadCharacterInt(characterId);
        playerAgi = LoadCharacterAgi(characterId);
        playerDex = LoadCharacterDex(characterId);
        playerMen = LoadCharacterMen(characterId);
    }

    public int LoadCharacterLv(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Lv"), 1);
    }

    public int LoadCharacterVit(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Vit"), DEFAULT_PARAM);
    }

    public int LoadCharacterStr(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Str"), DEFAULT_PARAM);
    }

    public int LoadCharacterInt(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Int"), DEFAULT_PARAM);
    }

    public int LoadCharacterAgi(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Agi"), DEFAULT_PARAM);
    }

    public int LoadCharacterDex(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Dex"), DEFAULT_PARAM);
    }

    public int LoadCharacterMen(int characterId)
    {
        return PlayerPrefs.GetInt(GetCharacterKey(characterId, "Men"), DEFAULT_PARAM);
    }

    /// <summary>
    /// Applies the row of CharacterId: name, job, description and grow type follow it, and HP is cut
    /// down to the new maximum.
    /// </summary>
    public void UpdateCharacterInfo()
    {
        currentCharacter = CharacterData.GetInstance().GetCharacterByIndex(CharacterId);
        growType = (GrowType)currentCharacter.GrowType;
        playerHp = Mathf.Min(playerHp, PlayerMaxHp);
    }

    public Entity_CharacterData.Param GetCurrentCharacter()
    {
        return currentCharacter;
    }

    public string PlayerName { get { return currentCharacter.SecondName; } }
    public string PlayerJob { get { return currentCharacter.Job; } }
    public string PlayerDescription { get { return currentCharacter.Description; } }
    #endregion

    #region パラメータ
    public int PlayerLv { get { return playerLv; } }
    public int PlayerExp { get { return playerExp; } }
    public int PlayerGp { get { return playerGp; } }
    public int PlayerHp { get { return playerHp; } }
    public int PlayerMaxHp { get { return playerVit * HP_PER_VIT; } }
    public int PlayerVit { get { return playerVit; } }
    public int PlayerStr { get { return playerStr; } }
    public int PlayerInt { get { return playerInt; } }
    public int PlayerAgi { get { return playerAgi; } }
    public int PlayerDex { get { return playerDex; } }
    // 魅力(CHM)として表示され、魔法防御の基礎になる
    public int PlayerMen { get { return playerMen; } }

    public void PlusVit(int value) { playerVit += value; }
    public void PlusStr(int value) { playerStr += value; }
    public void PlusInt(int value) { playerInt += value; }
    public void PlusAgi(int value) { playerAgi += value; }
    public void PlusDex(int value) { playerDex += value; }
    public void PlusChm(int value) { playerMen += value; }

    public void MinusGp(int gp)
    {
        playerGp -= gp;
    }

    /// <summary>
    /// Stats go back to DEFAULT_PARAM and the GP they cost at this character's grow costs is
    /// returned, so the level stays and the points can be spent again.
    /// </summary>
    public void ResetGrowParameter()
    {
        playerGp += (playerVit - DEFAULT_PARAM) * currentCharacter.growVIT;
        playerGp += (playerStr - DEFAULT_PARAM) * currentCharacter.growSTR;
        playerGp += (playerInt - DEFAULT_PARAM) * currentCharacter.growINT;
        playerGp += (playerAgi - DEFAULT_PARAM) * currentCharacter.growAGI;
        playerGp += (playerDex - DEFAULT_PARAM) * currentCharacter.growDEX;
        playerGp += (playerMen - DEFAULT_PARAM) * currentCharacter.growMEN;
        playerVit = playerStr = playerInt = playerAgi = playerDex = playerMen = DEFAULT_PARAM;
        playerHp = Mathf.Min(playerHp, PlayerMaxHp);
    }

    /// <summary>
    /// Weapon and shield must fit PlayerStr alone (EquipManager); the whole equipment may weigh up
    /// to STR plus VIT.
    /// </summary>
    public float GetAllowableWeight()
    {
        return playerStr + playerVit;
    }
    #endregion

    #region レベル
    /// <summary>
    /// Exp is the running total; the row of the current level holds the total needed for the next.
    /// </summary>
    public int GetNextExperienceByLevelUp()
    {
        return LevelData.GetInstance().GetNextExperienceByLevelUp(playerLv);
    }

    // LevelDataに次のレベルの行がなければ最大レベル
    public bool IsLevelMax()
    {
        return LevelData.GetInstance().GetData(playerLv + 1) == null;
    }

    public bool IsMaxLevel()
    {
        return IsLevelMax();
    }

    public void AddExp(int exp)
    {
        playerExp += exp;
    }

    public bool isCanLeveUp()
    {
        return !IsLevelMax() && playerExp >= GetNextExperienceByLevelUp();
    }

    /// <summary>
    /// One level up; the new level's row gives the GP for this character's grow type.
    /// </summary>
    public void LevelUp()
    {
        playerLv++;
        playerGp += LevelData.GetInstance().GetGrowPointByGrowTypeAndLevel(growType, playerLv);
    }

    /// <summary>
    /// Potions and training level up at once: exp is raised to the needed total first.
    /// </summary>
    public void LevelUpByItem()
    {
        playerExp = Mathf.Max(playerExp, GetNextExperienceByLevelUp());
        LevelUp();
    }
    #endregion

    #region お金・魔石
    public int CoinCount { get { return coinCount; } }
    public int StoneCount { get { return stoneCount; } }

    public void AddGold(int gold)
    {
        coinCount += gold;
    }

    public void MinusGold(int gold)
    {
        coinCount = Mathf.Max(0, coinCount - gold);
    }

    // 所持金半減(端数は残る)
    public void LostHalfGold()
    {
        coinCount -= coinCount / 2;
    }

    public void AddCrystal(int num, bool isSave = true)
    {
        stoneCount += num;
        if (isSave)
        {
            Save(true);
        }
    }

    public void MinusStone(int num)
    {
        stoneCount = Mathf.Max(0, stoneCount - num);
    }
    #endregion

    #region 倉庫
    public int StoragePageNum { get { return storagePageNum; } }

    public void SetStoragePageNum(int pageNum)
    {
        storagePageNum = pageNum;
    }

    // 上限ならfalse
    public bool AddStoragePageNum()
    {
        if (storagePageNum >= MAX_STORAGE_PAGE_NUM)
        {
            return false;
        }
        storagePageNum++;
        return true;
    }
    #endregion

    #region 購入フラグ
    /// <summary>
    /// The purchase flow never calls Save, so the setters write and flush at once.
    /// </summary>
    public bool IsDeletedAd
    {
        get { return isDeletedAd; }
        set
        {
            isDeletedAd = value;
            PlayerPrefs.SetBool(KEY_IS_DELETED_AD, value);
            PlayerPrefs.Save();
        }
    }

    public bool IsGrowthBoost
    {
        get { return isGrowthBoost; }
        set
        {
            isGrowthBoost = value;
            PlayerPrefs.SetBool(KEY_IS_GROWTH_BOOST, value);
            PlayerPrefs.Save();
        }
    }
    #endregion

    #region シナリオの値
    // 未設定の値は0
    public int GetValue(string key)
    {
        int value;
        return dictValue.TryGetValue(key, out value) ? value : 0;
    }

    public void SetValue(string key, int value)
    {
        dictValue[key] = value;
    }
    #endregion

    #region HP
    public bool IsDead()
    {
        return playerHp <= 0;
    }

    public void AddDamage(int damage)
    {
        playerHp = Mathf.Max(0, playerHp - damage);
    }

    // 最大HPのn%(端数切り捨て)
    public int GetMaxHpPercent(int percent)
    {
        return PlayerMaxHp * percent / 100;
    }

    public void RecoveryHpFull()
    {
        playerHp = PlayerMaxHp;
    }

    public void RecoveryHpPercent(int percent)
    {
        playerHp = Mathf.Min(PlayerMaxHp, playerHp + GetMaxHpPercent(percent));
    }

    // 泉の水
    public void RecoverBySpring()
    {
        RecoveryHpPercent(SPRING_RECOVER_PERCENT);
    }

    // ダンジョンでの休憩(疲れも取れる)
    public void RecoveryRestInDungeon()
    {
        RecoveryHpPercent(REST_RECOVER_PERCENT);
        ResetTired();
    }

    // 蘇生：HP全快・状態異常全回復
    public void RecoveryResurrection()
    {
        RecoveryAllStatus(true);
    }

    /// <summary>
    /// Clears every bad status; with isRecoveryHp false (the return to town) HP stays as it is.
    /// </summary>
    public void RecoveryAllStatus(bool isRecoveryHp = true)
    {
        SetPoison(false);
        SetBleed(false);
        SetParalysis(false);
        SetStone(false);
        SetCurse(false);
        if (isRecoveryHp)
        {
            RecoveryHpFull();
        }
    }
    #endregion

    #region 状態異常
    public bool IsPoison { get { return isPoison; } }
    public bool IsBleed { get { return isBleed; } }
    public bool IsParalysis { get { return isParalysis; } }
    public bool IsStone { get { return isStone; } }
    public bool IsCurse { get { return isCurse; } }

    // 残りターン数
    public int CountBleed { get { return countBleed; } }
    public int CountStone { get { return countStone; } }
    public int CountCurse { get { return countCurse; } }

    // 石になったカードの枚数：2ターンごとに1枚、0から5
    public int CountStonePhase { get { return isStone ? (STONE_TURN - countStone) / 2 : 0; } }

    public void SetPoison(bool isPoison)
    {
        this.isPoison = isPoison;
    }

    // 出血中にかかり直すと残りターンが戻る
    public void SetBleed(bool isBleed)
    {
        this.isBleed = isBleed;
        countBleed = isBleed ? BLEED_TURN : 0;
    }

    public void SetParalysis(bool isParalysis)
    {
        this.isParalysis = isParalysis;
    }

    /// <summary>
    /// Returns false when already petrified, and the count keeps running.
    /// </summary>
    public bool SetStone(bool isStone)
    {
        if (isStone && this.isStone)
        {
            return false;
        }
        this.isStone = isStone;
        countStone = isStone ? STONE_TURN : 0;
        return true;
    }

    /// <summary>
    /// Returns false when already cursed. A curse set here counts as cast in this battle, so
    /// winning the battle lifts it; the devil statue clears the flag after calling this.
    /// </summary>
    public bool SetCurse(bool isCurse)
    {
        if (isCurse && this.isCurse)
        {
            return false;
        }
        this.isCurse = isCurse;
        countCurse = isCurse ? CURSE_TURN : 0;
        IsCursedInThisBattle = isCurse;
        return true;
    }

    // 呪い死を防ぐアイテムの効果
    public void RecoveryCurseByItem()
    {
        SetCurse(false);
    }

    public bool IsStoneDead()
    {
        return isStone && countStone <= 0;
    }

    public bool IsCurseDead()
    {
        return isCurse && countCurse <= 0;
    }

    // ターン経過でダメージ・カウントが進む状態異常
    public bool isBadStatusForTurnDamage()
    {
        return isPoison || isBleed || isStone || isCurse;
    }

    /// <summary>
    /// One turn (or dungeon step) of the counting statuses: bleeding stops when its count runs out,
    /// stone and curse count down to their deaths.
    /// </summary>
    public void ChangeStatusByTurn()
    {
        if (isBleed)
        {
            countBleed--;
            isBleed = countBleed > 0;
        }
        if (isStone)
        {
            countStone = Mathf.Max(0, countStone - 1);
        }
        if (isCurse)
        {
            countCurse = Mathf.Max(0, countCurse - 1);
        }
    }

    /// <summary>
    /// Paralysis lasts at most until the battle ends. With isKeepCurse false (a won battle) a curse
    /// cast in this battle is lifted too.
    /// </summary>
    public void ResetStatusForBattleEnd(bool isKeepCurse)
    {
        if (!isKeepCurse && IsCursedInThisBattle)
        {
            SetCurse(false);
        }
        IsCursedInThisBattle = false;
        SetParalysis(false);
    }
    #endregion

    #region バトル
    public float SkillUpPercentAtk { get { return skillUpPercentAtk; } }
    public float SkillUpPercentDef { get { return skillUpPercentDef; } }
    public float SkillUpPercentMagic { get { return skillUpPercentMagic; } }
    public float SkillUpPercentAvoid { get { return skillUpPercentAvoid; } }

    // 防御カードによる防御アップ
    public void AddSkillUpPercentDef(float value)
    {
        skillUpPercentDef += value;
    }

    /// <summary>
    /// A skill's raise or lowering wears off by a fixed step per turn and stops at 0.
    /// </summary>
    public static float MinusSkillParamByTurn(float value)
    {
        return Mathf.Max(0f, value - SKILL_PARAM_MINUS_BY_TURN);
    }

    public void UpdateSkillParamByTurn()
    {
        skillUpPercentAtk = MinusSkillParamByTurn(skillUpPercentAtk);
        skillUpPercentDef = MinusSkillParamByTurn(skillUpPercentDef);
        skillUpPercentMagic = MinusSkillParamByTurn(skillUpPercentMagic);
        skillUpPercentAvoid = MinusSkillParamByTurn(skillUpPercentAvoid);
    }

    public void ResetBattleParameter()
    {
        skillUpPercentAtk = skillUpPercentDef = skillUpPercentMagic = skillUpPercentAvoid = 0f;
    }

    // ターン経過：麻痺は一定確率で治る
    public void AddTurn()
    {
        if (isParalysis && Random.Range(0, 100) < PARALYSIS_RECOVER_PERCENT)
        {
            isParalysis = false;
        }
    }
    #endregion

    #region 疲れ
    public void AddTired(int value)
    {
        tired += value;
    }

    public void ResetTired()
    {
        tired = 0;
    }

    // 魂移しで新しい体になるので疲れは残らない
    public void ResetOldTiredSecond()
    {
        ResetTired();
    }

    public bool IsTired()
    {
        return tired >= TIRED;
    }

    public bool IsTiredLittle()
    {
        return tired >= TIRED_LITTLE;
    }
    #endregion

    #region 時間
    /// <summary>
    /// Days passed since day 1, from 0. It reaches LAST_DAY only once the last day is over.
    /// </summary>
    public int GetTrueDay()
    {
        return totalMinutes / MINUTES_PER_DAY;
    }

    // 表示する日付(1日目から)
    public int GetDay()
    {
        return GetTrueDay() + 1;
    }

    public int GetHour()
    {
        return totalMinutes % MINUTES_PER_DAY / 60;
    }

    public int GetMinute()
    {
        return totalMinutes % 60;
    }

    // 月齢 0..29(Images/Moon/Moon00..29)
    public int GetMoonAge()
    {
        return GetTrueDay() % LAST_DAY;
    }

    public bool IsNight()
    {
        int hour = GetHour();
        return hour >= NIGHT_START_HOUR || hour < NIGHT_END_HOUR;
    }

    public bool IsMidNight()
    {
        int hour = GetHour();
        return hour >= MIDNIGHT_START_HOUR || hour < MIDNIGHT_END_HOUR;
    }

    public void AddTimeMinutes(int minutes)
    {
        totalMinutes += minutes;
    }

    /// <summary>
    /// Time past the limit is cut back to the last minute of the last day (day 30, 23:59).
    /// </summary>
    public void SetLastMinutes()
    {
        totalMinutes = LAST_DAY * MINUTES_PER_DAY - 1;
    }

    public void ResetTimeToFirstDay()
    {
        totalMinutes = START_HOUR * 60;
    }

    // 最終日の朝へ
    public void MoveLastDay()
    {
        totalMinutes = (LAST_DAY - 1) * MINUTES_PER_DAY + START_HOUR * 60;
    }

    /// <summary>
    /// Back to the morning of day 1 in good condition: HP full, no bad status, not tired. Level,
    /// stats, gold and the scenario values stay.
    /// </summary>
    public void RestartFromFirstDay()
    {
        ResetTimeToFirstDay();
        ResetTired();
        RecoveryAllStatus(true);
        ResetBattleParameter();
    }
    #endregion
}
