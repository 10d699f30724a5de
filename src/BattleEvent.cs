/*
 * Runs a turn-based card battle against up to three monsters inside a dungeon. BattleEventRaise
 * fills pooled UI slots with monster copies, shows them and decides who acts first. Control then
 * cycles through AddTurn, AddTurnAfter, EnemyAttack and the player-turn message until the player
 * dies, every monster is dead or gone, or the player escapes. Shared fields hold the battle state:
 * the enemy list, pooled exp and gold, killed ids and pending boss scenario labels. Save writes
 * that state after most steps, so Load can rebuild the screen and resume through a scenario or
 * AddTurnAfter. Input stays blocked with DisableInput while timed messages and animations play,
 * and the player-turn step opens it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using PreviewLabs;

/// <summary>
/// GetInstance finds this component by looking up a GameObject named "BattleEvent", so the object
/// carrying it must keep that name.
/// </summary>
public class BattleEvent : MonoBehaviour {

    [HeaderAttribute("デバッグ用：出現モンスター数を以下の数値に固定化（0は通常通り）")]
    [SerializeField]private int DebugMonsterNum;
    [SerializeField]
    private GameObject InputDisablePanel;
    [SerializeField]
    public GameObject SkillWindow;
    [SerializeField]
    public Text SkillMainText;

    [SerializeField]
    public float intervalPlayerAttackPre;
    [SerializeField]
    public float intervalPlayerAttackAfter;
    [SerializeField]
    public float skillIntervalMsg;
    [HeaderAttribute("モンスターの先制攻撃確率（int）")]
    [SerializeField] int MonsterFirstStrikePercent = 15;
    [SerializeField] float intervalEnemyAttackPre = 1.5f;
    [SerializeField] float intervalEnemyAttackAfter = 2.0f;
    [SerializeField] float intervalItemUse = 1.5f;
    [SerializeField] public float intervalDeadByBadStatus = 2.5f;
    [SerializeField] Color colorStatusUp = Color.yellow;
    [SerializeField] float intervalPlayerTurnMsg = 1.5f;
    [SerializeField] float intervalBattleStartWait = 2.0f;
    [SerializeField] Color colorSkill = Color.yellow;
    [SerializeField] Color colorDamageBadStatus = Color.red;
    [SerializeField] Color colorTurn = Color.yellow;
    [SerializeField] Color colorTurnPlus = Color.red;
    [SerializeField] Color colorDamageFlash;
    [SerializeField] float intervalMonsterDamage = 1.0f;

    [HeaderAttribute("攻撃時、属性によって加味される武器やアイテムの攻撃倍率")]
    [SerializeField] public float AttackWeaponPlusRate = 1.3f;
    [HeaderAttribute("攻撃時、属性によって加味されるその他の装備の攻撃倍率")]
    [SerializeField] public float AttackOtherPlusRate = 0.3f;
    [HeaderAttribute("～を倒した、経験値とゴールドを手に入れたの表示時間")]
    [SerializeField] float intervalBattleAfterMsg = 2.5f;
    [HeaderAttribute("その後のレベルアップや呪い解除等のメッセージ表示時間")]
    [SerializeField] float intervalBattleAfterMsgPlus = 1.5f;
    /// <summary>
    /// The three fixed UI slots built in Awake. AddMonster hands them out in order, so slot i
    /// always drives the i-th image, name, HP bar and number texts, and a battle can hold at most
    /// three monsters.
    /// </summary>
    List<MonsterInfo> listMonsterInfoOrg = new List<MonsterInfo>();
    List<MonsterInfo> listRemoveMonsterInfo = new List<MonsterInfo>();
    /// <summary>
    /// Monsters of the current battle in slot order. An index here is the enemy index that card
    /// targeting, GetMonsterInfo and the Save keys use. Dead monsters stay in the list; only a
    /// monster that escapes in EnemyAttack is removed, and ShowEnemy and Load clear it.
    /// </summary>
    List<MonsterInfo> listMonsterInfo = new List<MonsterInfo>();
    /// <summary>
    /// Table ids of monsters killed in this battle. BattleWin hands them to QuestManager, Save
    /// persists them, and DoBattleEndWork clears them.
    /// </summary>
    List<int> listDestroyedMonsterId = new List<int>();

    [SerializeField]
    private GameObject panelMonster;
    [SerializeField]
    private GameObject panelDark;
    [SerializeField]
    private Image imageMonster1;
    [SerializeField]
    private Image imageMonster2;
    [SerializeField]
    private Image imageMonster3;
    [SerializeField]
    private Text textMonster1;
    [SerializeField]
    private Text textMonster2;
    [SerializeField]
    private Text textMonster3;
    [SerializeField]
    private Image imageMonster1HpBar;
    [SerializeField]
    private Image imageMonster2HpBar;
    [SerializeField]
    private Image imageMonster3HpBar;
    [SerializeField]
    private Text textMonsterMiss1;
    [SerializeField]
    private Text textMonsterMiss2;
    [SerializeField]
    private Text textMonsterMiss3;
    [SerializeField]
    private Text textMonsterDamage1;
    [SerializeField]
    private Text textMonsterDamage2;
    [SerializeField]
    private Text textMonsterDamage3;
    [SerializeField]
    private Text textMonsterRecovery1;
    [SerializeField]
    private Text textMonsterRecovery2;
    [SerializeField]
    private Text textMonsterRecovery3;
    [SerializeField]
    private int countDamageFlash = 10;
    [SerializeField]
    private float intervalDamageFlash = 1.0f;
    [SerializeField]
    private Color colorHealFlash = Color.green;
    [SerializeField]
    private Color colorGuadAnimation = Color.yellow;
    [SerializeField]
    private float intervalAfterFlashMessage = 1.0f;
    [SerializeField]
    private Color colorBindingFlash = Color.white;
    [SerializeField]
    private Color colorEscapeFlash = Color.gray;
    [SerializeField]
    private Button buttonTop;
    [SerializeField]
    private Text textButtonTop;
    [SerializeField]
    private Button buttonBottom;
    [SerializeField]
    private Text textButtonBottom;
    [SerializeField]
    private GameObject panelParalysisDisable;
    [SerializeField]
    private Text textMessage;
    [SerializeField]
    private CardManager cardManager;
    [SerializeField]
    private DungeonController dungeonController;
    [SerializeField]
    private TreasureEvent treasureEvent;
    [SerializeField]
    private GameOverWindowController gameOverWindowController;
    [SerializeField]
    private TutorialController tutorialController;
    [SerializeField]
    private HeatGaugeManager heatGaugeManager;
    [SerializeField]
    private Button buttonEscape;

    public enum EnemyType
    {
        Normal,
        Rare,
        Cross,
        Cemetary,
        Boss,
        Goddess,
        Mimic,
        Tutorial
    }

    public EnemyType _enemyType;
    MonsterDataTable monsterDataTable;
    Entity_DungeonEvent.Param dungeonEvent;

    public List<MonsterInfo> ListMonsterInfo { get { return listMonsterInfo; } }

    /// <summary>
    /// Set by DestroyedMonster for both kills and escapes. The win message names this monster and
    /// the treasure drop is taken from its data, so it must be non-null by the time BattleWin runs.
    /// </summary>
    MonsterInfo lastDeadMonsterInfo;

    /// <summary>
    /// Y position captured in Awake from the first miss text. Every damage, miss and heal number
    /// starts its bounce from this height, whatever slot it is in.
    /// </summary>
    float damageNumberStartPosY;
    /// <summary>
    /// Exp and gold pooled from each kill by DestroyedMonster. BattleWin pays them out (doubled
    /// under growth boost) and zeroes them, and they are saved so a reload mid-battle keeps the
    /// pool.
    /// </summary>
    int getExp;
    int getGold;
    const int MaxSkillDisableTurn = 5;
    int SkillDisableTurn { get; set; }
    public int SkillOldType;

    public bool IsSkillDisable
    {
        get{ return false; }
    }

    public bool IsInBattle { get; set; }

    /// <summary>
    /// When true, the next player-turn message skips poison, bleed, stone and curse processing once
    /// and then clears the flag. BattleEventRaise and Load set it so entering or resuming a battle
    /// does not tick bad statuses immediately.
    /// </summary>
    bool isFirstBadStatusSkip;

    /// <summary>
    /// Set by EnemyAttackToPlayer and EnemySpecialAttackToPlayer when the player dodges.
    /// EnemyAttack clears it before each action and then reads it to choose the dodge sound and to
    /// skip status infliction.
    /// </summary>
    bool isAvoidEnemyAttack;

    void ResetFirstBadStatusSkipFlag()
    {
        isFirstBadStatusSkip = true;
    }
    
    /// <summary>
    /// Pairs one slot's UI widgets with the runtime data of the monster occupying it. data is null
    /// from Awake until AddMonster assigns a copy of a table entry.
    /// </summary>
    public class MonsterInfo
    {
        public Entity_MonsterData.Param data;
        public Image image;     //  モンスターの画像
        public Text text;      //  名前
        public Image imageHpBar;    //  HPバーのイメージ
        public Text textMiss;   //  回避が発動した時
        public Text textDamage;     //  ダメージを受けた時　、表示は赤
        public Text textRecovery;     //  回復した時　、表示は緑
        public GameObject imageObjectDefDown;
        public Text textDefDownPercent;
        
        public MonsterInfo(Entity_MonsterData.Param data, Image image, Text text, Image imageHpBar, Text textDamage, Text textMiss, Text textRecovery)
        {
            this.data = data;
            this.image = image;
            this.text = text;
            this.imageHpBar = imageHpBar;
            this.textDamage = textDamage;
            this.textMiss = textMiss;
            this.textRecovery = textRecovery;
            // The monster image's first child is taken as the defence-down badge, with the
            // percentage Text somewhere beneath it. A slot image without a child makes GetChild
            // throw during Awake.
            imageObjectDefDown = image.gameObject.transform.GetChild (0).gameObject;
            textDefDownPercent = imageObjectDefDown.transform.GetComponentInChildren<Text>();
        }

        /// <summary>
        /// Hides the slot's image, name and all three number texts. The HP bar is left as is, and
        /// AddMonster re-enables image and bar when the slot is reused.
        /// </summary>
        public void Reset()
        {
            image.gameObject.SetActive(false);
            text.gameObject.SetActive(false);
            textDamage.enabled = false;
            textMiss.enabled = false;
            textRecovery.enabled = false;
        }
    }

    PlayerData playerData;
    SoundManager soundManager;
    PlayerStatus playerStatus;

    string labelStart;
    string labelEnd;

    const string KEY_IS_IN_BATTLE = "";
    const string KEY_SKILL_DISABLE_TURN = "Battle.SkillDisableTurn";
    const string KEY_SKILL_OLD_TYPE = "Battle.SkillOldType";
    const string KEY_ENEMY_TYPE = "Battle.EnemyType";
    const string KEY_LAST_ENEMY_INDEX = "Battle.LastEnemyIndex";
    const string KEY_MONSTERNAME = "Battle.MonsterName";		//	モンスターの名前
	const string KEY_IMAGENAME = "Battle.Imagename";			//	モンスター画像N
	const string KEY_MONSTERATT = "Battle.MonsterAtt";			//	属性
	const string KEY_MONSTERATE = "Battle.Monsterate";			//	会心の一撃に必要なターン数
	const string KEY_TURN = "Battle.Turn";						//	モンスターのターン
	const string KEY_MONSTERHP = "Battle.Monsterhp";			//	HP
	const string KEY_MONSTERMAXHP = "Battle.Monstermaxhp";			//	max HP
	const string KEY_MONSTERATK = "Battle.Monsteratk";			//	モンスターの攻撃
	const string KEY_MONSTERDEF = "Battle.Monsterdef";			//	モンスターの防御
	const string KEY_MONSTERMAG = "Battle.Monstermag";			//	モンスターの魔力
	const string KEY_MONSTERAGI = "Battle.Monsteragi";			//	モンスターの素早さ
	const string KEY_ACTRATE01 = "Battle.ActRate01";			//	モンスターの行動率(逃走)
	const string KEY_ACTRATE02 = "Battle.ActRate02";			//	モンスターの行動率(通常攻撃)
	const string KEY_ACTRATE03 = "Battle.ActRate03";			//	モンスターの行動率(魔法攻撃)
	const string KEY_ACTRATE04 = "Battle.ActRate04";			//	モンスターの行動率(回復)
	const string KEY_ACTRATE05 = "Battle.ActRate05";			//	モンスターの行動率(毒)
	const string KEY_ACTRATE06 = "Battle.ActRate06";			//	モンスターの行動率(麻痺)
	const string KEY_ACTRATE07 = "Battle.ActRate07";			//	モンスターの行動率(石)
	const string KEY_ACTRATE08 = "Battle.ActRate08";			//	モンスターの行動率(出血)
	const string KEY_ACTRATE09 = "Battle.ActRate09";			//	モンスターの行動率(呪い)
	const string KEY_ACTRATE10 = "Battle.ActRate10";			//	モンスターの行動率(Lvダウン)
	const string KEY_MONSTERGOLD = "Battle.Monstergold";		//	モンスターのゴールド
	const string KEY_MONSTEREXP = "Battle.Monsterexp";			//	モンスターの経験値
	const string KEY_MONSTERDROP = "Battle.Monsterdrop";		//	モンスターの落とすリソースのID
	const string KEY_DROPRATE = "Battle.Droprate";				//	モンスターの落とす確率
    const string KEY_DROPITEMRANDOMPERCENT = "Battle.DropItemRandomPercent";//  アイテムのドロップ率乱数幅
    const string KEY_ORGMONSTERDATAID = "Battle.orgMonsterDataId";//  モンスターテーブルのID
    const string KEY_DOWNDEFPERCENT = "Battle.DownDefPercent";//  モンスターの防御の減少率
 
	const string KEY_TURNCOUNT = "Battle.TurnCount";						//	受付回数
	const string KEY_TURNPLUS = "Battle.TurnPlus";						//	受付回数増減
	const string KEY_TURNCOUNTMAX = "Battle.TurnCountMax";						//	受付可能最大回数
    const string KEY_MONSTER_COUNT = "Battle.MonsterCount";//  戦っているモンスターの数

    const string KEY_GET_GOLD = "Battle.GetGold";
    const string KEY_GET_EXP = "Battle.GetExp";
    const string KEY_LIST_DESTROYED_MONSTER_ID = "Battle.listDestroyedMonsterId";

    const string KEY_LABEL_START = "Battle.labelStart";
    const string KEY_LABEL_END = "Battle.labelEnd";

    /// <summary>
    /// Returns null when no object of that name exists in the loaded scene, so callers outside
    /// battle must check the result.
    /// </summary>
    public static BattleEvent GetInstance()
    {
        GameObject gameObject = GameObject.Find("BattleEvent");
        if( gameObject != null ){
            return gameObject.GetComponent<BattleEvent>();
        }
        return null;
    }

    public DungeonController GetDungeonController()
    {
        return dungeonController;
    }

    /// <summary>
    /// Caches the singletons and builds the three slot wrappers with null data. Every other method
    /// assumes these exist, so nothing that touches the slots may run before Awake.
    /// </summary>
    void Awake()
    {
        playerData = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        monsterDataTable = MonsterDataTable.GetInstance ();
        playerStatus = PlayerStatus.GetInstance();
        listMonsterInfoOrg.Add(new MonsterInfo(null,imageMonster1,textMonster1,imageMonster1HpBar,textMonsterDamage1,textMonsterMiss1,textMonsterRecovery1));
        listMonsterInfoOrg.Add(new MonsterInfo(null,imageMonster2,textMonster2,imageMonster2HpBar,textMonsterDamage2,textMonsterMiss2,textMonsterRecovery2));
        listMonsterInfoOrg.Add(new MonsterInfo(null,imageMonster3,textMonster3,imageMonster3HpBar,textMonsterDamage3,textMonsterMiss3,textMonsterRecovery3));
        // The first miss text's anchored Y is reused as the baseline for all slots, which assumes
        // the three slots' number texts share one start height.
        damageNumberStartPosY = textMonsterMiss1.GetComponent<RectTransform> ().anchoredPosition.y;
    }

	// Use this for initialization
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
      
    }

    /// <summary>
    /// Advances the turn counter of every listed monster, dead ones included, through the data's
    /// own AddTurn.
    /// </summary>
    public void AddMonsterTurn()
    {
        foreach (MonsterInfo info in listMonsterInfo)
        {
            info.data.AddTurn();
        }
    }

    public void AddTurn(int turn=1)
    {
        StartCoroutine(AddTurnStart(turn));
    }

    /// <summary>
    /// Applies one player action's worth of time in a fixed order: monster counters first, then the
    /// player's turn, tiredness and skill timers, then each monster's skill timers. The heat gauge
    /// is decremented last, and only after any heat-end message has had its wait is the status
    /// recalculated and the next actor chosen. The turn argument is accepted but not read here.
    /// </summary>
    IEnumerator AddTurnStart(int turn)
    {
        DisableInput(true);
        AddMonsterTurn();
        UpdateMonsterInfo();
        playerData.AddTurn();
        playerData.AddTired(1);
        playerData.UpdateSkillParamByTurn();
        foreach (MonsterInfo info in listMonsterInfo)
        {
            info.data.UpdateSkillParamByTurn();
        }                
        
        // MinusGauge returning true is taken as the heat mode having just ended, which gets its
        // own message and a pause of intervalBattleAfterMsg before play continues.
        if (heatGaugeManager.MinusGauge())
        {
            ShowHeatEnd();
            yield return new WaitForSeconds(intervalBattleAfterMsg);
        }

        playerStatus.UpdateStatus();
        AddTurnAfter();
    }

    /// <summary>
    /// Builds one bad-status damage line and applies the damage to the player. An empty msg selects
    /// the first-line format; a non-empty one selects the follow-up format. Either way the new line
    /// is appended with Lib.AddNewLineText, so poison and bleed in the same turn come out as two
    /// lines.
    /// </summary>
    string AddDamageMessage(string msg,string because,int damage)
    {
        string msgFormat = "";
        if(msg == "")
        {
            msgFormat = StringData.Get(Str.BE_FMT_BAD_STATUS_DAMAGE);
        }
        else
        {
            msgFormat = StringData.Get(Str.BE_FMT_BAD_STASUS_DAMAGE_PLUS);
        }
        string msg1 = string.Format (msgFormat,playerData.PlayerName,because,damage);
        msg = Lib.AddNewLineText(msg, msg1);
        playerData.AddDamage (damage);
        return msg;
    }

    /// <summary>
    /// Chooses what happens after any action, checked in this order: the tutorial takes over
    /// completely, then player death, then all monsters dead (win), then any monster whose turn is
    /// up, and otherwise a new player turn. Player death is tested first, so a turn that kills both
    /// sides ends in game over.
    /// </summary>
    void AddTurnAfter()
    {
        cardManager.SetEnableCard (false);
		if ( IsInTutorial () ) {
			TutorialPlay ();
		} else {
			if (playerData.IsDead ()) {
				GameOver ();
			} else if (IsDeadAllMonsters ()) {
				dungeonController.DestroyedMonster ();
                // A boss win marks the dungeon cleared before any end scenario or reward message
                // runs.
                if (IsBossBattle())
                {
                    DungeonManager.GetInstance().AddClearedDungeon(dungeonController.DungeonData.Id);
                }
                // A boss with an end scenario label plays the victory jingle and waits 2 seconds
                // before the scenario. BattleWin then runs from the scenario's completion callback
                // instead of immediately.
                if (IsBossBattle() && dungeonEvent.BossScenarioLabelEnd.Length > 0)
                {
                    DisableInput(true);
                    soundManager.StopBGM();
                    soundManager.PlayLoopSE(SoundManager.SE.WinBattle, 1);
                    UIManager.GetInstance().DelayFunc(2.0f, () => {
                        StartBattleEndScenario();
                        });
                }
                else
                {
				    StartCoroutine (BattleWin ());
                }
			} else if (IsMonsterTurn ()) {
                DisableInput(true);
                StartCoroutine (EnemyAttack ());
			} else {
                StartPlayerTurn(intervalPlayerTurnMsg);
			}
		}
    }

    /// <summary>
    /// labelEnd is stored and saved before the scenario starts, so a reload during the scenario
    /// makes Load replay it. The callback clears the label before BattleWin, so a save during the
    /// win sequence does not replay it again.
    /// </summary>
    void StartBattleEndScenario()
    {
        soundManager.StopBGM();
        labelEnd = dungeonEvent.BossScenarioLabelEnd;
        Save();   
        SetMessage("", false);
        dungeonController.GetDungeonScenarioManager().StartScenario(labelEnd,()=>{
            labelEnd = "";
            StartCoroutine(BattleWin());
        });

    }

    public void EnableInput()
    {
        DisableInput(false);
    }

    public void SetMessage(string text, bool isEffect = true)
    {
        dungeonController.TownManager.SetMessage(textMessage, text, isEffect);
    }

    /// <summary>
    /// Random.Range with int bounds returns 0 to 99, so percent 15 hits 15 times in 100, percent 0
    /// never hits and 100 or more always hits.
    /// </summary>
    bool isHitPercent(int percent)
    {
        return UnityEngine.Random.Range(0, 100) < percent;
    }

    public void StartPlayerDamageAnimation()
    {
        StartCoroutine(PlayerDamageAnimation(colorDamageFlash));
    }

    /// <summary>
    /// Returns the flash duration plus the after-flash pause, so a caller can wait exactly until
    /// its next message should appear.
    /// </summary>
    public float StartPlayerHealAnimation()
    {
        StartCoroutine(PlayerDamageAnimation(colorHealFlash));
        return intervalDamageFlash+ intervalAfterFlashMessage;
    }

    public float StartPlayerGuardAnimation()
    {
        StartCoroutine(PlayerDamageAnimation(colorGuadAnimation));
        return intervalDamageFlash + intervalAfterFlashMessage;
    }

    public void PlayerDamageAnimationStart(Color color)
    {
        StartCoroutine(PlayerDamageAnimation(color));
    }

    /// <summary>
    /// Blinks the input-blocking panel between the colour and clear countDamageFlash times over
    /// intervalDamageFlash seconds. With the defaults 10 and 1.0 that is 20 steps of 0.05 s. With
    /// flashing turned off in settings, the same time still passes without colour changes, and the
    /// panel always ends clear.
    /// </summary>
    IEnumerator PlayerDamageAnimation(Color color)
    {
        bool isEnable = SettingData.IsEnableFlash();
        int count = countDamageFlash * 2; 
        float interval = intervalDamageFlash / count;
        Image image = InputDisablePanel.GetComponent<Image>();
        for ( int i = 0; i < count;i++ )
        {
            if(isEnable){
                image.color = (i % 2 == 0 ? color : Color.clear);
            }
            yield return new WaitForSeconds(interval);
        }
        image.color = Color.clear;
    }

    public void SkillCheck()
    {
    }

    /// <summary>
    /// Entry point for a new battle. It drops leftovers of the previous battle (last dead monster,
    /// scenario labels, pooled rewards, killed ids) before ShowEnemy builds the new lineup.
    /// dungeonEvent may be null, as in the tutorial, and is only read by the code paths it is
    /// needed for.
    /// </summary>
    public void BattleEventRaise(Entity_DungeonEvent.Param dungeonEvent, EnemyType enemyType, bool isFirstStrike = false)
	{
        this.dungeonEvent = dungeonEvent;
		_enemyType = enemyType;
        lastDeadMonsterInfo = null;
        labelStart = labelEnd = "";
        getGold = getExp = 0;
        listDestroyedMonsterId.Clear();
        SetMessage("", false);
        ResetFirstBadStatusSkipFlag();
        // The heat gauge is initialised and saved right away so a reload inside the new battle
        // never sees the previous battle's gauge.
        heatGaugeManager.InitGauge(true);
        heatGaugeManager.Save();
		ShowEnemy(enemyType, isFirstStrike);
	}

    Entity_MonsterData.Param GetMonster(int monsterId)
    {
      return MonsterDataTable.GetInstance().GetItemData(monsterId);
    }

    Entity_MonsterData.Param AddMonster(int monsterId)
    {
        Entity_MonsterData.Param data = GetMonster(monsterId);
        return AddMonster(data);
    }

    /// <summary>
    /// Puts a copy of the table entry into the next free pooled slot and makes its image, HP bar
    /// and name visible. The copy lets HP, stats and turn counters change without touching the
    /// shared table. Precondition: fewer than three monsters are listed, or indexing
    /// listMonsterInfoOrg fails.
    /// </summary>
    Entity_MonsterData.Param AddMonster(Entity_MonsterData.Param data)
    {
        Entity_MonsterData.Param copyData = data.CreateCopy();
        int count = listMonsterInfo.Count;
        // The slot index is the current count, so monsters fill slots 0, 1, 2 in the order they
        // are added.
        MonsterInfo info = listMonsterInfoOrg[count];
        info.data = copyData;
        info.image.enabled = info.imageHpBar.enabled = true;
        info.text.gameObject.SetActive(true);
        info.textDamage.enabled =false;
        listMonsterInfo.Add(info);
        return copyData;
    }

    /// <summary>
    /// Fills a normal encounter until the summed MonsterSize reaches a size budget of
    /// Lib.GetRandomValue(3) + 1. The first monster is always added even if it alone exceeds the
    /// budget. A later monster that would push the sum past the budget stops the loop instead of
    /// being added. For example, with budget 2, a size-1 monster followed by a size-2 monster
    /// leaves only the first in the battle.
    /// </summary>
    void getNormalEnemyId()
    {
        int countMonster = Lib.GetRandomValue(3) + 1;
        int sumSize = 0;
        listMonsterInfo.Clear();
        DebugMonsterNum = 0;
        do
        {
            int monsterId = dungeonEvent.GetRandomNormalMonster();
            Entity_MonsterData.Param monster = GetMonster(monsterId);
            if ((sumSize + monster.MonsterSize) > countMonster && listMonsterInfo.Count > 0 && DebugMonsterNum == 0)
            {
                break;
            }
            sumSize += monster.MonsterSize;
            Entity_MonsterData.Param newData = AddMonster(monsterId);
            InitTurnCount(newData);
        }
        while (sumSize < countMonster || DebugMonsterNum > 0);
    }

    /// <summary>
    /// Recomputes the player status first so EvasionPt is current. It then sets the monster's
    /// waiting-turn capacity from the evasion gap and starts its counter at zero.
    /// </summary>
    void InitTurnCount(Entity_MonsterData.Param data)
    {
        PlayerStatus.GetInstance().CalcStatus();
        float evasionRatePlayer = PlayerStatus.GetInstance().EvasionPt;
        int turnCount = GetTurnCount(evasionRatePlayer,data.MonsterAgi);
        data.InitMaxTurn( turnCount );
        data.TurnCount = 0;
    }

    /// <summary>
    /// Maps player evasion minus monster agility to a turn count from 7 down to 1 in bands of 15
    /// either side of ±10. For example, 30 − 12 = 18 falls in [10, 25) and gives 5, and 0 − 50 =
    /// −50 is below −40 and gives 1.
    /// </summary>
    int GetTurnCount(float evasionRatePlayer,float evasionRateMonster)
    {
        Debug.LogFormat("evasionRate : Player:{0:0.0} Monster:{1:0.0}",evasionRatePlayer,evasionRateMonster);
        int turnCount = 1;
        //キャラの回避率 - モンスターの回避率 

        float diff = evasionRatePlayer - evasionRateMonster;

        if (diff >= 40f){
            turnCount =7;
        }else if (diff >= 25f){
            turnCount =6;
        }else if (diff >= 10f){
            turnCount =5;
        }else if (diff >= -10f){
            turnCount =4;
        }else if (diff >= -25f){
            turnCount =3;
        }else if (diff >= -40f){
            turnCount =2;
        }else{
            turnCount =1;
        }
        Debug.Log("turnCount:" + turnCount);
        return turnCount;
    }

    void getBossEnemyId()
    {
        int monsterId = dungeonEvent.MonsterIdBoss;
        Entity_MonsterData.Param monster = AddMonster(monsterId);
        InitTurnCount(monster);
    }

    void getGoddessEnemyId()
    {
        int monsterId = dungeonEvent.MonsterIdGod;
        Entity_MonsterData.Param monster = AddMonster(monsterId);
        InitTurnCount(monster);
    }

    void getMimicEnemyId()
    {
        int monsterId = dungeonEvent.MonsterIdMimic;
        Entity_MonsterData.Param monster = AddMonster(monsterId);
        InitTurnCount(monster);
    }

    /// <summary>
    /// The chase monster is the first candidate with percentChaseSelect1 percent chance, otherwise
    /// the second. A zero id in the event data falls back to table id 1 or 2 respectively.
    /// </summary>
    void getCrossEnemyId()
    {
        bool isPartner = Lib.IsHitPercent (dungeonController.GetRandomEvent().percentChaseSelect1);
        int monsterId = isPartner ? dungeonEvent.MonsterIdChase1 : dungeonEvent.MonsterIdChase2;
        if (monsterId == 0)
        {
            monsterId = isPartner ? 1 : 2;
        }
        Entity_MonsterData.Param monster = AddMonster(monsterId);
        InitTurnCount(monster);
    }

    /// <summary>
    /// Uses table id 999 with a fixed capacity of 3, independent of the player's evasion.
    /// </summary>
    void getTutorialEnemyId()
    {
        int monsterId = 999;
        Entity_MonsterData.Param data = AddMonster(monsterId);
        data.InitMaxTurn(3);
        data.TurnCount = 0;

    }
    

    /// <summary>
    /// Builds the lineup for the enemy type, announces it, lays out the images and switches the
    /// screen into battle mode. It then saves and blocks input before deciding how the battle
    /// opens: a boss with a start label plays its scenario first, the tutorial waits for the
    /// tutorial controller, and every other case goes to ShowEnemyAfter.
    /// </summary>
    void ShowEnemy(EnemyType enemy, bool isFirstStrike)
    {
        SetBGM();
        IsInBattle = true;
        playerData.ResetBattleParameter();
        cardManager.ShowCardGuard(false, true);
        listMonsterInfo.Clear();
		if (enemy == EnemyType.Boss) {
            getBossEnemyId();
		}else if (enemy == EnemyType.Goddess) {
            getGoddessEnemyId();
		}else if (enemy == EnemyType.Mimic) {
            getMimicEnemyId();
		} else if (enemy == EnemyType.Cross) {
            getCrossEnemyId();
        } else if (enemy == EnemyType.Tutorial) {
            getTutorialEnemyId();
        } else {
            getNormalEnemyId ();
        }
        // Normal encounters pass the per-monster spawn lines through unchanged as "{0}", while the
        // other types wrap a single monster name in their own format. For Tutorial and Rare the
        // format stays empty, so the announcement is blank.
        string msgFormat = "";
        if (enemy == EnemyType.Normal)
        {
            msgFormat = "{0}";
        }
        else
        {
            if (enemy == EnemyType.Cross)
            {
                msgFormat = StringData.Get(Str.BE_FMT_SHADOW_TRUE_CHARACTER);
            }
            else if (enemy == EnemyType.Boss)
            {
                msgFormat = StringData.Get(Str.BE_FMT_SPAWN_MONSTER);
            }
            else if (enemy == EnemyType.Goddess)
            {
                msgFormat = StringData.Get(Str.BE_FMT_SPAWN_MONSTER_GODDESS);
            }
            else if (enemy == EnemyType.Mimic)
            {
                msgFormat = StringData.Get(Str.BE_FMT_SPAWN_MIMIC);
            }
        }
        // GetMonstersName reads dungeon data already placed in listMonsterInfo, so the monster
        // selection above must come first.
        SetMessage(string.Format(msgFormat, GetMonstersName(enemy)), true);

        ShowBattleImage();
        SwitchBattleUI();

        Save();
        DisableInput(true);

        // The boss scenario label comes from dungeonEvent, so this test relies on a boss battle
        // always having event data.
        if (IsBossBattle() && dungeonEvent.BossScenarioLabelStart.Length > 0)
        {
            StartBattleStartScenario(isFirstStrike);
        }
        else
        {
            if( IsInTutorial())
            {
            }
            else
            {
                ShowEnemyAfter(isFirstStrike);
            }
        }
    }

    /// <summary>
    /// The label is saved before the monster panel is hidden, so a reload during the scenario
    /// restarts it through Load. The callback clears the label, shows the panel and continues to
    /// the first-strike decision.
    /// </summary>
    void StartBattleStartScenario(bool isFirstStrike=false)
    {
        labelStart = dungeonEvent.BossScenarioLabelStart;
        Save();
        panelMonster.SetActive(false);
        dungeonController.GetDungeonScenarioManager().StartScenario(labelStart,()=>{
            labelStart = "";
            panelMonster.SetActive(true);
            ShowEnemyAfter( isFirstStrike );
        });

    }

    /// <summary>
    /// Compares the fastest monster, with every monster a candidate, against the player's freshly
    /// recalculated evasion.
    /// </summary>
    void ShowEnemyAfter( bool isFirstStrike )
    {
        playerStatus.CalcStatus();
        MonsterInfo monsterInfo = GetActiveEnemy (true);
        // A forced first strike skips the check. Otherwise the monster only strikes first when its
        // agility beats the evasion and the MonsterFirstStrikePercent roll hits. Both outcomes
        // first wait intervalBattleStartWait so the fade-in can finish.
        if (isFirstStrike || (monsterInfo.data.MonsterAgi > playerStatus.EvasionPt && Probability.DetectFromPercent (MonsterFirstStrikePercent))) {
			StartCoroutine (MonsterFirstStrike (intervalBattleStartWait,isFirstStrike));
		}
		else{
			StartPlayerTurn (intervalBattleStartWait);
		}
    
    }

	/// <summary>
	/// Hands the turn to each monster faster than the player's evasion, or to all of them when
	/// forced. It announces the fastest of them, then lets AddTurnAfter route control to
	/// EnemyAttack because IsMonsterTurn is now true.
	/// </summary>
	IEnumerator MonsterFirstStrike(float interval,bool isForce = false)
    {
		yield return new WaitForSeconds (interval);
        float playerEvasion = playerStatus.EvasionPt;
        foreach (MonsterInfo info in ListMonsterInfo)
        {
            if (info.data.MonsterAgi > playerEvasion | isForce)
            {
                info.data.SetMyTurn();
            }
        }
		MonsterInfo monsterInfo = GetActiveEnemy ();
		SetMessage (string.Format(StringData.Get(Str.BE_FMT_MONSTER_FIRST_ATTACK),monsterInfo.data.MonsterName), true);
        UpdateMonsterInfo();
		yield return new WaitForSeconds (interval);
		AddTurnAfter ();
	}

    /// <summary>
    /// For normal encounters every living monster gets its own spawn line, joined with newlines.
    /// The other types name only the first listed monster.
    /// </summary>
    string GetMonstersName(EnemyType enemy)
    {
        if(enemy == EnemyType.Normal)
        {
            string name = "";
            foreach (MonsterInfo info in listMonsterInfo)
            {
                if (info.data.IsDead()) continue;
                if (name.Length > 0)
                {
                    name += "\n";
                }
                name += string.Format(StringData.Get(Str.BE_FMT_SPAWN_MONSTER), info.data.Name);
            }
            return name;
        }
        else
        {
            return listMonsterInfo[0].data.Name;
        }

    }

    public bool IsBossBattle()
    {
        return _enemyType == EnemyType.Boss;
    }

    /// <summary>
    /// The boss track replaces the normal one, and dungeon id 7 overrides both with the
    /// LastBossBattle track. A null dungeonEvent, as in the tutorial, keeps the type-based choice.
    /// </summary>
    public void SetBGM()
    {
        SoundManager.BGM bgmType = IsBossBattle() ? SoundManager.BGM.Battle2 : SoundManager.BGM.Battle1;
        if( dungeonEvent != null && dungeonEvent.DungeonId == 7  )
        {
            bgmType = SoundManager.BGM.LastBossBattle;
        }
        SoundManager.GetInstance().PlayBGM(bgmType, false, true);
    }

    /// <summary>
    /// Clears all three slots and loads each listed monster's sprite at three times its pixel size.
    /// It then centres the row of images in the panel and fades in the living monsters while hiding
    /// the dead ones. Load calls it too, so monsters already dead when the game was saved stay
    /// hidden.
    /// </summary>
    public void ShowBattleImage()
    {
        foreach (MonsterInfo info in listMonsterInfoOrg)
        {
            info.Reset();
        }

        float panelWidth = panelDark.GetComponent<RectTransform>().rect.width;
        float totalWidth = 0f;
        float scaleRate = 3f;
        int countMonster =0;
        foreach (MonsterInfo info in listMonsterInfo)
        {
            Sprite newSprite = Lib.LoadSprite("Images/Monster/" + info.data.MonsterImage);
            // A missing sprite falls back to a sample sprite chosen by the monster's size class.
            // The fallback path must exist, since the width is read from the sprite right after.
            if( newSprite == null )
            {
                string defaultSpriteName = "";
                switch( info.data.Size )
                {
                case Entity_MonsterData.Param.SizeType.S:
                    defaultSpriteName= "SampleMon_S";
                    break;
                case Entity_MonsterData.Param.SizeType.M:
                    defaultSpriteName= "SampleMon_M";
                    break;
                case Entity_MonsterData.Param.SizeType.L:
                    defaultSpriteName= "SampleMon_L";
                    break;
                }
                newSprite = Lib.LoadSprite("Images/Monster/" + defaultSpriteName);
            }
            Image image = info.image;
            image.sprite = newSprite;
            image.gameObject.SetActive(true);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(newSprite.rect.width * scaleRate, newSprite.rect.height * scaleRate);
            totalWidth += newSprite.rect.width * scaleRate;

            Debug.Log("width:" + newSprite.rect.width);
            info.text.gameObject.SetActive(true);
            countMonster++;
        }

        // The row starts at minus half the total width and each image centre is placed half its
        // own width further on. For example, widths 192 and 96 give a total of 288: the first
        // centre is at −144 + 96 = −48, and the second at 48 + 48 = 96.
        float x = -(totalWidth / 2f);
        countMonster = 0;
        foreach (MonsterInfo info in listMonsterInfo)
        {
            float halfWidthImage =info.image.GetComponent<RectTransform>().rect.width / 2.0f;
            x += halfWidthImage;
            SetXPos(info.image.gameObject, x);
            SetXPos(info.text.gameObject, x);
            x += halfWidthImage;
            countMonster++;

            // Dead monsters are hidden without a fade, and living ones fade in over
            // intervalBattleStartWait, the same wait used before the first turn.
            if(info.data.IsDead()){
                HideMonster(info);
            }
            else{
                dungeonController.FadeImage(info.image, intervalBattleStartWait, true);
            }
        }
        UpdateMonsterInfo();
        panelMonster.SetActive (true);
    }

    void SetXPos(GameObject gameObject,float x)
    {
        Vector3 pos = gameObject.GetComponent<RectTransform>().localPosition;
        pos.x = x;
        gameObject.GetComponent<RectTransform>().localPosition = pos;
    }

    /// <summary>
    /// Refreshes every slot's turn dots, HP bar fill and defence-down badge from the monster data.
    /// Callers run it after any change to HP, turns or defence.
    /// </summary>
    public void UpdateMonsterInfo()
    {
       listRemoveMonsterInfo.Clear();
       foreach (MonsterInfo info in listMonsterInfo)
       {
            info.text.text = GetTurnCountString(info);
            // Fill is the ratio of current to maximum HP, for example 30 / 120 = 0.25 of the bar.
            info.imageHpBar.fillAmount = (float)info.data.MonsterHp / (float)(info.data.HpMax);
            info.imageObjectDefDown.SetActive(info.data.DownDefPercent != 0f && ! info.data.IsDead());
            // The stored fraction is shown as a percentage with at most one decimal, so 0.25 shows
            // "25%" and 0.125 shows "12.5%". The badge appears only for a living monster with a
            // non-zero reduction.
            info.textDefDownPercent.text = string.Format("{0:0.#}%",info.data.DownDefPercent * 100f);
       }
            
    }

    /// <summary>
    /// Draws one filled dot per elapsed turn and one hollow dot per remaining turn up to MaxTurn.
    /// Dots beyond TurnCountMax go into a second string shown in colorTurnPlus. For example,
    /// TurnCount 2, MaxTurn 5 and TurnCountMax 4 give "●●○○" in the normal colour followed by "○"
    /// in the extra colour.
    /// </summary>
    private string GetTurnCountString(MonsterInfo info)
    {
        string intervalCount = "";
        string intervalPlus = "";
        int count = 0;

        for( int i =0;i < info.data.TurnCount; i++)
        {
            if (count < info.data.TurnCountMax)
            {
                intervalCount += "●";
            }
            else
            {
                intervalPlus += "●";
            }
            count++;
        }

        for (int i = 0; i < info.data.MaxTurn - info.data.TurnCount; i++)
        {
            if (count < info.data.TurnCountMax)
            {
                intervalCount += "○";
            }
            else
            {
                intervalPlus += "○";
            }
            count++;
        }
        return Lib.GetStringWithColorTag(intervalCount, colorTurn) + Lib.GetStringWithColorTag(intervalPlus, colorTurnPlus);

    }

    public void ShowMonsterPanel( bool isVisible = true )
    {
		panelMonster.gameObject.SetActive (isVisible);
    }

    public void SetTopButtonText(Str str)
    {
        Lib.SetUIText(textButtonTop, str);    
    }

    public void SetBottomButtonText(Str str)
    {
        Lib.SetUIText(textButtonBottom, str);
    }

    /// <summary>
    /// Toggles between the battle screen and the dungeon screen. The top and bottom buttons always
    /// get the shuffle and escape labels, and input is always re-enabled at the end, so callers
    /// that need input blocked must disable it again afterwards.
    /// </summary>
    public void SwitchBattleUI(bool isBattle = true, bool isBattleEndMessage=true)
    {
        SetTopButtonText(Str.BE_BUTTON_SHUFFLE);
        SetBottomButtonText(Str.BE_BUTTON_ESCAPE);
        dungeonController.SetVisibleSelectWindow(!isBattle);
        dungeonController.SetVisibleMessageWindow(!isBattle);
        ShowMonsterPanel (isBattle);
        CardManager cardManager = CardManager.GetInstance();
        if (isBattle)
        {
            cardManager.OpenCard(true);
            cardManager.ModeType = CardManager.Mode.Battle;
            cardManager.SetEnableCard(false);
            dungeonController.CardWaitType = DungeonController.CardWait.Battle;
        }
        else
        {
            cardManager.CloseCard();
            soundManager.PlayBGM(dungeonController.TownManager.GetBGM(TownData.Place.Dungeon), false, true);
            if (isBattleEndMessage) {
                DungeonArea.TypeArea type = dungeonController.CurrentDungeonArea.Area; 
                // After a battle the dungeon message depends on the area: the room text in a
                // bright room, the area's own description on a Down area, and the dungeon's
                // no-event text everywhere else.
                string msg1 = (type == DungeonArea.TypeArea.BrightRoom)? StringData.Get(Str.DM_IN_ROOM) :
                            type==DungeonArea.TypeArea.Down ? StringData.Get(dungeonController.CurrentDungeonArea.GetAreaData().strDesc): dungeonController.DungeonData.DescNoEvent;
                dungeonController.SetMessage(msg1,true);
                dungeonController.SetCurrentAreaSelection();
            }
        }
        EnableInput();
    }

    int GetCountNoDeadEnemy()
    {
        int count = 0;
        foreach (MonsterInfo monsterInfo in ListMonsterInfo)
        {
            if (!monsterInfo.data.IsDead())
            {
                count++;
            }
        }
        return count;
    }

    List<MonsterInfo> listTemp = new List<MonsterInfo>();
    List<MonsterInfo> GetNoDeadMonsterList()
    {
        listTemp.Clear();
        foreach (MonsterInfo monsterInfo in ListMonsterInfo)
        {
            if (!monsterInfo.data.IsDead())
            {
                listTemp.Add(monsterInfo);
            }
        }
        return listTemp;
    }

    /// <summary>
    /// Tells whether the monster is the leftmost living one by sorting living monsters by image X.
    /// A lone survivor counts as both leftmost and rightmost, and when none are alive the answer is
    /// false.
    /// </summary>
    bool IsLeftMonster(MonsterInfo monsterInfo)
    {
        int count = GetCountNoDeadEnemy();
        if (count == 0){
            return false;
        }
        if (count == 1){
            return true;
        }
        List<MonsterInfo> listMonsterInfo = GetNoDeadMonsterList();
        // The comparer casts the X difference to int, so two images less than one unit apart
        // compare as equal.
        listMonsterInfo.Sort((MonsterInfo a, MonsterInfo b) => (int)(a.image.transform.localPosition.x - b.image.transform.localPosition.x));
        return (listMonsterInfo[0] == monsterInfo);
    }

    bool IsRightMonster(MonsterInfo monsterInfo)
    {
        int count = GetCountNoDeadEnemy();
        if (count == 0){
            return false;
        }
        if( count == 1 ){
            return true;
        }
        List<MonsterInfo> listMonsterInfo = GetNoDeadMonsterList();
        listMonsterInfo.Sort((MonsterInfo a, MonsterInfo b) => (int)(b.image.transform.localPosition.x - a.image.transform.localPosition.x));
        return (listMonsterInfo[0] == monsterInfo);
    }

    Vector2 cardPos;
    /// <summary>
    /// Converts the pointer position into panel space and returns the index in listMonsterInfo of
    /// the living monster whose column contains it, tinting that image red and the others white.
    /// Horizontally each monster covers its own image width, except that the leftmost and rightmost
    /// living monsters extend to minus and plus half the card width. Vertically any point at or
    /// above the panel's bottom edge counts. Returns −1 when nothing matches or the tutorial
    /// disables attacks, and if columns overlap the later monster wins.
    /// </summary>
    public int NotifyDragCardPosition(int cardIndex, PointerEventData eventData)
    {
        RectTransform rectTransform = panelDark.GetComponent<RectTransform>();
        float sY = -rectTransform.rect.height / 2f;
        int targetEnemyIndex = -1;
        if (tutorialController.IsInTutorial() && tutorialController.IsDisableAttack())
        {
            return targetEnemyIndex;
        }
        float widthCard = cardManager.GetCardImage(cardIndex).transform.parent.gameObject.GetComponent<RectTransform>().rect.width / 2f;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out cardPos))
        {
            int index = 0;
            int countEnemy = GetCountNoDeadEnemy();
            foreach (MonsterInfo monsterInfo in listMonsterInfo)
            {
                Rect rectImage = monsterInfo.image.GetComponent<RectTransform>().rect;
                Transform rectTransformImage = monsterInfo.image.GetComponent<Transform>();
                float height = rectImage.height;

                // With a single survivor both tests are true, so its column runs from minus half
                // to plus half the card width around the panel centre, whatever its image size.
                float sX = IsLeftMonster(monsterInfo) ? -widthCard: rectTransformImage.localPosition.x - rectImage.width / 2f;
                float eX = IsRightMonster(monsterInfo) ? widthCard : rectTransformImage.localPosition.x + rectImage.width / 2f;
                Color color = Color.white;
                if (sX <= cardPos.x && cardPos.x <= eX && sY <= cardPos.y && !monsterInfo.data.IsDead())
                {
                    targetEnemyIndex = index;
                    color = Color.red;
                }
                monsterInfo.image.color = color;
                index++;
            }
        }
        return targetEnemyIndex;
    }

    public void ResetMonsterColor()
    {
        foreach (MonsterInfo monsterInfo in listMonsterInfo)
        {
            monsterInfo.image.color = Color.white;
        }
    }

    /// <summary>
    /// In the tutorial the top button advances scripted messages instead of shuffling cards.
    /// </summary>
    public void OnClickTop()
    {
        if( IsInTutorial() ){
            OnClickNextMessage();
        }
        else{
            cardManager.ShuffleCard();
        }
    }

    public void OnClickBottom()
    {
        if (!IsInTutorial())
        {
            OnClickEscape();
        }
    }

    /// <summary>
    /// Returned for bad indices so callers can always read fields without a null check. It is a
    /// fresh default entry, not a real monster.
    /// </summary>
    Entity_MonsterData.Param dummyMonsterData = new Entity_MonsterData.Param();

    public Entity_MonsterData.Param GetMonsterData(int index)
    {
        if (index < 0 || index>= listMonsterInfo.Count)
        {
            return dummyMonsterData;
        }
        MonsterInfo monsterInfo = GetMonsterInfo(index);
        if (monsterInfo == null)
        {
            return dummyMonsterData;
        }
        return monsterInfo.data;
    }

    public MonsterInfo GetMonsterInfo(int index)
    {
        if (index < 0 || index >= listMonsterInfo.Count)
        {
            return null;
        }
        return listMonsterInfo[index];
    }

    public float ShowAttackAnimation(CardStatus.Effect type, int monsterId, Entity_SkillData.Param skillData=null)
    {
        return ShowAttackAnimation(type, GetMonsterInfo(monsterId),skillData);
    }

    /// <summary>
    /// Plays the effect prefab for a spell or a skill over the target's X position, or at 0 when
    /// there is no target, and returns its length in seconds. Returns 0 when no animation plays, so
    /// callers can wait on the result either way. Skill requires non-null skillData; Slash never
    /// plays one here.
    /// </summary>
    public float ShowAttackAnimation(CardStatus.Effect type, MonsterInfo info,Entity_SkillData.Param skillData=null)
    {
        float ret = 0f;
        SpriteAnimation anim = null;
        string path = "";

        switch (type)
        {
            case CardStatus.Effect.Spell:
                path = "Battle/MagicAnimation";
                break;
            case CardStatus.Effect.Skill:
                if (skillData.EffectPath.Length > 0)
                {
                    path = "Battle/" + skillData.EffectPath;
                }
                break;
            case CardStatus.Effect.Slash:
                break;
        }
        if (path.Length > 0)
        {
            float posX = info != null ? info.image.GetComponent<RectTransform>().anchoredPosition.x : 0f;
            anim=SpriteAnimation.Show( null, "Prefabs/" + path, () => {
                
            }, posX);
            if (anim != null)
            {
                ret = anim.GetAnimationSecond();
            }
        }
        return ret;
    }

    //魔法、物理の攻撃の命中率
    public float GetAttackHitRate(float cardPower)
    {
        float weaponH = PlayerStatus.GetInstance().AttackHitRate;
        // Adds five points per unit of card power to the weapon's hit rate and clamps the result
        // to 0–99. For example, 70 + 4 × 5 = 90, and 85 + 4 × 5 = 105 becomes 99.
        float rate = Mathf.Clamp(weaponH + (cardPower * 5f),0f,99f);
        Debug.LogFormat("GetAttackHitRate: {0:0.0} (weqponHR:{1} cardPower:{2:0.0})",rate,weaponH,cardPower);
        return rate;
    }

    //モンスター全員が死んでいるか
    public bool IsDeadAllMonsters()
    {
        foreach (MonsterInfo monsterInfo in listMonsterInfo)
        {
            if (!monsterInfo.data.IsDead())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True when at least one listed monster reports its turn is up; AddTurnAfter uses this to give
    /// control to EnemyAttack.
    /// </summary>
    public bool IsMonsterTurn()
    {
        foreach (MonsterInfo monsterInfo in listMonsterInfo)
        {
            if (monsterInfo.data.IsMyTurn())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Win sequence: pays out the pooled exp and gold, checks for a level-up and for a lifted
    /// curse, and reports quest progress from the killed ids. It then either starts the treasure
    /// drop from the last dead monster or ends the battle directly. Both routes finish with
    /// DoBattleEndAfter.
    /// </summary>
    IEnumerator BattleWin()
    {
        soundManager .StopBGM();
        soundManager.PlaySE(SoundManager.SE.WinBattle, true);
        DisableInput(true);
        cardManager.SetEnableCard(false);
        UpdateMonsterInfo();
        // Growth boost doubles the pooled rewards before they are shown and paid; for example, 40
        // exp and 25 gold become 80 and 50.
        if(playerData.IsGrowthBoost)
        {
            getGold *= 2;
            getExp *= 2;
        }

		// The message is formatted before the pool is reset so it shows the amounts actually paid.
		string msg = string.Format(StringData.Get(Str.BE_FMT_WIN), lastDeadMonsterInfo.data.Name, getExp,getGold);
        playerData.AddGold(getGold);
        playerData.AddExp (getExp);
        getGold = getExp = 0;
        IsInBattle = false;
        playerData.ResetBattleParameter ();
        playerStatus.UpdateStatus ();
        SetMessage (msg, true);
			yield return new WaitForSeconds(intervalBattleAfterMsg);
			// Only one level-up is checked and applied per win.
			if(playerData.isCanLeveUp()){
                soundManager.PlaySE(SoundManager.SE.LvUp, true);
				playerData.LevelUp ();
                playerStatus.UpdateStatus();
			msg= string.Format(StringData.Get(Str.BE_FMT_LEVEL_UP),playerData.PlayerName,playerData.PlayerLv);
				SetMessage (msg, true);
				yield return new WaitForSeconds(intervalBattleAfterMsgPlus);

			}
            // The curse flag is read before ResetStatusForBattleEnd so the release message appears
            // only when that reset actually lifted a curse.
            bool isCurse = playerData.IsCurse;
            playerData.ResetStatusForBattleEnd(false);
            if( isCurse && ! playerData.IsCurse)
           {
                SetMessage(StringData.Get(Str.BE_RELEASE_CURSE), true);
                yield return new WaitForSeconds(intervalBattleAfterMsgPlus);
           }
        bool isExist = false;
        foreach(int monsterId in listDestroyedMonsterId)
        {
            // Every killed monster's id is offered to the quest manager.
            if( QuestManager.GetInstance().AddDestroyMonster(monsterId))
            {
                isExist=true;
            }
        }
        // At least one accepted kill plays the quest sound, shows a popup and holds the sequence
        // until the OK dialog is closed.
        if( isExist)
        {
            soundManager.PlaySE(SoundManager.SE.Quest, true);
            bool isWaitDialog = true;
            DialogOk.Show(0, null, Str.QUEST_CLEAR_EXIST, (int dialogId, DialogOk.Result result) =>
            {
                isWaitDialog = false;
            });
            PopupTextController.Show(PopupTextController.Type.QuestComplete);
            yield return new WaitWhile(() => isWaitDialog);
        }

            //アイテムを落とした
        if (lastDeadMonsterInfo.data.IsHaveDropTreasure())
        {
            // The drop path ends the battle state and returns to the dungeon screen without the
            // area message, then hands over to the treasure event. DoBattleEndAfter runs only
            // after the treasure has been taken.
            DoBattleEndWork();
            SwitchBattleUI(false, false);
            dungeonController.DisableInput(true);
            treasureEvent.MonsterDropItemGet(lastDeadMonsterInfo.data);
            yield return new WaitForSeconds(intervalBattleAfterMsgPlus);
            dungeonController.EnableInput();
            UpdateParalysisDisable();
            treasureEvent.TreasureGet(DoBattleEndAfter);
        }
        else
        {
            //バトル終了
            DoBattleEnd(0f, DoBattleEndAfter);
        }

    }

    /// <summary>
    /// Only a boss won in a bright room moves on: the last boss room leads to the ending, and any
    /// other boss room warps and refreshes the area. Other battles return control to the dungeon as
    /// it is.
    /// </summary>
    void DoBattleEndAfter()
    {
        if (_enemyType == EnemyType.Boss && dungeonController.CurrentDungeonArea.Area == DungeonArea.TypeArea.BrightRoom)
        {
            if (IsInLastBossRoom())
            {
                // おしまい
                dungeonController.ReturnToTownForEnding();
            }
            else
            {
                dungeonController.SetMessage("", false);
                dungeonController.DoMoveWarpRoom();
                dungeonController.UpdateArea(false);
            }
        }
    }

    /// <summary>
    /// Returns the fastest monster whose turn is up, or the fastest overall when forced, or null
    /// when none qualifies. Sorting by descending agility makes the fastest act first. The result
    /// shares listTemp with GetNoDeadMonsterList, so each call overwrites the other's list.
    /// </summary>
    MonsterInfo GetActiveEnemy( bool isForce = false )
    {
        listTemp.Clear ();
        foreach (MonsterInfo info in listMonsterInfo)
        {
            if (info.data.IsMyTurn() | isForce)
            {
                listTemp.Add (info);
            }
        }
        if (listTemp.Count >= 2) {
            listTemp.Sort ((MonsterInfo a, MonsterInfo b) => (b.data.MonsterAgi - a.data.MonsterAgi));
        }
        if (listTemp.Count <= 0) {
            return null;
        }
        return listTemp [0];
    }


    /// <summary>
    /// Runs one monster's action after a pause, applies its results, then saves. It ends in game
    /// over, in EnemyAttackAfter once no monster has its turn, or in another EnemyAttack for the
    /// next monster whose turn is up. A null active monster hands straight back to AddTurnAfter.
    /// </summary>
    public IEnumerator EnemyAttack(bool isEscapeFailed=false)
    {
        yield return new WaitForSeconds(intervalPlayerTurnMsg);
        MonsterInfo info = GetActiveEnemy ();
        if (info == null) {
           AddTurnAfter ();
            yield break;
        } 
        Entity_MonsterData.Param _MonsterData = info.data ;

        string msgFormat="";
        string msg2 = "";
        string msg=playerData.PlayerName;
        bool isEscape = false;
        bool isCardLevelDown = false;
        SoundManager.SE playSE = SoundManager.SE.MonsterAttack;
        isAvoidEnemyAttack = false;
        EquipManager equipManager = EquipManager.GetInstance();
        // check behavior 
        int healHp = -1;
        // Actions are tried from level down to escape, each with its own independent roll, and the
        // first hit wins, with plain attack as the fallback. The listed rates are therefore not
        // final chances. For example, rates 10 and 20 give level down 10% and curse 0.9 × 20% =
        // 18%. Status actions are skipped when the player already has that status.
        if( isHitPercent( _MonsterData.ActRate10 ) ){ // Lv Down
            msgFormat=StringData.Get(Str.BE_BE_MONSTER_ATTACK_LV_DOWN);
            msg2 =StringData.Get(Str.BE_CARD_LV_DOWN);
            playSE = SoundManager.SE.Monster_Cry;
            isCardLevelDown = true;
        } else if( isHitPercent( _MonsterData.ActRate09 ) && ! playerData.IsCurse ){//curse
            msgFormat=StringData.Get(Str.BE_FMT_MONSTER_ATTACK_CURSE);
            playSE = SoundManager.SE.Monster_Curse;
            if (equipManager.IsResistCurse()) {
                msg2 = GetResistMessage();
            }
            else if( playerData.SetCurse( true ) )
            {
				msg2 =string.Format(StringData.Get(Str.BE_FMT_MONSTER_ATTACK_CURSE_DESC),msg,20);
                StartPlayerDamageAnimation();
            }
            else
            {
				msg2 =string.Format(StringData.Get(Str.BE_FMT_ALREADY_CURSED),msg);
            }
        } else if( isHitPercent( _MonsterData.ActRate08 ) ){//出血
            msgFormat=StringData.Get(Str.BE_FMT_MONSTER_ATTACK_BLEED);
            if (equipManager.IsResistBleed()) {
                msg2 = GetResistMessage();
            }else{
                
                msg2 = EnemyAttackToPlayer(_MonsterData.MonsterAtk,(int)playerStatus.DefTotal);
                if( ! isAvoidEnemyAttack){
                    // On a hit the bleed line replaces the damage line and shows the damage
                    // recomputed with the same attack and defence, which already went through
                    // AddDamage in EnemyAttackToPlayer.
                    msg2 = string.Format(StringData.Get(Str.BE_FMT_BLEED_DAMAGE), playerData.PlayerName,GetCalcDamage(_MonsterData.MonsterAtk,(int)playerStatus.DefTotal));
                    playerData.SetBleed (true);
                }
            }
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.Monster_Cut  ;
        } else if( isHitPercent( _MonsterData.ActRate07 ) && ! playerData.IsStone){//石化
            msgFormat=StringData.Get(Str.BE_FMT_MONSTER_ATTACK_STONE);
            if (equipManager.IsResistStone()) {
                msg2 = GetResistMessage();
            }else{
                msg2 = EnemySpecialAttackToPlayer("dummy");
                
                if( ! isAvoidEnemyAttack){
                    if( playerData.SetStone( true ) ){
				        msg2 =string.Format(StringData.Get(Str.BE_FMT_MONSTER_ATTACK_STONE_DESC),msg,10);
                        StartPlayerDamageAnimation();
                    }
                    else
                    {
                        msg2 =string.Format(StringData.Get(Str.BE_FMT_ALREADY_STONED),msg);
                    }
                }
            }

            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.Monster_Stone ;
        } else if( isHitPercent( _MonsterData.ActRate06 ) && ! playerData.IsParalysis){//麻痺
            msgFormat=StringData.Get(Str.BE_FMT_MONSTER_ATTACK_PARALYSIS);
            
            if (equipManager.IsResistPalysis()) {
                msg2 = GetResistMessage();
            }else{
                msg2 = EnemySpecialAttackToPlayer(StringData.Get(Str.BE_FMT_STATUS_PARALYSIS));
                if( ! isAvoidEnemyAttack){
                    playerData.SetParalysis( true );
                }
            }
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.Monster_palaly ;
        } else if( isHitPercent( _MonsterData.ActRate05 ) && ! playerData.IsPoison){//毒
            msgFormat= StringData.Get(Str.BE_FMT_MONSTER_ATTACK_POISON);

            if (equipManager.IsResistPoison()) {
                msg2 = GetResistMessage();
            }else{
                msg2 = EnemySpecialAttackToPlayer(StringData.Get(Str.BE_FMT_STATUS_POISON));
                if( ! isAvoidEnemyAttack){
                    playerData.SetPoison( true );
                }
            }
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.Monster_Poison;
        }else if( isHitPercent( _MonsterData.ActRate04 ) && ! _MonsterData.IsHpFull()){//回復
            msgFormat = StringData.Get(Str.BE_FMT_MONSTER_ATTACK_HEAL);

            // A monster heal restores twice its magic through AddHp. The amount AddHp returns is
            // what gets shown, for example magic 15 gives a request of 30. It is only chosen when
            // the monster is below full HP.
            healHp = _MonsterData.MonsterMag * 2;
            healHp = _MonsterData.AddHp(healHp);
            msg2 = string.Format(StringData.Get(Str.BE_FMT_MONSTER_HEALING), _MonsterData.MonsterName,healHp );
            playSE = SoundManager.SE.HpRecoverry;
        } else if( isHitPercent( _MonsterData.ActRate03 ) ){//魔法
            
            msgFormat = StringData.Get(Str.BE_FMT_MONSTER_SPELL);
            msg2=EnemyAttackToPlayer( _MonsterData.MonsterMag,(int)playerStatus.MagicalDefTotal);
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.Monster_Spell;
        } else if( isHitPercent( _MonsterData.ActRate02 ) ){ //クリティカル
            msgFormat = StringData.Get(Str.BE_FMT_MONSTER_ATTACK_CRITICAL);
            // A critical hit uses only a quarter of the player's defence; for example, attack 50
            // against defence 40 deals 50 − 10 = 40.
            msg2=EnemyAttackToPlayer(_MonsterData.MonsterAtk,(int)(playerStatus.DefTotal/4f));
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.MonsterAttack;
        } else if( isHitPercent( _MonsterData.ActRate01 ) ){//逃走
            msgFormat = StringData.Get(Str.BE_FMT_ESCAPE);
            isEscape = true;
            playSE = SoundManager.SE.FootStep;
        } else  { //物理攻撃
            msgFormat=StringData.Get(Str.BE_FMT_ATTACK);
            msg2=EnemyAttackToPlayer(_MonsterData.MonsterAtk,(int)playerStatus.DefTotal);
            playSE = isAvoidEnemyAttack ? SoundManager.SE.AvoidEnemyAttack : SoundManager.SE.MonsterAttack;
        }

        soundManager.PlaySE (playSE, true);
        SetMessage (string.Format(msgFormat, _MonsterData.MonsterName), true);
		yield return new WaitForSeconds(intervalEnemyAttackPre);
        // Level-down, heal numbers and the result text are applied only after the announcement
        // pause, so the player reads what the monster does before seeing its effect.
        if (isCardLevelDown) {
            cardManager.LevelDown (1);
        }
        if (healHp != -1)
        {
            StartCoroutine(StartMonsterDamageNumAnimation(info, healHp,null,true));
        }
        SetMessage (msg2, true);
        UpdateMonsterInfo();
        playerStatus.UpdateStatus ();
        // battle behavior message
        yield return new WaitForSeconds (intervalEnemyAttackAfter);
        // Every monster action also advances the player's turn counter.
        playerData.AddTurn ();

        // An escaping monster is removed without exp, gold or a quest kill and taken out of the
        // list, so its slot index no longer matches saved keys from before.
        if (isEscape) {//モンスターが逃げる
            DestroyedMonster (info,false);
			listMonsterInfo.Remove (info);
        } else {
            // After a failed escape the monster's counter advances instead of resetting, so the
            // monsters keep pressing; otherwise the monster starts its wait over.
            if (isEscapeFailed) {
                _MonsterData.AddTurn ();
            } else {
                _MonsterData.ResetTurn ();
            }
            UpdateMonsterInfo ();
            _MonsterData.UpdateSkillParamByTurn ();
        }
        Save();
        // The death check comes after Save, so the saved state already holds the fatal damage when
        // the game-over window opens.
        if (playerData.IsDead ()) {
            SetMessage (StringData.Format(Str.BE_FMT_PLAYER_DEAD,playerData.PlayerName), true);
            DelayGameOver (1f);
        } else if (GetActiveEnemy () == null) {
			EnemyAttackAfter();
        } else {
			StartCoroutine (EnemyAttack(isEscapeFailed));
        }

    }

    /// <summary>
    /// An empty list means every monster escaped, which ends the battle with no win rewards.
    /// Otherwise the player's skill timers tick before AddTurnAfter chooses the next actor.
    /// </summary>
    void EnemyAttackAfter()
    {
        if (listMonsterInfo.Count == 0)
        {
            DoBattleEnd();
        }
        else
        {
            playerData.UpdateSkillParamByTurn();
            AddTurnAfter(); 
        }
    }

	public void StartPlayerTurn(float wait = 0f)
    {
		StartCoroutine (ShowPlayerTurnMessage (wait));
    }
    
    /// <summary>
    /// Starts a player turn after the given wait. It names the first living monster, applies
    /// bad-status damage unless the one-time skip flag is set, and goes to game over if that damage
    /// kills. Otherwise it saves, re-enables input and sets the card mode for paralysis.
    /// </summary>
    IEnumerator ShowPlayerTurnMessage(float wait)
	{
		yield return new WaitForSeconds(wait);
		string msg = "";
        if (listMonsterInfo.Count > 0)
        {
            msg = string.Format(StringData.Get(Str.BE_FMT_MONSTER_WAITING), GetActiveMonsterName());
        }
        // The first player turn after entering or reloading a battle consumes the skip flag here,
        // so bad statuses start ticking from the following turn.
        if (isFirstBadStatusSkip)
        {
            isFirstBadStatusSkip = false;
        }else{
            msg = CheckBadStatusAndGetMessage(msg,true);
            if (playerData.IsDead())
            {
                soundManager.StopBGM();
                soundManager.PlaySE(SoundManager.SE.SoulTransfer, true);
                SetMessage(msg, true);
                playerStatus.UpdateStatus();
                Save();
                DelayGameOver();
                yield break;
            }
        }
        bool isTutorial = IsInTutorial();
        if( ! isTutorial)
        {
            SetMessage(msg, true);
        }
        playerStatus.UpdateStatus();
        Save();
        EnableInput();
        // A paralysed player gets a restricted battle card mode; DisableInput also keeps both
        // buttons off while paralysed.
        cardManager.ModeType = playerData.IsParalysis ? CardManager.Mode.BattleWidhParalysis : CardManager.Mode.Battle;
        if (isTutorial)
        {
            tutorialController.EnableInput();
        }
    }

    /// <summary>
    /// Returns the first living monster in slot order, not the fastest, and an empty string when
    /// all are dead.
    /// </summary>
    string GetActiveMonsterName()
    {
        foreach (MonsterInfo info in listMonsterInfo)
        {
            if (!info.data.IsDead())
            {
                return info.data.Name;
            }
        }
        return "";
    }

    /// <summary>
    /// A zero interval means "use the default", intervalDeadByBadStatus, so an explicit zero delay
    /// cannot be requested.
    /// </summary>
    public void DelayGameOver(float interval=0f)
    {
        if (interval == 0f)
        {
            interval = intervalDeadByBadStatus;
        }
        StartCoroutine(StartDelayGameOver(interval));
    }
    IEnumerator StartDelayGameOver(float interval)
    {
        soundManager.StopBGM();
        yield return new WaitForSeconds(interval);
        GameOver();
    }
    public void GameOver( ){
        soundManager.StopBGM();
        gameOverWindowController.OpenWindow(this);
    }

    /// <summary>
    /// Called by the game-over window to resume: restarts the music and lets AddTurnAfter choose
    /// the next step from the restored state.
    /// </summary>
    public void ReturnFromGameOver()
    {
        soundManager.RestartBGM();
        AddTurnAfter();
    }

    public void DoBattleEnd(float sec=0f,System.Action action=null)
    {
        StartCoroutine(DoBattleEndWait(sec,action));
    }

    /// <summary>
    /// Clears the in-battle flag, battle-only player status and killed ids, then saves, so a reload
    /// after this point no longer resumes the battle.
    /// </summary>
    void DoBattleEndWork()
    {
        IsInBattle = false;
        playerData.ResetStatusForBattleEnd(true);
        playerData.ResetBattleParameter();
        playerStatus.UpdateStatus();
        listDestroyedMonsterId.Clear();
        Save();
    }

    /// <summary>
    /// Blocks input, ends the battle state at once, then waits before switching the UI back, which
    /// re-enables input, and runs the callback. The end-of-battle area message is skipped in a warp
    /// room.
    /// </summary>
    IEnumerator DoBattleEndWait(float sec,System.Action action=null)
    {
        DisableInput(true);
        DoBattleEndWork();
        yield return new WaitForSeconds(sec);

        SwitchBattleUI(false,dungeonController.CurrentDungeonArea.Area != DungeonArea.TypeArea.WarpRoom);

        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Applies bad-status effects for a player turn and appends their lines to msg. Poison and
    /// bleed deal damage; a stone or curse that has become fatal kills the player by dealing the
    /// remaining HP as damage, unless an item blocks the curse death. With isTurn false no turn
    /// change or damage is applied and only the fatal checks run. The caller must check IsDead
    /// afterwards.
    /// </summary>
    public string CheckBadStatusAndGetMessage(string msg , bool isTurn=true)
	{
		if (playerData.isBadStatusForTurnDamage()) {
            if(isTurn){
			    playerData.ChangeStatusByTurn ();
            }
            playerStatus.UpdateStatus();
                    
            if(isTurn){
                string msg1 = "";
			    if(playerData.IsPoison){
				    // Poison deals 5% of maximum HP, truncated; for example, 200 max HP loses 10.
				    msg1 = AddDamageMessage(msg1,StringData.Get(Str.BE_STATUS_POISON),(int)(playerData.PlayerMaxHp * 0.05f));
                    soundManager.PlaySE(SoundManager.SE.Monster_Poison, true);
			    }
			    if(playerData.IsBleed){
                    // Bleed deals 10% of current HP with a minimum of 1, read after any poison
                    // damage has been applied. For example, 35 HP loses 3, and 5 HP loses 1
                    // instead of 0.
                    int bleedDamage = Math.Max (1, (int)(playerData.PlayerHp * 0.1f)) ;
				    msg1 = AddDamageMessage(msg1,StringData.Get(Str.BE_STATUS_BLEED),bleedDamage);
                    soundManager.PlaySE(SoundManager.SE.Monster_Cut, true);
			    }
			    if(msg1.Length > 0){
                    msg = Lib.AddNewLineText(msg, Lib.GetStringWithColorTag(msg1, colorDamageBadStatus));
			    }
            }
            if (playerData.IsDead())
            {
                return msg;
            }
            // Once poison or bleed has already killed, the stone and curse checks are not reached.
            if ( playerData.IsStoneDead()){
                playerData.AddDamage(playerData.PlayerHp );
                msg = Lib.AddNewLineText(msg, StringData.Get(Str.BE_DEAD_BY_STONE));
                return msg;
            }
            // The curse-death protector is consumed by DropItemProtectCurseDead when one is found.
            // The curse is then lifted and the player lives; otherwise the player dies.
            if( playerData.IsCurseDead()){
                Entity_ItemData.Param curseDeadProtectData = ItemManager.GetInstance().DropItemProtectCurseDead();
                if (curseDeadProtectData != null)
                {
                    playerData.RecoveryCurseByItem();
                    msg = Lib.AddNewLineText(msg, StringData.Format(Str.BE_FMT_PROTECT_CURSE_DEAD, curseDeadProtectData.Name));
                    soundManager.PlaySE(SoundManager.SE.Monster_Curse, true);
                }
                else
                {
                    playerData.AddDamage(playerData.PlayerHp);
                    msg = Lib.AddNewLineText(msg, StringData.Get(Str.BE_DEAD_BY_CURSE));
                }
            }   
		}
        return msg;
	}

    string GetResistMessage()
    {
        return string.Format(StringData.Get(Str.BE_FMT_ATTACK_NO_EFFECT), playerData.PlayerName);
    }

    /// <summary>
    /// Draws 0 to 99 and dodges when the draw is below the player's evasion, so evasion 30 avoids
    /// 30 in 100 attacks.
    /// </summary>
    bool IsAvoidMonsterAttack()
    {
        int rate = UnityEngine.Random.Range(0, 100);
        return (rate < playerStatus.EvasionPt);
    }

    /// <summary>
    /// On a dodge the passed format is replaced with the avoid text; otherwise the damage flash
    /// plays. Either way the player name fills {0}.
    /// </summary>
    public string EnemySpecialAttackToPlayer(string msgFormat)
    {
        if(IsAvoidMonsterAttack())
        {
            isAvoidEnemyAttack = true;
            msgFormat = StringData.Get(Str.BE_FMT_AVOID_ATTACK);
        }
        else{
            StartPlayerDamageAnimation();
        }
        return string.Format(msgFormat, playerData.PlayerName);
    }

    /// <summary>
    /// Ordinary and spell attacks can be dodged except during the tutorial. A hit flashes the
    /// screen and applies GetCalcDamage through AddDamage. isAvoidEnemyAttack is only set, never
    /// cleared here, so EnemyAttack resets it per action.
    /// </summary>
    string EnemyAttackToPlayer(int atk, int def, bool isDoubleDamage = false)
    {
        if (IsAvoidMonsterAttack () && ! IsInTutorial() )
        {
            isAvoidEnemyAttack = true;
            return string.Format(StringData.Get(Str.BE_FMT_AVOID_ATTACK), playerData.PlayerName);
        }
        StartPlayerDamageAnimation();
        int damage = GetCalcDamage (atk, def, isDoubleDamage);
        playerData.AddDamage (damage);
        return string.Format(StringData.Get(Str.BE_FMT_DAMAGED), playerData.PlayerName,damage);
    }

    /// <summary>
    /// Damage is attack, times 1.5 when doubled and truncated, minus defence, then reduced by the
    /// skill defence bonus, with a floor of 1. For example, attack 50 doubled gives 75 − 20 = 55; a
    /// 0.2 bonus leaves 44, and attack below defence always deals 1.
    /// </summary>
    int GetCalcDamage(int atk,int def, bool isDoubleDamage=false)
    {
        float num =((int)(atk * (isDoubleDamage ? 1.5f : 1f ))) - def;
        if(playerData.SkillUpPercentDef > 0f)
        {
            num -= (num * playerData.SkillUpPercentDef);
        }
        return UnityEngine.Mathf.Max (1, (int)num);
    }

    public void UseItemBlinding(Entity_ItemData.Param itemData, string msg1)
    {
        StartCoroutine(UseItemBlindingStart(itemData, msg1));
    }

    /// <summary>
    /// ウィスパーを使った場合の効果
    /// </summary>
    IEnumerator UseItemBlindingStart(Entity_ItemData.Param itemData, string msg1)
    {
        soundManager.PlaySE(SoundManager.SE.Monster_palaly, true);
        SetMessage(msg1 + "\n" + itemData.Comment2, true);
        StartCoroutine(PlayerDamageAnimation(colorBindingFlash));   //画面効果
        yield return new WaitForSeconds(intervalEnemyAttackPre);    //エフェクトと同じ時間を待つ
        //ターンを増やす
        int plusTurn = itemData.EffectVolume > 0 ? itemData.EffectVolume : 3;
        // The extra turns default to 3 when the item's EffectVolume is not positive. They are
        // added to every listed monster, dead ones included, before the refreshed dots are shown
        // and a normal turn passes.
        foreach (MonsterInfo info in listMonsterInfo)        //リストのモンスターの足止め値を変更
        {
            info.data.AddMaxTurn(plusTurn);
        }
        UpdateMonsterInfo();
        SetMessage(string.Format(StringData.Get(Str.BE_FMT_ADD_ENEMY_TURN),"",plusTurn), true);
        yield return new WaitForSeconds(intervalEnemyAttackAfter);
        //ターンを付加
        AddTurn();
    }

    public void UseItemDamage(Entity_ItemData.Param itemData, string msg1)
    {
        StartCoroutine(UseItemDamageStart(itemData, msg1));
    }

    /// <summary>
    /// 一次範囲ダメージアイテムを使った時の表示＆固有効果
    /// </summary>
    IEnumerator UseItemDamageStart(Entity_ItemData.Param itemData, string msg1)
    {
        SetMessage(msg1 + "\n" + itemData.Comment2, true);
        yield return new WaitForSeconds(intervalEnemyAttackPre);

        //ターゲットを取得
        MonsterInfo monsterInfoTargetOne = itemData.Target == Entity_ItemData.Param.TargetType.EnemyRandom ? GetRandomTarget() : null;

        //エフェクト表示 → 演出
        bool isEnd = false;
        // A random-target item plays its effect over that monster; an all-target item plays it at
        // the panel centre. Damage only starts once the effect's completion callback has set
        // isEnd.
        float posX = monsterInfoTargetOne != null ? monsterInfoTargetOne.image.GetComponent<RectTransform>().anchoredPosition.x : 0f;
        SpriteAnimation.Show(null, "Prefabs/Battle/" + itemData.EffectPath,
                () => { isEnd = true; }, posX);
        yield return new WaitUntil(() => isEnd);

        GetRandomTarget();

        //リスト中のモンスターにダメージ処理
        foreach (MonsterInfo info in listMonsterInfo)
        {
            if (!info.data.IsDead()) //死んでいるモンスターは除外
            {
                // A null single target means the item hits every living monster in slot order, one
                // after another.
                if (monsterInfoTargetOne == null || monsterInfoTargetOne == info)    //ターゲットが全体、もしくはこのモンスターの場合
                {
                    Entity_MonsterData.Param enemyData = info.data;
                    float powerUpRate = 1.0f;

                    //相手の弱点属性＆アイテムの属性
                    Entity_MonsterData.Param.AttrType itemAtt = (Entity_MonsterData.Param.AttrType)itemData.ItemAtt;

                    //属性が弱点ならダメージ加算
                    if (enemyData.IsEffectiveAttackType(itemAtt))
                    {
                        powerUpRate = AttackWeaponPlusRate;
                    }

                    //属性ごとのメッセージ
                    Str logMsg = Str.BE_FMT_ATTACK_DAMAGE;
                    switch (itemAtt)
                    {
                        case Entity_MonsterData.Param.AttrType.Fire: logMsg = Str.BE_FMT_SKILL_DAMAGE_FIRE; break;
                        case Entity_MonsterData.Param.AttrType.Ice: logMsg = Str.BE_FMT_SKILL_DAMAGE_ICE; break;
                        case Entity_MonsterData.Param.AttrType.Light: logMsg = Str.BE_FMT_SKILL_DAMAGE_THUNDER; break;
                        default: break;
                    }

                    soundManager.PlaySE(SoundManager.SE.MonsterAttack, true);

                    //ダメージ計算＆メッセージの表示
                    Debug.Log("powerUpRate:"+powerUpRate);
                    // Damage is the item's power times the weakness multiplier, minus the
                    // monster's computed defence, at least 1. For example, 100 × 1.3 = 130 − 40 =
                    // 90.
                    int damage = UnityEngine.Mathf.Max((int)(itemData.EffectVolume * powerUpRate) - enemyData.DefCalced, 1);
                    enemyData.AddDamage(damage);
                    UpdateMonsterInfo();
                    
                    bool isEnd2 = false;
                    StartCoroutine(StartMonsterDamageNumAnimation(info, damage,()=>isEnd2=true));

                    //ダメージ演出を終了待ち
                    isEnd = false;
                    StartCoroutine(MonsterAttackFlashStart(info, () => isEnd = true));  //ダメージ演出終了待ち用のデリゲート
                    SetMessage(string.Format(StringData.Get(logMsg), enemyData.MonsterName, damage), true);
                    // Each target waits for both its blink, which may call DestroyedMonster, and
                    // its number bounce, then pauses. Kills are recorded before the next target
                    // and before AddTurn checks for a win.
                    yield return new WaitUntil(() => isEnd);
                    yield return new WaitUntil(() => isEnd2);
                    yield return new WaitForSeconds(intervalEnemyAttackAfter);
                }
            }
        }
        // Afterwards a normal turn passes, so a kill is resolved through AddTurnAfter like a card
        // attack.
        AddTurn();
    }

    public void UseItemEscape(Entity_ItemData.Param itemData, string msg1)
    {
        StartCoroutine(UseItemEscapeStart(itemData, msg1));
    }

    IEnumerator UseItemEscapeStart(Entity_ItemData.Param itemData, string msg1)
    {
        SetMessage(msg1 + "\n" + itemData.Comment2, true);
        UIManager.GetInstance().DisableInput();     //入力無効化
        StartCoroutine(PlayerDamageAnimation(colorEscapeFlash));   //画面効果
        yield return new WaitForSeconds(intervalEnemyAttackPre);    //エフェクトと同じ時間を待つ
        // The item forces an escape except in boss battles. BattleEscape still refuses inside a
        // bright room and falls back to the failed-escape path there.
        BattleEscape(!IsBossBattle());
    }

    /// <summary>
    /// Rolls against three times the fastest monster's agility minus the player's evasion, with
    /// escapes never allowed in boss battles or bright rooms. The player gets away when the roll is
    /// not hit or the escape is forced, the turn counts, and the battle ends after 1 second. Every
    /// other case runs the failed-escape sequence.
    /// </summary>
    public void BattleEscape(bool isForceEscape=false)
    {
        int maxMonsterAgi = 0;
        foreach (MonsterInfo info in listMonsterInfo)
        {
            if (maxMonsterAgi < info.data.MonsterAgi)
            {
                maxMonsterAgi = info.data.MonsterAgi;
            }
        }
        // For example, fastest agility 20 and evasion 30 give a roll of 60 − 30 = 30 percent for
        // DetectFromPercent.
        bool isFailed = !Probability.DetectFromPercent(maxMonsterAgi * 3 - playerStatus.EvasionPt);
        bool isCannotEscape = IsBossBattle() || dungeonController.CurrentDungeonArea.Area == DungeonArea.TypeArea.BrightRoom;
        if ((isFailed && !isCannotEscape) || (isForceEscape && !isCannotEscape) )
        {
            playerData.AddTurn();
            SetMessage(StringData.Get(Str.BE_ESCAPE_SUCCESS), true);
            DoBattleEnd(1f);
            buttonEscape.interactable = true; 
        }
        else
        {
            StartCoroutine(BattleEscapeFailed());
        }
    }

    /// <summary>
    /// After the failure message and any heat-end message, every monster gets its turn at once and
    /// EnemyAttack runs them in agility order.
    /// </summary>
    IEnumerator BattleEscapeFailed()
    {
        DisableInput(true);
        buttonEscape.interactable = true;  //リトライに備えるのだ
        SetMessage(StringData.Get(Str.BE_ESCAPE_FAILED), true);
        yield return new WaitForSeconds(intervalBattleAfterMsg);
        if (heatGaugeManager.MinusGauge())
        {
            ShowHeatEnd();
            yield return new WaitForSeconds(intervalBattleAfterMsg);
        }
        foreach (MonsterInfo info in listMonsterInfo)
        {
            info.data.SetMyTurn();
        }
        StartCoroutine(EnemyAttack(false));
    }

    /// <summary>
    /// The button is disabled first so a second press cannot start another escape. Boss battles
    /// turn it back on right away and do nothing else.
    /// </summary>
    public void OnClickEscape()
    {
        buttonEscape.interactable = false;    
        soundManager.PlaySE (SoundManager.SE.ButtonPush, true);
        if (IsBossBattle()) {
            SetMessage(StringData.Get(Str.BE_CANNOT_ESCAPE_BATTLE), true);
            buttonEscape.interactable = true;  //リトライに備えるのだ
            return;
        }
        soundManager.PlaySE(SoundManager.SE.FootStep,true);
        cardManager.SetEnableCard (false);
        DisableInput(true);
        SetMessage(string.Format(StringData.Get(Str.BE_FMT_ESCAPE), playerData.PlayerName), true);
        StartCoroutine(DoEscapeWait(1f));
    }

    IEnumerator DoEscapeWait(float sec)
    {
        yield return new WaitForSeconds(sec);
        BattleEscape(false);
    }

    /// <summary>
    /// Pools the monster's id, gold and exp only for kills, records it as the last dead monster,
    /// and fades its image out before hiding it. The name and defence badge hide at once. The
    /// monster stays in listMonsterInfo, so slot indices keep matching.
    /// </summary>
    public void DestroyedMonster(MonsterInfo info,bool isGetExpGold=true)
    {
        // Kills are recorded for quests and pool exp and gold; escapes are not.
        if (isGetExpGold)
        {
            listDestroyedMonsterId.Add(info.data.MonsterID);
            getGold += info.data.MonsterGold;
            getExp += info.data.MonsterExp;
        }
        lastDeadMonsterInfo = info;
        dungeonController.FadeImage(info.image, intervalDamageFlash, false, () =>
        {
            HideMonster(info);
        });
        info.text.gameObject.SetActive(false);
        info.imageObjectDefDown.SetActive(false);
    }

    void HideMonster(MonsterInfo info)
    {
        info.image.enabled = false;
        info.text.gameObject.SetActive(false);
        info.imageObjectDefDown.SetActive(false);
    }


    public int GetMonsterCount()
    {
        return listMonsterInfo.Count;
    }

    /// <summary>
    /// Static so the dungeon can read or clear the in-battle flag without a BattleEvent. The flag
    /// goes through Lib.GetIntValueByBool and reads back as false when no value is stored.
    /// </summary>
    public static void SaveBattleFlag(bool isInBattle)
    {
        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_IS_IN_BATTLE), Lib.GetIntValueByBool(isInBattle));
    }

    public static bool LoadBattleFlag()
    {
        return Lib.IsFlagByInt (PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_IS_IN_BATTLE), 0));
    }

    /// <summary>
    /// Builds a per-slot key from the base key and a two-digit index before SettingData.GetKey; for
    /// example, slot 1 of "Battle.TurnCount" becomes "Battle.TurnCount.01".
    /// </summary>
    string GetMonsterKey(int index,string key)
    {
        return SettingData.GetKey(string.Format("{0}.{1:00}",key,index));
    }

    /// <summary>
    /// Returns the monster's position in the list, or −1 for null or a monster no longer listed.
    /// Save stores −1 for the last dead monster in those cases.
    /// </summary>
    int GetEnemyIndex(MonsterInfo monsterInfo)
    {
        int index = 0;
        foreach (MonsterInfo info in ListMonsterInfo)
        {
            if(monsterInfo == info){
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// Writes the whole battle state, then the heat gauge and player data. Per monster it stores
    /// its table id plus the fields that change during battle. Load must read back the same keys in
    /// the same slot order.
    /// </summary>
    public void Save()
    {
        SaveBattleFlag(IsInBattle);

		PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_SKILL_DISABLE_TURN) , SkillDisableTurn);
        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_SKILL_OLD_TYPE), SkillOldType);
        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_ENEMY_TYPE), (int)_enemyType);
        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_LAST_ENEMY_INDEX), GetEnemyIndex(lastDeadMonsterInfo));

        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_GET_GOLD), getGold);
        PreviewLabs.PlayerPrefs.SetInt(SettingData.GetKey(KEY_GET_EXP), getExp);
        PreviewLabs.PlayerPrefs.SetString(SettingData.GetKey(KEY_LIST_DESTROYED_MONSTER_ID), Lib.GetStringByIntList(listDestroyedMonsterId));
        PreviewLabs.PlayerPrefs.SetString(SettingData.GetKey(KEY_LABEL_START) , labelStart);
        PreviewLabs.PlayerPrefs.SetString(SettingData.GetKey(KEY_LABEL_END) , labelEnd);
 
		
		PreviewLabs.PlayerPrefs.SetInt (SettingData.GetKey (KEY_MONSTER_COUNT), listMonsterInfo.Count);
		for (int i = 0; i < listMonsterInfo.Count; i++) {
            Entity_MonsterData.Param data = listMonsterInfo[i].data;
            // A slot without data stores table id −1; Load then finds no table entry and skips
            // that slot.
            int monsterTableID = -1;
            if (data != null)
            {
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_TURNCOUNT), data.TurnCount);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_TURNPLUS), data.TurnPlus);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_TURNCOUNTMAX), data.TurnCountMax);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERHP), data.MonsterHp);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERMAXHP), data.HpMax);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_DROPITEMRANDOMPERCENT), data.DropItemRandomPercent);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERATK), data.MonsterAtk);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERDEF), data.MonsterDef);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERMAG), data.MonsterMag);
                PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i, KEY_MONSTERAGI), data.MonsterAgi);
                PreviewLabs.PlayerPrefs.SetFloat(GetMonsterKey(i, KEY_DOWNDEFPERCENT), data.DownDefPercent);
                monsterTableID = data.MonsterID;
			}
            PreviewLabs.PlayerPrefs.SetInt(GetMonsterKey(i,KEY_ORGMONSTERDATAID), monsterTableID);
		}
        heatGaugeManager.Save();
        playerData.Save();
    }


	/// <summary>
	/// Rebuilds the battle from saved keys: monsters are re-created from their table entries and
	/// then overwritten with the saved turn, HP and stat values. When the flag says a battle was
	/// running, Load redraws the battle screen and resumes through the tutorial, the pending start
	/// or end scenario, or AddTurnAfter.
	/// </summary>
	public void Load( )
	{
        IsInBattle = LoadBattleFlag ();

		SkillDisableTurn = PreviewLabs.PlayerPrefs.GetInt (SettingData.GetKey(KEY_SKILL_DISABLE_TURN), 0);
        SkillOldType = PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_SKILL_OLD_TYPE) , 0);
        _enemyType =(EnemyType)PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_ENEMY_TYPE) , 0);
        // −1 by default, meaning no monster has died yet; it is only turned back into a reference
        // after the list is rebuilt.
        int lastEnemyIndex = PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_LAST_ENEMY_INDEX), -1);

        getGold =PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_GET_GOLD) , 0);
        getExp = PreviewLabs.PlayerPrefs.GetInt(SettingData.GetKey(KEY_GET_EXP), 0);
        labelStart = PreviewLabs.PlayerPrefs.GetString(SettingData.GetKey(KEY_LABEL_START) , "");
        labelEnd = PreviewLabs.PlayerPrefs.GetString(SettingData.GetKey(KEY_LABEL_END) , "");

        listDestroyedMonsterId.Clear(); 
        Lib.SetIntListByString(listDestroyedMonsterId, PreviewLabs.PlayerPrefs.GetString(SettingData.GetKey(KEY_LIST_DESTROYED_MONSTER_ID), ""));
 
        listMonsterInfo.Clear();
		int countMonster = PreviewLabs.PlayerPrefs.GetInt (SettingData.GetKey( KEY_MONSTER_COUNT),0);
        
		for (int i = 0; i < countMonster; i++) {

            int monsterTableID = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_ORGMONSTERDATAID), -1);
            Entity_MonsterData.Param orgData = MonsterDataTable.GetInstance().GetItemData(monsterTableID);
            // A saved id with no table entry is skipped, which shifts later monsters into earlier
            // slots compared to the saved indices.
            if (orgData != null)
            {
                Entity_MonsterData.Param data = AddMonster(orgData);
                data.TurnCount = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_TURNCOUNT), 0);
                data.TurnPlus = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_TURNPLUS), 0);
                data.TurnCountMax = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_TURNCOUNTMAX), 0);
                data.MonsterHp = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERHP), 0);
                data.HpMax = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERMAXHP), 0);
                data.DropItemRandomPercent = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_DROPITEMRANDOMPERCENT), 0);
                // Stats default to the table values when no key was saved, while turn and HP
                // fields default to 0.
                data.MonsterAtk = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERATK), orgData.MonsterAtk);
                data.MonsterDef = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERDEF), orgData.MonsterDef);
                data.MonsterMag = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERMAG), orgData.MonsterMag);
                data.MonsterAgi = PreviewLabs.PlayerPrefs.GetInt(GetMonsterKey(i, KEY_MONSTERAGI), orgData.MonsterAgi);
                data.DownDefPercent = PreviewLabs.PlayerPrefs.GetFloat(GetMonsterKey(i, KEY_DOWNDEFPERCENT), 0.0f);
            }
		}

        if (lastEnemyIndex >= 0 && lastEnemyIndex < listMonsterInfo.Count)
        {
            lastDeadMonsterInfo = listMonsterInfo[lastEnemyIndex];
        }

        // The dungeon event is looked up from the current dungeon and floor because it is not
        // saved. The announcement always uses the normal-encounter format, whatever enemy type was
        // restored.
        if ( IsInBattle){
            heatGaugeManager.Load();
            ResetFirstBadStatusSkipFlag();
            dungeonEvent = DungeonEvent.GetInstance().GetData(dungeonController.DungeonData.Id, dungeonController.GetCurrentFloor());

            SetBGM();
            cardManager.ShowCardGuard(false, true);
            string msgFormat = "{0}";
            SetMessage(string.Format(msgFormat, GetMonstersName(EnemyType.Normal)), true);
            ShowBattleImage();
            SwitchBattleUI();
            DisableInput(true);
            if ( IsInTutorial())
            {
                if (tutorialController.phase != TutorialController.Phase.None) {
                    tutorialController.InitCommon(false);
                }
                tutorialController.Play();
            }
            else if (labelStart.Length > 0)
            {
                StartBattleStartScenario();
            }
            else if (labelEnd.Length > 0)
            {
                StartBattleEndScenario();
            }
            else
            {
                AddTurnAfter(); 
            }
		}
	}

    public bool IsInTutorial()
    {
        return tutorialController.IsInTutorial();
    }

    public void TutorialPlay()
    {
        tutorialController.PlayNext();
    }

    public void SetEnableButton(bool isEnableTop,bool isEnableBottom)
    {
        Lib.SetButtonEnable(buttonTop, isEnableTop);
        Lib.SetButtonEnable(buttonBottom, isEnableBottom);
    }

    /// <summary>
    /// Passes the state to the dungeon controller. Outside the tutorial both battle buttons are
    /// enabled only when input is allowed and the player is not paralysed, and the paralysis
    /// overlay is refreshed; in the tutorial the buttons are left to the tutorial controller.
    /// </summary>
    public void DisableInput(bool isDisable=true)
    {
        dungeonController.DisableInput(isDisable);
        if (tutorialController.IsInTutorial())
        {
        }
        else
        {
            bool isEnable = ! playerData.IsParalysis && ! isDisable;
            SetEnableButton(isEnable, isEnable);
            UpdateParalysisDisable();
        }
    }

    /// <summary>
    /// Shows a bouncing number above the monster: a heal in the recovery text, a negative value as
    /// the miss text, otherwise the damage text. The other two texts are hidden first. The action
    /// runs after the text is hidden, so callers can wait on it.
    /// </summary>
    public IEnumerator StartMonsterDamageNumAnimation(MonsterInfo info,int damage,System.Action action=null, bool isRecovery=false)
    {
        bool isDamageNum = damage >= 0;
        string msg = isDamageNum ? damage.ToString(): StringData.Get(Str.BE_MISS);
        UnityEngine.UI.Text text;
        text = isDamageNum ? ( isRecovery ? info.textRecovery : info.textDamage) : info.textMiss;
        info.textDamage.enabled = info.textRecovery.enabled = info.textMiss.enabled = false;
        text.text = msg;
        float posY =damageNumberStartPosY;
        Vector2 pos = text.GetComponent<RectTransform>().anchoredPosition;
        pos.y = posY;
        text.enabled = true;
        int countJump=0;
        int maxJump = 3;
        int plusY = 10;
        // The step time divides intervalMonsterDamage by 10·2 + 10 + 5 + 1 = 36.
        float loopCount = plusY * 2 + plusY + plusY / 2 + 1;
        float interval = intervalMonsterDamage / loopCount;
        float py = plusY;
        // Each pass rises by the current step, and the step shrinks by one after every move, so
        // each arc lands back exactly on the start height. The starting step then halves through
        // 10, 5, 2, 1 and 0. After the fourth landing the step is no longer reset, the next move
        // goes below the start, and the loop ends.
        while (pos.y >= (float)posY) {
			pos.y+=py;
			

            text.GetComponent<RectTransform>().anchoredPosition = pos;
            yield return new WaitForSeconds (interval);
			py--;
            if (pos.y == posY && countJump <= maxJump) {
                countJump++;
                plusY/=2;
                py=plusY;
            }
        }

        text.enabled=false;
        text.text="";
        if( action != null){
            action();
        }    
    }

    /// <summary>
    /// Returns a living monster picked with Lib.GetRandomValue over the living list, or null when
    /// all are dead. A new list is built on each call.
    /// </summary>
    public MonsterInfo GetRandomTarget()
    { 
        //やられてるモンスターは選ばない
        if (IsDeadAllMonsters())
        {
            //誰も残ってなかった
            return null;
        }
        List<MonsterInfo> list = new List<MonsterInfo>();
        foreach (MonsterInfo info in ListMonsterInfo)
        {
            if (!info.data.IsDead())
            {
                list.Add(info);
            }
        }
        return list[Lib.GetRandomValue(list.Count)];
    }

    //ダンジョンをリトライ
    public void ResetDungeon()
    {
        DoBattleEnd(0f,()=>{
            dungeonController.RestartDungeon();
        });
    }

    //ダンジョンをリトライ
    public void RestartFromFirstDay()
    {
        DoBattleEnd(0f,()=>{
            dungeonController.RestartFromFirstDay();
        });
    }

    //タウンへ　
    public void RestartInTown()
    {
        DoBattleEnd(0f,()=>{
            dungeonController.RestartInTown();
        });
    }

    /// <summary>
    /// Blinks the image off and on five times in 0.5 seconds, ending visible. If the monster's HP
    /// is already gone it is recorded through DestroyedMonster before the callback runs.
    /// </summary>
    public IEnumerator MonsterAttackFlashStart(MonsterInfo info, System.Action action)
    {
        if (info == null)
        {
            yield break;
        }
        for (int i = 0; i < 10; i++)
        {
            info.image.enabled = i % 2 == 0 ? false : true;
            yield return new WaitForSeconds(0.05f);
        }
        if (info.data.IsDead())
        {
            DestroyedMonster(info);
        }
        if (action != null)
        {
            action();
        }
    }

    //アイテム効果＆バトルボタン配置前に使えるアイテム使用可能でも使用不能にする
    public bool IsValidateBinding()
    {
        // True when some living monster has no extra turns yet, so the binding item still has an
        // effect.
        foreach (MonsterInfo info in listMonsterInfo)
        {
            //既に足止めの付加を所持していないことを判定
            if(!info.data.IsDead() && info.data.TurnPlus == 0) { return true; }
        }
        return false;
    }

    public void UpdateParalysisDisable()
    {
        panelParalysisDisable.SetActive(playerData.IsParalysis);
    }

    public void InitBattleTutorial()
    {
        tutorialController.SetPhase(TutorialController.Phase.None);
        BattleEventRaise(null, BattleEvent.EnemyType.Tutorial);
        dungeonController.Save();
    }

    public void EndBattleTutorial()
    {
        DungeonController dc = GetDungeonController();
        dc.SwitchTown(false);   //次のフロアから冒頭操作を開始する
    }

    public void PlayBattleMessage( string[] listMessage, System.Action action )
    {
        StartCoroutine(StartPlayBattleMessage( listMessage,action));
    }

    public void SetActiveNextButton(bool isEnable)
    {
        SetEnableButton(isEnable,false);
    }

    /// <summary>
    /// Turns the top button into "next" and shows each message for at least 0.5 seconds. A press of
    /// the top button counts only after that pause, because isPushNext is cleared when it ends. The
    /// action runs after the last message.
    /// </summary>
    IEnumerator StartPlayBattleMessage( string[] listMessage, System.Action action )
    {        
        SetTopButtonText(Str.SELECT_NEXT);
        SetBottomButtonText(Str.DUMMY_TEXT);
        SetActiveNextButton(true);
        UIManager.GetInstance().EnableInput(true);
        float intervalNoInput = 0.5f;
        foreach (string str in listMessage)
        {
            SetMessage(str,true);
            
			yield return new WaitForSeconds(intervalNoInput);
            isPushNext = false;
            
            yield return new WaitUntil(() => isPushNext);
        }
        SetActiveNextButton(false);
        action();
    }

    bool isPushNext;
    public void OnClickNextMessage()
    {
        isPushNext = true;
    }

    /// <summary>
    /// The weakening item is usable once: only in the last boss room, and only while the first
    /// monster's agility still equals its table value. After one use, agility 40 has become 20 and
    /// no longer matches.
    /// </summary>
    public bool IsCanUseItemLastBossWeakening()
    {
        if( IsInBattle && IsInLastBossRoom() ){
            Entity_MonsterData.Param data = GetMonsterData(0);
            if( data != null )
            {
                Entity_MonsterData.Param orgData = GetMonster(data.MonsterID);
                if( data.MonsterAgi == orgData.MonsterAgi )
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsInLastBossRoom()
    {
        // The last boss room is the bright room of dungeon 13 where the current floor plus one
        // equals the dungeon's MaxFloor.
        if( dungeonController.DungeonData.Id == 13 && dungeonController.DungeonData.MaxFloor == dungeonController.GetCurrentFloor()+1 && dungeonController.CurrentDungeonArea.Area == DungeonArea.TypeArea.BrightRoom )
        {
            return true;
        }
        return false;
    }

    //全能力値を 半減
    public void UseItemLastBossWeakening(Entity_ItemData.Param itemData, string msg1)
    {        
        if( ! IsCanUseItemLastBossWeakening()){
            return;
        }
        StartCoroutine(UseItemLastBossWeakeningStart(itemData, msg1));
    }

    IEnumerator UseItemLastBossWeakeningStart(Entity_ItemData.Param itemData, string msg1)
    {
        SetMessage(msg1 + "\n" + itemData.Comment2, true);
        soundManager.PlaySE(SoundManager.SE.HpRecoverry, true);
        StartPlayerHealAnimation();

        yield return new WaitForSeconds(intervalItemUse);    //エフェクトと同じ時間を待つ

        Entity_MonsterData.Param data=GetMonsterData(0);
        // Attack, defence, magic and agility are halved with integer division, so 41 becomes 20;
        // HP is not touched.
        data.MonsterAtk = data.MonsterAtk / 2;
        data.MonsterDef = data.MonsterDef / 2;
        data.MonsterMag = data.MonsterMag / 2;
        data.MonsterAgi = data.MonsterAgi / 2;

        UpdateMonsterInfo();

        AddTurn();
    }

    public void ResetHeatGauge()
    {
        heatGaugeManager.ResetGauge();
    }

    public float GetHeatGaugeAttackRate()
    {
        return heatGaugeManager.GetDamageRate();
    }

    /// <summary>
    /// Saves before announcing heat mode so a reload keeps the gauge state that started it.
    /// </summary>
    public void StartHeatUpMode( float rate )
    {
        Save();
        SetMessage(string.Format(StringData.Get(Str.CUC_FMT_HEAT_START), rate), true);
    }

    void ShowHeatEnd()
    {
        SetMessage(StringData.Get(Str.CUC_HEAT_END), true);
    }
}
