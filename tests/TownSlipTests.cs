using Xunit;

public class TownSlipTests
{
    [Fact]
    public void ShopOpensOnItsFirstPageAfterPagingInAnotherShop()
    {
        GameRun game = new GameRun();
        game.EnterTown();
        ItemShopWindowController shop = GameRun.Field<ItemShopWindowController>(game.Find<TownManager>(), "itemShopWindowController");
        shop.OpenWindow("1;2");
        game.Do("tap ItemShopWindowController.OnClickGroupRight", "tap ItemShopWindowController.OnClickExit");
        shop.OpenWindow("3");
        Assert.Equal(0, GameRun.Field<int>(shop, "currentGroup"));
        Assert.Equal(3, GameRun.Field<ItemSelect[]>(shop, "listItemSelect")[0].ItemId);
    }

    [Fact]
    public void AConditionRowWithoutAConditionIsFalse()
    {
        GameRun game = new GameRun();
        game.EnterTown();
        ScenarioManager scenario = game.Find<ScenarioManager>();
        int row = GameRun.Field<int>(scenario, "currentScenerioId");
        scenario.IfJump(new Entity_ScenarioData.Param { Data = null, Data2 = "Street" });
        scenario.IfJump(new Entity_ScenarioData.Param { Data = "", Data2 = "Street" });
        Assert.Equal(row, GameRun.Field<int>(scenario, "currentScenerioId"));
    }

    [Fact]
    public void EnglishTextTypesTheMultipliedNumberOfCharactersATick()
    {
        GameRun game = new GameRun();
        game.Do("tap TitleManager.OnClickLanguageEnglish");
        game.EnterTown();
        TextMessageManager messages = game.Find<TextMessageManager>();
        UnityEngine.UI.Text text = GameRun.Field<UnityEngine.UI.Text>(messages, "textMessage");
        messages.SetMessageWithEffect("abcdefghijklmnopqrstuvwxyz");
        game.Do("wait 0.2");
        int first = text.text.Length;
        game.Do("wait 0.03");
        Assert.Equal(messages.textEffectCharNum * messages.textEffectCharNumMultiple, text.text.Length - first);
    }

    [Fact]
    public void RestartingFromTheFirstDayForgetsClearedDungeonsForGood()
    {
        GameRun game = new GameRun();
        game.EnterTown();
        DungeonManager.GetInstance().AddClearedDungeon(1);
        PlayerData.GetInstance().AddCrystal(10, true);
        game.Do("tap TownManager.OnClickSelectButton 0", "tap TownManager.OnClickSelectButton 0", "tap DialogYesNo.OnClickButtonYes", "wait 8");
        game.Do("tap TownManager.OnClickSetting", "tap SettingWindowController.OnClickFlash False");
        game.Restart();
        Assert.False(DungeonManager.GetInstance().IsCleared(1));
    }
}
