/*
 * Builds a row of CardMax card objects from a prefab, lays them out side by side, and keeps
 * parallel per-slot lists of their status, image, highlight image and rect transform. It saves the
 * card IDs and a guard flag to PreviewLabs.PlayerPrefs under keys from SettingData.GetKey. Awake
 * collects the singletons and creates the cards. Load then restores the saved row or draws new
 * cards, and Save writes it back after most changes. While a card is dragged, overlap and mix
 * checks tint the other cards and pick a target. Coroutines flash or scale the cards for skills
 * and shuffles, redraw cards, save, and advance the battle turn.
 */
using System.Collections;
using System.Collections.Generic;
using PreviewLabs;
using UnityEngine;
using UnityEngine.UI;

public class CardManager : MonoBehaviour
{
    [SerializeField] private CanvasScaler canvasScaler;
    /// <summary>
    /// ShowCardGuard activates the first playerData.CountStonePhase entries of this array and
    /// deactivates the rest.
    /// </summary>
    [SerializeField] private GameObject[] listCardGuard;
    public GameObject cardPrefab;

    public Transform cardParent;
    /// <summary>
    /// Filled in CardCreate in slot order, so an object's position in this list equals its card
    /// index.
    /// </summary>
    public List<GameObject> cardList = new List<GameObject>();

    // 列数
    public int CardMax = 5;

    /// <summary>
    /// Set once in CardCreate: X runs from slot 0's centre to the last slot's centre, and Y from 0
    /// to the card height.
    /// </summary>
    public float MinCardX { get; set; }
    public float MinCardY { get; set; }

    public float MaxCardX { get; set; }

    public float MaxCardY { get; set; }

    [SerializeField] private Color colorCardRect = Color.yellow;
      [SerializeField] public float cardAttackMoveRate =0.5f;


    public static CardManager GetInstance()
    {
        // Looks the object up by name on every call; it returns null when the object is not in the
        // scene, or when it has no CardManager component.
        GameObject obj = GameObject.Find("DungeonController");
        if (obj != null)
        {
            return obj.GetComponent<CardManager>();
        }

        return null;
    }

    /// <summary>
    /// These four lists are parallel and indexed by card index. listCardImageRect gets one extra
    /// entry at index CardMax, the skill button effect image.
    /// </summary>
    private List<CardStatus> listCardStatus = new List<CardStatus>();
    private List<Image> listCardImage = new List<Image>();
    private List<Image> listCardImageRect = new List<Image>();
    private List<RectTransform> listCardRectTransform = new List<RectTransform>();

    public CardData _CardLoad;

    private List<int> listWorkSave = new List<int>();
    private List<int> listWorkLoad = new List<int>();

    public SkillData _SkillLoad;

    private CardTypeNum cardTypeNum = new CardTypeNum();

    /// <summary>
    /// Sized to the number of values in CardStatus.Effect, so each effect value maps to one slot.
    /// </summary>
    private int[] listEffectTypeCount = new int[System.Enum.GetValues(typeof(CardStatus.Effect)).Length];

    [SerializeField] private GameObject cardGuard;
    [SerializeField] private GameObject cardScreen;

    public const int MaxCardLv = 5;


    [SerializeField] Image imageSkillButtonEffect;

    [SerializeField] private float intervalSkillFlash = 1.0f;

    private const string imagePath = "Images/Card/";


    [SerializeField] private int countFadeSkillFlash = 10;

    [SerializeField] private float intervalSkillExecFlash = 1.5f;

    [SerializeField] private int countSkillExecFlash = 20;

    [SerializeField] private float intervalSkillExecAfter = 0.5f;

    // カード回転Anim用
    [SerializeField] private float intervalCardRotate = 0.25f;

    [SerializeField] private int countCardRotete = 5;


    private TutorialController tutorialController;
    private PlayerData playerData;

    /// <summary>
    /// Save, Load and ResetJapanStageData pass these through GetKey. The backup keys and the static
    /// ResetCard use them raw.
    /// </summary>
    private const string KEY_LIST_CARD_ID = "CardManager.ListCardId";
    private const string KEY_IS_SHOW_CARD_SCREEN = "CardManager.IsShowCardScreen";
    private const string BACKUP_SUFFIX = "Backup";

