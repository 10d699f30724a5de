using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 確認ダイアログ(YesNo)
/// </summary>
public class DialogYesNo : MonoBehaviour
{
    /// <summary>
    /// 戻り値
    /// </summary>
    public enum Result
    {
        Cancel,
        ButtonYes,
        ButtonNo,
    }

    /// <summary>
    /// メッセージ
    /// </summary>
    [SerializeField] private Text textMessage = null;

    /// <summary>
    /// Yesボタン用
    /// </summary>
    [SerializeField] private Text textButtonYes = null;

    /// <summary>
    /// Noボタン用
    /// </summary>
    [SerializeField] private Text textButtonNo = null;


    /// <summary>
    /// Resources読み込み先
    /// </summary>
    private const string PrefabPath = "Prefabs/UI/DialogYesNo";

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

    private void Awake()
    {
        // Runs during Instantiate, before Show sets the labels it was given.
        SetButtonText(Str.YND_BUTTON_YES, Str.YND_BUTTON_NO);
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
    /// <param name="strYes">ボタン上の選択肢(Yes)</param>
    /// <param name="strNo">ボタン上の選択肢(No)</param>
    public void SetButtonText(Str strYes, Str strNo)
    {
        SetButtonText(StringData.Get(strYes), StringData.Get(strNo));
    }

    /// <summary>
    /// ボタンのテキストを変更する
    /// </summary>
    /// <param name="textYes">ボタン上の選択肢(Yes)</param>
    /// <param name="textNo">ボタン上の選択肢(No)</param>
    public void SetButtonText(string textYes, string textNo)
    {
        SetButtonText(textButtonYes, textYes);
        SetButtonText(textButtonNo, textNo);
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
    public static void Show(int dialogId, GameObject parent, Str message, OnCallbackDialog callback)
    {
        // The Str overloads look up the localized strings and then all go to the string version of
        // Show.
        Show(dialogId, parent, message, Str.YND_BUTTON_YES, Str.YND_BUTTON_NO, callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, string message, OnCallbackDialog callback)
    {
        Show(dialogId, parent, message, StringData.Get(Str.YND_BUTTON_YES), StringData.Get(Str.YND_BUTTON_NO), callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="textButtonYes">ボタン１のテキスト</param>
    /// <param name="textButtonNo">ボタン２のテキスト</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, Str message, Str textButtonYes, Str textButtonNo,
            OnCallbackDialog callback)
    {
        Show(dialogId, parent, StringData.Get(message), StringData.Get(textButtonYes), StringData.Get(textButtonNo),
                callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="textButtonYes">ボタン１のテキスト</param>
    /// <param name="textButtonNo">ボタン２のテキスト</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, string message, Str textButtonYes, Str textButtonNo,
            OnCallbackDialog callback)
    {
        Show(dialogId, parent, message, StringData.Get(textButtonYes), StringData.Get(textButtonNo),
                callback);
    }

    /// <summary>
    /// ダイアログ表示処理
    /// </summary>
    /// <param name="dialogId">ダイアログID</param>
    /// <param name="parent">親子付けするオブジェクト</param>
    /// <param name="message">表示するメッセージ</param>
    /// <param name="textButton1">ボタン１のテキスト</param>
    /// <param name="textButton2">ボタン２のテキスト</param>
    /// <param name="callback">コールバック</param>
    public static void Show(int dialogId, GameObject parent, string message, string textButton1, string textButton2,
            OnCallbackDialog callback)
    {
        // With no parent the dialog goes under the object named "Canvas", and fails if none
        // exists.
        if (parent == null)
        {
            parent = GameObject.Find("Canvas");
        }

        var prefab = Resources.Load(PrefabPath) as GameObject;
        var instance = Instantiate(prefab, parent.transform, false).GetComponent<DialogYesNo>();
        // The caller's ID is passed back with the result; it stays -1 if never set.
        instance.dialogId = dialogId;

        instance.callbackDialog = callback;
        instance.textMessage.text = message;

        instance.SetButtonText(instance.textButtonYes, textButton1);
        instance.SetButtonText(instance.textButtonNo, textButton2);
    }

    public void OnClickButtonYes()
    {
        SoundManager.PlayButtonSE();
        CallbackResult(Result.ButtonYes);
    }

    public void OnClickButtonNo()
    {
        SoundManager.PlayButtonSE();
        CallbackResult(Result.ButtonNo);
    }

    /// <summary>
    /// Tapping the background reports Cancel, which is separate from No, so callers that check only
    /// for Yes treat both the same.
    /// </summary>
    public void OnClickBG()
    {
        SoundManager.PlayButtonSE();
        CallbackResult(Result.Cancel);
    }

    private void CallbackResult(Result result)
    {
        // The callback runs before Destroy, so it can open another dialog; with a null callback
        // the dialog only closes.
        if (callbackDialog != null)
        {
            callbackDialog(dialogId, result);
        }
        Destroy(gameObject);
    }
}
