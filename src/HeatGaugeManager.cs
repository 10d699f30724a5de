/*
 * Runs a battle heat gauge UI. Added gauge points fill a bar, and each overflow past the cap
 * raises a heat rate, capped at 5. Once the rate is above 1 the heat button can be pressed and it
 * blinks. Pressing it enters heat mode, which sends a damage multiplier to the battle event.
 * MinusGauge then drains one point per call and resets everything when the gauge reaches zero.
 * InitGauge takes the gauge cap and the weapon texts from the equipped weapon, and Save/Load keep
 * the counters in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using PreviewLabs;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class HeatGaugeManager : MonoBehaviour {

	[System.Serializable]
	public class GaugeInfo {
		/// <summary>
		/// Used as the lookup key: GetGaugeInfo picks the entry whose maxGauge equals the cap
		/// InitGauge derived (7 to 10).
		/// </summary>
		public int					maxGauge = 0;		// ゲージの最大数

		public Sprite				spriteFrame = null;	// フレーム画像

		public float				barWidth = 0.0f;	// ゲージのサイズ
	}

	[SerializeField]
	private Image						imageHeatBar = null;			// 本体

	[SerializeField]
	private Text						textWeaponSkill_1 = null;		// テキスト（武器の名前＆武器のスキルの名前）

	[SerializeField]
	private Text						textWeaponSkill_2 = null;		// テキスト（武器のスキルの詳細）

	[SerializeField]
	private Image						imageHeatButton = null;			// ヒートボタン

	[SerializeField]
	private Image						imageGaugeFrame = null;			// 背景画像

	[SerializeField]
	private Image						imageHeatRate = null;			// ヒート倍率画像

	[SerializeField]
	private Image						imageWeapon = null;				// 武器画像

	[SerializeField]
	private Image						imageWeaponSymbol = null;		// 武器の分類画像

	[SerializeField]
	private Text						textWeaponSymbolRate = null;	// テキスト（武器の属性による変化の倍率）

	[SerializeField]
	private	GaugeInfo[]					listGaugeInfo = null;			// ゲージの見た目や数が違う情報

	[SerializeField]
	private	Sprite[]					listSpriteHeatRate = null;		// ヒート倍率画像のリスト

	[SerializeField]
	private BattleEvent					battleEvent = null;				// バトルイベントシステム（呼び出し元）

	[SerializeField]
	private Sprite						spriteHeatOff = null;			// 押せないイメージスプライト

	[SerializeField]
	private Sprite						spriteHeatOn = null;			// 押せるイメージスプライト

	[SerializeField]
	float addRadius = 0.1f;
	/* どれくらい溜まっているか */
	int	countGauge = 0;

	/* ゲージがいくつ溜まっていたら満タンになるのか */
	int		maxCountGauge = 0;

	/* どれくらい倍率が溜まっているか */
	int		countHeatRate = 0;
	/// <summary>
	/// UpdateGaugeData reads listSpriteHeatRate at countHeatRate - 1, so rates 1 to 5 use entries 0
	/// to 4.
	/// </summary>
	const int	maxHeatRate = 5;

	/* ヒートモード中かどうか */
	bool	isHeatMode = false;
	public bool IsHeatMode{ get{ return isHeatMode; } }

	/* ヒートモードのヘルプ表示を行ったかどうか */
	bool	isShowHeatModeOnHelp = false;

	/* ゲージの減算を１回スキップする判定 */
	bool	isSkipMinus = false;

	/* セーブ用 */
	const string KEY_COUNT_GAUGE				= "HeatGaugeManager.countGauge";
	const string KEY_COUNT_HEAT_RATE			= "HeatGaugeManager.countHeatRate";
	const string KEY_IS_HEAT_MODE				= "HeatGaugeManager.isHeatMode";
	const string KEY_IS_SHOW_HEAT_MODE_HELP		= "HeatGaugeManager.isShowHeatModeOnHelp";

	/* ヒートボタンの点滅用 */
	float radius = 0;

	/* インスタンス取得 */
	static public HeatGaugeManager GetInstance(){

		// BattleEventゲームオブジェクトにあるHeatGaugeManagerスクリプトを取得
		GameObject obj = GameObject.Find("BattleEvent");
		if (obj != null) {
			return obj.GetComponent<HeatGaugeManager>();
		}
		return null;
	}

	void Start () {
	}

	void Update () {

		// ヒートボタンの画像の透明度を更新
		UpdateHeatButtonAlpha();
	}

	/* ゲージの増加 */
	public void AddGauge( int count, bool isForce = false ) {

		// ヒートモードなら加算を行わない
		if (isHeatMode && !isForce){
			return;
		}

		// Forced adds still count up during heat mode, which is how heat mode can be refilled.
		countGauge += count;

		// ゲージが溢れたらヒート倍率を上げる
	
			while( maxCountGauge < countGauge ) {
				// ヒート倍率を更新可能ならゲージ増加
				if( countHeatRate < maxHeatRate && !isForce) {
					countGauge -= maxCountGauge;
					countHeatRate++;
				} else {
                    // ゲージを最大値に設定する
					countGauge = maxCountGauge;	
					break;
				}
			}

		// ゲージの値を更新
		UpdateGaugeData();

		// ヒートボタンが初めて押せるようになった時の説明を表示する
		if(isCanHeat() == true && isShowHeatModeOnHelp == false){

			// チュートリアル中はメッセージを出さない
			if(battleEvent.IsInTutorial() == false)
			{
				DialogOk.SetOffsetY(180.0f);
				DialogOk.Show( 0, null, Str.TUTORIAL_HEATMODE_ON, (id, result) => {

					DialogOk.SetOffsetY(180.0f);
					DialogOk.Show( 0, null, Str.TUTORIAL_HEATMODE_ON2, null );
				});
			}
			isShowHeatModeOnHelp = true;
			Save();				// 条件を満たした事を保存しておく
		}

		// forceで上げた時は今回のゲージの減算1回のみスキップする
		if( isForce ) {
			// The next MinusGauge call returns early, so the gauge just granted is not drained
			// right away.
			isSkipMinus = true;
		}
	}

	/* ゲージの減算 */
	public bool MinusGauge() {

		bool res = false;

		// HEATモード中のみ
		if( isHeatMode ) {

			// 減算を1回スキップ
			if( isSkipMinus )
			{
				isSkipMinus = false;
				return false;
			}

			if( countGauge > 0 ) {
				countGauge--;
			}

			// ゲージがなくなったら終了
			if( countGauge == 0 ) {
				isHeatMode = false;

				SoundManager.GetInstance().PlaySE( SoundManager.SE.AttackMiss, true );

				// Sets the rate back to 1 and reapplies the weapon's cap and display.
				ResetGauge();

                // HEATモードでゲージが尽きたことを返す
                res = true;
            }

			// ゲージの更新
			UpdateGaugeData();
		}

		// Also clears a skip set outside heat mode, so that skip does not carry into a later heat
		// mode.
		isSkipMinus = false;

		return res;
	}

	/* ゲージをリセットする */
	public void ResetGauge() {
		InitGauge(false);
	}

	/* パラメータの初期化 */
	public void InitGauge(bool isSave = false) {

		// ゲージの減算を１回スキップするのを解除
		isSkipMinus = false;

		// ゲージとヒート倍率を初期化
		countGauge = 0;
		// A rate of 1 means no bonus: isCanHeat needs more than 1, and GetDamageRate gives 1.0.
		countHeatRate = 1;
		isHeatMode = false;

		int maxGauge = 7;								// ゲージの最大値(攻撃力の小さい武器は最大値が小さい)

		// 装備中の武器取得
		EquipItemInfo weapon = EquipManager.GetInstance().GetEquipDataSlotItem( EquipManager.EquipType.Weapon );
		bool isWeapon = ( weapon != null );

		// 装備してる武器の種類により最大ゲージ数を変更する
		Entity_EquipData.Param.Type weaponType = isWeapon ? weapon.EquipData.GetEquipType() : Entity_EquipData.Param.Type.Max;
		// Example: a Dagger gives a cap of 8. Types not listed here and no weapon at all both give
		// 10.
		switch( weaponType ) {
			case Entity_EquipData.Param.Type.Knuckle:	maxGauge =  7; break;
			case Entity_EquipData.Param.Type.Dagger:	maxGauge =  8; break;
			case Entity_EquipData.Param.Type.Sword:
			case Entity_EquipData.Param.Type.Spear:		maxGauge =  9; break;
			// No weapon gives type Max, so the cap is 10.
			default:									maxGauge = 10; break;
		}

		// 武器の種類からゲージ数などを取得する
		GaugeInfo info = GetGaugeInfo(maxGauge);
		if( info == null ) {
			// If no entry matches, the last configured entry is used for the frame and bar width.
			info = listGaugeInfo[listGaugeInfo.Length-1];
		}

		// ゲージを初期化
		imageGaugeFrame.sprite = info.spriteFrame;
		Vector2 sizeBar = imageHeatBar.rectTransform.sizeDelta;
		sizeBar.x = info.barWidth;
		imageHeatBar.rectTransform.sizeDelta = new Vector2( sizeBar.x, sizeBar.y );
        
		imageWeapon.sprite		= !isWeapon ? null : Lib.LoadSprite( weapon.EquipData.ImagePath );
		imageWeapon.enabled		= isWeapon;

		// skillData is only read when a weapon is equipped, so the null here is never used.
		Entity_SkillData.Param skillData = !isWeapon ? null : SkillData.GetInstance().GetWeaponSkill( weapon.EquipData.GetEquipType() );
		textWeaponSkill_1.text	= !isWeapon ? "" : weapon.EquipData.TypeName + ": " + skillData.Name;
		textWeaponSkill_2.text	= !isWeapon ? "" : skillData.DescShort2;

		imageWeaponSymbol.sprite		= !isWeapon ? null : EquipWindowController.GetAttributeImage( weapon.EquipData.Attribute );
		imageWeaponSymbol.enabled		= isWeapon;
		// The attribute power text is always computed but only shown for a weapon whose attribute
		// is not None.
		textWeaponSymbolRate.text		= PlayerStatus.GetParamStringPercent(
																EquipManager.GetInstance().GetCurrentAttributePower(
																	battleEvent.AttackWeaponPlusRate, battleEvent.AttackOtherPlusRate ) );
		
		textWeaponSymbolRate.gameObject.SetActive( isWeapon && weapon.EquipData.Attribute != Entity_EquipData.Param.AttributeType.None );

        // 最大ゲージ数を設定
        maxCountGauge = maxGauge;


		// ゲージの値を更新
		UpdateGaugeData();
	}

	/* ゲージを更新する */
	public void UpdateGaugeData() {

		// ゲージの表示を更新
		imageHeatBar.fillAmount = (float)countGauge / (float)maxCountGauge;

		// 倍率ゲージを更新
		imageHeatRate.sprite = listSpriteHeatRate[countHeatRate - 1];

		// ボタンの画像を設定
		imageHeatButton.sprite = isCanHeat() ? spriteHeatOn : spriteHeatOff;
	}

	/* 最大ゲージ数を基準に内容データを取得する */
	private GaugeInfo GetGaugeInfo( int gauge_num ) {

		// The first match is returned, so if entries share a maxGauge the earlier one wins.
		foreach( GaugeInfo info in listGaugeInfo ) {
			if( info.maxGauge == gauge_num ) {
				return info;
			}
		}

		Debug.LogError( "GetGaugeInfo: not fount = " + gauge_num );
		return null;
	}


	/* セーブ */
	public void Save() {

		// Keys go through SettingData.GetKey before they are stored.
		PlayerPrefs.SetInt(SettingData.GetKey(KEY_COUNT_GAUGE), this.countGauge);
		PlayerPrefs.SetInt(SettingData.GetKey(KEY_COUNT_HEAT_RATE), this.countHeatRate);
		PlayerPrefs.SetBool(SettingData.GetKey(KEY_IS_HEAT_MODE), this.isHeatMode);
		PlayerPrefs.SetBool(SettingData.GetKey(KEY_IS_SHOW_HEAT_MODE_HELP), this.isShowHeatModeOnHelp);
	}

	/* ロード */
	public void Load() {

		// InitGauge runs first so the weapon cap and UI are set before the saved counts replace
		// the reset ones.
		InitGauge();

		this.countGauge				= PlayerPrefs.GetInt(SettingData.GetKey(KEY_COUNT_GAUGE), 0);
		this.countHeatRate			= PlayerPrefs.GetInt(SettingData.GetKey(KEY_COUNT_HEAT_RATE), 1);
		this.isHeatMode				= PlayerPrefs.GetBool(SettingData.GetKey(KEY_IS_HEAT_MODE), false);
		this.isShowHeatModeOnHelp	= PlayerPrefs.GetBool(SettingData.GetKey(KEY_IS_SHOW_HEAT_MODE_HELP), false);

		// ゲージデータの表示更新
		UpdateGaugeData();
	}

	/* ヒートボタンを押せる状態かどうか */
	private bool isCanHeat() {
		return countHeatRate > 1;
	}

	/* ヒートボタンを押した */
	public void OnClickHeatButton() {

		// ヒートモード中は押せない
		if( isHeatMode ) {
			return;
		}

		// ゲージが溜まり切っていないと押せない
		if( !isCanHeat() ) {
			// 押せない音を鳴らす
			SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss, true);
			return;
		}

		// 押した音を鳴らす
		SoundManager.GetInstance().PlaySE(SoundManager.SE.CardMatch, true);
		
		// ヒートモードを呼ぶ必要があるのでフラグを立てる
		isHeatMode = true;
		// Saved before the battle is told, so the saved state already shows heat mode as on.
		Save();

		// 戦闘シーンにヒートモードが呼ばれたことを伝える
		battleEvent.StartHeatUpMode(GetDamageRate());

		// ゲージデータの表示更新
		UpdateGaugeData();

		if ( battleEvent.IsInTutorial() ) {
			battleEvent.TutorialPlay();
		}
	}

	/* ヒートボタンの透明度を点滅制御込みで更新 */
	private void UpdateHeatButtonAlpha() {

		// 透明度
		float alpha = 1.0f;

		// ヒートモード中は常に透明度100%
		if( isHeatMode ) {
			alpha = 1.0f;

		// いつ押してもいいモードなら時間経過で点滅
		} else if( isCanHeat() ) {
			// The sine maps alpha into 0 to 1. At 0.1 per frame one blink takes about 63 frames,
			// and radius only advances while the button can be pressed.
			alpha = (Mathf.Sin( radius ) + 1.0f) * 0.5f;
			radius += addRadius;

		// それ以外なら透明度100%
		} else {
			alpha = 1.0f;
		}

		// 透明度を設定
		Color c = imageHeatButton.color;
		c.a = alpha;
		imageHeatButton.color = c;
	}

	/* 攻撃力の倍率取得 */
	public float GetDamageRate() {
		
		float res = 1.0f;
	
		if( isHeatMode ) {
			// Each rate step above 1 adds 0.5: rate 3 gives 2.0 and rate 5 gives 3.0.
			res = 1.0f + (countHeatRate-1) * 0.5f;
		}
		
		return res;
	}

	/// <summary>
	/// Puts the gauge near full with no bonus. With a cap of 7, adding 2 makes 8, which overflows
	/// into rate 2 and enables the button.
	/// </summary>
	public void SetTutorialHeatGaugeState() {
		
		// ゲージとヒート倍率を初期化
		countGauge = 6;
		countHeatRate = 1;

		// ゲージデータの表示更新
		UpdateGaugeData();
	}

	/// <summary>
	/// A rate of 2 makes the heat button pressable at once, with one point in the gauge.
	/// </summary>
	public void SetTutorialHeatGaugeState2() {
		
		// ゲージとヒート倍率を初期化
		countGauge = 1;
		countHeatRate = 2;

		// ゲージデータの表示更新
		UpdateGaugeData();
	}

}
