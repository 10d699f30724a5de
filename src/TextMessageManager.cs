using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// メッセージ用UI表示処理をまとめたクラス
/// </summary>
public class TextMessageManager : MonoBehaviour
{
	// メッセージ用テキストの取得
	[SerializeField]
	private Text textMessage				= null;
	// 入力をロックする範囲
	[SerializeField]
	private GameObject lockTextObject		= null;

	// --------------------------------------------------
	/** テキストエフェクト */
	// --------------------------------------------------
	/** テキストエフェクトの間隔 */
	[Header("テキストエフェクト：更新速度")]
	[SerializeField]
	private float intervalTextEffect		= 0.015f;
	/** テキストを表示する更新回数 */
	[Header("テキストエフェクト：一度に表示する文字数")]
	[SerializeField]
	public int textEffectCharNum			= 2;
	/** テキストを表示する更新回数(英語時) */
	[Header("テキストエフェクト：英語時に上記文字数を何倍にするか")]
	[SerializeField]
	public int textEffectCharNumMultiple	= 2;
	/** テキストエフェクトの強制終了 */
	private bool isForceEnd					= false;
	/** テキストエフェクトの強制終了 */
	private bool isStopStartTextEffect		= false;
	/** 最後に始めたテキストエフェクトの番号と表示先 */
	private int countTextEffect				= 0;
	private Text textLastEffect				= null;

	/// <summary>
	/// Looks the manager up by the scene object name "UIMamager" on every call, so renaming that
	/// object makes this return null and the static input helpers silently do nothing.
	/// </summary>
	public static TextMessageManager GetInstance()
	{
		GameObject obj = GameObject.Find("UIMamager");
		if(null != obj)
		{
			return obj.GetComponent<TextMessageManager>();
		}

		return null;
	}

	/// <summary>
	/// Static wrappers that no-op when no manager is found, so callers need no null check.
	/// </summary>
	public static void DisableInput()
	{
		TextMessageManager inst = GetInstance();
		if(null != inst)
		{
			inst.SetEnableLock(true);
		}
	}
	public static void EnableInput()
	{
		TextMessageManager inst = GetInstance();
		if(null != inst)
		{
			inst.SetEnableLock(false);
		}
	}
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetMessage(string msg, Text text = null)
	{
		if(null == text)
		{
			text = textMessage;
		}

		text.text = msg;
	}

	public void SetMessageWithEffect(string msg, Text text = null, OnCallbackTextFinished callback = null)
	{
		if(null == text)
		{
			text = textMessage;
		}

		StartCoroutine(StartTextEffect(msg, text, callback));
	}

	private IEnumerator StartTextEffect(string msg, Text text, OnCallbackTextFinished callback)
	{
		// Lock first: while the lock object is active, a tap on it reaches OnClickLockObject and
		// finishes the text at once.
		SetEnableLock(true);

		// Copies so the speed setting changes only this run, never the serialized defaults.
		float intervalTextEffectLocal = intervalTextEffect;
		// Japanese uses textEffectCharNum per tick; any other language multiplies it by
		// textEffectCharNumMultiple. With defaults 2 and 2 that is 2 and 4 characters per tick.
		int textEffectCharNumLocal = (StringData.IsLangJp() ? textEffectCharNum : textEffectCharNum * textEffectCharNumMultiple);

		int speed = SettingData.GetTextSpeed();
		switch(speed)
		{
		case (int)SettingData.TextSpeed.High:
			// High doubles the wait and halves the count: 0.015s and 2 chars becomes 0.03s and 1
			// char. Integer division turns a count of 1 into 0, which still yields after every
			// character because charNum >= 0.
			intervalTextEffectLocal *= 2;
			textEffectCharNumLocal /= 2;
			break;
		case (int)SettingData.TextSpeed.Fast:
			textEffectCharNumLocal /= 2;
			break;
		}

		// Raised for three ticks so an effect already running breaks out at its next character and
		// leaves the lock alone; cleared afterwards so this run can proceed. An effect still in
		// this wait when a newer one starts on the same text breaks out by its number.
		int effectNo = ++countTextEffect;
		textLastEffect = text;
		isForceEnd = true;
		yield return new WaitForSeconds(intervalTextEffectLocal * 3);
		isForceEnd = false;

		// A skip tap left over from an earlier effect would otherwise end this one at its first
		// pause; cleared after the short wait.
		isStopStartTextEffect = true;
		text.text = "";
		yield return new WaitForSeconds(0.05f);
		isStopStartTextEffect = false;

		int max = msg.Length;

		string data = "";
		bool isColorTag = false;
		char ch;
		string closeTag = "";

		bool isAddLocal = false;
		int charNum = 0;

		for(int i = 0; i < max; ++i)
		{
			if(isForceEnd || (effectNo != countTextEffect && text == textLastEffect))
			{
				break;
			}

			ch = msg[i];
			isAddLocal = false;

			// 色付けタグが来た
			if('<' == ch)
			{
				// Each '<' toggles the flag, so an opening tag and its closing tag pair up; tags
				// are copied whole so markup never appears half-written.
				isColorTag = !isColorTag;

				bool isNeedInverseSkipTick = false;
				for(int tagPos = i; tagPos < max; ++tagPos)
				{
					ch = msg[tagPos];

					if(isNeedInverseSkipTick)
					{
						i = tagPos - 1;
						isAddLocal = true;
						break;
					}

					data += ch.ToString();

					if('>' == ch)
					{
						// The outer loop resumes on the character after '>', so a tag that follows
						// at once is read as a tag too.
						isNeedInverseSkipTick = true;

						// 文字列の終わりに来てた場合
						if(tagPos + 1 == max)
						{
							i = tagPos;

							isAddLocal = true;
						}
					}
				}
			}

			if(!isAddLocal)
			{
				data += ch.ToString();
			}

			closeTag = "";
			if(isColorTag)
			{
				// Appends the next tag text so the partial string always stays balanced rich text
				// while inside a colour.
				closeTag = FindCloseTag(msg, i);
			}

			text.text = data + closeTag;

			++charNum;
			if(charNum >= textEffectCharNumLocal)
			{
				charNum = 0;

				yield return new WaitForSeconds(intervalTextEffectLocal);

				// A tap during the pause shows the full message and stops early.
				if(isStopStartTextEffect)
				{
					text.text = msg;
					break;
				}
			}
		}

		// A forced end leaves the lock to the effect that replaced this one.
		if(effectNo == countTextEffect)
		{
			SetEnableLock(false);
		}

		// Runs even after a forced end or a skip.
		if(null != callback)
		{
			callback();
		}
	}

	private int GetFindIndex(string msg, char tag, int startIndex)
	{
		for(int i = startIndex; i < msg.Length; ++i)
		{
			if(msg[i] == tag)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Takes the first "&lt;...&gt;" at or after startIndex, assumed to be the closing tag of the
	/// open colour.
	/// </summary>
	private string FindCloseTag(string msg, int startIndex)
	{
		int start = this.GetFindIndex(msg, '<', startIndex);
		int end = (start < 0) ? -1 : this.GetFindIndex(msg, '>', start);

		// No further tag gives nothing to close with.
		return (end < 0) ? "" : msg.Substring(start, end - start + 1);
	}

	private void SetEnableLock(bool isLock)
	{
		if(null != lockTextObject)
		{
			lockTextObject.SetActive(isLock);
		}
	}

	public void OnClickLockObject()
	{
		// Only read at the pauses between character groups, so it takes effect at the next tick.
		isStopStartTextEffect = true;
	}

	public delegate void OnCallbackTextFinished();
}
