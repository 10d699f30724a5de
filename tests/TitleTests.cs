/*
 * Tests the Title scene: its boot with version text, music and a fading top panel, the nine-page
 * story, the option, staff-credit and tutorial panels, and the three links. StartModeTests then
 * starts the story and challenge modes and checks the kept language choice. Each test builds a new
 * GameRun, so the scene, the statics and the save folder start fresh; Restart quits and starts
 * again on the same save folder to see what was saved.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class TitleTests
{
    [Fact]
    public void TitleBootsWithVersionMusicAndFadedInTopPanel()
    {
        GameRun game = new GameRun();
        TitleManager title = game.Find<TitleManager>();
        // Right after boot the input guard panel is active; one second later the top panel's alpha
        // has reached 1 and the guard is gone.
        Assert.True(GameRun.Field<GameObject>(title, "panelInputGuard").activeSelf);
        game.Do("wait 1");
        Assert.Contains("textVersion: Ver" + Application.version, game.Show());
        Assert.Equal(SoundManager.BGM.Title, SoundManager.GetInstance().GetCurrentBGM());
        Assert.Equal(1f, GameRun.Field<GameObject>(title, "panelTop").GetComponent<CanvasGroup>().alpha);
        Assert.False(GameRun.Field<GameObject>(title, "panelInputGuard").activeSelf);
    }

    [Fact]
    public void StoryShowsNinePagesThenReturnsToTop()
    {
        GameRun game = new GameRun();
        game.Do("wait 1", "tap TitleManager.OnClickStory");
        // Each page is read 3 seconds after the previous tap and then skipped; its text key
        // carries the page number, SC_STORY01 to SC_STORY09.
        for (int page = 1; page <= 9; page++)
        {
            Assert.Contains("textStory: SC_STORY0" + page, game.Do("wait 3", "show"));
            game.Do("tap TitleManager.OnClickSkip");
        }
        // After the ninth skip, 4 seconds are enough for the story panel to close and the top
        // panel to come back.
        game.Do("wait 4");
        TitleManager title = game.Find<TitleManager>();
        Assert.False(GameRun.Field<GameObject>(title, "panelStory").activeSelf);
        Assert.True(GameRun.Field<GameObject>(title, "panelTop").activeSelf);
    }

    [Fact]
    public void OptionStaffCreditAndBackPanelsSwitch()
    {
        GameRun game = new GameRun();
        TitleManager title = game.Find<TitleManager>();
        game.Do("wait 1", "tap TitleManager.OnClickOption", "wait 1");
        Assert.True(GameRun.Field<GameObject>(title, "panelOption").activeSelf);
        Assert.False(GameRun.Field<GameObject>(title, "panelTop").activeSelf);
        // Staff credit opens from the option panel, and each back button returns one level: staff
        // credit to option, option to top.
        Assert.Contains("textStaffCredit: TM_STAFF_CREDIT_DESC", game.Do("tap TitleManager.OnClickStaffCredit", "wait 1", "show"));
        game.Do("tap TitleManager.OnClickBackOption", "wait 1");
        Assert.True(GameRun.Field<GameObject>(title, "panelOption").activeSelf);
        Assert.False(GameRun.Field<GameObject>(title, "panelStaffCredit").activeSelf);
        game.Do("tap TitleManager.OnClickBackTop", "wait 1");
        Assert.True(GameRun.Field<GameObject>(title, "panelTop").activeSelf);
        Assert.False(GameRun.Field<GameObject>(title, "panelOption").activeSelf);
    }

    [Fact]
    public void TutorialOverlayPagesWrapAndCloses()
    {
        GameRun game = new GameRun();
        // The tutorial is made under the Canvas, and the 0.1-second wait lets it appear before it
        // is looked up.
        game.Do("wait 1", "tap TitleManager.OnClickTutorial", "wait 0.1");
        TutorialManager tutorial = game.Find<TutorialManager>();
        Assert.Equal("Canvas", tutorial.transform.parent.name);
        GameObject[] pages = GameRun.Field<GameObject[]>(tutorial, "listTutorialPage");
        Assert.True(pages[0].activeSelf);
        // Back from the first page wraps to the last, and Next from the last wraps to the first.
        game.Do("tap TutorialManager.OnClickBack");
        Assert.True(pages[pages.Length - 1].activeSelf);
        Assert.False(pages[0].activeSelf);
        game.Do("tap TutorialManager.OnClickNext");
        Assert.True(pages[0].activeSelf);
        game.Do("tap TutorialManager.OnClickClose");
        // Closing destroys the tutorial, and a destroyed Unity component compares equal to null
        // under Unity's overloaded ==.
        Assert.True(tutorial == null);
    }

    [Fact]
    public void LinksOpenTheUrlsFromTheStringTable()
    {
        GameRun game = new GameRun();
        // Each opened link shows up as an OpenURL line in the captured log; the pattern takes the
        // three URLs from the string table in tap order and allows any other lines between them.
        string log = GameRun.Logged(() => game.Do("tap TitleManager.OnClickPrivacyPolicy", "tap TitleManager.OnClickMail", "tap TitleManager.OnClickTwitter"));
        Assert.Matches("OpenURL: " + StringData.Get(Str.TW_PRIVACY_POLICY_URL) + "\n(.*\n)*OpenURL: " + StringData.Get(Str.TW_MAIL_URL)
            + "\n(.*\n)*OpenURL: " + StringData.Get(Str.TW_TWITTER_RALNELIN_URL) + "\n", log);
    }
}

/// <summary>
/// Starts the game's modes from the title and checks which scene they land in and what the mode's
/// saves hold.
/// </summary>
public class StartModeTests
{
    /// <summary>
    /// Name of the scene now active, used to see where a mode start lands.
    /// </summary>
    static string Scene() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

    [Fact]
    public void StoryModePlaysTheStoryOnceThenGoesStraightToTown()
    {
        GameRun game = new GameRun();
        // The first story-mode start plays the story from its first page before the town.
        game.Do("wait 1", "tap TitleManager.OnClickStoyMode", "wait 3");
        Assert.Contains("textStory: SC_STORY01", game.Show());
        game.EnterTown();
        Assert.Equal("Town", Scene());
        // Reaching the town saves the town place under a key that begins with the play mode, Story
        // here.
        Assert.True(PreviewLabs.PlayerPrefs.HasKey("Story.PlayerData.TownPlace"));
        Assert.Contains("textMessage: TOWN_MAYOH_DESC", game.Show());

        game.Restart();
        // On the same saves the story is not played again: 3 seconds after the tap the scene is
        // already Town.
        game.Do("wait 1", "tap TitleManager.OnClickStoyMode", "wait 3");
        Assert.Equal("Town", Scene());
    }

    [Fact]
    public void LanguageChoiceIsKeptAfterARestart()
    {
        GameRun game = new GameRun();
        // Choosing English switches the string table and draws the Japanese label white; the
        // choice is still in force after the restart until Japanese is chosen.
        game.Do("wait 1", "tap TitleManager.OnClickLanguage", "tap TitleManager.OnClickLanguageEnglish");
        Assert.False(StringData.IsLangJp());
        TitleManager title = game.Find<TitleManager>();
        Assert.Equal(Color.white, GameRun.Field<UnityEngine.UI.Text>(title, "textJapanese").color);
        game.Restart();
        Assert.False(StringData.IsLangJp());
        game.Do("wait 1", "tap TitleManager.OnClickLanguageJapanese");
        Assert.True(StringData.IsLangJp());
    }

    [Fact]
    public void ChallengeModeKeepsItsSavesApartFromStory()
    {
        GameRun game = new GameRun();
        game.EnterTown();
        // Story gold goes 100 + 400 = 500 and is saved. The challenge game then starts from its
        // own 100 under Challenge-prefixed keys, and Story.PlayerData.Coin still reads 500.
        PlayerData.GetInstance().AddGold(400);
        PlayerData.GetInstance().Save(true);
        game.Restart();
        game.EnterTown("OnClickChallengeMode");
        Assert.Equal("Town", Scene());
        Assert.Equal(SettingData.Mode.Challenge, SettingData.PlayMode);
        Assert.Equal(100, PlayerData.GetInstance().CoinCount);
        Assert.True(PreviewLabs.PlayerPrefs.HasKey("Challenge.PlayerData.Coin"));
        Assert.Equal(500, PreviewLabs.PlayerPrefs.GetInt("Story.PlayerData.Coin"));
    }
}
