/*
 * Runs a once-per-hour reward countdown for watching a video ad. On enable it derives the
 * remaining seconds from the end time kept in PlayerPrefs under fishTime and starts TimeCountDown,
 * which updates the label each second and shows the watch button only when the time is used up.
 * After a successful ad the start and end times are stored, five crystals are added and a new
 * countdown starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.norriria.gameworks;
using UnityEngine;
using UnityEngine.UI;

public class OnAdTimeClick : MonoBehaviour
{
    private PlayerData playerData;

    public Text TimeInfo;
    public Button WatchBtn;

    void Start()
    {
    }

    private void OnEnable()
    {
        StartCoroutine("TimeCountDown", updataTime(GetTimeStamp()));

    }

    void Update()
    {

    }

    /**
     * 更新用时间
     */
    public int updataTime(int nowTime)
    {
        // A stored 0 means no active period; otherwise the result is the end time minus now, e.g.
        // an end 3600 seconds away gives 3600.
        int fishtime = PlayerPrefs.GetInt("fishTime");

        //没看过广告
        if (fishtime == 0)
        {
            TimeInfo.text = "观看广告可以获得5个魔石（一小时一次）";
            return 0;
        }

        else
        {
            return fishtime - nowTime;
        }
    }

    /**
     * 广告按钮点击
     */
    public void onBtnClick()
    {
        //显示广告
        //记录时间
        //播放广告时间
        //广告播放完成
        //回调函数
        //播放成功回调
        if (PlayerPrefs.GetInt("getTime") == 0)
        {
            SingletonMono<GameAdManager>.Instance.ShowVideo(() =>
            {

                int getTime = GetTimeStamp();
                PlayerPrefs.SetInt("getTime", getTime);
                PlayerPrefs.SetInt("fishTime", getTime + 3600);
                GetReward();
                StartCoroutine("TimeCountDown", updataTime(getTime));

            }, () =>
                {
                    //播放失败回调

                });
        }
    }


    /**
     *奖励获取 
     */
    private void GetReward()
    {
        PlayerData.GetInstance().AddCrystal(5);
        PlayerStatus.GetInstance().UpdateStatus();
    }

    /**
     * 获取当前时间戳
     */
    public int GetTimeStamp()
    {
        // Seconds since the Unix epoch taken from local time, rounded to int by Convert.ToInt32.
        return Convert.ToInt32((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
    }


    /**
     * 倒计时
     */
    IEnumerator TimeCountDown(int time)
    {
        while (true)
        {

            // For 125 seconds this gives 2 minutes and 5 seconds, shown as 2:05.
            int min = time / 60;
            float second = time % 60;
            TimeInfo.text = "剩余时间：" + min + ":" + string.Format("{0:00}", second);
            //倒计时结束后重置
            if (time <= 0)
            {
                TimeInfo.text = "观看广告可以获得5个魔石（一小时一次）";
                PlayerPrefs.SetInt("getTime", 0);
                PlayerPrefs.SetInt("fishTime", 0);
                WatchBtn.gameObject.SetActive(true);
                yield break;
            }

            else
            {
                WatchBtn.gameObject.SetActive(false);
                time--;
                yield return new WaitForSeconds(1);
            }

        }
    }



}
