/*
 * Controls the bottom menu buttons and input blocking through three separate layers: a cover
 * object over the whole bar, the interactable flag of each of the five buttons, and a lock image
 * per button. The one-bool EnableBottomButton and DisableBottomButton toggle the cover, the
 * SetEnableBottom family sets interactable flags, and the EnableButton family shows or hides lock
 * images without touching interactable. EnableInput toggles a panel that blocks input, and
 * DelayFunc runs an action after a delay on this component's coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI関係の管理クラス
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// 下ボタンを無効にするオブジェクト
    /// </summary>
    [SerializeField] private GameObject lockBottomButtonObject = null;

    /// <summary>
    /// 操作を無効にするオブジェクト
    /// </summary>
    [SerializeField] private GameObject panelInputDisable = null;

    /// <summary>
    /// Itemボタン
    /// </summary>
    [SerializeField] private Button buttonItem = null;

    /// <summary>
    /// Equipボタン
    /// </summary>
    [SerializeField] private Button buttonEquip = null;

    /// <summary>
    /// Dungeonボタン
    /// </summary>
    [SerializeField] private Button buttonDungeon = null;
    
    /// <summary>
    /// Statusボタン
    /// </summary>
    [SerializeField] private Button buttonStatus = null;

    /// <summary>
    /// Optionボタン
    /// </summary>
    [SerializeField] private Button buttonOption = null;

    /// <summary>
    /// Itemボタンロック用画像
    /// </summary>
    [SerializeField] private GameObject buttonItemLock = null;

    /// <summary>
    /// Equipボタンロック用画像
    /// </summary> 
    [SerializeField] private GameObject buttonEquipLock = null;

    /// <summary>
    /// Dungeonボタンロック用画像
    /// </summary>
    [SerializeField] private GameObject buttonDungeonLock = null;

    /// <summary>
    /// Statusボタンロック用画像
    /// </summary>
    [SerializeField] private GameObject buttonStatusLock = null;

    /// <summary>
    /// Optionボタン用画像
    /// </summary>
    [SerializeField] private GameObject buttonOptionLock = null;

    /// <summary>
    /// カードのロック用画像
    /// </summary>
    [SerializeField] private GameObject cardLock = null;


    //================
    // ここから関数
    //================

    /// <summary>
    /// インスタンスを取得する
    /// </summary>
    /// <returns></returns>
    public static UIManager GetInstance()
    {
        // Looks up the object named UIManager on each call and returns null when no such object
        // exists, so callers must check.
        var obj = GameObject.Find("UIManager");
        if (obj != null)
        {
            return obj.GetComponent<UIManager>();
        }
        return null;
    }

    private void Start()
    {
        
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// 下ボタンの有効化
    /// </summary>
    public void EnableBottomButton(bool isEnable = true)
    {
        // The cover is active while disabled, so passing true hides it.
        lockBottomButtonObject.SetActive(!isEnable);
    }

    /// <summary>
    /// 下ボタンにカバーを付けて押せないようにする
    /// </summary>
    public void DisableBottomButton()
    {
        EnableBottomButton(false);
    }

    /// <summary>
    /// 全てを同じ状態に
    /// </summary>
    /// <param name="isEnableAll"></param>
    public void SetEnableBottomAllButton(bool isEnableAll)
    {
        SetEnableBottomButton(isEnableAll, isEnableAll, isEnableAll, isEnableAll, isEnableAll);
    }

    public void SetEnableBottomButton(bool isItem, bool isEquip, bool isDungeon, bool isStatus, bool isOption)
    {
        buttonItem.interactable = isItem;
        buttonEquip.interactable = isEquip;
        buttonDungeon.interactable = isDungeon;
        buttonStatus.interactable = isStatus;
        buttonOption.interactable = isOption;

        // ひとつでも有効があれば、足切りしてるカバーを外す
        if (isItem || isEquip || isDungeon || isStatus || isOption)
        {
            // Any true argument removes the cover; when all five are false the cover keeps its
            // current state, so SetEnableBottomAllButton(false) alone does not add it.
            EnableBottomButton(true);
        }
    }

    /// <summary>
    /// アイテムのみ有効
    /// </summary>
    public void SetEnableBottomItemOnly()
    {
        SetEnableBottomButton(true, false, false, false, false);
    }

    /// <summary>
    /// 装備のみ有効
    /// </summary>
    public void SetEnableBottomEquipOnly()
    {
        SetEnableBottomButton(false, true, false, false, false);
    }

    /// <summary>
    /// ボタンの有効化をリセットする
    /// </summary>
    public void ResetEnableBottomBottun()
    {
        // Makes all five interactable, which also removes the cover.
        SetEnableBottomButton(true, true, true, true, true);
    }

    /// <summary>
    /// 押下を無効にする
    /// </summary>
    public void DisableInput()
    {
        EnableInput(false);
    }

    /// <summary>
    /// 入力を有効化
    /// </summary>
    public void EnableInput(bool isEnable = true)
    {        
        // The blocking panel is active while input is off.
        panelInputDisable.SetActive(!isEnable);
    }

    /// <summary>
    /// 遅延してActionを実行
    /// </summary>
    /// <param name="interval">時間</param>
    /// <param name="action">時間後に実行するAction</param>
    public void DelayFunc(float interval, System.Action action)
    {
        // Runs as a coroutine on this component, so the action is not run if this object is
        // disabled or destroyed before the interval ends.
        StartCoroutine(DelayFuncStart(interval, action));
    }

    /// <summary>
    /// 遅延処理
    /// </summary>
    /// <param name="interval">時間</param>
    /// <param name="action">時間後に実行するAction</param>
    IEnumerator DelayFuncStart(float interval, System.Action action)
    {
        yield return new WaitForSeconds(interval);
        // A null action is skipped.
        action?.Invoke();
    }

    /// <summary>
    /// アイテムボタンを有効化
    /// </summary>
    public void EnableButtonItem(bool isEnable = false)
    {
        // The parameter defaults to false, so calling with no argument shows the lock image; the
        // same holds for the four methods below.
        buttonItemLock.SetActive(!isEnable);
    }

    /// <summary>
    /// 装備ボタンを有効化
    /// </summary>
    public void EnableButtonEquip(bool isEnable = false)
    {
        buttonEquipLock.SetActive(!isEnable);
    }

    /// <summary>
    /// ダンジョンボタンを有効化
    /// </summary>
    public void EnableButtonDungeon(bool isEnable = false)
    {
        buttonDungeonLock.SetActive(!isEnable);
    }

    /// <summary>
    /// ステータスボタンを有効か
    /// </summary>
    public void EnableButtonStatus(bool isEnable = false)
    {
        buttonStatusLock.SetActive(!isEnable);
    }

    /// <summary>
    /// オプションボタンを有効化
    /// </summary>
    public void EnableButtonOption(bool isEnable = false)
    {
        buttonOptionLock.SetActive(!isEnable);
    }

    /// <summary>
    /// 下ボタン 有効化
    /// </summary>
    public void EnableBottomButton(bool isItem, bool isEquip, bool isDungeon, bool isStatus, bool isOption)
    {
        // Only the lock images change here; interactable flags and the cover stay as they are.
        EnableButtonItem(isItem);
        EnableButtonEquip(isEquip);
        EnableButtonDungeon(isDungeon);
        EnableButtonStatus(isStatus);
        EnableButtonOption(isOption);
    }

    /// <summary>
    /// 装備以外を無効
    /// </summary>
    public void EnableButtonEquipOnly()
    {
        // Shows the lock image on every button except Equip, unlike SetEnableBottomEquipOnly,
        // which changes interactable flags instead.
        EnableBottomButton(false, true, false, false, false);
    }

    /// <summary>
    /// カードのロック用画像の有効化
    /// </summary>
    public void EnableLockCard(bool isLock)
    {
        // True shows the card lock image, the reverse sense of the button methods above.
        cardLock.SetActive(isLock);   
    }
}
