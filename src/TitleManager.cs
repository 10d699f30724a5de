/*
 * Runs the title screen: it cross-fades menu panels, shows the story pages one by one and starts
 * the game in the chosen mode. SwitchPanel fades the current panel out and the new one in with
 * SwitchPanelFade, holding an input guard until the incoming panel's fade ends. The story path
 * runs the ShowStory coroutine, whose fades go through FadeObject and share the isUseSkip and
 * isSkip flags with OnClickSkip. Choosing Story or Challenge mode checks a saved flag: if it is
 * not yet set, the story plays first, the flag is saved, and then the mode starts; if it is set,
 * the mode starts at once.
 */
using System.Collections;
using PreviewLabs;
using UnityEngine;
using UnityEngine.UI;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class TitleManager : MonoBehaviour
{
	[SerializeField]
	private Image imageTitle		= null;

	[SerializeField]
	private Image imageBGSepia		= null;

	[SerializeField]
	private Text textLanguage		= null;

	[SerializeField]
	private GameObject panelTop		= null;

	[SerializeField]
	private GameObject panelOption	= null;

	[SerializeField]
	private GameObject panelLanguage = null;

	[SerializeField]
	private GameObject panelTutorial = null;

	[SerializeField]
	private GameObject panelStaffCredit = null;

	[SerializeField]
	private GameObject panelStory	= null;

	[SerializeField]
	private GameObject panelInputGuard = null;

	[SerializeField]
	private Text textJapanese		= null;

	[SerializeField]
	private Text textEnglish		= null;

	[SerializeField]
	private Text textStory			= null;

	[SerializeField]
	private GameObject panelSkipStory = null;

	[SerializeField]
	private Image imageBottomHide	= null;

	[SerializeField]
	private Text textVersion		= null;

	[SerializeField]
	private Text textCheatMode		= null;
	// --------------------------------------------------
	// 変数
	// --------------------------------------------------
	/** 現在のパネル */
	private GameObject panelCurrent	= null;
	/** 起動直後のフェードインの間隔 */
	[SerializeField]
	private float intervalFadeStory	= 1;
	/** 演出される単位時間 */
	[SerializeField]
	private float intervalTick		= 0.1f;
	// --------------------------------------------------
	// 言語
	// --------------------------------------------------
	/** 選択文字列の色 */
	[SerializeField]
	private Color colorTextLanguageName = Color.green;
	// --------------------------------------------------
	// 物語
	// --------------------------------------------------
	/** 物語データ */
	private Str[] listStory			=
	{
		Str.SC_STORY01,
		Str.SC_STORY02,
		Str.SC_STORY03,
		Str.SC_STORY04,
		Str.SC_STORY05,
		Str.SC_STORY06,
		Str.SC_STORY07,
		Str.SC_STORY08,
		Str.SC_STORY09,
	};
	/** 物語が飛ばせるかどうか */
	private bool isUseSkip			= false;
	/** 物語の送り */
	private bool isSkip				= false;
	// --------------------------------------------------
	// SE
	// --------------------------------------------------
	/** サウンドマネージャ */
	private SoundManager soundManager		= null;
	// --------------------------------------------------
	// モード開始
	// --------------------------------------------------
	/** プレイモード */
	private SettingData.Mode modeStart		= SettingData.Mode.Unknown;

	// --------------------------------------------------
	// 初回プレイ
	// --------------------------------------------------
	/** 初回プレイフラグのキー */
	private const string KEY_FIRST_PLAY = "TitleManager.FirstPlay";
	// --------------------------------------------------
	// チート
	// --------------------------------------------------
	/** チート起動のクリック回数 */
	private const int COUNT_CHEET_CLICK_MAX = 30;
	/** チートのクリック回数 */
	private int countCheetClick = 0;

	/// <summary>
	/// Init runs after the title BGM has started, so PlayButtonSE finds soundManager already set.
	/// </summary>
	private void Start()
	{
		soundManager = SoundManager.GetInstance();
		soundManager.PlayBGM(SoundManager.BGM.Title, false, true);

		Init();
	}
	
	private void Update()
	{
	}
	// --------------------------------------------------
	// 初期化
	// --------------------------------------------------
	private void Init()
	{
		// Every panel except the top one is hidden here. panelCurrent is still null, so the
		// SwitchPanel call below only fades the top panel in.
		Input.multiTouchEnabled = false;

		textVersion.text = "Ver" + Application.version;

		panelStory.SetActive(false);
		panelOption.SetActive(false);
		panelLanguage.SetActive(false);
		panelTutorial.SetActive(false);
		panelStaffCredit.SetActive(false);

		UpdateLanguage();

		SwitchPanel(panelTop);
	}
	// --------------------------------------------------
	// 言語選択
	// --------------------------------------------------
	public void OnClickLanguage()
	{
		PlayButtonSE();
		SwitchPanel(panelLanguage);
	}
	// --------------------------------------------------
	// ストーリーモード
	// --------------------------------------------------
	public void OnClickStoyMode()
	{
		PlayButtonSE();

		// IsFirstPlay is true only once SetFirstPlay has stored it, so a false result sends the
		// player through the story first. modeStart is kept because ShowStory reads it when the
		// last page is done.
		if(!IsFirstPlay())
		{
			modeStart = SettingData.Mode.Story;
			StartShowStory(true);
		}
		else
		{
			StartWithPlayMode(SettingData.Mode.Story);
		}
	}
	
	public void OnClickChallengeMode()
	{
		PlayButtonSE();

		if(!IsFirstPlay())
		{
			modeStart = SettingData.Mode.Challenge;
			StartShowStory(true);
		}
		else
		{
			StartWithPlayMode(SettingData.Mode.Challenge);
		}

	}
	// --------------------------------------------------
	// 言語選択ボタン
	// --------------------------------------------------
	public void OnClickLanguageJapanese()
	{
		PlayButtonSE();
		StringData.SetLanguage(StringData.Lang.Japanese);
		UpdateLanguage();
	}

	public void OnClickLanguageEnglish()
	{
		PlayButtonSE();
		StringData.SetLanguage(StringData.Lang.English);
		UpdateLanguage();
	}
	// --------------------------------------------------
	// オプションメニュー
	// --------------------------------------------------
	public void OnClickOption()
	{
		PlayButtonSE();
		SwitchPanel(panelOption);
	}
	// --------------------------------------------------
	// オプションメニューから戻る
	// --------------------------------------------------
	// トップへ戻る
	public void OnClickBackTop()
	{
		PlayButtonSE();
		SwitchPanel(panelTop);
	}
	// オプションへ戻る
	public void OnClickBackOption()
	{
		PlayButtonSE();
		SwitchPanel(panelOption);
	}
	// --------------------------------------------------
	// チュートリアル
	// --------------------------------------------------
	public void OnClickTutorial()
	{
		PlayButtonSE();
		TutorialManager.Show(null);
	}
	// --------------------------------------------------
	// 物語を見る
	// --------------------------------------------------
	public void OnClickStory()
	{
		PlayButtonSE();
		StartShowStory();
	}
	// --------------------------------------------------
	// 物語を読む
	// --------------------------------------------------
	private void StartShowStory(bool isStart = false)
	{
		// The story panel fades in at the same time as the ShowStory coroutine starts its own
		// image fades.
		SwitchPanel(panelStory);
		StartCoroutine(ShowStory(isStart));
	}
	// --------------------------------------------------
	// 個人情報保護方針
	// --------------------------------------------------
	public void OnClickPrivacyPolicy()
	{
		PlayButtonSE();
		Application.OpenURL(StringData.Get(Str.TW_PRIVACY_POLICY_URL));
	}
	// --------------------------------------------------
	// 開発者連絡用メール
	// --------------------------------------------------
	public void OnClickMail()
	{
		PlayButtonSE();
		Application.OpenURL(StringData.Get(Str.TW_MAIL_URL));
	}
	// --------------------------------------------------
	// ツイッター
	// --------------------------------------------------
	public void OnClickTwitter()
	{
		PlayButtonSE();
		Application.OpenURL(StringData.Get(Str.TW_TWITTER_RALNELIN_URL));
	}
	// --------------------------------------------------
	// スタッフクレジット
	// --------------------------------------------------
	public void OnClickStaffCredit()
	{
		PlayButtonSE();
		SwitchPanel(panelStaffCredit);
	}
	// --------------------------------------------------
	// ボタン操作ロック
	// --------------------------------------------------
	private void SetDisableInput(bool isDisable)
	{
		panelInputGuard.SetActive(isDisable);
	}
	// --------------------------------------------------
	// パネル切替
	// --------------------------------------------------
	private void SwitchPanel(GameObject panel)
	{
		// The guard is lifted in SwitchPanelFade when the fade of the panel that is now
		// panelCurrent finishes.
		SetDisableInput(true);

		if(null != panelCurrent)
		{
			// The outgoing and incoming fades run side by side, each in its own coroutine.
			StartCoroutine(SwitchPanelFade(panelCurrent, intervalFadeMenu, false));
		}
		
		if(null != panel)
		{
			StartCoroutine(SwitchPanelFade(panel, intervalFadeMenu, true));
			panelCurrent = panel;
		}
	}

	/// <summary>
	/// Sets the length of a menu cross-fade. With the default 0.5 and intervalTick 0.1, a fade
	/// takes 5 steps of 0.2 alpha each.
	/// </summary>
	[SerializeField]
	private float intervalFadeMenu	= 0.5f;

	private IEnumerator SwitchPanelFade(GameObject panel, float interval, bool isFadeIn)
	{
		// The panel is made active first so that a fade-in can be seen. A fade-out turns it off
		// again at the end.
		panel.SetActive(true);

		CanvasGroup canvasGroup = (null != panel) ? panel.GetComponent<CanvasGroup>() : null;
		if(null == canvasGroup)
		{
			yield return new WaitForSeconds(intervalTick);
			yield break;
		}

		// frame is the number of ticks in the fade. The alpha step is its inverse, positive for a
		// fade-in and negative for a fade-out.
		float frame = interval / intervalTick;
		float alpha = isFadeIn ? 1.0f / frame : -1.0f / frame;

		float current = isFadeIn ? 0 : 1;

		do
		{
			current += alpha;

			if(0 > current)
			{
				current = 0;
			}
			if(1 < current)
			{
				current = 1;
			}

			canvasGroup.alpha = current;

			yield return new WaitForSeconds(intervalTick);

			if(isFadeIn)
			{
				if(current >= 1)
				{
					break;
				}
			}
			else
			{
				if(current <= 0)
				{
					break;
				}
			}
		}
		while(true);

		// The alpha is set to exactly 1 or 0 at the end, so no step error is left over.
		current = isFadeIn ? 1 : 0;

		canvasGroup.alpha = current;

		if(!isFadeIn)
		{
			panel.SetActive(false);
		}

		if(panel == panelCurrent)
		{
			SetDisableInput(false);
		}
	}
	// --------------------------------------------------
	// プレイモードでゲームをスタート
	// --------------------------------------------------
	private void StartWithPlayMode(SettingData.Mode mode)
	{
		// The chosen mode is stored in SettingData before the scene is changed to Town.
		SettingData.PlayMode = mode;

		if(IsCheatMode())
		{
			PlayerData.GetInstance().IsCheetMode = true;
		}

		SceneFadeManager.GetInstance().MoveScene("Town");
	}
	// --------------------------------------------------
	// 言語対応
	// --------------------------------------------------
	private void UpdateLanguage()
	{
		// The selected language is marked with colorTextLanguageName and the other one is shown in
		// white.
		textLanguage.text = StringData.Get(Str.TM_LABEL_LANGUAGE);
		textJapanese.color = StringData.IsLangJp() ? colorTextLanguageName : Color.white;
		textEnglish.color = !StringData.IsLangJp() ? colorTextLanguageName : Color.white;
	}
	// --------------------------------------------------
	// ボタンクリックのサウンドを鳴らす
	// --------------------------------------------------
	private void PlayButtonSE()
	{
		if(null != soundManager)
		{
			soundManager.PlaySE(SoundManager.SE.TitleMenuClick, true);
		}
	}
	// --------------------------------------------------
	// 物語を読む(コルーチン)
	// --------------------------------------------------
	private IEnumerator ShowStory(bool isStart = false)
	{
		// Skipping stays off while the title fades out, so a click cannot cut short the opening
		// fades.
		isSkip = isUseSkip = false;
		
		textStory.text = "";
		textStory.color = new Color(255f, 255f, 255f, 0f);

		// These two fade-ins are not awaited. They use the same interval as the awaited title
		// fade-out, so all three end at about the same time.
		StartCoroutine(FadeObject(imageBottomHide, null, intervalFadeStory, true));
		StartCoroutine(FadeObject(imageBGSepia, null, intervalFadeStory, true));
		yield return StartCoroutine(FadeObject(imageTitle, null, intervalFadeStory, false));
		
		isUseSkip = true;

		// Each page fades in, waits for a skip click and then fades out. A click during the
		// fade-in sets isSkip, which ends that fade at once with alpha 1. The reset below then
		// makes the loop wait for a second click before the fade-out.
		for(int i = 0; i < listStory.Length; ++i)
		{
			Lib.SetUIText(textStory, listStory[i]);
			yield return StartCoroutine(FadeObject(null, textStory, intervalFadeStory, true));

			isSkip = false;
			yield return new WaitUntil(() => isSkip);
			isSkip = false;

			yield return StartCoroutine(FadeObject(null, textStory, intervalFadeStory, false));
		}

		// Only the start path from a mode button saves the first-play flag and leaves for the
		// game. The sepia fade-out is not awaited because the scene change begins at once.
		if(isStart)
		{
			StartCoroutine(FadeObject(imageBGSepia, null, intervalFadeStory, false));

			SetFirstPlay();
			StartWithPlayMode(modeStart);
		}
		else
		{
			// isUseSkip is still true here, so a skip click also snaps these closing fades to
			// their end.
			StartCoroutine(FadeImage(imageBottomHide, intervalFadeStory, false));
			StartCoroutine(FadeObject(imageBGSepia, null, intervalFadeStory, false));

			yield return FadeImage(imageTitle, intervalFadeStory, true);

			// OnClickBackTop plays the button sound and fades back to the top panel.
			OnClickBackTop();
		}
	}

	private IEnumerator FadeImage(Image image, float interval, bool isFadeIn)
	{
		yield return StartCoroutine(FadeObject(image, null, interval, isFadeIn));
	}
	private IEnumerator FadeText(Text text, float interval, bool isFadeIn)
	{
		yield return StartCoroutine(FadeObject(null, text, interval, isFadeIn));
	}
	/// <summary>
	/// Exactly one of image or text is meant to be given. Whichever one is non-null is faded, and
	/// the image is checked first.
	/// </summary>
	private IEnumerator FadeObject(Image image, Text text, float interval, bool isFadeIn)
	{
		// 透明からフェードインするので有効化する
		if(imageBottomHide == image && isFadeIn)
		{
			image.gameObject.SetActive(true);
		}

		// The step is based on the distance left, so the fade always takes about frame ticks. For
		// example, with interval 1 and a tick of 0.1 there are 10 frames, and a fade-in that
		// starts at alpha 0.4 moves 0.06 per tick.
		float frame = interval / intervalTick;
		float current = (null != image) ? image.color.a : ((null != text) ? text.color.a : 0);
		float alpha = isFadeIn ? (1 - current) / frame : -(current) / frame;
		
		Color color = (null != image) ? image.color : ((null != text) ? text.color : Color.black);

		// Before skipping is allowed, the loop runs until the alpha reaches its target. After
		// that, an isSkip set by OnClickSkip also ends it.
		while(!isUseSkip || (isUseSkip && !isSkip))
		{
			color.a += alpha;
			
			if(0 > color.a)
			{
				color.a = 0;
			}
			if(1 < color.a)
			{
				color.a = 1;
			}
			
			if(null != image)
			{
				image.color = color;
			}

			if(null != text)
			{
				text.color = color;
			}

			yield return new WaitForSeconds(intervalTick);

			if(isFadeIn)
			{
				if(color.a >= 1)
				{
					break;
				}
			}
			else
			{
				// An exact test for 0 works here because the alpha is clamped to 0 above.
				if(color.a == 0)
				{
					break;
				}
			}
		}

		color.a = isFadeIn ? 1 : 0;

		if(null != image)
		{
			image.color = color;
		}

		if(null != text)
		{
			text.color = color;
		}

		// 下部ヒドゥンオブジェクトは、透明になった時にバグるので無効化する
		if(imageBottomHide == image && color.a == 0)
		{
			image.gameObject.SetActive(false);
		}
	}

	public void OnClickSkip()
	{
		// Clicks are ignored until ShowStory allows skipping, which keeps the opening title fade
		// from being cut short.
		if(isUseSkip)
		{
			isSkip = true;
		}
	}

	/// <summary>
	/// 初回プレイフラグの取得
	/// </summary>
	private bool IsFirstPlay()
	{
		// The value defaults to false when the key has never been saved.
		return PlayerPrefs.GetBool(KEY_FIRST_PLAY, false);
	}
	/// <summary>
	/// 初回プレイフラグの更新
	/// </summary>
	private void SetFirstPlay(bool isPlayed = true)
	{
		PlayerPrefs.SetBool(KEY_FIRST_PLAY, isPlayed);
	}
	public void OnClickCheetButton()
	{
	}

	private bool IsCheatMode()
	{
		return (COUNT_CHEET_CLICK_MAX <= countCheetClick) && false;
	}
}
