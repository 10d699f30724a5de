using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an effect prefab for intervalAnimation seconds, then calls back and destroys it.
/// </summary>
public class SpriteAnimation : MonoBehaviour {

	[Header("表示する時間（秒）")]
	[SerializeField]
	private float intervalAnimation = 1f;

	private Action callback;

	/// <summary>
	/// The prefab holds only the art; this component is added to the copy, so a prefab with no
	/// file still plays, as a blank. A null parent puts the effect under "Canvas".
	/// </summary>
	static public SpriteAnimation Show(GameObject parent, string prefabPath, Action callback = null, float posX = 0f)
	{
		if (parent == null) {
			parent = GameObject.Find("Canvas");
		}
		GameObject prefab = Resources.Load(prefabPath) as GameObject;
		GameObject effect = Instantiate(prefab, parent.transform, false);
		SpriteAnimation anim = effect.AddComponent<SpriteAnimation>();
		anim.callback = callback;
		RectTransform rectTransform = effect.GetComponent<RectTransform>();
		rectTransform.anchoredPosition = new Vector2(posX, rectTransform.anchoredPosition.y);
		return anim;
	}

	// アイテム画像付きで表示する（プレハブにImageが必要）
	static public SpriteAnimation ShowItemImage(GameObject parent, string prefabPath, string imagePath, Action callback, float posX)
	{
		SpriteAnimation anim = Show(parent, prefabPath, callback, posX);
		anim.GetComponentInChildren<Image>().sprite = Lib.LoadSprite(imagePath);
		return anim;
	}

	void Start () {
		StartCoroutine(AnimationStart());
	}

	IEnumerator AnimationStart()
	{
		yield return new WaitForSeconds(intervalAnimation);
		if (callback != null) {
			callback();
		}
		RemoveAnimation();
	}

	public float GetAnimationSecond()
	{
		return intervalAnimation;
	}

	public void SetPosY(float y)
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
	}

	public void RemoveAnimation()
	{
		Destroy(gameObject);
	}
}
