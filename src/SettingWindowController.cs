/*
 * Drives the settings screen. Start fills every fixed label from the string table and highlights
 * the stored choices for message speed, screen flash and BGM. Click handlers write the new choice
 * to SettingData and repaint the highlight by swapping colorSelect and colorUnselect; for flash
 * and BGM they also save PlayerData at once. Other buttons play the button sound and leave this
 * screen: back to the Title scene, into the tutorial, or into the remove-ads or stone windows,
 * with the bottom buttons disabled until that window closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingWindowController : MonoBehaviour
{
    [SerializeField]
    private StoneAddWindowController stoneAddWindowController = null;

    [SerializeField]
    private RemoveAdsWindowController removeAdsWindowController = null;

    [SerializeField]
    private Color colorUnselect = Color.yellow;

    [SerializeField]
    private Color colorSelect = Color.green;

    // 再生スピード
    [SerializeField]
    private Text textSpeed1;
    [SerializeField]
    private Text textSpeed2;
    [SerializeField]
    private Text textSpeed3;
    [SerializeField]
    private Text textTitle = null;
    [SerializeField]
    private Text textMessageSpeed = null;

    // 画面フラッシュ
    [SerializeField]
    private Text textFlash = null;
    [SerializeField]
    private Text textFlashOn = null;
    [SerializeField]
    private Text textFlashOff = null;

    // BGM

    [SerializeField]
    private Text textBgm = null;
    [SerializeField]
    private Text textBgmOn = null;
    [SerializeField]
    private Text textBgmOff = null;

    [SerializeField]
    private Text textTutorial = null;

    [SerializeField]
    private Text textTutorialDesc = null;

    [SerializeField]
    private Text textRemoveAds = null;

    [SerializeField]
    private Text textRemoveAdsDesc = null;

    [SerializeField]
    private Text textAddMagicStone = null;

    [SerializeField]
    private Text textAddMagicStoneDesc = null;

    [SerializeField]
    private Text textBackTitle = null;



    // Start is called before the first frame update
    void Start()
    {
        // Runs once, in Start. After that, the highlights change only through the click handlers
        // below.
        Init();
    }

    // Update is called once per frame
    void Update()
    {
    }

    private void Init()
    {
        // 再生スピード
        SetTextSpeed(SettingData.GetTextSpeed());

        // 画面フラッシュ
        UpdateFlash();

        // BGM
        UpdateBGM();

        // 固定文言
        Lib.SetUIText(textTitle, Str.SETTING_TITLE);

        // メッセージ速度
        Lib.SetUIText(textMessageSpeed, Str.SETTING_MESSAGE_SPEED);

        // 画面フラッシュ
        Lib.SetUIText(textFlash, Str.SETTING_FLASH);
        Lib.SetUIText(textFlashOn, Str.SETTING_ON);
        Lib.SetUIText(textFlashOff, Str.SETTING_OFF);

        // ＢＧＭ
        Lib.SetUIText(textBgm, Str.SETTING_BGM);
        Lib.SetUIText(textBgmOn, Str.SETTING_ON);
        Lib.SetUIText(textBgmOff, Str.SETTING_OFF);
        Lib.SetUIText(textTutorial, Str.SETTING_TUTORIAL);
        Lib.SetUIText(textTutorialDesc, Str.SETTING_TUTORIAL_DESC);

        // 広告削除・課金サブゲーム
        Lib.SetUIText(textRemoveAds, Str.SETTING_REMOVE_ADS);
        Lib.SetUIText(textRemoveAdsDesc, Str.SETTING_REMOVE_ADS_DESC);
        Lib.SetUIText(textAddMagicStone, Str.SETTING_ADD_STONE);
        Lib.SetUIText(textAddMagicStoneDesc, Str.SETTING_ADD_STONE_DESC);

        // 戻る
        Lib.SetUIText(textBackTitle, Str.SETTING_BACK_TITLE);
    }

    /// <summary>
    /// The highlight is painted before the value is stored. Unlike the flash and BGM handlers, this
    /// one plays no sound and makes no PlayerData save call.
    /// </summary>
    public void OnClickTextSpeed(int speed)
    {
        SetTextSpeed(speed);
        SettingData.SetTextSpeed(speed);
    }

    private void SetTextSpeed(int speed)
    {
        // Speeds 1 to 3 map to the three labels; any other value leaves all three in
        // colorUnselect.
        textSpeed1.color = (speed == 1) ? colorSelect : colorUnselect;
        textSpeed2.color = (speed == 2) ? colorSelect : colorUnselect;
        textSpeed3.color = (speed == 3) ? colorSelect : colorUnselect;
    }

    /// <summary>
    /// タイトルに戻る
    /// </summary>
    public void OnClickBackToTitle()
    {
        SoundManager.PlayButtonSE();

        SceneFadeManager.GetInstance().MoveScene("Title");
    }

    /// <summary>
    /// チュートに始める
    /// </summary>
    public void OnClickTutorial()
    {
        SoundManager.PlayButtonSE();

        TutorialManager.Show(null);
    }

    public void OnClickRemoveAds()
    {
        SoundManager.PlayButtonSE();

        // Bottom buttons are disabled before the window opens and re-enabled only from its close
        // callback, so they stay off for as long as the remove-ads window is up.
        UIManager.GetInstance().DisableBottomButton();

        removeAdsWindowController.OpenWindow(()=>{
            UIManager.GetInstance().EnableBottomButton(true);
        });
    }

    public void OnClickAddMagicStone()
    {
        SoundManager.PlayButtonSE();

        // Same pattern as OnClickRemoveAds, applied to the stone purchase window.
        UIManager.GetInstance().DisableBottomButton();

        stoneAddWindowController.OpenWindow(()=>{
            UIManager.GetInstance().EnableBottomButton(true);
        });
    }

    /// <summary>
    /// Exactly one of the pair is highlighted: with isOn true, textOn gets colorSelect and textOff
    /// gets colorUnselect, and the reverse when it is false.
    /// </summary>
    private void SetOnOff(bool isOn, Text textOn, Text textOff)
    {
        textOn.color  = isOn  ? colorSelect : colorUnselect;
        textOff.color = ! isOn ? colorSelect : colorUnselect;
    }

    private void UpdateFlash()
    {
        SetOnOff(SettingData.IsEnableFlash(), textFlashOn, textFlashOff);
    }

    private void UpdateBGM()
    {
        SetOnOff(SettingData.IsEnableBGM(), textBgmOn, textBgmOff);
    }

    /// <summary>
    /// The state is stored first, the highlight is then redrawn by reading it back from
    /// SettingData, and PlayerData is saved last.
    /// </summary>
    public void OnClickFlash(bool isEnable)
    {
        SoundManager.PlayButtonSE();

        // フラッシュ表示設定
        SettingData.SetEnableFlash(isEnable);

        // ON/OFF表示更新
        UpdateFlash();

        // 保存
        PlayerData.GetInstance().Save(true);
    }

    /// <summary>
    /// UpdateBGMVolume is called only after SettingData holds the new value, and PlayerData is
    /// saved after that.
    /// </summary>
    public void OnClickBGM(bool isEnable)
    {
        SoundManager.PlayButtonSE();

        // BGM設定
        SettingData.SetEnableBGM(isEnable);

        // ON/OFF表示更新
        UpdateBGM();

        // 音量反映
        SoundManager.GetInstance().UpdateBGMVolume();

        // 保存
        PlayerData.GetInstance().Save(true);
    }
}
