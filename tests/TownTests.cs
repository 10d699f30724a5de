// The town's jobs, each driven through the host's commands as a player would tap them.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Plays the town as a player taps it, each test on its own GameRun held in game. Choices are
/// zero-based button indexes: from Mayoh's house 3 is the street, from the street 1 is the inn and
/// 0 the weapon shop, and from the street 3 is the back street, whose 0 is the bar.
/// </summary>
public class TownTests
{
    GameRun game;

    /// <summary>
    /// Looked up on every use, so after a Restart they give the instance of the new run rather than
    /// one kept from before.
    /// </summary>
    static PlayerData Player { get { return PlayerData.GetInstance(); } }
    static EquipManager Equip { get { return EquipManager.GetInstance(); } }
    static string Scene() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    // A new game standing in Mayoh's house.
    void Town()
    {
        game = new GameRun();
        game.EnterTown();
    }

    // Taps the town's choices in turn (a move fades for 2 s) and returns what the screen shows.
    string Go(params int[] choices)
    {
        foreach (int c in choices) game.Do("tap TownManager.OnClickSelectButton " + c, "wait 3");
        return game.Show();
    }

    /// <summary>
    /// Tap waits a second by default so fades and dialogs settle, then returns the whole screen
    /// dump; Yes and Ok answer the open dialog the same way.
    /// </summary>
    string Tap(string target, float wait = 1) { return game.Do("tap " + target, "wait " + wait, "show"); }
    string Yes(float wait = 1) { return Tap("DialogYesNo.OnClickButtonYes", wait); }
    string Ok(float wait = 1) { return Tap("DialogOk.OnClickButtonOk", wait); }

    /// <summary>
    /// True while the lock object over the bottom buttons is active; closing a window or ending a
    /// scene is expected to leave it off.
    /// </summary>
    static bool BottomBarLocked()
    {
        return GameRun.Field<GameObject>(UIManager.GetInstance(), "lockBottomButtonObject").activeSelf;
    }

    // Start and resume
    [Fact]
    public void NewGameShowsMayohAndTheStatusAndAQuitKeepsWhatWasDone()
    {
        // The language is chosen on the title before the town so that it can be checked after the
        // restart.
        game = new GameRun();
        game.Do("wait 1", "tap TitleManager.OnClickLanguage", "tap TitleManager.OnClickLanguageEnglish");
        game.EnterTown();
        string screen = game.Show();
        // A new game shows day 1 at 06:00, 100 of 100 HP, 100 gold and no stones. The line break
        // after the day keeps 1 from matching a day such as 10 or 11.
        foreach (string s in new[] { "textMessage: TOWN_MAYOH_DESC", "textSelect1: TOWN_MAYOH_TIME", "textDays: 1\n", "textTime: 06:00",
            "textHp: 100", "textHpMax: 100", "textCoinCount: 100", "textStoneCount: 0" }) Assert.Contains(s, screen);
        Assert.Contains("textPlayerLv: 1", Tap("TownManager.OnClickStatus"));

        // The language, a soul transfer, a walk and the ad's stones survive a quit.
        Go(1);
        // Mayoh's choice 1 opens character select, where the first character offered is character
        // 2; Yes and the OK carry out the transfer.
        Tap("CharacterSelectWindowController.OnClickSelect");
        Yes();
        Ok(3);
        // One move to the street puts the clock at 06:30, which is what the town shows after the
        // restart.
        Go(3);
        game.Do("tap TownManager.OnClickSetting", "tap SettingWindowController.OnClickAddMagicStone", "tap OnAdTimeClick.onBtnClick", "wait 1.5");
        // After the restart the town reopens at the street where the walk ended, with the 5 stones
        // from the watched ad.
        game.Restart();
        Assert.False(StringData.IsLangJp());
        game.EnterTown();
        screen = game.Show();
        foreach (string s in new[] { "textMessage: TOWN_PLACE_STREET", "textTime: 06:30", "textStoneCount: 5" }) Assert.Contains(s, screen);
        Assert.Equal(2, Player.CharacterId);
    }

    // Moving: half an hour per faded move; background and music follow place and time
    [Fact]
    public void MovesPassHalfAnHourAndBackgroundAndMusicFollowPlaceAndTime()
    {
        Town();
        // The background Image is looked up once, and the same component is read again after the
        // night move.
        Image bg = GameRun.Field<Image>(game.Find<TownManager>(), "imageBG");
        // Choice 3 from Mayoh's house goes to the street: 06:00 plus one move is 06:30, with the
        // noon street background and morning music.
        string screen = Go(3);
        Assert.Contains("textMessage: TOWN_PLACE_STREET", screen);
        Assert.Contains("textSelect4: TOWN_STREET_SELECT_4", screen);
        Assert.Contains("textTime: 06:30", screen);
        Assert.Equal("Town_Noon", bg.sprite.name);
        Assert.Equal(SoundManager.BGM.TownMorning1, SoundManager.GetInstance().GetCurrentBGM());

        // 06:30 plus 12 hours is 18:30, and a move to the back street makes 19:00, which shows the
        // night background and night music.
        Player.AddTimeMinutes(12 * 60);
        Assert.Contains("textTime: 19:00", Go(3));
        Assert.Equal("BackStreet_Night", bg.sprite.name);
        Assert.Equal(SoundManager.BGM.TownNight, SoundManager.GetInstance().GetCurrentBGM());
        // Choice 0 from the back street is the bar, which at night plays the crowded-bar music.
        Go(0);
        Assert.Equal(SoundManager.BGM.BarCrowded, SoundManager.GetInstance().GetCurrentBGM());
    }

    // The inn
    [Fact]
    public void InnRestAndSleepChargeGoldPassTimeAndHeal()
    {
        Town();
        // 60 damage leaves 40 HP, and two moves bring the clock to 07:00 at the inn.
        Player.AddDamage(60);
        Go(3, 1);
        // Resting asks 10 gold for 8 hours: 07:00 + 8 h = 15:00, gold 100 − 10 = 90, and HP goes
        // from 40 to 90.
        Assert.Contains("TOWN_INN_REST_DIALOG QWC_COIN 10 8", Tap("TownManager.OnClickSelectButton 1"));
        string screen = Yes(7);
        foreach (string s in new[] { "textMessage: TOWN_INN_REST_AFTER", "textTime: 15:00", "textCoinCount: 90", "textHp: 90" }) Assert.Contains(s, screen);

        // Choice 0 is sleep: 20 more gold (90 → 70), the next morning at 06:00 of day 2, and HP
        // back to its maximum of 100.
        game.Do("tap TownManager.OnClickSelectButton 0", "wait 1");
        screen = Yes(7);
        foreach (string s in new[] { "textMessage: TOWN_INN_SLEEP_AFTER", "textDays: 2\n", "textTime: 06:00", "textCoinCount: 70", "textHp: 100" }) Assert.Contains(s, screen);
    }

