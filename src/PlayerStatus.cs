/*
 * Computes the player's derived combat numbers and writes them, along with other player info, to
 * the status UI. The inputs are PlayerData, EquipManager, BattleEvent, the current character's
 * skill and the card-level table; the outputs are physical and magical attack and defense,
 * evasion, hit rate and six card appearance ratios. UpdateStatus is the main entry point: it calls
 * CalcStatus to refresh the cached fields, then fills texts, gauges, icons and window colors. The
 * public getters only return those cached values, so they are as fresh as the last CalcStatus
 * call. A cursor over six growth parameters chooses which stat the R button raises by spending
 * growth points, and Update makes the selected icon and label blink every frame.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// プレイヤーステータス表示全般担当
/// </summary>
public class PlayerStatus : MonoBehaviour
{
    /// <summary>
    /// 状態異常ステータス（変更可能：デバッグ用）
    /// </summary>
    [Header("状態異常ステータス（変更可能：デバッグ用）")]
    [SerializeField]
    private bool isDebugBleed;          // 出血
    [SerializeField]
    private bool isDebugPoision;        // 毒状態
    [SerializeField]
    private bool isDebugParalysis;      // しびれ
    [SerializeField]
    private bool isDebugStone;          // 石化
    [SerializeField]
    private int debugStoneCount;        // 石化になった回数
    [SerializeField]
    private bool isDebugCurse;          // 呪い
    [SerializeField]
    private int debugCurseCount;        // 呪いになった回数

    /// <summary>
    /// UpdateStatus recolors these three window images and three texts together, switching all of
    /// them to the dying colors or all of them back to white.
    /// </summary>
    [SerializeField]
    private Image imageWindowChangeColor = null;
    [SerializeField]
    private Text textChangeColor = null;

    [SerializeField]
    private Image imageBattleWindowChangeColor = null;
    [SerializeField]
    private Text textBattleChangeColor = null;

    [SerializeField]
    private Image imageTownWindowChangeColor = null;
    [SerializeField]
    private Text textTownChangeColor = null;

    /// <summary>
    /// Passed to playerData.GetMaxHpPercent in UpdateStatus. With the default 30, the dying colors
    /// are used while PlayerHp is at or below the value that call returns for 30.
    /// </summary>
    [Header("HPがn%以下の時の窓＆文字色")]
    [SerializeField]
    private int percentDamagedColor = 30;
    [SerializeField]
    private Color colorWindowDying = Color.red;
    [SerializeField]
    private Color colorTextDying = Color.red;

    /// <summary>
    /// 画面上部のステータス部分
    /// </summary>
    [Header("画面上部のステータス部分")]
    [SerializeField]
    private Image imageFace = null;
    [SerializeField]
    private Image imageMoon = null;
    [SerializeField]
    private Text textDays = null;
    [SerializeField]
    private Text textTime = null;
    [SerializeField]
    private Text textHp = null;
    [SerializeField]
    private Text textHpMax = null;
    [SerializeField]
    private Image imageHpGauge = null;
    [SerializeField]
    private Image imageStaGauge = null;
    [SerializeField]
    private Text textStamina = null;
    [SerializeField]
    private Text textCoinCount = null;
    [SerializeField]
    private Text textStoneCount = null;
    [SerializeField]
    private Image imageTired = null;

    /// <summary>
    /// ステータスボタンで表示されるステータス部分
    /// </summary>
    [Header("ステータスボタンで表示されるステータス部分")]
    [SerializeField]
    private Text textPlayerName = null;
    [SerializeField]
    private Text textPlayerJob = null;
    [SerializeField]
    private Text textPlayerLv = null;
    [SerializeField]
    private Text textToNextLv = null;
    [SerializeField]
    private Text textGp = null;
    [SerializeField]
    private Text textStaminaPt = null;
    [SerializeField]
    private Text textStaminaMax = null;
    [SerializeField]
    private Text textStaminaGrow = null;
    [SerializeField]
    private Text textStrengthPt = null;
    [SerializeField]
    private Text textStrengthMax = null;
    [SerializeField]
    private Text textStrengthGrow = null;
    [SerializeField]
    private Text textMagicPt = null;
    [SerializeField]
    private Text textMagicMax = null;
    [SerializeField]
    private Text textMagicGrow = null;
    [SerializeField]
    private Text textAgilityPt = null;
    [SerializeField]
    private Text textAgilityMax = null;
    [SerializeField]
    private Text textAgilityGrow = null;
    [SerializeField]
    private Text textDexterityPt = null;
    [SerializeField]
    private Text textDexterityMax = null;
    [SerializeField]
    private Text textDexterityGrow = null;
    [SerializeField]
    private Text textCharmPt = null;
    [SerializeField]
    private Text textCharmMax = null;
    [SerializeField]
    private Text textCharmGrow = null;

    /// <summary>
    /// 装備可能な総重量
    /// </summary>
    [Header("装備可能な総重量")]
    [SerializeField]
    private Text textLabelAllowableWeight = null;
    [SerializeField]
    private Text textAllowableWeightPt = null;

    /// <summary>
    /// 物理攻防ステータス
    /// </summary>
    [Header("物理攻防ステータス")]
    [SerializeField]
    private Text textPhysicalAtkPt = null;
    [SerializeField]
    private Text textPhysicalDefPt = null;
    /// <summary>
    /// CalcStatus clamps each attack and defense total to the range 0 through these maximums.
    /// </summary>
    [Header("最大物理攻撃力")]
    [SerializeField]
    private int maxPhysicalAtk = 999;
    [Header("最大物理防御力")]
    [SerializeField]
    private int maxPhysicalDef = 999;

    /// <summary>
    /// 魔法攻防ステータス
    /// </summary>
    [Header("魔法攻防ステータス")]
    [SerializeField]
    private Text texMagicalAtkPt = null;
    [SerializeField]
    private Text textMagicalDefPt = null;
    [Header("最大魔法攻撃力")]
    [SerializeField]
    private int maxMagicalAtk = 999;
    [Header("最大魔法防御力")]
    [SerializeField]
    private int maxMagicalDef = 999;

    /// <summary>
    /// 回避率関連
    /// </summary>
    [Header("回避率関連")]
    [SerializeField]
    private Text textEvasionPt = null;
    [SerializeField]
    private Text textTrapEvasionPt = null;
    /// <summary>
    /// The cap is on the percent scale. GetEvasionPt multiplies the rate by 100 before clamping, so
    /// 80 means an 80% cap and not 0.8.
    /// </summary>
    [Header("最大回避率（％）")]
    [SerializeField]
    private float maxEvasionRate = 80f;

    /// <summary>
    /// 装備の各パラメータ
    /// </summary>
    [Header("装備の各パラメータ")]
    [SerializeField]
    private Text textPhyAtk = null;
    [SerializeField]
    private Text textPhyDef = null;
    [SerializeField]
    private Text textMagAtk = null;
    [SerializeField]
    private Text textMagDef = null;

    /// <summary>
    /// パラメータブーストアイコン
    /// </summary>
    [Header("パラメータブーストアイコン")]
    [SerializeField]
    private Image imageUpPhyAtk = null;
    [SerializeField]
    private Image imageUpPhyDef = null;
    [SerializeField]
    private Image imageUpMagAtk = null;
    [SerializeField]
    private Image imageUpMagDef = null;
    [SerializeField]
    private Image imageDownPhyAtk = null;
    [SerializeField]
    private Image imageDownPhyDef = null;
    [SerializeField]
    private Image imageDownMagAtk = null;
    [SerializeField]
    private Image imageDownMagDef = null;

    /// <summary>
    /// 武器属性と属性攻撃ブースト値
    /// </summary>
    [Header("武器属性と属性攻撃ブースト値")]
    [SerializeField]
    private Image imageWeaponAttribute = null;
    [SerializeField]
    private Text textAttributeBoostAttack = null;

    /// <summary>
    /// キャラ説明
    /// </summary>
    [Header("キャラ説明")]
    [SerializeField]
    private Text textPlayerDescription = null;

    /// <summary>
    /// スキル名
    /// </summary>
    [Header("スキル名")]
    [SerializeField]
    private Text textPhysicalSkillName = null;
    [SerializeField]
    private Text textMagicalSkillName = null;


    /// <summary>
    /// ボタン関連
    /// </summary>
    [Header("ボタン関連")]
    [SerializeField]
    private Button buttonSelect = null;
    [SerializeField]
    private Button buttonUp = null;

    [SerializeField]
    private Image imageCursorParam = null;

    /// <summary>
    /// ラベル文字列置換用
    /// </summary>
    [Header("ラベル文字列置換用")]
    [SerializeField]
    private Text textLabelToNextLv = null;
    [SerializeField]
    private Text textLabelGrowthPoint = null;				// 成長G.pt
    [SerializeField]
    private Text textLabelPhysicalAtk = null;				// 物理攻撃力
    [SerializeField]
    private Text textLabelPhysicalDef = null;               // 物理防御力
    [SerializeField]
    private Text textLabelMagicAtk = null;                  // 魔法攻撃力
    [SerializeField]
    private Text textLabelMagicDef = null;                  // 魔法防御力
    [SerializeField]
    private Text textLabelEvasionRate = null;               // 回避率

    [SerializeField]
    private Text textLabelVitality = null;                  // 生命力
    [SerializeField]
    private Text textLabelStrength = null;                  // 筋力
    [SerializeField]
    private Text textLabelMagic = null;                     // 知力
    [SerializeField]
    private Text textLabelAgility = null;                   // 敏捷性
    [SerializeField]
    private Text textLabelDexterity = null;                 // 器用さ
    [SerializeField]
    private Text textLabelCharm = null;                     // 魅力
    [SerializeField]
    private Text textLabelPhysicalSkill = null;				//攻撃スキル
    [SerializeField]
    private Text textLabelMagicalSkill = null;				//魔法スキル
    [SerializeField]
    private Text textLabelButtnL = null;                    // ボタンL
    [SerializeField]
    private Text textLabelButtnR = null;                    // ボタンR

    /// <summary>
    /// ステータスアイコン
    /// </summary>
    [Header("ステータスアイコン")]
    [SerializeField]
    private Image imageVit = null;
    [SerializeField]
    private Image imageStr = null;
    [SerializeField]
    private Image imageInt = null;
    [SerializeField]
    private Image imageAgi = null;
    [SerializeField]
    private Image imageDex = null;
    [SerializeField]
    private Image imageMen = null;
    [SerializeField]
    private Image imageIconEffect = null;

    /// <summary>
    /// カード出現割合関連
    /// </summary>
    [Header("カード出現割合関連")]
    [SerializeField]
    private Text textTitleCardRatio = null;
    [SerializeField]
    private Text textPhysicalCardRatio;
    [SerializeField]
    private Text textPhysicalCardRatio1;
    [SerializeField]
    private Text textPhysicalCardRatio2;
    [SerializeField]
    private Text textPhysicalCardRatio3;
    [SerializeField]
    private Text textMagicalCardRatio;
    [SerializeField]
    private Text textMagicalCardRatio1;
    [SerializeField]
    private Text textMagicalCardRatio2;
    [SerializeField]
    private Text textMagicalCardRatio3;

    [SerializeField]
    private Text textUniqueSkillLabel = null;
    [SerializeField]
    private Text textUniqueSkillName = null;

    /// <summary>
    /// バトル関連
    /// </summary>
    [Header("バトル関連")]
    [SerializeField]
    private Image imageBoostAtk = null;
    [SerializeField]
    private Text textBoostAtk = null;
    [SerializeField]
    private Image imageBoostMag = null;
    [SerializeField]
    private Text textBoostMag = null;
    [SerializeField]
    private Image imageBoostDef = null;
    [SerializeField]
    private Text textBoostDef = null;
    [SerializeField]
    private Image imageBoostAgi = null;
    [SerializeField]
    private Text textBoostAgi = null;

    /// <summary>
    /// 状態異常関連
    /// </summary>
    [Header("状態異常関連")]
    [SerializeField]
    private Image imageBleed = null;
    [SerializeField]
    private Image imagePoison = null;
    [SerializeField]
    private Image imageParalysis = null;
    [SerializeField]
    private Image imageStone = null;
    [SerializeField]
    private Image imageCurse = null;
    [SerializeField]
    private Text textBadStoneCount = null;
    [SerializeField]
    private Text textCurseCount = null;

    /// <summary>
    /// Used only in UpdateStatus, where the time text is hidden while IsInDungeon is true.
    /// </summary>
    [SerializeField]
    private DungeonController dungeonController = null;

    /// <summary>
    /// Filled by Initialize. Almost every method dereferences playerData, so this component must
    /// not be used before Awake has run.
    /// </summary>
    private PlayerData playerData = null;
    private EquipData equipData = null;

    #region ここからステータス情報
    /// <summary>
    /// Cached results of CalcStatus. They are read by the public properties and by UpdateStatus
    /// after it calls CalcStatus.
    /// </summary>
    private float physicalAtk;
    private float physicalDef;
    private float magicalAtk;
    private float magicalDef;
    private float evasionPt;
    private float attackHitRate;
    private float physicalCardRatioLv1;
    private float physicalCardRatioLv2;
    private float physicalCardRatioLv3;
    private float magicalCardRatioLv1;
    private float magicalCardRatioLv2;
    private float magicalCardRatioLv3;
    /// <summary>
    /// The member order is also the cursor index order. The icon and label arrays in
    /// MoveCursorParam list their items in the same order (VIT, STR, DEX, INT, CHM, AGI), so a
    /// cursorIndex cast to PlayerParam and an array index always point at the same stat.
    /// </summary>
    private enum PlayerParam
    {
        VIT,
        STR,
        DEX,
        INT,
        CHM,
        AGI,
    }
    /// <summary>
    /// Kept in 0..5 by OnClickLButton's wraparound and starts at 0, which matches the
    /// MoveCursorParam(0) call in Start.
    /// </summary>
    private int cursorIndex;

    /// <summary>
    /// These return whatever CalcStatus stored last. MenTotal is the one exception: it reads
    /// playerData live.
    /// </summary>
    public float AtkTotal { get { return physicalAtk; } }
    public float DefTotal { get { return physicalDef; } }
    public float MagTotal { get { return magicalAtk; } }
    public float MagicalDefTotal { get { return magicalDef; } }
    public float MenTotal { get { return playerData.PlayerMen; } }
    public float EvasionPt { get { return evasionPt; } }
    public float AttackHitRate { get { return attackHitRate; } }

    #endregion

    /// <summary>
    /// Blink targets. MoveCursorParam sets them and AnimationStatusIcon animates them. Only the
    /// currently selected label is stored here, because all labels are reset to the default color
    /// on every cursor move.
    /// </summary>
    private Image imageCurrentStatusIcon = null;
    private Text textCurrentStatus = null;

    [Header("ステータスアイコン点滅速度")]
    [SerializeField]
    private float animationSpeedRate = 1f;
    /// <summary>
    /// Phase of the blink in radians of the sine. It advances only while an icon is set and is
    /// reset to 0 on each cursor move.
    /// </summary>
    private float animationTick;

    [SerializeField]
    private Color colorDefaultStatusLabel = new Color(1f, 1f, 0f, 1f);
    /// <summary>
    /// Parent of the effect icon, captured in Awake. While this object is inactive,
    /// AnimationStatusIcon skips its work.
    /// </summary>
    private GameObject parentObject = null;

    private EquipManager equipManager;
    private CardLevelData cardLevelData;

    /// <summary>
    /// 加護（職業）での物理攻撃力アップ倍率（全てを乗算前提）
    /// </summary>
    private float physicalAtkUpPercentAll;

    /// <summary>
    /// 加護（職業）での物理防御力アップ倍率（全てを乗算前提）
    /// </summary>
    private float physicalDefUpPercentAll;

    /// <summary>
    /// 加護（職業）での魔法攻撃力アップ倍率（全てを乗算前提）
    /// </summary>
    private float magicalAtkUpPercentAll;

    /// <summary>
    /// 加護（職業）での魔法防御力アップ倍率（全てを乗算前提）
    /// </summary>
    private float magicalDefUpPercentAll;

    /// <summary>
    /// GetInstance
    /// </summary>
    /// <returns></returns>
    public static PlayerStatus GetInstance()
    {
        // Looks up the object by name on every call. Returns null if no object named "UIManager"
        // exists, and GetComponent also yields null if that object has no PlayerStatus component.
        GameObject obj = GameObject.Find("UIManager");
        if (obj != null)
        {
            return obj.GetComponent<PlayerStatus>();
        }
        return null;
    }

    // Awake
    void Awake()
    {
        // Fetches the singletons before setting the label texts. The order matters because the
        // rest of the class relies on those references.
        Initialize();
        InitLabel();

        // imageIconEffect must be assigned in the inspector; otherwise this line throws and
        // parentObject stays null, which AnimationStatusIcon dereferences every frame.
        parentObject = imageIconEffect.GetComponent<RectTransform>().parent.gameObject;
    }

    // 初期化
    private void Initialize()
    {
        // Caches the shared singletons. CalcStatus calls this again if equipManager is still null,
        // so the references can be filled lazily when CalcStatus runs before Awake or the managers
        // were missing at that time.
        playerData = PlayerData.GetInstance();
        equipData = EquipData.GetInstance();
        equipManager = EquipManager.GetInstance();
        cardLevelData = CardLevelData.GetInstance();
    }

    void Start()
    {
        // Selects VIT at startup so the blink targets are not null and the highlight matches
        // cursorIndex's initial value of 0.
        MoveCursorParam(0);
    }

    // Update is called once per frame
    void Update()
    {
        // The blink is driven by frame time, so its speed follows animationSpeedRate and not the
        // frame rate.
        AnimationStatusIcon();
    }

    // 現在の状態異常一覧を更新
    private void UpdateBadStatusForDebug()
    {
    }

    /// <summary>
    /// ステータスデータ取得(PlayerDataからGetStatus呼び出し)
    /// </summary>
    /// <param name="isInit">trueの場合初期化として扱う（遷移前に常態異常解除）</param>
    public void GetStatusForDebug(bool isInit = false)
    {
        // When isInit is false, the current condition list is refreshed first. In every case, the
        // flags and counters are then copied from playerData into the inspector-visible debug
        // fields.
        if (isInit == false)
        {
            // 現在の状態異常一覧を反映する
            UpdateBadStatusForDebug();
        }

        isDebugBleed = playerData.IsBleed;
        isDebugParalysis = playerData.IsParalysis;
        isDebugPoision = playerData.IsPoison;
        isDebugStone = playerData.IsStone;
        isDebugCurse = playerData.IsCurse;
        debugStoneCount = playerData.CountStone;
        debugCurseCount = playerData.CountCurse;
    }

    /// <summary>
    /// ステータス計算
    /// </summary>
    public void CalcStatus()
    {
        // バトル中かどうか
        bool isInBattle = BattleEvent.GetInstance().IsInBattle;

        // キャラスキルによる各ブースト値
        float charSkillPhyAtkPercent = 1f;
        float charSkillMagAtkPercent = 1f;
        float charSkillPhyDefPercent = 1f;
        float charSkillMagDefPercent = 1f;
        #region ステータス取得
        // Guards the case where CalcStatus runs before Awake has cached the managers.
        if (equipManager == null)
        {
            Initialize();
        }

        EquipItemInfo weaponSlotItem = equipManager.GetEquipSlotItem(EquipManager.EquipType.Weapon);

        // キャラスキルブースト値取得
        Entity_CharacterData.Param currentChar = playerData.GetCurrentCharacter();
        // The skill record's BoostPercent is a whole-number percent turned into a multiplier. For
        // example, 25 gives 1.25 and 0 gives 1.0 (no change).
        Entity_CharacterSkill.Param charSkillData = CharacterSkill.GetInstance().GetItemData(currentChar.charSkillId);
        float charSkillBoostPercent = 1f + (charSkillData.BoostPercent / 100f);

        // バトル中かつ発動条件を満たしていれば対応する値にキャラスキルブースト値を適用する
        if (IsBoostCharSkill())
        {
            // IsBoostCharSkill does not itself check whether a battle is running; it only tests
            // the HP threshold or the equipped weapon. At most one of the four multipliers is
            // changed. Skill types aimed at other values (such as evasion) leave all four at 1
            // here and are handled in GetEvasionPt.
            switch (charSkillData.UpType)
            {
                case Entity_CharacterSkill.Param.UpValueType.PhysicalAtk:
                    charSkillPhyAtkPercent = charSkillBoostPercent;
                    break;
                case Entity_CharacterSkill.Param.UpValueType.PhysicalDef:
                    charSkillPhyDefPercent = charSkillBoostPercent;
                    break;
                case Entity_CharacterSkill.Param.UpValueType.MagicalAtk:
                    charSkillMagAtkPercent = charSkillBoostPercent;
                    break;
                case Entity_CharacterSkill.Param.UpValueType.MagicalDef:
                    charSkillMagDefPercent = charSkillBoostPercent;
                    break;
            }
        }

        // 各ブースト値
        float atkPercentOthers = isInBattle ? (1f + playerData.SkillUpPercentAtk) : 1f;
        float defPercentOthers = isInBattle ? (1f + playerData.SkillUpPercentDef) : 1f;
        float meanPercentOthers = isInBattle ? (1f + playerData.SkillUpPercentMagic) : 1f;
        float stonePercentOthers = playerData.IsStone ? 1f : 1f;
        // The battle skill rates are fractions added to 1 and used only during battle; a rate of
        // 0.2 gives 1.2. Tiredness multiplies every stat by 0.7, both in and out of battle.
        float tiredPercentOthers = playerData.IsTired() ? 0.7f : 1f;

        // 物理攻撃合計値
        physicalAtkUpPercentAll = atkPercentOthers * stonePercentOthers * tiredPercentOthers * charSkillPhyAtkPercent;

        // Equipment total plus STR, times the combined factor, clamped to 0..maxPhysicalAtk.
        // Example: equipment 100 plus STR 20 = 120; in battle with a rate of 0.2 and tired, the
        // factor is 1.2 × 0.7 = 0.84, so the result is 100.8.
        physicalAtk = equipManager.GetTotalPhysicalAtk() + playerData.PlayerStr;
        physicalAtk *= physicalAtkUpPercentAll;
        physicalAtk = Mathf.Clamp(physicalAtk, 0, maxPhysicalAtk);

        // 枠 物防合計値
        physicalDefUpPercentAll = defPercentOthers * stonePercentOthers * tiredPercentOthers * charSkillPhyDefPercent;

        // Physical defense uses DEX as its base, and magical attack and defense below use INT and
        // Men. Both defenses share defPercentOthers, so the battle defense rate lifts magical
        // defense as well.
        physicalDef = equipManager.GetTotalPhysicalDef() + playerData.PlayerDex;
        physicalDef *= physicalDefUpPercentAll;
        physicalDef = Mathf.Clamp(physicalDef, 0, maxPhysicalDef);

        // 魔攻合計値
        magicalAtkUpPercentAll = meanPercentOthers * stonePercentOthers * tiredPercentOthers * charSkillMagAtkPercent;

        magicalAtk = equipManager.GetTotalMagicalAtk() + playerData.PlayerInt;
        magicalAtk *= magicalAtkUpPercentAll;
        magicalAtk = Mathf.Clamp(magicalAtk, 0, maxMagicalAtk);

        // 魔防合計値
        magicalDefUpPercentAll = defPercentOthers * stonePercentOthers * tiredPercentOthers * charSkillMagDefPercent;

        magicalDef = equipManager.GetTotalMagicalDef() + playerData.PlayerMen;
        magicalDef *= magicalDefUpPercentAll;
        magicalDef = Mathf.Clamp(magicalDef, 0, maxMagicalDef);

        // 回避率
        evasionPt = GetEvasionPt(0, equipManager.GetTotalEquipWeight());

        // 命中率
        attackHitRate = equipManager.GetWeaponHitRate() + (playerData.PlayerDex * 0.5f);
        #endregion

        #region カードの出現割合
        // Example: attack 60 + defense 40 = 100 physical, and 50 + 50 = 100 magical, so totalAll
        // is 200. The physical share is 50% and the magical share is the remaining 50%. The two
        // shares always add up to 100.
        float totalAll = physicalAtk + physicalDef + magicalAtk + magicalDef;
        float totalPhysical = physicalAtk + physicalDef;
        float totalMagical = magicalAtk + magicalDef;

        // 物理カード、魔法カードの出現割合を全体に対しての％計算で出す
        float physicalCardRatio = (totalPhysical / totalAll) * 100f;
        float pageRatioPhysical = 100f - physicalCardRatio;

        // 武器カード、魔法カードそれぞれの出現各レベルでのパーセンテージを取得する
        Entity_CardLevelData.Param weaponCardLevelData = cardLevelData.GetData((int)totalPhysical);
        // Each level row is looked up by the physical or magical total cut to an int, so 100.8
        // looks up row 100.
        Entity_CardLevelData.Param magicalCardLevelData = cardLevelData.GetData((int)totalMagical);

        // 出現割合の再計算
        physicalCardRatioLv1 = physicalCardRatio * (weaponCardLevelData.LV1Percent / 100f);
        // Each share is split across card levels by the row's percentages. With a 50% share and
        // LV1Percent 70, level 1 is 35. The three levels add up to the share only if the row's
        // three percents total 100.
        physicalCardRatioLv2 = physicalCardRatio * (weaponCardLevelData.LV2Percent / 100f);
        physicalCardRatioLv3 = physicalCardRatio * (weaponCardLevelData.LV3Percent / 100f);

        magicalCardRatioLv1 = pageRatioPhysical * (magicalCardLevelData.LV1Percent / 100f);
        magicalCardRatioLv2 = pageRatioPhysical * (magicalCardLevelData.LV2Percent / 100f);
        magicalCardRatioLv3 = pageRatioPhysical * (magicalCardLevelData.LV3Percent / 100f);
        #endregion
    }

    /// <summary>
    /// These six properties expose the last values from CalcStatus. Each is a percentage of all
    /// cards drawn, not of its own physical or magical group.
    /// </summary>
    public float PhysicalCardRatioLv1
    {
        get
        {
            return physicalCardRatioLv1;
        }
    }

    public float PhysicalCardRatioLv2
    {
        get
        {
            return physicalCardRatioLv2;
        }
    }

    public float PhysicalCardRatioLv3
    {
        get
        {
            return physicalCardRatioLv3;
        }
    }

    public float MagicalCardRatioLv1
    {
        get
        {
            return magicalCardRatioLv1;
        }
    }

    public float MagicalCardRatioLv2
    {
        get
        {
            return magicalCardRatioLv2;
        }
    }

    public float MagicalCardRatioLv3
    {
        get
        {
            return magicalCardRatioLv3;
        }
    }

    /// <summary>
    /// キャラスキルによる回避率ブースト値（％表記で返す）
    /// </summary>
    /// <returns></returns>
    private float GetCharBoostAgiRate()
    {
        // Returns a fraction and not a percent, despite the summary. The skill value is divided by
        // 100, so an UpValue of 10 becomes 0.1. The result is 0 unless the skill is active and
        // targets EvasionRate.
        bool ret = false;

        Entity_CharacterSkill.Param charSkill = CharacterSkill.GetInstance().GetItemData(playerData.GetCurrentCharacter().charSkillId);
        ret = IsBoostCharSkill() && charSkill.UpType == Entity_CharacterSkill.Param.UpValueType.EvasionRate;
        // HP-threshold skills take their evasion amount from UpPercent, and all other skill types
        // take it from UpValue.
        float value = (charSkill.Type == Entity_CharacterSkill.Param.SkillType.HPThreshold) ? charSkill.UpPercent : charSkill.UpValue;
        return ret ? (value / 100f) : 0f;
    }

    /// <summary>
    /// equipAgi is passed straight to EquipManager. CalcStatus always passes 0 with the current
    /// total equipment weight.
    /// </summary>
    public float GetEvasionPt(float equipAgi, float totalWeight)
    {
        float charSkillBoostRate = GetCharBoostAgiRate();
        float stonePercentOthers = playerData.IsStone ? 1f : 1f;
        // The battle avoid rate is a fraction like the other skill rates and is ignored outside
        // battle.
        float skillUpPercentAvoidOffingBattle = (BattleEvent.GetInstance().IsInBattle == true) ? playerData.SkillUpPercentAvoid : 0f;

        // The three fractions are summed and then scaled to percent. Example: 0.25 from the
        // equipment rate, 0.1 from the skill and 0.05 from battle give 40. A sum of 0.9 would give
        // 90, which the next line clamps to 80 with the default cap.
        float ret = ((equipManager.GetAttackEvasionRate(totalWeight, equipAgi) * stonePercentOthers) + charSkillBoostRate + skillUpPercentAvoidOffingBattle) * 100;
        ret = Mathf.Clamp(ret, 0, maxEvasionRate);

        return ret;
    }

    // ステータスの表示情報更新
    public void UpdateStatus()
    {
        // Refreshes the cached stats first, so every value written below uses the current
        // equipment, conditions and battle state.
        CalcStatus();

        #region Playerの情報を拾ってくる
        // 月
        string filePath = string.Format("Images/Moon/Moon{0:00}", playerData.GetMoonAge());
        // The moon age is zero-padded to two digits, so age 3 loads "Images/Moon/Moon03".
        imageMoon.sprite = Lib.LoadSprite(filePath);

        // 日/時刻取得
        textDays.text = playerData.GetDay().ToString();
        // Hours and minutes are padded to two digits each, so 9 and 5 show as "09:05".
        textTime.text = string.Format("{0:00}:{1:00}", playerData.GetHour(), playerData.GetMinute());

        textTime.enabled = (dungeonController.IsInDungeon == false);

        // HP/最大HP
        textHp.text = playerData.PlayerHp.ToString();
        textHpMax.text = playerData.PlayerMaxHp.ToString();

        // The gauge fill is the HP fraction; 45 of 90 HP gives 0.5.
        imageHpGauge.fillAmount = ((float)playerData.PlayerHp / (float)playerData.PlayerMaxHp);

        // スタミナ値
        textStamina.gameObject.SetActive(false);

        // コイン/砲弾個数
        textCoinCount.text = playerData.CoinCount.ToString();
        textStoneCount.text = playerData.StoneCount.ToString();

        // キャラ絵
        imageFace.sprite = Lib.LoadSprite(playerData.GetCurrentCharacter().ImagePathFace);

        // キャラ名
        textPlayerName.text = playerData.GetCurrentCharacter().SecondName;

        // キャラ職業
        textPlayerJob.text = playerData.PlayerJob;

        // キャラ説明文
        textPlayerDescription.text = playerData.PlayerDescription;

        textPlayerLv.text = playerData.PlayerLv.ToString();
        // Experience needed for the next level, shown as 0 rather than a negative number once
        // PlayerExp reaches or passes the threshold.
        textToNextLv.text = Mathf.Max(playerData.GetNextExperienceByLevelUp() - playerData.PlayerExp, 0).ToString();
        textGp.text = playerData.PlayerGp.ToString();

        // 疲れ状態表示
        imageTired.gameObject.SetActive(playerData.IsTired());

        Entity_CharacterData.Param currentChar = playerData.GetCurrentCharacter();

        #region stamina 枠 要調整
        // Each stat row shows its current value and, in parentheses, the growth point cost of
        // raising it by one. GetPlusParam turns a cost of 3 into "(3)".
        textStaminaPt.text = playerData.PlayerVit.ToString();
        textStaminaGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.VIT));

        #endregion
        #region strength 枠 要調整
        textStrengthPt.text = playerData.PlayerStr.ToString();
        textStrengthGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.STR));
        #endregion
        #region magic 枠 要調整
        textMagicPt.text = playerData.PlayerInt.ToString();
        textMagicGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.INT));
        #endregion
        #region Agility 枠 要調整
        textAgilityPt.text = playerData.PlayerAgi.ToString();
        textAgilityGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.AGI));
        #endregion

        #region dexterity 枠 要調整
        textDexterityPt.text = playerData.PlayerDex.ToString();
        textDexterityGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.DEX));
        #endregion

        #region Charm 枠 要調整
        textCharmPt.text = playerData.PlayerMen.ToString();
        textCharmGrow.text = GetPlusParam(GetGrowPointParam(PlayerParam.CHM));
        #endregion

        // 装備可能重量
        textAllowableWeightPt.text = GetParamString(playerData.GetAllowableWeight());

        // 物理攻防
        textPhysicalAtkPt.text = GetParamString(physicalAtk);
        // GetParamString rounds to a whole number, so a physical defense of 100.8 is shown as
        // "101".
        textPhysicalDefPt.text = GetParamString(physicalDef);
        // 魔法攻防
        texMagicalAtkPt.text = GetParamString(magicalAtk);
        textMagicalDefPt.text = GetParamString(magicalDef);

        // 回避率
        textEvasionPt.text = GetParamStringPercent(evasionPt);

        // 枠 同等部分の装備各パラメータ表示
        textPhyAtk.text = GetParamString(equipManager.GetTotalPhysicalAtk());
        textPhyDef.text = GetParamString(equipManager.GetTotalPhysicalDef());
        textMagAtk.text = GetParamString(equipManager.GetTotalMagicalAtk());
        textMagDef.text = GetParamString(equipManager.GetTotalMagicalDef());

        // 枠 パラメータに対するブースト状況をアイコンの表示状況変更で表す
        imageUpPhyAtk.enabled = physicalAtkUpPercentAll > 1f;
        // An up arrow shows when the combined factor is above 1 and a down arrow when it is below
        // 1. At exactly 1 neither shows; being tired (0.7) with no other boost shows the down
        // arrow.
        imageUpPhyDef.enabled = physicalDefUpPercentAll > 1f;
        imageUpMagAtk.enabled = magicalAtkUpPercentAll > 1f;
        imageUpMagDef.enabled = magicalDefUpPercentAll > 1f;

        imageDownPhyAtk.enabled = physicalAtkUpPercentAll < 1f;
        imageDownPhyDef.enabled = physicalDefUpPercentAll < 1f;
        imageDownMagAtk.enabled = magicalAtkUpPercentAll < 1f;
        imageDownMagDef.enabled = magicalDefUpPercentAll < 1f;

        // 枠 属性アイコンの表示設定
        EquipItemInfo slopWeapon = equipManager.GetEquipDataSlotItem(EquipManager.EquipType.Weapon);
        // The attribute icon and the boost text are shown only when a weapon is equipped and its
        // attribute is not None. The sprite is replaced only in that case.
        bool canUseAttribute = (slopWeapon != null && slopWeapon.EquipData.Attribute != Define.WeaponAttribute.None);
        if (canUseAttribute)
        {
            imageWeaponAttribute.sprite = EquipWindowController.GetAttributeImage(slopWeapon.EquipData.Attribute);
        }
        imageWeaponAttribute.enabled = canUseAttribute;
        textAttributeBoostAttack.enabled = canUseAttribute;

        // 枠 装備している武器による属性攻撃力ブースト値を出す
        BattleEvent battleEvent = BattleEvent.GetInstance();
        // The weapon's attribute power is computed from the battle's weapon and other plus rates
        // and shown with one decimal place.
        textAttributeBoostAttack.text = GetParamStringPercent(equipManager.GetCurrentAttributePower(battleEvent.AttackWeaponPlusRate, battleEvent.AttackOtherPlusRate));

        // カードの出現率
        textPhysicalCardRatio1.text = GetParamStringWithPercent(physicalCardRatioLv1);
        textPhysicalCardRatio2.text = GetParamStringWithPercent(physicalCardRatioLv2);
        textPhysicalCardRatio3.text = GetParamStringWithPercent(physicalCardRatioLv3);
        textMagicalCardRatio1.text = GetParamStringWithPercent(magicalCardRatioLv1);
        textMagicalCardRatio2.text = GetParamStringWithPercent(magicalCardRatioLv2);
        textMagicalCardRatio3.text = GetParamStringWithPercent(magicalCardRatioLv3);

        // キャラクタースキル
        textUniqueSkillName.text = StringData.Format(Str.CSW_LABEL_SKILL_FMT, CharacterSkill.GetInstance().GetItemData(playerData.GetCurrentCharacter().charSkillId).Desc);

        // バトルステータス更新
        bool isSet;
        // The battle boost rows are updated only during battle. Outside battle their text and icon
        // visibility keep whatever state they last had. The rates are fractions, so 0.2 is shown
        // as "20%", and an icon is hidden when its rate is exactly 0.
        if (BattleEvent.GetInstance().IsInBattle == true)
        {
            isSet = (playerData.SkillUpPercentAtk != 0);
            textBoostAtk.text = GetParamStringWithPercent(playerData.SkillUpPercentAtk * 100);
            imageBoostAtk.gameObject.SetActive(isSet);
            isSet = (playerData.SkillUpPercentMagic != 0);
            textBoostMag.text = GetParamStringWithPercent(playerData.SkillUpPercentMagic * 100);
            imageBoostMag.gameObject.SetActive(isSet);
            isSet = (playerData.SkillUpPercentDef != 0);
            textBoostDef.text = GetParamStringWithPercent(playerData.SkillUpPercentDef * 100);
            imageBoostDef.gameObject.SetActive(isSet);
            isSet = (playerData.SkillUpPercentAvoid != 0);
            textBoostAgi.text = GetParamStringWithPercent(playerData.SkillUpPercentAvoid * 100);
            imageBoostAgi.gameObject.SetActive(isSet);
        }

        // 状態異常アイコン表示
        imageBleed.enabled = playerData.IsBleed;
        // Bleed, poison and paralysis toggle only the Image component, while curse and stone
        // toggle the whole GameObject. The curse and stone counts are written whether or not those
        // icons are visible.
        imagePoison.enabled = playerData.IsPoison;
        imageParalysis.enabled = playerData.IsParalysis;
        imageCurse.gameObject.SetActive(playerData.IsCurse);
        imageStone.gameObject.SetActive(playerData.IsStone);
        textCurseCount.text = playerData.CountCurse.ToString();
        textBadStoneCount.text = playerData.CountStone.ToString();

        #endregion

        #region Buttonの情報(templateには表示されない部分)
        // Brings the R button's enabled state in line with the newly refreshed growth points.
        UpdateEnableButton();
        #endregion

        // The card guard is shown only when a CardManager instance exists.
        CardManager cardManager = CardManager.GetInstance();
        if (cardManager != null)
        {
            cardManager.ShowCardGuard(true, true);
        }

        // 赤ワク＆文字色
        bool isDying = playerData.PlayerHp <= playerData.GetMaxHpPercent(percentDamagedColor);
        // The chained assignment gives all three windows one color and all three texts one color.
        // isDying compares current HP with GetMaxHpPercent(percentDamagedColor).
        imageWindowChangeColor.color = imageBattleWindowChangeColor.color = imageTownWindowChangeColor.color = isDying ? colorWindowDying : Color.white;
        textChangeColor.color = textBattleChangeColor.color = textTownChangeColor.color = isDying ? colorTextDying : Color.white;
    }

    /// <summary>
    /// メッセージに対して追記するのみ
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="boost"></param>
    private string AddBoostString(string msg, string boost)
    {
        // A newline is added only between entries, so "" plus "A" gives "A" and "A" plus "B" gives
        // "A\nB".
        if (msg.Length > 0)
        {
            msg += "\n";
        }
        msg += boost;
        return msg;
    }

    /// <summary>
    /// ボタンの状態更新
    /// </summary>
    private void UpdateEnableButton()
    {
        // The button is enabled only if the player has at least the cost in growth points and the
        // selected stat is below 99.
        PlayerParam param = (PlayerParam)cursorIndex;
        int currentStatus = GetParam(param);

        bool canUp = (playerData.PlayerGp >= GetGrowPointParam(param) && currentStatus < 99);
        Lib.SetButtonEnable(buttonUp, canUp);
    }

    /// <summary>
    /// Wraps the growth cost in parentheses for the Grow text fields.
    /// </summary>
    private string GetPlusParam(int plus)
    {
        return "(" + plus.ToString() + ")";
    }

    /// <summary>
    /// Formats a value with no decimals, rounded; 12.5 becomes "13".
    /// </summary>
    private string GetParamString(float param)
    {
        return string.Format("{0:0}", param);
    }

    /// <summary>
    /// Formats with exactly one decimal and no percent sign; 12.34 gives "12.3". It is static, so
    /// other classes can use the same format.
    /// </summary>
    public static string GetParamStringPercent(float param)
    {
        return string.Format("{0:0.0}", param);
    }

    /// <summary>
    /// Formats a value that is already on the percent scale with no decimals; 35.4 gives "35%".
    /// </summary>
    private string GetParamStringWithPercent(float param)
    {
        return string.Format("{0:0}%", param);
    }


    /// <summary>
    /// Lボタン押下：表示項目切り替え-小
    /// </summary>
    public void OnClickLButton()
    {
        SoundManager.PlayButtonSE();

        // Steps forward through the six parameters and wraps from 5 back to 0, in the enum order
        // VIT, STR, DEX, INT, CHM, AGI.
        cursorIndex++;

        if (cursorIndex >= 6)
        {
            cursorIndex = 0;
        }

        MoveCursorParam(cursorIndex);
        UpdateEnableButton();
    }

    /// <summary>
    /// ステータス欄押下：カーソル移動
    /// </summary>
    public void OnClickStatusArea(int index)
    {
        SoundManager.PlayButtonSE();

        // The index comes from the tapped UI element and is not range-checked here.
        // MoveCursorParam logs an error and does nothing for a value outside 0..5.
        cursorIndex = index;
        MoveCursorParam(cursorIndex);
        UpdateEnableButton();
    }

    /// <summary>
    /// Rボタン押下：パラメータ増加
    /// </summary>
    public void OnClickRButton()
    {
        // Only the growth point balance is checked before spending. A balance below the cost
        // returns without playing a sound or changing anything.
        PlayerParam param = (PlayerParam)cursorIndex;
        int growthPoint = GetGrowPointParam(param);

        if (playerData.PlayerGp < growthPoint)
        {
            return;
        }
        SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush, true);

        // Each case adds 1 to the stat and then deducts that stat's cost. CHM raises the value
        // that is read back as PlayerMen.
        switch (param)
        {
            case PlayerParam.VIT:
                playerData.PlusVit(1);
                playerData.MinusGp(growthPoint);
                break;
            case PlayerParam.STR:
                playerData.PlusStr(1);
                playerData.MinusGp(growthPoint);
                break;
            case PlayerParam.INT:
                playerData.PlusInt(1);
                playerData.MinusGp(growthPoint);
                break;
            case PlayerParam.AGI:
                playerData.PlusAgi(1);
                playerData.MinusGp(growthPoint);
                break;
            case PlayerParam.DEX:
                playerData.PlusDex(1);
                playerData.MinusGp(growthPoint);
                break;
            case PlayerParam.CHM:
                playerData.PlusChm(1);
                playerData.MinusGp(growthPoint);
                break;
            default:
                break;
        }
        // Persists the change and then refreshes the whole display, which also updates the costs
        // and the R button state.
        playerData.Save(false);
        UpdateStatus();
    }

    /// <summary>
    /// 指定のPlayerParamにカーソル移動
    /// </summary>
    /// <param name="index">カーソル位置（範囲外の場合はエラーログを出して何もしない）</param>
    private void MoveCursorParam(int index)
    {
        // Both arrays follow PlayerParam's order (VIT, STR, DEX, INT, CHM, AGI), so index n picks
        // the icon and label of the same stat.
        Image[] iconImages = new Image[] { imageVit, imageStr, imageDex, imageInt, imageMen, imageAgi };
        Text[] labelTexts = new Text[] { textLabelVitality, textLabelStrength, textLabelDexterity, textLabelMagic, textLabelCharm, textLabelAgility };
        // Rejects any index outside 0..5, leaving the previous highlight in place.
        if ((index < 0) || (index >= iconImages.Length))
        {
            Debug.LogError("MoveCursorParam: invalid index = " + index);
            return;
        }

        // アイコンの色を初期化（白に戻す）
        foreach (Image iconImage in iconImages)
        {
            iconImage.color = Color.white;
        }
        // カーソルパラメータラベルの初期色を設定
        foreach (Text labelText in labelTexts)
        {
            labelText.color = colorDefaultStatusLabel;
        }

        // Starts a new blink cycle. At tick 0 AnimationStatusIcon computes full brightness.
        animationTick = 0;

        // The effect icon is moved over the selected stat's icon and starts out black. The next
        // Update then sets its color from the animation.
        imageIconEffect.color = Color.black;
        imageIconEffect.transform.localPosition = iconImages[index].transform.localPosition;

        // The icon target is always the shared effect icon, not the stat's own icon, which was
        // reset to white above.
        imageCurrentStatusIcon = imageIconEffect;
        textCurrentStatus = labelTexts[index];
    }

    /// <summary>
    /// Reads the current character's growth cost for the given parameter; CHM maps to growMEN. Any
    /// value outside the six cases returns 0.
    /// </summary>
    private int GetGrowPointParam(PlayerParam param)
    {
        int returnValue = 0;
        Entity_CharacterData.Param currentChar = playerData.GetCurrentCharacter();

        switch (param)
        {
            case PlayerParam.VIT:
                returnValue = currentChar.growVIT;
                break;
            case PlayerParam.STR:
                returnValue = currentChar.growSTR;
                break;
            case PlayerParam.INT:
                returnValue = currentChar.growINT;
                break;
            case PlayerParam.AGI:
                returnValue = currentChar.growAGI;
                break;
            case PlayerParam.DEX:
                returnValue = currentChar.growDEX;
                break;
            case PlayerParam.CHM:
                returnValue = currentChar.growMEN;
                break;
            default:
                break;
        }
        return returnValue;
    }

    /// <summary>
    /// Returns the player's current value for the parameter, with CHM mapped to PlayerMen. Any
    /// value outside the six cases returns 0.
    /// </summary>
    private int GetParam(PlayerParam param)
    {
        int returnValue = 0;
        Entity_CharacterData.Param currentChar = playerData.GetCurrentCharacter();

        switch (param)
        {
            case PlayerParam.VIT:
                returnValue = playerData.PlayerVit;
                break;
            case PlayerParam.STR:
                returnValue = playerData.PlayerStr;
                break;
            case PlayerParam.INT:
                returnValue = playerData.PlayerInt;
                break;
            case PlayerParam.AGI:
                returnValue = playerData.PlayerAgi;
                break;
            case PlayerParam.DEX:
                returnValue = playerData.PlayerDex;
                break;
            case PlayerParam.CHM:
                returnValue = playerData.PlayerMen;
                break;
            default:
                break;
        }
        return returnValue;
    }

    /// <summary>
    /// 固定部分のテキスト
    /// </summary>
    private void InitLabel()
    {
        // Sets the fixed label texts once from string IDs during Awake. UpdateStatus never writes
        // these labels.
        StringData.SetText(textLabelToNextLv, Str.PS_LBL_EXP_TO_NEXT_LV);
        StringData.SetText(textLabelGrowthPoint, Str.PS_LBL_GROW_POINT);
        StringData.SetText(textLabelAllowableWeight, Str.PS_LBL_ALLOWAVBLE_WEIGHT);
        StringData.SetText(textLabelPhysicalAtk, Str.PS_LBL_PHYSICAL_ATK);
        StringData.SetText(textLabelPhysicalDef, Str.PS_LBL_PHYSICAL_DEF);
        StringData.SetText(textLabelMagicAtk, Str.PS_LBL_MAGIC_ATK);
        StringData.SetText(textLabelMagicDef, Str.PS_LBLMAGIC_DEF);
        StringData.SetText(textLabelEvasionRate, Str.PS_LBL_EVASION_RATE);
        StringData.SetText(textLabelVitality, Str.PS_LBL_VIT);
        StringData.SetText(textLabelStrength, Str.PS_LBL_STR);
        StringData.SetText(textLabelMagic, Str.PS_LBL_INT);
        StringData.SetText(textLabelAgility, Str.PS_LBL_AGI);
        StringData.SetText(textLabelDexterity, Str.PS_LBL_DEX);
        StringData.SetText(textLabelCharm, Str.PS_LBL_CHA);
        StringData.SetText(textLabelPhysicalSkill, Str.PS_LBL_PHYSICAL_SKILL);
        StringData.SetText(textLabelMagicalSkill, Str.PS_LBL_MAGICAL_SKILL);
        StringData.SetText(textLabelButtnL, Str.PS_LBL_SELECT_PARAM);
        StringData.SetText(textLabelButtnR, Str.PS_LBL_UP_PARAM);
        // カード出現割合
        StringData.SetText(textTitleCardRatio, Str.PS_TITLE_CARD_RATIO);
        StringData.SetText(textPhysicalCardRatio, Str.PS_LBL_PHYSICAL_CARD);
        StringData.SetText(textMagicalCardRatio, Str.PS_LBL_MAGICAL_CARD);
        StringData.SetText(textUniqueSkillLabel, Str.PS_LBL_UNIQUE_SKILL);
    }

    private void AnimationStatusIcon()
    {
        // No work is done while the status panel's parent is inactive, so the phase does not
        // advance while the panel is hidden.
        if (parentObject.activeSelf == false)
        {
            return;
        }

        // Brightness is 1 − |sin(tick)|, which falls from 1 at tick 0 to 0 at π/2 and rises back
        // to 1 at π. With animationSpeedRate 1, one full pulse takes about 3.14 seconds.
        float currentAlpha = 1f - Mathf.Abs(Mathf.Sin(animationTick));

        if (imageCurrentStatusIcon != null)
        {
            Color iconColor = imageCurrentStatusIcon.color;
            iconColor.r = iconColor.g = currentAlpha;
            iconColor.b = 0f;
            iconColor.a = 1f;
            imageCurrentStatusIcon.color = iconColor;

            // The icon's red and green follow the brightness and blue is 0, so the icon pulses
            // between yellow and black. The tick advances only while an icon is set.
            animationTick += Time.deltaTime * animationSpeedRate;
        }

        if (textCurrentStatus != null)
        {
            Color textColor = textCurrentStatus.color;
            // The selected label's alpha is mapped from 0..1 to 0.5..1, so it dims to half and
            // never disappears. Its RGB stays at the default label color.
            textColor.a = (currentAlpha / 2f) + 0.5f;
            textCurrentStatus.color = textColor;
        }
    }

    // 装備変更に伴う各パラメータ変更
    public void ChangeParamByEquip()
    {
        // Recomputes and redraws everything, since any equipment change feeds into most of the
        // derived stats.
        UpdateStatus();
    }

    public int MaxStamina
    {
        get
        {
            // Stamina is 100 per VIT point, capped at 9999; VIT 50 gives 5000 and VIT 120 gives
            // 9999.
            return Mathf.Clamp(playerData.PlayerVit * 100, 0, 9999);
        }
    }
    public float Stamina
    {
        get
        {
            // Returns the maximum value, so Stamina and MaxStamina always match.
            return MaxStamina;
        }
    }

    /// <summary>
    /// キャラクター固有スキルが発動状態かどうかを返す
    /// </summary>
    /// <returns></returns>
    public bool IsBoostCharSkill()
    {
        // Reads the skill record for the current character each time it is called, so the result
        // follows equipment and HP changes at once.
        EquipItemInfo slotWeapon = equipManager.GetEquipSlotItem(EquipManager.EquipType.Weapon);
        Entity_CharacterData.Param currentChar = playerData.GetCurrentCharacter();
        Entity_CharacterSkill.Param currentCharSkill = CharacterSkill.GetInstance().GetItemData(currentChar.charSkillId);

        bool ret = false;
        // Only two skill types can be active. Any other type returns false.
        switch (currentCharSkill.Type)
        {
            case Entity_CharacterSkill.Param.SkillType.HPThreshold:
                {
                    // HP-threshold skills are active while current HP is at or below the value
                    // GetMaxHpPercent returns for the skill's HPPercent.
                    ret = (playerData.PlayerHp <= playerData.GetMaxHpPercent(currentCharSkill.HPPercent));
                    break;
                }
            case Entity_CharacterSkill.Param.SkillType.AttackBoostByWeapon:
                {
                    // 武器依存のスキルであり、参照の武器データがとれてない場合はスルー
                    if (slotWeapon == null)
                    {
                        break;
                    }
                    // A skill tied to Wand is satisfied by any magical weapon. Every other weapon
                    // type must equal the equipped weapon's type exactly, and with no weapon
                    // equipped the skill stays off.
                    if (currentCharSkill.WeaponType == Entity_EquipData.Param.Type.Wand)
                    {
                        ret = (slotWeapon.EquipData.IsMagicalWeapon());
                    }
                    else
                    {
                        ret = (currentCharSkill.WeaponType == slotWeapon.EquipData.GetEquipType());
                    }
                    break;
                }
        }

        // The result is the same in and out of battle. Callers such as CalcStatus and
        // GetCharBoostAgiRate apply it without any battle check of their own.
        return ret;
    }
}
