using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag input of one card. In battle a card dropped on a monster attacks it and a card dropped on
/// a card it can merge with merges; in the rope and treasure-chest events a card lifted out of the
/// hand goes to DungeonController.NotifyDragCard. Any other drop puts the card back.
/// </summary>
public class CardUseCheck : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int CardIndex { get; set; }

    private const float GUARD_RATE_PER_LEVEL = 0.1f;
    private const int HEAL_PERCENT_PER_LEVEL = 10;

    private DungeonController dungeonController;
    private CardManager cardManager;
    private CardStatus cardStatus;
    private RectTransform rectTransform;
    private Vector2 orgPosition;

    private void Awake()
    {
        cardStatus = GetComponent<CardStatus>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void SetDungeonController(DungeonController dungeonController)
    {
        this.dungeonController = dungeonController;
        cardManager = dungeonController.GetComponent<CardManager>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        orgPosition = rectTransform.anchoredPosition;
        // ドラッグ中は他のカードを触れないようにする
        cardManager.LockOtherCard(this, true);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 position = GetDragPosition(eventData);
        rectTransform.anchoredPosition = position;
        if (IsBattle())
        {
            // Marks the monster under the pointer and the cards this one can merge with.
            BattleEvent.GetInstance().NotifyDragCardPosition(CardIndex, eventData);
            cardManager.SetCardColorInDrag(CardIndex, position);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Vector2 position = GetDragPosition(eventData);
        // The card goes back to its slot whatever happens; a used card is redrawn there.
        rectTransform.anchoredPosition = orgPosition;
        // The tutorial's blank card does nothing.
        bool isDummy = (cardStatus.EffectType == CardStatus.Effect.Dummy);

        if (IsBattle())
        {
            BattleEvent battleEvent = BattleEvent.GetInstance();
            int targetIndex = battleEvent.NotifyDragCardPosition(CardIndex, eventData);
            battleEvent.ResetMonsterColor();
            int mixIndex = cardManager.GetOverlappedCard(CardIndex, position);
            if (!isDummy && mixIndex >= 0)
            {
                MixCard(battleEvent, mixIndex);
                return;
            }
            if (!isDummy && targetIndex >= 0)
            {
                StartCoroutine(AttackStart(battleEvent, battleEvent.GetMonsterInfo(targetIndex)));
                return;
            }
            // 敵以外へ持ち上げた物理・魔法カードは自分に使う（防御・回復）
            TutorialController tutorial = TutorialController.GetInstance();
            bool isGuardCard = cardStatus.EffectType == CardStatus.Effect.Slash || cardStatus.EffectType == CardStatus.Effect.Spell;
            if (isGuardCard && position.y >= cardManager.MaxCardY && !(tutorial.IsInTutorial() && tutorial.IsDisableGuard()))
            {
                StartCoroutine(GuardStart(battleEvent));
                return;
            }
        }
        else if (!isDummy && position.y >= cardManager.MaxCardY)
        {
            dungeonController.NotifyDragCard(cardStatus);
            return;
        }

        // 使わなかった：モードに合わせて入力と色を戻す
        cardManager.InitMode(cardManager.ModeType);
    }

    private bool IsBattle()
    {
        return dungeonController.CardWaitType == DungeonController.CardWait.Battle;
    }

    /// <summary>
    /// The pointer in the hand's coordinates, kept inside the hand: between the outer slots and at
    /// most one card height above the row.
    /// </summary>
    private Vector2 GetDragPosition(PointerEventData eventData)
    {
        Vector2 position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform.parent, eventData.position, eventData.pressEventCamera, out position);
        position.x = Mathf.Clamp(position.x, cardManager.MinCardX, cardManager.MaxCardX);
        position.y = Mathf.Clamp(position.y, cardManager.MinCardY, cardManager.MaxCardY);
        return position;
    }

    /// <summary>
    /// 合体: the same card one level up, or a physical and a magic card of one level become the
    /// skill card of that level. The result takes the other card's slot, this slot is redrawn and
    /// the turn passes.
    /// </summary>
    private void MixCard(BattleEvent battleEvent, int mixIndex)
    {
        CardStatus mixCardStatus = cardManager.GetCardStatus(mixIndex);
        int cardId = CardData.GetSkillCardId(mixCardStatus.CardLevel);
        Str str = Str.CUC_CHANGE_SKILL_CARD;
        if (cardManager.IsMixableCardForLevelUp(cardStatus, mixCardStatus))
        {
            cardId = mixCardStatus.CardID + 1;
            str = Str.CUC_LEVELUP_CARD;
        }

        SoundManager.GetInstance().PlaySE(SoundManager.SE.CardMatch, true);
        cardManager.SetCardData(mixIndex, cardId);
        cardManager.ResetCard(CardIndex);
        cardManager.SetEnableCard(false);
        battleEvent.SetMessage(StringData.Get(str), true);
        battleEvent.AddTurn();
    }

    /// <summary>
    /// 攻撃: each target is hit with the odds of GetAttackHitRate. A skill card uses the equipped
    /// weapon's skill with the levels of every skill card in the hand, and all of them are used up by
    /// CardManager.UseSkill; any other card is redrawn. Then the turn passes.
    /// </summary>
    private IEnumerator AttackStart(BattleEvent battleEvent, BattleEvent.MonsterInfo target)
    {
        SoundManager soundManager = SoundManager.GetInstance();
        CardStatus.Effect type = cardStatus.EffectType;
        int power = cardStatus.CardLevel;
        Entity_SkillData.Param skillData = null;
        List<BattleEvent.MonsterInfo> listTarget = new List<BattleEvent.MonsterInfo>();
        listTarget.Add(target);
        if (type == CardStatus.Effect.Skill)
        {
            power = GetSkillPower();
            skillData = SkillData.GetInstance().GetWeaponSkill(GetWeaponType());
            if (skillData.TargetType == Entity_SkillData.Param.Target.All)
            {
                listTarget.Clear();
                foreach (BattleEvent.MonsterInfo info in battleEvent.ListMonsterInfo)
                {
                    if (!info.data.IsDead())
                    {
                        listTarget.Add(info);
                    }
                }
                // A whole-group effect is shown in the middle.
                target = null;
            }
        }

        cardManager.SetEnableCard(false);
        battleEvent.DisableInput(true);
        yield return new WaitForSeconds(battleEvent.intervalPlayerAttackPre);
        yield return new WaitForSeconds(battleEvent.ShowAttackAnimation(type, target, skillData));

        bool isHit = false;
        foreach (BattleEvent.MonsterInfo info in listTarget)
        {
            Entity_MonsterData.Param data = info.data;
            string msg;
            bool isEnd = true;
            if (Probability.DetectFromPercent(battleEvent.GetAttackHitRate(power)))
            {
                isHit = true;
                int damage = GetDamage(battleEvent, type, power, data, skillData);
                data.AddDamage(damage);
                if (skillData != null)
                {
                    msg = string.Format(StringData.Get(Str.CARD_SKILL_FORMAT), skillData.Name, data.Name, damage);
                    msg = AddSkillEffect(msg, skillData, data);
                }
                else
                {
                    msg = string.Format(StringData.Get(Str.CUC_ATTACK_DAMAGE), data.Name, damage);
                }
                battleEvent.UpdateMonsterInfo();
                soundManager.PlaySE(SoundManager.SE.MonsterAttack, true);
                battleEvent.StartCoroutine(battleEvent.StartMonsterDamageNumAnimation(info, damage));
                // The flash also removes the monster through DestroyedMonster if this hit killed it.
                isEnd = false;
                battleEvent.StartCoroutine(battleEvent.MonsterAttackFlashStart(info, () => isEnd = true));
            }
            else
            {
                msg = string.Format(StringData.Get(Str.CUC_AVOID_ATTACK), data.Name);
                soundManager.PlaySE(SoundManager.SE.AttackMiss, true);
                // A negative number shows the miss text.
                battleEvent.StartCoroutine(battleEvent.StartMonsterDamageNumAnimation(info, -1));
            }
            battleEvent.SetMessage(msg, true);
            yield return new WaitUntil(() => isEnd);
            yield return new WaitForSeconds(battleEvent.intervalPlayerAttackAfter);
        }

        // 熱気ゲージはカードのレベル分たまる
        if (isHit)
        {
            HeatGaugeManager.GetInstance().AddGauge(power);
        }

        if (type == CardStatus.Effect.Skill)
        {
            cardManager.UseSkill(type);
        }
        else
        {
            cardManager.ResetCard(CardIndex);
            battleEvent.AddTurn();
        }
    }

    /// <summary>
    /// 防御・回復: a physical card raises the defence by GUARD_RATE_PER_LEVEL a card level until it
    /// wears off, a magic card restores HEAL_PERCENT_PER_LEVEL of the max HP a level. Then the card
    /// is redrawn and the turn passes.
    /// </summary>
    private IEnumerator GuardStart(BattleEvent battleEvent)
    {
        PlayerData playerData = PlayerData.GetInstance();
        int level = cardStatus.CardLevel;
        string msg;
        float wait;
        cardManager.SetEnableCard(false);
        battleEvent.DisableInput(true);
        if (cardStatus.EffectType == CardStatus.Effect.Slash)
        {
            playerData.AddSkillUpPercentDef(GUARD_RATE_PER_LEVEL * level);
            msg = string.Format(StringData.Get(Str.CUC_FMT_DEFFENCE), playerData.PlayerName, Mathf.RoundToInt(GUARD_RATE_PER_LEVEL * level * 100f));
            SoundManager.GetInstance().PlaySE(SoundManager.SE.Equipping, true);
            wait = battleEvent.StartPlayerGuardAnimation();
        }
        else
        {
            int hp = playerData.PlayerHp;
            playerData.RecoveryHpPercent(HEAL_PERCENT_PER_LEVEL * level);
            msg = string.Format(StringData.Get(Str.CUC_FMT_HEAL), playerData.PlayerName, playerData.PlayerHp - hp);
            SoundManager.GetInstance().PlaySE(SoundManager.SE.HpRecoverry, true);
            wait = battleEvent.StartPlayerHealAnimation();
        }
        PlayerStatus.GetInstance().UpdateStatus();
        battleEvent.SetMessage(msg, true);
        yield return new WaitForSeconds(wait);
        cardManager.ResetCard(CardIndex);
        battleEvent.AddTurn();
    }

    /// <summary>
    /// Attack (physical) or magic times the card power and the heat rate; physical and skill attacks
    /// also get the equipment's attribute bonus against the monster, and a skill its SkillUpRate.
    /// The monster's defence is then taken off, leaving at least 1. Example: attack 30, a Lv2 card,
    /// heat 1.5, no attribute and defence 20 give 90 - 20 = 70.
    /// </summary>
    private int GetDamage(BattleEvent battleEvent, CardStatus.Effect type, int power, Entity_MonsterData.Param data, Entity_SkillData.Param skillData)
    {
        PlayerStatus playerStatus = PlayerStatus.GetInstance();
        float atk = (type == CardStatus.Effect.Spell) ? playerStatus.MagTotal : playerStatus.AtkTotal;
        float rate = power * battleEvent.GetHeatGaugeAttackRate();
        if (type != CardStatus.Effect.Spell)
        {
            rate *= EquipManager.GetInstance().GetAttributePower(data.MonsterAtt, battleEvent.AttackWeaponPlusRate, battleEvent.AttackOtherPlusRate);
        }
        if (skillData != null)
        {
            rate *= skillData.SkillUpRate;
        }
        return Mathf.Max((int)(atk * rate) - data.DefCalced, 1);
    }

    // スキルの追加効果（防御ダウン、足止め）
    private string AddSkillEffect(string msg, Entity_SkillData.Param skillData, Entity_MonsterData.Param data)
    {
        switch (skillData.AddSkillType)
        {
            case Entity_SkillData.Param.PlusSkillType.DefDown:
                data.AddDownDefPercent(skillData.AddSkillTypeRate);
                msg = Lib.AddNewLineText(msg, string.Format(StringData.Get(Str.CARD_SKILL_DEBUFF_FORMAT), data.Name, skillData.AddSkillTypeRate * 100f));
                break;
            case Entity_SkillData.Param.PlusSkillType.TurnStop:
                int turn = data.AddMaxTurn((int)skillData.AddSkillTypeRate);
                msg = Lib.AddNewLineText(msg, string.Format(StringData.Get(Str.CARD_SKILL_STUN_FORMAT), data.Name, turn));
                break;
        }
        return msg;
    }

    // スキルに参加するカード（スキルカードで、スキル無効でないもの）のレベルの合計
    private int GetSkillPower()
    {
        int power = 0;
        for (int cnt = 0; cnt < cardManager.CardMax; cnt++)
        {
            CardStatus status = cardManager.GetCardStatus(cnt);
            if (status.EffectType == CardStatus.Effect.Skill && status.IsSkillDisable == false)
            {
                power += status.CardLevel;
            }
        }
        return power;
    }

    // 装備中の武器の種類（武器なしはMax）
    private Entity_EquipData.Param.Type GetWeaponType()
    {
        EquipItemInfo weapon = EquipManager.GetInstance().GetEquipDataSlotItem(EquipManager.EquipType.Weapon);
        return (weapon != null) ? weapon.EquipData.GetEquipType() : Entity_EquipData.Param.Type.Max;
    }
}
