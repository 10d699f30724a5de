using UnityEngine;

/// <summary>
/// One card of the hand: the values copied from its CardData row and the effect its id range
/// gives (11-15 physical Lv1-5, 16-20 magic Lv1-5, 21-25 skill Lv1-5).
/// </summary>
public class CardStatus : MonoBehaviour
{
    public enum Effect
    {
        Dummy,
        Skill,
        Slash,
        Spell,
    }

    private const int CARD_ID_PHYSICS_LV1 = 11;
    private const int CARD_ID_MAGIC_LV1 = 16;
    private const int CARD_ID_SKILL_LV1 = 21;

    public int CardID { get; private set; }

    public int CardLevel { get; private set; }

    public Effect EffectType { get; private set; }

    public bool IsSkillDisable { get; set; }

    /// <summary>
    /// カードのデータをコピーする. A null row (the tutorial's blank card) is a Dummy with id 0 and
    /// level 0.
    /// </summary>
    public void CopyCardData(Entity_CardData.Param cardData)
    {
        CardID = (cardData != null) ? cardData.CardID : 0;
        CardLevel = (cardData != null) ? cardData.CardLevel : 0;
        EffectType = GetEffectType(CardID);
    }

    private static Effect GetEffectType(int cardId)
    {
        if (cardId >= CARD_ID_SKILL_LV1 + CardManager.MaxCardLv)
        {
            return Effect.Dummy;
        }
        if (cardId >= CARD_ID_SKILL_LV1)
        {
            return Effect.Skill;
        }
        if (cardId >= CARD_ID_MAGIC_LV1)
        {
            return Effect.Spell;
        }
        if (cardId >= CARD_ID_PHYSICS_LV1)
        {
            return Effect.Slash;
        }
        return Effect.Dummy;
    }

    /// <summary>
    /// 宝箱の罠を外せる確率(%). Card level against dungeon level: equal levels give 50, e.g. a Lv3
    /// card in a level-2 dungeon gives 60 and a Lv1 card in a level-4 dungeon gives 20.
    /// </summary>
    public float GetOpenTreasureBoxPercent(int dungeonLevel)
    {
        return 100f * CardLevel / (CardLevel + dungeonLevel);
    }
}
