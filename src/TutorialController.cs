/*
 * Runs the battle tutorial as a linear sequence of Phase values, persisting progress in
 * PreviewLabs.PlayerPrefs under two keys. Awake loads the saved phase and passed flag, and
 * IsSwitchToTutorial decides whether to start from None, resume the saved phase or mark the
 * tutorial Completed. Play dispatches the current phase to a handler that does one of two things.
 * It either plays message lines with only the NEXT button active and advances when they finish, or
 * it deals set cards, shows an instruction and starts a player turn with input disabled until a
 * later NextPhase or PlayNext call. SetPhase saves most phases together with battle and player
 * data. OnEnd restores the player's cards and marks the tutorial passed, and OnCompleted ends the
 * tutorial battle.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
	// 最初にもらう武器のID
	[Header ("最初にもらう武器のID"), SerializeField]
	private int TurotialWeaponId = 1010;

	private UIManager uiManager = null;

	//チュートリアルの状態を表す
	public enum Phase
	{
		/// <summary>
		/// Phases are saved as integers and NextPhase adds one, so member order is play order and
		/// reordering changes what saved values mean; NotStart is the value used when nothing is
		/// saved.
		/// </summary>
		NotStart,
		None,
		Start,
		GetItem,
		EquipItem,
		DisableBottomButton,
		EquipItemAfter,
		UseAttackCard,
		UseDeffenceCard,
		MonsterAttack,
		UseDeffenceEnd,
		UseMagicCard,
		UseHealCard,
		UseHealCardAfter,
		LevelUpCard,
		MonsterAttack2,
		LevelUpCardAfter,
		LevelUpCard2,
		LevelUpCard2After,
		UseSkillCard,
		UseSkillCardAfter,
		HeatGaugeDesc1,
		HeatGaugeDesc2,
		HeatGaugeDesc3,
		HeatGaugeDesc4,
		HeatGaugeDesc5,
		End,
		Completed,
	}

	/// <summary>
	/// Assigning this directly saves nothing; SetPhase is the path that persists.
	/// </summary>
	public Phase phase {
		get;
		set;
	}

	private bool isPassed = false;

	// チュートリアル
	[Header ("強制的にチュートリアルを開始する場合チェックする"), SerializeField]
	private bool isTest = false;

	// バトルイベント
	[SerializeField]
	private BattleEvent _BattleEvent;

	// カード管理
	[SerializeField]
	private CardManager _CardManager;

	// アイテムデータ
	[SerializeField]
	private ItemData _ItemLoad;

	// 装備データ
	[SerializeField]
	private EquipData _EquipLoad;

	// プレイヤーデータ
	[SerializeField]
	private PlayerData playerData;

	// 戦闘ボタン
	[SerializeField]
	private GameObject panelButton;

	// 熱気ゲージ
	[SerializeField]
	private GameObject panelHeatGauge;

	// アイテム変更ボタン1
	[SerializeField]
	private Button ItemChangeButton1;

	// アイテム変更ボタン2
	[SerializeField]
	private Button ItemChangeButton2;

	// 装備変更ボタン1
	[SerializeField]
	private Button EquipChangeButton1;

	// 装備変更ボタン2
	[SerializeField]
	private Button EquipChangeButton2;

	// アイテムウィンドウのメッセージ
	[SerializeField]
	private Text ItemWindowMessage;

	// 装備ウィンドウのメッセージ
	[SerializeField]
	private Text EquipWindowMessage;

	//チュートリアル中ロックをかけるパネル

	[SerializeField]
	private GameObject TutorialLockPanel;

	[SerializeField]
	private GameObject CardLock;

	[SerializeField]
	private GameObject ItemLock;

	[SerializeField]
	private GameObject StatusLock;

	[SerializeField]
	private GameObject AdvanceLock;

	[SerializeField]
	private GameObject OptionLock;

	// デバッグ用に新データをクリアしてからロード
	[Header ("デバッグ用に新データをクリアしてからロード"), SerializeField]
	private bool isDebugResetNewData = false;

	/// <summary>
	/// PlayerPrefs keys for the saved phase and the passed flag.
	/// </summary>
	const string KEY_TUTORIAL_PHASE = "TutorialController.Phase";
	const string KEY_TUTORIAL_IS_PASSED = "TutorialController.IsPassed";

	public bool IsPassed {
		get { 
			return this.isPassed;
		}
		set { 
			this.isPassed = value;
			// The passed flag is written to PlayerPrefs on every assignment.
			PreviewLabs.PlayerPrefs.SetInt (TutorialController.KEY_TUTORIAL_IS_PASSED, Lib.GetIntValueByBool (value));
		}
	}

	// チュートリアルに飛んだかどうかを返す
	public static bool IsPassedCheck ()
	{
		// Reads the saved flag without an instance, and a missing key counts as not passed.
		return Lib.IsFlagByInt (PreviewLabs.PlayerPrefs.GetInt (KEY_TUTORIAL_IS_PASSED, 0));
	}

	//シーンから取得
	public static TutorialController GetInstance ()
	{
		// Returns null when no object named "BattleEvent" exists or it lacks this component.
		GameObject tmpGameObject = GameObject.Find ("BattleEvent");
		if (null != tmpGameObject) {
			return tmpGameObject.GetComponent<TutorialController> ();
		}
		return null;
	}

	void Awake ()
	{
		Load ();
	}

	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{

	}


	public void Load ()
	{
		this.playerData = PlayerData.GetInstance ();
		this.uiManager = UIManager.GetInstance ();

		// The saved integer is cast straight back to Phase, defaulting to NotStart.
		phase = (Phase)PreviewLabs.PlayerPrefs.GetInt (KEY_TUTORIAL_PHASE, (int)Phase.NotStart);
		isPassed = Lib.IsFlagByInt (PreviewLabs.PlayerPrefs.GetInt (KEY_TUTORIAL_IS_PASSED, 0));
	}


	//フェーズを進める
	public void SetPhase (Phase phase)
	{
		this.phase = phase;

		switch (phase) {
		// These mid-battle phases are not saved, so a reload resumes from the last saved phase;
		// quitting during MonsterAttack resumes at UseDeffenceCard.
		case Phase.GetItem:		// ここからはセーブしない
		case Phase.DisableBottomButton:
		case Phase.MonsterAttack:
		case Phase.MonsterAttack2:	
		case Phase.LevelUpCardAfter:
		case Phase.LevelUpCard2:
		case Phase.LevelUpCard2After:
		case Phase.UseSkillCard:
			Debug.Log ("Not Save Phase:" + phase.ToString ());
			break;
		default:
			// フェーズをセーブ
			SavePhase (phase);
			// Saved phases also save battle state and player data.
			_BattleEvent.Save ();

			// 砂時計と操作不能時間のセーブ
			playerData.Save (true);

			Debug.Log ("Save Phase:" + phase.ToString ());

			break;
		}
	}

	public void SavePhase (Phase phase)
	{
		PreviewLabs.PlayerPrefs.SetInt (KEY_TUTORIAL_PHASE, (int)phase);
	}

	//次のフェーズへ
	public void NextPhase (bool isPlay = true)
	{
		phase += 1;
		SetPhase (phase);
		// With isPlay false the phase only advances and is saved, and its handler does not run.
		if (isPlay) {
			Play ();
		}
	}

	//チュートリアル中か
	public bool IsInTutorial ()
	{
		// チュートリアル専用のダンジョンではないのにチュートリアル状態になっているなら、フェーズを修正する。

		Entity_DungeonData.Param dungeonData = _BattleEvent.GetDungeonController ().DungeonData;

		// チュートリアル中の場合、チュートリアル専用ダンジョン（ダンジョンID=17）でチュートリアルしているかをチェック
		if (phase != Phase.NotStart && phase != Phase.Completed && (null == dungeonData || dungeonData.Id != 17)) {
			// A tutorial phase outside dungeon 17, or with no dungeon data, is forced to Completed
			// and saved, so a saved UseMagicCard in another dungeon ends the tutorial.
			Debug.LogError ("IsInTutorial: is not tutorial dungeon!");
			phase = Phase.Completed;
			SavePhase (phase);
		}

		return phase != Phase.NotStart && phase != Phase.Completed;
	}

	// 次のフェーズを実行する
	public void PlayNext ()
	{
		NextPhase ();
	}

	// 現在のフェーズを実行する
	public void Play ()
	{
		// NotStart has no case, so Play does nothing for it.
		switch (phase) {
		case Phase.None:
			OnNone ();
			break;
		case Phase.Start:
			OnStart ();
			break;
		case Phase.GetItem:
			OnGetItem ();
			break;
		case Phase.EquipItem:
			OnEquipItem ();
			break;
		case Phase.DisableBottomButton:
			OnDisableBottomButton ();
			break;
		case Phase.EquipItemAfter:
			OnEquipItemAfter ();
			break;
		case Phase.UseAttackCard:
			OnUseAttackCard ();
			break;
		case Phase.UseDeffenceCard:
			OnUseDeffenceCard ();
			break;
		case Phase.MonsterAttack:
			OnMonsterAttack ();
			break;
		case Phase.UseDeffenceEnd:
			OnUseDeffenceEnd ();
			break;
		case Phase.UseMagicCard:
			OnUseMagicCard ();
			break;
		case Phase.UseHealCard:
			OnUseHealCard ();
			break;
		case Phase.UseHealCardAfter:
			OnUseHealCardAfter ();
			break;
		case Phase.LevelUpCard:
			OnLevelUpCard ();
			break;
		case Phase.MonsterAttack2:
			// MonsterAttack2 reuses the first enemy-attack handler.
			OnMonsterAttack ();
			break;
		case Phase.LevelUpCardAfter:
			OnLevelUpCardAfter ();
			break;
		case Phase.LevelUpCard2:
			OnLevelUpCard2 ();
			break;
		case Phase.LevelUpCard2After:
			OnLevelUpCard2After ();
			break;
		case Phase.UseSkillCard:
			OnUseSkillCard ();
			break;
		case Phase.UseSkillCardAfter:
			OnUseSkillCardAfter ();
			break;
		case Phase.HeatGaugeDesc1:
			OnHeatModeDesc1 ();
			break;
		case Phase.HeatGaugeDesc2:
			OnHeatModeDesc2 ();
			break;
		case Phase.HeatGaugeDesc3:
			OnHeatModeDesc3 ();
			break;
		case Phase.HeatGaugeDesc4:
			OnHeatModeDesc4 ();
			break;
		case Phase.HeatGaugeDesc5:
			OnHeatModeDesc5 ();
			break;
		case Phase.End:
			OnEnd ();
			break;
		case Phase.Completed:
			OnCompleted ();
			break;
		}
	}


	private void PlayScenerio (string[] list)
	{
		// Only NEXT stays enabled while the lines play, and the finish callback moves to the next
		// phase.
		EnableNextOnly ();
		this._BattleEvent.PlayBattleMessage (list, delegate() {
			this.NextPhase ();
		});
	}

	// 現在のフェーズをキャンセルして最初の状態に戻す
	private void OnNone ()
	{
		// The player's cards are backed up before the tutorial deals its own, and OnEnd restores
		// them.
		this._CardManager.Backup ();

		this.InitCommon ();

		this.NextPhase ();
	}

	// 共通初期化処理
	public void InitCommon (bool isRaise = true)
	{
		// 実質空の敵を作る
		if (isRaise) {
			// With isRaise false, no tutorial enemy is raised and only the cards and input are
			// reset.
			_BattleEvent.BattleEventRaise (null, BattleEvent.EnemyType.Tutorial, false);
		}
		this._BattleEvent.SkillOldType = 0;

		this._CardManager.TutorialSetCard (0, 0, 0, 0, 0);

		EnableNextOnly ();
	}

	// 開始の解説
	private void OnStart ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_003),
		};
		PlayScenerio (list);
	}

	//チュートリアルが始まるのに必要なものを渡す
	private void OnGetItem ()
	{
		ShowMessage (Str.TUTORIAL_004);

		// The weapon is granted, and after two seconds the tutorial advances without player input.
		EquipManager.GetInstance ().AddTestItem (TurotialWeaponId); 
		SoundManager.GetInstance ().PlaySE (SoundManager.SE.Equipping);

		uiManager.DelayFunc (2f, delegate {
			NextPhase ();
		});
	}


	/// <summary>
	/// 右下のボタンのみ有効
	/// </summary>
	private void OnEquipItem ()
	{
		// 入力無効
		_CardManager.SetEnableCard (false);
		// Cards and NEXT are disabled so that only the bottom equip button can move the tutorial
		// on.
		_BattleEvent.SetActiveNextButton (false);

		this.uiManager.SetEnableBottomEquipOnly ();		// チュートリアルできないものは入力できるようにしてはいけない
		ShowMessage (Str.TUTORIAL_005);
	}

	private void OnDisableBottomButton ()
	{
		// All bottom buttons are turned off for the rest of the battle part.
		this.uiManager.SetEnableBottomAllButton (false);
	}

	// 装備後の解説
	private void OnEquipItemAfter ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_006),
		};
		PlayScenerio (list);
	}

	// 攻撃カード
	private void OnUseAttackCard ()
	{
		// Card-dealing phases all deal set cards, show one instruction, disable all input and
		// start the player's turn; EnableInput later turns cards on only in UseAttackCard.
		_CardManager.TutorialSetCard (0, 0, 11, 0, 0);
		ShowMessage (Str.TUTORIAL_007);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// モンスターの攻撃
	private void OnMonsterAttack ()
	{
		// Input is blocked while the enemy attack coroutine runs on this component.
		_BattleEvent.DisableInput (true);
		StartCoroutine (_BattleEvent.EnemyAttack (false));
	}

	// 防御カード
	private void OnUseDeffenceCard ()
	{
		_CardManager.TutorialSetCard (0, 0, 11, 0, 0);
		ShowMessage (Str.TUTORIAL_008);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	private void OnUseDeffenceEnd ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_009),
			StringData.Get (Str.TUTORIAL_010),
		};
		PlayScenerio (list);
	}

	// 魔法カード
	private void OnUseMagicCard ()
	{
		_CardManager.TutorialSetCard (0, 0, 16, 0, 0);
		ShowMessage (Str.TUTORIAL_011);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 回復カード
	private void OnUseHealCard ()
	{
		_CardManager.TutorialSetCard (0, 0, 16, 0, 0);
		ShowMessage (Str.TUTORIAL_012);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 回復カードの後の解説
	private void OnUseHealCardAfter ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_013),
		};
		PlayScenerio (list);
	}

	// レベルアップカード
	private void OnLevelUpCard ()
	{
		_CardManager.TutorialSetCard (0, 11, 0, 11, 0);
		ShowMessage (Str.TUTORIAL_014);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	//レベルアップカード Next
	private void OnLevelUpCardAfter ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_015),
		};
		PlayScenerio (list);
	}

	// レベルアップカード2回目
	private void OnLevelUpCard2 ()
	{
		_CardManager.TutorialSetCardOne (2, 17);
		ShowMessage (Str.TUTORIAL_016);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	private void OnLevelUpCard2After ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_017),
		};
		PlayScenerio (list);
	}

	// 魔法カード(スキル)
	private void OnUseSkillCard ()
	{
		ShowMessage (Str.TUTORIAL_018);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 魔法カード(スキル)の解説
	private void OnUseSkillCardAfter ()
	{
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_019),
			StringData.Get (Str.TUTORIAL_020),//EP回復解説
		};
		PlayScenerio (list);
	}

	// 熱気モードの解説１
	private void OnHeatModeDesc1 ()
	{
		// 熱気モードの解説１
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_020A)
		};
		PlayScenerio (list);
	}

	// 熱気モードの解説２　魔法カード(回復)
	private void OnHeatModeDesc2 ()
	{
		// 魔法カード(回復)
		HeatGaugeManager.GetInstance ().SetTutorialHeatGaugeState ();
		// The heat gauge is put into its tutorial state before one set card is dealt.
		_CardManager.TutorialSetCardOne (2, 14);
		ShowMessage (Str.TUTORIAL_020B);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 熱気モードの解説３　熱気モードのチュートリアル表示
	private void OnHeatModeDesc3 ()
	{
		// 熱気モードのチュートリアル表示
		HeatGaugeManager.GetInstance ().SetTutorialHeatGaugeState2 ();
		ShowMessage (Str.TUTORIAL_020C);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 熱気モードの解説４　防御カード
	private void OnHeatModeDesc4 ()
	{
		// 防御カード
		_CardManager.TutorialSetCardOne (2, 11);
		ShowMessage (Str.TUTORIAL_020D);
		DisableAll ();
		_BattleEvent.StartPlayerTurn ();
	}

	// 熱気モードの解説５　解説1～4が終わったら解説して終了
	private void OnHeatModeDesc5 ()
	{
		// 最後の解説
		string[] list = new string[]{
			StringData.Get (Str.TUTORIAL_020E),
			StringData.Get (Str.TUTORIAL_020F),
			StringData.Get (Str.TUTORIAL_020G),
			StringData.Get (Str.TUTORIAL_020H)
		};
		PlayScenerio (list);
	}



	// チュートリアルを終了する
	private void OnEnd ()
	{
		// カードを元に戻す
		this._CardManager.Restore ();

		// Cards are restored and the battle flag cleared before saving, then the tutorial is
		// marked passed and NextPhase moves to Completed and plays it.
		this._BattleEvent.IsInBattle = false;

		_BattleEvent.Save ();
		IsPassed = true;
		playerData.Save (true);
		NextPhase ();
	}

	// 完了後
	private void OnCompleted ()
	{
		// The heat gauge is shown, the battle button panel hidden and the bottom buttons
		// re-enabled before the tutorial battle ends; cards reload two seconds after the end
		// callback.
		this.panelHeatGauge.SetActive (true);
		this.panelButton.SetActive (false);
		this.uiManager.SetEnableBottomAllButton (true);
		this._BattleEvent.DoBattleEnd (0f, delegate() {
			this._BattleEvent.EndBattleTutorial ();
			uiManager.DelayFunc (2f, delegate {
				this._CardManager.Load ();
			});
		});
	}

	public void EnableInput ()
	{
		// Only these three phases change input here, and every other phase leaves it as it is.
		switch (phase) {
		case Phase.UseAttackCard:
			EnableCardOnly ();
			break;
		case Phase.LevelUpCardAfter:
			EnableNextOnly ();
			break;
		case Phase.LevelUpCard2After:
			EnableNextOnly ();
			break;
		default:
			break;
		}
	}

	// カードのみ有効
	private void EnableCardOnly ()
	{
		// Cards only: the bottom buttons and NEXT are off, and the heat gauge is shown in place of
		// the button panel.
		this.uiManager.SetEnableBottomAllButton (false);
		_CardManager.SetEnableCard (true);
		_BattleEvent.SetActiveNextButton (false);
		this.panelButton.SetActive (false);
		this.panelHeatGauge.SetActive (true);
	}

	// NEXTボタンのみ有効
	private void EnableNextOnly ()
	{
		// NEXT only: the bottom buttons and cards are off, and the button panel is shown in place
		// of the heat gauge.
		this.uiManager.SetEnableBottomAllButton (false);
		_CardManager.SetEnableCard (false);
		_BattleEvent.SetActiveNextButton (true);
		this.panelButton.SetActive (true);
		this.panelHeatGauge.SetActive (false);
	}

	// すべての入力を無効にする
	private void DisableAll ()
	{
		// Like the cards-only state, but with the cards also turned off.
		this.uiManager.SetEnableBottomAllButton (false);
		_CardManager.SetEnableCard (false);
		_BattleEvent.SetActiveNextButton (false);
		this.panelButton.SetActive (false);
		this.panelHeatGauge.SetActive (true);
	}

	private void EnableObject (GameObject gameObject)
	{
	}

	public bool IsDisableAttack ()
	{
		// True in phases where the player must not attack: the defence, heal and both level-up
		// phases.
		switch (phase) {
		case Phase.UseDeffenceCard:
		case Phase.UseHealCard:
		case Phase.LevelUpCard:
		case Phase.LevelUpCard2:
			return true;
		default:
			return false;
		}
	}

	public bool IsDisableGuard ()
	{
		// True in phases where the player must not guard, including the attack, magic, skill and
		// two heat-gauge card phases.
		switch (phase) {
		case Phase.UseAttackCard:
		case Phase.UseMagicCard:
		case Phase.LevelUpCard:
		case Phase.LevelUpCard2:
		case Phase.UseSkillCard:
		case Phase.HeatGaugeDesc2:
		case Phase.HeatGaugeDesc4:
			return true;
		default:
			return false;
		}
	}

	// チュートリアルに切り替えるならtrue
	public bool IsSwitchToTutorial ()
	{
		// A passed tutorial is saved as Completed and not entered.
		if (this.IsPassed) {
			// チュートリアル経験済みを続行し、false
			this.SetPhase (Phase.Completed);
			return false;
		}

		// Any unpassed phase other than None resumes where it was saved, including NotStart.
		if (this.phase != Phase.None) {
			// Noneではないので、フェーズに沿って続きから実行される
			return true;
		}

		// At None, an ongoing battle marks the tutorial completed and passed; otherwise None is
		// saved and the tutorial starts from the beginning.
		if (_BattleEvent.IsInBattle) {
			//チュートリアル経験済みを続行
			this.SetPhase (Phase.Completed);
			this.IsPassed = true;
			return false;
		} else {
			// チュートリアルを初めから続行する
			this.SetPhase (Phase.None);
			return true;
		}
	}

	//チュートリアルデータ初期化
	public void ResetTutorial ()
	{
		// Clears the passed flag, and setting None saves the phase with battle and player data.
		this.IsPassed = false;
		this.SetPhase (Phase.None);
	}

	//メッセージ
	public void ShowMessage (Str str)
	{
		// Messages are looked up by string ID and shown in the battle message area.
		_BattleEvent.SetMessage (StringData.Get (str));
	}


}
