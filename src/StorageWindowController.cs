/*
 * Shows the player's storage as pages of MAX_STORAGE_ITEM slots on top of the inherited equip
 * window, and moves a selected stored item into the carried items. OpenWindow activates the
 * window, then InitShopItem resets to the first page and InitGroupNum reads the page count from
 * player data, clamps the page and shows or hides the page buttons. UpdateItemList then fills each
 * slot from equipManager.ListStorage at offset page * MAX_STORAGE_ITEM + slot. The left and right
 * buttons wrap the page index and redraw. Taking an item out removes it from storage, adds it to
 * the carried list, saves, recomputes the pages and redraws. Closing hands control back to the
 * town manager's scenario.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StorageWindowController : EquipWindowController
{

	public enum AreaType
	{
		Town,
		Dungeon
	}

	// Dev Test Code
	private const bool IS_MAX_TEST = false;

	/// <summary>
	/// Slots per page, so page p covers storage indices p*20 through p*20+19.
	/// </summary>
	public const int MAX_STORAGE_ITEM = 20;

	// All Add
	private const string EQUIP_ITEM = "32,33,34,38,35,3,1,11,5,6,24,25,26,27,28,39,12,15,20,23;47,48,49,50,51,52,53,54,55,56,57,58,59,60,61,62,63";

	/// <summary>
	/// Zero-based page being shown; InitGroupNum and the page buttons keep it below groupMax.
	/// </summary>
	private int currentGroup = 0;

	private int groupMax = 0;

	[SerializeField]
	private Text textGroup = null;

	[SerializeField]
	private Button buttonGroupL = null;

	[SerializeField]
	private Button buttonGroupR = null;

	// Use this for initialization
	void Awake ()
	{
		IsTakeOut = true;
		this.Initialize ();
	}

	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	// ショップで表示されるアイテムの初期化
	public void InitShopItem ()
	{
		this.IsTakeOut = true;
		this.groupMax = this.currentGroup = 0;
		this.InitGroupNum ();
	}

	// グループ
	public void InitGroupNum ()
	{
		this.groupMax = this.playerData.StoragePageNum;
		// Both page buttons show only when there is more than one page, so a StoragePageNum of 1
		// hides them.
		bool acv = this.groupMax > 1;
		this.EnableGroupButton (acv, acv);
		// Pulls the page back to the last one when the page count shrinks, e.g. page index 2 with
		// groupMax 2 becomes 1.
		if (this.currentGroup + 1 >= this.groupMax) {
			this.currentGroup = this.groupMax - 1;
		}
	}

	// 各ボタンのIDを取得
	private EquipItemInfo GetItemId (int index)
	{
		// グループに合わせて取得
		try {
			// A slot past the end of the storage list throws, is caught and yields null, which
			// UpdateItemList draws as an empty slot; e.g. page 1, slot 3 reads index 23.
			return this.equipManager.ListStorage [this.currentGroup * MAX_STORAGE_ITEM + index];
		}
		catch (System.Exception e) {
			Debug.Log (e.StackTrace);
			return null;
		}
	}

	// アイテム一覧を更新する
	public override void UpdateItemList ()
	{
		// アイテムを取得
		for (int i = 0; i < MAX_STORAGE_ITEM; i++) {
			string path = DUMMY_IMAGE;
			EquipItemInfo item = this.GetItemId (i);
			Entity_EquipData.Param param = (null != item) ? item.EquipData : null;
			if (null != param) {
				path = param.ImagePath;
			}

			// 表示を設定
			this.listItemSelect [i].ItemInfo = item;
			this.listItemSelect [i].ItemIndex = i;
			this.listItemImage [i].sprite = Resources.Load<Sprite> (path);
			this.listItemImage [i].enabled = (null != param);
			// Item names are always hidden in the storage grid.
			Text textName = this.listItemSelect [i].gameObject.transform.GetComponentInChildren<Text> ();
			if (null != textName) {
				textName.enabled = false;
			}
		}
		this.ResetSelectCursor ();

		// グループ情報更新
		this.textGroup.text = string.Format ("{0}/{1}", (this.currentGroup + 1), this.groupMax);
	}

	// 左のグループへ
	public void OnClickGroupLeft ()
	{
		soundManager.PlaySE (SoundManager.SE.ButtonPush);

		// Stepping left from the first page wraps to the last.
		this.currentGroup--;
		if (this.currentGroup < 0) {
			this.currentGroup = this.groupMax - 1;
		}
		this.UpdateItemList ();
		this.ResetSelectCursor ();
	}

	// 右のグループへ
	public void OnClickGroupRight ()
	{
		soundManager.PlaySE (SoundManager.SE.ButtonPush);

		// Stepping right from the last page wraps to the first.
		this.currentGroup++;
		if (this.currentGroup >= this.groupMax) {
			this.currentGroup = 0;
		}
		this.UpdateItemList ();
		this.ResetSelectCursor ();

	}

	// 取り出しボタン
	public void OnClickTakeOut ()
	{
		soundManager.PlaySE (SoundManager.SE.ButtonPush);

		if (null == this.equipSelect) {
			// 何も選択されていない
			return;
		}

		// Capacity is checked before anything moves, so with full carried items only the error
		// dialog appears and storage is untouched.
		if (false == this.equipManager.IsCanAddItem ()) {
			this.ShowDialog (Str.EWC_ERROR_EQUIP_FULL);
			return;
		}

		this.TakeOutItem ();
	}

	// ベルトに入れる
	public void TakeOutItem ()
	{
		if (null != this.equipSelect) {
			// ストレージからアイテムを取り除いて、所持品一覧に追加する
			soundManager.PlaySE (SoundManager.SE.Equipping);

			// Storage removal, carried addition and save run in this order before the redraw.
			this.equipManager.RemoveFromStorage (this.equipSelect.ItemInfo);
			this.equipManager.AddItem (this.equipSelect.ItemInfo);
			this.playerData.Save (true);

			string message = StringData.Format (Str.EWC_FMT_STORAGE_TAKEOUT, this.equipSelect.ItemInfo.Name);
			// Removing an item can reduce the page count, so pages are recomputed and clamped
			// before the slots are redrawn.
			this.InitGroupNum ();
			this.UpdateItemList ();
			this.ShowMessage (message);
		}
	}


	// 戻るボタン
	public void OnClickExit ()
	{
		this.CloseWindow ();
	}

	// ダイアログを表示する
	private void ShowDialog (Str str)
	{
		// The dialog is parented to this window's parent, and its result callback does nothing.
		DialogOk.Show (0, this.gameObject.transform.parent.gameObject, str, (int dialogId, DialogOk.Result result) => {
		});
	}

	// ウィンドウを開く
	public void OpenWindow ()
	{
		this.gameObject.SetActive (true);
		this.InitShopItem ();
		this.UpdateItemList ();
	}

	// ウィンドウを閉じる
	public override void CloseWindow ()
	{
		base.CloseWindow ();

		// After the base close, control returns to the town scenario.
		this.townManager.ReturnScenario (null, false);
	}

	// グループボタン有効化
	public void EnableGroupButton (bool isEnableL, bool isEnableR)
	{
		this.buttonGroupL.gameObject.SetActive (isEnableL);
		this.buttonGroupR.gameObject.SetActive (isEnableR);
	}

	// ウィンドウが表示されているかどうか
	public bool IsOpen ()
	{
		return this.gameObject.activeSelf;
	}

	// 選択しているストレージアイテムから実際のストレージのIDを返す
	public int GetStorageItemIndex (int index)
	{
		// グループインデックスを先頭に加算する
		return this.currentGroup * MAX_STORAGE_ITEM + index;
	}

}
