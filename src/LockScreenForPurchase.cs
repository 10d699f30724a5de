/*
 * Shows an overlay while it is active: each frame the icon turns a fixed angle about its Y axis,
 * and ShowButtonDelay keeps the quit button hidden until a set wait has passed, after which
 * quitting hides the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class LockScreenForPurchase : MonoBehaviour
{
    [SerializeField] private float waitSecondShowButton = 5f;
    [SerializeField] private float rotateImageAngle = 2f;

    [SerializeField] private Button buttonQuit;
    [SerializeField] private Text textTitle;
    [SerializeField] private Text textMessage;
    [SerializeField] private Text textQuit;
    [SerializeField] private Image imageIcon;

    void Start()
    {
        textQuit.text = StringData.Get(Str.LSP_BUTTON_QUIT);
    }
    void Update()
    {
        if (gameObject.activeSelf)
        {
            RotateImageForPurchasing();
        }
    }

    void RotateImageForPurchasing()
    {
        // The turn is per frame and not scaled by Time.deltaTime, so at 60 fps and 2 degrees the
        // icon turns 120 degrees a second.
        imageIcon.transform.Rotate(0, rotateImageAngle, 0);
    }

    public void OnClickQuit()
    {
        gameObject.SetActive(false);
    }

    public void ShowButtonDelay()
    {
        buttonQuit.gameObject.SetActive(false);
        // The object must be active before StartCoroutine, which Unity refuses to run on an
        // inactive object.
        gameObject.SetActive(true);
        StartCoroutine(StartShowButtonDelay(waitSecondShowButton));
    }
    private System.Collections.IEnumerator StartShowButtonDelay(float waitSecond)
    {
        yield return new WaitForSeconds(waitSecond); ;

        buttonQuit.gameObject.SetActive(true);
    }

    public void SetTitle(string title)
    {
        textTitle.text = title;
    }
    public void SetMessage(string msg)
    {
        textMessage.text = msg;
    }
    public void SetActive(bool isActive)
    {
        gameObject.SetActive(isActive);
    }
}
