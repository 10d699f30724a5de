/*
 * Pages through a set of tutorial panels with wrapping Back and Next buttons, showing one panel at
 * a time. Show spawns the tutorial prefab under the given canvas or under the object named Canvas.
 * Closing loads the Title scene when running in the Tutorial scene and otherwise just destroys
 * this overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// チュートリアル表示クラス
/// </summary>
public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// シーンフェードマネージャー
    /// </summary>
    [SerializeField] private SceneFadeManager sceneFadeManager = null;

    /// <summary>
    /// チュートリアルページ配列
    /// </summary>
    [SerializeField] private GameObject[] listTutorialPage = null;

    /// <summary>
    /// サウンド管理クラス
    /// </summary>
    private SoundManager soundManager;

    /// <summary>
    /// 現在のページ
    /// </summary>
    private int currentPage;

    /// <summary>
    /// 最大ページ
    /// </summary>
    private int maxPage;

    public static void Show(GameObject canvas = null)
    {
        if (canvas == null) canvas = GameObject.Find("Canvas");
        Instantiate(Resources.Load("Prefabs/System/Tutorial") as GameObject, canvas.transform, false);
    }

    private void Start()
    {
        soundManager = SoundManager.GetInstance();

        currentPage = 0;
        // Assumes the array has at least one page, since SwitchPanel reads index 0 immediately.
        maxPage = listTutorialPage.Length;

        SwitchPanel();
    }

    private void Update()
    {

    }

    /// <summary>
    /// SE再生
    /// </summary>
    private void PlaySE()
    {
        // Guarded because a click could arrive before Start has fetched the manager.
        if (soundManager != null) soundManager.PlaySE(SoundManager.SE.ButtonPush);
    }

    /// <summary>
    /// パネル切り替え処理
    /// </summary>
    private void SwitchPanel()
    {
        var page = listTutorialPage[currentPage];
        foreach (var view in listTutorialPage)
        {
            // Activates only the current page and deactivates all others.
            view.SetActive(view == page);
        }
    }

    /// <summary>
    /// 戻るボタンのイベント
    /// </summary>
    public void OnClickBack()
    {
        PlaySE();

        currentPage--;
        if (currentPage < 0)
        {
            // With three pages, Back from page 0 goes to page 2.
            currentPage = maxPage - 1;
        }

        SwitchPanel();
    }

    public void OnClickNext()
    {
        PlaySE();

        currentPage++;
        if (currentPage >= maxPage)
        {
            currentPage = 0;
        }

        SwitchPanel();
    }

    public void OnClickClose()
    {
        PlaySE();

        if ("Tutorial" == SceneManager.GetActiveScene().name)
        {
            SceneManager.LoadScene("Title");
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
