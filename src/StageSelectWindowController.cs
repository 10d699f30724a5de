/*
 * Shows the town's dungeon list eight entries to a page and starts the chosen dungeon. OpenWindow
 * stores the TownManager, sets the localized labels, loads the list from DungeonManager and draws
 * page 0. The page buttons move currentPage within range and redraw, and a slot click turns the
 * page and slot into a list index before handing that dungeon to the TownManager. OpenWindow must
 * run before any click handler, because townManager and listDungeonData are only set there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageSelectWindowController : MonoBehaviour
{
    const string TEXT_NAME = "TextName";      // ダンジョン名
    const string TEXT_LEVEL = "TextLevel";    // ダンジョンLv
    /// <summary>
    /// Page size; it also bounds the redraw loop, so at most eight buttons are ever filled.
    /// </summary>
    const int MAX_VIEW_DUNGEON = 8;           // 一度に表示するダンジョン数

    // ウインドウタイトル
    [SerializeField] private Text textTitle;

    // ボタン
    [SerializeField] private Button[] listButton;

    // ページテキスト
    [SerializeField] private Text textPage;

    // ページ左右ボタン
    [SerializeField] private Button buttonPageL;
    [SerializeField] private Button buttonPageR;

    // 切替ボタンのテキスト
    [SerializeField] private Text textButtonDungeon;
    [SerializeField] private Text textButtonQuest;

    /// <summary>
    /// Filled by InitDungeonList on each open; stays null until the first open.
    /// </summary>
    private List<Entity_DungeonData.Param> listDungeonData;         // ダンジョンデータリスト
    private int maxPage;        // 最大ページ数
    /// <summary>
    /// Zero-based page number; the page text shows it plus one.
    /// </summary>
    private int currentPage;    // 現在のページ
    private TownManager townManager;

    void Start()
    {
    }

    void Update()
    {
    }

    // ダンジョンリスト初期化
    void InitDungeonList()
    {
        // ダンジョンリスト取得
        listDungeonData = DungeonManager.GetInstance().GetDungeonList();
        // リスト数
        int dungeonCount = listDungeonData.Count;
        // 最大ページ数計算
        currentPage = 0;
        // Ceiling division: 17 dungeons give 17/8 = 2 with remainder 1, so 3 pages; 16 give 2. An
        // empty list still gives 1 page, so the clamps in the page handlers never get a negative
        // upper bound.
        maxPage = (dungeonCount < MAX_VIEW_DUNGEON) ? 1 : (dungeonCount / MAX_VIEW_DUNGEON) + ((dungeonCount % MAX_VIEW_DUNGEON) > 0 ? 1 : 0);
        // ページ情報表示情報更新
        UpdatePageInfo();
    }


    // ウインドウを開く
    public void OpenWindow(TownManager townManager)
    {
        // Kept for the later click handlers, which call back into it.
        this.townManager = townManager;

        // ボタン初期化
        InitButton();
        // ダンジョンリスト初期化
        InitDungeonList();
        // 表示
        this.gameObject.SetActive(true);
    }

    // ウインドウを閉じる
    public void CloseWindow()
    {
        this.gameObject.SetActive(false);
    }

    //
    //  ゲーム開始
    //
    public void OnClickDungeon(int buttonId)
    {
        // Clicks are ignored while a dungeon run is already active.
        if (this.townManager.GetDungeonController().IsInDungeon)
        {
            return;
        }

        Debug.Log("Select button:" + buttonId);
        // buttonId is one-based, so it is reduced by one before paging; on the second page,
        // buttonId 3 maps to 1*8 + 2 = 10.
        Entity_DungeonData.Param dungeon = this.listDungeonData[GetDungeonIndex(buttonId - 1)];
        this.townManager.OnClickMove();
        CardManager.GetInstance().ResetCardAll();
        this.townManager.SwitchTownToDungeon(dungeon, 0);
    }

    // 前のページ
    public void OnClickPageL()
    {
        // 前のページが存在した場合
        currentPage = Mathf.Clamp(currentPage - 1, 0, maxPage - 1);
        // ページ情報を更新
        UpdatePageInfo();
    }

    // 次のページ
    public void OnClickPageR()
    {
        // 次のページが存在した場合
        currentPage = Mathf.Clamp(currentPage + 1, 0, maxPage - 1);
        // ページ情報を更新
        UpdatePageInfo();
    }

    // クエスト受注一覧へ
    public void OnClickQuestList()
    {
        // このウインドウを閉じる
        CloseWindow();
        this.townManager.OpenCheckQuestWindow(true);
    }

    // ダンジョン受注一覧へ
    public void OnClickDungeonList()
    {
        // Re-opening resets to page 0 and reloads the list.
        OpenWindow(this.townManager);
    }

    // インデックス計算
    private int GetDungeonIndex(int buttonIndex)
    {
        // Page 2, slot 5 gives 2*8 + 5 = 21.
        return (currentPage * MAX_VIEW_DUNGEON) + buttonIndex;
    }

    // ページのボタン情報更新
    private void UpdatePageInfo()
    {
        // ボタン設定更新
        for (int i = 0; i < MAX_VIEW_DUNGEON; i++)
        {
            // リストのインデックス
            int index = GetDungeonIndex(i);
            // If fewer than eight buttons are assigned, the loop stops at the last one.
            if (i >= listButton.Length)
            {
                break;
            }
            bool enable = true;
            // ダンジョンリストの外の場合
            if (index >= listDungeonData.Count)
            {
                // Slots past the list end are hidden; with 17 dungeons the third page shows only
                // one button.
                enable = false;
            }
            else
            {
                // ダンジョンデータ
                Entity_DungeonData.Param dungeonData = listDungeonData[index];
                SetButtonInfo(listButton[i], dungeonData);
            }
            listButton[i].gameObject.SetActive(enable);
        }
        // ページボタンの表示判定
        bool enableL = (currentPage > 0) && (maxPage > 1);
        // The right arrow is hidden on the last page, including the case of a single page.
        bool enableR = (currentPage < (maxPage - 1));

        buttonPageL.gameObject.SetActive(enableL);
        buttonPageR.gameObject.SetActive(enableR);
        // 表示ページ
        textPage.text = string.Format("{0}/{1}", currentPage + 1, maxPage);
    }

    // ボタンのダンジョン情報を反映
    private void SetButtonInfo(Button button, Entity_DungeonData.Param dungeonData)
    {
        // A cleared dungeon shows the clear label in place of its level.
        bool cleared = DungeonManager.GetInstance().IsCleared(dungeonData.Id);
        // ボタン詳細情報反映用テキストオブジェクト
        Text textName = button.transform.Find(TEXT_NAME).GetComponent<Text>();
        // Each button needs children named TextName and TextLevel with Text components for these
        // lookups.
        Text textLevel = button.transform.Find(TEXT_LEVEL).GetComponent<Text>();

        // 適切なデータをはめ込む
        // ダンジョン名
        textName.text = dungeonData.Name;
        // クリア済みか
        textLevel.text = cleared ?
            StringData.Get(Str.STAGE_CLEAR) :
            string.Format("{0} {1}", StringData.Get(Str.QWC_QUEST_LV), dungeonData.Level);
    }

    // ボタン初期化
    private void InitButton()
    {
        // ウインドウタイトルのテキスト反映
        Lib.SetUIText(textTitle, Str.SSC_TITLE);
        // ボタンのテキストを反映
        Lib.SetUIText(textButtonDungeon, Str.SSC_BUTTON_DUNGEON);
        Lib.SetUIText(textButtonQuest, Str.SSC_BUTTON_QUEST);
        // ダンジョン一覧ボタンを無効化
        Lib.SetButtonEnable(textButtonDungeon.transform.parent.GetComponent<Button>(), false);
    }
}
