// Stand-in for the ad service (GameAdManager of the GameWorks library; not its code). It shows no ad:
// a rewarded video is reported watched on the next frame, an interstitial is only logged.
using System;
using System.Collections;
using UnityEngine;

public class GameAdManager : com.norriria.gameworks.SingletonMono<GameAdManager>
{
    /// <summary>An interstitial is shown every InstCounter-th time its caller counts up to it.</summary>
    public static int InstCounter = 3;

    public void ShowVideo(Action onSuccess, Action onFailure)
    {
        StartCoroutine(ReportWatched(onSuccess));
    }

    IEnumerator ReportWatched(Action onSuccess)
    {
        yield return null;
        Debug.Log("GameAdManager: rewarded video watched (no ad in this build)");
        onSuccess();
    }

    public void ShowInterstitial()
    {
        Debug.Log("GameAdManager: interstitial (no ad in this build)");
    }
}
