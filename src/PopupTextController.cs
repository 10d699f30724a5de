/*
 * Shows a short-lived image popup. The static Show methods load a prefab, parent it under the
 * scene object named Canvas and assign the sprite. The new instance's Start then runs a fade-in, a
 * hold and a fade-out, and destroys itself. FadeImage steps alpha once every intervalTick seconds
 * and clamps it to the 0 to 1 range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupTextController : MonoBehaviour {
	public enum Type
	{
		PlayerLVup,
		SoulTransfer,
		QuestAccepted,
		QuestComplete,
		Congraturations,
	}
	const string PREFAB_PATH = "Prefabs/UI/PopupTextImage";

	[Header("アニメーションの滑らかさ")]
	[SerializeField]
	private float intervalTick = 0.02f;
	[Header("フェードインする時間（秒）")]
	[SerializeField]
	private float intervalFadeIn = 0.25f;
	[Header("表示する時間（秒）")]
	[SerializeField]
	private float intervalShow = 2f;
	[Header("フェードアウトする時間（秒）")]
	[SerializeField]
	private float intervalFadeOut = 0.5f;
	[SerializeField]
	private Image imagePopupText;

	static public void Show(Type type)
	{
		// The enum name forms the path, so Type.QuestComplete loads "Images/Other/QuestComplete".
		Show("Images/Other/" + type.ToString());
	}

	static public void Show(string imagePath)
	{
		GameObject canvas = GameObject.Find("Canvas");
		GameObject prefab = Resources.Load(PREFAB_PATH) as GameObject;
		// The sprite is set right after instantiation, before the instance's Start begins its
		// fade.
		GameObject popupPrefab = Instantiate(prefab, canvas.transform, false);
		PopupTextController popCont = popupPrefab.GetComponent<PopupTextController>();
		popCont.imagePopupText.sprite = Lib.LoadSprite(imagePath);
	}

	// Use this for initialization
	void Start () {
		StartCoroutine(AnimationStart());
	}

	// Update is called once per frame
	void Update () {
	}

	IEnumerator AnimationStart()
	{
		// 最初は非表示
		// fade in start
		yield return FadeImage(imagePopupText, 0f, false);		// 即消し

		Debug.Log("AnimationStart: fade in start");
		yield return FadeImage(imagePopupText, intervalFadeIn, true);

		// 2秒表示
		Debug.Log("AnimationStart: showing");
		yield return new WaitForSeconds(intervalShow);

		// fade out start
		Debug.Log("AnimationStart: fade out start");
		yield return FadeImage(imagePopupText, intervalFadeOut, false);

		Debug.Log("AnimationStart: all end");

		Destroy(gameObject);
	}

	IEnumerator FadeImage(Image image, float interval, bool isFadeIn, Action action = null)
	{
		Debug.LogFormat("FadeImage in  - isFadeIn={0} interval={1}", isFadeIn, interval);

		// This is the number of ticks for the fade. For example, 0.25 / 0.02 = 12.5, so fading in
		// from alpha 0 adds 0.08 per tick and reaches 1 on the 13th tick after clamping.
		float countTick = interval / intervalTick;
		float addAlpha = isFadeIn ? (1.0f - image.color.a) / countTick : (-image.color.a) / countTick;
		Color color = image.color;
		while (true)
		{
			color.a += addAlpha;
			{
				if (color.a < 0) { color.a = 0; }
				if (color.a > 1) { color.a = 1; }

				image.color = color;
			}

			yield return new WaitForSeconds(intervalTick);
			if(isFadeIn)
			{
				if (color.a >= 1)	{ break; }
			}
			else
			{
				// Fade-out can test for exactly 0 because the clamp above pins alpha there.
				if (color.a == 0)	{ break; }
			}
		}

		if (action != null) {
			action.Invoke ();
		}

		Debug.LogFormat("FadeImage out - isFadeIn={0} interval={1}", isFadeIn, interval);
	}
}
