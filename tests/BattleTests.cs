// The battle's jobs, the growth boost and the rules they rest on, each
// driven through the host's commands: cards are dragged onto the monsters (y = 200 is the monsters'
// line, the hand lies at y = -500), the battle's buttons and the item window are tapped.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests the battle by driving the game through the host's own commands, the way a player would.
/// Each test starts a run and walks into dungeon 1 with InDungeon, or starts the run itself. It
/// then opens a fight with Raise or Fight and works the fight through drags and taps. Between steps
/// it polls with WaitTurn, Typed or WaitFor before reading the game's singletons. The helpers all
/// use the one game field, so it must be assigned before any of them runs. Every poll stops after a
/// fixed count, so a stalled battle makes an assertion fail instead of hanging the run.
/// </summary>
public class BattleTests
{
    /// <summary>
    /// The run under test. InDungeon or the test itself assigns it, and every helper that calls
    /// game.Do needs it set first.
    /// </summary>
    GameRun game;

    /// <summary>
    /// These properties fetch the singletons again at each use, so after game.Restart they return
    /// whatever the game holds then.
    /// </summary>
    static PlayerData Player { get { return PlayerData.GetInstance(); } }
    static BattleEvent Battle { get { return BattleEvent.GetInstance(); } }
    static CardManager Cards { get { return CardManager.GetInstance(); } }
    static List<BattleEvent.MonsterInfo> Monsters { get { return Battle.ListMonsterInfo; } }
    /// <summary>
    /// Reads the battle's message label by its field name; GameRun.FieldOf throws ArgumentException
    /// when no field of that name is found.
    /// </summary>
    static string Message { get { return GameRun.Field<Text>(Battle, "textMessage").text; } }

