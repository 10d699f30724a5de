/*
 * Shows a help panel for one bad status. ShowHelp turns the int it gets from a UI event into a
 * Type, picks the matching sprite and a formatted description, plays the button sound and
 * activates the base panel; HideHelp plays the sound and hides it again. The sound manager and
 * player data are fetched in Start, so ShowHelp and HideHelp depend on Start having run first.
 * Descriptions come from StringData templates filled with fixed numbers and, for some statuses,
 * counters read from PlayerData at the moment the help opens.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// バットステータスのヘルプクラス
/// </summary>
public class BadStatusHelpController : MonoBehaviour
{
    /// <summary>
    /// バットステータスのタイプ
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// The order fixes the int a button passes to ShowHelp: 0 is Confuse, 1 is Bleed, and so on
        /// up to 5 for Curse.
        /// </summary>
        Confuse,
        Bleed,
        Poison,
        Paralysis,
        Stone,
        Curse,
    }

    /// <summary>
    /// ベースとなるHelpパネル
    /// </summary>
    [SerializeField] private GameObject badStatusBasePanel = null;

    /// <summary>
    /// 説明文
    /// </summary>
    [SerializeField] private Text textDescription = null;

    /// <summary>
    /// アイコン画像
    /// </summary>
    [SerializeField] private Image imageIcon = null;

    /// <summary>
    /// 出血アイコン
    /// </summary>
    [SerializeField] private Sprite spriteBleed = null;

    /// <summary>
    /// 毒アイコン
    /// </summary>
    [SerializeField] private Sprite spritePoison = null;

    /// <summary>
    /// 麻痺アイコン
    /// </summary>
    [SerializeField] private Sprite spriteParalysis = null;

    /// <summary>
    /// 石化アイコン
    /// </summary>
    [SerializeField] private Sprite spriteStone = null;

    /// <summary>
    /// 呪いアイコン
    /// </summary>
    [SerializeField] private Sprite spriteCurse = null;

    /// <summary>
    /// サウンドマネージャー
    /// </summary>
    private SoundManager soundManager;

    /// <summary>
    /// プレイヤーデータ
    /// </summary>
    private PlayerData playerData;

    /// <summary>
    /// Caches both singletons; ShowHelp and HideHelp use them without a null check.
    /// </summary>
    private void Start()
    {
        soundManager = SoundManager.GetInstance();
        playerData = PlayerData.GetInstance();
    }

    private void Update()
    {

    }

    /// <summary>
    /// ヘルプ表示処理
    /// </summary>
    /// <param name="type">Bad状態のType</param>
    public void ShowHelp(int type)
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);

        // The int is cast without a range check, so a value outside 0 to 5 matches no case in
        // either lookup and both results keep their initial values.
        var message = GetMessage((Type)type);
        var iconImage = GetIconImage((Type)type);

        imageIcon.sprite = iconImage;

        textDescription.text = message;

        badStatusBasePanel.SetActive(true);
    }

    /// <summary>
    /// ヘルプ非表示処理
    /// </summary>
    public void HideHelp()
    {
        soundManager.PlaySE(SoundManager.SE.ButtonPush);
        badStatusBasePanel.SetActive(false);
    }

    /// <summary>
    /// アイコン画像取得
    /// </summary>
    /// <param name="type">BadStatus</param>
    /// 
    private Sprite GetIconImage(Type type)
    {
        // Confuse has no case here, so it returns null and the icon image is left without a
        // sprite.
        Sprite sprite = null;

        switch (type)
        {
            case Type.Bleed:
                sprite = spriteBleed;
                break;
            case Type.Poison:
                sprite = spritePoison;
                break;
            case Type.Paralysis:
                sprite = spriteParalysis;
                break;
            case Type.Stone:
                sprite = spriteStone;
                break;
            case Type.Curse:
                sprite = spriteCurse;
                break;
        }

        return sprite;
    }

    /// <summary>
    /// メッセージ取得
    /// </summary>
    /// <param name="type">BadStatus</param>
    /// <returns></returns>
    private string GetMessage(Type type)
    {
        var message = "";

        switch (type)
        {
            case Type.Bleed:
                // Counters such as CountBleed are read each time the help opens, so the text shows
                // the value at that moment; the other arguments are fixed numbers filled into the
                // template in order.
                message = string.Format(StringData.Get(Str.BSHC_BLEED), playerData.CountBleed, 10, 10);
                break;
            case Type.Poison:
                message = string.Format(StringData.Get(Str.BSHC_POISON), 5);
                break;
            case Type.Paralysis:
                message = string.Format(StringData.Get(Str.BSHC_PARALYSIS), 20);
                break;
            case Type.Stone:
                message = string.Format(StringData.Get(Str.BSHC_STONE), playerData.CountStone, 1.0f, 10);
                break;
            case Type.Curse:
                message = string.Format(StringData.Get(Str.BSHC_CURSE), playerData.CountCurse, 20);
                break;
        }

        return message;
    }
}
