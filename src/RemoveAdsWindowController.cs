/*
 * Runs the remove-ads purchase window: it labels two in-app product buttons and a restore button
 * with names and prices from the Purchaser, and sends every click through OnClickBuy. A click
 * shows the lock screen and sets isLockButton, then after delayPurchase seconds asks the Purchaser
 * to buy or restore. CallbackPurcaseResult shows a result dialog whose OK closure lifts the lock
 * and refreshes the buttons. OpenWindow stores a close callback that OnClose invokes after hiding
 * the window, so callers must open the window through OpenWindow to be notified when it closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class RemoveAdsWindowController : MonoBehaviour
{
    [SerializeField]
    private Color colorPurchased = Color.gray;

    [SerializeField]
    private Text textButtonBoostGrowth = null;

    [SerializeField]
    private Text textButtonRemoveAds = null;

    [SerializeField]
    private Text textButtonRestoreItem = null;

    [SerializeField]
    private Text textDescBoostGrowth = null;

    [SerializeField]
    private Text textDescRemoveAds = null;

    [SerializeField]
    private Text textDescRestoreItem = null;

    [SerializeField]
    private Text textButtonExit = null;

    [SerializeField]
    private Purchaser purchaser = null;

    [SerializeField]
    private LockScreenForPurchase lockScreenForPurchase = null;

    /// <summary>
    /// Black doubles as a "not yet captured" marker. InitControl copies the current button text
    /// colours into these two fields only while colorBoostGrowth is still black, and SetButtonText
    /// applies them to items not yet bought.
    /// </summary>
    private Color colorBoostGrowth = Color.black;
    private Color colorRemoveAds = Color.black;
    private System.Action callback = null;
    private float delayPurchase = 1f;
    /// <summary>
    /// True while a purchase is in flight. It makes OnClickBuy and OnClickExit return without
    /// effect until the result dialog is dismissed.
    /// </summary>
    private bool isLockButton = false;

    void Awake()
    {
        // Fills the button labels as soon as the object wakes, before OpenWindow has run
        // InitControl.
        UpdateButton();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnClickBoostGrowth()
    {
        OnClickBuy(Purchaser.Type.Boost);
    }

    public void OnClickRemoveAds()
    {
        OnClickBuy(Purchaser.Type.AdDelete);
    }

    public void OnClickRestoreItem()
    {
        // Type None with the restore flag is the only combination OnClickBuy lets through without
        // a product, and it leads to RestorePurchases instead of BuyItem.
        OnClickBuy(Purchaser.Type.None, true);
    }

    public void OnClickExit()
    {
        if (isLockButton) {
            return;
        }
        OnClose();
    }

    /// <summary>
    /// If the product name is empty, the label text is left as it was, but the colour and click
    /// state are still applied. A bought item shows the purchased string in place of its price,
    /// turns colorPurchased, and stops receiving raycasts so it cannot be tapped again.
    /// </summary>
    private void SetButtonText(Text text, Purchaser.Type type, bool isPurchased = false)
    {
        string name  = purchaser.GetProductName(type);
        string price = isPurchased ? StringData.Get(Str.RAWC_DESC_PURCHASED) : purchaser.GetProductPrice(type);
        if (name.Length > 0) {
            text.text = string.Format(StringData.Get(Str.RAWC_FMT_ITEM), name, price);
        }

        // Chosen by reference: only textButtonBoostGrowth gets colorBoostGrowth, and every other
        // label passed in gets colorRemoveAds.
        Color color = (text == textButtonBoostGrowth) ? colorBoostGrowth : colorRemoveAds;
        text.color = isPurchased ? colorPurchased : color;
        text.raycastTarget = ! isPurchased;
    }

    private void InitControl()
    {
        // 色保存
        if (colorBoostGrowth == Color.black) {
            colorBoostGrowth = textButtonBoostGrowth.color;
            colorRemoveAds   = textButtonRemoveAds.color;
        }

        // 文字設定
        Lib.SetUIText(textDescBoostGrowth,  Str.RAWC_DESC_BOOST);
        Lib.SetUIText(textDescRemoveAds,    Str.RAWC_DESC_REMOVE_AD);
        Lib.SetUIText(textDescRestoreItem,  Str.RAWC_DESC_RESTORE);
        Lib.SetUIText(textButtonRestoreItem, Str.RAWC_BUTTON_RESTORE);
        Lib.SetUIText(textButtonExit,       Str.SAWC_DESC_EXIT);

        // ボタン設定
        UpdateButton();
    }

    public void OpenWindow(System.Action action = null)
    {
        // Replaces any earlier callback; OnClose calls whichever one was stored last.
        callback = action;

        InitControl();

        gameObject.SetActive(true);
    }

    private void OnClose()
    {
        // The window is hidden before the callback runs, so a callback that reopens the window
        // still ends with it visible.
        gameObject.SetActive(false);

        if (callback != null) {
            callback();
        }
    }

    public void OnClickBuy(Purchaser.Type typeSelect, bool isRestore = false)
    {
        // Checked before the sound, so clicks during a purchase are silent.
        if (isLockButton) {
            return;
        }

        SoundManager.PlayButtonSE();

        // A None type without the restore flag still plays the button sound but starts nothing.
        if (typeSelect == Purchaser.Type.None && ! isRestore) {
            return;
        }

        // 購入ロック表示
        EnableLockWindow(true);

        // The Purchaser call waits delayPurchase seconds (1 by default) after the lock screen
        // appears.
        UIManager.GetInstance().DelayFunc(delayPurchase, ()=>{
            if (isRestore) {
                purchaser.RestorePurchases(CallbackPurcaseResult);
            }
            else {
                purchaser.BuyItem(typeSelect, CallbackPurcaseResult);
            }
        });
    }

    /// <summary>
    /// Both BuyItem and RestorePurchases report here. The type argument is not read, so the message
    /// depends only on isSuccess and failureReason.
    /// </summary>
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
            message = StringData.Get(Str.OWC_THANKS_PURCHASE);
        }

        DialogOk.Show(0, null, message, (id, result) => {
            // EnableLockWindow(false) itself sets isLockButton, so EnableAddButton(true) must come
            // after it to unlock the buttons. UpdateButton then reflects whatever PlayerData now
            // records as bought.
            EnableLockWindow(false);
            EnableAddButton(true);
            UpdateButton();
        });
    }

    private void EnableAddButton(bool isEnable)
    {
        isLockButton = ! isEnable;
    }

    private void EnableLockWindow(bool isEnable)
    {
        // Every call sets the lock, including the one that hides the screen; only a later
        // EnableAddButton(true) clears it.
        EnableAddButton(false);

        lockScreenForPurchase.SetTitle(StringData.Get(Str.OWC_PURCHASING));
        lockScreenForPurchase.SetMessage(StringData.Get(Str.OWC_DESC_PURCHASING));
        if (isEnable) {
            lockScreenForPurchase.ShowButtonDelay();
        }

        lockScreenForPurchase.SetActive(isEnable);
    }

    private void UpdateButton()
    {
        SetButtonText(textButtonBoostGrowth, Purchaser.Type.Boost, PlayerData.GetInstance().IsGrowthBoost);
        SetButtonText(textButtonRemoveAds, Purchaser.Type.AdDelete, PlayerData.GetInstance().IsDeletedAd);

        // 両方購入している場合は、復元ボタンを非表示
        if (PlayerData.GetInstance().IsGrowthBoost && PlayerData.GetInstance().IsDeletedAd) {
            // The restore button is only ever hidden here, once both flags are set.
            textButtonRestoreItem.gameObject.SetActive(false);
        }
    }
}
