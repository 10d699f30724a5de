/*
 * Adds a pointer-down trigger to the owned-item button at Start. A press plays the button sound
 * and, for a positive ItemId, passes this object and the id to the item window.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 所持アイテムボタンに配置する。
/// 保持アイテムリストのインデックスを渡す
/// </summary>
public class ItemSelect : MonoBehaviour
{
    // アイテムID
    public int ItemId { get; set; }
    public int ItemIndex { get; set; }
    [SerializeField]
    private ItemWindowController itemWindowController;

    private SoundManager soundManager;

    private void Start()
    {
        EventTrigger eventTrigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => { OnClickImage(); });
        eventTrigger.triggers.Add(entry);

        soundManager = SoundManager.GetInstance ();
    }

    private void Update()
    {

    }

    public void OnClickImage()
    {
        soundManager.PlaySE (SoundManager.SE.ButtonPush);

        // An ItemId of 0 or less marks an empty slot, so only the sound plays.
        if (ItemId > 0 && itemWindowController != null) {
            itemWindowController.OnClickItem (gameObject, ItemId);
        }
    }
}
