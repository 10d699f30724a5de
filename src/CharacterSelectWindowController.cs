/*
 * Lets the player browse the characters that can take over from the current one and switch to the
 * chosen one. Init fills the fixed labels, asks CharacterData for a list built from the current
 * character, resets the cursor to the first entry and draws it; Prev and Next move a wrapping
 * index through that list and redraw. Select asks for confirmation, then saves, swaps the
 * character id in PlayerData, loads that character's data, recalculates status and saves again
 * before an OK dialog closes the window. OpenWindow must be called first, since it stores the
 * TownManager that CloseWindow and the selection callback use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクター選択ウインドウ
/// </summary>
public class CharacterSelectWindowController : MonoBehaviour
{
    /// <summary>
    /// キャラクター画像
    /// </summary>
    [SerializeField] private Image imageCharacter = null;

    /// <summary>
    /// メッセージ
    /// </summary>
    [SerializeField] private Text textMessage = null;

    /// <summary>
    /// キャラクター名
    /// </summary>
    [SerializeField] private Text textName = null;

    /// <summary>
    /// LV
    /// </summary>
    [SerializeField] private Text textLevel = null;

    /// <summary>
    /// 説明
    /// </summary>
    [SerializeField] private Text textDescription = null;

    /// <summary>
    /// 成長値ラベル
    /// </summary>
    [SerializeField] private Text textLabelGrowup = null;

    /// <summary>
    /// ラベル：体力
    /// </summary>
    [SerializeField] private Text textLabelVit = null;

    /// <summary>
    /// ラベル：力
    /// </summary>
    [SerializeField] private Text textLabelStr = null;

    /// <summary>
    /// ラベル：器用さ
    /// </summary>
    [SerializeField] private Text textLabelDex = null;

    /// <summary>
    /// ラベル：知力
    /// </summary>
    [SerializeField] private Text textLabelInt = null;

    /// <summary>
    /// ラベル：魅力
    /// </summary>
    [SerializeField] private Text textLabelAgi = null;

    /// <summary>
    /// ラベル：精神
    /// </summary>
    [SerializeField] private Text textLabelMen = null;

    /// <summary>
    /// 体力
    /// </summary>
    [SerializeField] private Text textParamVit = null;

    /// <summary>
    /// 力
    /// </summary>
    [SerializeField] private Text textParamStr = null;

    /// <summary>
    /// 器用さ
    /// </summary>
    [SerializeField] private Text textParamDex = null;

    /// <summary>
    /// 知力
    /// </summary>
    [SerializeField] private Text textParamInt = null;

    /// <summary>
    /// 魅力
    /// </summary>
    [SerializeField] private Text textParamAgi = null;

    /// <summary>
    /// 精神
    /// </summary>
    [SerializeField] private Text textParamMen = null;

    /// <summary>
    /// スキル
    /// </summary>
    [SerializeField] private Text textSkill = null;

    [SerializeField] private Text textButtonSelect = null;
    [SerializeField] private Text textButtonCancel = null;

    /// <summary>
    /// Set only by OpenWindow; CloseWindow and the confirmation callback call into it.
    /// </summary>
    private TownManager townManager;

    /// <summary>
    /// 操作可能なキャラリスト
    /// </summary>
    private List<Entity_CharacterData.Param> listCharacter;

    /// <summary>
    /// Cursor into listCharacter, kept between 0 and Count - 1 by the prev and next handlers.
    /// </summary>
    private int index;

    private void Start()
    {
        Init();
    }

    private void Update()
    {

    }

    /// <summary>
    /// Can run more than once, from Start and from OpenWindow; each run rebuilds the list and puts
    /// the cursor back at 0.
    /// </summary>
    private void Init()
    {
        Lib.SetUIText(textMessage, Str.CSW_MESSAGE);
        Lib.SetUIText(textLabelGrowup, Str.CSW_LABEL_GROWUP);

        Lib.SetUIText(textLabelVit, Str.PS_LBL_VIT);
        Lib.SetUIText(textLabelStr, Str.PS_LBL_STR);
        Lib.SetUIText(textLabelDex, Str.PS_LBL_DEX);
        Lib.SetUIText(textLabelInt, Str.PS_LBL_INT);
        Lib.SetUIText(textLabelMen, Str.PS_LBL_CHA);
        Lib.SetUIText(textLabelAgi, Str.PS_LBL_AGI);

        Lib.SetUIText(textButtonSelect, Str.CSW_BUTTON_SELECT);
        Lib.SetUIText(textButtonCancel, Str.CSW_BUTTON_CANCEL);

        // The list must hold at least one entry, because UpdateCharacterInfo reads index 0 right
        // after.
        listCharacter = CharacterData.GetInstance().GetCharacterListForChangeSoul(
                PlayerData.GetInstance().GetCurrentCharacter());

        index = 0;
        UpdateCharacterInfo();
    }

    public void OpenWindow(TownManager townManager)
    {
        Init();

        this.townManager = townManager;
        gameObject.SetActive(true);
    }

    public void CloseWindow()
    {
        gameObject.SetActive(false);
        townManager.CloseCharacterSelectWindow();
    }

    public void OnClickSelect()
    {
        SoundManager.PlayButtonSE();

        // 確認ダイアログ
        var character = GetCurrentCharacter();
        // The character is captured before the dialog opens, so the callback acts on that entry
        // even if the cursor moves later.
        DialogYesNo.Show(0, null, StringData.Format(Str.CSW_DIALOG_SELECT_FMT, character.SecondName), (dialogId, result) =>
        {
            // On Yes the first Save runs while CharacterId still names the outgoing character,
            // then the id is replaced and that character's saved data is loaded and applied; No or
            // a background tap does nothing.
            if (result == DialogYesNo.Result.ButtonYes)
            {
                // 現状のデータ保存
                PlayerData.GetInstance().Save();

                // 交代
                PlayerData.GetInstance().CharacterId = character.Id;
                // 交代先のレベルを読み込み
                PlayerData.GetInstance().LoadCharacterData(character.Id);
                // PlayerData反映
                PlayerData.GetInstance().UpdateCharacterInfo();

                // 疲れリセット
                PlayerData.GetInstance().ResetOldTiredSecond();

                SoundManager.GetInstance().PlaySE(SoundManager.SE.SoulTransfer);

                // PlayerStatus再計算(疲労による計算のため)
                PlayerStatus.GetInstance().UpdateStatus();

                // Saves again after the switch and the status recalculation so the new character
                // and its reset tiredness are stored.
                PlayerData.GetInstance().Save();

                // 交代おけことダイアログ表示
                DialogOk.Show(0, null, StringData.Format(Str.CSW_DIALOG_SELECTED_FMT, character.SecondName), 
                        (id, result2) =>
                {
                    // The callback ignores the result, so both OK and a background tap close the
                    // window.
                    CloseWindow();
                });
                // The popup and the town message are shown right away, without waiting for the OK
                // dialog to close.
                PopupTextController.Show(PopupTextController.Type.SoulTransfer);

                // 「そんな事できるの？」
                townManager.SetMessage(Str.TOWN_MAYOH_DESC2, isAnimation: true);
            }
        });
    }

    public void OnClickCancel()
    {
        SoundManager.PlayButtonSE();
        CloseWindow();
    }

    public void OnClickPrev()
    {
        SoundManager.PlayButtonSE();
        index--;

        if (index < 0)
        {
            // Wraps around: with four characters, Prev at index 0 moves to 3.
            index = listCharacter.Count - 1;
        }
        UpdateCharacterInfo();
    }

    public void OnClickNext()
    {
        SoundManager.PlayButtonSE();
        index++;

        if (index >= listCharacter.Count)
        {
            // Wraps around: with four characters, Next at index 3 returns to 0.
            index = 0;
        }
        UpdateCharacterInfo();
    }

    private Entity_CharacterData.Param GetCurrentCharacter()
    {
        return listCharacter[index];
    }

    /// <summary>
    /// Level and parameters are read per character id through PlayerData's Load methods, so each
    /// entry shows that character's own stored values.
    /// </summary>
    public void UpdateCharacterInfo()
    {
        var character = GetCurrentCharacter();

        imageCharacter.sprite = Lib.LoadSprite(character.ImagePathLarge);

        Lib.SetUIText(textName, character.SecondName);
        Lib.SetUIText(textDescription, character.Description);
        Lib.SetUIText(textSkill, StringData.Format(Str.CSW_LABEL_SKILL_FMT,
                CharacterSkill.GetInstance().GetItemData(character.charSkillId).Desc));

        var pd = PlayerData.GetInstance();
        Lib.SetUIText(textLevel, StringData.Format(Str.CSW_LABEL_LEVEL_FMT,
                pd.LoadCharacterLv(character.Id)));
        Lib.SetUIText(textParamVit, ""+pd.LoadCharacterVit(character.Id));
        Lib.SetUIText(textParamStr, ""+pd.LoadCharacterStr(character.Id));
        Lib.SetUIText(textParamDex, ""+pd.LoadCharacterDex(character.Id));
        Lib.SetUIText(textParamInt, ""+pd.LoadCharacterInt(character.Id));
        Lib.SetUIText(textParamMen, ""+pd.LoadCharacterMen(character.Id));
        Lib.SetUIText(textParamAgi, ""+pd.LoadCharacterAgi(character.Id));
    }
}
