/*
 * Runs the magic-stone purchase window, which follows the same lock flow as the remove-ads window
 * for four stone packs. OpenWindow fills each button with the Purchaser's product name and price,
 * fills the three bonus descriptions from listInfo, and then shows the window. A click locks the
 * buttons, shows the lock screen, and calls BuyItem after delayPurchase seconds. On success,
 * CallbackPurcaseResult adds the pack's bonus gold, saves PlayerData and updates the status before
 * showing the result dialog, whose OK closure lifts the lock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class StoneAddWindowController : MonoBehaviour
{
    /// <summary>
    /// Pairs a pack size with the extra gold granted on top of the stones.
    /// </summary>
    private class Info {
        public int num;
        public int bonusGold;

        public Info(int num, int gold)
        {
            this.num = num;
            this.bonusGold = gold;
        }
    }

    /// <summary>
    /// Order matters: indices 0 to 3 match Stone20, Stone50, Stone200 and Stone500, both in
    /// InitControl's descriptions and in the switch in CallbackPurcaseResult.
    /// </summary>
    private Info[] listInfo = new Info[] {
        new Info(20, 0),
        new Info(50, 2000),
        new Info(200, 10000),
        new Info(500, 30000),
    };

    [SerializeField]
    private Text textButton20 = null;

    [SerializeField]
    private Text textButton50 = null;

    [SerializeField]
    private Text textButton200 = null;

    [SerializeField]
    private Text textButton500 = null;

    [SerializeField]
    private Text textButton50Desc = null;

    [SerializeField]
    private Text textButton200Desc = null;

    [SerializeField]
    private Text textButton500Desc = null;

    [SerializeField]
    private Text textWarning = null;

    [SerializeField]
    private Text textButtonExit = null;

    [SerializeField]
    private Purchaser purchaser = null;

    [SerializeField]
    private LockScreenForPurchase lockScreenForPurchase = null;

    private System.Action callback = null;
    private float delayPurchase = 1f;
    /// <summary>
    /// Set while a purchase is in progress. OnClickBuy and OnClickExit ignore clicks until the
    /// result dialog is dismissed.
    /// </summary>
    private bool isLockButton = false;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnClick20()
    {
        OnClickBuy(Purchaser.Type.Stone20);
    }

    public void OnClick50()
    {
        OnClickBuy(Purchaser.Type.Stone50);
    }

    public void OnClick200()
    {
        OnClickBuy(Purchaser.Type.Stone200);
    }

    public void OnClick500()
    {
        OnClickBuy(Purchaser.Type.Stone500);
    }

    public void OnClickExit()
    {
        if (isLockButton) {
            return;
        }
        OnClose();
    }

    private void SetButtonText(Text text, Purchaser.Type type)
    {
        string name  = purchaser.GetProductName(type);
        string price = purchaser.GetProductPrice(type);
        // An empty product name leaves the button text unchanged.
        if (name.Length > 0) {
            text.text = string.Format(StringData.Get(Str.SAWC_FMT_ITEM), name, price);
        }
    }

    private void InitControl()
    {
        // ボタン設定
        SetButtonText(textButton20,  Purchaser.Type.Stone20);
        SetButtonText(textButton50,  Purchaser.Type.Stone50);
        SetButtonText(textButton200, Purchaser.Type.Stone200);
        SetButtonText(textButton500, Purchaser.Type.Stone500);

        // 文字設定
        Lib.SetUIText(textButton50Desc,  StringData.Format(Str.SAWC_DESC_ADD_FMT, listInfo[1].bonusGold));
        Lib.SetUIText(textButton200Desc, StringData.Format(Str.SAWC_DESC_ADD_FMT, listInfo[2].bonusGold));
        Lib.SetUIText(textButton500Desc, StringData.Format(Str.SAWC_DESC_ADD_FMT, listInfo[3].bonusGold));
        Lib.SetUIText(textWarning,       Str.SAWC_DESC_WARNING);
        Lib.SetUIText(textButtonExit,    Str.SAWC_DESC_EXIT);
    }

    public void OpenWindow(System.Action action = null)
    {
        callback = action;

        InitControl();

        gameObject.SetActive(true);
    }

    private void OnClose()
    {
        gameObject.SetActive(false);

        if (callback != null) {
            callback();
        }
    }

    public void OnClickBuy(Purchaser.Type typeSelect)
    {
        if (isLockButton) {
            return;
        }

        SoundManager.PlayButtonSE();

        // A None type plays the sound and then stops before any lock is set.
        if (typeSelect == Purchaser.Type.None) {
            return;
        }

        // 購入ロック表示
        EnableLockWindow(true);

        // BuyItem is called delayPurchase seconds after the lock screen appears.
        UIManager.GetInstance().DelayFunc(delayPurchase, ()=>{
            purchaser.BuyItem(typeSelect, CallbackPurcaseResult);
        });
    }

    public void CallbackPurcaseResult(Purchaser.Type type, bool isSuccess, PurchaseFailureReason failureReason)
    {
        // プレイヤーステータス更新
        PlayerStatus.GetInstance().UpdateStatus();

        string message = "";
        if (! isSuccess) {
            message = purchaser.GetErrorMessage(failureReason);
            SoundManager.GetInstance().PlaySE(SoundManager.SE.AttackMiss);
        }
        else {
            SoundManager.GetInstance().PlaySE(SoundManager.SE.ButtonPush);
            int gold = 0;
            // Any other type leaves gold at 0, so AddGold adds nothing. Example: a successful
            // Stone200 purchase adds 10000 gold.
            switch (type) {
            case Purchaser.Type.Stone20:    gold = listInfo[0].bonusGold;   break;
            case Purchaser.Type.Stone50:    gold = listInfo[1].bonusGold;   break;
            case Purchaser.Type.Stone200:   gold = listInfo[2].bonusGold;   break;
            case Purchaser.Type.Stone500:   gold = listInfo[3].bonusGold;   break;
            }

            // 魔石とは別にボーナスゴールド付与
            PlayerData.GetInstance().AddGold(gold);

            // 即保存
            PlayerData.GetInstance().Save(true);

            // プレイヤーステータス更新
            PlayerStatus.GetInstance().UpdateStatus();

            message = StringData.Get(Str.OWC_THANKS_PURCHASE);
        }

        DialogOk.Show(0, null, message, (id, result) => {
            // EnableLockWindow(false) also sets the lock, so EnableAddButton(true) must follow it
            // to reopen the buttons. Unlike the remove-ads window, no button labels are refreshed
            // here.
            EnableLockWindow(false);
            EnableAddButton(true);
        });
    }

    private void EnableAddButton(bool isEnable)
    {
        isLockButton = ! isEnable;
    }

    private void EnableLockWindow(bool isEnable)
    {
        // Every call sets isLockButton, including the one that hides the lock screen.
        EnableAddButton(false);

        lockScreenForPurchase.SetTitle(StringData.Get(Str.OWC_PURCHASING));
        lockScreenForPurchase.SetMessage(StringData.Get(Str.OWC_DESC_PURCHASING));
        if (isEnable) {
            lockScreenForPurchase.ShowButtonDelay();
        }

        lockScreenForPurchase.SetActive(isEnable);
    }
}
