/*
 * Drives the store windows opened from the town's settings: buying magic stones, removing ads and
 * boosting growth, restoring purchases, and watching an ad for free stones. A purchase is expected
 * to be declined unless StandInStore.PayNextPurchase is called before it. Restart starts the
 * program again on the same saves, so what a paid purchase gave is checked there to prove it was
 * saved.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests
{
    /// <summary>
    /// Every test here starts from the settings window over a new game's town.
    /// </summary>
    static GameRun InSettings()
    {
        GameRun game = new GameRun();
        game.EnterTown();
        game.Do("tap TownManager.OnClickSetting");
        return game;
    }

    [Fact]
    public void StoneStoreAnswersUnpaidShowsTheFailureAndUnlocks()
    {
        GameRun game = InSettings();
        // No payment is armed, so the 50-stone purchase is expected to come back declined once the
        // 2-second wait has run.
        game.Do("tap SettingWindowController.OnClickAddMagicStone", "tap StoneAddWindowController.OnClick50", "wait 2");
        StoneAddWindowController window = game.Find<StoneAddWindowController>();
        Assert.Contains("textMessage: P_ERROR_PAYMENT_DECLINED", game.Show());
        Assert.Equal(0, PlayerData.GetInstance().StoneCount);
        // The stone window's button lock is still set while the failure dialog shows; after its OK
        // the exit tap closes the window.
        Assert.True(GameRun.Field<bool>(window, "isLockButton"));
        game.Do("tap DialogOk.OnClickButtonOk", "tap StoneAddWindowController.OnClickExit");
        Assert.False(window.gameObject.activeSelf);
    }

    [Fact]
    public void PaidStonesAndTheirBonusGoldAreAddedAndSaved()
    {
        GameRun game = InSettings();
        // Arms the store so that the next purchase is paid.
        StandInStore.PayNextPurchase();
        game.Do("tap SettingWindowController.OnClickAddMagicStone", "tap StoneAddWindowController.OnClick50", "wait 2");
        Assert.Contains("textMessage: OWC_THANKS_PURCHASE", game.Show());
        game.Restart();
        Assert.Equal(50, PlayerData.GetInstance().StoneCount);
        // A new game holds 100 gold; the 50-stone pack also gives 2000 bonus gold, so 2100. Both
        // counts are read after the restart, so they must have been saved.
        Assert.Equal(100 + 2000, PlayerData.GetInstance().CoinCount);
    }

    [Fact]
    public void AdRemovalIsRefusedUnpaidAndKeptAfterARestartOncePaid()
    {
        GameRun game = InSettings();
        game.Do("tap SettingWindowController.OnClickRemoveAds", "tap RemoveAdsWindowController.OnClickRemoveAds", "wait 2");
        Assert.Contains("textMessage: P_ERROR_PAYMENT_DECLINED", game.Show());
        Assert.False(PlayerData.GetInstance().IsDeletedAd);
        // Each paid purchase needs its own call: one for removing ads, a second for the growth
        // boost.
        StandInStore.PayNextPurchase();
        game.Do("tap DialogOk.OnClickButtonOk", "tap RemoveAdsWindowController.OnClickRemoveAds", "wait 2");
        StandInStore.PayNextPurchase();
        game.Do("tap DialogOk.OnClickButtonOk", "tap RemoveAdsWindowController.OnClickBoostGrowth", "wait 2", "tap DialogOk.OnClickButtonOk");
        game.Restart();
        Assert.True(PlayerData.GetInstance().IsDeletedAd);
        Assert.True(PlayerData.GetInstance().IsGrowthBoost);
    }

    [Fact]
    public void RestoringPurchasesIsNotSupportedHereAndTheWindowCanBeLeft()
    {
        GameRun game = InSettings();
        // The restore result appears only in the log, so the commands run inside Logged, which
        // captures standard output and standard error.
        string log = GameRun.Logged(() => game.Do("tap SettingWindowController.OnClickRemoveAds", "tap RemoveAdsWindowController.OnClickRestoreItem", "wait 2"));
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", log);
        // After the OK and the exit the screen dump no longer lists the remove-ads window.
        Assert.DoesNotContain("removeAdsWindow", game.Do("tap DialogOk.OnClickButtonOk", "wait 1", "tap RemoveAdsWindowController.OnClickExit", "wait 1", "show"));
    }

    [Fact]
    public void AWatchedAdGivesFiveStonesAndHidesTheButtonForAnHour()
    {
        GameRun game = InSettings();
        // The ad is watched from the stone window, and the 1.5-second wait runs before the stone
        // count and the timer are read.
        game.Do("tap SettingWindowController.OnClickAddMagicStone", "tap OnAdTimeClick.onBtnClick", "wait 1.5");
        OnAdTimeClick ad = game.Find<OnAdTimeClick>();
        Assert.Contains("textStoneCount: 5", game.Show());
        // The countdown starts one second under an hour, and the watch button stays hidden until
        // 3600 seconds have passed, after which the fishTime pref reads 0.
        Assert.Equal("剩余时间：59:59", ad.TimeInfo.text);
        Assert.False(ad.WatchBtn.gameObject.activeSelf);
        game.Do("wait 3600");
        Assert.True(ad.WatchBtn.gameObject.activeSelf);
        Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt("fishTime"));
    }
}
