/*
 * Wraps the Unity IAP service so the game can sell seven products: four consumable stone packs and
 * three non-consumable unlocks. The store controller is held in static fields, so initialization
 * runs once and later instances reuse it. BuyItem stores the caller's callback and starts a store
 * purchase. The store then reports back through ProcessPurchase or OnPurchaseFailed, which only
 * record the outcome in static state. The next Update applies the reward to PlayerData and invokes
 * the stored callback. Helpers also give localized titles, prices and failure messages for the UI.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections;
using System.Collections.Generic;

public class Purchaser : MonoBehaviour , IStoreListener
{
    /// <summary>
    /// Seconds that StartDelayCallback waits before it reports a result.
    /// </summary>
    [SerializeField] private float intervalDebugDelayPurchase = 2.0f;

    public static string productIdAdDelete = "jp.braritor.darkblood2.addelete";
    public static string productIdBoost = "jp.braritor.darkblood2.boost";
    public static string productIdSupport = "jp.braritor.darkblood2.support";
    public static string productIdStone20 = "jp.braritor.darkblood2.stone20";
    public static string productIdStone50 = "jp.braritor.darkblood2.stone50";
    public static string productIdStone200 = "jp.braritor.darkblood2.stone200";
    public static string productIdStone500 = "jp.braritor.darkblood2.stone500";

    /// <summary>
    /// Static, so the controller outlives scene changes. Start skips initialization when a previous
    /// instance already received it.
    /// </summary>
    private static IStoreController m_StoreController;          // Reference to the Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // Reference to store-specific Purchasing subsystems.

    private PlayerData playerData;

    /// <summary>
    /// ProcessPurchase adds to this queue and Update drains it. Rewards are therefore granted from
    /// the component's own frame loop, not inside the store callback.
    /// </summary>
    private static List<Type> listPurchasedType = new List<Type>();
    /// <summary>
    /// Holds only the most recent failure. OnPurchaseFailed writes to the static struct's fields
    /// directly, and Update reads it once when isPurchaseCanceled is set.
    /// </summary>
    private static ResultPurchase resultPurchaseCancel = new ResultPurchase();
    /// <summary>
    /// A single callback slot. Each BuyItem or RestorePurchases call overwrites it, so only the
    /// latest caller receives results.
    /// </summary>
    private OnCallbackPurchase callbackPurchase;

    /// <summary>
    /// Set by OnPurchaseFailed and reset by Update after one report. Several failures before an
    /// Update collapse into the last one.
    /// </summary>
    private static bool isPurchaseCanceled = false;

    public delegate void OnCallbackPurchase(Type typeSelect, bool isSuccess, PurchaseFailureReason failureReason);

    public struct ResultPurchase
    {
        public Type type;
        public bool isSuccess;
        public PurchaseFailureReason failureReason;
    }

    public enum Type
    {
        None,
        Stone20,
        Stone50,
        Stone200,
        Stone500,
        AdDelete,
        Boost,
        Support,
    }

    void Start()
    {
        playerData = PlayerData.GetInstance();

        if (m_StoreController == null)
        {
            InitializePurchasing();
        }

        // Clearing the flag here drops any failure recorded before this component started, so it
        // is not reported to a caller that has not yet set a callback.
        isPurchaseCanceled = false;
    }

    void Update()
    {
        // Each queued type grants its reward and fires the callback once. The list is cleared only
        // after the whole loop, so a type is never processed twice.
        if (listPurchasedType.Count > 0)
        {
            foreach (Type purchasedType in listPurchasedType)
            {
                OnProcessPurchase(purchasedType);
                Debug.LogFormat("Update: purchasedType = {0}", purchasedType.ToString());
            }
            listPurchasedType.Clear();
        }

        if(isPurchaseCanceled)
        {
            isPurchaseCanceled = false;
            CallbackResult(resultPurchaseCancel.type, resultPurchaseCancel.isSuccess, resultPurchaseCancel.failureReason);
        }
    }

    /// <summary>
    /// The outcome arrives asynchronously in OnInitialized or OnInitializeFailed. Until
    /// OnInitialized stores the controller, purchases only log a failure.
    /// </summary>
    public void InitializePurchasing()
    {
        // すでに初期化済みの場合は何もしない
        if (IsInitialized()) { return; }

        // 魔石は消耗型、広告削除・ブースト・サポートは非消耗型
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(productIdStone20, ProductType.Consumable);
        builder.AddProduct(productIdStone50, ProductType.Consumable);
        builder.AddProduct(productIdStone200, ProductType.Consumable);
        builder.AddProduct(productIdStone500, ProductType.Consumable);
        builder.AddProduct(productIdAdDelete, ProductType.NonConsumable);
        builder.AddProduct(productIdBoost, ProductType.NonConsumable);
        builder.AddProduct(productIdSupport, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Both references are set together in OnInitialized, so either both are null or neither is.
    /// </summary>
    private bool IsInitialized()
    {
        // 定義済みのプロパティ内容より初期化しているかを特定します
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    //
    // IAP での商品購入
    //
    public void BuyItem(Type type, OnCallbackPurchase callback)
    {
        callbackPurchase = callback;
        Debug.LogFormat("BuyItem: callbackPurchase is null = {0}, callback is null = {1}", callbackPurchase == null, callback == null);

        // Type.None matches no case, so nothing is bought and the callback is never invoked.
        switch (type)
        {
            case Type.Stone20:
                BuyProductID(productIdStone20);
                break;
            case Type.Stone50:
                BuyProductID(productIdStone50);
                break;
            case Type.Stone200:
                BuyProductID(productIdStone200);
                break;
            case Type.Stone500:
                BuyProductID(productIdStone500);
                break;
            case Type.AdDelete:
                BuyProductID(productIdAdDelete);
                break;
            case Type.Boost:
                BuyProductID(productIdBoost);
                break;
            case Type.Support:
                BuyProductID(productIdSupport);
                break;
        }
    }

    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            // A purchase starts only for a registered, available product. The result later reaches
            // ProcessPurchase or OnPurchaseFailed. In the two failure branches below only a log
            // line is written, and no callback fires.
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // 非同期に購入確認ダイアログを生成します
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases(OnCallbackPurchase callback)
    {
        callbackPurchase = callback;
        Debug.LogFormat("RestorePurchases: callbackPurchase is null = {0}, callback is null = {1}", callbackPurchase == null, callback == null);

        // 定義済みのプロパティ内容より初期化しているかを特定します
        if (!IsInitialized())
        {
            // 初期化されていないため、実行できません
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            // The caller still gets an answer: failure with type None and reason Unknown.
            CallbackResult(Type.None, false, PurchaseFailureReason.Unknown);

            return;
        }

        // On iOS or macOS players this branch only logs. Every other platform is reported as
        // failure through the callback.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");
        }
        else
        {
            // 購入状態の復元はサポートされていないか、不要です
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            CallbackResult(Type.None, false, PurchaseFailureReason.Unknown);
        }
    }

    //
    // Unity.Purchasing を初期化するとき、このメソッドがコールバックされます
    //
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Storing both references makes IsInitialized true, which enables BuyProductID and
        // GetProduct.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Only logs. The controller stays null, so GetProduct returns null and the name and price
    /// helpers return empty strings.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // 購入失敗
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log(string.Format("ProcessPurchase: SUCCESS. Product: '{0}'", args.purchasedProduct.definition.storeSpecificId));

        // The lookup uses the product definition id. An unrecognized id maps to None and is still
        // queued, so OnProcessPurchase reports a failure instead of leaving the caller waiting.
        Type type = GetTypeByProductId(args.purchasedProduct.definition.id);
        listPurchasedType.Add(type);       // ※OnPurchaseFailed で失敗で UI が待ち続けるのを防ぐ為
        Debug.Log("ProcessPurchase: type = " + type.ToString());

        if (type == Type.None)
        {
            Debug.LogError(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Complete tells the store the transaction is finished as soon as it is queued. The reward
        // itself is applied on a later Update.
        return PurchaseProcessingResult.Complete;
    }


    /// <summary>
    /// Invoked from Update for each queued type. Each known type applies its effect and then
    /// reports success. For example, Stone200 adds 200 crystals and calls back with (Stone200,
    /// true, Unknown).
    /// </summary>
    public void OnProcessPurchase(Type type)
    { 
        Debug.LogFormat("OnProcessPurchase: type = {0}", type.ToString());

        switch (type)
        {
            case Type.Stone20:
                AddCrystal(20);
                CallbackResult(type, true);
                break;
            case Type.Stone50:
                AddCrystal(50);
                CallbackResult(type, true);
                break;
            case Type.Stone200:
                AddCrystal(200);
                CallbackResult(type, true);
                break;
            case Type.Stone500:
                AddCrystal(500);
                CallbackResult(type, true);
                break;
            case Type.AdDelete:
                DeleteAd();
                CallbackResult(type, true);
                break;
            case Type.Boost:
                BoostGrowth();
                CallbackResult(type, true);
                break;
            // Support reports success without changing PlayerData.
            case Type.Support:
                CallbackResult(type, true);
                break;
            // Reached for None. The caller receives failure with reason Unknown.
            default:
                CallbackResult(Type.None, false);
                break;
        }
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // 購入失敗
        // ユーザによる取引のキャンセルなどでの失敗時にコールされます。
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        // The type is resolved from the store-specific id. It becomes a known type only when that
        // id equals one of the registered id strings, and otherwise it is None.
        string productId = product.definition.storeSpecificId;
        Type type = GetTypeByProductId(productId);

        resultPurchaseCancel.type = type;
        resultPurchaseCancel.isSuccess = false;
        resultPurchaseCancel.failureReason = failureReason;

        // Deferred like successful purchases: Update picks up the flag and passes the stored
        // result to the callback.
        isPurchaseCanceled = true;
    }

    /// <summary>
    /// Exact, case-sensitive comparison against each registered id, with the first match winning.
    /// For example, productIdBoost yields Boost. A null or unknown id falls through to None.
    /// </summary>
    private Type GetTypeByProductId(string productId)
    {
        Type type = Type.None;

        if(string.Equals(productId, productIdStone20, StringComparison.Ordinal))
        {
            type = Type.Stone20;
        }
        else if (string.Equals(productId, productIdStone50, StringComparison.Ordinal))
        {
            type = Type.Stone50;
        }
        else if (string.Equals(productId, productIdStone200, StringComparison.Ordinal))
        {
            type = Type.Stone200;
        }
        else if (string.Equals(productId, productIdStone500, StringComparison.Ordinal))
        {
            type = Type.Stone500;
        }
        else if (string.Equals(productId, productIdAdDelete, StringComparison.Ordinal))
        {
            type = Type.AdDelete;
        }
        else if (string.Equals(productId, productIdBoost, StringComparison.Ordinal))
        {
            type = Type.Boost;
        }
        else if (string.Equals(productId, productIdSupport, StringComparison.Ordinal))
        {
            type = Type.Support;
        }

        return type;
    }

    private void AddCrystal(int num)
    {
        Debug.Log("AddCrystal:" + num);

        // The meaning of the second argument is defined by PlayerData.
        playerData.AddCrystal(num, false);
    }

    private void DeleteAd()
    {
        Debug.Log("DeleteAd");

        playerData.IsDeletedAd = true;
    }

    private void BoostGrowth()
    {
        Debug.Log("Boost");

        playerData.IsGrowthBoost = true;
    }

    /// <summary>
    /// Success calls leave the reason at its default of Unknown, so callers should read
    /// failureReason only when isSuccess is false.
    /// </summary>
    private void CallbackResult(Type type, bool isSuccess, PurchaseFailureReason failureReason = PurchaseFailureReason.Unknown)
    {
        CallbackResultExec(type, isSuccess, failureReason);
    }

    private void CallbackResultExec(Type type, bool isSuccess, PurchaseFailureReason failureReason)
    {
        // When no callback has been registered, the result is logged and dropped.
        if(callbackPurchase != null)
        {
            callbackPurchase(type, isSuccess, failureReason);
        }
        else
        {
            Debug.Log("CallbackResultExec: callbackPurchase is null");
        }
    }

    /// <summary>
    /// The same reporting path as CallbackResultExec, but delayed by intervalDebugDelayPurchase
    /// seconds; with the default that is 2 seconds. It must be started as a coroutine.
    /// </summary>
    private IEnumerator StartDelayCallback(Type type, bool isSuccess, PurchaseFailureReason failureReason)
    {
        yield return new WaitForSeconds(intervalDebugDelayPurchase);

        CallbackResultExec(type, isSuccess, failureReason);
    }

    /// <summary>
    /// Maps each failure reason to localized text. Any reason not listed, Unknown included, falls
    /// to the generic message.
    /// </summary>
    public string GetErrorMessage(PurchaseFailureReason failureReason)
    {
        string message = "";

        switch (failureReason)
        {
            case PurchaseFailureReason.UserCancelled:
                message = StringData.Get(Str.P_ERROR_PURCHASE_CANCEL); //"The user cancelled the purchase";
                break;
            case PurchaseFailureReason.SignatureInvalid:
                message = StringData.Get(Str.P_ERROR_SIGNATURE_INVALID); //"The purchase signature is invalid";
                break;
            case PurchaseFailureReason.DuplicateTransaction:
                message = StringData.Get(Str.P_ERROR_DUPLICATE_TRANSACTION); //"A duplicate transaction has been detected.";
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                message = StringData.Get(Str.P_ERROR_EXISTING_PURCHASE_PENDING); //"One purchase is already pending.";
                break;
            case PurchaseFailureReason.PaymentDeclined:
                message = StringData.Get(Str.P_ERROR_PAYMENT_DECLINED); //"Payment has been declined.";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                message = StringData.Get(Str.P_ERROR_PRODUCT_UNAVAILABLE); //"The product is unavailable";
                break;
            case PurchaseFailureReason.PurchasingUnavailable:
                message = StringData.Get(Str.P_ERROR_PURCHASING_UNAVAILABLE); //"The user is not allowed to authorize payments";
                break;
            default:
                message = StringData.Get(Str.P_ERROR_UNKNOWN); // "The failure reason is unknown";
                break;
        }

        return message;
    }

    /// <summary>
    /// Calls GetErrorMessage once for each reason it handles, and once for Unknown. The results are
    /// discarded.
    /// </summary>
    private void TestString()
    {
        //１）ユーザーによる購入の取消（PurchaseFailureReason.UserCancelled）
        GetErrorMessage(PurchaseFailureReason.UserCancelled);

        //２）署名が無効（PurchaseFailureReason.SignatureInvalid）
        GetErrorMessage(PurchaseFailureReason.SignatureInvalid);

        //３）トランザクションの重複（PurchaseFailureReason.DuplicateTransaction）
        GetErrorMessage(PurchaseFailureReason.DuplicateTransaction);

        //４）購入保留中（PurchaseFailureReason.ExistingPurchasePending）
        GetErrorMessage(PurchaseFailureReason.ExistingPurchasePending);

        //５）ストア側で支払い取引の拒否を検出（PurchaseFailureReason.PaymentDeclined）
        GetErrorMessage(PurchaseFailureReason.PaymentDeclined);

        //６）指定した製品が入手不可、もしくはレシートが不正な場合(PurchaseFailureReason.ProductUnavailable)
        GetErrorMessage(PurchaseFailureReason.ProductUnavailable);

        //７）デバイスまたはストアアカウントが購入を許可されていない(PurchaseFailureReason.PurchasingUnavailable)
        GetErrorMessage(PurchaseFailureReason.PurchasingUnavailable);

        //０）その他の要因
        GetErrorMessage(PurchaseFailureReason.Unknown);
    }

    public Product GetProduct(Type type)
    {
        // Returns null until the store has initialized.
        if (m_StoreController == null)
        {
            return null;
        }

        string productId = "";
        switch (type)
        {
            case Type.AdDelete:
                productId = productIdAdDelete;
                break;
            case Type.Boost:
                productId = productIdBoost;
                break;
            case Type.Support:
                productId = productIdSupport;
                break;
            case Type.Stone20:
                productId = productIdStone20;
                break;
            case Type.Stone50:
                productId = productIdStone50;
                break;
            case Type.Stone200:
                productId = productIdStone200;
                break;
            case Type.Stone500:
                productId = productIdStone500;
                break;
        }

        // Matches on the store-specific id, and returns whatever the store collection gives back
        // for an unmatched id.
        return m_StoreController.products.WithStoreSpecificID(productId);
    }

    public string GetProductName(Type type)
    { 
        Product product = GetProduct(type);

        if (product != null)
        { 
            // Removes a fixed suffix from the localized title. An empty string is returned when
            // there is no product.
            return product.metadata.localizedTitle.Replace(" (DarkBlood2)", "");
        }
        else
        { 
            return "";
        }
    }

    public string GetProductPrice(Type type)
    {
        Product product = GetProduct(type);

        if (product != null)
        {
            // Swaps the half-width yen sign for its full-width form. Other currency symbols pass
            // through unchanged.
            return product.metadata.localizedPriceString.Replace("¥", "￥");
        }
        else
        {
            return "";
        }
    }

}