    [Fact]
    public void InnWithoutEnoughGoldShowsTheErrorAndReturnsToItsMenu()
    {
        Town();
        // 100 − 95 leaves 5 gold, below the 10 for a rest, so no yes/no dialog opens; the error
        // shows, and 2 seconds later the inn menu is back with gold 5 and the clock still at 07:00
        // from the two moves.
        Player.MinusGold(95);
        Go(3, 1);
        string screen = Tap("TownManager.OnClickSelectButton 1");
        Assert.Contains("textMessage: TOWN_INN_ERROR_GOLD", screen);
        Assert.DoesNotContain("DialogYesNo", screen);
        screen = game.Do("wait 2", "show");
        Assert.Contains("textSelect2: TOWN_INN_SELECT_2", screen);
        Assert.Contains("textCoinCount: 5", screen);
        Assert.Contains("textTime: 07:00", screen);
    }

    // The bar
    [Fact]
    public void BarDrinkHealsAsksOnlyOnceAndShowsAnInterstitialEveryThirdDrink()
    {
        Town();
        // 50 damage leaves 50 HP. The first drink asks, with the dialog's free key, and heals 20
        // to 70; the second needs no dialog and heals to 90. Neither logs an interstitial, and the
        // third, taken by Go(0), does.
        Player.AddDamage(50);
        Go(3, 3, 0);
        // Logged captures standard output, where the ad manager writes its interstitial line.
        string log = GameRun.Logged(() =>
        {
            Assert.Contains("TOWN_BAR_FMT_DIALOG_DRINK_FREE", Tap("TownManager.OnClickSelectButton 0"));
            string screen = Yes(3);
            Assert.Contains("textMessage: TOWN_BAR__INFO", screen);
            Assert.Contains("textHp: 70", screen);
            Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", screen);
            Assert.DoesNotContain("DialogYesNo", Tap("TownManager.OnClickSelectButton 0", 3));
        });
        Assert.DoesNotContain("interstitial", log);
        Assert.Equal(90, Player.PlayerHp);
        log = GameRun.Logged(() => Go(0));
        Assert.Contains("GameAdManager: interstitial", log);
    }

    [Fact]
    public void BarTalkListsWhoIsThereAndOpensTheirScene()
    {
        Town();
        Go(3, 3, 0);
        // Choice 2 in the bar lists who is there, here only PC003, with a cancel choice after it.
        string screen = Go(2);
        Assert.Contains("textMessage: TOWN_BAR__DESC_TALK", screen);
        Assert.Contains("textSelect1: TOWN_BAR__FMT_CHR_NAME PC003_NAME_ORG", screen);
        Assert.Contains("textSelect2: TOWN_BAR__SELECT_TALK_CANCEL", screen);
        Assert.Contains("textName1: PC003_NAME_ORG", screen);
        // Talking to PC003 shows its greeting and raises its friendship to 1; choice 1 then
        // returns to the bar menu with the bottom bar free.
        Assert.Contains("textMessage: PC003_GREETING_01", Go(0));
        Assert.Equal(1, CharacterData.GetInstance().GetCharacterByNameId("PC003_NAME").Friendship);
        Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", Go(1));
        Assert.False(BottomBarLocked());
    }

    // Training
    [Fact]
    public void TrainingBuysALevelWithGold()
    {
        Town();
        // From the back street, choice 1 is the training ground.
        Go(3, 3, 1);
        // Training at level 1 asks 30 gold: 100 − 30 = 70 after the Yes, and the level becomes 2.
        Assert.Contains("TOWN_TRAINING_GROUND_TRAINING_DIALOG_FMT 30", Tap("TownManager.OnClickSelectButton 0"));
        string screen = Yes(6);
        Assert.Contains("textMessage: TOWN_TRAINING_GROUND_TRAINING_END", screen);
        Assert.Contains("textCoinCount: 70", screen);
        Assert.Equal(2, Player.PlayerLv);
    }

    [Fact]
    public void TrainingWithTooLittleGoldIsRefused()
    {
        Town();
        // 100 − 80 = 20 gold is below the 30 asked, so the Yes brings the error dialog, its OK
        // returns to the training menu, and level and gold stay (1, 20).
        Player.MinusGold(80);
        Go(3, 3, 1);
        game.Do("tap TownManager.OnClickSelectButton 0", "wait 1");
        Assert.Contains("TOWN_TRAINING_GROUND_TRAINING_DIALOG_FMT_ERROR 30", Yes());
        Assert.Contains("textSelect1: TOWN_TRAINING_SELECT_1", Ok());
        Assert.Equal((1, 20), (Player.PlayerLv, Player.CoinCount));
    }

    // Mayoh's services
    [Fact]
    public void MayohMovesToTheLastDayAndBackToTheFirstForTenStonesEach()
    {
        Town();
        // 20 stones pay two services at 10 each: moving to day 30 leaves 10, and moving back to
        // day 1 leaves 0 and also heals the 30 damage to 100 HP.
        Player.AddCrystal(20);
        // Choice 0 at Mayoh opens the time menu, in which 1 moves to the last day and 0 goes back
        // to the first; each service ends on Mayoh's main menu.
        Go(0);
        Assert.Contains("MAYOH_DIALOG_MOVE_LAST_DAY_FMT 10", Tap("TownManager.OnClickSelectButton 1"));
        string screen = Yes(8);
        foreach (string s in new[] { "textDays: 30", "textTime: 06:00", "textStoneCount: 10", "textSelect1: TOWN_MAYOH_TIME" }) Assert.Contains(s, screen);

        Player.AddDamage(30);
        game.Do("tap TownManager.OnClickSelectButton 0", "wait 3", "tap TownManager.OnClickSelectButton 0", "wait 1");
        screen = Yes(8);
        foreach (string s in new[] { "textDays: 1\n", "textTime: 06:00", "textStoneCount: 0", "textHp: 100", "textSelect1: TOWN_MAYOH_TIME" }) Assert.Contains(s, screen);
    }

