/*
 * Runs a row-based talk script in the dungeon. StartScenario shows the panel, stores an end
 * callback and jumps to a label. ExecCommand then reads rows from ScenarioManager one at a time
 * and dispatches each command, calling itself for the next row until it reaches a choice, a jump,
 * a talk end or an unknown command. Choice rows fill two text buttons and a table of jump labels,
 * and OnClickSelection resumes at the label of the clicked slot, where "_next" means carry on with
 * the following row. Conditions, dice, values, friendship and gold read and write the PlayerData
 * and CharacterData instances, which Awake must fetch before any command runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DungeonScenarioManager : MonoBehaviour
{
    [SerializeField] private TownManager townManager;
    [SerializeField] private ScenarioManager scenarioManager;

    [Header("デバッグ中、ジャンプ先を指定すると、任意の選択肢選択後にそこへジャンプする")]
    [SerializeField] private string debugJumpLabel = "";
    [Header("デバッグ用：シナリオの詳細なログを出力する")]
    [SerializeField] private bool isDebugPrint;
    [Header("デバッグ用：比較ロジックの詳細なログを出力する")]
    [SerializeField] private bool isDebugCompare;

    [SerializeField] private GameObject panelScenarioUI;
    [SerializeField] private Image imageCharacter;
    [SerializeField] private Text textMessage;
    [SerializeField] private Text textSelect1;
    [SerializeField] private Text textSelect2;
    [SerializeField] private Button buttonSelect1;
    [SerializeField] private Button buttonSelect2;

    /// <summary>
    /// Index of the next row to run. ExecCommand post-increments it, so while a command runs it
    /// already points at the row after that command.
    /// </summary>
    private int currentScenerioId;
    private PlayerData playerData;
    private CharacterData characterData;
    /// <summary>
    /// Set by StartScenario and invoked at most once, by the end_talk command, which then clears
    /// it.
    /// </summary>
    private System.Action callbackEnd;
    /// <summary>
    /// Slot that the next select row will fill. ClearSelection puts it back to 0.
    /// </summary>
    private int currentSelectIndex;
    /// <summary>
    /// Jump label for each choice slot, read by SelectJump. ClearSelection empties only the button
    /// texts, so a slot keeps its old label until a select or next row overwrites it.
    /// </summary>
    string[] listJunpId = new string[4];
    /// <summary>
    /// Special label that tells Jump to keep the current row index instead of looking up a new one.
    /// </summary>
    const string JumpNextLabel = "_next";

    /// <summary>
    /// 選択肢連打対策
    /// </summary>
    private bool isLockButton = false;

    void Awake()
    {
        playerData = PlayerData.GetInstance();
        characterData = CharacterData.GetInstance();
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    private Entity_ScenarioData.Param GetScenarioData(int id)
    {
        return this.scenarioManager.GetScenarioData(id);
    }

    public Entity_ScenarioData.Param GetScenarioData(string name)
    {
        return this.scenarioManager.GetScenarioData(GetIdByName(name));
    }

    /// <summary>
    /// Resumes at the scenario label saved in playerData.currentTownPlace.
    /// </summary>
    public void RestoreScenario()
    {
        currentScenerioId = GetIdByName(this.playerData.currentTownPlace);
        ExecCommand(false);
    }

    /// <summary>
    /// Runs the row at currentScenerioId and returns when the script has no row there. Every
    /// command that keeps isRepeat true immediately continues with the following row, so one call
    /// runs a whole stretch of rows.
    /// </summary>
    public void ExecCommand(bool isElapseTime = true)
    {
        // Post-increment, so a later Jump with "_next" or a failed if condition continues from the
        // row after this one.
        var data = GetScenarioData(currentScenerioId++);
        if(isDebugPrint && data != null)
        {
            Debug.LogFormat("ExecCommand: line:{1} command:{0}", data.Command, currentScenerioId - 1);
        }

        if(data == null)
        {
            // シナリオ終了
            return;
        }
        bool isRepeat = true;  // シナリオ先送りの有無
        switch (data.Command)
        {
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
                SetSelectionText(data, isGray:true);
                break;
            case "select_if":
                SetSelectionTextIf(data);
                break;
            case "selection":
                Selection();
                isRepeat = false;
                break;
            case "next":
                Next(data);
                isRepeat = false;
                break;
            case "if":
                IfJump(data);
                break;
            case "dice":
                Dice(data);
                break;
            case "value":
                SetValue(data);
                break;
            case "jump":
                // Jump already calls ExecCommand itself, so repeating here would run the target
                // rows twice.
                Jump(data.Data2);
                isRepeat = false;
                break;
            case "comment":
                Comment(data);
                break;
            case "friend_up":
                FriendUp(data);
                break;
            case "bgm":
                Bgm(data);
                break;
            case "end_talk":
                EndTalk(data);
                isRepeat = false;
                break;
            case "minus_gold":
                MinusGold(data);
                break;
            case "": // 空行
                break;
            default:
                Debug.LogError("ExecCommand: unknown command = " + data.Command);
                isRepeat = false;
                break;
        }
        // Commands that wait for input, end the talk or fail set isRepeat to false. Control then
        // stays here until a click or another call resumes the script.
        if(isRepeat)
        {
            ExecCommand(true);
        }
    }

    /// <summary>
    /// Skips the row at the current index before running, so the row after it is the first one
    /// executed.
    /// </summary>
    public void NextCommand()
    {
        this.currentScenerioId ++;
        ExecCommand();
    }

    /// <summary>
    /// A scenario_phase value of 0 counts as the opening.
    /// </summary>
    public bool IsInOpening()
    {
        return this.playerData.GetValue("scenario_phase") == 0;
    }

    public void SetCharaImage(Entity_ScenarioData.Param data)
    {
        this.townManager.SetCharaImage(this.imageCharacter, data.Data);
    }

    public void SetText(Entity_ScenarioData.Param data)
    {
        this.townManager.SetMessage(this.textMessage, StringData.Get(data.Data), true);
    }

    public void SetTextIf(Entity_ScenarioData.Param data)
    {
        if (IsCompare(data.Data2))
        {
            this.townManager.SetMessage(this.textMessage, StringData.Get(data.Data), true);
        }
    }

    private string GetReplaceValueString(string data)
    {
        return "";
    }

    public void ResetSelectionIndex()
    {
        currentSelectIndex = 0;
    }

    /// <summary>
    /// Fills the next free slot and advances the slot counter. Once the counter reaches 4, later
    /// select rows are logged as errors and ignored.
    /// </summary>
    public void SetSelectionText(Entity_ScenarioData.Param data, bool isGray = false)
    {
        if (this.currentSelectIndex >= this.listJunpId.Length)
        {
            Debug.LogErrorFormat("SetSelectionText: invalid index = {0} command:{1} data:{2}"
               , currentSelectIndex, data.Command, data.Data);
            return;
        }

        // 最初の選択肢の場合には、選択肢状態を初期化する。
        if(this.currentScenerioId == 0)
        {
            ClearSelection();
        }

        SetSelectionText(data, this.currentSelectIndex, isGray);
        this.currentSelectIndex ++;
    }

    private void ClearSelection()
    {
        SetSelectionText("", 0, false);
        SetSelectionText("", 1, false);
        ResetSelectionIndex();
    }

    /// <summary>
    /// A row with no Data2 leaves the slot's earlier jump label in place. Only indexes 0 and 1 have
    /// buttons, so the text for any higher index is rejected by the string overload even though the
    /// label is stored.
    /// </summary>
    public void SetSelectionText(Entity_ScenarioData.Param data, int index, bool isGray = false)
    {
        if (data.Data2 != null)
        {
            this.listJunpId[index] = data.Data2;
        }
        SetSelectionText(StringData.Get(data.Data), index, isGray);
    }

    public void SetSelectionTextIf(Entity_ScenarioData.Param data)
    {
        // The condition is in the Comment column. When all four slots are used, the counter is
        // pulled back to 3 so that the last slot is overwritten instead of being rejected.
        if (IsCompare(data.Comment))
        {
            if(this.currentSelectIndex >= listJunpId.Length)
            {
                this.currentSelectIndex = listJunpId.Length - 1;
            }
            SetSelectionText(data);
        }
    }

    public void Jump(Entity_ScenarioData.Param data, int index)
    {
        Jump(data.Data);
    }

    public int GetIdByName(string data)
    {
        return this.scenarioManager.GetIdByName(data);
    }

    public void Jump(string data)
    {
        // For "_next" the index already points past the row that opened the choice, so running
        // continues right after it.
        if(data != JumpNextLabel)
        {
            currentScenerioId = GetIdByName(data);
        }
        ExecCommand();
    }

    public void SelectJump(int index)
    {
        var it = listJunpId[index];
        Jump(it);
    }

    /// <summary>
    /// Only moves the row index. ExecCommand keeps isRepeat true, so it goes on at the target
    /// label, or at the next row when the condition is false.
    /// </summary>
    public void IfJump(Entity_ScenarioData.Param data)
    {
        if (IsCompare(data.Data))
        {
            this.currentScenerioId = GetIdByName(data.Data2);
        }
    }

    private bool IsCompare(string compareString)
    {
        // An empty or null condition counts as false, so text_if and select_if rows without a
        // condition never show.
        if (compareString == null || compareString.Length <= 0)
        {
            return false;
        }

        // The static debug flag is set before each evaluation so that it follows this component's
        // setting.
        ParseCondition.isDebugPrint = isDebugCompare;
        return ParseCondition.Eval(compareString, playerData);
    }

    private void Dice(Entity_ScenarioData.Param data)
    {
        var value = Lib.StringToInt(data.Data);
        // The integer Range excludes its upper bound, so a Data of "6" gives 0..5, plus 1, which
        // is a 1..6 roll stored as "_dice".
        var result = UnityEngine.Random.Range(0, value) + 1;
        this.playerData.SetValue("_dice", result);
    }

    private void SetValue(Entity_ScenarioData.Param data)
    {
        // Data names the player value, and Data2 is parsed as the integer to store.
        var value = Lib.StringToInt(data.Data2);
        this.playerData.SetValue(data.Data, value);
    }

    private void Comment(Entity_ScenarioData.Param data)
    {
        if(data.Data != null && data.Data.Length > 0)
        {
            Debug.Log(data.Data);
        }

        if(data.Data2 != null && data.Data2.Length > 0)
        {
            Debug.LogError(data.Data2);
        }
    }

    /// <summary>
    /// Shows a single continue button in slot 0, whose label is "_next", and waits for a click. The
    /// label text falls back to Str.SELECT_NEXT when Data is empty.
    /// </summary>
    void Next(Entity_ScenarioData.Param data)
    {
        listJunpId[0] = JumpNextLabel;
        string label = data.Data;
        if(label == null || label.Length == 0)
        {
            label = Str.SELECT_NEXT.ToString();
        }
        ClearSelection();
        SetSelectionText(StringData.Get(label), 0, false);
        Selection();
    }

    List<string> listElement = new List<string>();

    // 選択肢選択モードに移行する
    private void Selection()
    {
        this.EnableSelection();

        // Unlocks clicks that OnClickSelection locked, so only one click is accepted per choice.
        this.isLockButton = false;
    }

    public void EnableSelection()
    {
        this.townManager.EnebleValidSelection(this.textSelect1);
        this.townManager.EnebleValidSelection(this.textSelect2);
        UIManager.GetInstance().EnableInput(true);
    }

    private void FriendUp(Entity_ScenarioData.Param data)
    {
        // An unknown NameId logs an error and changes nothing.
        var character = characterData.GetCharacterByNameId(data.Data);
        if (character == null)
        {
            Debug.LogError("FriendUp: invalid character NameId = " + data.Data);
            return;
        }
        int before = character.Friendship;
        var value = Lib.StringToInt(data.Data2);
        character.AddFriendship(value);
        // Saves both character data and player data after the change.
        this.characterData.Save();
        this.playerData.Save(true);
        Debug.LogFormat("親密度UP:{0} {3} {1}->{2}", character.Name, before, character.Friendship, value);
    }

    private void Bgm(Entity_ScenarioData.Param data)
    {
        SoundManager.GetInstance().PlayBGM(data.Data, false);
    }

    private void EndTalk(Entity_ScenarioData.Param data)
    {
        this.SetUIVisible(false);
        if(this.callbackEnd != null)
        {
            this.callbackEnd();
        }
        this.callbackEnd = null;
    }

    public void JumpScenario(string name)
    {
        this.currentScenerioId = GetIdByName(name);
        ExecCommand(false);
    }

    /// <summary>
    /// Shows the message and goes straight on with the next rows.
    /// </summary>
    void SetMessageAndDelayAndReturn(Str str, float delay = 2.0f)
    {
        townManager.SetMessage(str, true);
        ExecCommand();
    }

    private void MinusGold(Entity_ScenarioData.Param data)
    {
        // Data names a player value that holds the price. With a price of 100 and 80 coins, the
        // row index moves to the Data2 label and nothing is deducted. With 120 coins, 100 is taken
        // and saved, and the next row runs.
        var value = playerData.GetValue(data.Data);
        if (playerData.CoinCount < value)
        {
            currentScenerioId = GetIdByName(data.Data2);
            return;
        }
        playerData.MinusGold(value);
        this.playerData.Save(true);
        PlayerStatus.GetInstance().UpdateStatus();
    }

    /// <summary>
    /// Resets the choice buttons, the character image and the message on both showing and hiding,
    /// so a new talk never shows leftovers.
    /// </summary>
    private void SetUIVisible(bool isVisible)
    {
        ClearSelection();
        this.townManager.SetCharaImage(this.imageCharacter, "");
        this.textMessage.text = "";
        if(! isVisible)
        {
            // The dungeon controller's message is cleared only when the panel closes.
            this.townManager.GetDungeonController().SetMessage("", false);
        }
        this.panelScenarioUI.gameObject.SetActive(isVisible);
    }

    public void SetSelectionText(string msg, int index, bool isGray = false)
    {
        // Only two buttons exist, so valid indexes are 0 and 1.
        var texts = new Text[] { this.textSelect1, this.textSelect2};
        if(index < 0 || index >= texts.Length)
        {
            Debug.LogError("SetSelectionText invalid index:" + index);
            return;
        }
        var text = texts[index];
        text.text = msg;
        text.color = isGray ? Color.gray : Color.white;
        // An empty message disables its button, which is how ClearSelection hides unused choices.
        this.townManager.SetEnableSelectButton(text, msg != "");
    }

    /// <summary>
    /// The callback must be stored before jumping, because the script may reach end_talk during
    /// this same call.
    /// </summary>
    public void StartScenario(string label, System.Action action)
    {
        this.callbackEnd = action;
        this.SetUIVisible(true);
        this.JumpScenario(label);
    }

    public void OnClickSelection(int index)
    {
        // Ignores repeated clicks until Selection unlocks the buttons at the next choice.
        if(this.isLockButton) return;
        this.isLockButton = true;

        ClearSelection();
        this.SelectJump(index);
    }
}