    /// <summary>
    /// ResetSkillDisableFlag restores both of these to their defaults.
    /// </summary>
    [HideInInspector] public bool isChangeSkillDisable = false;
    [HideInInspector] public CardStatus.Effect typeSkillEffect = CardStatus.Effect.Dummy;
    private DungeonController dungeonController;
    private int countSkillShowing;
    private bool isShowSkill;
    private static string GetKey(string key)
    {
        return SettingData.GetKey(key);
    }

    /// <summary>
    /// Must run before Load, because Load fills the slots through the lists built here.
    /// </summary>
    private void CardCreate()
    {
        RectTransform rect1stCard = null;
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            GameObject work = Instantiate(cardPrefab, cardParent, false);
            var rectTransform = work.GetComponent<RectTransform>();
            // After the loop this holds the last card created. Its height becomes MaxCardY, so
            // every card is assumed to share one height.
            rect1stCard = rectTransform;
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            // Centre anchors and pivot make anchoredPosition the card centre relative to
            // cardParent's centre. IsOverlappCard relies on this.
            rectTransform.anchoredPosition = new Vector2(GetCardX(cnt), 0);
            work.name = "card" + cnt;

            cardList.Add(work);
            listCardStatus.Add(work.GetComponent<CardStatus>());
            listCardImage.Add(work.GetComponent<Image>());
            // The prefab must have a child named "CardRect" with an Image; it is the highlight
            // that shows a card's skill is enabled.
            listCardImageRect.Add(work.transform.Find("CardRect").GetComponent<Image>());
            listCardRectTransform.Add(rectTransform);

            CardUseCheck cardUseCheck = work.GetComponent<CardUseCheck>();
            // Gives each card's CardUseCheck its slot index, so input on the card refers back to
            // the matching list entries.
            cardUseCheck.CardIndex = cnt;
            cardUseCheck.SetDungeonController(dungeonController);
        }

        // Added after the cards so that HideSkill also clears the skill button effect, while
        // index-based lookups below CardMax still hit only cards.
        listCardImageRect.Add(imageSkillButtonEffect);

        MinCardY = 0.0f;
        MaxCardY = rect1stCard.rect.height;
        MinCardX = GetCardX(0);
        MaxCardX = GetCardX(CardMax - 1);

        Debug.Log("MaxCardY:" + MaxCardY);