    [Fact]
    public void MayohRefusesAServiceWithTooFewStones()
    {
        Town();
        Player.AddCrystal(9);
        // 9 stones is one short of the 10 asked, so the Yes brings an OK dialog with the stone
        // error, and day and stones stay (1, 9).
        game.Do("tap TownManager.OnClickSelectButton 0", "wait 3", "tap TownManager.OnClickSelectButton 1", "wait 1");
        Assert.Contains("DialogOk(Clone)/textMessage: ERROR_NOT_ENOUGH_STONE", Yes());
        Assert.Contains("textSelect1: TOWN_MAYOH_TIME", Ok());
        Assert.Equal((1, 9), (Player.GetDay(), Player.StoneCount));
    }

    [Fact]
    public void GrowthResetGivesBackTheGrowthPointsForTenStones()
    {
        Town();
        Player.AddCrystal(10);
        // An item level-up gives 6 GP; +2 VIT paid with 4 GP mirrors the status window's 2 GP a
        // point. The reset, Mayoh's choice 2 for 10 stones, puts VIT back to 10 and GP to 6 and
        // uses every stone.
        Player.LevelUpByItem();
        Player.PlusVit(2);
        Player.MinusGp(4);
        Assert.Contains("MAYOH_DIALOG_INIT_PARAM_FMT 10", Tap("TownManager.OnClickSelectButton 2"));
        Yes();
        Assert.Equal((10, 6, 0), (Player.PlayerVit, Player.PlayerGp, Player.StoneCount));
    }

    [Fact]
    public void SoulTransferChangesToAnotherUnlockedCharacter()
    {
        Town();
        Go(1);
        // Selecting asks to confirm PC02; after the Yes the player is character 2 with the PC002
        // job before the OK, and after the OK Mayoh's second greeting shows with the select window
        // gone.
        Assert.Contains("CSW_DIALOG_SELECT_FMT PC02_NAME", Tap("CharacterSelectWindowController.OnClickSelect"));
        Yes();
        Assert.Equal(2, Player.CharacterId);
        Assert.Equal("PC002_JOB", Player.PlayerJob);
        Assert.Contains("CSW_DIALOG_SELECTED_FMT PC02_NAME", game.Show());
        string screen = Ok(3);
        Assert.Contains("textMessage: TOWN_MAYOH_DESC2", screen);
        Assert.Contains("textSelect1: TOWN_MAYOH_TIME", screen);
        Assert.DoesNotContain("characterSelectWindow", screen);
    }

    [Fact]
    public void SoulTransferIsRefusedWhileAWeaponIsEquipped()
    {
        Town();
        // EquipSelect#10 is the first piece in the bag and the lower indexes are the equipped
        // slots, so these taps put 1010 in the weapon slot and close the window.
        Equip.AddTestItem(1010);
        game.Do("tap TownManager.OnClickEquip", "tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip", "tap TownManager.OnClickEquip");
        Assert.NotNull(Equip.GetEquipDataSlotItem(EquipManager.EquipType.Weapon));
        // With a weapon on, choice 1 shows a message instead of character select, and the
        // character stays 1.
        string screen = Go(1);
        Assert.Contains("textMessage: 冥王", screen);
        Assert.Contains("textSelect1: TOWN_MAYOH_TIME", screen);
        Assert.DoesNotContain("characterSelectWindow", screen);
        Assert.Equal(1, Player.CharacterId);
    }

    // The weapon shop
    [Fact]
    public void WeaponShopSellsWhatTheGoldCoversAndNothingElse()
    {
        Town();
        // The weapon shop's slot 0 is piece 1010 for 10 gold; slot 1 costs 1000, more than the 100
        // held, so that buy adds nothing.
        Go(3, 0, 0);
        Tap("EquipSelect#1.OnClickImage");
        Assert.DoesNotContain("SWC_MSG_ITHANKS", Tap("ShopWindowController.OnClickBuy"));   // the 1000 G sword
        Assert.Empty(Equip.ListItem);
        Tap("EquipSelect#0.OnClickImage");
        string screen = Tap("ShopWindowController.OnClickBuy");
        Assert.Contains("shopWindow/textMessage: SWC_MSG_ITHANKS", screen);
        Assert.Contains("textCoinCount: 90", screen);
        Assert.Equal(1010, Equip.ListItem.Single().Id);
        Tap("EquipSelect#0.OnClickImage");
        Tap("ShopWindowController.OnClickBuy");
        // Two buys of the same piece put two separate objects in the bag.
        Assert.NotSame(Equip.ListItem[0], Equip.ListItem[1]);   // each buy is a piece of its own
        Assert.Contains("textSelect1: TOWN_WEAPON_SHOP_SELECT_1", Tap("ShopWindowController.OnClickExit", 3));
    }

    // Both town shops page to a second group.
    [Fact]
    public void BothTownShopsPageToASecondGroup()
    {
        Town();
        // The weapon shop's first group fills slot 3, its second only up to slot 2; the item
        // shop's first group stops before slot 2 and its second reaches slot 3.
        Assert.Contains("shopWindow/slot3/Text: 10", Go(3, 0, 0));
        string screen = Tap("ShopWindowController.OnClickGroupRight");
        Assert.Contains("shopWindow/slot2/Text: 40", screen);
        Assert.DoesNotContain("shopWindow/slot3/", screen);
        Tap("ShopWindowController.OnClickExit", 3);
        Assert.DoesNotContain("itemShopWindow/slot2/", Go(3, 3, 2, 0));
        Assert.Contains("itemShopWindow/slot3/Text: 100", Tap("ItemShopWindowController.OnClickGroupRight"));
    }

