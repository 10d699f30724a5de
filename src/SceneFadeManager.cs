/*
 * Fades a full-screen Image between black and transparent with coroutines that change its alpha
 * every intervalTick seconds. A fade-in runs on Start. MoveScene fades out and then loads the
 * named scene. Setting IsSkip ends the running fade early by jumping to its final alpha. Callers
 * find the instance by its GameObject name.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneFadeManager : MonoBehaviour
{
    [SerializeField] private float intervalFadeIn = 1.0f;
    [SerializeField] private float intervalFadeOut = 1.0f;
    [SerializeField] private float intervalTick = 0.025f;
    [SerializeField] private Image imageFade;

    private bool isSkip = false;

    public bool IsSkip
    { 
        set
        { 
            isSkip = value;
        }
    }

    // モード
    private enum Mode
    {
        None,
        FadeIn,
        FadeOut,
    }

    public delegate void OnCallback();

    public static SceneFadeManager GetInstance()
    {
        // Looks up a GameObject named exactly after the class. The result is null when none
        // exists.
        GameObject prefab = GameObject.Find(nameof(SceneFadeManager));
        if (prefab != null)
        {
            return prefab.GetComponent<SceneFadeManager>();
        }

        return null;
    }

    void Awake()
    {
        //アクティブ状態で呼びだしていないと２シーン目以降でフェードが動作しない
        imageFade.gameObject.SetActive(true);
    }

    void Start()
    {
        FadeIn(intervalFadeIn);
    }

    void Update()
    {
    }

    public void FadeIn(float interval, OnCallback callback = null)
    {
        isSkip = false;
        StartCoroutine(FadeInStart(interval, callback));
    }

    private IEnumerator FadeInStart(float interval, OnCallback callback = null)
    {
        // With interval 1.0 and tick 0.025, count is 41 and minus is 0.025. Alpha drops from 0.975
        // and is clamped at 0 for the last steps. When interval is 0, minus is infinite and the
        // single step snaps alpha to 0.
        int count = (int)(interval / intervalTick) + 1;
        float minus = 1.0f / (interval / intervalTick);
        Color color = Color.black;
        imageFade.color = color;
        imageFade.gameObject.SetActive(true);

        for (int i = 0; i < count; i++)
        {
            color = imageFade.color;
            color.a = Mathf.Max(0.0f, 1.0f - minus * (i + 1));
            imageFade.color = color;
            yield return new WaitForSeconds (intervalTick);

            // Checked after each wait, so a skip takes effect within one tick and then falls
            // through to the final alpha.
            if(isSkip)
            {
                isSkip = false;
                break;
            }
        }

        color.a = 0.0f;
        imageFade.color = color;
        yield return new WaitForSeconds (intervalTick);

        // Hidden only after the fully transparent frame has been shown for one tick.
        imageFade.gameObject.SetActive (false);

        if(callback != null)
        { 
            callback();
        }
    }

    public void MoveScene(string sceneName)
    {
        // シーンを移行します
        StartCoroutine(FadeOutStart(intervalFadeOut, () => {
            SceneManager.LoadScene(sceneName);
        }));
    }

    public void FadeOut(float interval, OnCallback callback = null)
    {
        isSkip = false;
        StartCoroutine(FadeOutStart(interval, callback));
    }

    private IEnumerator FadeOutStart(float interval, OnCallback callback = null)
    {
        // With the default 1.0 interval, count is 40 and plus is 0.025, so alpha reaches exactly
        // 1.0 on the last step. When interval is 0, the loop is skipped and the final block sets
        // black at once.
        int count = (int)(interval / intervalTick);
        float plus = 1.0f / (interval / intervalTick);
        Color color = Color.clear;
        imageFade.color = color;
        imageFade.gameObject.SetActive(true);

        for (int i = 0; i < count; i++)
        {
            color = imageFade.color;
            color.a = Mathf.Min(plus * (i + 1), 1.0f);
            imageFade.color = color;

            yield return new WaitForSeconds(intervalTick);

            if (isSkip)
            {
                isSkip = false;
                break;
            }
        }

        color.a = 1.0f;
        imageFade.color = color;
        // The overlay stays active and black afterwards, so the screen remains covered until the
        // callback, such as a scene load, replaces it.
        yield return new WaitForSeconds(intervalTick);

        if (callback != null)
        {
            callback();
        }
    }
}
