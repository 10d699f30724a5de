/*
 * Runs a row-based town scenario script loaded from a Resources asset, where each row holds a
 * command name plus data columns and ExecCommand runs the row at currentScenerioId, then keeps
 * running rows until one waits for the player. Labels in the Name column map to row indices, and
 * jumps, conditional branches, selections and return points all work by rewriting
 * currentScenerioId. Waiting commands open windows or dialogs, and the script resumes from their
 * callbacks through ExecCommand, Jump, SelectJump, BackPlace or BackPlaceForDialog, depending on
 * which return row they stored. Player state is read and written through PlayerData, which also
 * keeps the place label that RestoreScenario resumes from. Update also polls for a pending
 * interstitial ad result and handles it there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioManager : MonoBehaviour {
    /// <summary>
    /// Most commands hand their display, window, fade and movement work to this manager.
    /// </summary>
    [SerializeField]
    private TownManager townManager;

    [Header("デバッグ中、ジャンプ先を指定すると、任意の選択肢選択後にそこへジャンプする")]
    [SerializeField]
    private string debugJumpLabel = "";

    [Header("デバッグ用：シナリオの詳細なログを出力する")]
    [SerializeField]
    private bool isDebugPrint = false;

    /// <summary>
    /// Copied into the static ParseCondition.isDebugPrint on every IsCompare call, so the last
    /// component to evaluate a condition sets it for all callers.
    /// </summary>
    [Header("デバッグ用：比較ロジックの詳細なログを出力する")]
    [SerializeField]
    private bool isDebugCompare = false;

    [SerializeField]
    private AdManager adManager = null;
    /// <summary>
    /// Drinks counted since the last interstitial; BarDialogDrinkAfter resets it to 0 when it
    /// reaches GameAdManager.InstCounter.
    /// </summary>
    private int adcount = 0;

    private const string data_file = "Data/ScenarioData";

    /// <summary>
    /// Scenario label names; within this class only SCENARIO_ID_RESTART_FIRST_DAY is used, as the
    /// place label stored when play restarts from the first day.
    /// </summary>
    public const string SCENARIO_ID_RESTART_FIRST_DAY = "Mayoh";
    public const string SCENARIO_ID_DEAD_RETURN = "MayohDeadReturn";
    public const string SCENARIO_ID_BAD_STATUS_RETURN = "MayohBadStatusReturn";
    public const string SCENARIO_ID_TIMEOVER = "MayohTimeOver";
    public const string SCENARIO_ID_ENDING_START = "EndingMayoh";

    private Entity_ScenarioData scenarioData;
    /// <summary>
    /// Maps each non-empty Name column to its row index; filled once in GetExcelData and used by
    /// every label lookup.
    /// </summary>
    private Dictionary<string, int> dictName = new Dictionary<string, int>();

    /// <summary>
    /// Index of the next row ExecCommand will run; it is advanced before the row's command
    /// executes, so any command that sets it decides what runs next.
    /// </summary>
    private int currentScenerioId = 0;
    /// <summary>
    /// Row count of the first sheet; GetScenarioData treats any id at or above it as the end of the
    /// script.
    /// </summary>
    private int max = 0;

    private PlayerData playerData = null;
    private CharacterData characterData = null;

    /// <summary>
    /// Set after a random meeting so the next jump_meet always skips, then cleared by that skip, so
    /// meetings never happen on two jump_meet rows in a row.
    /// </summary>
    private bool isSkipMeet = false;

    /// <summary>
    /// Jump labels for the four option slots, indexed by slot; SelectJump reads the chosen one.
    /// </summary>
    private string[] listJunpId = new string[4];

    // 拠点へ戻る際のeffect id
    private int backScenarioId = 0;
    /// <summary>
    /// Return row used by BackPlaceForDialog, kept apart from backScenarioId so dialog-driven
    /// commands (inn, bar drink, storage, quest clear) don't overwrite the return point set by move
    /// and shop commands.
    /// </summary>
    private int backScenarioIdForDialog = 0;
    /// <summary>
    /// Next free option slot for select rows; it only goes back to 0 when ResetSelectionIndex is
    /// called.
    /// </summary>
    private int currentSelectIndex = 0;

    private List<string> listElement = new List<string>();

    /// <summary>
    /// Jump target meaning no jump: Jump leaves currentScenerioId unchanged, so play continues with
    /// the row after the one that was running.
    /// </summary>
    private const string JumpNextLabel = "_next";

    /// <summary>
    /// PlayerPrefs key; true or absent means the bar drink confirmation is still shown.
    /// </summary>
    private const string KEY_IS_BAR_DRINK_DIALOG_SHOW = "ScenarioManager.IsBarDrinkDialogShow";

    void Awake() {
        playerData = PlayerData.GetInstance();
        // Excelデータを読み込む
        GetExcelData();

        characterData = CharacterData.GetInstance();
    }

    // アプリが終了したとき.
    void OnApplicationQuit() {
        Debug.Log("OnApplicationQuit");
    }

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Polls the ad result flag every frame so the result is handled from Update rather than
        // inside the ad callback.
        CheckInterstitialCallback();
    }

    private void GetExcelData() {
        // A missing asset, or one of another type, is only logged; dictName then stays empty and
        // max stays 0, so every later lookup fails.
        scenarioData = Resources.Load(data_file) as Entity_ScenarioData;
        if (scenarioData == null) {
            Debug.Log("Excel Data Read Error!");
        } else {
            max = scenarioData.sheets[0].list.Count;

            int id = 0;
            foreach (var data in scenarioData.sheets[0].list) {
                if (data.Name != null && data.Name.Length > 0) {
                    // Dictionary.Add throws on a repeated key, so each label may appear only once
                    // in the sheet.
                    dictName.Add(data.Name, id);
                }
                // Counted for every row, named or not, so the stored value is the row's list
                // index.
                id++;
            }
        }
    }

    public Entity_ScenarioData.Param GetScenarioData(int id) {
        // Reaching or passing the last row returns null, which ExecCommand treats as the end of
        // the chain.
        if (id >= max) {
            Debug.LogError("scenario id is invalid! :" + currentScenerioId);
            return null;
        } else {
            return scenarioData.sheets[0].list[id];
        }
    }

    public Entity_ScenarioData.Param GetScenarioData(string name) {
        int id = GetIdByName(name);
        return GetScenarioData(id);
    }

    public void RestoreScenario() {
        // currentTownPlace is used here as a label, so every value stored in it (place names,
        // return labels, the restart label) must exist as a row Name, or playback restarts at row
        // 0.
        currentScenerioId = GetIdByName(playerData.currentTownPlace);
        // false stops this first resumed command from advancing game time; rows run after it by
        // recursion use the default true.
        ExecCommand(false);
    }

    public void ExecCommand(bool isElapseTime = true) {
        // Post-increment: the row is read first, and currentScenerioId then points at the
        // following row, which _next and every continuing command rely on.
        Entity_ScenarioData.Param data = GetScenarioData(currentScenerioId++);

        // The logged line is currentScenerioId - 1 because the id has already been advanced.
        if (isDebugPrint && data != null) {
            Debug.LogFormat("ExecCommand: line:{1} command:{0}",
                data.Command, currentScenerioId - 1);
        }
        if (data == null) {
            return;
        }

        // true means the command finishes at once and the next row runs right away; commands that
        // show a window, dialog or delayed effect set it false and resume the chain from their own
        // callbacks.
        bool isNextCommand = true;
        switch (data.Command) {
            case "move":
                // Fade is requested only when the target place differs from the stored one; the
                // comparison runs before Move updates currentTownPlace.
                Move(data, isElapseTime, playerData.currentTownPlace != data.Data);
                isNextCommand = false;
                break;
            case "image":
                SetBGImage(data);
                break;
            case "chara":
                SetCharaImage(data);
                break;
            case "text":
                SetText(data);
                break;
            case "text_if":
                SetTextIf(data);
                break;
            case "select":
            case "select0":
            case "select1":
            case "select2":
            case "select3":
                SetSelectionText(data);
                break;
            case "select_gray":
                SetSelectionText(data, true);
                break;
            case "select_if":
                SetSelectionTextIf(data);
                break;
            case "selection":
                Selection();
                isNextCommand = false;
                break;
            case "next":
                Next(data);
                isNextCommand = false;
                break;
            // IfJump only rewrites currentScenerioId and the chain keeps going, so the branch
            // takes effect on the next recursive call.
            case "if":
                IfJump(data);
                break;
            case "dice":
                Dice(data);
                break;
            case "value":
                SetValue(data);
                break;
            case "jump_meet":
                JumpMeet(data);
                isNextCommand = false;
                break;
            case "jump":
                Jump(data.Data2);
                isNextCommand = false;
                break;
            case "comment":
                Comment(data);
                break;
            case "reset_time":
                ResetTime();
                break;
            case "weapon_shop":
                WeaponShop(data);
                isNextCommand = false;
                break;
            case "weapon_sell":
                WeaponSell(data);
                isNextCommand = false;
                break;
            case "weapon_powerup":
                WeaponPowerUpl(data);
                isNextCommand = false;
                break;
            case "bar_talk":
                BarTalk(data);
                isNextCommand = false;
                break;
            case "bar_quest":
                BarQuest(data);
                isNextCommand = false;
                break;
            case "item_shop":
                ItemShop(data);
                isNextCommand = false;
                break;
            case "item_sell":
                ItemSell(data);
                isNextCommand = false;
                break;
            case "check_quest":
                CheckQuest(data);
                isNextCommand = false;
                break;
            case "inn_sleep":
                InnSleep(data);
                isNextCommand = false;
                break;
            case "inn_rest":
                InnRest(data);
                isNextCommand = false;
                break;
            case "bar_drink":
                BarDialogDrink(data);
                isNextCommand = false;
                break;
            case "bar_info":
                BarDrink();
                isNextCommand = false;
                break;
            case "friend_up":
                FriendUp(data);
                break;
            case "bgm":
                Bgm(data);
                break;
            case "move_firstday":
                MoveFirstDay();
                isNextCommand = false;
                break;
            case "move_firstday_force":
                DoMoveFirstDay();
                isNextCommand = false;
                break;
            case "move_lastday":
                MoveLastDay();
                isNextCommand = false;
                break;
            case "init_param":
                InitParam();
                isNextCommand = false;
                break;
            case "change_chara":
                ChangeCharacter();
                isNextCommand = false;
                break;
            case "battle_tutorial":
                BattleTutorial(data);
                isNextCommand = false;
                break;
            case "end_talk":
                EndTalk(data);
                isNextCommand = false;
                break;
            case "quest_get":
                QuestGet(data);
                isNextCommand = false;
                break;
            case "item_identify":
                ItemIdentify(data);
                isNextCommand = false;
                break;
            case "item_craft":
                ItemCraft(data);
                isNextCommand = false;
                break;
            case "release_curse":
                ReleaseCurse(data);
                isNextCommand = false;
                break;
            case "training":
                Training(data);
                isNextCommand = false;
                break;
            case "minus_gold":
                MinusGold(data);
                break;
            case "minus_stone":
                MinusStone(data);
                break;
            case "storage_add":
                StorageAdd(data);
                break;
            case "storage_store":
                StorageStore(data);
                isNextCommand = false;
                break;
            case "storage_takeout":
                StorageTakeOut(data);
                isNextCommand = false;
                break;
            case "start_ending":
                StartEnding();
                isNextCommand = false;
                break;
            case "clear_quest":
                ClearQuest(data);
                isNextCommand = false;
                break;
            case "bottom_button":
                BottomButton(data);
                break;
            case "unlock_dungeon":
                UnlockDungeon(data);
                break;
            // A blank command row is skipped and the next row runs.
            case "":
                break;
            default:
                // An unknown command stops the chain here, since nothing calls ExecCommand again
                // for this row.
                Debug.LogError("ExecCommand: unknown command = " + data.Command);
                isNextCommand = false;
                break;
        }

        if (isNextCommand) {
            // Recursion, not a loop: a run of N immediate rows nests N calls deep before a waiting
            // command returns.
            ExecCommand();
        }
    }

    public void NextCommand() {
        // Skips one row before running, so the row right after the one last executed is passed
        // over.
        currentScenerioId++;
        ExecCommand();
    }

    public void Move(Entity_ScenarioData.Param data, bool isElapseTime, bool isFade) {
        townManager.ClearSelection();

        // Data2 becomes the row BackPlace returns to after this place's menu.
        backScenarioId = GetIdByName(data.Data2);

        TownData.Place place = TownData.GetPlace(data.Data);
        // Staying in the same place, or any move during the ending, costs no time.
        if ( playerData.currentTownPlace == data.Data || IsInEnding() ){
            isElapseTime = false;
        }
        SoundManager.GetInstance().PlaySE(SoundManager.SE.FootStepShort);

        townManager.MovePlace(place, isElapseTime, isFade, null);

        // During the opening and the ending the stored place is the Data2 label rather than the
        // place itself, so a restore resumes at that label.
        if (IsInOpening() || IsInEnding()) {
            playerData.currentTownPlace = data.Data2;
        }
        else {
            playerData.currentTownPlace = data.Data;
        }
        playerData.Save();
    }

    public bool IsInOpening() {
        // Phase 0 marks the opening; IsInEnding checks CF_ENDING == 1 the same way.
        return playerData.GetValue("scenario_phase") == 0;
    }

    public bool IsInEnding(){
        return playerData.GetValue("CF_ENDING") == 1;
    }

    public void SetBGImage(Entity_ScenarioData.Param data) {
        townManager.SetBGImage(data.Data);
    }

    public void SetCharaImage(Entity_ScenarioData.Param data) {
        townManager.SetCharaImage(data.Data);
    }

    public void SetText(Entity_ScenarioData.Param data) {
        townManager.SetMessage(StringData.Get(data.Data));
    }

    public void SetTextIf(Entity_ScenarioData.Param data) {
        // text_if reads its condition from Data2, while select_if reads it from the Comment
        // column.
        bool isResult = IsCompare(data.Data2);
        if (isResult) {
            townManager.SetMessage(StringData.Get(data.Data));
        }
    }

    private string GetReplaceValueString(string data) {
        return "";
    }

    public void ResetSelectionIndex() {
        currentSelectIndex = 0;
    }

    public void SetSelectionText(Entity_ScenarioData.Param data, bool isGray = false) {
        // Only four slots exist; a fifth plain select row is logged and dropped.
        if (currentSelectIndex >= listJunpId.Length) {
            Debug.LogErrorFormat("SetSelectionText: invalid index = {0} command:{1} data:{2}", currentSelectIndex,
                data.Command.ToString(), data.Data.ToString());
            return;
        }
        if (currentScenerioId == 0) {
            townManager.ClearSelection();
        }

        // Slots fill in the order of select rows since the last reset: the first goes to slot 0,
        // the next to slot 1, and so on.
        SetSelectionText(data, currentSelectIndex, isGray);
        currentSelectIndex++;
    }

    public void SetSelectionText(Entity_ScenarioData.Param data, int index, bool isGray = false) {
        // A null Data2 leaves the slot's previous jump label in place.
        if (data.Data2 != null) {
            listJunpId[index] = data.Data2;
        }
        townManager.SetSelectionText(StringData.Get(data.Data), index, isGray);
    }

    public void SetSelectionTextIf(Entity_ScenarioData.Param data) {
        // A false or empty condition hides the option and takes no slot.
        bool isResult = IsCompare(data.Comment);
        if (isResult) {
            // Clamps to the last slot, so an extra conditional option replaces slot 3 instead of
            // being dropped.
            if (currentSelectIndex >= listJunpId.Length) {
                currentSelectIndex = listJunpId.Length - 1;
            }
            SetSelectionText(data);
        }
    }

    public void Jump(Entity_ScenarioData.Param data, int index) {
        // The index argument is not used; the jump goes to the Data label.
        Jump(data.Data);
    }

    public int GetIdByName(string data) {
        // A miss returns 0, so a missing label sends playback to the first row, and callers cannot
        // tell a miss from a real label on row 0; a null name throws from ContainsKey.
        if (dictName.ContainsKey(data)) {
            return dictName[data];
        } else {
            Debug.LogErrorFormat("GetIdByName: invalid name = {0}  id:{1}", data, currentScenerioId);
            return 0;
        }
    }

    public void Jump(string data) {
        // Any real label restarts execution at that row; _next keeps the current position.
        if (data != JumpNextLabel) {
            currentScenerioId = GetIdByName(data);
        }
        ExecCommand();
    }

    public void SelectJump(int index) {
        // index must be 0 to 3; the slot holds whatever label its last select or next row stored.
        string id = listJunpId[index];
        Jump(id);
    }

    /// <summary>
    /// Resumes at the row saved by the last move or shop-type command; the value is not cleared, so
    /// repeated calls return to the same row.
    /// </summary>
    public void BackPlace() {
        // 拠点に戻る
        currentScenerioId = backScenarioId;
        ExecCommand();
    }

    public void BackPlaceForDialog() {
        // 拠点に戻る
        currentScenerioId = backScenarioIdForDialog;
        ExecCommand();
    }

    public void IfJump(Entity_ScenarioData.Param data) {
        if (IsCompare(data.Data)) {
            // Because the chain continues after an if row, a true condition runs the labelled row
            // next and a false one runs the row below.
            currentScenerioId = GetIdByName(data.Data2);
        }
    }

    /// <summary>
    /// A missing or empty condition counts as false; ParseCondition decides every other case.
    /// </summary>
    private bool IsCompare(string compareString) {
        if (compareString != null
            && compareString.Length > 0) {
            // The debug flag is static on ParseCondition, so it is set on every evaluation to
            // match this component's setting.
            ParseCondition.isDebugPrint = isDebugCompare;
            return ParseCondition.Eval(compareString, playerData);
        }
        return false;
    }

    // サイコロを振る関数
    private void Dice(Entity_ScenarioData.Param data) {
        // 文字列を整数にする
        int max = Lib.StringToInt(data.Data);

        // 乱数を生成する（0～5）
        int num = UnityEngine.Random.Range(0, max);
        // サイコロの値に1足す（1～6）
        int sum = num + 1;

        // Random.Range with ints excludes the upper bound, so Data "6" gives 0 to 5 and _dice ends
        // up 1 to 6; the value is only stored, for later if rows to test.
        playerData.SetValue("_dice", sum);
        return;
    }

    // 値を設定する関数
    private void SetValue(Entity_ScenarioData.Param data) {
        // Data names the variable and Data2 holds its new value as text.
        int valueAfter = Lib.StringToInt(data.Data2);
        playerData.SetValue(data.Data, valueAfter);
    }

    // ランダムで遭遇する関数
    public void JumpMeet(Entity_ScenarioData.Param data) {
        // Only Street and BackStreet have meeting rates; any other place keeps percentMeet at 0.
        TownData.Place place = townManager.GetCurrentTownData().place;

        int percentMeet = 0;
        switch (place) {
            case TownData.Place.Street:
                percentMeet = townManager.percentMeetStreet;
                break;
            case TownData.Place.BackStreet:
                percentMeet = townManager.percentMeetBackStreet;
                break;
        }

        // 出会い確率判定
        if (!Lib.IsPercent100(percentMeet) || isSkipMeet) {
            // 遭遇無し.
            Debug.Log("JumpMeet: there is no character.");
            // Clearing the flag here means the skip forced by a previous meeting lasts for one
            // jump_meet only.
            isSkipMeet = false;
            ExecCommand(); // 次のコマンドを実行する.
        } else {
            isSkipMeet = true; // 次は必ず遭遇なし

            // 出会い確率を超えたら出会える。
            Entity_CharacterData.Param chara = characterData.GetCharacterByPlaceTime(
                place, playerData.GetMoonAge(), playerData.GetHour());

            // placeに該当する人物がいた場合
            if (chara != null) {
                // 出会い
                if (GetIdByName(chara.JumpName) > 0) {
                    // 出会った相手のシナリオに飛ぶ
                    UIManager.GetInstance().SetEnableBottomAllButton(false);
                    // Bottom buttons stay disabled during the 1.5 second pause; the talk is
                    // recorded with the current moon age only when the delayed jump actually runs,
                    // and EndTalk later turns the buttons back on.
                    UIManager.GetInstance().DelayFunc(1.5f, () => {
                        characterData.AddTalkedCharacter(chara.Id, playerData.GetMoonAge());
                        Jump(chara.JumpName);
                    });
                } else {
                    // Also reached when the label exists but sits on row 0, since GetIdByName
                    // returns 0 for both cases.
                    Debug.LogError("JumpMeet: label not found = " + chara.JumpName);
                    ExecCommand();
                }
            } else {
                // 遭遇無し.
                Debug.Log("JumpMeet: there is no matching character.");
                ExecCommand(); // 次のコマンドを実行する.
            }
        }
    }

    /// <summary>
    /// Data goes to the normal log and Data2 to the error log; either may be empty.
    /// </summary>
    private void Comment(Entity_ScenarioData.Param data) {
        if (data.Data != null && data.Data.Length > 0) {
            Debug.Log(data.Data);
        }
        if (data.Data2 != null && data.Data2.Length > 0) {
            Debug.LogError(data.Data2);
        }
    }

    private void Next(Entity_ScenarioData.Param data) {
        // Slot 0 is set to _next, so picking the single option continues with the row after next.
        listJunpId[0] = JumpNextLabel;
        string text = data.Data;
        if (text == null || text.Length == 0) {
            // Empty text falls back to the default Next caption.
            text = Str.SELECT_NEXT.ToString();
        }
        townManager.ClearSelection();
        townManager.SetSelectionText(StringData.Get(text), 0);
        Selection();
    }

    private void Selection() {
        // Only enables the buttons; the chain resumes when a chosen option calls SelectJump.
        townManager.EnableSelection();
    }

    // 時間リセット
    private void ResetTime() {
        // Resets the calendar and fatigue together, then refreshes the status display so it shows
        // the new values.
        playerData.ResetTimeToFirstDay();
        playerData.ResetTired();
        townManager.UpdateStatus();
    }

    // 武器増加屋さん.
    private void WeaponShop(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // 武器販売Windowを開く
        townManager.OpenWeaponShopWindow(data.Data);
    }

    // 武器売却屋さん.
    private void WeaponSell(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // 武器売却Windowを開く
        townManager.OpenWeaponSellWindow(data.Data);
    }

    // 武器のパワーアップを行う
    private void WeaponPowerUpl(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // パワーアップWindowを開く
        townManager.OpenWeaponPowerUpWindow(data.Data);
    }

    // 居酒屋で会話
    private void BarTalk(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // 居酒屋での会話Windowを開く
        townManager.OpenBarTalkWindow(data.Data);
    }

    // 居酒屋でクエストをする
    private void BarQuest(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // 居酒屋でのクエストWindowを開く
        townManager.OpenBarQuestWindow();
    }

    // クエストチェック
    private void CheckQuest(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // クエストチェックWindowを開く
        townManager.OpenCheckQuestWindow(false);
    }

    // アイテム屋さん.
    private void ItemShop(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // アイテム販売Windowを開く
        townManager.OpenItemShopWindow(data.Data);
    }

    // アイテム売却屋さん.
    private void ItemSell(Entity_ScenarioData.Param data) {
        // 戻り先の設定
        backScenarioId = GetIdByName(data.Data2);

        // アイテム売却Windowを開く
        townManager.OpenItemSellWindow(data.Data);
    }

    // 宿屋：睡眠
    private void InnSleep(Entity_ScenarioData.Param data) {
        const int price = 20;
        const int wakeTimeHour = 6;

        // Sleep lasts until 06:00: at 22:15 it is (30-22-1)*60 + (60-15) = 465 minutes, at 03:30
        // it is (6-3-1)*60 + 30 = 150 minutes; 30 is 24 + 6, the next morning's wake hour.
        int nowHour = playerData.GetHour();
        int stayMinutes = 0;
        if (nowHour < wakeTimeHour) {
            stayMinutes = ((wakeTimeHour - nowHour - 1) * 60);
            stayMinutes += (60 - playerData.GetMinute());
        } else {
            stayMinutes = ((30 - nowHour - 1) * 60);
            stayMinutes += (60 - playerData.GetMinute());
        }

        InnDialog(price, stayMinutes, Str.TOWN_INN_SLEEP_DIALOG, data, true);
    }

    // 宿屋：休息
    private void InnRest(Entity_ScenarioData.Param data) {
        const int price = 10;
        // Rest is a fixed 8 hours, whatever the current time.
        const int stayMinutes = 60 * 8;

        InnDialog(price, stayMinutes, Str.TOWN_INN_REST_DIALOG, data, false);
    }

    // 宿屋ダイアログ呼び出し
    private void InnDialog(int price, int stayMinutes, Str msgFormat, Entity_ScenarioData.Param data,
        bool isSleep) {

        // 費用を払えなかった場合.
        if (price > playerData.CoinCount) {
            // Too little coin shows the error, then after 2 seconds returns to the Data2 label.
            townManager.SetMessage(Str.TOWN_INN_ERROR_GOLD);
            UIManager.GetInstance().DelayFunc(2f, () => {
                backScenarioIdForDialog = GetIdByName(data.Data2);
                BackPlaceForDialog();
            });
            return;
        }

        // ユーザーへの確認
        string msg = string.Format(StringData.Get(msgFormat), StringData.Get(Str.QWC_COIN), price, isSleep ? 6 : 8);
        // Yes stores the Data label for the later return and hands price and duration to
        // TownManager; No returns to Data2 at once.
        DialogYesNo.Show(0, null, msg, (id, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                // 次の参照先の設定
                backScenarioIdForDialog = GetIdByName(data.Data);
                townManager.InnRest(price, stayMinutes, msgFormat, isSleep);
            } else {
                backScenarioIdForDialog = GetIdByName(data.Data2);
                BackPlaceForDialog();
            }
        }
        );
    }

    // ドリンク飲む
    private void BarDialogDrink(Entity_ScenarioData.Param data) {

        // 戻り先の設定
        backScenarioIdForDialog = GetIdByName(data.Data);

        // 今後も表示しない、で設定されていない場合
        if (PreviewLabs.PlayerPrefs.GetBool(KEY_IS_BAR_DRINK_DIALOG_SHOW, true)) {

            // ユーザーへの確認
            DialogYesNo.Show(0, null, Str.TOWN_BAR_FMT_DIALOG_DRINK_FREE, (id, result) => {
                // Yes also turns the dialog off for future drinks; No returns to Data2 and
                // re-enables input.
                if (result == DialogYesNo.Result.ButtonYes) {
                    PreviewLabs.PlayerPrefs.SetBool(KEY_IS_BAR_DRINK_DIALOG_SHOW, false);
                    BarDialogDrinkAfter();
                } else {
                    backScenarioIdForDialog = GetIdByName(data.Data2);
                    townManager.DisableInput(false);
                    BackPlaceForDialog();
                }
            }
            );
        } else {
            // With the dialog turned off, the drink goes straight to the Data label.
            BarDialogDrinkAfter();
        }
    }

    private void BarDialogDrinkAfter() {
        // Counts each drink; when the count equals GameAdManager.InstCounter an interstitial shows
        // and the count restarts, so with InstCounter 3 the third, sixth and later multiples show
        // an ad.
        adcount++;

        townManager.ClearSelection();
        // Resumes at the label stored by BarDialogDrink before the ad check runs.
        BackPlaceForDialog();

        if (adcount == GameAdManager.InstCounter) {
            GameAdManager.Instance.ShowInterstitial();
            adcount = 0;
        }
    }

    // ドリンク飲んだ後
    private void BarDrink() {
        // Input stays disabled until BarDrinkAfter finishes.
        townManager.DisableInput(true);
        SoundManager.GetInstance().PlaySE(SoundManager.SE.WaterDrink);

        // HPを20%回復
        townManager.SetMessage(StringData.Get(Str.TOWN_BAR_DRINK_AFTER));
        playerData.RecoveryHpPercent(20);
        PlayerStatus.GetInstance().UpdateStatus();

        // 1秒後にフレーバーテキスト
        StartCoroutine(BarDrinkAfter(1.5f));
    }

    private IEnumerator BarDrinkAfter(float interval) {
        yield return new WaitForSeconds(interval);

        // ランダムにフレーバーテキスト
        Str FlavorTextID = Str.TOWN_BAR__INFO01 + Lib.GetRandomValue(30);
        // The flavor text is picked by adding Lib.GetRandomValue(30) to TOWN_BAR__INFO01, so the
        // flavor entries must be consecutive in Str.
        townManager.SetMessage(StringData.Get(FlavorTextID));
        townManager.DisableInput(false);
        // The chain continues from the row after bar_info.
        ExecCommand();
    }

    // キャラクターとの親密度up.
    private void FriendUp(Entity_ScenarioData.Param data) {
        Entity_CharacterData.Param chara = characterData.GetCharacterByNameId(data.Data);
        // An unknown NameId is logged and the chain still continues, since friend_up is an
        // immediate command.
        if (chara == null) {
            Debug.LogError("FriendUp: invalid character NameId = " + data.Data);
            return;
        }
        int before = chara.Friendship;
        int point = Lib.StringToInt(data.Data2);
        chara.AddFriendship(point);
        // Both stores are saved right after the change.
        characterData.Save();
        playerData.Save();
        Debug.LogFormat("親密度UP:{0} {3} {1}->{2}", chara.Name, before, chara.Friendship, point);
    }

    // BGM指定.
    private void Bgm(Entity_ScenarioData.Param data) {
        SoundManager.GetInstance().PlayBGM(data.Data);
    }

    // 初日に戻る
    private void MoveFirstDay() {
        // Costs 10 stones, a number that also appears in the confirmation text.
        int stoneNum = 10;
        string msg = StringData.Format(Str.MAYOH_DIALOG_RESTART_FIRST_DAY_FMT, stoneNum);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                // Too few stones shows an OK dialog, but the chain continues at once with the next
                // row without waiting for it.
                if (playerData.StoneCount < stoneNum) {
                    DialogOk.Show(0, null, Str.ERROR_NOT_ENOUGH_STONE, null);
                } else {
                    playerData.MinusStone(stoneNum);
                    PlayerStatus.GetInstance().UpdateStatus();
                    DoMoveFirstDay();
                    // Success returns without ExecCommand; the fade and town switch take over from
                    // here.
                    return;
                }
            }
            ExecCommand();
        }
        );
    }

    private void DoMoveFirstDay() {
        // ダンジョン初期化
        DungeonManager.GetInstance().ResetAllDungeonData();

        // プレイヤー情報初期化
        playerData.RestartFromFirstDay();

        // The restart label is stored as the place, so RestoreScenario resumes there after
        // SwitchTown.
        playerData.currentTownPlace = SCENARIO_ID_RESTART_FIRST_DAY;
        townManager.DisableInput(true);
        SoundManager.GetInstance().PlaySE(SoundManager.SE.Warp);
        townManager.FadeScreen(true, 3.0f, () => {
            townManager.SwitchTown(null);
        });
    }

    // 最終日に進む
    private void MoveLastDay() {
        int stoneNum = 10;
        string msg = StringData.Format(Str.MAYOH_DIALOG_MOVE_LAST_DAY_FMT, stoneNum);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                if (playerData.StoneCount < stoneNum) {
                    DialogOk.Show(0, null, Str.ERROR_NOT_ENOUGH_STONE, null);
                } else {
                    playerData.MinusStone(stoneNum);
                    PlayerStatus.GetInstance().UpdateStatus();
                    playerData.MoveLastDay();
                    // Moves the calendar to the last day but stores the same restart label as
                    // DoMoveFirstDay.
                    playerData.currentTownPlace = SCENARIO_ID_RESTART_FIRST_DAY;
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.Warp);
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.Warp);
                    townManager.FadeScreen(true, 3.0f, () => {
                        townManager.SwitchTown(null);
                    });
                    return;
                }
            }
            ExecCommand();
        }
        );
    }

    // パラメータ成長値のみ初期化
    private void InitParam() {
        int stoneNum = 10;
        string msg = StringData.Format(Str.MAYOH_DIALOG_INIT_PARAM_FMT, stoneNum);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                if (playerData.StoneCount < stoneNum) {
                    DialogOk.Show(0, null, Str.ERROR_NOT_ENOUGH_STONE, null);
                } else {
                    playerData.MinusStone(stoneNum);
                    playerData.ResetGrowParameter();
                    PlayerStatus.GetInstance().UpdateStatus();
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.Water);
                }
            }
            // Unlike the first-day and last-day moves, the chain continues after every outcome,
            // including success.
            ExecCommand();
        }
        );
    }

    // プレイヤー変更
    private void ChangeCharacter() {
        List<Entity_CharacterData.Param> listCharacterSoul =
            CharacterData.GetInstance().GetCharacterListForChangeSoul(playerData.GetCurrentCharacter());

        // With no candidate, a message is shown and the chain continues.
        if (listCharacterSoul.Count == 0) {
            townManager.SetMessage(Str.TOWN_MAYOH_CHANGE_NOCHARA);
            ExecCommand();
            return;
        }

        // 現状：装備品が着いてたらfalse
        EquipManager equipManager = EquipManager.GetInstance();
        EquipItemInfo weaponInfo = equipManager.GetEquipDataSlotItem(EquipManager.EquipType.Weapon);
        EquipItemInfo shieldInfo = equipManager.GetEquipDataSlotItem(EquipManager.EquipType.Shield);

        // Either a weapon or a shield blocks the change; the window opens only when both slots are
        // empty.
        if (weaponInfo != null || shieldInfo != null) {
            townManager.SetMessage("冥王\n「不好意思，在装备着武器和盾的情况下无法进行魂魄转移。你先暂时卸下武器和盾吧？");
            ExecCommand();
            return;
        }

        // 人物変更Windowを開く
        townManager.OpenCharacterSelectWindow();
    }

    private void BattleTutorial(Entity_ScenarioData.Param data) {
        // Stores Data2 as the place label before the tutorial opens, so a restore resumes there.
        playerData.currentTownPlace = data.Data2;
        townManager.OpenBattleTutorial();
    }

    private void EndTalk(Entity_ScenarioData.Param data) {
        // Both paths return through BackPlace; only outside the bar are the bottom buttons
        // re-enabled.
        if (playerData.currentTownPlace == "Bar") {
            BackPlace();
            return;
        }
        UIManager.GetInstance().SetEnableBottomAllButton(true);
        BackPlace();
    }

    // クエストの取得.
    private void QuestGet(Entity_ScenarioData.Param data) {
        Entity_CharacterData.Param chara = characterData.GetCharacterByNameId(data.Data);
        if (chara != null) {
            // Looks up the quest owned by the character named in Data.
            Entity_QuestData.Param quest = QuestData.GetInstance().GetCharacterQuest(chara.Id);
            if (quest != null) {
                SoundManager.GetInstance().PlaySE(SoundManager.SE.Quest);

                QuestManager.GetInstance().AddQuest(quest.Id);
                string text = StringData.Format(Str.QWC_MSG_ACCEPT_QUEST_FMT, quest.Name);
                // On success the chain resumes only after the OK dialog closes; on any lookup
                // failure it continues at once below.
                DialogOk.Show(0, null, text, (id, result) => {
                    ExecCommand();
                });
                PopupTextController.Show(PopupTextController.Type.QuestAccepted);
                return;

            } else {
                Debug.LogErrorFormat("QuestGet: クエストデータが見つかりません : char:{0} id:{1}", data.Data, chara.Id);
            }
        } else {
            Debug.LogError("QuestGet: 不明なキャラクター名: " + data.Data);
        }
        ExecCommand();
    }

    public void JumpScenario(string name) {
        currentScenerioId = GetIdByName(name);
        // false stops the first command from advancing time.
        ExecCommand(false);
    }

    // 品定め
    private void ItemIdentify(Entity_ScenarioData.Param data) {
        // The Data2 label is set before anything else, so every outcome below resumes there.
        currentScenerioId = GetIdByName(data.Data2);

        // 料金
        int price = EquipManager.GetInstance().GetCountUnknownItem() * 20;

        // Price is 20 per unidentified item, so 3 items cost 60; a price of 0 means there is
        // nothing to identify.
        if (price == 0) {
            SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss);
            SetMessageAndDelayAndReturn(Str.TOWN_GENERAL_SHOP__NO_UNKNOWN_ITEM);
            return;
        }

        // 確認ダイアログ
        string msg = StringData.Format(Str.TOWN_GENERAL_SHOP__IDENTIFY, price);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                Str message = Str.TOWN_GENERAL_SHOP__NO_MONEY;
                // 所持金が支払えるかどうか
                if (price <= playerData.CoinCount) {

                    // Gold is taken and saved before identifying, and only this path switches the
                    // message from the no-money text to the done text.
                    message = Str.TOWN_GENERAL_SHOP__IDENTIFY_END;

                    // 所持金を減らす
                    playerData.MinusGold(price);
                    playerData.Save();
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.Equipping);
                    PlayerStatus.GetInstance().UpdateStatus();

                    // アイテムを品定め
                    EquipManager.GetInstance().IdentifyAllItem();
                } else {
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss);
                }
                SetMessageAndDelayAndReturn(message);
            } else {
                // No also resumes at the Data2 label.
                ExecCommand();
            }
        }
        );
    }

    // 錬金屋の機能追加.
    private void ItemCraft(Entity_ScenarioData.Param data) {
        Debug.LogError("未実装");
        // Returns straight to the Data2 label through BackPlace.
        backScenarioId = GetIdByName(data.Data2);
        BackPlace();
    }

    //　・魔王討伐後、呪われた装備が解呪可能となる。錬金屋に解呪スキルを追加。料金は1個100Gを予定。
    // 呪いを解く
    private void ReleaseCurse(Entity_ScenarioData.Param data) {
        currentScenerioId = GetIdByName(data.Data2);

        // 料金
        int price = EquipManager.GetInstance().GetCountCursedItem() * 100;

        // Price is 100 per cursed item, so 2 items cost 200; a price of 0 means there is nothing
        // to release.
        if (price == 0) {
            SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss);
            SetMessageAndDelayAndReturn(Str.TOWN_ARCHEMY_SHOP__NO_CURSED_ITEM);
            return;
        }

        // 確認ダイアログ
        string msg = StringData.Format(Str.TOWN_ARCHEMY_SHOP__RELEASE_CURSE, price);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                Str message = Str.TOWN_ARCHEMY_SHOP__NO_MONEY;
                // 所持金が支払えるかどうか
                if (price <= playerData.CoinCount) {

                    message = Str.TOWN_ARCHEMY_SHOP__RELEASE_CURSE_END;

                    // 所持金を減らす
                    playerData.MinusGold(price);
                    playerData.Save();
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.HpRecoverry);
                    PlayerStatus.GetInstance().UpdateStatus();

                    // アイテムの呪いを解く
                    EquipManager.GetInstance().ReleaseCurseAllItem();
                } else {
                    SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss);
                }
                SetMessageAndDelayAndReturn(message);
            } else {
                ExecCommand();
            }
        }
        );
    }

    private void SetMessageAndDelayAndReturn(Str str, float delay = 2f) {
        // Shows the message and continues the chain at once.
        townManager.SetMessage(str);
        ExecCommand();
    }

    // 熊と（or）戦う
    private void Training(Entity_ScenarioData.Param data) {
        // Data2 is the default resume label, used on max level, refusal or lack of coin.
        currentScenerioId = GetIdByName(data.Data2);

        // レベル最大ならレベルアップ不能
        if (playerData.IsMaxLevel()) {
            DialogOk.Show(0, null, Str.TOWN_TRAINING_GROUND_TRAINING_ERROR, (dialogId, result) => {
                ExecCommand();
            }
            );
            return;
        }

        // 料金
        int price = (playerData.GetNextExperienceByLevelUp() - playerData.PlayerExp) * 3;
        // Price is three coins per experience point still missing for the next level: needing 150
        // with 100 held costs (150-100)*3 = 150.
        string msg = StringData.Format(Str.TOWN_TRAINING_GROUND_TRAINING_DIALOG_FMT, price);
        DialogYesNo.Show(0, null, msg, (dialogId, result) => {
            if (result == DialogYesNo.Result.ButtonYes) {

                // 所持金が支払えなかったエラー
                if (playerData.CoinCount < price) {
                    // Coin is checked only after Yes; the error dialog then resumes at Data2.
                    string errorMsg = StringData.Format(Str.TOWN_TRAINING_GROUND_TRAINING_DIALOG_FMT_ERROR, price);
                    DialogOk.Show(0, null, errorMsg, (dialogId2, result2) => {
                        ExecCommand();
                    }
                    );
                    return;
                }

                // 次の参照先の設定
                currentScenerioId = GetIdByName(data.Data);

                // 所持金を減らす
                playerData.MinusGold(price);

                // 鍛錬演出
                StartCoroutine(StartTraining());
            } else {
                // No resumes at Data2.
                ExecCommand();
            }
        }
        );
    }

    // 鍛錬演出
    private IEnumerator StartTraining() {
        // The sequence runs as nested callbacks: fade out 2 s, wait 0.5 s, level up and save, fade
        // in 1.5 s, then re-enable input and resume at the Data label set in Training.
        townManager.DisableInput(true);
        SoundManager.GetInstance().PlaySE(SoundManager.SE.Training);

        // フェード
        townManager.FadeScreen(true, 2.0f, () => {

            // レベルアップでメッセージなくなるので空文字に変更
            townManager.SetMessage("", false);

            UIManager.GetInstance().DelayFunc(0.5f, () => {
                SoundManager.GetInstance().PlaySE(SoundManager.SE.LvUp);

                // レベルアップ
                playerData.LevelUpByItem();
                PlayerStatus.GetInstance().UpdateStatus();

                // 鍛錬でステータスを上げるのを実施すると保存する
                playerData.Save();

                // 元に戻す
                townManager.FadeScreen(false, 1.5f, () => {
                    townManager.DisableInput(false);
                    ExecCommand();
                });
            });
        });

        // The coroutine ends after one frame; the callbacks above carry the rest.
        yield return null;
    }

    private void MinusGold(Entity_ScenarioData.Param data) {
        // Data names a player variable whose value is the amount, not a literal number.
        int minus = playerData.GetValue(data.Data);
        int hold = playerData.CoinCount;
        if (hold < minus) {
            // Too little coin jumps to Data2; since minus_gold is immediate, the chain continues
            // from that label.
            currentScenerioId = GetIdByName(data.Data2);
        } else {
            playerData.MinusGold(minus);
            playerData.Save();
            PlayerStatus.GetInstance().UpdateStatus();
        }
    }

    private void MinusStone(Entity_ScenarioData.Param data) {
        // Same rule as MinusGold but for stones, and without an explicit save.
        int minus = playerData.GetValue(data.Data);
        int hold = playerData.StoneCount;
        if (hold < minus) {
            currentScenerioId = GetIdByName(data.Data2);
        } else {
            playerData.MinusStone(minus);
            PlayerStatus.GetInstance().UpdateStatus();
        }
    }

    // 武器ストレージ増加
    private void StorageAdd(Entity_ScenarioData.Param data) {
        // A failed page add is only logged; the chain continues.
        if (!playerData.AddStoragePageNum()) {
            Debug.LogError("StorageAdd was failed.");
        }
    }

    // 武器ストレージ預け
    private void StorageStore(Entity_ScenarioData.Param data) {
        // Data2 is the row to return to when the storage window finishes through
        // BackPlaceForDialog.
        backScenarioIdForDialog = GetIdByName(data.Data2);
        townManager.OpenWeaponStoreWindow();
    }

    // 武器ストレージ取り出し
    private void StorageTakeOut(Entity_ScenarioData.Param data) {
        backScenarioIdForDialog = GetIdByName(data.Data2);
        townManager.OpenWeaponStorageWindow();
    }

    // クリア確認とジャンプ
    private void ClearQuest(Entity_ScenarioData.Param data) {

        // 初日に戻るシナリオへジャンプしないように、クエストを見つけたら戻る先を設定する
        backScenarioIdForDialog = GetIdByName(data.Data2);
        // Data holds the quest id as text.
        int questId = Lib.StringToInt(data.Data);
        Entity_QuestData.Param quest = QuestData.GetInstance().GetItemData(questId);

        // Only character search quests can be cleared here; anything else returns to Data2.
        if (quest == null || quest.Type != Entity_QuestData.Param.QuestType.Search
            || quest.IsCharacterQuest == false) {
            Debug.LogError("ClearQuest: not found or not search quest or not character quest! questId = " + data.Data);
            BackPlaceForDialog();
            return;
        }
        // A quest not in progress, or already cleared, also returns to Data2 with no reward.
        if (QuestManager.GetInstance().IsWorkingQuest(questId) == false
            || QuestManager.GetInstance().IsClearedQuest(questId) == true) {
            Debug.Log("ClearQuest: not working or already cleared. jump to " + data.Data2);
            BackPlaceForDialog();
            return;
        }
        // A valid clear continues with the row after clear_quest, not Data2, once the coroutine
        // ends.
        StartCoroutine(StartClearQuest(quest));
    }

    private IEnumerator StartClearQuest(Entity_QuestData.Param quest) {
        SoundManager.GetInstance().PlaySE(SoundManager.SE.Quest);

        // クリアメッセージダイアログ
        bool isWaitDialog = true;
        // isWaitDialog is cleared by the OK callback, and WaitWhile holds the coroutine until
        // then.
        DialogOk.Show(0, null, quest.GetClearText(), (dialogId, result) => {
            isWaitDialog = false;
        });

        PopupTextController.Show(PopupTextController.Type.QuestComplete);

        // 他キャラのクリア報酬獲得演出中なら待つ
        yield return new WaitWhile(() => isWaitDialog == true);

        // クリア済クエストに移る
        QuestManager.GetInstance().SetClearedQuest(quest.Id);
        // 報酬を挙げる
        if (quest.GetReward() == false) {
            // A failed reward is only logged; the quest stays marked cleared.
            Debug.LogError("StartClearQuest: 報酬獲得失敗");
        }
        // Defaults to the reward description; a character quest whose requester is found gets the
        // character clear message instead.
        string text = StringData.Format(Str.QUEST_REWARD_GET, quest.RewardDesc); ;

        if (quest.IsCharacterQuest == true) {
            // クリアメッセージダイアログ
            Entity_CharacterData.Param chara =
                CharacterData.GetInstance().GetCharacterByIndex(quest.RequestCharacterId);
            if (chara != null) {
                text = StringData.Format(Str.QUEST_CLEAR_CHARA_FMT, chara.Name);
            } else {
                Debug.LogError("CheckExistClearQuest: not found chara id = " + quest.RequestCharacterId);
            }
        }
        // The flag is reused for the second dialog, so the coroutine waits for each dialog in
        // turn.
        isWaitDialog = true;
        DialogOk.Show(0, null, text, (dialogId, result) => {
            isWaitDialog = false;
        });

        // ダイアログ表示を待つ
        yield return new WaitWhile(() => isWaitDialog == true);

        // Saved once after both dialogs, covering the cleared mark and the reward.
        playerData.Save();

        ExecCommand();
    }

    // 下部のメニューボタン操作
    private void BottomButton(Entity_ScenarioData.Param data) {
        // 0 disables and 1 enables the bottom buttons; any other value does nothing.
        if (data.Data == "0") {
            UIManager.GetInstance().SetEnableBottomAllButton(false);
        }
        if (data.Data == "1") {
            UIManager.GetInstance().SetEnableBottomAllButton(true);
        }
    }

    // 迷宮の解放：20210903追加
    private void UnlockDungeon(Entity_ScenarioData.Param data) {
        int dungeonID = Lib.StringToInt(data.Data);
        // An unknown dungeon id is logged and nothing is unlocked; the chain continues either way.
        if (DungeonData.GetInstance().GetData(dungeonID) == null) {
            Debug.LogError("UnlockDungeon: invalid dungeon id :" + data.Data);
            return;
        }
        DungeonManager.GetInstance().AddDungeon(dungeonID);
        playerData.Save();

    }

    /// <summary>
    /// Seconds a lock screen message stays up before EnableLockWindow clears it.
    /// </summary>
    [SerializeField]
    private float intervalMessage = 3f;

    private void EnableLockWindow(bool isEnable, string msg = "") {
        // With an empty msg the lock screen switches at once; otherwise the message shows for
        // intervalMessage seconds before the switch.
        textLockScreen.text = StringData.Get(Str.CWJC_LOADING_AD);
        textLockScreenMessage.text = msg;

        if (msg.Length == 0) {
            lockScreenForPurchase.SetActive(isEnable);
        } else {
            SoundManager.GetInstance().WaitCallback(intervalMessage, () => {
                textLockScreenMessage.text = "";
                lockScreenForPurchase.SetActive(isEnable);
            });
        }
    }

    [SerializeField]
    private GameObject lockScreenForPurchase;

    [SerializeField]
    private Text textLockScreen;

    [SerializeField]
    private Text textLockScreenMessage;

    /// <summary>
    /// Set by OnCallbackInterstitialAd and consumed by CheckInterstitialCallback in Update, so the
    /// result is handled on a later frame instead of inside the ad callback.
    /// </summary>
    private bool isInterstitialCallback = false;
    private bool isInterstitialCallbackResult = false;
    private Action callbackInterstitial = null;

    public void ShowAdMovieInterstitial(Action callback) {
        Debug.Log("ShowAdMovieInterstitial: Show Ad interstitial");
        // Clears any pending result and stores the callback to run once the ad reports back.
        isInterstitialCallback = false;
        isInterstitialCallbackResult = false;
        callbackInterstitial = callback;
        GameAdManager.Instance.ShowInterstitial();
        // BGM stops during the ad and restarts in CheckCallbackResultInterstitial.
        SoundManager.GetInstance().StopBGM();
    }

    /// <summary>
    /// Only records the result and raises the flag; the handling waits for Update.
    /// </summary>
    public void OnCallbackInterstitialAd(bool isSuccess) {
        Debug.Log("OnCallbackInterstitialAd:" + isSuccess);
        isInterstitialCallbackResult = isSuccess;
        isInterstitialCallback = true;
    }

    private void CheckInterstitialCallback() {
        if (isInterstitialCallback) {
            // Cleared before handling so each raised flag is processed once.
            isInterstitialCallback = false;
            CheckCallbackResultInterstitial(isInterstitialCallbackResult);
        }
    }

    private void CheckCallbackResultInterstitial(bool isSuccess) {
        SoundManager.GetInstance().RestartBGM();
        EnableLockWindow(false);
        // The stored callback runs whether the ad succeeded or failed.
        if (callbackInterstitial != null) {
            callbackInterstitial();
        }
    }

    // 物語を見終わって 最終日へ戻り　Player Statusを初期状態に戻して最終日に戻す
    private void StartEnding() {
        // Input stays disabled; the scene change ends this town's script.
        townManager.DisableInput(true);

        // ダンジョン初期化
        DungeonManager.GetInstance().ResetAllDungeonData();

        // ザオル看破付与を外す
        ItemManager.GetInstance().RemoveLifeOrb();

        // プレイヤー情報初期化
        playerData.RestartFromFirstDay();

        // The restart label and the reset data are saved before the scene changes, so the next
        // load resumes at the restart label.
        playerData.currentTownPlace = SCENARIO_ID_RESTART_FIRST_DAY;

        playerData.Save();

        SceneFadeManager.GetInstance().MoveScene("EndingScene");
    }
}