    // A shield, an accessory and an axe too heavy for a new character, bought in town.
    [Fact]
    public void ShieldAccessoryAndATooHeavyAxeAreBoughtAndTreatedApart()
    {
        Town();
        Go(3, 0, 0);
        // Slots 2 and 3 of the first group and slot 2 of the second are bought; the last asks to
        // confirm because the character can't use it. The bag then holds 9010, 10 and 2010 in
        // buying order.
        game.Do("tap EquipSelect#2.OnClickImage", "tap ShopWindowController.OnClickBuy", "tap EquipSelect#3.OnClickImage", "tap ShopWindowController.OnClickBuy",
            "tap ShopWindowController.OnClickGroupRight", "tap EquipSelect#2.OnClickImage");
        Assert.Contains("DialogYesNo(Clone)/textMessage: EWC_DIALOG_BUY_CANT_USE_ITEM", Tap("ShopWindowController.OnClickBuy"));
        game.Do("tap DialogYesNo.OnClickButtonYes", "wait 1", "tap ShopWindowController.OnClickExit", "wait 3");
        Assert.Equal(new[] { 9010, 10, 2010 }, Equip.ListItem.Select(i => i.Id));

        Tap("TownManager.OnClickEquip");
        // The axe, third in the bag, is refused on weight; the shield shows a physical block of 5
        // and goes to slot 1, then the ring, now first in the bag, goes to slot 2.
        Tap("EquipSelect#12.OnClickImage");
        Assert.Contains("equipWindow/textMessage: EWC_FMT_EQUIP_ITEM_WEIGHT_OVER", Tap("EquipWindowController.OnClickEquip"));
        Assert.Contains("EWC_LABEL_PHYSICAL_BLOCK 5", Tap("EquipSelect#10.OnClickImage"));
        Assert.Contains("equipWindow/slot1/Text: EWC_WEAPON_NAME_FORMAT EWC_WEAPON_STATUS_TYPE_NORMAL Wooden Shield", Tap("EquipWindowController.OnClickEquip"));
        Tap("EquipSelect#10.OnClickImage");
        Assert.Contains("equipWindow/slot2/Text: EWC_WEAPON_NAME_FORMAT EWC_WEAPON_STATUS_TYPE_NORMAL Silver Ring", Tap("EquipWindowController.OnClickEquip"));
        Tap("TownManager.OnClickEquip");

        // Choice 1 from the weapon shop's menu is the blacksmith, where the equipped ring in slot
        // 2 can't be powered up.
        Go(1);
        Tap("EquipSelect#2.OnClickImage");
        Assert.Contains("equipWindow/textMessage: EWC_CAN_NOT_POWERUP", Tap("EquipWindowController.OnClickPowerUp"));
    }

    // What EquipItem takes off the other hand leaves the weight that the window checks.
    [Fact]
    public void AShieldBesideTheTwoHandedAxeTakesItOffAndOnlyATrueOverweightIsRefused()
    {
        Town();
        Equip.AddTestItem(1010);
        Equip.AddTestItem(2010);
        Equip.AddTestItem(9010);
        Tap("TownManager.OnClickEquip");
        // Sword 1010 is equipped first; the two-handed axe would then make a weight of 27 against
        // the 20 allowed, so it is refused.
        game.Do("tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip");
        Assert.Contains("EWC_FMT_PARAM_OVER_WEIGHT 27 20", Tap("EquipSelect#10.OnClickImage"));
        Assert.Contains("equipWindow/textMessage: EWC_FMT_EQUIP_ITEM_WEIGHT_OVER", Tap("EquipWindowController.OnClickEquip"));

        // With 7 more STR the axe goes on; a shield beside it then takes the two-handed axe off,
        // leaving no weapon and sword and axe in the bag.
        Player.PlusStr(7);
        game.Do("tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip", "tap EquipSelect#11.OnClickImage");
        Assert.Contains("equipWindow/slot1/Text: EWC_WEAPON_NAME_FORMAT EWC_WEAPON_STATUS_TYPE_NORMAL Wooden Shield", Tap("EquipWindowController.OnClickEquip"));
        Assert.Null(Equip.GetEquipSlotItem(EquipManager.EquipType.Weapon));
        Assert.Equal(new[] { 1010, 2010 }, Equip.ListItem.Select(i => i.Id));
    }

    // A change that would take the other hand's piece off keeps it when
    // it is cursed or the bag has no place for it; the window counts a shield that stays.
    [Fact]
    public void TheOtherHandsPieceStaysWhenItIsCursedOrTheBagIsFull()
    {
        // Run once with a cursed shield 9010 and once with a cursed weapon 5010; either way
        // equipping the other piece would take the cursed one off, so it is refused.
        foreach (int cursed in new[] { 9010, 5010 })
        {
            Town();
            Player.PlusStr(-4);
            Player.PlusVit(-5);   // STR 6, weight 11: the sword needs both hands beside the shield
            Equip.AddTestItem(cursed, false, EquipItemInfo.StatusType.Cursed);
            Equip.AddTestItem(cursed == 9010 ? 5010 : 9010);
            Equip.AddTestItem(1010);
            Tap("TownManager.OnClickEquip");
            // The cursed piece is first in the bag and is equipped, and the OK answers the dialog
            // that follows.
            game.Do("tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip", "tap DialogOk.OnClickButtonOk", "wait 1");
            // With the cursed shield on, the sword would make 12 against the weight of 11.
            if (cursed == 9010) Assert.Contains("EWC_FMT_PARAM_OVER_WEIGHT 12 11", Tap("EquipSelect#11.OnClickImage"));
            Tap("EquipSelect#10.OnClickImage");
            Assert.Contains("DialogOk(Clone)/textMessage: EWC_MSG_CANNOT_REMOVE_BY_CURSED", Tap("EquipWindowController.OnClickEquip"));
            // The cursed piece stays in its slot, and the bag keeps its other two pieces.
            Assert.Equal(cursed, Equip.GetEquipSlotItem(cursed == 9010 ? EquipManager.EquipType.Shield : EquipManager.EquipType.Weapon).Id);
            Assert.Equal(2, Equip.ListItem.Count);
        }

        Town();
        Player.PlusStr(7);
        // Ten pieces go in, the sword then the shield are equipped, and two more swords are added,
        // so the bag holds ten again, as many as MaxItemCount allows.
        foreach (int id in new[] { 1010, 9010, 2010, 1010, 1010, 1010, 1010, 1010, 1010, 1010 }) Equip.AddTestItem(id);
        Tap("TownManager.OnClickEquip");
        game.Do("tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip", "tap EquipSelect#10.OnClickImage", "tap EquipWindowController.OnClickEquip");
        Equip.AddTestItem(1010);
        Equip.AddTestItem(1010);
        // Closing and reopening the window lists the two new pieces. The axe, now first in the
        // bag, would send sword and shield to the bag for one place freed, one more than fits, so
        // it is refused and the shield stays.
        game.Do("tap TownManager.OnClickEquip", "tap TownManager.OnClickEquip", "tap EquipSelect#10.OnClickImage");
        Assert.Contains("DialogOk(Clone)/textMessage: EWC_ERROR_EQUIP_FULL", Tap("EquipWindowController.OnClickEquip"));
        Assert.Equal(9010, Equip.GetEquipSlotItem(EquipManager.EquipType.Shield).Id);
        Assert.Equal(Equip.MaxItemCount, Equip.ListItem.Count);
    }

