/*
 * Shows the game-over window over a battle or dungeon and carries out the player's chosen
 * recovery, such as paying magic stones to resurrect, restarting in town after a video ad, or
 * restarting in town at the cost of half the gold. A public OpenWindow overload stores whom to
 * notify. Each successful recovery ends in CloseWindow, which starts the fade-out and hands
 * control back to the stored battle event, dungeon controller and callback. isLocked blocks
 * further presses while a choice is being processed; it is cleared only when a choice fails or is
 * declined, or when the window is opened again.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverWindowController : MonoBehaviour
{
    [SerializeField]
    private Text textTitle;
    [SerializeField]
    private Text textDesc;
    [SerializeField]
    private Text textResurrectionButton;
    [SerializeField]
    private Text textResurrectionDesc;
    [SerializeField]
    private Text textRestartDungeonButton;
    [SerializeField]
    private Text textRestartDungeonDesc;
    [SerializeField]
    private Text textRestartFirstDayButton;
    [SerializeField]
    private Text textRestartFirstDayDesc;
    [SerializeField]
    private StoneAddWindowController stoneAddWindowController;
    [SerializeField]
    private GameObject lockScreenForPurchase;
    [SerializeField]
    private Text textLockScreen;
    [SerializeField]
    private Text textLockScreenMessage;
    [SerializeField]
    private Image imageLockScreen;
    [SerializeField]
    private AdManager adManager;
    [SerializeField]
    private float intervalFade = 0.5f;
    [SerializeField]
    private float intervalMessage = 3f;
    /// <summary>
    /// Both are fetched in OpenWindow, so the click handlers need the window to have been opened
    /// first.
    /// </summary>
    private PlayerData playerData;
    private SoundManager soundManager;
    private BattleEvent battleEvent;
    private DungeonController dungeonController;
    private bool isLocked = false;
    private System.Action callback;
    /// <summary>
    /// The ad callbacks only set these flags, and Update consumes each pending result on the next
    /// frame. Update clears the flag first so each result is handled once.
    /// </summary>
    private bool isRewardCallback = false;
    private bool isRewardCallbackResult = false;
    private bool isInterstitialCallback = false;
    private bool isInterstitialCallbackResult = false;

    private void Start()
    {
    }

    private void Update()
    {
        if (isRewardCallback) {
            isRewardCallback = false;
            CheckCallbackResult (isRewardCallbackResult);
        }
        if (isInterstitialCallback) {
            isInterstitialCallback = false;
            CheckCallbackResultInterstitial (isInterstitialCallbackResult);
        }
    }

    public void OpenWindow(DungeonController dungeonController, System.Action action = null) {
        this.dungeonController = dungeonController;
        this.callback = action;

        OpenWindow(true);
    }

    public void OpenWindow(BattleEvent battleEvent) {
        this.battleEvent = battleEvent;

        OpenWindow(true);
    }

    /// <summary>
    /// Serves both opening and closing: isOpen chooses the sound and the fade direction. On
    /// closing, the texts are rewritten and the object is reactivated before the fade-out
    /// deactivates it.
    /// </summary>
    private void OpenWindow(bool isOpen = true)
    {
        if (isOpen) {
            isLocked = false;
        }

        playerData = PlayerData.GetInstance();
        soundManager = SoundManager.GetInstance();
        SoundManager.SE se = isOpen ? SoundManager.SE.OpenWindow : SoundManager.SE.CloseWindow;
        soundManager.PlaySE(se);

        InitText();

        gameObject.SetActive(true);
        StartCoroutine(FadeStart(gameObject, intervalFade, isOpen));
    }

    /// <summary>
    /// The notifications run at once, without waiting for the fade. Each stored target is cleared
    /// after it is called, so a second close does not call it again.
    /// </summary>
    public void CloseWindow()
    {
        OpenWindow(false);

        if (battleEvent != null) {
            battleEvent.ReturnFromGameOver();
            battleEvent = null;
        }
        if (dungeonController != null) {
            dungeonController.ReturnFromGameOver();
            dungeonController = null;
        }

        if (callback != null) {
            callback();
            callback = null;
        }
    }

    /// <summary>
    /// フェード開始
    /// </summary>
    /// <param name="gameObject">ゲームオブジェクト</param>
    /// <param name="interval">フェード時間インターバル</param>
    /// <param name="isFadeIn">フェードイン・アウト。true:フェードイン</param>
    /// <param name="tickInterval">次フェードまでのインターバル</param>
    private System.Collections.IEnumerator FadeStart(GameObject gameObject, float interval, bool isFadeIn = true, float tickInterval = 0.02f)
    {
        // Without a CanvasGroup there is no fade: a fade-in leaves the object as it is, and a
        // fade-out deactivates it at once.
        CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
        if (canvasGroup != null) {
            // With the defaults, 0.5 s over 0.02 s ticks gives 25 steps of 0.04 alpha, about half
            // a second in all. The end value is set exactly afterwards because float steps can
            // stop just past 0 or 1.
            float count = interval / tickInterval;
            float alpha = isFadeIn ? 0 : 1f;
            float changeValue = 1 / count;
            float plus = isFadeIn ? changeValue : -changeValue;

            while (true) {
                canvasGroup.alpha = alpha;
                yield return new WaitForSeconds(tickInterval);
                alpha += plus;

                if (isFadeIn) {
                    if (alpha >= 1) {
                        break;
                    }
                } else {
                    if (alpha <= 0) {
                        break;
                    }
                }
            }
            canvasGroup.alpha = isFadeIn ? 1f : 0f;
        }
        if (!isFadeIn) {
            gameObject.SetActive(false);
        }
    }

    public void OnClickResurrection()
    {
        if (isLocked) {
            return;
        }
        isLocked = true;

        // Must match the 10 written into the resurrection description by InitText. With 9 stones
        // the player hears the miss sound, sees a dialog and may choose again; with 10 the stones
        // drop to 0 and the window closes.
        int recoverMagicStone = 10;

        if (playerData.StoneCount < recoverMagicStone) {
            soundManager.PlaySE (SoundManager.SE.AttackMiss);
            DialogOk.Show (0, null, "您的魔石不足");
            isLocked = false;
        } else {
            SoundManager.PlayButtonSE ();
            playerData.MinusStone (recoverMagicStone);
            playerData.RecoveryResurrection ();
            PlayerStatus.GetInstance ().UpdateStatus ();
            CloseWindow ();
        }
    }

    public void OnClickRestartInTown()
    {
        if (isLocked) {
            return;
        }
        isLocked = true;
        SoundManager.PlayButtonSE();

        // Only a Yes answer followed by a finished video restarts in town, and that restart loses
        // no gold. A No answer or a failed video releases the lock.
        DialogYesNo.Show(0, null, Str.GOW_DIALOG_SHOW_AD, (int id, DialogYesNo.Result result) => {
            if (result == DialogYesNo.Result.ButtonYes) {
                // 動画広告を再生停止して処理
                GameAdManager.Instance.ShowVideo(() => {
                    DoRestartInTown();
                },() => {
                    // 失敗時
                    isLocked = false;
                });
            } else {
                isLocked = false;
            }
        });
           
    }

    /// <summary>
    /// Unlike the click handlers, this does not check isLocked. A battle event that is not in
    /// battle stays stored, so CloseWindow calls its ReturnFromGameOver instead of a reset. The
    /// dungeon controller gets RestartDungeon and then ReturnFromGameOver.
    /// </summary>
    public void DoRestartDungeon(bool isLostMoney = false)
    {
        playerData.RecoveryResurrection();
        if (isLostMoney) {
            playerData.LostHalfGold();
        }
        PlayerStatus.GetInstance().UpdateStatus();

        if (battleEvent != null && battleEvent.IsInBattle) {

            battleEvent.ResetDungeon();
            battleEvent = null;
        }

        if (dungeonController != null) {
            dungeonController.RestartDungeon();
        }

        CloseWindow();
    }

    public void OnClickRestartInTownWithLostMoney()
    {
        if (isLocked) {
            return;
        }
        isLocked = true;
        SoundManager.PlayButtonSE();

        DoRestartInTown(true);
    }

    public void OnClickRestartFirstDay()
    {
        if (isLocked) {
            return;
        }
        isLocked = true;
        SoundManager.PlayButtonSE();

        if (battleEvent != null && battleEvent.IsInBattle) {

            battleEvent.RestartFromFirstDay();
            battleEvent = null;
        }

        if (dungeonController != null) {
            dungeonController.RestartFromFirstDay();
        }

        // Cleared whether or not the battle was running, so on this path CloseWindow notifies only
        // the dungeon controller and the callback.
        battleEvent = null;
        CloseWindow();
    }

    private void DoRestartInTown(bool isLostMoney = false)
    {
        if (isLostMoney) {
            playerData.LostHalfGold();
        }
        PlayerStatus.GetInstance().UpdateStatus();

        if (battleEvent != null && battleEvent.IsInBattle) {

            battleEvent.RestartInTown();
            battleEvent = null;
        }

        if (dungeonController != null) {
            dungeonController.RestartInTown();
        }

        battleEvent = null;
        CloseWindow();
    }

    private void InitText()
    {
        // タイトル
        Lib.SetUIText(textTitle, Str.GOW_TITLE);
        // 説明
        Lib.SetUIText(textDesc, StringData.Format(Str.GOW_DESC_FMT, playerData.PlayerName));
        // ボタン
        Lib.SetUIText(textResurrectionButton, Str.GOW_BUTTON_RESURRECTION);
        Lib.SetUIText(textResurrectionDesc, StringData.Format(Str.GOW_DESC_RESURRECTION_FMT, 10));

        // The fields named for dungeon and first-day restarts receive the town-restart and
        // lost-money texts. The town-restart description is hidden when ads are deleted.
        Lib.SetUIText(textRestartDungeonButton, Str.GOW_BUTTON_RESTART_TOWN);
        Lib.SetUIText(textRestartDungeonDesc, Str.GOW_DESC_RESTART_TOWN);
        Lib.SetUIText(textRestartFirstDayButton, Str.GOW_BUTTON_RESTART_TOWN_LOST_MONEY);
        Lib.SetUIText(textRestartFirstDayDesc, Str.GOW_DESC_RESTART_TOWN_LOST_MONEY);

        // 広告削除済み
        textRestartDungeonDesc.enabled = !playerData.IsDeletedAd;
    }

    /// <summary>
    /// 広告動画再生後のコールバック
    /// </summary>
    public void OnCallbackRewardAd(bool isSuccess)
    {
        Debug.Log ("OnCallbackRewardAd:" + isSuccess.ToString ());
        isRewardCallbackResult = isSuccess;
        isRewardCallback = true;
    }

    /// <summary>
    /// Success hides the lock screen and restarts in town without losing gold. Failure plays the
    /// miss sound, puts the failure message on the lock screen and frees the buttons at once.
    /// </summary>
    private void CheckCallbackResult(bool isSuccess)
    {
        if (isSuccess) {
            EnableLockWindow (false);
            DoRestartInTown ();
        } else {
            // 失敗
            soundManager.PlaySE (SoundManager.SE.AttackMiss);
            EnableLockWindow (false, StringData.Get(Str.GOWC_SHOW_AD_FAILURE));
            isLocked = false;
        }
    }

    /// <summary>
    /// いつものロック画面
    /// </summary>
    private void EnableLockWindow(bool isEnable, string msg = "") {
        // The heading always shows the ad-loading text. An empty message switches the lock screen
        // at once; otherwise, clearing the message and switching the lock screen are passed to
        // soundManager.WaitCallback with intervalMessage, 3 by default.
        textLockScreen.text = StringData.Get(Str.CWJC_LOADING_AD);
        textLockScreenMessage.text = msg;
        if (msg.Length == 0) {
            lockScreenForPurchase.SetActive(isEnable);
        } else {
            soundManager.WaitCallback(intervalMessage, () => {
                textLockScreenMessage.text = "";
                lockScreenForPurchase.SetActive(isEnable);
            });
        }
    }

    /// <summary>
    /// 動画広告再生開始
    /// </summary>
    private void ShowAdMovie()
    {
        // Clears any earlier reward result, stops the background music and shows the lock screen
        // until OnCallbackRewardAd reports back.
        Debug.Log ("OnClickWarp: Show Ad");
        isRewardCallback = false;
        isRewardCallbackResult = false;
        soundManager.StopBGM();
        EnableLockWindow (true);
    }

    /// <summary>
    /// 動画広告再生開始
    /// </summary>
    private void ShowAdMovieInterstitial()
    {
        Debug.Log ("ShowAdMovieInterstitial: Show Ad interstitial");
        isInterstitialCallback = false;
        isInterstitialCallbackResult = false;
        soundManager.StopBGM();
        EnableLockWindow (true);
    }

    /// <summary>
    /// 広告動画再生後のコールバック
    /// </summary>
    public void OnCallbackInterstitialAd(bool isSuccess)
    {
        Debug.Log ("OnCallbackInterstitialAd:" + isSuccess.ToString ());
        isInterstitialCallbackResult = isSuccess;
        isInterstitialCallback = true;
    }

    private void CheckCallbackResultInterstitial(bool isSuccess)
    {
    }
}
