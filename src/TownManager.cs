/*
 * Runs the town screen. At startup it either restores the saved town scenario or rebuilds and
 * reloads the dungeon the player was in. It moves between places and the dungeon with timed fades,
 * and routes the bottom-bar buttons to the item, equip, status, setting and stage-select windows.
 * Every place change goes through MovePlace, which starts FadeMovePlace: that coroutine advances
 * game time, picks the BGM, fades out, calls SwitchPlace, fades back in and then runs an optional
 * callback. OpenWindow toggles one window and closes the others, and CloseWindow resets button
 * icons and fires a one-shot close action registered through the WindowType overload. SwitchPlace
 * and InnRestStart both check the day-30 limit and hand over to ReturnFirstDayForce.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// 街のシナリオを管理する
public class TownManager : MonoBehaviour {
	/// <summary>
	/// Seconds for a full fade. It is also the unit for the waits in the rest and town-switch
	/// sequences, and FadeMovePlace fades the character in over a quarter of it.
	/// </summary>
	[SerializeField]
	private float intervalFade = 1.0f;
	[SerializeField]
	private float intervalTick = 0.1f;
	[Header("街での移動時に経過する時間（分）")]
	[SerializeField]
	private int elapsedMinutesMovetown = 30;
	[Header("表通りで誰かに合う確率（%）")]
	[SerializeField]
	public int percentMeetStreet = 30;
	[Header("裏通りで誰かに合う確率（%）")]
	[SerializeField]
	public int percentMeetBackStreet = 20;
	[SerializeField]
	private ScenarioManager scenarioManager = null;
	[SerializeField]
	private PlayerStatus playerStatus = null;
	[SerializeField]
	private TextMessageManager textMessageManager = null;
	[SerializeField]
	private EquipWindowController equipWindowController = null;
	[SerializeField]
	private ItemWindowController itemWindowController = null;
	[SerializeField]
	private ShopWindowController shopWindowController = null;
	[SerializeField]
	private ItemShopWindowController itemShopWindowController = null;
	[SerializeField]
	private TalkWindowController talkWindowController = null;
	[SerializeField]
	private QuestWindowController questWindowController = null;
	[SerializeField]
	private StageSelectWindowController stageSelectWindowController = null;
	[SerializeField]
	private DungeonController dungeonController = null;
	[SerializeField]
	private CharacterSelectWindowController characterSelectWindowController = null;
	[SerializeField]
	private StorageWindowController storageWindowController = null;
	[SerializeField]
	private Image imageBG = null;
	[SerializeField]
	private Image imageCharacter = null;
	[SerializeField]
	private Image imageFadeScreen = null;
	[SerializeField]
	private Text textMessage = null;
	[SerializeField]
	private Text textSelect1 = null;
	[SerializeField]
	private Text textSelect2 = null;
	[SerializeField]
	private Text textSelect3 = null;
	[SerializeField]
	private Text textSelect4 = null;
	[SerializeField]
	private GameObject itemWindow = null;
	[SerializeField]
	private GameObject equipWindow = null;
	[SerializeField]
	private GameObject statusWindow = null;
	[SerializeField]
	private GameObject settingWindow = null;
	[SerializeField]
	private GameObject stageSelectWindow = null;
	[SerializeField]
	private GameObject talkWindow = null;
	[SerializeField]
	private GameObject questWindow = null;
	[SerializeField]
	private Sprite spriteItem = null;
	[SerializeField]
	private Sprite spriteEquip = null;
	[SerializeField]
	private Sprite spriteMove = null;
	[SerializeField]
	private Sprite spriteStatus = null;
	[SerializeField]
	private Sprite spriteSetting = null;
	[SerializeField]
	private Sprite spriteClose = null;
	[SerializeField]
	private Button buttonItem = null;
	[SerializeField]
	private Button buttonEquip = null;
	[SerializeField]
	private Button buttonMove = null;
	[SerializeField]
	private Button buttonStatus = null;
	[SerializeField]
	private Button buttonSetting = null;
	[SerializeField]
	private GameObject inputDisablePanel = null;
	[SerializeField]
	private GameObject messageWindow2 = null;
	[SerializeField]
	private GameObject selectWindow2 = null;

	/// <summary>
	/// Selects which window's closing fires the action registered by OpenWindow(WindowType,
	/// Action). Quest has no bottom-bar button.
	/// </summary>
	public enum WindowType {
		Item,
		Equip,
		Quest,
		Status,
		Setting
	}
	private TownData currentTownData = null;
	private PlayerData playerData = null;
	private SoundManager soundManager = null;
	/// <summary>
	/// One-shot callback. CloseWindow runs it and clears it when the window it closes matches
	/// windowTypeCloseAction.
	/// </summary>
	private System.Action actionCloseBottomButton = null;
	/// <summary>
	/// Area index passed to dungeonController.SwitchDungeon. It is set from save data in Init, from
	/// the argument in SwitchTownToDungeon, and to 0 in OpenBattleTutorial.
	/// </summary>
	private int startDungeonAreaIndex = 0;
	private WindowType windowTypeCloseAction;

	// Start is called before the first frame update
	void Start()
	{
		// Singletons are fetched before Init because Init and all later coroutines read playerData
		// and soundManager.
		playerData = PlayerData.GetInstance();
		soundManager = SoundManager.GetInstance();

		Init();
	}

	// Update is called once per frame
	void Update()
	{
		
	}

	// 初期化
	private void Init() {
		// Closes the quest window and every bottom window, and clears the message without
		// animation, so startup begins with a clean screen.
		OpenWindow(null);
		SetMessage("", false);

		// Resuming in the dungeon regenerates the saved dungeon and moves there without elapsed
		// time or fade. With no fade, FadeMovePlace never yields, so the whole move and the Load
		// callback run inside this call.
		if(playerData.IsInDungeon) {	// ダンジョンデータあり
			Entity_DungeonData.Param data = DungeonData.GetInstance().GetData(playerData.dungeonId);
			startDungeonAreaIndex = playerData.dungeonAreaIndex;
			DungeonAreaManager.GetInstance().Generate(data.Id, true);
			dungeonController.IsInLoad = true;

			MovePlace(TownData.Place.Dungeon, false, false, () => {
				dungeonController.Load();
			}); // ダンジョンに戻る
		}
		else {	// ダンジョンデータなし=街
			// In town, the scenario is resumed from saved state rather than through SwitchPlace.
			scenarioManager.RestoreScenario();
		}

		UpdateStatus();
	}

	// シナリオ箇所切り替え
	private void SwitchPlace(TownData.Place place) {
		// The dungeon goes to SwitchDungeon. Any other place sets currentTownData, which
		// OnClickDungeonList later reads, and picks a background for night or midnight.
		if(place == TownData.Place.Dungeon) {
			SwitchDungeon();
		}
		else {	// ダンジョン以外（街）
			TownData data = TownData.GetTownData(place);
			currentTownData = data;
			SetBGImage("Images/Stage/" + data.GetImageName(playerData.IsNight(), playerData.IsMidNight()));

			// 期限を過ぎたら0日目に戻す
			if(playerData.GetTrueDay() >= 30 && !scenarioManager.IsInEnding()) {
				playerData.SetLastMinutes();
				playerStatus.UpdateStatus();
				ReturnFirstDayForce();
				return;
			}
			scenarioManager.ExecCommand(true);	// 指定箇所からシナリオ再開
		}
	}

	// 切り換え
	public void SwitchTown(System.Action callback = null) {
		StartCoroutine(SwitchTownAnimation(callback));
	}
	/// <summary>
	/// Uses the dungeon already built by DungeonAreaManager.Generate, so every caller must call
	/// Generate before moving to TownData.Place.Dungeon, as Init, SwitchTownToDungeon and
	/// OpenBattleTutorial do.
	/// </summary>
	private void SwitchDungeon() {
		// 街のUIを非表示
		SetVisibleTownWindow(false);
		selectWindow2.SetActive(false);

		// ダンジョンデータ取得
		Entity_DungeonData.Param dungeonData = DungeonAreaManager.GetInstance().Dungeon;

		CardManager.GetInstance().ShowCardGuard(true, true);
		dungeonController.SwitchDungeon(this, dungeonData, imageBG, startDungeonAreaIndex);

		// キャラ画像を非表示
		SetCharaImage("");
	}

	// 街のウィンドウの表示切り替え
	public void SetVisibleTownWindow(bool isVisible) {
		messageWindow2.SetActive(isVisible);
		selectWindow2.SetActive(isVisible);
	}

	// 項目ボタン
	public Button GetSelectionButtonByText(Text text) {
		// Expects each choice Text to be a direct child of its Button object; GetComponent returns
		// null if it is not.
		return text.transform.parent.gameObject.GetComponent<Button>();
	}
	public void SetEnableSelectButton(Text text, bool isEnable) {
		Lib.SetButtonEnable(GetSelectionButtonByText(text), isEnable);
	}

	// 場所移動
	public void MovePlace(TownData.Place place, bool isElapseTime, bool isFade, System.Action action = null) {
		StartCoroutine(FadeMovePlace(place, isElapseTime, isFade, action));
	}

	/// ボタン ////////////////////////////////////////////////////////////////////////////////////
	// 項目
	public void OnClickSelectButton(int index) {
		// Buttons are disabled and cleared before dispatch so a second tap cannot pick again. The
		// index goes to the talk window while it is offering choices, and to the scenario
		// otherwise.
		PlayButtonSE();
		DisableSelection();
		ClearSelection();

		// 会話ウィンドウ中であれば会話ウィンドウの選択肢、それ以外ならシナリオの選択肢
		if (talkWindowController.IsSelect) {
			talkWindowController.OnSelect(index);
		}
		else {
			scenarioManager.SelectJump(index);
		}
	}
	// ウィンドウに対応するボタン
	private Button GetWindowButton(GameObject gameObject) {
		// Returns null for questWindow and any unknown object, which ChangeButtonSprite ignores.
		if(gameObject == itemWindow) return buttonItem;
		if(gameObject == equipWindow) return buttonEquip;
		if(gameObject == statusWindow) return buttonStatus;
		if(gameObject == settingWindow) return buttonSetting;
		if(gameObject == stageSelectWindow) return buttonMove;
		return null;
	}
	// ウィンドウアイコンの切替
	private Sprite GetButtonSprite(Button button, bool isClose) {
		// isClose gives the close icon. Otherwise the button's own icon is used, falling back to
		// the close icon for an unknown button.
		Sprite sprite = spriteClose;

		if(!isClose) {
			if(button == buttonItem) sprite = spriteItem;
			if(button == buttonEquip) sprite = spriteEquip;
			if(button == buttonStatus) sprite = spriteStatus;
			if(button == buttonSetting) sprite = spriteSetting;
			if(button == buttonMove) sprite = spriteMove;
		}

		return sprite;
	}

	/// <summary>
	/// Null closes everything. A non-null window is toggled: if it was hidden it opens, its
	/// contents refresh and its button shows the close icon; if it was open it goes through
	/// CloseWindow. Either way all other bottom windows are then closed, e.g. opening equip while
	/// item is open closes item.
	/// </summary>
	private void OpenWindow(GameObject window) {
		if(window == null) {
			questWindowController.CloseWindow();
		}
		else {
			questWindowController.CloseWindow();
			bool isActive = !window.activeSelf;
			window.SetActive(isActive);
			ChangeButtonSprite(GetWindowButton(window), isActive);
			if(isActive) {
				if(window == itemWindow) {
					itemWindowController.UpdateItemList(true);
				}
				if(window == equipWindow) {
					equipWindowController.UpdateItemList();
				}
				if(window == stageSelectWindow) {
					stageSelectWindowController.OpenWindow(this);
				}

				// Each time a window opens during the tutorial, the tutorial advances one step.
				if(TutorialController.GetInstance().IsInTutorial()) {
					TutorialController.GetInstance().PlayNext();
				}
			}
			else {
				CloseWindow(window);
			}
		}
		
		// 他のウィンドウを閉じる
		if (window != itemWindow) {
			// Already-closed windows pass through CloseWindow again, which resets their icons and
			// can fire a pending close action that matches them.
			CloseWindow(itemWindow);
		}
		if (window != equipWindow) {
			CloseWindow(equipWindow);
		}
		if (window != statusWindow) {
			CloseWindow(statusWindow);
		}
		if (window != settingWindow) {
			CloseWindow(settingWindow);
		}
		if (window != stageSelectWindow) {
			CloseWindow(stageSelectWindow);
		}
	}
	/// <summary>
	/// Clears the shop and organize flags so the next plain open is in normal mode. The registered
	/// action fires only for the matching window and is then nulled, so it runs at most once.
	/// </summary>
	private void CloseWindow(GameObject window) {
		if(window == null) {
			Debug.Log("window is not setting");
			return;
		}
		window.SetActive(false);
		ChangeButtonSprite(GetWindowButton(window), false);
		// ウィンドウの特別な処理
		if(window == itemWindow) {
			itemWindowController.IsShop = false;
			SetItemWindowControllerIsInOrganize(false);
		}
		if(window == equipWindow) {
			equipWindowController.IsShop = false;
		}

		// アクションの実行
		if(actionCloseBottomButton != null) {
			bool isExecAction = false;
			switch(windowTypeCloseAction) {
				case WindowType.Item:
					isExecAction = (window == itemWindow);
					break;
				case WindowType.Equip:
					isExecAction = (window == equipWindow);
					break;
				case WindowType.Quest:
					isExecAction = (window == questWindow);
					break;
				case WindowType.Status:
					isExecAction = (window == statusWindow);
					break;
				case WindowType.Setting:
					isExecAction = (window == settingWindow);
					break;
			}
			
			if(isExecAction) {
				actionCloseBottomButton();
				actionCloseBottomButton = null;
			}
		}
	}
	public void OnClickItem() {
		PlayButtonSE();
		OpenWindow(itemWindow);
	}
	public void OnClickEquip() {
		PlayButtonSE();
		// IsShop is cleared first so the bottom-bar equip window opens in normal mode even after a
		// sell window.
		equipWindowController.IsShop = false;
		OpenWindow(equipWindow);
	}
	// 移り先のウィンドウを開く
	public void OnClickMove() {
		OnClickDungeonList();
	}
	/// <summary>
	/// Presses are ignored during the opening. In the dungeon, isOpenDungeonList toggles stage
	/// select. Otherwise a tap closes whichever of stage select or quest is open, or, if neither
	/// is, closes everything and opens the check-quest window.
	/// </summary>
	public void OnClickDungeonList(bool isOpenDungeonList = false) {
		PlayButtonSE();

		if (scenarioManager.IsInOpening()) {
			Debug.Log("現在、オープニング中はボタン押下を無視しています");
			return; 
		}

		if (dungeonController.IsInDungeon) {
			// ダンジョンの場合
			if (isOpenDungeonList) {
				// ダンジョンリストを開く際
				OpenWindow(stageSelectWindow);
				return;
			}
			else if (stageSelectWindow.activeSelf) {
				// すでに開いてて閉じる場合
				CloseWindow(stageSelectWindow);
				ChangeButtonSprite(buttonMove, false);
				return;
			}
			else if (questWindow.activeSelf) {
				// すでに開いてて閉じる場合
				questWindowController.CloseWindow();
				ChangeButtonSprite(buttonMove, false);
				return;
			}
			else {
				// それ以外の場合
				OpenWindow(null);
				// The quest window has no button of its own, so the move button's icon is switched
				// here by hand.
				OpenCheckQuestWindow(true);
				ChangeButtonSprite(buttonMove, true);
				return;
			}
		}

		// ダンジョン出ない場合＝街
		switch (currentTownData.place) {
			case TownData.Place.BackStreet:
			case TownData.Place.Street:
				Debug.Log("Open Quest Window");
				if (stageSelectWindow.activeSelf) {
					// すでに開いてて閉じる場合
					CloseWindow(stageSelectWindow);
				}
				else if (questWindow.activeSelf) {
					// すでに開いてて閉じる場合
					questWindowController.CloseWindow();
					// Closing the quest window here also closes stage select.
					CloseWindow(stageSelectWindow);
				}
				else {
					// それ以外の場合
					OpenWindow(stageSelectWindow);
				}
				break;
			default:
				OpenWindow(null);
				scenarioManager.ResetSelectionIndex();
				ReturnScenario(null, true);
				break;
		}
	}
	public void OnClickStatus() {
		PlayButtonSE();
		OpenWindow(statusWindow);
	}
	public void OnClickSetting() {
		PlayButtonSE();
		OpenWindow(settingWindow);
	}
	// ウィンドウアイコンの切替
	private void ChangeButtonSprite(Button button, bool isClose) {
		if(button == null) return;	// クエストウィンドウにはボタンがない
		button.image.sprite = GetButtonSprite(button, isClose);
	}

	// ゲーム進行を遮りたい際に使用する
	public void SetInputDisable(bool isDisable) {
		// Shows or hides the panel that FadeMovePlace raises for the whole move.
		inputDisablePanel.SetActive(isDisable);
	}

	// 表示箇所移動
	private IEnumerator FadeMovePlace(TownData.Place place, bool isElapseTime, bool isFade, System.Action action = null) {
		// Input stays blocked from here until after the fade-in, and is released before the
		// callback runs.
		SetInputDisable(true);
		// Character fade-in length, e.g. intervalFade 1.0 gives 0.25 s.
		float charInterval = intervalFade / 4.0f;
		bool isDungeon = place == TownData.Place.Dungeon;

		if(isElapseTime && isFade) {
			playerData.AddTimeMinutes(elapsedMinutesMovetown);
		}

		// BGM変更
		SoundManager.BGM nextBGM = GetBGM(place);
		SoundManager.BGM currentBGM = soundManager.GetCurrentBGM();
		bool isForcePlayBGM = (currentBGM != SoundManager.BGM.Max && currentBGM != nextBGM) && isFade;

		// フェードアウト
		if(isFade) {
			// Only the background fade is awaited. The character fades out in a quarter of the
			// time so it disappears first, and for the dungeon the full-screen overlay fades in as
			// well.
			var coroutine = StartCoroutine(FadeImage(imageBG, intervalFade, false));
			StartCoroutine(FadeImage(imageCharacter, intervalFade/4, false));
			if(isDungeon) {
				FadeScreen(true);
			}
			
			yield return coroutine;
			// Status is refreshed while the screen is dark so the time change shows on arrival.
			playerStatus.UpdateStatus();
		}

		// May end in ReturnFirstDayForce instead of resuming the scenario.
		SwitchPlace(place);

		// BGM再生
		soundManager.PlayBGM(nextBGM, false, true);
		
		// フェードイン
		if(isFade) {
			if(isDungeon) {
				FadeScreen(false);
			}
			var coroutine = StartCoroutine(FadeImage(imageBG, intervalFade, true));

			// Start the fade-in of the person after it is displayed in the background.
			yield return new WaitForSeconds(intervalFade - charInterval);
			StartCoroutine(FadeImage(imageCharacter, charInterval, true));
			yield return coroutine; // wait for fade-in to complete
		}
		SetInputDisable(false);

		if (action != null) {
			action();
		}
	}
	// 画面フェード
	public void FadeScreen(bool isFadeIn, System.Action action = null) {
		FadeScreen(isFadeIn, intervalFade, action);
	}
	/// <summary>
	/// Returns the Coroutine so a caller can yield on it.
	/// </summary>
	public Coroutine FadeScreen(bool isFadeIn, float intervalFade, System.Action action = null) {
		return StartCoroutine(FadeImage(imageFadeScreen, intervalFade, isFadeIn, action));
	}

	// 画像フェード
	public IEnumerator FadeImage(Image image, float interval, bool isFadeIn, System.Action action = null) {
		// フェード時間、アルファ値計算
		if(image == imageFadeScreen && isFadeIn) {
			image.gameObject.SetActive(true);
		}
		// count is the number of ticks and alpha is the per-tick change from the current alpha to
		// the target. E.g. alpha 0.2 fading in over 1.0 s with a 0.1 s tick: count 10, step 0.08,
		// full after 10 ticks. Fading out from 1.0 gives a step of -0.1.
		float count = interval / intervalTick;
		float alpha = (isFadeIn ? (1f - image.color.a) : -image.color.a) / count;

		// Fade the image.
		Color color = image.color;
		do
		{
			color.a += alpha;

			// Clamping makes the loop's exact end checks (>= 1 and == 0) reachable despite float
			// rounding.
			if (color.a < 0.0f)
			{
				color.a = 0.0f;
			}
			if(color.a > 1.0f)
			{
				color.a = 1.0f;
			}

			image.color = color;
			yield return new WaitForSeconds(intervalTick);
			
			// Exit when modification is complete
			if(isFadeIn && color.a >= 1.0f) {
				break;
			}
		} while (isFadeIn == true || color.a != 0.0f);

		// フェードアウト完了で非表示にする
		if(image == imageFadeScreen && color.a == 0.0f) {
			image.gameObject.SetActive(false);
		}

		if(action != null) {
			action();
		}
	}

	// テキスト関連 //////////////////////////////////////////////////////////////
	public void SetMessage(Str str, bool isAnimation = true) {
		SetMessage(StringData.Get(str),isAnimation);
	}
	public void SetMessage(string msg, bool isAnimation = true) {
		SetMessage(textMessage, msg, isAnimation);
	}
	public void SetMessage(Text text, string msg, bool isAnimation = true) {
		if(isAnimation) {
			textMessageManager.SetMessageWithEffect(msg, text);
		}
		else {
			textMessageManager.SetMessage(msg, text);
		}
	}

	/// <summary>
	/// Indexes 0 to 3 map to the four choice Texts; any other index is logged and ignored. The
	/// button is enabled only when msg is non-empty and not gray, so gray text is shown but cannot
	/// be clicked.
	/// </summary>
	public void SetSelectionText(string msg, int index, bool isGray = false) {
		Text[] textArray = new Text[] {
			textSelect1,
			textSelect2,
			textSelect3,
			textSelect4,
		};
		if(index < 0 || index >= textArray.Length) {
			Debug.LogError("SetSelectionText invalid index:" + index);
			return;
		}

		Text text = textArray[index];

		// Write
		text.text = msg;
		text.color = isGray ? Color.gray : Color.white;

		// Button settings
		SetEnableSelectButton(text, (msg != "" && !isGray));
	}
	

	// イメージ関連 //////////////////////////////////////////////////////////////
	// 背景画像
	public void SetBGImage(string name) {
		imageBG.sprite = Lib.LoadSprite(name);
	}
	// キャラ画像
	public void SetCharaImage(Image imageCharacter, string name) {
		// A null or empty name hides the image and leaves the old sprite in place.
		bool isExist = name != null && name != "";
		if(isExist) {
			imageCharacter.sprite = Lib.LoadSprite(name);
		}
		imageCharacter.gameObject.SetActive(isExist);
	}
	public void SetCharaImage(string name) {
		SetCharaImage(imageCharacter, name);
	}

	// 項目の表示情報クリア
	public void DisableSelection() {
		// Only the buttons are disabled; the texts remain, so EnableSelection can restore them
		// later.
		SetEnableSelectButton(textSelect1, false);
		SetEnableSelectButton(textSelect2, false);
		SetEnableSelectButton(textSelect3, false);
		SetEnableSelectButton(textSelect4, false);
		scenarioManager.ResetSelectionIndex();
	}
	public void EnableSelection() {
		// Re-enables only the choices that SetSelectionText would have enabled: non-empty and not
		// gray.
		EnebleValidSelection(textSelect1);
		EnebleValidSelection(textSelect2);
		EnebleValidSelection(textSelect3);
		EnebleValidSelection(textSelect4);
	}
	// 項目のテキスト情報を全てクリア
	public void ClearSelection() {
		// Empty text also disables every button, because of the rule in SetSelectionText.
		SetSelectionText("", 0);
		SetSelectionText("", 1);
		SetSelectionText("", 2);
		SetSelectionText("", 3);
		scenarioManager.ResetSelectionIndex();
	}
	public void EnebleValidSelection(Text text) {
		SetEnableSelectButton(text, (text.text != null && text.text.Length > 0 && text.color != Color.gray));
	}

	// その他 ////////////////////////
	public TownData GetCurrentTownData() {
		return currentTownData;
	}
	public void UpdateStatus() {
		playerStatus.UpdateStatus();
	}
	public void OpenWeaponShopWindow(string itemIdList) {
		shopWindowController.OpenWindow(itemIdList, ShopWindowController.AreaType.Town);
	}
	public void OpenWeaponSellWindow(string itemIdList) {
		// Sets the mode flag and disables the bottom buttons before opening. CloseWindow clears
		// IsShop when the equip window closes.
		equipWindowController.IsShop = true;
		UIManager.GetInstance().DisableBottomButton();
		OpenWindow(equipWindow);
	}
	public void OpenWeaponPowerUpWindow(string itemIdList) {
		equipWindowController.IsBlacksmith = true;
		UIManager.GetInstance().DisableBottomButton();
		OpenWindow(equipWindow);
	}
	public void OpenWeaponStoreWindow() {
		equipWindowController.IsStore = true;
		UIManager.GetInstance().DisableBottomButton();
		OpenWindow(equipWindow);
	}
	public void OpenWeaponStorageWindow() {
		storageWindowController.OpenWindow();
	}
	// バートークウィンドウを開く
	public void OpenBarTalkWindow(string itemIdList) {
		equipWindowController.IsShop = true;
		UIManager.GetInstance().DisableBottomButton();
		talkWindowController.UpdateWindow(this);
	}
	// バークエストウィンドウを開く
	public void OpenBarQuestWindow() {
		questWindowController.OpenQuestBoardWindow(this);
	}
	// 調べるイベント
	public void OpenCheckQuestWindow(bool isFromDungeonList = false) {
		questWindowController.OpenCheckQuestWindow(this, isFromDungeonList);
	}
	// アイテムショップ
	public void OpenItemShopWindow(string itemIdList) {
		itemShopWindowController.OpenWindow(itemIdList, ItemShopWindowController.AreaType.Town);
	}
	public void OpenItemSellWindow(string itemIdList) {
		itemWindowController.IsShop = true;
		UIManager.GetInstance().DisableBottomButton();
		OpenWindow(itemWindow);
	}

	// シナリオに戻る
	public void ReturnScenario(string jump = null, bool isBackPlace = true) {
		// While the shop window is open, this call only closes it and returns; the scenario is not
		// resumed until the next call.
		if(shopWindowController.gameObject.activeSelf) {	// お店用ウィンドウを閉じる
			shopWindowController.CloseWindow();
			return;
		}
		// ウィンドウを消す
		OpenWindow(null);
		
		// ジャンプなしで街に戻る
		if(jump != null) {
			scenarioManager.JumpScenario(jump);
		}
		else {
			if(isBackPlace) {
				scenarioManager.BackPlace();
			}
			else {
				scenarioManager.BackPlaceForDialog();
			}
		}
	}
	public void StartDelayAndReturnScenario(float interval, bool isEnableBottomButton) {
		StartCoroutine(DelayAndReturnScenario(interval, isEnableBottomButton));
	}
	private IEnumerator DelayAndReturnScenario(float interval, bool isEnableBottomButton) {
		yield return new WaitForSeconds(interval);
		// The bottom buttons are re-enabled before the scenario resumes, and only when asked.
		if (isEnableBottomButton) {
			UIManager.GetInstance().EnableBottomButton(true);
		}
		ReturnScenario();
	}

	// ダンジョンに切り替え
	public void SwitchTownToDungeon(Entity_DungeonData.Param dungeonData, int startDungeonAreaIndex = 0) {
		this.startDungeonAreaIndex = startDungeonAreaIndex;
		soundManager.PlaySE(SoundManager.SE.FootStep);
		// Generates the dungeon before MovePlace, because SwitchDungeon reads it. The move costs
		// elapsedMinutesMovetown and fades.
		DungeonAreaManager.GetInstance().Generate(dungeonData.Id, false);

		// ダンジョン入り口へ移動
		MovePlace(TownData.Place.Dungeon, true, true, () => {
			// On the first dungeon entry, two dialogs are chained after arrival. The flag is saved
			// and the dummy marker destroyed only when the second dialog closes.
			if (!playerData.IsShownFirstDungeonPopup) {
				DialogOk.Show(0, null, Str.DM_DIALOG_MARKER_TUTORIAL1, Str.SELECT_NEXT,
				(id, result) => {
					// Captured by the inner callback and assigned after the second Show returns,
					// so that callback destroys the instance created on the next line.
					GameObject markerDummy = null;
					DialogOk.Show(0, null, Str.DM_DIALOG_MARKER_TUTORIAL2, Str.SELECT_NEXT,
					(id2, result2) => {
						playerData.IsShownFirstDungeonPopup = true;
						playerData.Save(false);
						Destroy(markerDummy);
					});
					markerDummy = Instantiate(Resources.Load("Prefabs/System/MarkerButtonDummy") as GameObject, GameObject.Find("Canvas").transform, false);
				});
			}
		});
	} 

	// 宿屋で休息
	public void InnRest(int price, int stayMinutes, Str msgFormat, bool isSleep) {
		StartCoroutine(InnRestStart(price, stayMinutes, msgFormat, isSleep));
	}
	/// <summary>
	/// Shows a message, waits, fades the overlay in, then applies time, cost and recovery while the
	/// screen is dark. Sleep restores full HP, otherwise 50 percent, and both reset tiredness. E.g.
	/// intervalFade 1.0 makes the whole sequence about 5 seconds.
	/// </summary>
	public IEnumerator InnRestStart(int price, int stayMinutes, Str msgFormat, bool isSleep) {

		// 休息開始
		soundManager.PlaySE(SoundManager.SE.FootStep);
		SetMessage(StringData.Get(Str.TOWN_INN_REST_START),true);
		yield return new WaitForSeconds(intervalFade);
		FadeScreen(true);
		yield return new WaitForSeconds(intervalFade);

		// 休息完了
		playerData.AddTimeMinutes(stayMinutes);
		playerData.MinusGold(price);
		if(isSleep) {
			playerData.RecoveryHpFull();
			playerData.ResetTired();
		}
		else {
			playerData.RecoveryHpPercent(50);
			playerData.ResetTired();
		}

		// 期限切れ判定
		bool isTimeOver = false;
		// Checked after the stay is added, so a rest that crosses into day 30 leads to
		// ReturnFirstDayForce once the screen clears.
		if(playerData.GetTrueDay() >= 30) {
			playerData.SetLastMinutes();
			isTimeOver = true;
		}
		PlayerStatus.GetInstance().UpdateStatus();
		SetMessage("");

		yield return new WaitForSeconds(intervalFade * 2);
		soundManager.PlaySE(SoundManager.SE.HpRecoverry);
		soundManager.PlayBGM(GetBGM(TownData.Place.Inn),false);

		// 休息画面消去
		FadeScreen(false);
		yield return new WaitForSeconds(intervalFade);

		if(isTimeOver) {
			ReturnFirstDayForce();
			yield break;
		}

		// シナリオ再開
		scenarioManager.BackPlaceForDialog();
	}

	// 街と表示情報切り替えアニメーション
	private IEnumerator SwitchTownAnimation(System.Action callback) {
		// フェードアウト
		soundManager.PlaySE(SoundManager.SE.FootStep);
		FadeScreen(true);
		// Waits 1.2 times the fade so the overlay is fully in before the dungeon UI is hidden.
		yield return new WaitForSeconds(intervalFade * 1.2f);

		// ダンジョンの後始末
		dungeonController.SetVisibleWindow(false);

		// ウィンドウ切り替え
		playerStatus.UpdateStatus();
		SetVisibleTownWindow(true);
		// A living player with a turn-damage status has the town place set to this value before
		// RestoreScenario runs, and all statuses cleared.
		if(!playerData.IsDead() && playerData.isBadStatusForTurnDamage()) {
			playerData.currentTownPlace = "MayohBadStatusReturn";
			playerData.RecoveryAllStatus(false);
		}
		SetMessage("",false);
		scenarioManager.RestoreScenario();

		// フェードイン
		yield return new WaitForSeconds(intervalFade / 2);
		// The overlay fades out half an interval after the scenario is restored. The bottom
		// buttons return one interval later, then the callback runs.
		FadeScreen(false);

		yield return new WaitForSeconds(intervalFade);
		UIManager.GetInstance().EnableBottomButton(true);

		if(callback != null) {
			callback();
		}
	}

	private void PlayButtonSE() {
		soundManager.PlaySE(SoundManager.SE.ButtonPush);
	}

	// 会話ができなくする
	public void DisableInput(bool isDisable) {
		SetInputDisable(isDisable);
		UIManager.GetInstance().EnableBottomButton(!isDisable);
		SetEnableSelectButtonAll(!isDisable);
	}
	private void SetEnableSelectButtonAll(bool isEnable) {
		SetEnableSelectButton(textSelect1, isEnable);
		SetEnableSelectButton(textSelect2, isEnable);
		SetEnableSelectButton(textSelect3, isEnable);
		SetEnableSelectButton(textSelect4, isEnable);
	}

	// 疲労度合いによるメッセージの上書き
	public string ReplaceTiredMessage(string msg) {
		// Heavy tiredness takes precedence over light tiredness; otherwise msg is returned
		// unchanged.
		if(playerData.IsTired()) {
			msg = StringData.Get(Str.DM_DESC_VERY_TIRED);
		}
		else if(playerData.IsTiredLittle()) {
			msg = StringData.Get(Str.DM_DESC_TIRED);
		}
		return msg;
	}

	// 場所ごとのBGM取得
	public SoundManager.BGM GetBGM(TownData.Place place) {
		// 街のBGM
		SoundManager.BGM bgm;
		// The default is town BGM by time of day. Only Bar, which depends on whether characters
		// are present, and Dungeon, which depends on whether it is the last dungeon, override it.
		bgm = (playerData.IsNight()) ? SoundManager.BGM.TownNight : SoundManager.BGM.TownMorning1;

		switch(place) {
			case TownData.Place.Bar:
				bgm = (talkWindowController.GetCharacterInBar().Count > 0) ? SoundManager.BGM.BarCrowded : SoundManager.BGM.Bar;
				break;
			case TownData.Place.Dungeon:
				bgm = DungeonAreaManager.GetInstance().IsLastDungeon() ? SoundManager.BGM.MarkerEnd : SoundManager.BGM.Marker;
				break;
		}

		return bgm;
	}

	// ウィンドウを開く。システム向け処理
	public void OpenWindow(WindowType windowType, System.Action closeAction) {
		// The action is registered before toggling and replaces any pending one. If the window is
		// already open, the toggle closes it and the action fires at once through CloseWindow.
		actionCloseBottomButton = closeAction;
		windowTypeCloseAction = windowType;
		GameObject window = null;
		switch(windowType) {
			case WindowType.Item:
				window = itemWindow;
				break;
			case WindowType.Equip:
				window = equipWindow;
				break;
			case WindowType.Quest:
				window = questWindow;
				break;
			case WindowType.Status:
				window = statusWindow;
				break;
			case WindowType.Setting:
				window = settingWindow;
				break;
		}
		OpenWindow(window);
	}

	// マーカーコントローラー取得
	public DungeonController GetDungeonController() {
		return dungeonController;
	}

	// バトルチュートリアル
	public void OpenBattleTutorial() {
		// ダンジョン初期化
		Entity_DungeonData.Param dungeonData = DungeonData.GetInstance().GetData(17);
		dungeonController.InitData(this, dungeonData, imageBG);
		startDungeonAreaIndex = 0;
		DungeonAreaManager.GetInstance().Generate(dungeonData.Id, true);
		dungeonController.IsInLoad = true;

		// The overlay fades in, then the tutorial battle is set up. After that the move happens
		// instantly, the dungeon loads and the overlay fades out.
		FadeScreen(true, () => {
			BattleEvent.GetInstance().InitBattleTutorial();

			MovePlace(TownData.Place.Dungeon, false, false, () => {
				dungeonController.Load();
				FadeScreen(false);
			}); // ダンジョンに戻る
		});
	}

	// キャラ選択ウィンドウを開く
	public void OpenCharacterSelectWindow() {
		characterSelectWindowController.OpenWindow(this);
	}

	// キャラ選択ウィンドウを閉じる
	public void CloseCharacterSelectWindow() {
		// Closing the character select window resumes the scenario from its current point.
		scenarioManager.ExecCommand(true);
	}

	// シナリオ強制ジャンプ
	public void JumpScenario(string name) {
		scenarioManager.JumpScenario(name);
	}

	// ０日目に戻す
	public void ReturnFirstDayForce() {
		// Bottom buttons are disabled and the town place is set before RestoreScenario runs.
		UIManager.GetInstance().DisableBottomButton();
		playerData.currentTownPlace = "MayohTimeOver";
		scenarioManager.RestoreScenario();
	}

	// いじってる最中のアイテムリストに対する整列制御
	public void SetItemWindowControllerIsInOrganize(bool isInOrganize) {
		itemWindowController.IsInOrganizeForItemFull = isInOrganize;
	}
}
