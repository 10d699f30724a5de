// The dungeon's jobs, the review prompt after a boss and the rules they rest on, driven through the
// host's commands as a player would tap them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DungeonTests
{
    /// <summary>
    /// Each test builds its own run; the accessors below look the singletons and scene objects up
    /// afresh on every use.
    /// </summary>
    GameRun game;

    static PlayerData Player { get { return PlayerData.GetInstance(); } }
    static DungeonController Dungeon { get { return GameObject.Find("DungeonController").GetComponent<DungeonController>(); } }
    static DungeonArea Here { get { return Dungeon.CurrentDungeonArea; } }
    static RandomEvent Events { get { return RandomEvent.GetInstance(); } }
    static BattleEvent Battle { get { return BattleEvent.GetInstance(); } }
    static TreasureEvent Chest { get { return Dungeon.GetComponent<TreasureEvent>(); } }

    // A new game, dungeon 1 unlocked, entered from the Street's stage select (first-time popups closed).
    void Enter(int seed = 1, string mode = "OnClickStoyMode")
    {
        // The seed fixes the dungeon layout and the rolls, so tests that walk to a given area
        // depend on it.
        game = new GameRun(seed);
        game.EnterTown(mode);
        DungeonManager.GetInstance().AddDungeon(1);
        // Selection 3 in town leads to the Street, where the move button opens stage select.
        game.Do("tap TownManager.OnClickSelectButton 3", "wait 3");
        EnterAgain();
        // The two OK taps close the two marker tutorial popups shown on the first entry.
        game.Do("tap DialogOk.OnClickButtonOk", "tap DialogOk.OnClickButtonOk", "wait 1");
    }

    void EnterAgain() { game.Do("tap TownManager.OnClickMove", "tap StageSelectWindowController.OnClickDungeon 1", "wait 3"); }

    /// <summary>
    /// Every tap is followed by a wait so that fades and coroutines finish before the screen is
    /// read.
    /// </summary>
    string Tap(string target, float wait = 1) { return game.Do("tap " + target, "wait " + wait, "show"); }
    string Choose(int button, float wait = 1) { return Tap("DungeonController.OnClickSelection " + button, wait); }

    // Starts a random event where the player stands, as a corridor's roll would.
    string Event(RandomEvent.Type type)
    {
        // Skips the corridor roll: the event starts at once on the current area.
        Events.InitEvent(type, Dungeon);
        return game.Do("wait 1", "show");
    }

    // Sets a serialized value (odds, waits), as the scene's inspector would.
    static void Set(object target, string field, object value) { GameRun.FieldOf(target, field).SetValue(target, value); }

    // No random events in the corridors (the floor's odds come back at the next stairs).
    static void Quiet()
    {
        // Zeroes all nine corridor odds, so a step rolls nothing. The stairs restore the floor's
        // odds, which is why WalkTo calls this again after every step.
        foreach (string e in new[] { "Monster", "Merchant", "Heal", "PowerUp", "Shining", "DevilStatue", "GodStatue", "Treasure", "Chase" }) Set(Events, "percent" + e, 0);
    }

    // Walks the shortest way to the nearest area that matches: button 0 goes forward, left, down or
    // in, 1 right, 2 back; stairs are confirmed.
    void WalkTo(Func<DungeonArea, bool> goal)
    {
        // Breadth-first search. The map records each area's predecessor and also serves as the
        // visited set; the start maps to null, which ends the path rebuild. If no area matches,
        // the queue runs dry and Dequeue throws.
        var from = new Dictionary<DungeonArea, DungeonArea> { { Here, null } };
        var queue = new Queue<DungeonArea>(new[] { Here });
        DungeonArea end = queue.Peek();
        while (!goal(end = queue.Dequeue()))
        {
            foreach (DungeonArea n in new[] { end.ForwardArea, end.RightArea, end.BackArea })
            {
                if (n != null && !from.ContainsKey(n)) { from[n] = end; queue.Enqueue(n); }
            }
        }
        var path = new List<DungeonArea>();
        // Rebuilds the path from the goal back to the start; the start itself is not part of it.
        for (DungeonArea a = end; from[a] != null; a = from[a]) path.Insert(0, a);
        foreach (DungeonArea next in path)
        {
            DungeonArea here = Here;
            // The back link is tested first, so an area that is both back and right is reached
            // with button 2.
            int button = next == here.BackArea ? 2 : next == here.RightArea ? 1 : 0;
            Quiet();
            game.Do("tap DungeonController.OnClickSelection " + button, "wait 0.2");
            // Stairs ask before moving: going forward from a Down area leads down, and going back
            // onto a Down area leads up from the floor below.
            if (button == 0 && here.Area == DungeonArea.TypeArea.Down || button == 2 && next.Area == DungeonArea.TypeArea.Down) game.Do("tap DialogYesNo.OnClickButtonYes");
            Quiet();
            game.Do("wait 2");
        }
        // Fails if a tap led anywhere other than the planned area.
        Assert.Same(end, Here);
    }

    static string Clock() { return Player.GetHour().ToString("00") + ":" + Player.GetMinute().ToString("00"); }
    /// <summary>
    /// Read from a private field; it counts steps and is not shown on screen.
    /// </summary>
    static int Tired() { return GameRun.Field<int>(Player, "tired"); }
    static string MarkerIcon() { return GameRun.Field<Image>(Dungeon, "imageMarker").sprite.name; }
    static string Monsters() { return string.Join(",", Battle.ListMonsterInfo.Select(m => m.data.MonsterName)); }

    // Lifts out of the hand the first card the current event lets the player use.
    CardStatus UseFirstEnabledCard()
    {
        CardManager cards = CardManager.GetInstance();
        // Throws if the current event enables no card.
        int i = Enumerable.Range(0, cards.CardMax).First(k => cards.GetCardStatus(k).GetComponent<CardUseCheck>().enabled);
        game.Do("drag CardUseCheck#" + i + " 0 -150");
        return cards.GetCardStatus(i);
    }

    // Stage select and entering
    [Fact]
    public void StageSelectEntersDungeonOneSavesItsLayoutAndShowsTheMarkerPopupsOnce()
    {
        game = new GameRun();
        game.EnterTown();
        DungeonManager.GetInstance().AddDungeon(1);
        game.Do("tap TownManager.OnClickSelectButton 3", "wait 3");
        string screen = Tap("TownManager.OnClickMove");
        // The stage list shows only the unlocked dungeon, in the first slot.
        Assert.Contains("button0/TextName: Dungeon 1", screen);
        Assert.Contains("button0/TextLevel: QWC_QUEST_LV 1", screen);
        screen = Tap("StageSelectWindowController.OnClickDungeon 1", 3);
        foreach (string s in new[] { "textDungeonName: Dungeon 1 B1F", "textMessage: DM_DESC_A", "DialogOk(Clone)/textMessage: DM_DIALOG_MARKER_TUTORIAL1" }) Assert.Contains(s, screen);
        // Entering sets the clock to 07:00 regardless of when the player left town.
        Assert.Equal("07:00", Clock());
        Assert.Contains("DialogOk(Clone)/textMessage: DM_DIALOG_MARKER_TUTORIAL2", Tap("DialogOk.OnClickButtonOk"));
        Assert.NotNull(GameObject.Find("MarkerButtonDummy(Clone)"));
        Assert.DoesNotContain("DialogOk", Tap("DialogOk.OnClickButtonOk"));
        Assert.Null(GameObject.Find("MarkerButtonDummy(Clone)"));

        List<DungeonArea> areas = DungeonAreaManager.GetInstance().ListDungeonArea;
        Assert.Contains(areas, a => a.Floor == 0 && a.Area == DungeonArea.TypeArea.Down);
        Assert.Contains(areas, a => a.Floor == 1 && a.Event == DungeonArea.TypeEvent.Boss);
        string layout = string.Join("|", areas.Select(a => a.SaveData));
        // The layout is saved under the mode prefix and the two-digit dungeon number; re-entry
        // reloads it from there.
        Assert.Equal(layout, PreviewLabs.PlayerPrefs.GetString("Story.DungeonAreaManager.listArea.01"));
        Assert.True(Player.IsInDungeon);

        // Back to town from the entrance and in again: the same layout, no popups.
        game.Do("tap DungeonController.OnClickSelection 2", "wait 0.5", "tap DialogYesNo.OnClickButtonYes", "wait 3");
        EnterAgain();
        Assert.DoesNotContain("DialogOk", game.Show());
        Assert.Equal(layout, string.Join("|", DungeonAreaManager.GetInstance().ListDungeonArea.Select(a => a.SaveData)));
    }

    // Exploring
    [Fact]
    public void WalkingTiresWithoutTimePassingAndTheEntranceAsksBeforeReturningToTown()
    {
        Enter();
        Quiet();
        Assert.Contains("textMessage: Nothing here.", Choose(0, 3));
        // One step adds one point of tiredness and moves the clock by nothing.
        Assert.Equal((1, "07:00"), (Tired(), Clock()));
        Assert.Contains("textMessage: DM_DESC_A", Choose(2, 3));
        Assert.Contains("textMessage: DM_DIALOG_RETURN", Choose(2));
        Assert.Contains("textButton1: DM_SELECT_GO", Tap("DialogYesNo.OnClickButtonNo"));
        Quiet();
        Choose(0, 3);
        // Index 1 is the area one step in from the entrance.
        Assert.Equal(1, Here.Index);    // "no" gives the buttons back
        // The first back returns to the entrance and the second asks to leave.
        game.Do("tap DungeonController.OnClickSelection 2", "wait 3", "tap DungeonController.OnClickSelection 2", "wait 1");
        string screen = Tap("DialogYesNo.OnClickButtonYes", 3);
        Assert.Contains("textMessage: TOWN_PLACE_STREET", screen);
        // Leaving the dungeon puts the clock at 19:00.
        Assert.Contains("textTime: 19:00", screen);
        Assert.False(Player.IsInDungeon);
    }

    [Fact]
    public void StairsLeadDownToB2FWithItsOddsAndUpAgainAfterAsking()
    {
        Enter();
        WalkTo(a => a.Area == DungeonArea.TypeArea.Down);
        Assert.Contains("textMessage: DM_DIALOG_DOWN", Choose(0));
        string screen = Tap("DialogYesNo.OnClickButtonYes", 3);
        Assert.Contains("textDungeonName: Dungeon 1 B2F", screen);
        Assert.Equal((1, DungeonArea.TypeArea.Start), (Here.Floor, Here.Area));
        // Read before Quiet, so this is the odds that B2F itself sets.
        Assert.Equal(20, GameRun.Field<int>(Events, "percentMonster"));
        Quiet();
        Assert.Contains("textMessage: DM_DIALOG_UP", Choose(2));
        Assert.Contains("textDungeonName: Dungeon 1 B1F", Tap("DialogYesNo.OnClickButtonYes", 3));
        Assert.Equal(DungeonArea.TypeArea.Down, Here.Area);
    }

    [Fact]
    public void TheSpringHealsHalfTheHpAndARestHealsAndClearsTiredness()
    {
        Enter();
        // 100 - 60 = 40 HP; the spring adds half of the 100 maximum, giving 90.
        Player.AddDamage(60);
        WalkTo(a => a.Area == DungeonArea.TypeArea.Spring);
        Assert.Contains("textMessage: DM_SPRING_RECOVERY", Choose(0, 3));
        Assert.Equal(90, Player.PlayerHp);
        WalkTo(a => a.Area == DungeonArea.TypeArea.DeadEnd);
        // With certain success the rest restores full HP and clears tiredness to 0.
        Set(Dungeon, "percentRestSuccess", 100f);
        Assert.Contains("textMessage: DM_REST_FMT PC01_NAME", Choose(0, 0.5f));
        Assert.Contains("textMessage: DM_REST_RECOVERY", game.Do("wait 3", "show"));
        Assert.Equal((100, 0), (Player.PlayerHp, Tired()));
    }

    [Fact]
    public void ARestCanBeInterruptedByMonsters()
    {
        Enter();
        WalkTo(a => a.Area == DungeonArea.TypeArea.DeadEnd);
        Set(Dungeon, "percentRestSuccess", 0f);
        Assert.Contains("textMessage: DM_REST_MONSTER", Choose(0, 2.5f));
        game.Do("wait 3");
        Assert.True(Battle.IsInBattle);
        Assert.Equal(BattleEvent.EnemyType.Normal, Battle._enemyType);
    }

    [Fact]
    public void ALitRoomGoesDarkAgainOnceLeft()
    {
        // Seed 4 gives a layout with a dark room that holds no event, which the walk needs.
        Enter(4);
        WalkTo(a => a.Area == DungeonArea.TypeArea.DarkRoom && a.Event == DungeonArea.TypeEvent.None);
        DungeonArea room = Here;
        Assert.Contains("textButton1: DM_SELECT_LIGHT", game.Show());
        string screen = Choose(0, 2);
        Assert.Contains("textMessage: DM_DESC_Z_LIGHT", screen);
        Assert.Contains("textButton1: DM_SELECT_REST", screen);
        Choose(2, 2);
        // The area's type reverts to DarkRoom once the player leaves, even though it was lit.
        Assert.Equal(DungeonArea.TypeArea.DarkRoom, room.Area);
    }

    [Fact]
    public void LightingTheGoalRoomPlaysTheBossScenarioThenTheBossBattle()
    {
        Enter();
        WalkTo(a => a.Event == DungeonArea.TypeEvent.Boss);
        Assert.Contains("textMessage: DM_DESC_Z_DARK", game.Show());
        Assert.Contains("panelScenarioUI/textMessage: MON502_START", Choose(0, 3));
        Tap("DungeonScenarioManager.OnClickSelection 0", 3);
        Assert.True(Battle.IsInBattle);
        Assert.Equal((BattleEvent.EnemyType.Boss, "Guardian"), (Battle._enemyType, Monsters()));
    }

    [Fact]
    public void TheMarkerPointsBackToWhereItWasSet()
    {
        Enter();
        Quiet();
        Choose(0, 3);
        Assert.Contains("textMessage: DM_DIALOG_SET_MARKER", Tap("DungeonController.OnClickMarkerButton"));
        game.Do("tap DialogYesNo.OnClickButtonYes");
        Assert.Equal("listImageMarkerIcon1", MarkerIcon());   // This
        // The marker stores the index of the area it was set on; -1 means no marker.
        Assert.Equal(1, PreviewLabs.PlayerPrefs.GetInt("Story.DungeonAreaManager.markarIndex.01"));
        Choose(2, 3);
        Assert.Equal("listImageMarkerIcon2", MarkerIcon());   // Forward
        WalkTo(a => a.Area == DungeonArea.TypeArea.Spring);
        Assert.Equal("listImageMarkerIcon3", MarkerIcon());   // Back

        // Outside story mode each entry is a new layout, with no marker from before.
        Enter(mode: "OnClickChallengeMode");
        game.Do("tap DungeonController.OnClickMarkerButton", "wait 1", "tap DialogYesNo.OnClickButtonYes");
        game.Do("tap DungeonController.OnClickSelection 2", "wait 0.5", "tap DialogYesNo.OnClickButtonYes", "wait 3");
        EnterAgain();
        Assert.Equal(-1, PreviewLabs.PlayerPrefs.GetInt("Challenge.DungeonAreaManager.markarIndex.01"));
    }

    // Random events
    [Fact]
    public void TheMerchantSellsItemsAndEquipmentAtOneAndAHalfTimesThePrice()
    {
        Enter();
        Assert.Contains("textButton2: SE_BUTTON_BUY_EQUIP", Event(RandomEvent.Type.Merchant));
        // The markup is truncated by the int cast; for example, a price of 25 gives 37, not 38.
        Func<int, int> price = id => (int)(ItemData.GetInstance().GetItemData(id).ItemPrice * 1.5f);
        string screen = Choose(0);
        // The newline makes each price match whole, so a price of 45 cannot match inside 450.
        // Slots 0 to 4 show items 1 to 5.
        for (int id = 1; id <= 5; id++) Assert.Contains("itemShopWindow/slot" + (id - 1) + "/Text: " + price(id) + "\n", screen);
        Tap("ItemSelect#0.OnClickImage");
        Tap("ItemShopWindowController.OnClickBuy");
        // A new game starts with 100 gold.
        Assert.Equal((100 - price(1), 1), (Player.CoinCount, ItemManager.GetInstance().ListItem.Single()));
        Tap("ItemShopWindowController.OnClickExit");

        Choose(1);
        EquipSelect[] slots = GameRun.Field<EquipSelect[]>(GameRun.Field<ShopWindowController>(Dungeon, "equipShopWindowController"), "listItemSelect");
        // Five rarity-1 pieces for dungeon 1; any other slots are empty.
        Assert.Equal(5, slots.Count(e => e.ItemInfo != null && e.ItemInfo.EquipData.Rare == 1));
        foreach (EquipSelect e in slots.Where(e => e.ItemInfo != null))
        {
            Assert.Equal(((int)(e.ItemInfo.EquipData.Price * 1.5f)).ToString(), e.GetComponentInChildren<Text>().text);
        }
        Tap("ShopWindowController.OnClickExit");
        Assert.Contains("textMessage: DM_DESC_A", Choose(2, 2));
    }

    [Fact]
    public void TheHealerHealsForFiftyGoldAndRefusedMayTakeHalfTheGold()
    {
        Enter();
        Player.AddDamage(50);
        Event(RandomEvent.Type.Heal);
        Assert.Contains("textMessage: RE_HEAL_DIALOG 50", Choose(0));
        Assert.Contains("textMessage: RE_HEAL_SUCCESS", Choose(0, 3));
        // The healer costs 50: 100 - 50 = 50 gold, and HP is back to full.
        Assert.Equal((100, 50), (Player.PlayerHp, Player.CoinCount));
        game.Do("wait 2");

        Player.AddDamage(50);
        // With the dead-man chance at 0, refusing the healer always ends in the failure, which
        // halves the gold from 50 to 25.
        Set(Events, "percentDeadmanHeal", 0);
        Event(RandomEvent.Type.Heal);
        Choose(0);
        Assert.Contains("textMessage: RE_HEAL_FAILURE", Choose(1, 3));
        Assert.Equal((50, 25), (Player.PlayerHp, Player.CoinCount));
        game.Do("wait 2");

        // Gold enough for the healer to come but short of the price is refused.
        Event(RandomEvent.Type.Heal);
        Choose(0);
        // 25 gold is short of the 50 price, so nothing changes.
        Assert.Contains("textMessage: RE_POWERUP_NO_MONEY", Choose(0));
        Assert.Equal((50, 25), (Player.PlayerHp, Player.CoinCount));
    }

    [Fact]
    public void ThePharmacistWantsThreeStonesOrSellsTheCheapPotionForGold()
    {
        Enter();
        Event(RandomEvent.Type.PowerUp);
        // The price is three stones; with none, the level stays at 1.
        Assert.Contains("textMessage: RE_POWERUP_START2 3", Choose(0));
        Assert.Contains("textMessage: RE_POWERUP_NO_STONE", Choose(0));
        Assert.Equal(1, Player.PlayerLv);
        game.Do("wait 3");

        Set(Events, "percentDeadmanPowerup", 100);
        Event(RandomEvent.Type.PowerUp);
        Choose(0);
        // Button 2 buys the cheap potion for 30 gold instead: 100 - 30 = 70, and the level goes up
        // to 2.
        Assert.Contains("textMessage: RE_POWERUP_START3 30", Choose(2));
        Assert.Contains("textMessage: RE_POWERUP_SUCCESS PC01_NAME", Choose(0, 3));
        Assert.Equal((2, 70), (Player.PlayerLv, Player.CoinCount));
    }

    [Fact]
    public void TheShiningFloorGivesAMaterialOrIsASpikeTrap()
    {
        Enter();
        Set(Events, "percentFloorFindStone", 100);
        Event(RandomEvent.Type.Shining);
        Assert.Contains("textMessage: RE_FLOOR_FMT_MATERIAL Stone 1", Choose(0, 3));
        Assert.Equal(1, MaterialManager.GetInstance().GetCount(1));
        game.Do("wait 3");

        Set(Events, "percentFloorFindStone", 0);
        Event(RandomEvent.Type.Shining);
        Choose(0, 4);
        // The spike trap deals a fixed 30 damage.
        Assert.Equal(100 - 30, Player.PlayerHp);
    }

    [Fact]
    public void TheDevilStatueTakesHalfTheHpThenRaisesACardOrCurses()
    {
        Enter();
        CardManager cards = CardManager.GetInstance();
        // The sum of the five cards' levels; a success raises each card by one, so the total grows
        // by 5.
        int levels = Enumerable.Range(0, 5).Sum(i => cards.GetCardStatus(i).CardLevel);
        Set(Events, "percentDevilCardPowerUp", 100);
        Event(RandomEvent.Type.DevilStatue);
        Assert.Contains("textMessage: RE_DEVILSTATUE_SUCCESS", Choose(0, 3));
        Assert.Equal((50, levels + 5), (Player.PlayerHp, Enumerable.Range(0, 5).Sum(i => cards.GetCardStatus(i).CardLevel)));
        game.Do("wait 2");

        Set(Events, "percentDevilCardPowerUp", 0);
        Event(RandomEvent.Type.DevilStatue);
        Assert.Contains("textMessage: RE_DEVILSTATUE_FAILURE", Choose(0, 3));
        // Each statue visit halves HP (100 to 50, then to 25); the failure also curses.
        Assert.Equal((25, true), (Player.PlayerHp, Player.IsCurse));
    }

    [Fact]
    public void TheGodStatueCuresOrSummonsTheGoddess()
    {
        Enter();
        Player.AddDamage(50);
        Player.SetPoison(true);
        Set(Events, "percentGodRecoverStatus", 100);
        Event(RandomEvent.Type.GodStatue);
        Assert.Contains("textMessage: RE_GODSTATUE_SUCCESS", Choose(0, 3));
        Assert.Equal((100, false), (Player.PlayerHp, Player.IsPoison));
        game.Do("wait 4");

        Set(Events, "percentGodRecoverStatus", 0);
        // With both good outcomes at 0, the statue always summons the Goddess battle.
        Set(Events, "percentGodLevelUp", 0);
        Event(RandomEvent.Type.GodStatue);
        Choose(0, 5);
        Assert.Equal((BattleEvent.EnemyType.Goddess, "Goddess"), (Battle._enemyType, Monsters()));
    }

    [Fact]
    public void AChaseCanBeHiddenFromOrFaced()
    {
        Enter();
        Event(RandomEvent.Type.Chase);
        // Button 2 hides; button 0 faces the chase and starts a Cross battle.
        Assert.Contains("textMessage: RE_EVENT_HIDE", Choose(2, 0.5f));
        Assert.Contains("textMessage: DM_DESC_A", game.Do("wait 2", "show"));

        Event(RandomEvent.Type.Chase);
        Choose(0, 3);
        Assert.Equal(BattleEvent.EnemyType.Cross, Battle._enemyType);
        Assert.Contains(Monsters(), new[] { "Slime", "Goblin" });
    }

    [Fact]
    public void PullingTheRopeBringsAMagicWallThatAMagicCardSoftens()
    {
        Enter();
        WalkTo(a => a.Event == DungeonArea.TypeEvent.Rope);
        Assert.Contains("textButton1: RE_BUTTON_PULL", game.Show());
        Set(Events, "percentRopeTrapMagicWall", 100);
        Assert.Contains("textMessage: RE_ROPE_AVOID_MAGICWALL", Choose(0, 7));
        Assert.Equal(DungeonArea.TypeEvent.RopeEnd, Here.Event);
        CardStatus card = UseFirstEnabledCard();
        Assert.Equal(CardStatus.Effect.Spell, card.EffectType);
        game.Do("wait 8");
        // The wall deals 50 less a tenth of 50 per card level, using integer maths: level 2 gives
        // 50 - 20 = 30 damage, so HP is 70; level 5 gives no damage.
        Assert.Equal(100 - (50 - 50 * card.CardLevel / 5), Player.PlayerHp);
        Assert.Contains("textButton1: DM_SELECT_REST", game.Show());
    }

    // Treasure chests
    [Fact]
    public void ATrappedChestIsUnlockedWithACardAndGivesEquipment()
    {
        Enter();
        Set(Chest, "percentTrap", 100);
        Event(RandomEvent.Type.Treasure);
        Assert.Contains("textMessage: TE_TRAP", Choose(0));
        Assert.Contains("textMessage: TE_CLEAR_TRAP_START", Choose(0));
        // While the trap is being cleared the player can only answer by using a card.
        Assert.False(GameRun.Field<Text>(Dungeon, "textButton1").transform.parent.GetComponent<Button>().interactable);   // the empty slot
        UseFirstEnabledCard();
        game.Do("wait 8");
        Assert.Single(EquipManager.GetInstance().ListItem);
        Assert.Contains("textButton1: DM_SELECT_GO", game.Show());
    }

    [Fact]
    public void AChestMayBeAMimic()
    {
        Enter();
        Set(Chest, "percentTrap", 0);
        Set(Chest, "percentMimic", 100);
        Event(RandomEvent.Type.Treasure);
        Assert.Contains("textMessage: BE_FMT_SPAWN_MIMIC Mimic", Choose(0, 2));
        Assert.Equal(BattleEvent.EnemyType.Mimic, Battle._enemyType);
    }

    [Fact]
    public void ChestsHoldAnItemGoldOrEquipmentOfTheFloor()
    {
        Enter();
        // Setting trap, mimic and gold to 0 leaves only the item branch once percentItem is 100.
        foreach (string odds in new[] { "Trap", "Mimic", "Gold" }) Set(Chest, "percent" + odds, 0);
        Set(Chest, "percentItem", 100);
        Event(RandomEvent.Type.Treasure);
        Assert.Contains("textMessage: TE_FMT_FIND_ITEM", Choose(0, 2));
        Assert.Contains("textMessage: TE_FMT_GET_ITEM", game.Do("wait 1", "show"));
        Assert.Equal(1, ItemData.GetInstance().GetItemData(ItemManager.GetInstance().ListItem.Single()).ItemRare);
        game.Do("wait 3");

        Set(Chest, "percentItem", 0);
        Set(Chest, "percentGold", 100);
        Event(RandomEvent.Type.Treasure);
        // 10 gold on top of the starting 100 gives 110.
        Assert.Contains("textMessage: TE_FMT_GET_GOLD 10", Choose(0, 2));
        Assert.Equal(110, Player.CoinCount);
        game.Do("wait 2");

        Set(Chest, "percentGold", 0);
        Event(RandomEvent.Type.Treasure);
        // With all the odds at 0, the chest falls back to equipment.
        Choose(0, 5);
        Assert.Equal(1, EquipManager.GetInstance().ListItem.Single().EquipData.Rare);
    }

    [Fact]
    public void AFindWithAFullBagOpensTheOrganiseWindowAndIsTakenAfterADrop()
    {
        Enter();
        foreach (string odds in new[] { "Trap", "Mimic" }) Set(Chest, "percent" + odds, 0);
        Set(Chest, "percentItem", 100);
        ItemManager items = ItemManager.GetInstance();
        // AddItem returns false once the bag is full; item 2 fills every slot.
        while (items.AddItem(2)) { }
        int max = items.ListItem.Count;
        Event(RandomEvent.Type.Treasure);
        Assert.Contains("DialogYesNo(Clone)/textMessage: TE_DIALOG_ITEM_FULL", Choose(0, 4));
        Assert.Contains("itemWindow/buttonDrop/Text: EWC_BUTTON_DROP", Tap("DialogYesNo.OnClickButtonYes"));
        game.Do("tap ItemSelect#0.OnClickImage", "tap ItemWindowController.OnClickDrop", "wait 0.5", "tap DialogYesNo.OnClickButtonYes", "wait 1");
        Assert.Equal(max, items.ListItem.Count);
        // The found item takes the dropped slot, so the count is back to max and the last item is
        // the new one.
        Assert.NotEqual(2, items.ListItem.Last());
        Assert.Contains("textButton1: DM_SELECT_GO", game.Do("wait 4", "show"));
    }

    [Fact]
    public void TheCrystalChestGivesRareEquipmentAfterTheAd()
    {
        Enter();
        Assert.Contains("TE_EVENT_START_STONE", Event(RandomEvent.Type.TreasureEx));
        Choose(0, 4);
        Assert.Equal(5010, EquipManager.GetInstance().ListItem.Single().Id);  // the floor's TreasureExLvList is rarity 2
    }

    // Game over
    void Die()
    {
        Enter();
        // The damage alone leaves 0 HP; the next step brings up the game-over window.
        Player.AddDamage(1000);
        Quiet();
        Assert.Contains("gameOverWindow/textTitle: GOW_TITLE", Choose(0, 4));
    }

    // The death is saved, and a new start goes back to the game-over window.
    [Fact]
    public void ADeathOutOfBattleOrInItIsKeptAfterAQuit()
    {
        Die();
        // Restart quits and reloads from the saved stores, so the death must already be saved.
        game.Restart();
        game.EnterTown();
        Assert.Contains("gameOverWindow/textTitle: GOW_TITLE", game.Do("wait 3", "show"));

        Enter();
        Set(Events, "percentMonster", 100);
        Choose(0, 4);
        // 99 damage leaves 1 HP, so the first monster hit kills; the loop stops at 12 rounds.
        Player.AddDamage(99);
        for (int i = 0; i < 12 && !game.Show().Contains("gameOverWindow"); i++) Tap("BattleEvent.OnClickTop", 3);
        game.Restart();
        game.EnterTown();
        Assert.Contains("gameOverWindow/textTitle: GOW_TITLE", game.Do("wait 3", "show"));
    }

    // A choice tapped while dying is refused, and the revive gives the choices back.
    [Fact]
    public void DyingByAFloorTrapKeepsTheChoicesOffUntilTheRevive()
    {
        Enter();
        // 100 - 80 = 20 HP, below the trap's 30 damage. The second tap, made while dying, must be
        // refused.
        Player.AddDamage(80);
        Set(Events, "percentFloorFindStone", 0);
        Event(RandomEvent.Type.Shining);
        game.Do("tap DungeonController.OnClickSelection 0", "wait 5.5", "tap DungeonController.OnClickSelection 0", "wait 4");
        Player.AddCrystal(10);
        Assert.Contains("textButton1: DM_SELECT_GO", Tap("GameOverWindowController.OnClickResurrection", 3));
    }

    [Fact]
    public void RevivingCostsTenStonesAndIsRefusedWithoutThem()
    {
        Die();
        // Without 10 stones an OK dialog opens over the game-over window and HP stays at 0.
        string screen = Tap("GameOverWindowController.OnClickResurrection");
        Assert.Contains("DialogOk(Clone)/textMessage", screen);
        Assert.Contains("gameOverWindow/textTitle", screen);
        Assert.Equal(0, Player.PlayerHp);
        game.Do("tap DialogOk.OnClickButtonOk");
        Player.AddCrystal(12);
        screen = Tap("GameOverWindowController.OnClickResurrection");
        Assert.DoesNotContain("gameOverWindow", screen);
        Assert.Contains("textButton1: DM_SELECT_GO", screen);
        // Reviving costs 10 stones: 12 - 10 = 2 are left.
        Assert.Equal((100, 2), (Player.PlayerHp, Player.StoneCount));
    }

    [Fact]
    public void AfterTheAdTheDeadWakeInTownHalfADayLaterWithTheirGold()
    {
        Die();
        Assert.Contains("textMessage: GOW_DIALOG_SHOW_AD", Tap("GameOverWindowController.OnClickRestartInTown"));
        string screen = Tap("DialogYesNo.OnClickButtonYes", 4);
        Assert.Contains("textMessage: TOWN_MAYOH_DEAD_RETURN", screen);
        Assert.Contains("textTime: 19:00", screen);
        // Watching the ad keeps all 100 gold; the other way home halves it to 50.
        Assert.Equal((100, 100, false), (Player.PlayerHp, Player.CoinCount, Player.IsInDungeon));
    }

    [Fact]
    public void ReturningWithoutTheAdCostsHalfTheGold()
    {
        Die();
        Assert.Contains("textMessage: TOWN_MAYOH_DEAD_RETURN", Tap("GameOverWindowController.OnClickRestartInTownWithLostMoney", 4));
        Assert.Equal((100, 50), (Player.PlayerHp, Player.CoinCount));
    }

    [Fact]
    public void StartingAgainFromTheFirstDayWindsTheClockBack()
    {
        Die();
        // Three days pass, so the clock really has to be wound back to day 1, 06:00.
        Player.AddTimeMinutes(3 * 24 * 60);
        string screen = Tap("GameOverWindowController.OnClickRestartFirstDay", 4);
        Assert.Contains("textDays: 1\n", screen);
        Assert.Contains("textTime: 06:00", screen);
        Assert.Equal((100, false), (Player.PlayerHp, Player.IsInDungeon));
    }

    [Fact]
    public void RevivingAfterDyingInBattleGoesOnWithTheFight()
    {
        Enter();
        Quiet();
        Set(Events, "percentMonster", 100);
        Choose(0, 4);
        Player.AddDamage(99);
        string screen = "";
        // The screen is read after each tap, so the loop stops as soon as the game-over window
        // opens.
        for (int i = 0; i < 12 && !screen.Contains("gameOverWindow"); i++) screen = Tap("BattleEvent.OnClickTop", 3);
        Player.AddCrystal(10);
        screen = Tap("GameOverWindowController.OnClickResurrection", 3);
        Assert.Contains("messageWindow/textMessage: BE_FMT_MONSTER_WAITING", screen);
        Assert.Equal((true, 100, 0), (Battle.IsInBattle, Player.PlayerHp, Player.StoneCount));
    }

    // Bad-status help
    [Fact]
    public void BadStatusHelpExplainsEachStatusWithItsTurnsLeft()
    {
        game = new GameRun();
        game.EnterTown();
        Player.SetBleed(true);
        Player.SetStone(true);
        Player.SetCurse(true);
        BadStatusHelpController help = game.Find<BadStatusHelpController>();
        // The entries follow ShowHelp's indices 1 to 5; the numbers are the turns each status
        // lasts.
        string[] texts = { "BSHC_BLEED 10 10 10", "BSHC_POISON 5", "BSHC_PARALYSIS 20", "BSHC_STONE 10 1 10", "BSHC_CURSE 20 20" };
        string[] icons = { "spriteBleed", "spritePoison", "spriteParalysis", "spriteStone", "spriteCurse" };
        for (int i = 1; i <= 5; i++)
        {
            Assert.Contains("badStatusBasePanel/textDescription: " + texts[i - 1], Tap("BadStatusHelpController.ShowHelp " + i, 0.1f));
            Assert.Same(GameRun.Field<Sprite>(help, icons[i - 1]), GameRun.Field<Image>(help, "imageIcon").sprite);
        }
        Assert.DoesNotContain("badStatusBasePanel", Tap("BadStatusHelpController.HideHelp", 0.1f));
    }

    // Leaving and starting again
    [Fact]
    public void QuittingOnB2FResumesInTheSameArea()
    {
        Enter();
        WalkTo(a => a.Floor == 1 && a.Area == DungeonArea.TypeArea.Branch);
        // The index identifies the area within the saved layout.
        int index = Here.Index;
        game.Restart();
        game.EnterTown();
        Assert.Contains("textDungeonName: Dungeon 1 B2F", game.Show());
        Assert.Equal((index, DungeonArea.TypeArea.Branch), (Here.Index, Here.Area));
        Assert.Contains("textButton2: DM_SELECT_RIGHT", game.Show());
    }

    [Fact]
    public void QuittingMidBattleResumesTheBattle()
    {
        Enter();
        Quiet();
        Set(Events, "percentMonster", 100);
        Choose(0, 4);
        string monsters = Monsters();
        Assert.True(Battle.IsInBattle);
        game.Restart();
        game.EnterTown();
        Assert.True(Battle.IsInBattle);
        Assert.Equal(monsters, Monsters());
        Assert.Contains("messageWindow/textMessage: BE_FMT_MONSTER_WAITING", game.Show());
    }

    // A hand that an older version kept in Unity's store is dealt at the first start.
    [Fact]
    public void AHandKeptByAnOlderVersionIsDealtAtTheFirstStart()
    {
        game = new GameRun();
        // Written to Unity's store, not the PreviewLabs one that the game saves to now; the first
        // start must carry these values over.
        UnityEngine.PlayerPrefs.SetInt("CardManager.IsShowCardScreen", 1);
        UnityEngine.PlayerPrefs.SetString("CardManager.ListCardId", "11,12,16,17,21");
        game.EnterTown();
        CardManager cards = CardManager.GetInstance();
        Assert.Equal(new[] { 11, 12, 16, 17, 21 }, Enumerable.Range(0, cards.CardMax).Select(i => cards.GetCardStatus(i).CardID));
    }

    // The review prompt after the warp out of a beaten boss's room
    void BeatTheBoss()
    {
        WalkTo(a => a.Event == DungeonArea.TypeEvent.Boss);
        game.Do("tap DungeonController.OnClickSelection 0", "wait 3", "tap DungeonScenarioManager.OnClickSelection 0", "wait 3");
        // The boss is left with 1 HP so that any card ends the fight; i % 5 cycles through the
        // five card slots.
        Battle.ListMonsterInfo[0].data.MonsterHp = 1;
        for (int i = 0; Battle.IsInBattle; i++) game.Do("drag CardUseCheck#" + i % 5 + " 0 200", "wait 4");
        // Gives time for the victory and the rewards to finish before the walk to the warp room.
        game.Do("wait 12");
    }

    string Warp()
    {
        WalkTo(a => a.Area == DungeonArea.TypeArea.WarpRoom);
        return Choose(0, 4);
    }

    [Fact]
    public void TheReviewPromptAfterABossOpensTheStoreOnceOrAsksAgainNextTime()
    {
        Enter();
        BeatTheBoss();
        Assert.Contains("textButton1: DM_SELECT_TOUCH", game.Show());
        Assert.Contains("DialogYesNo(Clone)/textMessage: RM_MSG_REVIEW", Warp());
        // Answering no leaves the prompt due, so the next warp asks again without another boss.
        game.Do("tap DialogYesNo.OnClickButtonNo");
        EnterAgain();
        Assert.Contains("DialogYesNo(Clone)/textMessage: RM_MSG_REVIEW", Warp());

        // Answering yes opens the store once; after that, the prompt never comes back.
        Assert.Matches("OpenURL: market://details\\?id=\\S+\n", GameRun.Logged(() => game.Do("tap DialogYesNo.OnClickButtonYes")));   // the store's review page
        EnterAgain();
        Assert.DoesNotContain("RM_MSG_REVIEW", Warp());
    }

    // PC003's quest unlocks dungeon 13, whose boss plays its end scenario with a
    // choice, then the ending; the EndingScene's button goes back to the title.
    [Fact]
    public void TheLastDungeonsBossEndsInItsScenarioTheEndingAndBackToTheTitle()
    {
        game = new GameRun();
        game.EnterTown();
        foreach (int c in new[] { 3, 3, 0, 2, 0, 0 }) game.Do("tap TownManager.OnClickSelectButton " + c, "wait 3");
        game.Do("tap DialogOk.OnClickButtonOk", "wait 3");
        foreach (int c in new[] { 3, 2, 0 }) game.Do("tap TownManager.OnClickSelectButton " + c, "wait 3");
        game.Do("tap ItemSelect#1.OnClickImage", "tap ItemShopWindowController.OnClickBuy", "tap ItemShopWindowController.OnClickExit", "wait 3");
        foreach (int c in new[] { 3, 0, 1 }) game.Do("tap TownManager.OnClickSelectButton " + c, "wait 3");
        game.Do("tap DialogOk.OnClickButtonOk", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 3", "tap TownManager.OnClickSelectButton 3", "wait 3", "tap TownManager.OnClickSelectButton 3", "wait 3");
        Assert.Contains("button0/TextName: Dungeon 13", Tap("TownManager.OnClickMove"));
        game.Do("tap StageSelectWindowController.OnClickDungeon 1", "wait 3", "tap DialogOk.OnClickButtonOk", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 1");

        WalkTo(a => a.Event == DungeonArea.TypeEvent.Boss);
        // The walk itself starts the last boss's battle; no scenario choice comes first.
        Assert.True(Battle.IsInBattle && Battle.IsInLastBossRoom());
        Battle.ListMonsterInfo[0].data.MonsterHp = 1;
        string screen = "";
        // Stops as soon as the end scenario panel opens, which happens while the battle may still
        // be flagged as running.
        for (int i = 0; Battle.IsInBattle && !screen.Contains("panelScenarioUI"); i++) screen = game.Do("drag CardUseCheck#" + i % 5 + " 0 200", "wait 4", "show");
        Assert.Contains("panelScenarioUI/textMessage: MON502_END_00", screen);
        Assert.Contains("textSelect2: MON502_ANSWER_01_2", screen);
        Assert.Contains("panelScenarioUI/textMessage: MON502_END_01", Tap("DungeonScenarioManager.OnClickSelection 0", 2));
        Tap("DungeonScenarioManager.OnClickSelection 0", 3);
        // Closes dialogs for up to 20 seconds until the ending text is shown.
        for (int i = 0; i < 20 && !game.Show().Contains("ENDING_MAYOH_01"); i++) game.Do("wait 1", "tap DialogOk.OnClickButtonOk");
        Assert.Contains("Canvas/buttonTitle/Text: SETTING_BACK_TITLE", Tap("TownManager.OnClickSelectButton 0", 3));
        game.Do("tap SceneFadeManager.MoveScene Title", "wait 2");
        Assert.Equal("Title", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // The stone covers one card per two turns, and a covered card can't be dragged.
    [Fact]
    public void TheStoneCoversACardThatThenCannotBeDragged()
    {
        Enter();
        Event(RandomEvent.Type.Monster);
        game.Do("wait 4");
        foreach (BattleEvent.MonsterInfo m in Battle.ListMonsterInfo) m.data.MonsterHp = 999;
        Player.SetStone(true);   // as an Ogre's stone attack
        CardManager cards = CardManager.GetInstance();
        // Two player turns, each ending with card 1; the stone covers one card every two turns.
        for (int turn = 0; turn < 2; turn++)
        {
            // Waits up to 30 seconds for card 1 to become usable again, that is, for the player's
            // next turn.
            for (int i = 0; i < 60 && !cards.GetCardStatus(1).GetComponent<CardUseCheck>().enabled; i++) game.Do("wait 0.5");
            game.Do("drag CardUseCheck#1 0 200");
            for (int i = 0; i < 60 && !cards.GetCardStatus(1).GetComponent<CardUseCheck>().enabled; i++) game.Do("wait 0.5");
        }
        // The host refuses the drag and names the object on top of the card.
        Assert.Equal("CardUseCheck#0 is covered by Canvas/DungeonController/cardGuard/cover0\n", game.Do("drag CardUseCheck#0 0 200"));
        // An empty reply means that the drag was accepted.
        Assert.Equal("", game.Do("drag CardUseCheck#1 0 200"));
    }

    [Fact]
    public void TheLoggedRandomEventIsTheOneThatStarts()
    {
        Enter();
        string log = "";
        // Steps up to ten times until a step's log reports an event.
        for (int i = 0; i < 10 && !log.Contains("イベント発生"); i++) log = GameRun.Logged(() => Choose(0, 3));
        RandomEvent.EventData running = GameRun.Field<RandomEvent.EventData>(Events, "eventData");
        // A monster event leaves no eventData and goes straight into battle, so the battle stands
        // for it.
        string started = running != null ? running.type.ToString() : Battle.IsInBattle ? "Monster" : "None";
        Assert.Equal(started, Regex.Match(log, "イベント発生：(\\w+)").Groups[1].Value);
    }

    [Fact]
    public void TreasureItemsAreListedOnceForTheirOwnRarity()
    {
        new GameRun();
        // Dungeon 1's B2F lists rarities "1,2".
        IEnumerable<int> expected = ItemData.GetInstance().ListItem.Where(i => i.ItemRare == 1 || i.ItemRare == 2).Select(i => i.ItemID);
        // Each item of those two rarities appears once, in ItemData's order.
        Assert.Equal(expected, ItemManager.GetInstance().CreateTreasureItemList(1, 1).Select(i => i.ItemID));
    }
}