    [Fact]
    public void WeaponShopRefusesToBuyIntoAFullBag()
    {
        Town();
        // With the bag at MaxItemCount the 10-gold buy is refused and gold stays 100.
        for (int i = 0; i < Equip.MaxItemCount; i++) Equip.AddTestItem(1010);
        Go(3, 0, 0);
        Tap("EquipSelect#0.OnClickImage");
        Assert.Contains("DialogOk(Clone)/textMessage: SWC_MSG_ITEM_FULL", Tap("ShopWindowController.OnClickBuy"));
        Assert.Equal(100, Player.CoinCount);
        Assert.Equal(Equip.MaxItemCount, Equip.ListItem.Count);
    }

    // Selling, powering up, storage, identifying, releasing curses
    [Fact]
    public void SellingEquipmentPaysItsPriceAndGivesBackTheBottomBar()
    {
        Town();
        Equip.AddTestItem(1010);
        // Choice 2 from the weapon shop sells; piece 1010 is listed at 2 gold, so gold is 102
        // after the sale and the bag is empty.
        Assert.Contains("equipWindow/slot10/Text: 2", Go(3, 0, 2));
        Tap("EquipSelect#10.OnClickImage");
        Assert.Contains("SW_DIALOG_SELL", Tap("EquipWindowController.OnClickSell"));
        Assert.Contains("equipWindow/textMessage: WS_MSG_THANKS", Yes());
        Assert.Equal(102, Player.CoinCount);
        Assert.Empty(Equip.ListItem);
        Assert.Contains("textSelect1: TOWN_WEAPON_SHOP_SELECT_1", Tap("EquipWindowController.OnClickClose", 3));
        Assert.False(BottomBarLocked());
    }

    [Fact]
    public void PowerUpAddsAPlusForAStoneAndNeedsTheStone()
    {
        Town();
        // One stone pays one power-up of the armor in slot 6 (choice 1 from the weapon shop): it
        // adds 1 to 3 attack and a + to the name. With no stone left the second try is refused and
        // leaves the plus unchanged.
        Player.AddCrystal(1);
        Go(3, 0, 1);
        EquipItemInfo armor = Equip.GetEquipSlotItem(EquipManager.EquipType.Armor);
        Tap("EquipSelect#6.OnClickImage");
        Assert.Contains("EWC_BLACKSMITH_FMT_DIALOG", Tap("EquipWindowController.OnClickPowerUp"));
        Yes();
        Assert.InRange(armor.PlusAtk, 1, 3);
        Assert.Equal(0, Player.StoneCount);
        Assert.Contains("equipWindow/slot6/Text: " + armor.Name, game.Show());
        Assert.Contains("+", armor.Name);

        int plus = armor.PlusAtk;
        Tap("EquipSelect#6.OnClickImage");
        Tap("EquipWindowController.OnClickPowerUp");
        Assert.Contains("equipWindow/textMessage: TE_NO_STONE", Yes());
        Assert.Equal(plus, armor.PlusAtk);
    }

    [Fact]
    public void InnStorageStoresEquipmentAndGivesItBack()
    {
        Town();
        Equip.AddTestItem(1010);
        // At the inn, choice 2 opens the deposit menu, whose 0 stores from the bag and 1 takes out
        // of storage; each window closes back to that menu.
        Go(3, 1, 2, 0);
        Tap("EquipSelect#10.OnClickImage");
        Assert.Contains("EWC_FMT_STORAGE_STORE", Tap("EquipWindowController.OnClickStore"));
        Assert.Empty(Equip.ListItem);
        Assert.Equal(1010, Equip.ListStorage.Single().Id);
        Assert.Contains("textSelect1: TOWN_INN_DEPOSIT_SELECT_1", Tap("EquipWindowController.OnClickClose", 3));
        Assert.False(BottomBarLocked());

        Go(1);
        Tap("EquipSelect#0.OnClickImage");
        Assert.Contains("EWC_FMT_STORAGE_TAKEOUT", Tap("StorageWindowController.OnClickTakeOut"));
        Assert.Empty(Equip.ListStorage);
        Assert.Equal(1010, Equip.ListItem.Single().Id);
        Assert.Contains("textSelect1: TOWN_INN_DEPOSIT_SELECT_1", Tap("StorageWindowController.OnClickExit", 3));
    }

    [Fact]
    public void AlchemyIdentifiesForTwentyGoldAPieceThenHasNothingLeft()
    {
        Town();
        // Two unknown pieces cost 20 gold each, 40 in all, so 100 − 40 = 60, which the restart
        // shows was saved. A second try finds nothing unknown.
        Equip.AddTestItem(10010, true);
        Equip.AddTestItem(10010, true);
        Go(3, 3, 2, 2);
        Assert.Contains("TOWN_GENERAL_SHOP__IDENTIFY 40", Tap("TownManager.OnClickSelectButton 0"));
        string screen = Yes();
        Assert.Contains("textMessage: TOWN_GENERAL_SHOP__IDENTIFY_END", screen);
        Assert.Contains("textSelect1: TOWN_GENERAL_SHOP_SELECT_IDENTIFY", screen);
        Assert.All(Equip.ListItem, item => Assert.False(item.IsUnknown));
        Assert.Contains("textMessage: TOWN_GENERAL_SHOP__NO_UNKNOWN_ITEM", Tap("TownManager.OnClickSelectButton 0"));
        game.Restart();
        game.EnterTown();
        Assert.Equal(60, Player.CoinCount);
    }

