/*
 * Pressing a UI slot plays a button sound and hands the slot object and its item to the equip
 * window controller. Equip slots always forward, even when empty, while other slot types forward
 * only when ItemInfo is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipSelect : MonoBehaviour
{
    //装備スロットの種別
    public enum Type
    {
        EquipSlot = 0,
        ItemSlot = 1,
        ShopItemSlot = 2,
        StorageSlot = 3
    }
    //装備ウィンドウ管理スクリプト
    [SerializeField] private EquipWindowController equipWindowController;
    //アイテムスロットのインデックス
    public int ItemIndex { get; set; }
    //スロットの種別
    public Type SlotType { get; set; }
    //スロットが持っている装備品の情報
    public EquipItemInfo ItemInfo;
    //効果音管理スクリプト
    private SoundManager soundManager;

    // Start is called before the first frame update
    void Start()
    {
        // The trigger is added at runtime and fires on PointerDown, so a slot reacts on press
        // rather than release.
        var eventTrigger = gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
        entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
        entry.callback.AddListener((eventData) => { OnClickImage(); });
        eventTrigger.triggers.Add(entry);

        // OnClickImage depends on this, so calling it before Start runs would throw on the null
        // soundManager.
        soundManager = SoundManager.GetInstance();
    }

    // Update is called once per frame
    void Update()
    {

    }

    //選択時に呼ばれる
    public void OnClickImage()
    {
        // The sound plays even when the click is not forwarded.
        soundManager.PlaySE(SoundManager.SE.ButtonPush, true);

        //装備スロットまたは、アイテムスロットのアイテム情報が空でない場合
        if (SlotType == Type.EquipSlot || ItemInfo != null)
        {
            //クリックされた時の処理をWindow管理スクリプトに通知
            if (equipWindowController != null)
            {
                //自身のオブジェクトを渡して、アイテムが持つ情報も渡す
                equipWindowController.OnClickItem(this.gameObject, ItemInfo);
            }
        }
    }
}
