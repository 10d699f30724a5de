/*
 * Picks up to three characters present at the bar for the current moon age and hour at random and
 * offers them as talk choices. UpdateWindow stores the town manager, activates the window and
 * builds the list. It fills the town manager's selection with one line per picked character plus a
 * cancel line at the end. If nobody is present, a lonely message is shown and the window closes
 * while the town manager returns to the scenario after a delay. OnSelect maps the chosen line back
 * to the picked list, records the talk and jumps to that character's scenario; the cancel line
 * returns to the town scenario.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TalkWindowController : MonoBehaviour
{

	[SerializeField]
	private Image imageChara1 = null;

	[SerializeField]
	private Text textName1 = null;

	[SerializeField]
	private Image imageChara2 = null;

	[SerializeField]
	private Text textName2 = null;

	[SerializeField]
	private Image imageChara3 = null;

	[SerializeField]
	private Text textName3 = null;

	// 待機時間
	[SerializeField]
	private float intervalMessageWait = 3f;

	/// <summary>
	/// Characters picked for this visit, in selection order, so list index i is selection line i.
	/// </summary>
	private List<Entity_CharacterData.Param> listCharacterData = new List<Entity_CharacterData.Param> ();

	// キャラクターデータ
	private CharacterData characterData = null;

	/// <summary>
	/// Set while the character choice is offered; OnSelect clears it.
	/// </summary>
	public bool IsSelect {
		get;
		set;
	}

	// プレイヤーのデータ
	private PlayerData playerData = null;

	// タウンマネージャー
	private TownManager townManager = null;

	// Use this for initialization
	void Awake ()
	{
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	// ウィンドウのUIを更新する
	public void UpdateWindow (TownManager townManager)
	{
		this.townManager = townManager;
		this.gameObject.SetActive (true);
		this.InitCharacterList ();
	}

	// バーにいるキャラ一覧を取得する
	public List<Entity_CharacterData.Param> GetCharacterInBar ()
	{
		PlayerData playerData = PlayerData.GetInstance ();
		return CharacterData.GetInstance ().GetCharacterListByPlaceTime (TownData.Place.Bar, playerData.GetMoonAge (), playerData.GetHour ());
	}

	// キャラ一覧の初期化
	private void InitCharacterList ()
	{
		this.characterData = CharacterData.GetInstance ();
		this.playerData = PlayerData.GetInstance ();

		// 選択肢リストをリセット
		this.listCharacterData.Clear ();

		List<Entity_CharacterData.Param> list = this.GetCharacterInBar ();

		// 3人表示
		for (int i = 0; i < 3; i++) {
			// Each slot is hidden first, so slots that no character fills stay hidden.
			this.UpdateCharacterInfo (i, null);

			// ランダムに三人取得
			if (0 != list.Count) {
				// The picked entry is removed from the candidates, so no character appears twice;
				// with two candidates, slots 0 and 1 fill and slot 2 stays hidden.
				int index = UnityEngine.Random.Range (0, list.Count);
				Entity_CharacterData.Param param = list [index];
				// A null entry is not removed and may be drawn again on a later slot.
				if (null != param) {
					this.listCharacterData.Add (param);
					this.UpdateCharacterInfo (i, param);
					list.RemoveAt (index);
				}
			}
		}

		// キャラがいない
		if (0 == this.listCharacterData.Count) {

			// With no characters, no choice is offered and the window closes at once.
			this.townManager.SetMessage (StringData.Get (Str.TOWN_BAR__DESC_TALK_LONELY));

			// 待ってから抜ける
			this.townManager.StartDelayAndReturnScenario (this.intervalMessageWait, true);
			this.gameObject.SetActive (false);
			return;
		}

		// キャラクター選択肢

		this.townManager.SetMessage (StringData.Get (Str.TOWN_BAR__DESC_TALK));

		// キャラ一覧表示
		this.townManager.ClearSelection ();
		int j = 0;
		foreach (Entity_CharacterData.Param param in this.listCharacterData) {
			this.townManager.SetSelectionText (
				string.Format (StringData.Get (Str.TOWN_BAR__FMT_CHR_NAME), 
					param.BarName, 
					CharacterData.GetFriendshipText (param)),
				j);
			j++;
		}

		// やめる
		townManager.SetSelectionText (StringData.Get (Str.TOWN_BAR__SELECT_TALK_CANCEL), j);

		this.IsSelect = true;

		this.townManager.EnableSelection ();
	}

	// キャラクターデータを取得
	private Entity_CharacterData.Param GetCharacter (int index)
	{
		// An index outside the picked list gives null.
		if (index < this.listCharacterData.Count) {
			return this.listCharacterData [index];
		}
		return null;
	}

	// キャラクター情報を表示する
	private void UpdateCharacterInfo (int index, Entity_CharacterData.Param data)
	{
		// These arrays map slot 0 to 2 onto the three portrait and name fields, and any higher
		// index only logs an error.
		Image[] listImage = new Image[]{ this.imageChara1, this.imageChara2, this.imageChara3 };
		Text[] listText = new Text[]{ this.textName1, this.textName2, this.textName3 };

		if (listImage.Length <= index) {
			Debug.LogError ("UpdateCharacterInfo: invalid index = " + index);
			return;
		}

		Image image = listImage [index];
		Text text = listText [index];
		// Null data clears and hides the slot.
		if (null == data) {
			// 非表示
			image.gameObject.SetActive (false);
			image.sprite = null;
			text.text = "";
			return;
		}
		image.sprite = Lib.LoadSprite (data.ImagePathFace);
		text.text = data.BarName;
		image.gameObject.SetActive (true);
	}

	public void OnSelect (int index)
	{
		this.IsSelect = false;
		// 会話可能キャラ一覧に含まれている
		string jump = null;
		// An index past the picked list is the cancel line, so jump stays null.
		if (index < this.listCharacterData.Count) {
			Entity_CharacterData.Param param = this.listCharacterData [index];
			Debug.Log ("select:" + param.Name);
			jump = param.JumpName;

			// 会話済みを更新
			this.characterData.AddTalkedCharacter (param.Id, playerData.GetMoonAge ());
		}

		// フィールドに戻る
		this.OnClose (jump);
	}

	public void OnClose (string jump)
	{
		// The bottom buttons are re-enabled before the window closes.
		UIManager.GetInstance ().EnableBottomButton (true);
		gameObject.SetActive (false);

		// A character's jump name opens that scenario, and no jump returns to the town scenario.
		if (null != jump) {
			townManager.JumpScenario (jump);
		} else {
			townManager.ReturnScenario (null, true);
		}
	}


}