    [Fact]
    public void AlchemyReleasesACurseForAHundredGoldAndNotForLess()
    {
        Town();
        // Releasing a curse costs 100; with 99 gold it is refused and the piece stays cursed, and
        // with 100 it is done, leaving 0 gold that is saved across the restart.
        Equip.AddTestItem(1010, false, EquipItemInfo.StatusType.Cursed);
        Player.MinusGold(1);
        Go(3, 3, 2, 2);
        Assert.Contains("TOWN_ARCHEMY_SHOP__RELEASE_CURSE 100", Tap("TownManager.OnClickSelectButton 1"));
        Assert.Contains("textMessage: TOWN_ARCHEMY_SHOP__NO_MONEY", Yes());
        Assert.True(Equip.ListItem[0].IsCursed);

        Player.AddGold(1);
        game.Do("tap TownManager.OnClickSelectButton 1", "wait 1");
        Assert.Contains("textMessage: TOWN_ARCHEMY_SHOP__RELEASE_CURSE_END", Yes());
        Assert.False(Equip.ListItem[0].IsCursed);
        game.Restart();
        game.EnterTown();
        Assert.Equal(0, Player.CoinCount);
    }

    // Items, and equipment from the bottom bar
    [Fact]
    public void GeneralMerchantSellsItemsAndBuysThemBack()
    {
        Town();
        // Item 1 costs 10 (100 → 90) and sells back for 2 (90 → 92); choice 1 from the general
        // shop's menu opens the item window with it listed at 2.
        Go(3, 3, 2, 0);
        Tap("ItemSelect#0.OnClickImage");
        string screen = Tap("ItemShopWindowController.OnClickBuy");
        Assert.Contains("itemShopWindow/textMessage1: SWC_MSG_ITHANKS", screen);
        Assert.Equal(1, ItemManager.GetInstance().ListItem.Single());
        Assert.Contains("textCoinCount: 90", screen);
        Tap("ItemShopWindowController.OnClickExit", 3);

        Assert.Contains("itemWindow/slot0/Text: 2", Go(1));
        Tap("ItemSelect#0.OnClickImage");
        Tap("ItemWindowController.OnClickSell");
        Assert.Contains("itemWindow/textMessage1: IWC_MSG_THANKS", Yes());
        Assert.Empty(ItemManager.GetInstance().ListItem);
        Assert.Equal(92, Player.CoinCount);
        Assert.Contains("textSelect1: TOWN_GENERAL_SHOP_SELECT_1", Tap("ItemWindowController.OnClickClose", 3));
        Assert.False(BottomBarLocked());
    }

    [Fact]
    public void GeneralMerchantRefusesToBuyIntoAFullBag()
    {
        Town();
        ItemManager items = ItemManager.GetInstance();
        // AddItem returns false once the item bag is full, so the loop fills it with item 2;
        // buying item 1 is then refused and gold stays 100.
        while (items.AddItem(2)) { }
        Go(3, 3, 2, 0);
        Tap("ItemSelect#0.OnClickImage");
        Assert.Contains("DialogOk(Clone)/textMessage: SWC_MSG_ITEM_FULL", Tap("ItemShopWindowController.OnClickBuy"));
        Assert.Equal(100, Player.CoinCount);
        Assert.DoesNotContain(1, items.ListItem);
    }

    [Fact]
    public void ItemWindowUsesAPotionOnlyWhenHurtAndDropsAnItem()
    {
        Town();
        ItemManager items = ItemManager.GetInstance();
        // At full HP item 1 is refused and kept; after 50 damage it heals 30 (50 → 80) and is used
        // up, leaving item 2, which is then dropped after a confirm.
        items.AddItem(1);
        items.AddItem(2);
        Tap("TownManager.OnClickItem");
        Tap("ItemSelect#0.OnClickImage");
        Assert.Contains("itemWindow/textMessage1: IWC_ERROR_HP_FULL", Tap("ItemWindowController.OnClickUse"));
        Assert.Equal(2, items.ListItem.Count);

        Player.AddDamage(50);
        Tap("ItemSelect#0.OnClickImage");
        Assert.Contains("textHp: 80", Tap("ItemWindowController.OnClickUse"));
        Assert.Equal(new[] { 2 }, items.ListItem);

        Tap("ItemSelect#0.OnClickImage");
        Assert.Contains("WS_MSG_DROP_CONFIRM", Tap("ItemWindowController.OnClickDrop"));
        Assert.Contains("itemWindow/textMessage1: EWC_FMT_DROP_ITEM Herb", Yes());
        Assert.Empty(items.ListItem);
    }

    [Fact]
    public void BottomBarEquipsAndTakesOffButNotACursedItem()
    {
        Town();
        // Equipping moves 1010 from the bag to slot 0, and taking it off moves it back.
        Equip.AddTestItem(1010);
        Tap("TownManager.OnClickEquip");
        Tap("EquipSelect#10.OnClickImage");
        Assert.Contains("equipWindow/slot0/Text: " + Equip.ListItem[0].Name, Tap("EquipWindowController.OnClickEquip"));
        Assert.Empty(Equip.ListItem);
        Tap("EquipSelect#0.OnClickImage");
        Tap("EquipWindowController.OnClickTakeOff");
        Assert.Null(Equip.GetEquipDataSlotItem(EquipManager.EquipType.Weapon));
        Assert.Equal(1010, Equip.ListItem.Single().Id);

        Equip.AddTestItem(1010, false, EquipItemInfo.StatusType.Cursed);
        // Closing and reopening lists the cursed copy second in the bag; once equipped it can't be
        // taken off, and the other sword stays the only piece in the bag.
        game.Do("tap TownManager.OnClickEquip", "tap TownManager.OnClickEquip", "tap EquipSelect#11.OnClickImage", "tap EquipWindowController.OnClickEquip");
        Tap("EquipSelect#0.OnClickImage");
        Tap("EquipWindowController.OnClickTakeOff");
        Assert.True(Equip.GetEquipDataSlotItem(EquipManager.EquipType.Weapon).IsCursed);
        Assert.Single(Equip.ListItem);
    }