    // A new game at the entrance of dungeon 1, unlocked by taking the bar's quest at the board's
    // slot (0: the first quest).
    void InDungeon(int seed = 1, int quest = 0)
    {
        // GameRun seeds Random with this value, so one seed always replays the same rolls. The
        // seed-6 tests count on that for their failed escape and their single goblin.
        game = new GameRun(seed);
        game.EnterTown();
        // Each place is tapped and followed by three seconds of game time, so the next screen is
        // up before the next tap.
        foreach (int place in new[] { 3, 3, 0, 1 }) game.Do("tap TownManager.OnClickSelectButton " + place, "wait 3");
        // The quest index goes into the board tap. The accept, its dialogs, the move and the
        // dungeon choice then run in one sequence, ending at the entrance of dungeon 1.
        game.Do("tap QuestWindowController.OnClickButton " + quest, "tap QuestWindowController.OnClickAccept", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 1",
            "tap TownManager.OnClickSelectButton 3", "wait 3", "tap TownManager.OnClickMove", "tap StageSelectWindowController.OnClickDungeon 1", "wait 3",
            "tap DialogOk.OnClickButtonOk", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 1");
    }

    // Raises a fight on the floor's data through the game's own entry, as the dungeon's events do,
    // and waits for the player's turn.
    void Fight(BattleEvent.EnemyType type = BattleEvent.EnemyType.Normal, int floor = 0, bool isFirstStrike = false)
    {
        Raise(type, floor, isFirstStrike);
        WaitTurn();
    }

    static void Raise(BattleEvent.EnemyType type, int floor, bool isFirstStrike = false)
    {
        // GetData(1, floor) takes the floor's event data from dungeon 1. The boss tests pass floor
        // 1 together with EnemyType.Boss.
        Engine.Frame(() => Battle.BattleEventRaise(DungeonEvent.GetInstance().GetData(1, floor), type, isFirstStrike));
    }

    static bool IsPlayerTurn()
    {
        // The turn counts as the player's when any hand card accepts input. Under paralysis only
        // some cards do (slot 0 off, slot 1 on in the poison test), and one card is enough.
        return Enumerable.Range(0, Cards.CardMax).Any(i => Cards.GetCardStatus(i).GetComponent<CardUseCheck>().enabled);
    }

    // Runs until the cards take input again (and the turn's message is typed) or the fight is over.
    void WaitTurn()
    {
        // Waits at most 60 x 0.5 = 30 seconds of game time and stops as soon as the battle ends.
        // If the turn never comes, it returns without a word and leaves the failure to the
        // caller's assertions.
        for (int i = 0; i < 60 && Battle.IsInBattle; i++)
        {
            game.Do("wait 0.5");
            if (IsPlayerTurn())
            {
                // Waits for the turn's message to finish typing, so assertions made right after
                // see the whole text.
                Typed();
                return;
            }
        }
    }

    // Drags the hand's card onto the monster (or to the hand's slot x, y = -500).
    void Drag(int card, float x, float y = 200)
    {
        // For example, Drag(0, -216, -500) sends "drag CardUseCheck#0 -216 -500".
        game.Do(string.Format("drag CardUseCheck#{0} {1} {2}", card, x, y));
    }

    // Waits until the battle's message is typed out, and returns it.
    string Typed()
    {
        string typed = null;
        // typed starts as null, so the first round always runs. The loop ends when two reads taken
        // 0.2 seconds apart agree, meaning the text has stopped growing, or after 40 rounds (8
        // seconds).
        for (int i = 0; i < 40 && Message != typed; i++)
        {
            typed = Message;
            game.Do("wait 0.2");
        }
        return Message;
    }

    // Waits until the battle's message holds the text, and returns it as typed out, before a next
    // message replaces it.
    string WaitFor(string text)
    {
        // First waits up to 300 x 0.03 = 9 seconds for the text to appear anywhere in the message.
        for (int i = 0; i < 300 && !Message.Contains(text); i++) game.Do("wait 0.03");
        string typed = Message;
        // Then follows the message while it still starts with the last text read, meaning the same
        // message is still typing. It stops when two reads agree. If a new message replaces the
        // old one, StartsWith fails and the old message's last reading is returned. For example,
        // "CUC_AVOID_ATT" grows to "CUC_AVOID_ATTACK Goblin", and that full text is returned.
        for (int i = 0; i < 100 && Message.StartsWith(typed); i++)
        {
            typed = Message;
            game.Do("wait 0.1");
            if (Message == typed) break;
        }
        return typed;
    }

    // Picks the bag's item in the item window (the bottom bar's item button) and uses it.
    string UseItem(int slot)
    {
        // Returns the output of the closing "show", so callers can find the item window's reply,
        // such as IWC_NO_EFFECT, in it.
        return game.Do("tap TownManager.OnClickItem", "tap ItemSelect#" + slot + ".OnClickImage", "tap ItemWindowController.OnClickUse", "show");
    }

    void Attack(int monster, int card = 0)
    {
        // Aims at the x of the monster's image, with y at the default 200 of the monsters' line.
        Drag(card, Monsters[monster].image.transform.position.x);
    }

    // Deals the hand's cards by id (11-15 physical, 16-20 magic, 21-25 skill, each Lv1-5).
    static void Hand(params int[] ids)
    {
        // Writes the ids into slots 0 to n-1; any slot past the ids keeps its card.
        for (int i = 0; i < ids.Length; i++) Cards.SetCardData(i, ids[i]);
    }

    static int[] HandIds()
    {
        return Enumerable.Range(0, Cards.CardMax).Select(i => Cards.GetCardStatus(i).CardID).ToArray();
    }

    // Attacks the first monster still standing until none is left.
    void KillAll()
    {
        // At most 40 attacks. The loop ends as soon as the battle is over or the cards stop taking
        // input.
        for (int i = 0; i < 40 && Battle.IsInBattle && IsPlayerTurn(); i++)
        {
            Attack(Monsters.FindIndex(m => !m.data.IsDead()));
            WaitTurn();
        }
    }

    // Battle: attacking, the win and its pay
    [Fact]
    public void CardsOnTheMonstersWinGoldExpALevelAndTheQuestKill()
    {
        InDungeon(1, 2);
        Assert.True(QuestManager.GetInstance().IsWorkingQuest(4));
        Fight();
        Assert.Equal(new[] { "Slime", "Goblin" }, Monsters.Select(m => m.data.Name));
        Assert.Contains("textMonster1: <color=#FFEB04FF>○○○○</color>", game.Show());
        KillAll();
        game.Do("wait 1");
        Assert.Equal("BE_FMT_WIN Goblin 30 30", Message);
        // 130 coins: the 100 held before the fight plus the 30 won. The growth-boost test gets 160
        // on the same base.
        Assert.Equal((130, 30), (Player.CoinCount, Player.PlayerExp));
        game.Do("wait 3");
        Assert.Equal("BE_FMT_LEVEL_UP PC01_NAME 2", Message);
        Assert.Contains("textMessage: QUEST_CLEAR_EXIST", game.Do("wait 2", "show"));
        // The quest's kill count has risen by one after the fight.
        Assert.Equal(1, QuestData.GetInstance().GetItemData(4).CountKeyAmount);
        Assert.Contains("textMessage: TE_FMT_GET_ITEM Stone", game.Do("tap DialogOk.OnClickButtonOk", "wait 2", "show"));
        Assert.Equal(1, MaterialManager.GetInstance().GetCount(1));
        string screen = game.Do("wait 3", "show");
        Assert.Contains("textButton1: DM_SELECT_GO", screen);
        Assert.DoesNotContain("panelMonster", screen);
    }

    [Fact]
    public void AMissedCardLeavesTheMonsterWholeAndStillEndsTheTurn()
    {
        InDungeon();
        Fight();
        Attack(1);
        // The prefix "CUC_A" matches both the dodge and the hit messages, so the test sees which
        // one came. Seed 1 gives the dodge.
        Assert.Equal("CUC_AVOID_ATTACK Goblin", WaitFor("CUC_A"));
        Assert.Equal("BE_MISS", GameRun.Field<Text>(Battle, "textMonsterMiss2").text);
        WaitTurn();
        Assert.Equal(20, Monsters[1].data.MonsterHp);
        Assert.Equal(new[] { 1, 1 }, Monsters.Select(m => m.data.TurnCount));
        // A missed card adds nothing to the heat gauge.
        Assert.Equal(0, GameRun.Field<int>(HeatGaugeManager.GetInstance(), "countGauge"));
    }

    [Fact]
    public void AFirstStrikeGivesEveryMonsterItsTurnBeforeThePlayer()
    {
        InDungeon();
        // The third argument asks for a first strike, so the monsters act before the player's
        // first turn.
        Raise(BattleEvent.EnemyType.Normal, 0, true);
        Assert.Equal("BE_FMT_MONSTER_FIRST_ATTACK Goblin", WaitFor("FIRST"));
        Assert.All(Monsters, m => Assert.True(m.data.IsMyTurn()));
        WaitTurn();
        // After acting, each monster's turn counter is back at 0.
        Assert.Equal(new[] { 0, 0 }, Monsters.Select(m => m.data.TurnCount));
        Assert.Equal((99, true), (Player.PlayerHp, Player.IsPoison));   // the goblin's blow does at least 1, the slime poisons
    }

    [Fact]
    public void ABossFightOpensWithItsScenarioRefusesEscapeAndItsWinClearsTheDungeon()
    {
        InDungeon();
        Raise(BattleEvent.EnemyType.Boss, 1);
        string screen = game.Do("wait 1", "show");
        Assert.Contains("textMessage: MON502_START", screen);
        // The boss's scenario text shows before the monster panel.
        Assert.DoesNotContain("panelMonster", screen);
        // Choosing selection 0 moves from the scenario into the fight.
        game.Do("tap DungeonScenarioManager.OnClickSelection 0");
        WaitTurn();
        Assert.Equal("Guardian", Monsters.Single().data.Name);
        game.Do("tap BattleEvent.OnClickBottom");
        Assert.Equal("BE_CANNOT_ESCAPE_BATTLE", WaitFor("ESCAPE"));
        Assert.True(Battle.IsInBattle && IsPlayerTurn());
        // Five Lv5 physical cards, so the boss falls within KillAll's 40 attacks.
        Hand(15, 15, 15, 15, 15);
        KillAll();
        Assert.Equal("BE_FMT_WIN Guardian 100 100", WaitFor("WIN"));
        Assert.True(DungeonManager.GetInstance().IsCleared(1));
    }

    [Fact]
    public void MergingLevelsUpTwoLikeCardsOrMakesASkillCardAndPassesTheTurn()
    {
        InDungeon();
        Fight();
        Hand(11, 11, 16, 12, 17);
        // Hand slots lie 216 apart from x = -432 (slot 0 to slot 4). Dropping card 0 at -216 puts
        // it on slot 1, and the two 11s make a 12 there.
        Drag(0, -216, -500);
        Assert.Equal("CUC_LEVELUP_CARD", WaitFor("CUC_LEVELUP"));
        Assert.Equal(12, Cards.GetCardStatus(1).CardID);
        WaitTurn();
        Assert.Equal(1, Monsters[0].data.TurnCount);
        Hand(11, 11, 16, 12, 17);
        // Card 4 (17, magic Lv2) dropped at x = 216 lands on slot 3 (12, physical Lv2), and the
        // pair becomes the skill card 22.
        Drag(4, 216, -500);
        Assert.Equal("CUC_CHANGE_SKILL_CARD", WaitFor("SKILL"));
        Assert.Equal(22, Cards.GetCardStatus(3).CardID);
    }

    [Fact]
    public void CardsOfTheTopLevelOrOfOtherLevelsDoNotMerge()
    {
        InDungeon();
        Fight();
        Hand(15, 15, 11, 17, 12);
        // Two Lv5 cards: the top level does not merge.
        Drag(0, -216, -500);
        // Card 2 (11, Lv1) dropped on slot 3 (17, Lv2): the levels differ, so the cards do not
        // merge.
        Drag(2, 216, -500);
        game.Do("wait 2");
        Assert.Equal(new[] { 15, 15, 11, 17, 12 }, HandIds());
        Assert.True(IsPlayerTurn());
        // No merge happened, so the turn has not passed: the monster's counter is still 0.
        Assert.Equal(0, Monsters[0].data.TurnCount);
    }

    [Fact]
    public void ASkillCardStrikesWithTheLevelsOfEverySkillCardAndUsesThemUp()
    {
        InDungeon();
        Fight();
        Hand(21, 11, 22, 16, 21);
        Attack(1);
        Assert.Equal("CARD_SKILL_FORMAT Bare Hands Skill Goblin 37", WaitFor("CARD_"));   // 10 x (1 + 2 + 1) - 3
        WaitTurn();
        int[] hand = HandIds();
        Assert.Equal((11, 16), (hand[1], hand[3]));
        Assert.DoesNotContain(hand, id => id > 20);
        Assert.Equal(1, Monsters[0].data.TurnCount);
    }

    [Fact]
    public void ShufflingDealsANewHandAndCostsATurn()
    {
        InDungeon();
        Fight();
        Hand(11, 11, 11, 11, 11);
        // The top button shuffles during the player's turn.
        game.Do("tap BattleEvent.OnClickTop");
        WaitTurn();
        Assert.NotEqual(new[] { 11, 11, 11, 11, 11 }, HandIds());
        // Both monsters' counters moved, so the shuffle cost a turn.
        Assert.Equal(new[] { 1, 1 }, Monsters.Select(m => m.data.TurnCount));
    }

    [Fact]
    public void AFailedEscapeGivesTheMonstersTheirTurnAtOnceAndALaterOneSucceeds()
    {
        InDungeon(6);
        Fight();
        game.Do("tap BattleEvent.OnClickBottom");
        Assert.Equal("BE_ESCAPE_FAILED", WaitFor("BE_ESCAPE_"));
        Assert.StartsWith("BE_FMT_", WaitFor("Goblin"));   // the goblin's turn comes at once
        WaitTurn();
        // The goblin acted right after the failed escape, so its counter is back at 0.
        Assert.Equal(0, Monsters.Single().data.TurnCount);
        game.Do("tap BattleEvent.OnClickBottom");
        Assert.Equal("BE_ESCAPE_SUCCESS", WaitFor("BE_ESCAPE_S"));
        Assert.Contains("textButton1: DM_SELECT_GO", game.Do("wait 2", "show"));
        Assert.False(Battle.IsInBattle);
    }

    [Fact]
    public void HeatModeNeedsAnOverflowedBarThenHitsHalfAgainHarderUntilTheBarIsSpent()
    {
        InDungeon(6);
        Fight();
        Monsters.Single().data.MonsterHp = Monsters.Single().data.HpMax = 999;   // a goblin that outlasts the lesson
        HeatGaugeManager heat = HeatGaugeManager.GetInstance();
        Image bar = GameRun.Field<Image>(heat, "imageHeatBar");
        game.Do("tap HeatGaugeManager.OnClickHeatButton");
        Assert.False(heat.IsHeatMode);
        // Lv2 cards hit for 10 x 2 - 3 = 17 and put 2 on the bar of 10: the sixth hit overflows it.
        for (int hits = 0; hits < 6; )
        {
            Hand(12, 12, 12, 12, 12);
            Attack(0);
            // Only hits of 17 are counted; a miss repeats the round.
            if (WaitFor("CUC_A") == "CUC_ATTACK_DAMAGE Goblin 17") hits++;
            WaitTurn();
        }
        // Six hits of 2 put 12 on the bar of 10, which leaves 2 over: a fill of 0.2.
        Assert.Equal(0.2f, bar.fillAmount, 3);
        game.Do("tap HeatGaugeManager.OnClickHeatButton");
        Assert.True(heat.IsHeatMode);
        Assert.Equal("CUC_FMT_HEAT_START 1.5", WaitFor("HEAT"));
        // The two left on the bar last two turns: the first card misses, the second hits for half again.
        int hp = Monsters[0].data.MonsterHp;
        Hand(12, 12, 12, 12, 12);
        Attack(0);
        WaitTurn();
        Assert.True(heat.IsHeatMode);
        // Uses card 1, because the miss above has already passed the turn.
        Attack(0, 1);
        Assert.Equal("CUC_HEAT_END", WaitFor("CUC_HEAT_END"));
        Assert.Equal(hp - 27, Monsters[0].data.MonsterHp);   // 10 x 2 x 1.5 - 3
        Assert.False(heat.IsHeatMode);
        Assert.Equal(0f, bar.fillAmount);
    }

    [Fact]
    public void HeatModeEndsWithItsBattle()
    {
        InDungeon();
        Fight();
        HeatGaugeManager heat = HeatGaugeManager.GetInstance();
        // 99 fills the gauge more than enough to start heat mode at once.
        heat.AddGauge(99);
        game.Do("tap HeatGaugeManager.OnClickHeatButton");
        Assert.True(heat.IsHeatMode);
        // Monsters at 1 HP fall to a single blow each, so the first fight ends quickly.
        Monsters.ForEach(m => m.data.MonsterHp = 1);
        KillAll();
        // A new fight begins, and heat mode has not carried over into it.
        Fight();
        Assert.False(heat.IsHeatMode);
    }

    [Fact]
    public void MonstersPoisonAndParalyseAndThePoisonBitesFromTheNextTurn()
    {
        InDungeon();
        Hand(21, 11, 16, 11, 11);
        Raise(BattleEvent.EnemyType.Normal, 0, true);
        Engine.Frame(() => { Monsters[0].data.ActRate06 = 100; Monsters[1].data.ActRate05 = 100; });   // the slime paralyses, the goblin poisons
        WaitTurn();
        Assert.True(Player.IsPoison && Player.IsParalysis);
        Assert.Equal(100, Player.PlayerHp);
        Assert.False(Cards.GetCardStatus(0).GetComponent<CardUseCheck>().enabled);
        Assert.True(Cards.GetCardStatus(1).GetComponent<CardUseCheck>().enabled);
        // Paralysis also turns off the shuffle button and shows the blocking panel.
        Assert.False(GameRun.Field<Button>(Battle, "buttonTop").interactable);
        Assert.True(GameRun.Field<GameObject>(Battle, "panelParalysisDisable").activeSelf);
        Attack(0, 1);
        WaitTurn();
        Assert.Contains("BE_FMT_BAD_STATUS_DAMAGE PC01_NAME BE_STATUS_POISON 5", Message);
        Assert.Equal(95, Player.PlayerHp);
    }

    // A death by poison at the start of the player's turn is saved like any other.
    [Fact]
    public void ADeathByPoisonAtTheTurnsStartIsKeptAfterAQuit()
    {
        InDungeon();
        Raise(BattleEvent.EnemyType.Normal, 0, true);
        Engine.Frame(() => Monsters.ForEach(m => m.data.ActRate05 = 100));
        WaitTurn();
        // Damage brings HP down far enough that the poison's bite at the next turn start ends the
        // game.
        Player.AddDamage(95);
        // The shuffle passes the turn, and the poison then kills the player at the start of the
        // next turn.
        Assert.Contains("gameOverWindow/textTitle: GOW_TITLE", game.Do("tap BattleEvent.OnClickTop", "wait 8", "show"));
        // Restart keeps the same save folder, so the game over must come back from the save.
        game.Restart();
        game.EnterTown();
        Assert.Contains("gameOverWindow/textTitle: GOW_TITLE", game.Do("wait 3", "show"));
    }

    // The battle tutorial (dungeon 17), offered at the training ground: every phase runs in turn
    [Fact]
    public void TheBattleTutorialRunsEveryLessonAndEndsAtTheTrainingGround()
    {
        // Uses the default seed, 1.
        game = new GameRun();
        game.EnterTown();
        foreach (int place in new[] { 3, 3, 1 }) game.Do("tap TownManager.OnClickSelectButton " + place, "wait 3");
        Assert.Contains("textSelect2: TOWN_TRAINING_SELECT_2", game.Show());
        TutorialController tutorial = TutorialController.GetInstance();
        // Logged captures console output; each phase change writes a line that contains "Phase:".
        string log = GameRun.Logged(() =>
        {
            game.Do("tap TownManager.OnClickSelectButton 1", "wait 4");
            Assert.Equal("Dummy", Monsters.Single().data.Name);
            Assert.Equal("TUTORIAL_003", Message);   // not the spawn message begun just before
            for (int i = 0; i < 40 && tutorial.phase != TutorialController.Phase.Completed; i++)
            {
                switch (tutorial.phase)
                {
                    case TutorialController.Phase.EquipItem:
                        game.Do("tap TownManager.OnClickEquip", "wait 1", "tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip");
                        break;
                    case TutorialController.Phase.UseDeffenceCard:
                    case TutorialController.Phase.UseHealCard:
                        Drag(2, 0);   // no attack in these lessons: the card is used on the player
                        game.Do("wait 3");
                        Drag(2, 0, -150);
                        break;
                    case TutorialController.Phase.LevelUpCard:
                        Drag(1, 0);   // no attack in this lesson
                        game.Do("wait 3");
                        Assert.Equal(TutorialController.Phase.LevelUpCard, tutorial.phase);
                        Drag(1, 216, -500);
                        break;
                    case TutorialController.Phase.LevelUpCard2:
                        Drag(2, 216, -500);
                        break;
                    case TutorialController.Phase.UseSkillCard:
                        Drag(3, 0);
                        break;
                    case TutorialController.Phase.HeatGaugeDesc3:
                        game.Do("tap HeatGaugeManager.OnClickHeatButton");
                        break;
                    default:
                        if (IsPlayerTurn()) Drag(2, 0);
                        else game.Do("tap BattleEvent.OnClickTop");
                        break;
                }
                game.Do("wait 4");
            }
        });
        TutorialController.Phase[] phases = (TutorialController.Phase[])Enum.GetValues(typeof(TutorialController.Phase));
        // Every phase after the enum's first must be logged once, in the enum's order.
        Assert.Equal(phases.Skip(1).Select(p => "Phase:" + p), log.Split('\n').Where(l => l.Contains("Phase:")).Select(l => l.Substring(l.IndexOf("Phase:"))));
        Assert.True(tutorial.IsPassed);
        Assert.False(Battle.IsInBattle);
        Assert.Contains("textSelect2: TOWN_TRAINING_SELECT_2", game.Show());
    }

    // Battle: a card lifted off the hand without a target is used on the player
    [Fact]
    public void APhysicalCardLiftedOffTheHandGuardsAndAMagicCardHeals()
    {
        InDungeon();
        Fight();
        Hand(12, 17, 11, 11, 11);
        // Card 0 dropped at y = -150, off the hand and away from any monster, is used on the
        // player.
        Drag(0, -432, -150);
        Assert.Equal("CUC_FMT_DEFFENCE " + Player.PlayerName + " 20", WaitFor("CUC_FMT_DEFFENCE"));
        Assert.True(Player.SkillUpPercentDef > 0f);
        WaitTurn();
        Player.AddDamage(50);
        int hp = Player.PlayerHp;
        // Card 1, the Lv2 magic card, heals 20 on top of the HP left after the 50 damage.
        Drag(1, -216, -150);
        Assert.Equal("CUC_FMT_HEAL " + Player.PlayerName + " 20", WaitFor("CUC_FMT_HEAL"));
        Assert.Equal(hp + 20, Player.PlayerHp);
    }

    // The growth boost bought doubles a won fight's pay
    [Fact]
    public void GrowthBoostDoublesAWonFightsGoldAndExp()
    {
        InDungeon();
        // The boost is set before the fight begins, so this fight's pay is doubled.
        Player.IsGrowthBoost = true;
        Fight();
        KillAll();
        game.Do("wait 1");
        Assert.Equal("BE_FMT_WIN Goblin 60 60", Message);
        Assert.Equal((160, 60), (Player.CoinCount, Player.PlayerExp));
    }

    // A monster that runs away is no kill for a kill-count quest
    [Fact]
    public void AMonsterThatFleesIsNoQuestKill()
    {
        InDungeon(1, 2);
        Fight();
        Monsters[0].data.ActRate01 = 100;   // the slime runs at its turn
        for (int i = 0; i < 8 && Monsters.Count == 2; i++)
        {
            game.Do("tap BattleEvent.OnClickTop");
            WaitTurn();
        }
        Assert.Equal("Goblin", Monsters.Single().data.Name);
        KillAll();
        string screen = game.Do("wait 6", "show");
        Assert.Equal(0, QuestData.GetInstance().GetItemData(4).CountKeyAmount);
        Assert.DoesNotContain("QUEST_CLEAR_EXIST", screen);
        // 120 is less than the 130 of a full win, because the fled slime pays nothing.
        Assert.Equal(120, Player.CoinCount);
    }

    // Items in battle, and the weakness boost is decided for each monster
    [Fact]
    public void ABombHitsEveryMonsterAndOnlyTheWeakOneHarder()
    {
        InDungeon();
        ItemManager.GetInstance().AddItem(3);
        Fight();
        Monsters[0].data.MonsterAtt = (int)Entity_MonsterData.Param.AttrType.Fire;   // only the slime is weak to the fire bomb
        // The item window's slot 0 holds the single item added.
        UseItem(0);
        Assert.Equal("BE_FMT_SKILL_DAMAGE_FIRE Slime 37", WaitFor("FIRE Slime"));     // 30 x 1.3 - 2
        Assert.Equal("BE_FMT_SKILL_DAMAGE_FIRE Goblin 27", WaitFor("FIRE Goblin"));   // 30 - 3
        Assert.Empty(ItemManager.GetInstance().ListItem);
    }

    [Fact]
    public void AFlashBallHoldsTheMonstersThreeTurnsButNotTwice()
    {
        InDungeon();
        ItemManager.GetInstance().AddItem(5);
        ItemManager.GetInstance().AddItem(5);
        Fight();
        UseItem(0);
        Assert.Equal("BE_FMT_ADD_ENEMY_TURN  3", WaitFor("BE_FMT_ADD"));
        WaitTurn();
        // The flash ball adds 3 to each monster's MaxTurn.
        Assert.Equal(new[] { 7, 6 }, Monsters.Select(m => m.data.MaxTurn));
        Assert.Contains("textMonster1: <color=#FFEB04FF>●○○○</color><color=#FF0000FF>○○○</color>", game.Show());
        Assert.Contains("textMessage1: IWC_NO_EFFECT", UseItem(0));
        Assert.Single(ItemManager.GetInstance().ListItem);
    }

    [Fact]
    public void ASmokeBallEndsANormalFightButNotABossFight()
    {
        InDungeon();
        ItemManager.GetInstance().AddItem(4);
        ItemManager.GetInstance().AddItem(4);
        Fight();
        UseItem(0);
        Assert.Equal("BE_ESCAPE_SUCCESS", WaitFor("BE_ESCAPE"));
        Assert.Contains("textButton1: DM_SELECT_GO", game.Do("wait 2", "show"));
        Assert.False(Battle.IsInBattle);

        // The second smoke ball is kept for a boss fight on floor 1.
        Raise(BattleEvent.EnemyType.Boss, 1);
        game.Do("wait 1", "tap DungeonScenarioManager.OnClickSelection 0");
        WaitTurn();
        UseItem(0);
        Assert.Equal("BE_ESCAPE_FAILED", WaitFor("BE_ESCAPE"));
        Assert.True(Battle.IsInBattle);
        // Both smoke balls are gone, including the one whose escape failed.
        Assert.Empty(ItemManager.GetInstance().ListItem);
    }

    [Fact]
    public void ASealCharmHalvesTheLastBossOnce()
    {
        game = new GameRun();
        game.EnterTown();
        ItemManager.GetInstance().AddItem(6);
        ItemManager.GetInstance().AddItem(6);
        // Dungeon 13 is the last one: its one floor ends in the last boss's room, entered from the
        // area in front of it.
        DungeonAreaManager.GetInstance().Generate(13);
        // The start area is the one behind the boss room, that is, the area the room is entered
        // from.
        int front = DungeonAreaManager.GetInstance().ListDungeonArea.Single(a => a.Event == DungeonArea.TypeEvent.Boss).BackArea.Index;
        // Enters dungeon 13 straight from the town, starting at that area.
        Engine.Frame(() => game.Find<TownManager>().SwitchTownToDungeon(DungeonData.GetInstance().GetData(13), front));
        game.Do("wait 3", "tap DialogOk.OnClickButtonOk", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 1",
            "tap DungeonController.OnClickSelection 0", "wait 3", "tap DungeonController.OnClickSelection 0", "wait 3");
        WaitTurn();
        Assert.True(Battle.IsBossBattle());
        UseItem(0);
        WaitTurn();
        Entity_MonsterData.Param boss = Monsters[0].data;
        Assert.Equal((10, 2, 6, 5), (boss.MonsterAtk, boss.MonsterDef, boss.MonsterMag, boss.MonsterAgi));   // 20, 5, 12, 10 halved
        // A second charm on the same boss has no effect and stays in the bag.
        Assert.Contains("textMessage1: IWC_NO_EFFECT", UseItem(0));
        Assert.Single(ItemManager.GetInstance().ListItem);
    }
}
