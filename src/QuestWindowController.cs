/*
 * Drives the quest window in three modes: browsing the quest board to accept a quest, reviewing
 * working quests, and reviewing them before choosing a dungeon. Each Open method sets the mode
 * first, then OpenWindow fills the labels and the first page of four slots, which UpdateQuestList
 * redraws on every page change. OnClickButton picks the quest behind a slot and shows its details,
 * and OnClickAccept either accepts it or, in dungeon-list mode, moves on toward the dungeon.
 * Outside dungeon-list mode, opening also runs CheckExistClearQuest, which settles finished
 * working quests one at a time while isWorking keeps the window open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// クエスト関連ウィンドウ制御クラス
/// </summary>
public class QuestWindowController : MonoBehaviour
{
	/// <summary>
	/// 開く場所
	/// </summary>
	private enum Mode
	{
		QuestBoard = 0, /// クエスト掲示板から
		WorkingQuest,   /// 進行中クエストから
		WorkingQuestWithDungeonList,	/// 進行中クエストの後にダンジョンを選ぶ場合
	}

	/// <summary>
	/// 実装上表示可能できるクエストの数
	/// </summary>
	private const int maxViewQuestCount = 9999;

	/// <summary>
	/// デバッグ用必ず表示させる
	/// </summary>
	[HeaderAttribute("未クリア、未受注のすべてのクエストを表示")]
	[SerializeField]
	private bool isDebugForceAllView;

	/// <summary>
	/// クエスト A 
	/// </summary>
	[SerializeField]
	private Button buttonQuest1;
	[SerializeField]
	private Text textQuestName1;
	[SerializeField]
	private Text textQuestLevel1;
	/// <summary>
	/// クエスト B
	/// </summary>
	[SerializeField]
	private Button buttonQuest2;
	[SerializeField]
	private Text textQuestName2;
	[SerializeField]
	private Text textQuestLevel2;
	/// <summary>
	/// クエスト C
	/// </summary>
	[SerializeField]
	private Button buttonQuest3;
	[SerializeField]
	private Text textQuestName3;
	[SerializeField]
	private Text textQuestLevel3;
	/// <summary>
	/// クエスト D
	/// </summary>
	[SerializeField]
	private Button buttonQuest4;
	[SerializeField]
	private Text textQuestName4;
	[SerializeField]
	private Text textQuestLevel4;
	/// <summary>
	/// クエスト E
	/// </summary>
	[SerializeField]
	private Button buttonQuest5;
	[SerializeField]
	private Text textQuestName5;
	[SerializeField]
	private Text textQuestLevel5;
	/// <summary>
	/// クエスト F
	/// </summary>
	[SerializeField]
	private Button buttonQuest6;
	[SerializeField]
	private Text textQuestName6;
	[SerializeField]
	private Text textQuestLevel6;
	[SerializeField]
	private Text textTitle;
	[SerializeField]
	private Text textDesc;
	[SerializeField]
	private Text textInfo;
	[SerializeField]
	private Text textInfoAmount;
	[SerializeField]
	private Text textButtonSelect;
	[SerializeField]
	private Text textButtonCancel;
	[SerializeField]
	private Button buttonPrev;
	[SerializeField]
	private Button buttonNext;
	[HeaderAttribute("クエスト説明の色")]
	[SerializeField]
	private Color colorKeyItem = Color.red;
	[SerializeField]
	private Color colorStage = Color.yellow;
	[SerializeField]
	private Color colorItem = Color.cyan;
	[SerializeField]
	private Color colorAmount = Color.cyan;
	[HeaderAttribute("通常クエストの色")]
	private Color colorNormalQuest = Color.white;
	[HeaderAttribute("キャラクタークエストの色")]
	private Color colorCharacterQuest = Color.yellow;

	[SerializeField]
	private float[] listYPosQuestBoard;
	[SerializeField]
	private float[] listYPosWorkingQuestBoard;

	private TownManager townManager;
	private QuestManager questManager;
	/// <summary>
	/// These are the on-screen slots; their count is the page size used for all paging.
	/// </summary>
	private QuestInfo[] listQuestInfo;

	/// <summary>
	/// Holds board quests in QuestBoard mode and working quests otherwise, and is rebuilt by
	/// InitQuest on each open.
	/// </summary>
	private List<Entity_QuestData.Param> listQuest;			// 進行中のクエストリスト
	private Entity_QuestData.Param selectQuest;

	private int currentPage;
	private int maxPage;
	private int maxViewQuest;
	/// <summary>
	/// True while CheckExistClearQuest runs; CloseWindow does nothing until it is reset.
	/// </summary>
	private bool isWorking;

	private Mode mode;

	/// <summary>
	/// クエスト掲示板から開く場合
	/// </summary>
	private bool IsModeQuestBoard
	{
		get{ return mode == Mode.QuestBoard; }
	}

	/// <summary>
	/// 進行中のクエストリストから開く場合
	/// </summary>
	private bool IsModeDungeonList
	{
		get{ return mode == Mode.WorkingQuestWithDungeonList; }
	}

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// クエストボードを開く
	/// </summary>
	private void OpenWindow(TownManager townManager, bool isTutorial = false)
	{
		this.townManager = townManager;
		currentPage = 0;

		questManager = QuestManager.GetInstance();

		// The slots are built only once, so reopening reuses the same four slot objects.
		if (listQuestInfo == null) {
			listQuestInfo = new QuestInfo[] {
				new QuestInfo (textQuestName1, textQuestLevel1, buttonQuest1),
				new QuestInfo (textQuestName2, textQuestLevel2, buttonQuest2),
				new QuestInfo (textQuestName3, textQuestLevel3, buttonQuest3),
				new QuestInfo (textQuestName4, textQuestLevel4, buttonQuest4),
			};
		}

		maxViewQuest = listQuestInfo.Length;

		// テキストをセット
		InitControlText();
		// クエストリストを作成
		InitQuest(isTutorial);

		// 表示する
		gameObject.SetActive(true);

		// With no quests the description shows the no-quest message, except in dungeon-list mode,
		// where it stays blank.
		textDesc.text = listQuest.Count > 0 ? "" : IsModeDungeonList ? "" : StringData.Get ( Str.TOWN_BAR__DESC_NOQUEST );
		textInfo.text = listQuest.Count > 0 ? StringData.Get( Str.QWC_DESC_NO_SELECT ) : "";

		// 選択ボタンは押せないように
		EnableSelectButton(false);

		// 進行中クエストの達成を判断する
		if (IsModeDungeonList) {
		} else {
			// The window was activated above, which Unity requires before StartCoroutine can run
			// on this component.
			StartCoroutine (CheckExistClearQuest ());
		}
	}

	/// <summary>
	/// ボタンの位置セット
	/// </summary>
	private void InitControlPos()
	{
	}

	/// <summary>
	/// ウィンドウを閉じる
	/// </summary>
	public void CloseWindow()
	{
		// Close requests are ignored while completed quests are being processed, so the window
		// stays up until CheckExistClearQuest finishes.
		if (isWorking) {
			return;
		}

		if (townManager != null)
		{
			townManager.SetMessage("", false);
		}

		gameObject.SetActive(false);
	}

	/// <summary>
	/// テキストのセット
	/// </summary>
	private void InitControlText()
	{
		Lib.SetUIText(textTitle, IsModeQuestBoard ? Str.QWC_TITLE : Str.QWC_TITLE_WORKING_QUEST);
		Lib.SetUIText(textButtonSelect, IsModeQuestBoard ? Str.QWC_BUTTON_ACCEPT : Str.DUMMY_TEXT);
		Lib.SetUIText(textButtonCancel, IsModeQuestBoard ? Str.QWC_BUTTON_CANCEL : Str.QWC_BUTTON_CANCEL);

		// ダンジョンリストから呼ばれた時は
		if (IsModeDungeonList)
		{
			// In dungeon-list mode the select and cancel labels are replaced and select stays
			// enabled, because EnableSelectButton returns early in this mode.
			Lib.SetUIText (textButtonSelect, Str.SSC_BUTTON_DUNGEON);
			Lib.SetUIText (textButtonCancel, Str.SSC_BUTTON_QUEST);
			Lib.SetButtonEnable (textButtonSelect.transform.parent.GetComponent<Button>(), true);
		}

		// ダンジョンリストから呼ばれた時は、クエストをキャンセルできないように
		Lib.SetButtonEnable (textButtonCancel.transform.parent.GetComponent<Button>(), !IsModeDungeonList);

		// 選択したクエスト場所毎に変るので最初は空っぽにしてOK
		textInfoAmount.text = "";
		// 掲示板では場所とかの表示はいらない
		textInfoAmount.enabled = !IsModeQuestBoard;
	}

	/// <summary>
	/// Replaces only the local y of the RectTransform, keeping x and z.
	/// </summary>
	private void SetYPos(GameObject gameObject, float y)
	{
		Vector3 vec = gameObject.GetComponent<RectTransform>().localPosition;
		vec.y = y;
		gameObject.GetComponent<RectTransform>().localPosition = vec;
	}

	private void InitQuest(bool isTutorial)
	{
		selectQuest = null;

		if (IsModeQuestBoard)
		{
			bool isIncludeWorkingQuest = false;
			// The tutorial asks for a single quest; otherwise the large constant is the limit
			// passed to GetQuestList, and working quests are excluded.
			listQuest = questManager.GetQuestList(isTutorial ? 1 : maxViewQuestCount, isIncludeWorkingQuest);
		}
		else
		{
			listQuest = questManager.GetWorkingQuestList();
		}

		currentPage = 0;
		maxPage = GetMaxPage(listQuest.Count, maxViewQuest);

		UpdateQuestList(currentPage);
	}

	private int GetMaxPage(int count, int maxInPage)
	{
		// Rounds up: 9 quests at 4 per page gives 9 / 4 = 2, plus 1 for the remainder, so 3 pages.
		// Four or fewer quests, including none, give 1 page.
		if (count > maxInPage) {
			return (count / maxInPage) + (count % maxInPage > 0 ? 1 : 0);
		}

		return 1;
	}

	/// <summary>
	/// 指定のページのクエストを表示する
	/// </summary>
	private void UpdateQuestList(int currentPage)
	{
		// Slot i shows quest page * 4 + i. On page 2 of 9 quests only slot 0 (index 8) is visible,
		// and the other slots are hidden with blank names.
		int startNum = currentPage * maxViewQuest;

		for (int i = 0; i < listQuestInfo.Length; i++) {
			QuestInfo info = listQuestInfo [i];

			int index = startNum + i;
			bool visible = listQuest.Count > index;

			info.textName.text = visible ? listQuest [index].Name : "";
			info.textName.color = visible ? (listQuest[index].IsCharacterQuest ? colorCharacterQuest : colorNormalQuest) : colorNormalQuest;
			// Level text is always cleared; the level appears only in the details built by
			// OnClickButton.
			info.textLevel.text = "";
			info.button.gameObject.SetActive (visible);
		}

		// Paging buttons are usable only when there is more than one page.
		Lib.SetButtonEnable (buttonPrev, maxPage > 1);
		Lib.SetButtonEnable (buttonNext, maxPage > 1);
	}

	public void OnClickAccept()
	{
		SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush, true);

		// In dungeon-list mode the select button means go on to the dungeon. The window closes and
		// opens either the dungeon list or the move screen, depending on whether the player is
		// already in a dungeon.
		if (IsModeDungeonList) {
			CloseWindow ();
			if (townManager.GetDungeonController().IsInDungeon) {
				townManager.OnClickDungeonList (true);
			} else {
				townManager.OnClickMove ();
			}
			return;
		}

		// メッセージ表示はウィンドウではなく親に出す
		GameObject messageParent = transform.parent.gameObject;

		// 受け取れるクエストの最大数を超えていないか？
		if ( questManager.IsMaxQuestNum() )
		{
			// The quest limit is checked before the selection, so this error appears even when no
			// quest is chosen.
			DialogOk.Show ( DialogOk.Mode.SCREEN_CENTER, messageParent, Str.QWC_MSG_ERROR_OVER_QUEST );
			return;
		}

		if ( selectQuest != null )
		{
			SoundManager.GetInstance().PlaySE(SoundManager.SE.Quest, true);

			// The quest is registered before the confirmation appears. Closing that dialog runs
			// OnClickCancel, which closes the window and returns to the scenario.
			questManager.AddQuest ( selectQuest.Id );

			string messageKey = StringData.Format ( Str.QWC_MSG_ACCEPT_QUEST_FMT, selectQuest.Name );
			DialogOk.Show ( DialogOk.Mode.SCREEN_CENTER, messageParent, messageKey,
				( dialogId, result ) => {
					OnClickCancel();
				} );

			PopupTextController.Show(PopupTextController.Type.QuestAccepted);
		}
	}

	public void OnClickCancel()
	{
		SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush, true);
		// CloseWindow runs first; only QuestBoard and WorkingQuest modes then hand control back to
		// the scenario and re-enable the bottom buttons.
		CloseWindow();

		switch (mode)
		{
		case Mode.QuestBoard:
		case Mode.WorkingQuest: townManager.ReturnScenario (null, true);
			UIManager.GetInstance ().EnableBottomButton (true);
			break;
		}
	}

	public void OnClickButton(int index)
	{
		SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush, true);

		// The slot index is offset by the page, so slot 2 on page 1 selects listQuest[6].
		selectQuest = listQuest [currentPage * maxViewQuest + index];

		string descInfo = string.Format("{0} / {1}：{2}\n{3}\n{4}：{5}\n{6}：{7}",
			selectQuest.TypeName,
			StringData.Get(Str.QWC_QUEST_LV), selectQuest.Level,
			selectQuest.GetDescShort( colorKeyItem, colorStage, colorItem, colorAmount ),
			StringData.Get( Str.QWC_REQUESTER ), selectQuest.RequesterName,
			StringData.Get( Str.QWC_LBL_REWARD ), selectQuest.RewardDesc
		);

		textDesc.text = selectQuest.GetDesc( colorKeyItem, colorStage, colorItem, colorAmount );
		textInfo.text = descInfo;

		int num = 0;
		string amountInfo = "";

		switch (selectQuest.Type)
		{
		// Shows how many of the key material, equipment or item the player holds, checked in that
		// order; an id of -1 means the quest has none of that kind.
		case Entity_QuestData.Param.QuestType.Collection:
			if (selectQuest.KeyMaterialId != -1) {
				num = MaterialManager.GetInstance ().GetCount (selectQuest.KeyMaterialId);
			} else if (selectQuest.KeyEquipId != -1) {
				num = EquipManager.GetInstance ().GetCountEquipItem (selectQuest.KeyEquipId);
			} else if (selectQuest.KeyItemId != -1) {
				num = ItemManager.GetInstance ().GetCountItem (selectQuest.KeyItemId);
			}

			amountInfo = StringData.Format (Str.QUEST_FMT_SEARCH_AMOUNT, num);

			break;

		// Examination quests show the count tracked on the quest rather than an inventory count.
		case Entity_QuestData.Param.QuestType.Examination:
			amountInfo = StringData.Format ( Str.QUEST_FMT_KILL_AMOUNT, selectQuest.CountKeyAmount );
			break;
		}

		textInfoAmount.text = amountInfo;

		// Only the quest board lets a selection be accepted.
		EnableSelectButton(mode == Mode.QuestBoard ? true : false);
	}

	public void EnableSelectButton(bool isEnable)
	{
		// Dungeon-list mode keeps the select button as InitControlText left it.
		if (IsModeDungeonList) {
			return;
		}

		// The Button sits on the parent object of its label.
		Button selectButton = textButtonSelect.transform.parent.GetComponent<Button>();

		if (selectButton != null) {
			Lib.SetButtonEnable (selectButton, isEnable);
		}
	}

	/// <summary>
	/// ゲーム起動時チュートリアル用のクエストボードを開く
	/// </summary>
	public void OpenQuestBoardWindowInTutorial(TownManager townManager)
	{
		// The mode must be set before OpenWindow, because its texts, quest list and coroutine
		// choice all read it.
		mode = Mode.QuestBoard;

		OpenWindow (townManager, true);
	}

	/// <summary>
	/// クエストボードから開くとき
	/// </summary>
	public void OpenQuestBoardWindow(TownManager townManager)
	{
		mode = Mode.QuestBoard;

		OpenWindow(townManager);

		// クエストボードから受注する場合は一週回らないとシナリオが終了できないのでここでボタンを押せないようにする
		UIManager.GetInstance ().EnableBottomButton (false);
	}

	/// <summary>
	/// 完了可能なクエストリストを開く
	/// </summary>
	public void OpenCheckQuestWindow(TownManager townManager, bool isFromDungeonList = false)
	{
		mode = isFromDungeonList ? Mode.WorkingQuestWithDungeonList : Mode.WorkingQuest;

		OpenWindow ( townManager);

		// クエストボードから受注する場合は一週回らないとシナリオが終了できないのでここでボタンを押せないようにする
		if (!isFromDungeonList) {
			UIManager.GetInstance ().EnableBottomButton (false);
		}
	}

	/// <summary>
	/// ページ移動：戻る
	/// </summary>
	public void OnClickPrev()
	{
		SoundManager.PlayButtonSE();
		currentPage--;

		// Paging wraps: going back from page 0 lands on the last page, and OnClickNext wraps from
		// the last page to page 0.
		if (currentPage < 0) {
			currentPage = maxPage - 1;
		}

		UpdateQuestList(currentPage);
	}

	/// <summary>
	/// ページ移動：進む
	/// </summary>
	public void OnClickNext()
	{
		currentPage++;
		if (currentPage >= maxPage)
		{
			currentPage = 0;
		}

		UpdateQuestList(currentPage);
		SoundManager.PlayButtonSE();
	}

	/// <summary>
	/// 受注しているクエストの達成を確認する
	/// </summary>
	private IEnumerator CheckExistClearQuest()
	{
		// ミス防止のためコピー（完了処理中に受注状況が変わるため、コピーしLogastまわしながら消去）
		List<int> workingIdList = new List<int>(questManager.ListWorking);

		QuestData questData = QuestData.GetInstance ();

		Entity_QuestData.Param characterQuest = null;

		// Blocks CloseWindow until every quest has been checked; it is reset after the final save.
		isWorking = true;

		// Looping over the copy lets quests be cleared inside the loop without changing the
		// collection being enumerated.
		foreach (int id in workingIdList)
		{
			Entity_QuestData.Param quest = questData.GetItemData (id);

			if (quest == null) {
				continue;
			}

			bool isCompleted = false;

			switch (quest.Type)
			{
				// Key goods are consumed only when the held count reaches KeyAmount. For example,
				// holding 5 with KeyAmount 3 removes 3 and completes the quest. Only the first
				// kind whose id is not -1 is checked.
				case Entity_QuestData.Param.QuestType.Collection:
				{
					int num = 0;

					// 素材
					if (quest.KeyMaterialId != -1)
					{
						num = MaterialManager.GetInstance().GetCount(quest.KeyMaterialId);

						if (num >= quest.KeyAmount) {
							MaterialManager.GetInstance().AddItem(quest.KeyMaterialId, -quest.KeyAmount);
							isCompleted = true;
						}

					}
					// 防具
					else if (quest.KeyEquipId != -1)
					{
						num = EquipManager.GetInstance().GetCountEquipItem(quest.KeyEquipId);

						if (num >= quest.KeyAmount) {
							EquipManager.GetInstance().RemoveEquipItemCount ( quest.KeyEquipId, quest.KeyAmount );
							isCompleted = true;
						}
					}
					// アイテム
					else if (quest.KeyItemId != -1)
					{
						num = ItemManager.GetInstance().GetCountItem(quest.KeyItemId);

						if (num >= quest.KeyAmount) {
							ItemManager.GetInstance().RemoveItemWithCount(quest.KeyItemId, quest.KeyAmount);
							// Only the item path saves its manager here; PlayerData is saved later
							// for every completed quest.
							ItemManager.GetInstance().Save();
							isCompleted = true;
						}
					}
				} break;
					
				case Entity_QuestData.Param.QuestType.Examination:
				{
					// Examination quests consume nothing; the quest reports completion itself.
					isCompleted = quest.IsCompleteKeyAmount ();
				} break;
			}

			// クリアしていたら
			if (isCompleted)
			{
				SoundManager.GetInstance().PlaySE(SoundManager.SE.Quest, true);

				// Shared by every dialog callback below; it is set true before each dialog and
				// waited on until a callback clears it.
				bool isWaitDialog = true;
				DialogOk.Show(DialogOk.Mode.SCREEN_CENTER, null, quest.GetClearText(),
					(dialogId, result) => { isWaitDialog = false;});

				PopupTextController.Show(PopupTextController.Type.QuestComplete);

				// クリア表示が完了するまで待機する
				yield return new WaitWhile(() => {
					return isWaitDialog == true;
				});

				// The quest is marked cleared only after the player closes the completion dialog.
				questManager.SetClearedQuest(id);

				bool isDrop = false;

				// 戻りが false の場合は、報酬い入る場所がなくて捨てる場合
				while (!quest.GetReward())
				{
					isWaitDialog = true;

					// Each failed GetReward asks the player to organize or give up. Yes opens the
					// item or equipment window with only the matching bottom button usable, and
					// the reward is retried when that window closes. No sets isDrop and leaves the
					// loop without the reward.
					DialogYesNo.Show (
					DialogYesNo.Mode.SCREEN_CENTER, null, 
					StringData.Format (Str.QUEST_NO_EMPTY_ITEM_SLOT, quest.RewardDesc), 
					Str.TE_BUTTON_ORGANIZE, Str.TE_BUTTON_CANCE_GET,
					(dialogId, result) => {

						// OKを押した場合 : アイテム受け取り画面を表示
						if (result == DialogYesNo.Result.ButtonYes) {

							UIManager.GetInstance ().EnableBottomButton (true);
							bool isItem = (quest.GetRewardItemType () == TreasureEvent.EventType.ItemReplace);
							TownManager.WindowType windowType = isItem ? TownManager.WindowType.Item : TownManager.WindowType.Equip;

							// アイテムの場合は、所持アイテムのみボタンを押せるように
							if (isItem) {
								UIManager.GetInstance ().SetEnableBottomItemOnly ();
							}
							// 装備の場合は、所持装備のみボタンを押せるように
							else {
								UIManager.GetInstance ().SetEnableBottomEquipOnly ();
							}

							townManager.OpenWindow (windowType, () => {
								UIManager.GetInstance ().ResetEnableBottomBottun ();
								// After the inventory window closes, the bottom buttons return to
								// disabled, the state set when the quest window opened.
								UIManager.GetInstance ().EnableBottomButton (false);

								isWaitDialog = false;
							});
						}
						// NO を選択した場合
						else {
							isDrop = true;
							isWaitDialog = false;
						}
					});

					yield return new WaitWhile (() => isWaitDialog == true);

					if (isDrop) {
						break;
					}
				}

				// セーブする
				PlayerData.GetInstance().Save(true);
				// The save and status refresh happen for each completed quest, whether the reward
				// was taken or dropped.
				PlayerStatus.GetInstance().UpdateStatus();

				// The drop text replaces the character text, which in turn replaces this plain
				// reward text.
				string text = StringData.Format (Str.QUEST_REWARD_GET, quest.RewardDesc);

				// もしクリアしたのがキャラクター依頼の場合はキャラクター名の台詞に
				if (quest.IsCharacterQuest)
				{
					// キャラクター情報を取得
					Entity_CharacterData.Param chara = CharacterData.GetInstance().GetCharacterByIndex(quest.RequestCharacterId);

					if (chara != null)
					{
						text = StringData.Format(Str.QUEST_CLEAR_CHARA_FMT, chara.Name) ;
					}
					else {
						Debug.LogError ( "CheckExistClearQuest: not found chara id = " + quest.RequestCharacterId );
					}
				}

				if (isDrop) {
					text = StringData.Format (Str.QUEST_REWARD_DROP, quest.RewardDesc);
				}

				isWaitDialog = true;
				// クリアメッセージとそのクエストの報酬を受け取る旨を表示する
				DialogOk.Show (DialogOk.Mode.SCREEN_CENTER, null, text, (dialogId2, result2) => {
					isWaitDialog = false;
				});

				// クリア報告を聞くまで待機する
				yield return new WaitWhile (() => isWaitDialog == true);

				// キャラクタークエスト発生したらシナリオに以降する
				if (quest.IsCharacterQuest) {
					characterQuest = quest;
					// Stops at the first completed character quest; later entries in the copied
					// list are not checked in this pass.
					break;
				}
			}
		}

		// もし達成したのがあったら、達成したクエストをセーブする
		PlayerData.GetInstance().Save(true);

		isWorking = false;

		// A completed character quest closes the window and passes its clear label to the
		// scenario. isWorking was already cleared, so CloseWindow goes through.
		if (characterQuest != null) {
			CloseWindow ();
			UIManager.GetInstance ().EnableBottomButton (true);
			townManager.ReturnScenario(characterQuest.CharaQuestClearLabel, true);
		}
	}

	/// <summary>
	/// Groups the name text, level text and button of one on-screen quest slot.
	/// </summary>
	private class QuestInfo
	{
		public Text textName;
		public Text textLevel;
		public Button button;

		public QuestInfo(Text name, Text level, Button button)
		{
			textName = name;
			textLevel = level;
			this.button = button;
		}
	}
}