    // Quests
    [Fact]
    public void QuestBoardQuestIsAcceptedThenHandedInForItsReward()
    {
        Town();
        // Choice 1 in the bar is the quest board, listing quests 1 and 2; accepting quest 1 marks
        // it working.
        string screen = Go(3, 3, 0, 1);
        Assert.Contains("textQuestName1: QU001_NAME", screen);
        Assert.Contains("textQuestName2: QU002_NAME", screen);
        Tap("QuestWindowController.OnClickButton 0");
        Assert.Contains("QWC_MSG_ACCEPT_QUEST_FMT QU001_NAME", Tap("QuestWindowController.OnClickAccept"));
        Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", Ok(2));
        Assert.True(QuestManager.GetInstance().IsWorkingQuest(1));

        // With item 1 in the bag, the next opening of the board hands quest 1 in: the item is
        // taken, 50 stones are given, and quest 1 is cleared and leaves the list.
        ItemManager.GetInstance().AddItem(1);
        Assert.Contains("QUEST_CLEAR_NORMALFMT QU001_NAME", Go(1));
        Assert.Contains("QUEST_REWARD_GET", Ok());
        screen = Ok();
        Assert.True(QuestManager.GetInstance().IsClearedQuest(1));
        Assert.Contains("textStoneCount: 50", screen);
        Assert.Contains("QU002_NAME", screen);
        Assert.DoesNotContain("QU001_NAME", screen);
        Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", Tap("QuestWindowController.OnClickCancel", 2));
        game.Restart();
        game.EnterTown();
        Assert.Empty(ItemManager.GetInstance().ListItem);   // the handed-in Potion stays handed in
    }

    [Fact]
    public void CharacterQuestIsTakenInTalkAndClearedAtTheBoard()
    {
        Town();
        // In the bar's talk, PC003's choice 0 offers quest 3; with item 2 in the bag the board
        // hands it in, ends the character's scene, unlocks the character and takes the item.
        Go(3, 3, 0, 2, 0);
        Assert.Contains("QWC_MSG_ACCEPT_QUEST_FMT QU003_NAME", Go(0));
        Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", Ok(3));
        Assert.True(QuestManager.GetInstance().IsWorkingQuest(3));

        ItemManager.GetInstance().AddItem(2);
        Go(1);
        Ok();
        Assert.Contains("QUEST_CLEAR_CHARA_FMT", game.Show());
        string screen = Ok(3);
        Assert.Contains("textMessage: PC003_END", screen);
        Assert.Contains("textSelect1: TOWN_BAR_SELECT_1", screen);
        Assert.True(CharacterData.GetInstance().GetCharacterByNameId("PC003_NAME").IsUnlock);
        Assert.Empty(ItemManager.GetInstance().ListItem);
    }

