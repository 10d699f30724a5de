/*
 * Holds the card table loaded once from the Data/CardData resource and turns a weighted random
 * roll into a card handed to a CardManager. GetInstance creates the single shared object on first
 * use, and its constructor loads the first sheet's rows into list. ShowCard recomputes the
 * player's status, reads six card ratios from it, picks a card ID, finds that row with GetCardData
 * and passes it on. GetSkillCardId maps a level to an ID without touching the table.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardData
{
    private const string data_file = "Data/CardData";
    private static CardData instance;

    private Entity_CardData data = null;
    /// <summary>
    /// Rows of the first sheet, taken from the loaded asset; left null when loading fails.
    /// </summary>
    private List<Entity_CardData.Param> list = null;

    const int CARD_ID_PHYSICS_LV1 = 11;
    const int CARD_ID_MAGIC_LV1 = 16;
    const int CARD_ID_SKILL_LV1 = 21;

    const int CARD_ID_PHYSICS_LV2 = 12;
    const int CARD_ID_MAGIC_LV2 = 17;
    const int CARD_ID_SKILL_LV2 = 22;

    const int CARD_ID_PHYSICS_LV3 = 13;
    const int CARD_ID_MAGIC_LV3 = 18;
    const int CARD_ID_SKILL_LV3 = 23;

    /// <summary>
    /// Upper bound for the clamp in GetSkillCardId.
    /// </summary>
    public const int MaxLevel = 5;

    public static CardData GetInstance()
    {
        if (instance == null)
        {
            instance = new CardData();
        }
        return instance;
    }

    public EquipData _EquipLoad;

    // コンストラクタ ////////////////////////////////////////////////////////////////////
    public CardData()
    {
        GetExcelData();
    }

    // 外部データ読み込み ////////////////////////////////////////////////////////////////
    private void GetExcelData()
    {
        // エクセルからコンバートしたスクリプタブルオブジェクトをロード
        this.data = Resources.Load(data_file) as Entity_CardData;
        // nullなら処理終了
        if (this.data == null)
        {
            Debug.Log("Excel Data Read Error!");
            return;
        }
        // 読み込んだデータベースからリストをセット
        this.list = this.data.sheets[0].list;
    }

    // カードを取り出す
    public void ShowCard(int cardIndex, CardManager cardManager)
    {
        PlayerStatus playerStatus = PlayerStatus.GetInstance();
        // Runs before the ratio properties are read, so the ratios come from the latest
        // calculation.
        playerStatus.CalcStatus();

        var rand = Lib.GetRandomValue(100);

        // Each threshold adds one ratio to the previous one, giving cumulative bands. For example,
        // ratios 30 and 20 give thresholds 30 and 50, so a roll of 40 fails the first test and
        // picks magic level 1.
        var ratioPhysicsLv1 = playerStatus.PhysicalCardRatioLv1;
        var ratioMagicLv1 = ratioPhysicsLv1 + playerStatus.MagicalCardRatioLv1;
        var ratioPhysicsLv2 = ratioMagicLv1 + playerStatus.PhysicalCardRatioLv2;
        var ratioMagicLv2 = ratioPhysicsLv2 + playerStatus.MagicalCardRatioLv2;
        var ratioPhysicsLv3 = ratioMagicLv2 + playerStatus.PhysicalCardRatioLv3;
        var ratioMagicLv3 = ratioPhysicsLv3 + playerStatus.MagicalCardRatioLv3;

        // This default stays when the roll is not below any threshold, that is, when it reaches
        // the sum of all six ratios.
        int cardid = CARD_ID_PHYSICS_LV1;
        if (ratioPhysicsLv1 > rand)
        {
            cardid = CARD_ID_PHYSICS_LV1;
        }
        else if (ratioMagicLv1 > rand)
        {
            cardid = CARD_ID_MAGIC_LV1;
        }
        else if (ratioPhysicsLv2 > rand)
        {
            cardid = CARD_ID_PHYSICS_LV2;
        }
        else if (ratioMagicLv2 > rand)
        {
            cardid = CARD_ID_MAGIC_LV2;
        }
        else if (ratioPhysicsLv3 > rand)
        {
            cardid = CARD_ID_PHYSICS_LV3;
        }
        else if (ratioMagicLv3 > rand)
        {
            cardid = CARD_ID_MAGIC_LV3;
        }

        // GetCardData returns null for an ID that is not in the table, and that null is passed on
        // unchanged.
        Entity_CardData.Param card = GetCardData(cardid);
        // 確定、通常カードをスキルカード
        cardManager.SetCardData(cardIndex, card, true);
    }

    public Entity_CardData.Param GetCardData(int cardId) {
        foreach (Entity_CardData.Param data in list)
        {
            if (data.CardID == cardId) {
                return data;
            }
        }
        return null;
    }

    //開放レアティに応じた攻略スキルカード取得
    public static int GetSkillCardId(int level) {
        // Level 3 gives 21 + 2 = 23; levels below 1 give 21, and levels above MaxLevel give 25.
        level = Mathf.Clamp(level, 1, CardData.MaxLevel);
        return CARD_ID_SKILL_LV1 + (level - 1);
    }
}
