/*
 * Runs the dungeon exploration screen. It holds the current DungeonArea, turns choice-button
 * presses into moves or room actions, and redraws the background, message and choice buttons after
 * each change. SwitchDungeon, through InitData, has to run first, because it caches the singletons
 * and sets currentDungeonArea, which nearly every method reads. A press goes from OnClickSelection
 * to DoSelection to a DoSelect handler. That handler usually calls DoMove, changes
 * currentDungeonArea and then calls UpdateArea, whose SwitchImage coroutine fades, loads the new
 * background, resets the choices, raises random, battle or room events and re-enables input.
 * Player progress is written through Save, and area state through dungeonAreaManager.Save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DungeonController : MonoBehaviour {
	[SerializeField] private GameObject messageWindow1;
	[SerializeField] private GameObject selectWindow1;
	[SerializeField] private Text textMessage;
	[SerializeField] private Text textButton1;
	[SerializeField] private Text textButton2;
	[SerializeField] private Text textButton3;
	[SerializeField] private Text textButton4;
	[SerializeField] private Text textDungeonName;

	[SerializeField] private GameObject lockObject;
	[SerializeField] private GameObject inputDisablePanel;

	[SerializeField] private ItemShopWindowController itemShopWindowController;
	[SerializeField] private ShopWindowController equipShopWindowController;

	[Header("背景切り替え時のウェイト")]
	[SerializeField] private float intervalSwitchBG = 1.0f;
	[Header("状態異常メッセージがある場合のウェイト")]
	[SerializeField] private float intervalBadStatusMessage = 1.5f;	// 状態異常メッセージがある場合のウェイト
	[Header("行き止まりで無事休息できる確率")]
	[SerializeField] private float percentRestSuccess = 70;			// 行き止まりで無事休息できる確率

	// マーカー関連
	[Header("マーカーボタン")]
	[SerializeField] private Button buttonMarker;
	[SerializeField] private Image imageMarker;
	/// <summary>
	/// UpdateMarkerButton indexes this array by (int)MarkerType, so it needs one sprite per enum
	/// value, in enum order.
	/// </summary>
	[SerializeField] private Sprite[] listImageMarkerIcon;

	[SerializeField] public GameOverWindowController gameOverWindowController;

	[SerializeField] public DungeonScenarioManager dungeonScenarioManager;

	public DungeonScenarioManager GetDungeonScenarioManager() { return dungeonScenarioManager; }

	/// <summary>
	/// Half of intervalSwitchBG, which is the same length as each half of a background fade. With
	/// the default 1.0 this gives 0.5 seconds.
	/// </summary>
	public float IntervalEventImage { get { return intervalSwitchBG / 2; } }
	public Entity_DungeonData.Param DungeonData { get { return dungeonData; } }
	public TownManager TownManager { get { return townManager; } }
	public DungeonArea CurrentDungeonArea { get { return currentDungeonArea; } }
	public RandomEvent GetRandomEvent() { return randomEvent; }
	public bool IsInDungeon { get { return isInDungeon; } }
	/// <summary>
	/// While true, a Straight area in SwitchImage shows DescNoEvent without rolling a random event.
	/// SwitchImage sets it back to false at its end.
	/// </summary>
	public bool IsInLoad { get; set; }


	private Entity_DungeonData.Param dungeonData;
	private Image imageBG;

	private DungeonAreaManager dungeonAreaManager;
	/// <summary>
	/// Tells NotifyDragCard which event receives a dragged card. None and Battle hit the default
	/// case there and do nothing.
	/// </summary>
	public enum CardWait {
		None,
		RopeMagicWall,
		RopeRockFall,
		TreasureChestOpen,
		Battle,
	}
	private TownManager townManager;
	private DungeonArea currentDungeonArea;
	private PlayerData playerData;
	private SoundManager soundManager;
	private PlayerStatus playerStatus;
	private RandomEvent randomEvent;
	public CardWait CardWaitType { get; set; }

	private bool isInDungeon = false;
	/// <summary>
	/// Set by DoMove when a status message was shown. The next SwitchImage reads it and clears it.
	/// </summary>
	private bool isExistBadStatusMessage = false;
	/// <summary>
	/// The one active warp animation, or null. RemoveWapAnimation destroys it and nulls it, and
	/// SwitchImage calls that before it can show a new one.
	/// </summary>
	private SpriteAnimation spriteAnimationWarp;
	/// <summary>
	/// Set on the first click. It clears only in DisableInput(false), or in DoSelection when the
	/// pressed slot has no command.
	/// </summary>
	private bool isLockButton = false;

	// Start is called before the first frame update
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Caches the singletons and the background image, and marks the controller as in a dungeon. It
	/// has to run before any method that uses playerData, soundManager or randomEvent.
	/// </summary>
	public void InitData(TownManager townManager , Entity_DungeonData.Param dungeonData , Image imageBG) {
		isInDungeon = true;
		this.townManager = townManager;
		this.dungeonData = dungeonData;
		this.imageBG = imageBG;
		this.playerData = PlayerData.GetInstance();
		this.playerStatus = PlayerStatus.GetInstance();
		this.soundManager = SoundManager.GetInstance();
		this.dungeonAreaManager = DungeonAreaManager.GetInstance();
		this.randomEvent = RandomEvent.GetInstance();
	}

	public void SwitchDungeon(TownManager townManager , Entity_DungeonData.Param dungeonData , Image imageBG , int startIndex) {
		InitData(townManager , dungeonData , imageBG);

		// If the index is out of range, it logs an error and falls back to area 0. The fallback
		// result is not checked again.
		currentDungeonArea = dungeonAreaManager.GetDungeonArea(startIndex);
		if( currentDungeonArea == null ) {
			Debug.LogError("Invalid dungeon area index! : " + startIndex);
			startIndex = 0;
			currentDungeonArea = dungeonAreaManager.GetDungeonArea(startIndex);
		}
		// The event table is keyed by floor, so it is loaded before the first redraw rolls any
		// random event.
		UpdateEventTable();

		UpdateArea(true , true , true);
		SetVisibleWindow(true);
	}

	/// <summary>
	/// Advances the clock by 720 minutes unless isAddTime is false, as in RestartFromFirstDay and
	/// ReturnToTownForEnding. It clears the warp animation, ends any running event and closes open
	/// shops, then hands control to townManager.
	/// </summary>
	public void SwitchTown(bool isAddTime = true , Action callback = null) {
		if( isAddTime ) {
			playerData.AddTimeMinutes(720);
		}
		RemoveWapAnimation();
		randomEvent.ExitEvent();
		if( itemShopWindowController.IsOpen() ) {
			itemShopWindowController.CloseWindow();
		}
		if( equipShopWindowController.IsOpen() ) {
			equipShopWindowController.CloseWindow();
		}
		this.townManager.SwitchTown(callback);
		// Cleared before Save, so the saved IsInDungeon flag records the player as back in town.
		isInDungeon = false;
		Save();
	}

	public void SetVisibleWindow(bool isVisible) {
		selectWindow1.SetActive(isVisible);
		messageWindow1.SetActive(isVisible);
		textDungeonName.gameObject.SetActive(isVisible);
		SetVisibleMarkerButton(isVisible);
	}

	public string GetBGImagePath(DungeonArea area) {
		Entity_DungeonAreaTable.Param param = DungeonAreaTable.GetInstance().GetData(dungeonData.Id , area.Floor);
		// For a DataFileName X and a background name Y, this builds the resource path
		// Images/Stage/X/X_Y.
		return string.Format("Images/Stage/{0}/{0}_{1}" , param.DataFileName , area.GetBGName());
	}

	// 選択ボタン
	public void OnClickSelection(int index) {
		if( isLockButton ) { return; }

		isLockButton = true;

		DoSelection(index);
	}

	private void DoSelection(int index) {
		// While a random event runs, it owns the four choices. The index goes straight to the
		// event, and the area save below is skipped.
		if( randomEvent.IsEventRunning() ) {
			soundManager.PlaySE(SoundManager.SE.ButtonPush , true);
			randomEvent.DoSelection(index);
			return;
		}

		DungeonArea.AreaData area = currentDungeonArea.GetAreaData();
		DungeonArea.CmdSet cmdSet = area.cmdSet[index];
		// In the one- or two-command layout, UpdateAreaSelection draws cmdSet[1] on the third
		// button. An index of 2 with an empty cmdSet[2] is therefore served from cmdSet[1].
		if( cmdSet == null && index == 2 && area.cmdSet[1] != null ) {
			cmdSet = area.cmdSet[1];
		}
		// An empty slot releases the click lock and returns without running a command or saving.
		if( cmdSet == null ) {
			isLockButton = false;
			return;
		}
		
		switch( cmdSet.command ) {
		case DungeonArea.Command.GO:		// 進む
			DoSelectGo();
			break;
		case DungeonArea.Command.BACK:		// 戻る
			RemoveWapAnimation();
			DoSelectBack();
			break;
		case DungeonArea.Command.CHECK:		// 調べる
			DoSelectCheck();
			break;
		case DungeonArea.Command.DOWN:		// 降りる
			DoSelectDown();
			break;
		case DungeonArea.Command.DRINK:		// 飲む
			DoSelectDrink();
			break;
		case DungeonArea.Command.REST:		// 休む
			DoSelectRest();
			break;
		case DungeonArea.Command.LEFT:		// 左
			DoSelectLeft();
			break;
		case DungeonArea.Command.RIGHT:		// 右
			DoSelectRight();
			break;
		case DungeonArea.Command.ENTER:		// 入る
			DoSelectEnter();
			break;
		case DungeonArea.Command.LIGHT:		// ともす
			DoSelectLight();
			break;
		case DungeonArea.Command.EVENT_TOUCH:		// 触る
			DoSelectTouch();
			break;
		// Commands not listed here, such as event-specific choices, are passed on to randomEvent.
		default:		// それ以外はイベント側で処理
			randomEvent.DoSelection(cmdSet.command);
			break;
		}

		// This runs right after the handler returns. For dialog-driven commands (BACK to town or
		// upstairs, DOWN), it runs before the player has answered.
		dungeonAreaManager.Save();
	}

	private void ShowWarpAnimation() {
		// The animation is parented to the background object and pinned at Y = 0.
		spriteAnimationWarp = SpriteAnimation.Show(imageBG.gameObject , "Prefabs/Event/WarpStoneAnimation" , null , 0 );
		spriteAnimationWarp.SetPosY(0);
	}

	private void RemoveWapAnimation() {
		if( spriteAnimationWarp != null ) {
			spriteAnimationWarp.RemoveAnimation();
			spriteAnimationWarp = null;
		}
	}

	// 進む
	private void DoSelectGo() {
		// DoMove returns false only when status damage killed the player. In that case the
		// game-over flow has started and the area stays unchanged.
		if( DoMove(true , SoundManager.SE.FootStepShort) ) {
			currentDungeonArea = currentDungeonArea.ForwardArea;
			UpdateArea(true , true);
		}
	}

	// 戻る
	private void DoSelectBack() {
		// There are three cases: no back area means the dungeon exit, a Down-type back area means
		// the stairs up, and anything else is an ordinary step back.
		DungeonArea area = currentDungeonArea.BackArea;
		if( area == null ) {
			soundManager.PlaySE(SoundManager.SE.ButtonPush, true);
			// No re-enables input, because the lock taken in OnClickSelection is still held. Yes
			// calls DoMove(false) for the sound, time and fatigue only, without a status check,
			// then leaves for town.
			DialogYesNo.Show(0 , GetParent() , Str.DM_DIALOG_RETURN , (int id , DialogYesNo.Result result) => {
				if( result == DialogYesNo.Result.ButtonYes ) {
					DoMove(false);
					SwitchTown();
				}else{
					DisableInput(false);
				}
			});
		}else if( area.Area == DungeonArea.TypeArea.Down ) {
			soundManager.PlaySE(SoundManager.SE.ButtonPush, true);
			// Going up changes the floor, so UpdateEventTable runs before UpdateArea rolls events
			// for the new floor.
			DialogYesNo.Show(0 , GetParent() , Str.DM_DIALOG_UP , (int id , DialogYesNo.Result result) => {
				if( result == DialogYesNo.Result.ButtonYes ) {
					currentDungeonArea = area;
					UpdateEventTable();
					DoMove(false, SoundManager.SE.FootStep);
					UpdateArea(true , true);
				}else{
					DisableInput(false);
				}
			});
		}else{
			// A lit room goes back to DarkRoom when the player leaves it. On return, its Boss,
			// Monster or Treasure event stays dormant until it is lit again.
			if( DoMove(true , SoundManager.SE.FootStepShort) ) {
				if( currentDungeonArea.Area == DungeonArea.TypeArea.BrightRoom ) {
					currentDungeonArea.Area = DungeonArea.TypeArea.DarkRoom;
				}
				currentDungeonArea = area;
				UpdateArea(true , true);
			}
		}
	}

	// 調べる
	private void DoSelectCheck() {
	}

	private GameObject GetParent() {
		// Confirmation dialogs are parented to the selection window's own parent object.
		return selectWindow1.gameObject.transform.parent.gameObject;
	}


	// 降りる
	private void DoSelectDown() {
		soundManager.PlaySE(SoundManager.SE.ButtonPush , true);
		// On Yes, the forward area is the next floor down. The event table is reloaded before the
		// redraw for the same reason as going up.
		DialogYesNo.Show(0 , GetParent() , Str.DM_DIALOG_DOWN , (int id , DialogYesNo.Result result) => {
			if( result == DialogYesNo.Result.ButtonYes ) {
				currentDungeonArea = currentDungeonArea.ForwardArea;
				UpdateEventTable();
				DoMove(false, SoundManager.SE.FootStep);
				UpdateArea(true , true);
			}else{
				DisableInput(false);
			}
		});
	}

	// 泉の呑む
	private void DoSelectDrink() {
		// Input stays locked from this point. The result appears after the default 1.5-second wait
		// in DoSelectDrinkAfter.
		DisableInput(true);
		SetMessage(Str.DM_SPRING_DRINK,true);
		PlaySE(SoundManager.SE.WaterDrink);
		StartCoroutine(DoSelectDrinkAfter());
	}

	private IEnumerator DoSelectDrinkAfter(float interval = 1.5f) {
		yield return new WaitForSeconds(interval);

		DungeonArea.TypeSpring type = currentDungeonArea.GetSpringType();
		// Spring types other than Recovery and Poison keep these defaults: DUMMY_TEXT with the
		// poison sound.
		Str str = Str.DUMMY_TEXT;
		SoundManager.SE se = SoundManager.SE.Monster_Poison;
		switch( type ) {
		case DungeonArea.TypeSpring.Recovery:
			playerData.RecoverBySpring();
			str = Str.DM_SPRING_RECOVERY;
			se = SoundManager.SE.HpRecoverry;
			break;
		case DungeonArea.TypeSpring.Poison:
			playerData.SetPoison(true);
			str = Str.DM_SPRING_POISON;
			se = SoundManager.SE.Monster_Poison;
			break;
		}

		SetMessage(str,true);
		PlaySE(se);
		playerStatus.UpdateStatus();

		// Input stays disabled until the result sound has played for its full length.
		yield return new WaitForSeconds(soundManager.GetSELength(se));

		DisableInput(false);
	}

	// 休む
	private void DoSelectRest() {
		DisableInput(true);
		SetMessage(StringData.Format(Str.DM_REST_FMT , playerData.PlayerName) , true);
		PlaySE(SoundManager.SE.FootStepShort);

		StartCoroutine(DoSelectRestAfter());
	}

	/// <summary>
	/// With the default interval of 2.0, the screen fades out over 1.5 s, holds for 0.5 s and, on
	/// success, fades back in over 1.0 s.
	/// </summary>
	private IEnumerator DoSelectRestAfter(float interval = 2.0f) {

		bool isEnd = false;
		// The fade callback sets isEnd, and WaitUntil below blocks until then. isEnd is reset
		// before the second fade reuses it.
		townManager.FadeScreen(true , interval * 0.75f , () => {
			isEnd = true;
		});
		yield return new WaitUntil(() => isEnd);

		yield return new WaitForSeconds(interval * 0.25f);

		if( Probability.DetectFromPercent(percentRestSuccess) ) {
			// 休憩成功
			PlaySE(SoundManager.SE.HpRecoverry);
			playerData.RecoveryRestInDungeon();
			SetMessage(Str.DM_REST_RECOVERY,true);
			playerStatus.UpdateStatus();

			isEnd = false;
			townManager.FadeScreen(false , interval * 0.5f , () => {
				isEnd = true;
			});
			yield return new WaitUntil(() => isEnd);

			DisableInput(false);
		}else{
			// 休憩失敗
			soundManager.PlayBGM(SoundManager.BGM.Battle , false , true);
			SetMessage(Str.DM_REST_MONSTER,true);
			townManager.FadeScreen(false , 0.1f);
			yield return new WaitForSeconds(2.0f);
			BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(DungeonData.Id , GetCurrentFloor()) ,BattleEvent.EnemyType.Normal , true);
		}
	}

	//--------------------------------------
	// 左
	private void DoSelectLeft() {
		if( DoMove(true , SoundManager.SE.FootStepShort) ) {
			currentDungeonArea = currentDungeonArea.LeftArea;
			UpdateArea(true , true);
		}
	}

	//--------------------------------------
	// 右
	private void DoSelectRight() {
		if( DoMove(true , SoundManager.SE.FootStepShort) ) {
			currentDungeonArea = currentDungeonArea.RightArea;
			UpdateArea(true , true);
		}
	}

	//--------------------------------------
	// 入る
	private void DoSelectEnter() {
		if( DoMove(true , SoundManager.SE.DoorOpen) ) {
			currentDungeonArea = currentDungeonArea.ForwardArea;
			UpdateArea(true , true);
		}
	}

	//--------------------------------------
	// ともす
	private void DoSelectLight() {
		// Lights the room in place, with no DoMove, so no time or fatigue is added. The redraw
		// then triggers any Boss, Monster or Treasure event that darkness was holding back.
		currentDungeonArea.Area = DungeonArea.TypeArea.BrightRoom;
		UpdateArea(true , true);
	}

	//--------------------------------------
	// 触る
	private void DoSelectTouch() {
		// Touching warps the player to town with time added. The review prompt is passed as the
		// callback to townManager.SwitchTown.
		soundManager.PlaySE(SoundManager.SE.Warp , true);
		RemoveWapAnimation();
		SwitchTown(true , () => {
			ReviewManager.ShowReview(null);
		});
	}

	//------------------------------
	public void DoMoveWarpRoom() {
		// Only marks and saves the area state. No redraw happens here.
		currentDungeonArea.Area = DungeonArea.TypeArea.WarpRoom;
		dungeonAreaManager.Save();
	}

	/// <summary>
	/// Starts the coroutine and returns at once, so callers carry on before the redraw has
	/// finished.
	/// </summary>
	public void UpdateArea(bool isRaiseRandomEvent = true, bool isAllFade = true, bool isEndEnable = true) {
		StartCoroutine(SwitchImage(isRaiseRandomEvent , isAllFade , isEndEnable));
	}

	public Coroutine FadeImage(Image image , float interval , bool isFadeIn , Action action = null) {
		return StartCoroutine(townManager.FadeImage(image , interval , isFadeIn , action));
	}

	// 背景切り替え
	private IEnumerator SwitchImage(bool isRaiseRandomEvent, bool isAllFade, bool isEndEnable = true) {
		// The area sound is captured here, before any event below can change the area.
		SoundManager.SE se = currentDungeonArea.GetAreaData().se;

		BattleEvent.GetInstance().SwitchBattleUI(false , false);

		DisableInput(true);

		// 状態異常メッセージがある場合のみウェイトを自動挿入する
		if( isExistBadStatusMessage ) {
			isExistBadStatusMessage = false;
			yield return new WaitForSeconds(intervalBadStatusMessage);
		}

		// メッセージ表示クリア
		SetMessage("", false);

		SetEnableSelectButton(false);

		Image imageEvent = randomEvent.ImageEvent;
		if( imageEvent != null ) {
			FadeImage(imageEvent, intervalSwitchBG / 3 , false , () => {
				randomEvent.RemoveEventImage();
			});
		}

		if( isAllFade ) {
			// The background fades out over half of intervalSwitchBG. The fade back in at the end
			// uses the other half.
			Coroutine rutine = FadeImage(imageBG , intervalSwitchBG / 2 , false);
			yield return rutine;
		}
		// 背景設定
		imageBG.sprite = Lib.LoadSprite(GetBGImagePath(currentDungeonArea));

		PlayerStatus.GetInstance().UpdateStatus();
		playerData.Save(true);

		// 選択肢のリセット
		SetCurrentAreaSelection();

		// ダンジョン進行とメッセージの表示
		DungeonArea.AreaData areaData = currentDungeonArea.GetAreaData();
		DungeonArea.TypeEvent area = currentDungeonArea.Event;
		Str str = areaData.strDesc;
		DungeonArea.TypeArea type = currentDungeonArea.Area;

		RemoveWapAnimation();
		// Straight areas roll a random event unless a load is in progress. If isRaiseRandomEvent
		// is false, the roll is forced to None. A rolled event takes over the message; otherwise
		// DescNoEvent is shown after ReplaceTiredMessage.
		if(type == DungeonArea.TypeArea.Straight) {
			if(!IsInLoad) {
				RandomEvent.Type eventType = isRaiseRandomEvent ? randomEvent.GetRandomEvent() : RandomEvent.Type.None;
				string message = dungeonData.DescNoEvent;
				if( eventType != RandomEvent.Type.None ) {
					message = $"イベント発生：{eventType}";
					Debug.Log(message);
					randomEvent.InitEvent(eventType, this);
				}else{
					message = townManager.ReplaceTiredMessage(message);
					SetMessage(message , true);
				}
			}else{
				string message = dungeonData.DescNoEvent;
				SetMessage(message , true);
			}
		}else{
			// ロード中はバトルフラグの判定をスキップする
			if(!BattleEvent.LoadBattleFlag()) {
				// マヨハネにとって縁起の悪い場所からの帰還時は判定しない
				if(playerData.currentTownPlace != "MayohDeadReturn") {
					switch( currentDungeonArea.Event ) {
						case DungeonArea.TypeEvent.Boss:		// ボス
						// The boss stays Boss here. DestroyedMonster later turns it into BossEnd,
						// so until then re-entering the lit room raises the boss battle again.
						if(currentDungeonArea.Area == DungeonArea.TypeArea.DarkRoom) {
							SetMessage(str , true);
						}else{
							BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(DungeonData.Id , GetCurrentFloor()) , BattleEvent.EnemyType.Boss , false);
						}
						break;
						case DungeonArea.TypeEvent.BossEnd:	// ボス討伐済み
						// The warp animation shows in a cleared boss area unless that area is of
						// type Down.
						if(currentDungeonArea.Area != DungeonArea.TypeArea.Down) {
							ShowWarpAnimation();
						}
						SetMessage(str , true);
						break;
						case DungeonArea.TypeEvent.Monster:		// 敵部屋
						if(currentDungeonArea.Area == DungeonArea.TypeArea.DarkRoom) {
							SetMessage(str , true);
						}else{
							// The room is marked RoomEventEnd before the battle starts, so each
							// monster room fights only once, whatever the outcome.
							currentDungeonArea.Event = DungeonArea.TypeEvent.RoomEventEnd;
							BattleEvent.GetInstance().BattleEventRaise(DungeonEvent.GetInstance().GetData(DungeonData.Id , GetCurrentFloor()) , BattleEvent.EnemyType.Normal , true);
						}
						break;
						case DungeonArea.TypeEvent.SecretRoute:		// 秘密の通路
						SetMessage("秘密の通路（未実装）" , true);
						break;
						case DungeonArea.TypeEvent.Rope:			// ロープ
						randomEvent.InitEvent(RandomEvent.Type.Rope , this);
						break;
						case DungeonArea.TypeEvent.Treasure:		// 宝箱
						if(currentDungeonArea.Area == DungeonArea.TypeArea.DarkRoom) {
							SetMessage(str , true);
						}else{
							randomEvent.InitEvent(RandomEvent.Type.TreasureRare , this);
						}
						break;
						default:	// それ以外の場合
						SetMessage(str , true);
						break;
					}
				}
			}
		}

		// Input is held disabled through the fade-in, and again below, whenever the caller asks it
		// not to be re-enabled.
		if( !isEndEnable ) {
			DisableInput(true);
		}

		// 現在のダンジョン情報記載
		UpdateDungeonName();

		if(isAllFade) {
			Coroutine rutine = StartCoroutine(townManager.FadeImage(imageBG , intervalSwitchBG / 2 , true));
			yield return rutine;
		}

		// SE再生
		if( se != SoundManager.SE.Max ) {
			soundManager.PlaySE(currentDungeonArea.GetAreaData().se, false);
		}

		// 入力有効
		if(isEndEnable) {
			EnableInput();
		}else{
			DisableInput(true);
		}

		IsInLoad = false;

		Save();

	}

	public void UpdateDungeonName() {
		// The arguments are {0} the name, {1} Floor + 1 and {2} "B" unless IsUpStair. Floor 0 of a
		// downward dungeon reads "Name B1F", and Floor 2 of an upward one reads "Name 3F". ID 17
		// shows the name only.
		string strFmt = (dungeonData.Id == 17) ? "{0}" : "{0} {2}{1}F";	// ID17は特殊な表示
		Lib.SetUIText(textDungeonName, string.Format(strFmt , dungeonData.Name , (currentDungeonArea.Floor + 1) , dungeonData.IsUpStair ? "" : "B" ));
		UpdateMarkerButton();
	}

	public void SetCurrentAreaSelection() {
		DungeonArea.AreaData area = currentDungeonArea.GetAreaData();
		UpdateAreaSelection(area.cmdSet[0] , area.cmdSet[1] , area.cmdSet[2] , area.cmdSet[3]);
	}

	/// <summary>
	/// Slot 0 is null, so button numbers 1 to 4 index the array directly.
	/// </summary>
	private Text[] listTextSelection;
	private Text[] GetListTextSelection() {
		if( listTextSelection == null ) {
			listTextSelection = new Text[]{ null , textButton1 , textButton2 , textButton3 , textButton4 };
		}
		return listTextSelection;
	}

	// 矩形１つだけ上書きで選択肢変更
	public void UpdateAreaSelection(int index , DungeonArea.CmdSet cmdSet) {
		Text[] list = GetListTextSelection();
		UpdateAreaSelection(list[index] , cmdSet);
	}

	// 矩形１つだけ上書きで選択肢変更
	public void UpdateAreaSelection(Text text , DungeonArea.CmdSet cmdSet) {
		// A null command blanks the label and disables the button.
		bool isVisible = cmdSet != null;
		if( isVisible ) {
			Lib.SetUIText(text , cmdSet.strSelect);
		}else{
			Lib.SetUIText(text , "");
		}
		Lib.SetButtonEnable(GetButton(text) , isVisible);
	}

	// 矩形いっぺんに選択肢変更
	public void UpdateAreaSelection(DungeonArea.CmdSet cmdSet1, DungeonArea.CmdSet cmdSet2, DungeonArea.CmdSet cmdSet3, DungeonArea.CmdSet cmdSet4) {
		// Counts only the non-null commands. Placement below is still by parameter position, so
		// with one or two commands only cmdSet1 and cmdSet2 are drawn.
		int count = 0;
		count += cmdSet1 == null ? 0 : 1;
		count += cmdSet2 == null ? 0 : 1;
		count += cmdSet3 == null ? 0 : 1;
		count += cmdSet4 == null ? 0 : 1;

		// Three commands fill slots 1-3 with button 1 drawn as ChoiceBtn_L; four commands fill
		// all slots with buttons 1 and 3 drawn so; one or two commands use buttons 1 and 3 only,
		// with 2 and 4 hidden.
		bool doRepace13 = count >= 3;
		bool doRepace24 = count == 4;

		GetButton(textButton2).gameObject.SetActive(doRepace13);
		GetButton(textButton4).gameObject.SetActive(doRepace24);

		GetButton(textButton1).image.sprite = Lib.LoadSprite(doRepace13 ? "Images/System/ChoiceBtn_L" : "Images/System/SelectWindow");
		GetButton(textButton3).image.sprite = Lib.LoadSprite(doRepace24 ? "Images/System/ChoiceBtn_L" : "Images/System/SelectWindow");

		// ボタンにくっつくテキストの座標を微調整
		Vector3 pos = textButton1.GetComponent<RectTransform>().localPosition;
		// Button 1's label moves right by 17 units when its button uses the ChoiceBtn_L sprite.
		pos.x = doRepace13 ? 17 : 0;
		textButton1.GetComponent<RectTransform>().localPosition = pos;

		// A count of 0 hits the default case and leaves the previous labels in place.
		switch( count ) {
			default: break;
			case 1:
			case 2:
			UpdateAreaSelection(1 , cmdSet1);
			UpdateAreaSelection(2 , (DungeonArea.CmdSet)null);
			UpdateAreaSelection(3 , cmdSet2);
			UpdateAreaSelection(4 , (DungeonArea.CmdSet)null);
			return;
			case 3:
			case 4:
			UpdateAreaSelection(1 , cmdSet1);
			UpdateAreaSelection(2 , cmdSet2);
			UpdateAreaSelection(3 , cmdSet3);
			UpdateAreaSelection(4 , cmdSet4);
			return;
		}
	}

	private Button GetButton(Text text) {
		// Each choice label sits directly under its Button object.
		return text.gameObject.transform.parent.GetComponent<Button>();
	}

	// 背景のロック
	public void LockScreen(bool isLock) {
		lockObject.SetActive(isLock);
	}

	// 入力禁止
	public void DisableInput(bool isDisable) {
		// Locks or unlocks the town-level input, the bottom buttons and the four choices together.
		// Only unlocking clears isLockButton.
		townManager.SetInputDisable(isDisable);

		UIManager.GetInstance().EnableBottomButton(!isDisable);
		SetEnableSelectButton(!isDisable);

		if( !isDisable ) {
			isLockButton = false;
		}
	}

	// 入力許可
	public void EnableInput() {
		DisableInput(false);
	}

	//-----------------------------------
	// 移動 bad:状態異常チェック ， se:効果音
	private bool DoMove( bool isCheckBadStatus = true , SoundManager.SE se = SoundManager.SE.FootStepShort ) {
		DisableInput(true);

		isExistBadStatusMessage = false;
		if( isCheckBadStatus ) {
			string message = BattleEvent.GetInstance().CheckBadStatusAndGetMessage("" , true);
			// On death, the game-over flow begins and input stays disabled.
			if( playerData.IsDead() ) {
				// GAME OVER
				MoveGameOver(message);
				return false;
			}else{
				if( message.Length > 0 ) {
					// 状態異常メッセージが設定されている場合
					SetMessage( message , true );
					isExistBadStatusMessage = true;
					se = SoundManager.SE.Max;
				}
			}

			playerStatus.UpdateStatus();
		}

		// SE再生
		soundManager.PlaySE(se , true);
		// プレイヤーの時間追加
		playerData.AddTimeMinutes(0);
		playerData.AddTired(1);

		return true;
	}

	// テキスト表示
	public void SetMessage(string msg, bool isEffect = true) {
		townManager.SetMessage(textMessage , msg , isEffect);
	}

	// テキスト表示
	public void SetMessage(Str str , bool isEffect = true) {
		SetMessage(StringData.Get(str) , isEffect);
	}

	// SE発音
	private void PlaySE(SoundManager.SE se) {
		// Guards against a call made before InitData has cached the sound manager.
		if( soundManager != null ) {
			soundManager.PlaySE(se , true);
		}
	}

	// 確率情報を初期化
	private void UpdateEventTable() {
		// Hit percentages are keyed by dungeon ID and floor, so this is called whenever the floor
		// changes.
		RandomEvent.GetInstance().InitPercent(dungeonData.Id , currentDungeonArea.Floor );
	}

	//-------------------------------------
	// 選択肢のボタンのみ有効・無効を切り替え

	public void SetEnableSelectButton(int index , bool isEnable) {
		Text[] list = GetListTextSelection();
		Lib.SetButtonEnable(GetButton(list[index]) , isEnable);
	}

	public void SetEnableSelectButton(bool isEnable) {
		SetEnableSelectButton(1, isEnable);
		SetEnableSelectButton(2, isEnable);
		SetEnableSelectButton(3, isEnable);
		SetEnableSelectButton(4, isEnable);
	}

	// 選択肢を非表示にする
	public void ClearSelection() {
		UpdateAreaSelection(1 , null);
		UpdateAreaSelection(2 , null);
		UpdateAreaSelection(3 , null);
		UpdateAreaSelection(4 , null);
	}

	// アイテムショップウインドウを開く
	public void OpenItemShopWindow(string itemIdList) {
		this.itemShopWindowController.OpenWindow(itemIdList, ItemShopWindowController.AreaType.Dungeon);
	}

	// 装備ショップウインドウを開く
	public void OpenEquipShopWindow(string itemIdList) {
		this.equipShopWindowController.OpenWindow(itemIdList, ShopWindowController.AreaType.Dungeon);
	}

	//-------------------------------------
	// 現在の階数を取得
	public int GetCurrentFloor() {
		return currentDungeonArea.Floor;
	}

	// ウェイト後にアクションを実行する
	public void WaitAction(float interval , Action action) {
		StartCoroutine(WaitActionStart(interval,action));
	}

	private IEnumerator WaitActionStart(float interval , Action action) {
		yield return new WaitForSeconds(interval);
		if( action != null ) {
			action();
		}
	}

	public void NotifyDragCard(CardStatus cardStatus) {
		// Cards are disabled before routing. CardWaitType is not reset here.
		CardManager.GetInstance().SetEnableCard(false);
		switch( CardWaitType ) {
			default:	break;
			case CardWait.RopeMagicWall:
				randomEvent.DragCardInRopeMagicWall(cardStatus.CardLevel);
				break;
			case CardWait.RopeRockFall:
				randomEvent.DragCardInRopeRockFall(cardStatus.CardLevel);
				break;
			case CardWait.TreasureChestOpen:
				randomEvent.TreasureUnlock(cardStatus);
				break;
		}
	}

	//------------------
	// インスタンスデータ保管
	public void Save() {
		// The area index is written only when there is a current area. Otherwise the last saved
		// index is kept.
		playerData.IsInDungeon = IsInDungeon;
		playerData.dungeonId = dungeonData.Id;
		if(currentDungeonArea != null ) {
			playerData.dungeonAreaIndex = currentDungeonArea.Index;
		}
		playerData.Save(true);
	}

	//------------------
	// 選択肢ウインドウ表示のON/OFF
	public void SetVisibleSelectWindow(bool isVisible) {
		selectWindow1.gameObject.SetActive( isVisible );
	}

	//------------------
	// メッセージウインドウ表示のON/OFF
	public void SetVisibleMessageWindow(bool isVisible) {
		messageWindow1.gameObject.SetActive(isVisible);
	}

	//-----------------------
	// モンスターが倒された場合
	public void DestroyedMonster() {
		// Only a Boss event is changed here, becoming BossEnd. Monster rooms are already marked
		// before their battle starts.
		if(currentDungeonArea.Event == DungeonArea.TypeEvent.Boss) {
			currentDungeonArea.Event = DungeonArea.TypeEvent.BossEnd;
			dungeonAreaManager.Save();
			Save();
		}
	}

	// ダンジョンのレベル情報を取得
	public int GetDungeonLevel() {
		// Falls back to level 1 before any dungeon data is set.
		if(DungeonData == null ) return 1;
		return DungeonData.Level;
	}

	/// <summary>
	/// Restores the battle state first. If the player is dead and not in a battle, the game-over
	/// screen opens after 1 second with the status message.
	/// </summary>
	public void Load() {
		//--------------------------------
		// 現在状態異常ならゲームオーバー画面まで戻す
		BattleEvent btl = BattleEvent.GetInstance();

		btl.Load();

		string badStatusMsg = btl.CheckBadStatusAndGetMessage("" , false);
		if( playerData.IsDead() && !btl.IsInBattle ) {
			// GAME OVER
			UIManager.GetInstance().DelayFunc(1.0f , () => MoveGameOver(badStatusMsg));
		}
	}

	//-------------------------
	// ダンジョンの最初からやり直す
	public void RestartDungeon() {
		// Re-enters the same dungeon at area 0 with a full redraw.
		SwitchDungeon(townManager , dungeonData , imageBG , 0);
	}

	//-------------------------------------
	// ゲームオーバー画面からゲーム開始後最初の日からやり直す
	public void RestartFromFirstDay() {
		playerData.RestartFromFirstDay();
		// Sets the same marker string that SwitchImage compares against to skip room events.
		playerData.currentTownPlace = TownController.TownPlace.MayohDeadReturn.ToString();	// マヨハネにとって縁起の悪い場所からの帰還時は判定しない
		SwitchTown(false);
	}

	//-------------------------------------
	// きのみの木の前に帰還する
	public void RestartInTown() {
		playerData.RecoveryResurrection();
		playerData.currentTownPlace = TownController.TownPlace.MayohDeadReturn.ToString();	// マヨハネにとって縁起の悪い場所からの帰還時は判定しない
		SwitchTown();
	}

	//-------------------------------------
	// エンディングに進み街へ戻る
	public void ReturnToTownForEnding() {
		playerData.RecoveryResurrection();
		playerData.currentTownPlace = TownController.TownPlace.EndingMayoh.ToString();		// マヨハネのエンディング進行中からの帰還時
		// Returns to town without adding the 720 minutes.
		SwitchTown(false);
	}

	//-------------------------------------
	// ゲームオーバー画面から復帰
	public void ReturnFromGameOver() {
		// Shows the area description again, resumes the music and unlocks input.
		SetMessage(currentDungeonArea.GetAreaData().strDesc);
		soundManager.RestartBGM();// BGM再開
		EnableInput();
	}

	/// <summary>
	/// The message, save and sound play at once. The game-over window opens after
	/// intervalDeadByBadStatus and receives this controller and the callback.
	/// </summary>
	public void MoveGameOver(string msg , Action action = null) {
		SetMessage(msg);
		DisableInput(true);
		playerData.Save();
		playerStatus.UpdateStatus();
		// BGMを一度かき消す
		soundManager.StopBGM();
		// プレイヤーのソウルが体から離れるSEの再生
		soundManager.PlaySE(SoundManager.SE.SoulTransfer, true);
		// 少し間をあけてゲームオーバー画面へ
		UIManager.GetInstance().DelayFunc(BattleEvent.GetInstance().intervalDeadByBadStatus , () => gameOverWindowController.OpenWindow(this , action));
	}

	//-------------------------
	// マーカー情報の表示・非表示
	public void SetVisibleMarkerButton(bool isVisible) {
		buttonMarker.gameObject.SetActive(isVisible);
	}

	//-------------------------
	// マーカー情報の更新
	public void UpdateMarkerButton() {
		DungeonAreaManager.MarkerType markerType = dungeonAreaManager.GetMarkerIcon( currentDungeonArea.Index );
		// The marker enum value is used as the sprite index.
		imageMarker.sprite = listImageMarkerIcon[(int)markerType];
	}

	//-------------------------
	// マーカー情報の登録
	public void OnClickMarkerButton() {
		// This dialog has no parent object and does not lock input. Yes stores the current area
		// index as the marker and refreshes the icon.
		DialogYesNo.Show( 0 , null , Str.DM_DIALOG_SET_MARKER , (int dialogId , DialogYesNo.Result result) => {
			if( result == DialogYesNo.Result.ButtonYes ) {
				dungeonAreaManager.SaveMarkerIndex(currentDungeonArea.Index);
				UpdateMarkerButton();
			}
		});
	}

}
