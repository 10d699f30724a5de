/*
 * Checks PlayerData's levelling and its thirty-day clock directly, with no taps: experience
 * against the level table, then day, hour and minute through midnight, the last day and a restart
 * from day one.
 */
using Xunit;

public class PlayerDataTests
{
    /// <summary>
    /// A new GameRun resets the program's static state and save folder, so GetInstance gives a
    /// first-start player; Story mode is set because the play mode picks which set of saves is
    /// used.
    /// </summary>
    static PlayerData NewGame()
    {
        new GameRun();
        SettingData.PlayMode = SettingData.Mode.Story;
        return PlayerData.GetInstance();
    }

    [Fact]
    public void ExpReachingTheLevelRowLevelsUpAndGivesTheGrowTypesPoints()
    {
        PlayerData player = NewGame();
        // One point short of the table's amount must not allow a level-up and the exact amount
        // must, so reaching the threshold is enough.
        int need = LevelData.GetInstance().GetNextExperienceByLevelUp(1);
        player.AddExp(need - 1);
        Assert.False(player.isCanLeveUp());
        player.AddExp(1);
        Assert.True(player.isCanLeveUp());
        player.LevelUp();
        Assert.Equal(2, player.PlayerLv);
        // Growth points come from the level table's row for level 2 under the Precocious grow
        // type, the type a new player is expected to have.
        Assert.Equal(LevelData.GetInstance().GetGrowPointByGrowTypeAndLevel(PlayerData.GrowType.Precocious, 2), player.PlayerGp);
        Assert.True(player.PlayerGp > 0);
    }

    [Fact]
    public void DaysRollOverAtMidnightAndTheThirtiethDayEndsTheCycle()
    {
        PlayerData player = NewGame();
        Assert.Equal((1, 6, 0), (player.GetDay(), player.GetHour(), player.GetMinute()));
        // A new game starts at 06:00 of day 1; 18 × 60 minutes later is 00:00 of day 2, which
        // counts as both night and midnight.
        player.AddTimeMinutes(18 * 60);
        Assert.Equal((2, 0), (player.GetDay(), player.GetHour()));
        Assert.True(player.IsNight() && player.IsMidNight());
        player.MoveLastDay();
        Assert.Equal((30, 6), (player.GetDay(), player.GetHour()));
        player.AddTimeMinutes(18 * 60);
        // Past the end of day 30 the true day can be 30 or more, while SetLastMinutes pins the
        // shown clock to 23:59 of day 30.
        Assert.True(player.GetTrueDay() >= 30);
        player.SetLastMinutes();
        Assert.Equal((30, 23, 59), (player.GetDay(), player.GetHour(), player.GetMinute()));
        player.AddDamage(10);
        // Restarting goes back to 06:00 of day 1 and heals the 10 damage, so HP equals its maximum
        // again.
        player.RestartFromFirstDay();
        Assert.Equal((1, 6), (player.GetDay(), player.GetHour()));
        Assert.Equal(player.PlayerMaxHp, player.PlayerHp);
    }
}
