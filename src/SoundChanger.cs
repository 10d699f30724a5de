using UnityEngine;


/// <summary>
/// シーンのBGMを変更するスクリプト
/// </summary>
public class SoundChanger : MonoBehaviour
{
    //---- インスペクターで設定

    [Header("BGMの切り替え")]
    [SerializeField] private bool isChangeBGM = false;		// true:BGM切り替えを行う
    /// <summary>
    /// Only used when isChangeBGM is true.
    /// </summary>
    [SerializeField] private SoundManager.BGM bgm = SoundManager.BGM.Max;	//Start後のBGM

    [SerializeField] private bool isLoopBGM = true;		// true:ループ再生する

    [Header("BGMをフェードアウトさせる時間")]
    [SerializeField] private float intervalBGMFadeOut;

    private SoundManager soundManager;

    // Use this for initialization
    void Start()
    {
        soundManager = SoundManager.GetInstance();

        // Zero or negative skips the fade-out. It is requested before PlayBGM, so with both
        // enabled the fade starts first.
        if(intervalBGMFadeOut > 0.0f)
        {
            soundManager.FadeOutBGM(intervalBGMFadeOut);
        }

        if (isChangeBGM)
        {
            soundManager.PlayBGM(bgm, false, isLoopBGM);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
