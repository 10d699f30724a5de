using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 確認ダイアログ(Ok版)クラス
/// </summary>
public class DialogOk : MonoBehaviour
{
    /// <summary>
    /// 戻り値
    /// </summary>
    public enum Result
    {
        Cancel,
        ButtonOk,
    }

    /// <summary>
    /// メッセージ
    /// </summary>
    [SerializeField] private Text textMessage = null;

    /// <summary>
    /// Okボタン用
    /// </summary>
    [SerializeField] private Text textButtonOk = null;

    /// <summary>
    /// 移動するベースオブジェクト
    /// </summary>
    [SerializeField] private GameObject baseObject = null;

    /// <summary>
    /// Yオフセット
    /// </summary>
    private static float offsetY = 0;

    /// <summary>
    /// Resources読み込み先
    /// </summary>
    private const string PrefabPath = "Prefabs/UI/DialogOk";

    /// <summary>
    /// ダイアログコールバック
    /// </summary>
    private OnCallbackDialog callbackDialog;

    public delegate void OnCallbackDialog(int dialogId, Result result);

    /// <summary>
    /// 画面中央に出すダイアログのID
    /// </summary>
    public static class Mode
    {
        public const int SCREEN_CENTER = 0;
    }

    /// <summary>
    /// 表示時のオフセットYを設定
    /// </summary>
    /// <param name="offset"></param>
    public static void SetOffsetY(float offset)
    {
        DialogOk.offsetY = offset;
    }

    private void Awake()
    {
        // Sets the default label in Awake, which runs during Instantiate, so the label passed to
        // Show overrides it.
        SetButtonText(Str.DLGOK_OK);
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }
    
    /// <summary>
    /// ボタンのテキストを変更する
    /// </summary>
    /// <param name="strOk">ボタン上の選択肢(Ok)</param>
    public void SetButtonText(Str strOk)
    {
        SetButtonText(StringData.Get(strOk));
    }

    /// <summary>
    /// ボタンのテキストを変更する
    /// </summary>
    /// <param name="textOk">ボタン上の選択肢(Ok)</param>
    public void SetButtonText(string textOk)
    {
        SetButtonText(textButtonOk, textOk);
    }

    public void SetButtonText(Text text, string label)
    {
        text.text = label;
    }

    /// <summary>
    /// ダイアログに設定されているdialogId
    /// </summary>
    private int dialogId = -1;

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, Str message, OnCallbackDialog callback = null)
    {
        Show(dialogId, parent, message, Str.DLGOK_OK, callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="textButtonOk">ボタン１のテキスト</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, Str message, Str textButtonOk,
            OnCallbackDialog callback)
    {
        Show(dialogId, parent, StringData.Get(message), StringData.Get(textButtonOk), callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, string message, OnCallbackDialog callback = null)
    {
        Show(dialogId, parent, message, StringData.Get(Str.DLGOK_OK), callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="textButton1">ボタン１のテキスト</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, string message, string textButton1,
            OnCallbackDialog callback)
    {
        // With no parent the dialog goes under the object named "Canvas", and fails if none
        // exists.
        if (parent == null)
        {
            parent = GameObject.Find("Canvas");
        }

        var prefab = Resources.Load(PrefabPath) as GameObject;
        var instance = Instantiate(prefab, parent.transform, false).GetComponent<DialogOk>();
        // The ID is handed back to the callback, so one handler can tell several dialogs apart; it
        // stays -1 if not set.
        instance.dialogId = dialogId;

        instance.callbackDialog = callback;
        instance.textMessage.text = message;

        instance.SetButtonText(instance.textButtonOk, textButton1);

        // Applies any pending offset and clears it, so only this one dialog is moved.
        instance.SetOffsetPosition();
    }

    public void OnClickButtonOk()
    {
        SoundManager.PlayButtonSE();
        CallbackResult(Result.ButtonOk);
    }

    /// <summary>
    /// Tapping the background closes the dialog and reports Cancel, not OK.
    /// </summary>
    public void OnClickBG()
    {
        SoundManager.PlayButtonSE();
        CallbackResult(Result.Cancel);
    }

    private void CallbackResult(Result result)
    {
        // The callback runs before Destroy, so it can still read this dialog; a null callback only
        // closes the dialog.
        if (callbackDialog != null)
        {
            callbackDialog(dialogId, result);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Yオフセットのサイズのようにポジションを移動
    /// </summary>
    private void SetOffsetPosition()
    {
        // An offset of 0 means no move, so it cannot be used to mark a reset.
        if (offsetY != 0)
        {
            var pos = (Vector2)baseObject.transform.localPosition;
            pos.y += offsetY;
            baseObject.transform.localPosition = pos;

            // 一度だけ使って以後オフセット値は有効にしない
            offsetY = 0;
        }
    }
}