        // カードの内容を設定.
        Load();
        // Load restores slots with saving turned off, so this single Save writes the final IDs and
        // guard state.
        Save();
    }

    private float GetCardWidth()
    {
        // Splits the canvas reference width evenly among the slots.
        return canvasScaler.referenceResolution.x / CardMax;
    }

    private float GetCardX(int index)
    {
        float cardWidth = GetCardWidth();
        // Offsetting by two card widths puts slot 2 at x 0. For example, a reference width of 1000
        // with CardMax 5 gives width 200 and centres -400, -200, 0, 200 and 400.
        return (-(cardWidth * 2) + (index * cardWidth));
    }

    /// <summary>
    /// The singletons are fetched before CardCreate because Load uses _CardLoad and playerData, and
    /// ResetCard uses tutorialController.
    /// </summary>
    private void Awake()
    {
        tutorialController = TutorialController.GetInstance();
        dungeonController = GetComponent<DungeonController>();
        playerData = PlayerData.GetInstance();
        _CardLoad = CardData.GetInstance();

        CardCreate();
    }

    private void Start()
    {
        // Cards start disabled and greyed until OpenCard enables them.
        SetEnableCard(false);
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// カードの中身をランダムに再抽選します.
    /// </summary>
    public void ResetCardAll()
    {
        // ShowCardGuard saves, and each ResetCard saves again. The final Save records the complete
        // new row.
        ShowCardGuard();
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            ResetCard(cnt);
        }

        // 保存状態を再セット.
        Save();
    }

    public void ResetCard(int index)
    {
        // In the tutorial no card is drawn: the slot gets null data and the "Dummy" sprite, and
        // TutorialSetCard supplies the real cards.
        if (tutorialController.IsInTutorial())
        {
            Entity_CardData.Param param = null;

            SetCardData(index, param);
            return;
        }

        // The choice of card is left to CardData.ShowCard, which receives this manager.
        _CardLoad.ShowCard(index, this);

        // 保存状態を再セット.
        Save();
    }

    public CardStatus GetCardStatus(int cardIndex)
    {
        return listCardStatus[cardIndex];
    }

    public Image GetCardImage(int cardIndex)
    {
        return listCardImage[cardIndex];
    }

    public RectTransform GetCardRectTransform(int cardIndex)
    {
        return listCardRectTransform[cardIndex];
    }

    /// <summary>
    /// Stores the ids in slot order as one string, and the show-screen flag, before the flush.
    /// </summary>
    public void Save(bool isFlush = false,bool isJapanStageReplace =true)
    {
        // Reads CardID from each status in slot order. Lib turns the list into the stored string.
        listWorkSave.Clear();
        foreach (var card in listCardStatus)
        {
            this.listWorkSave.Add(card.CardID);
        }

        PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_CARD_ID), Lib.GetStringByIntList(this.listWorkSave));
        PreviewLabs.PlayerPrefs.SetInt(GetKey(KEY_IS_SHOW_CARD_SCREEN), Lib.GetIntValueByBool(IsShowCardScreen()));
        // PreviewLabs.PlayerPrefs.Save is called only when isFlush is true.
        if(isFlush ==true){
            PreviewLabs.PlayerPrefs.Save();
        }
    }

    public static void ResetJapanStageData()
    {
        // Without these keys, the next Load falls back to Unity PlayerPrefs values if they exist.
        // Otherwise it uses its defaults, with the guard shown and an empty list, and draws a
        // fresh row.
        PreviewLabs.PlayerPrefs.DeleteKey(GetKey(KEY_LIST_CARD_ID));
        PreviewLabs.PlayerPrefs.DeleteKey(GetKey(KEY_IS_SHOW_CARD_SCREEN));
    }

    // バックアップをとる
    public void Backup()
    {
        // A backup is written only while the backup list string is missing or empty, so a pending
        // backup is not replaced until Restore clears it. It copies listWorkSave, which is the ID
        // list from the last Save, not a fresh read of the cards.
        if (PreviewLabs.PlayerPrefs.GetString(KEY_LIST_CARD_ID + BACKUP_SUFFIX, "").Length == 0)
        {
            PreviewLabs.PlayerPrefs.SetString(KEY_LIST_CARD_ID + BACKUP_SUFFIX,
                Lib.GetStringByIntList(this.listWorkSave));
            PreviewLabs.PlayerPrefs.SetInt(KEY_IS_SHOW_CARD_SCREEN + BACKUP_SUFFIX,
                Lib.GetIntValueByBool(IsShowCardScreen()));
        }
    }

    // バックアップを復元する
    public void Restore()
    {

        // V122 11/7.
        if(PreviewLabs.PlayerPrefs.HasKey(KEY_LIST_CARD_ID+BACKUP_SUFFIX) ==false){
            // When the PreviewLabs store has no backup key, the backup is read from Unity
            // PlayerPrefs under the same raw keys.
            PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_CARD_ID),  UnityEngine.PlayerPrefs.GetString(KEY_LIST_CARD_ID + BACKUP_SUFFIX));
            PreviewLabs.PlayerPrefs.SetInt(GetKey(KEY_IS_SHOW_CARD_SCREEN),  UnityEngine.PlayerPrefs.GetInt(KEY_IS_SHOW_CARD_SCREEN + BACKUP_SUFFIX));
        }else{
            PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_CARD_ID),  PreviewLabs.PlayerPrefs.GetString(KEY_LIST_CARD_ID + BACKUP_SUFFIX));
            PreviewLabs.PlayerPrefs.SetInt(GetKey(KEY_IS_SHOW_CARD_SCREEN),  PreviewLabs.PlayerPrefs.GetInt(KEY_IS_SHOW_CARD_SCREEN + BACKUP_SUFFIX));
        }

        // Both backup keys are overwritten with empty strings. An empty list string is what lets
        // Backup store a new one.
        PreviewLabs.PlayerPrefs.SetString(KEY_LIST_CARD_ID + BACKUP_SUFFIX, "");
        PreviewLabs.PlayerPrefs.SetString(KEY_IS_SHOW_CARD_SCREEN + BACKUP_SUFFIX, "");
    }

    public void Load()
    {
        // These defaults apply when neither store holds a value: guard shown and no saved IDs.
        bool isShowCardScreen = true;
        string strListCardId = "";

        // When the buffered store has no flag but Unity's PlayerPrefs does, the old values are
        // read and copied into the buffered store under the prefixed keys.
        if(PreviewLabs.PlayerPrefs.HasKey(GetKey(KEY_IS_SHOW_CARD_SCREEN)) ==false){


            if(UnityEngine.PlayerPrefs.HasKey(KEY_IS_SHOW_CARD_SCREEN) ==true){
                // The default of 1 makes a missing flag read as shown.
                isShowCardScreen = Lib.IsFlagByInt(UnityEngine.PlayerPrefs.GetInt(KEY_IS_SHOW_CARD_SCREEN, 1));
                strListCardId = UnityEngine.PlayerPrefs.GetString(KEY_LIST_CARD_ID, "");
                PreviewLabs.PlayerPrefs.SetInt(GetKey(KEY_IS_SHOW_CARD_SCREEN), Lib.GetIntValueByBool(isShowCardScreen));
                PreviewLabs.PlayerPrefs.SetString(GetKey(KEY_LIST_CARD_ID), strListCardId);
            }
        }

        // The values are read from the PreviewLabs store even right after copying them, so both
        // paths end up on the same keys.
        isShowCardScreen = Lib.IsFlagByInt(PreviewLabs.PlayerPrefs.GetInt(GetKey(KEY_IS_SHOW_CARD_SCREEN), 1));
        strListCardId = PreviewLabs.PlayerPrefs.GetString(GetKey(KEY_LIST_CARD_ID), "");


        // 各画面
        ShowCardGuard(isShowCardScreen, false);

        Lib.SetIntListByString(listWorkLoad, strListCardId);
        if (strListCardId == "")
        {
            // An empty stored string means no saved row, so every slot is drawn anew and saved.
            ResetCardAll();
        }
        else
        {
            // A slot keeps its stored ID only when the list reaches that index and CardData knows
            // the ID. Otherwise it is drawn anew. With two stored valid IDs and CardMax 5, slots 0
            // and 1 are restored and slots 2 to 4 are drawn.
            for (int cnt = 0, cntMax = CardMax; cnt < cntMax; cnt++)
            {
                bool isSet = false;
                if (listWorkLoad.Count > cnt)
                {
                    var data = _CardLoad.GetCardData(listWorkLoad[cnt]);
                    if (data != null)
                    {
                        // No save per slot; CardCreate saves once after Load.
                        SetCardData(cnt, data, false);
                        isSet = true;
                    }
                }

                if (isSet == false)
                {
                    _CardLoad.ShowCard(cnt, this);
                }
            }
        }
    }

    /// <summary>
    /// カードにデータを設定する
    /// </summary>
    /// <param name="cardIndex">カードインデックス</param>
    /// <param name="cardData">カードカラム値情報</param>
    /// <param name="isSave">保存フラグ</param>
    public void SetCardData(int cardIndex, Entity_CardData.Param cardData, bool isSave = true)
    {
        // A null cardData gives the sprite Images/Card/Dummy. Otherwise the sprite comes from
        // Resources under Images/Card/ plus the row's CardImage name.
        GetCardStatus(cardIndex).CopyCardData(cardData);
        var imgFile = (cardData != null) ? cardData.CardImage : "Dummy";
        GetCardImage(cardIndex).sprite =
            Resources.Load<Sprite>(imagePath + imgFile);

        if (isSave)
        {
            Save();
        }
    }


    /// <summary>
    /// カードにデータを設定する
    /// </summary>
    /// <param name="cardIndex">カードインデックス</param>
    /// <param name="cardId">カードID</param>
    public void SetCardData(int cardIndex, int cardId)
    {
        // Looks the ID up in CardData and saves afterwards, because the other overload defaults
        // isSave to true.
        SetCardData(cardIndex, _CardLoad.GetCardData(cardId));
    }

    public bool IsMixableCardForLevelUp(CardStatus card1, CardStatus card2)
    {
        // Level-up mixing needs the same card ID with a level below MaxCardLv, so two level 5
        // cards with one ID do not mix.
        return ((card1.CardID == card2.CardID) && (card1.CardLevel < MaxCardLv));
    }

    // V1.2 合体処理追加
    public bool IsMixableCardForChange(CardStatus card1, CardStatus card2)
    {
        // Change mixing needs equal levels and one Slash plus one Spell, in either order. Any
        // other pairing returns false.
        if (card1.CardLevel != card2.CardLevel)
        {
            return false;
        }

        if (card1.EffectType == CardStatus.Effect.Slash && card2.EffectType == CardStatus.Effect.Spell)
        {
            return true;
        }

        if (card1.EffectType == CardStatus.Effect.Spell && card2.EffectType == CardStatus.Effect.Slash)
        {
            return true;
        }

        return false;
    }

    public void SetCardColorInDrag(int dragCardIndex, Vector2 position)
    {
        var dragCardStatus = GetCardStatus(dragCardIndex);

        // Vector4.one * 0.5 converts to a grey with alpha 0.5, so cards that cannot mix look dim
        // and half transparent.
        Color normalColor = Vector4.one * 0.5f;
        Color overlappColor = Color.yellow;

        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            if (cnt != dragCardIndex)
            {
                Color setColor = normalColor;
                CardStatus cardStatus = GetCardStatus(cnt);

                if (IsMixableCardForLevelUp(dragCardStatus, cardStatus) ||
                    IsMixableCardForChange(dragCardStatus, cardStatus))
                {
                    GetCardImage(cnt).color = Vector4.one * 0.5f;
                    // A mixable card shows white, and yellow while the drag position lies within
                    // its bounds.
                    setColor = IsOverlappCard(cnt, dragCardIndex, position) ? overlappColor : Color.white;
                }

                GetCardImage(cnt).color = setColor;
            }
        }
    }

    public void SetCardColorRestore()
    {
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            // Vector4.one is opaque white, which clears the drag tints.
            GetCardImage(cnt).color = Vector4.one;
        }
    }

    /// <summary>
    /// Returns false for a card against itself, so GetOverlappedCard never picks the dragged card.
    /// </summary>
    public bool IsOverlappCard(int index1, int index2, Vector2 position)
    {
        if (index1 == index2)
        {
            return false;
        }

        var rectTransform1 = GetCardRectTransform(index1);
        // position must be in the same anchored space as the cards' anchoredPosition.
        Vector2 sabun = rectTransform1.anchoredPosition - position;

        float height = listCardRectTransform[index1].rect.height;
        // Bounds are strict: half the slot width horizontally and half the card height vertically.
        // For example, with width 200 and a card at x 200, a position at x 290 overlaps, while one
        // at x 300 does not.
        if (Mathf.Abs(sabun.x) < (GetCardWidth() / 2) && Mathf.Abs(sabun.y) < (height / 2))
        {
            return true;
        }

        return false;
    }

    public int GetOverlappedCard(int cardIndex, Vector2 position)
    {
        var cardStatus1 = GetCardStatus(cardIndex);

        // Slots are scanned from 0, so the first slot that both overlaps and can mix wins. The
        // result is -1 when none does.
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            if (IsOverlappCard(cnt, cardIndex, position))
            {
                var cardStatus2 = GetCardStatus(cnt);
                if (IsMixableCardForLevelUp(cardStatus1, cardStatus2) ||
                    IsMixableCardForChange(cardStatus1, cardStatus2))
                {
                    return cnt;
                }
            }
        }

        return -1;
    }


    public Entity_SkillData.Param GetSkillData()
    {
        return null;
    }

    /// <summary>
    /// Clears the skill-disable flag on every card and resets the chosen effect type and the change
    /// flag.
    /// </summary>
    public void ResetSkillDisableFlag()
    {
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            GetCardStatus(cnt).IsSkillDisable = false;
        }

        typeSkillEffect = CardStatus.Effect.Dummy;
        isChangeSkillDisable = false;
    }

    public void ChangeCardEnableSkill(int cardIndex)
    {
        // The flag is toggled first. It is toggled back below if no skill data is found, and the
        // AttackMiss sound is played instead of ButtonPush.
        bool isSkillDisable = !GetCardStatus(cardIndex).IsSkillDisable;
        SoundManager.SE seType = SoundManager.SE.ButtonPush;
        GetCardStatus(cardIndex).IsSkillDisable = isSkillDisable;
        var skillData = GetSkillData();

        // V1.3.9  10/21
        if (skillData == null)
        {
            seType = SoundManager.SE.AttackMiss;
            isSkillDisable = !isSkillDisable;
            GetCardStatus(cardIndex).IsSkillDisable = isSkillDisable;
        }
        else
        {
            BattleEvent.GetInstance().SkillMainText.text = GetSkillDescription(skillData);
        }

        // The highlight rect is visible exactly when the card's skill is enabled.
        listCardImageRect[cardIndex].enabled = !isSkillDisable;
        SoundManager.GetInstance().PlaySE(seType, true);
    }

    public string GetSkillDescription(Entity_SkillData.Param skillData)
    {
        string text = "";

        // text is empty, so the result ends with a newline after the description.
        return string.Format("{0}\n{1}\n{2}", SkillData.GetName(skillData), SkillData.GetDescription(skillData), text);
    }

    public void HideSkill()
    {
        isShowSkill = false;
        // This loop includes the skill button effect image added in CardCreate. The null check
        // covers an unassigned serialized image.
        foreach (var image in listCardImageRect)
        {
            if (image != null)
            {
                image.enabled = false;
                image.color = Color.clear;
            }
        }
    }

    public void UseSkill(CardStatus.Effect type)
    {
        StartCoroutine(SkillExecuteFlash(type));
    }

    private IEnumerator SkillExecuteFlash(CardStatus.Effect type)
    {
        HideSkill();
        // The flash time is spread over twice countSkillExecFlash steps. The defaults give 1.5 /
        // 40 = 0.0375 s per step.
        float interval = this.intervalSkillExecFlash / (this.countSkillExecFlash * 2);
        for (int cnt = 0; cnt < this.countSkillExecFlash * 2; cnt++)
        {
            for (int index = 0; index < CardMax; index++)
            {
           
                var cardStatus = GetCardStatus(index);
                // Only cards of the given effect with their skill not disabled flash. They show on
                // even steps and hide on odd ones, so they end hidden after the last, odd step.
                if (cardStatus.EffectType == type && cardStatus.IsSkillDisable == false)
                {
                    Image image = GetCardImage(index);
                    image.enabled = (((cnt % 2) == 0) ? true : false);
                }
            }
            yield return new WaitForSeconds(interval);
        }

        // The whole row is disabled and greyed before the used cards are redrawn.
        SetEnableCard(false);
        yield return new WaitForSeconds(this.intervalSkillExecAfter);
        for (int index = 0; index < CardMax; index++)
        {
            var cardStatus = GetCardStatus(index);
            if (cardStatus.EffectType == type && cardStatus.IsSkillDisable == false)
            {
                // Each used card is redrawn, which saves, and its image is shown again.
                ResetCard(index);
                GetCardImage(index).enabled = true;
            }
        }

        // Saves the finished row once more, then the turn advances.
        Save();

        // ターン進める
        BattleEvent.GetInstance().AddTurn(1);
    }

    // V132 6/10.
    public void LockOtherCard(CardUseCheck cardUseCheck, bool isLock){
        // Iterates only the card images, so the skill button effect is never touched. Every card
        // except the given one has its CardUseCheck disabled when locking, and re-enabled when
        // unlocking.
        foreach(var img in listCardImage){
            CardUseCheck work =  img.gameObject.GetComponent<CardUseCheck>();
            if(work == cardUseCheck){
                continue;
            }
            work.enabled= !isLock;
        }
    }

    public void SetEnableCard(bool isEnable)
    {
        if (isEnable == false)
        {
            // Disabling the row also hides all skill highlights.
            HideSkill();
        }

        foreach (var img in listCardImage)
        {
            SetEnableCard(img, isEnable);
        }
    }

    public void SetEnableCard(Image image, bool isEnable)
    {
        // Turning CardUseCheck on or off controls whether the card takes input; grey marks the
        // disabled state.
        image.gameObject.GetComponent<CardUseCheck>().enabled = isEnable;
        image.color = isEnable ? Color.white : Color.gray;
    }

    public void ShowCardGuard(bool isShow = true, bool isSave = true)
    {
        // カードガードは常に表示する仕様になった(黒いカバーをかけるようになった).
        cardGuard.SetActive(true);
        for(int i = 0; i< listCardGuard.Length; i++){
               // A card guard is active when its 1-based position is at most CountStonePhase. For
               // example, with CountStonePhase 2, entries 0 and 1 are active.
               listCardGuard[i].SetActive(i+1<= playerData.CountStonePhase);
        }
        if (isSave)
        {
            Save();
        }
    }

    public bool IsShowCardScreen()
    {
        // Reflects cardGuard's activeSelf; ShowCardGuard sets it active.
        return cardGuard.activeSelf;
    }


    /// <summary>
    /// カードを全てレベル+xする
    /// </summary>
    /// <param name="level">レベル</param>
    public bool LevelUp(int level = 1)
    {
        bool isLevelUp = false;
        for (int card = 0; card < CardMax; card++)
        {
            // Each step re-reads the card's current ID. For example, with level 2, a card at level
            // 4 reaches 5 on the first step and the second step does nothing.
            for (int lv = 0; lv < level; lv++)
            {
                int cardId = GetCardStatus(card).CardID;
                if (IsMaxCardLevel(cardId) == false)
                {
                    // The next level is taken as ID + 1, so the IDs of one card's levels must be
                    // consecutive. Each step saves through SetCardData.
                    SetCardData(card, cardId + 1);
                    isLevelUp = true;
                }
            }
        }

        return isLevelUp;
    }


    /// <summary>
    /// カードを全てレベル-xする
    /// </summary>
    /// <param name="level">レベル</param>
    public bool LevelDown(int level = 1)
    {
        bool isLevelDown = false;
        for (int card = 0; card < CardMax; card++)
        {
            for (int lv = 0; lv < level; lv++)
            {
                CardStatus cardStatus = GetCardStatus(card);
                // A level 1 card stays unchanged. Otherwise the level below is taken as ID - 1,
                // the same consecutive-ID rule as LevelUp.
                if (cardStatus.CardLevel > 1)
                {
                    SetCardData(card, cardStatus.CardID - 1);
                    isLevelDown = true;
                }
            }
        }

        return isLevelDown;
    }

    /// <summary>
    /// InitMode handles PhygicalOnly, MagicalOnly and BattleWidhParalysis. Every other mode enables
    /// all cards.
    /// </summary>
    public enum Mode
    {
        None,
        Battle,
        PhygicalOnly,
        MagicalOnly,
        TreasureOpen,
        BattleWidhParalysis,
    }

    /// <summary>
    /// Pairs an effect type with a count. Reset returns it to Dummy and 0.
    /// </summary>
    class CardTypeNum
    {
        public CardStatus.Effect type { get; set; }

        public int num { get; set; }

        public void Reset()
        {
            type = CardStatus.Effect.Dummy;
            num = 0;
        }
    }

    // カードリセット.
    public static void ResetCard()
    {
        // Writes the raw keys, not GetKey ones, in both Unity PlayerPrefs and the PreviewLabs
        // store: an empty list and the guard flag 1.
        UnityEngine.PlayerPrefs.SetString(KEY_LIST_CARD_ID, "");
        UnityEngine.PlayerPrefs.SetInt(KEY_IS_SHOW_CARD_SCREEN, 1);

        PreviewLabs.PlayerPrefs.SetString(KEY_LIST_CARD_ID, "");
        PreviewLabs.PlayerPrefs.SetInt(KEY_IS_SHOW_CARD_SCREEN, 1);
    }


    /// <summary>
    /// Fills slots 0 to 4 in order, so it assumes at least five slots. Each call saves.
    /// </summary>
    public void TutorialSetCard(int id1, int id2, int id3, int id4, int id5)
    {
        SetCardData(0, id1);
        SetCardData(1, id2);
        SetCardData(2, id3);
        SetCardData(3, id4);
        SetCardData(4, id5);
    }

    public void TutorialSetCardOne(int index, int id)
    {
        SetCardData(index, id);
    }

    public void ShuffleCard()
    {
        StartCoroutine(ShuffleCardStart());
    }

    IEnumerator ShuffleCardStart()
    {
        // Input stays disabled for all four phases, which run countCardRotete steps each. The
        // defaults give 0.25 / 10 = 0.025 s per step, 0.5 s in all.
        UIManager.GetInstance().DisableInput();

        // 持っているカードが回転しながら消えていく.
        float orgScaleScreenX = GetCardScreenTransform(0).localScale.x;
        float orgScaleScreenXplus = orgScaleScreenX / countCardRotete;
        float orgScaleX = GetCardImage(0).gameObject.transform.localScale.x;
        float orgScaleXplus = orgScaleX / countCardRotete;
        int count = cardScreen.transform.childCount;
        for (int cnt = 0; cnt < count; cnt++)
        {
            SetCardScaleX(GetCardScreenTransform(cnt), 0.0f);
        }

        float interval = intervalCardRotate / (countCardRotete * 2);
        SoundManager.GetInstance().PlaySE(SoundManager.SE.SkillUse, true);
        for (int cnt = 0; cnt < countCardRotete; cnt++)
        {
            // Steps fall by one fraction and the last step is forced to exactly 0. With 5 steps
            // and scale 1 this gives 1, 0.8, 0.6, 0.4 and then 0.
            float scaleX = orgScaleX - (orgScaleXplus * cnt);
            if (cnt == (countCardRotete - 1))
            {
                scaleX = 0.0f;
            }

            for (int cntIndex = 0; cntIndex < CardMax; cntIndex++)
            {
                SetCardScaleX(GetCardImage(cntIndex).transform, scaleX);
            }

            yield return new WaitForSeconds(interval);
        }

        // 新しいカードが回転しながら出現する.
        cardScreen.SetActive(true);
        for (int cnt = 0; cnt < countCardRotete; cnt++)
        {
            float scaleX = orgScaleScreenXplus * cnt;
            if (cnt == (countCardRotete - 1))
            {
                scaleX = orgScaleScreenX;
            }

            for (int index = 0; index < count; index++)
            {
                SetCardScaleX(GetCardScreenTransform(index).transform, scaleX);
            }

            yield return new WaitForSeconds(interval);
        }

        // 新カードをセットする.
        ResetCardAll();

        cardScreen.SetActive(true);
        for (int cnt = 0; cnt < countCardRotete; cnt++)
        {
            float scaleX = orgScaleScreenX - (orgScaleScreenXplus * cnt);
            if (cnt == (countCardRotete - 1))
            {
                scaleX = 0.0f;
            }

            for (int index = 0; index < count; index++)
            {
                SetCardScaleX(GetCardScreenTransform(index).transform, scaleX);
            }

            yield return new WaitForSeconds(interval);
        }

        // The cards grow back; the last step is forced to the exact original scale.
        for (int cnt = 0; cnt < countCardRotete; cnt++)
        {
            float scaleX = orgScaleXplus * cnt;
            if (cnt == (countCardRotete - 1))
            {
                scaleX = orgScaleX;
            }

            for (int cntIndex = 0; cntIndex < CardMax; cntIndex++)
            {
                SetCardScaleX(GetCardImage(cntIndex).transform, scaleX);
            }

            yield return new WaitForSeconds(interval);
        }

        // Hides the screen and restores its children's scale, ready for the next shuffle.
        cardScreen.SetActive(false);
        for (int index = 0; index < count; index++)
        {
            SetCardScaleX(GetCardScreenTransform(index), orgScaleScreenX);
        }

        UIManager.GetInstance().EnableInput(true);

        // ターン進める
        BattleEvent.GetInstance().AddTurn(1);
    }

    Transform GetCardScreenTransform(int index)
    {
        return cardScreen.transform.GetChild(index);
    }

    public void SetCardScaleX(Transform transform, float scaleX)
    {
        var scale = transform.localScale;
        scale.x = scaleX;
        transform.localScale = scale;
    }

    /// <summary>
    /// True if any card's effect is Spell.
    /// </summary>
    public bool IsExistMagicCard()
    {
        foreach (var card in listCardStatus)
        {
            if (card.EffectType == CardStatus.Effect.Spell)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if any card's effect is Slash.
    /// </summary>
    public bool IsExistPhysicalCard()
    {
        foreach (var card in listCardStatus)
        {
            if (card.EffectType == CardStatus.Effect.Slash)
            {
                return true;
            }
        }

        return false;
    }

    public void OpenCard(bool isOpen = true)
    {
        // Opening hides the guard flag and closing shows it, which saves through ShowCardGuard.
        // Input is re-enabled in both cases.
        ShowCardGuard(isOpen == false);
        SetEnableCard(isOpen);
        UIManager.GetInstance().EnableInput(true);
    }

    public void CloseCard()
    {
        OpenCard(false);
    }

    private Mode mode;

    public Mode ModeType
    {
        // Assigning a mode applies InitMode at once to the current cards.
        set
        {
            mode = value;
            InitMode(mode);
        }

        get { return mode; }
    }


    public void InitMode(Mode mode)
    {
        // For example, MagicalOnly enables only Spell cards, and BattleWidhParalysis enables every
        // card except Skill cards.
        for (int cnt = 0; cnt < CardMax; cnt++)
        {
            CardStatus.Effect type = GetCardStatus(cnt).EffectType;
            bool editEnable = true;

            switch (mode)
            {
                case Mode.PhygicalOnly:
                    editEnable = (type == CardStatus.Effect.Slash);
                    break;
                case Mode.MagicalOnly:
                    editEnable = (type == CardStatus.Effect.Spell);
                    break;
                case Mode.BattleWidhParalysis:
                    editEnable = (type != CardStatus.Effect.Skill);
                    break;
            }

            SetEnableCard(GetCardImage(cnt), editEnable);
        }
    }

    bool IsMaxCardLevel(int cardId)
    {
        // Compares the level of the ID's data row with MaxCardLv, which is 5.
        return (_CardLoad.GetCardData(cardId).CardLevel == MaxCardLv);
    }
}