    // The status window
    // The material and equipment quests, whose stages are dungeons 6 and 7.
    [Fact]
    public void MaterialAndEquipmentQuestsUnlockDungeonsSixAndSevenAndAreHandedIn()
    {
        Town();
        // Buying piece 1010 puts the hammer for the equipment quest in the bag before the board is
        // opened.
        Go(3, 0, 0);
        game.Do("tap EquipSelect#0.OnClickImage", "tap ShopWindowController.OnClickBuy", "tap ShopWindowController.OnClickExit", "wait 3");
        // Quest 5 is fourth on the board's first page and quest 6 first on the next.
        Assert.Contains("textQuestName4: QU005_NAME", Go(3, 3, 0, 1));
        Assert.Contains("textQuestName1: QU006_NAME", Tap("QuestWindowController.OnClickNext"));
        Tap("QuestWindowController.OnClickButton 0");
        game.Do("tap QuestWindowController.OnClickAccept", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 2");

        // The hammer in the bag hands in the equipment quest at the next opening of the board.
        Assert.Contains("QUEST_CLEAR_NORMALFMT QU006_NAME", Go(1));
        Assert.Contains("QUEST_REWARD_GET QWC_REWARD_ITEM_FMT Seal Charm 1", Ok());
        Ok();
        Assert.Empty(Equip.ListItem);
        Tap("QuestWindowController.OnClickButton 3");
        game.Do("tap QuestWindowController.OnClickAccept", "wait 1", "tap DialogOk.OnClickButtonOk", "wait 2");

        // A stone from the dungeon hands in the material quest.
        MaterialManager.GetInstance().AddItem(1, 1);
        Assert.Contains("QUEST_CLEAR_NORMALFMT QU005_NAME", Go(1));
        Ok();
        Ok();
        // Handing in quest 5 takes the material, leaving a count of 0.
        Assert.Equal(0, MaterialManager.GetInstance().GetCount(1));
        Tap("QuestWindowController.OnClickCancel", 2);
        // Back at the back street, the move list shows dungeons 7 and 6 as its first two buttons.
        string screen = Go(3, 3) + Tap("TownManager.OnClickMove");
        Assert.Contains("button0/TextName: Dungeon 7", screen);
        Assert.Contains("button1/TextName: Dungeon 6", screen);
    }

    [Fact]
    public void StatusWindowRaisesAStatWhileTheGrowthPointsLast()
    {
        Town();
        // An item level-up gives 6 GP, and UpdateStatus refreshes the window before it opens.
        Player.LevelUpByItem();
        PlayerStatus.GetInstance().UpdateStatus();
        Assert.Contains("textGp: 6", Tap("TownManager.OnClickStatus"));
        // Each right tap costs 2 GP for 1 VIT and 10 max HP: 6 → 4 GP, 10 → 11 VIT, 100 → 110 HP.
        // Of the three more taps two spend the last 4 GP and the third finds none, leaving (13,
        // 0).
        string screen = Tap("PlayerStatus.OnClickRButton");
        foreach (string s in new[] { "textStaminaPt: 11", "textGp: 4", "textHpMax: 110" }) Assert.Contains(s, screen);
        game.Do("tap PlayerStatus.OnClickRButton", "tap PlayerStatus.OnClickRButton", "tap PlayerStatus.OnClickRButton");
        Assert.Equal((13, 0), (Player.PlayerVit, Player.PlayerGp));
    }

    // Settings
    [Fact]
    public void SettingsKeepTextSpeedFlashAndMusic()
    {
        Town();
        game.Do("tap TownManager.OnClickSetting", "wait 1");
        SettingWindowController setting = game.Find<SettingWindowController>();
        // A chosen option is drawn green; text speed 3, flash off and music on are read back from
        // SettingData after the restart.
        game.Do("tap SettingWindowController.OnClickTextSpeed 3", "tap SettingWindowController.OnClickFlash False");
        Assert.Equal(Color.green, GameRun.Field<Text>(setting, "textSpeed3").color);
        Assert.Equal(Color.green, GameRun.Field<Text>(setting, "textFlashOff").color);

        // Turning music off stops the BGM source, and turning it on plays it again.
        AudioSource bgm = GameRun.Field<AudioSource>(SoundManager.GetInstance(), "audioSourceBGM");
        Assert.True(bgm.isPlaying);
        game.Do("tap SettingWindowController.OnClickBGM False");
        Assert.False(bgm.isPlaying);
        game.Do("tap SettingWindowController.OnClickBGM True");
        Assert.True(bgm.isPlaying);

        game.Restart();
        Assert.Equal((3, false, true), (SettingData.GetTextSpeed(), SettingData.IsEnableFlash(), SettingData.IsEnableBGM()));
    }

    [Fact]
    public void SettingsShowTheTutorialAndGoBackToTheTitle()
    {
        Town();
        // The tutorial from settings is also made under the Canvas; after it closes, back to title
        // loads the Title scene within 3 seconds.
        game.Do("tap TownManager.OnClickSetting", "tap SettingWindowController.OnClickTutorial", "wait 0.1");
        Assert.Equal("Canvas", game.Find<TutorialManager>().transform.parent.name);
        game.Do("tap TutorialManager.OnClickClose", "tap SettingWindowController.OnClickBackToTitle", "wait 3");
        Assert.Equal("Title", Scene());
    }

    // Day 30
    [Fact]
    public void SleepingPastTheLastDayIsTimeOverAndMayohStartsDayOne()
    {
        Town();
        // On day 30, two moves bring the clock to 07:00; sleeping at the inn would pass the last
        // day, so Mayoh's time-over shows at 23:59 of day 30. Choice 0 then starts again at 06:00
        // of day 1.
        Player.MoveLastDay();
        Go(3, 1);
        game.Do("tap TownManager.OnClickSelectButton 0", "wait 1");
        string screen = Yes(10);
        foreach (string s in new[] { "textMessage: TOWN_MAYOH_TIME_OVER", "textDays: 30", "textTime: 23:59" }) Assert.Contains(s, screen);
        Go(0);
        screen = game.Do("wait 8", "show");
        foreach (string s in new[] { "textMessage: TOWN_MAYOH_DESC", "textDays: 1\n", "textTime: 06:00" }) Assert.Contains(s, screen);
    }

    [Fact]
    public void MovingPastTheLastDayIsTimeOver()
    {
        Town();
        Player.MoveLastDay();
        // 06:00 plus 18 hours is past the end of day 30, so the next move shows time over.
        Player.AddTimeMinutes(18 * 60);
        Assert.Contains("textMessage: TOWN_MAYOH_TIME_OVER", Go(3));
    }

    // The ending
    [Fact]
    public void EndingPlaceShowsMayohsEndingThenLoadsTheEndingScene()
    {
        Town();
        // A saved town place of EndingMayoh makes the next start show Mayoh's ending; going on
        // loads EndingScene, and the saved place is then Mayoh.
        Player.currentTownPlace = "EndingMayoh";
        Player.Save(true);
        game.Restart();
        game.EnterTown();
        Assert.Contains("textMessage: ENDING_MAYOH_01", game.Show());
        Go(0);
        game.Do("wait 3");
        Assert.Equal("EndingScene", Scene());
        Assert.Equal("Mayoh", PreviewLabs.PlayerPrefs.GetString("Story.PlayerData.TownPlace"));
    }

    // Rules in the town's code

    [Fact]
    public void ShopOpensOnItsFirstPageAfterPagingInAnotherShop()
    {
        game = new GameRun();
        game.EnterTown();
        ItemShopWindowController shop = GameRun.Field<ItemShopWindowController>(game.Find<TownManager>(), "itemShopWindowController");
        // The item shop is opened by hand with a list of two ids, paged right and closed, then
        // opened with one id; it must start again on group 0 with item 3 in its first slot.
        shop.OpenWindow("1;2");
        game.Do("tap ItemShopWindowController.OnClickGroupRight", "tap ItemShopWindowController.OnClickExit");
        shop.OpenWindow("3");
        Assert.Equal(0, GameRun.Field<int>(shop, "currentGroup"));
        Assert.Equal(3, GameRun.Field<ItemSelect[]>(shop, "listItemSelect")[0].ItemId);
    }

    [Fact]
    public void AConditionRowWithoutAConditionIsFalse()
    {
        game = new GameRun();
        game.EnterTown();
        ScenarioManager scenario = game.Find<ScenarioManager>();
        int row = GameRun.Field<int>(scenario, "currentScenerioId");
        // A null or empty condition must not jump, so the scenario row stays where it was.
        scenario.IfJump(new Entity_ScenarioData.Param { Data = null, Data2 = "Street" });
        scenario.IfJump(new Entity_ScenarioData.Param { Data = "", Data2 = "Street" });
        Assert.Equal(row, GameRun.Field<int>(scenario, "currentScenerioId"));
    }

    [Fact]
    public void EnglishTextTypesTheMultipliedNumberOfCharactersATick()
    {
        game = new GameRun();
        game.Do("tap TitleManager.OnClickLanguageEnglish");
        game.EnterTown();
        TextMessageManager messages = game.Find<TextMessageManager>();
        UnityEngine.UI.Text text = GameRun.Field<UnityEngine.UI.Text>(messages, "textMessage");
        // Two reads 0.03 seconds apart are expected to differ by one typing step, which in English
        // adds textEffectCharNum × textEffectCharNumMultiple characters.
        messages.SetMessageWithEffect("abcdefghijklmnopqrstuvwxyz");
        game.Do("wait 0.2");
        int first = text.text.Length;
        game.Do("wait 0.03");
        Assert.Equal(messages.textEffectCharNum * messages.textEffectCharNumMultiple, text.text.Length - first);
    }

    [Fact]
    public void RestartingFromTheFirstDayForgetsClearedDungeonsForGood()
    {
        game = new GameRun();
        game.EnterTown();
        // Dungeon 1 is cleared and 10 stones pay for going back to day 1 through Mayoh's time
        // menu; after that and a restart, dungeon 1 no longer counts as cleared.
        DungeonManager.GetInstance().AddClearedDungeon(1);
        PlayerData.GetInstance().AddCrystal(10, true);
        game.Do("tap TownManager.OnClickSelectButton 0", "tap TownManager.OnClickSelectButton 0", "tap DialogYesNo.OnClickButtonYes", "wait 8");
        game.Restart();
        Assert.False(DungeonManager.GetInstance().IsCleared(1));
    }
}
