/*
 * Plays background music and sound effects through one SoundManager object that is created on
 * first use and kept alive across scene loads. Callers reach it through GetInstance, which finds
 * or creates the object and its component, and Awake gives it one AudioSource for music and one
 * for effects. Clips are loaded from Resources by enum name on each request. PlayBGM, StopBGM and
 * FadeOutBGM all cancel any running fade first and reset the music volume to 1.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// BGMとSEの再生。シーンをまたいで1つだけ存在する
/// </summary>
public class SoundManager : MonoBehaviour
{
    // Sounds/SE/<名前>
    public enum SE
    {
        AttackMiss,
        AvoidEnemyAttack,
        ButtonPush,
        CardMatch,
        CloseWindow,
        DoorOpen,
        Equipping,
        FootStep,
        FootStepShort,
        HpRecoverry,
        LvUp,
        MonsterAttack,
        Monster_Cry,
        Monster_Curse,
        Monster_Cut,
        Monster_Poison,
        Monster_Spell,
        Monster_Stone,
        Monster_palaly,
        OpenWindow,
        Quest,
        SkillUse,
        SoulTransfer,
        TitleMenuClick,
        Training,
        Trap_FallRock,
        Trap_MagicWall,
        TresureBomb,
        TresureGet,
        Unlock,
        Warp,
        Water,
        WaterDrink,
        WinBattle,
        Max,    // 鳴らさない
    }

    // Sounds/BGM/<名前>
    public enum BGM
    {
        Bar,
        BarCrowded,
        Battle,
        Battle1,
        Battle2,
        LastBossBattle,
        Marker,
        MarkerEnd,
        Title,
        TownMorning1,
        TownNight,
        Max,    // 未再生
    }

    private const string PATH_SE = "Sounds/SE/";
    private const string PATH_BGM = "Sounds/BGM/";

    private static SoundManager instance = null;

    private AudioSource audioSourceBGM;
    private AudioSource audioSourceSE;

    private BGM currentBGM = BGM.Max;
    private Coroutine coroutineFadeOut = null;

    /// <summary>
    /// The lookup goes by object name, so a scene object named SoundManager that lacks the
    /// component gets one added; AddComponent runs Awake at once, so both audio sources exist
    /// before the instance is returned.
    /// </summary>
    public static SoundManager GetInstance()
    {
        if (instance == null)
        {
            GameObject obj = GameObject.Find("SoundManager");
            if (obj == null)
            {
                obj = new GameObject("SoundManager");
            }
            instance = obj.GetComponent<SoundManager>();
            if (instance == null)
            {
                instance = obj.AddComponent<SoundManager>();
            }
            DontDestroyOnLoad(obj);
        }
        return instance;
    }

    void Awake()
    {
        audioSourceBGM = gameObject.AddComponent<AudioSource>();
        audioSourceSE = gameObject.AddComponent<AudioSource>();
    }

    // ボタンのSE
    public static void PlayButtonSE()
    {
        GetInstance().PlaySE(SE.ButtonPush);
    }

    /// <summary>
    /// With isOverlap the SE plays over the ones already sounding; otherwise it replaces the SE
    /// playing on the SE source. SE.Max plays nothing.
    /// </summary>
    public void PlaySE(SE se, bool isOverlap = false)
    {
        if (se == SE.Max)
        {
            return;
        }
        AudioClip clip = LoadSE(se);
        // PlayOneShot leaves the source's clip alone, so overlapping effects don't cut each other
        // off, while the else branch swaps the clip and restarts the source.
        if (isOverlap)
        {
            audioSourceSE.PlayOneShot(clip);
        }
        else
        {
            audioSourceSE.clip = clip;
            audioSourceSE.Play();
        }
    }

    // SEをcount回続けて鳴らす
    public void PlayLoopSE(SE se, int count)
    {
        StartCoroutine(PlayLoopSEStart(LoadSE(se), count));
    }

    private IEnumerator PlayLoopSEStart(AudioClip clip, int count)
    {
        // Each pass waits the clip's full length, so the repeats play back to back: count 3 of a
        // 0.5 s clip takes 1.5 s, and a count of 0 or less plays nothing.
        for (int i = 0; i < count; i++)
        {
            audioSourceSE.PlayOneShot(clip);
            yield return new WaitForSeconds(clip.length);
        }
    }

    // SEの長さ(秒)
    public float GetSELength(SE se)
    {
        return LoadSE(se).length;
    }

    private AudioClip LoadSE(SE se)
    {
        // SE.DoorOpen, for example, loads "Sounds/SE/DoorOpen", so renaming a member changes which
        // file is loaded.
        return Resources.Load<AudioClip>(PATH_SE + se.ToString());
    }

    /// <summary>
    /// The same BGM already playing goes on unless isForce. The BGM is remembered even while BGM is
    /// switched off in the settings, so UpdateBGMVolume can start it later.
    /// </summary>
    public void PlayBGM(BGM bgm, bool isForce = false, bool isLoop = true)
    {
        // Cancelling the fade first restores full volume, so asking for the track that is fading
        // out keeps it playing at volume 1.
        StopFadeOut();
        // After StopBGM isPlaying is false, so a request for the same track starts it again.
        if (!isForce && bgm == currentBGM && audioSourceBGM.isPlaying)
        {
            return;
        }
        currentBGM = bgm;
        audioSourceBGM.clip = Resources.Load<AudioClip>(PATH_BGM + bgm.ToString());
        audioSourceBGM.loop = isLoop;
        if (SettingData.IsEnableBGM())
        {
            audioSourceBGM.Play();
        }
    }

    // 名前でBGM指定 (シナリオ用)
    public void PlayBGM(string bgmName, bool isForce = false, bool isLoop = true)
    {
        BGM bgm;
        // The name must match a member exactly, including case.
        if (!Enum.TryParse(bgmName, out bgm))
        {
            Debug.LogError("PlayBGM: invalid name = " + bgmName);
            return;
        }
        PlayBGM(bgm, isForce, isLoop);
    }

    public BGM GetCurrentBGM()
    {
        return currentBGM;
    }

    // 停止 (RestartBGMで再開できる)
    public void StopBGM()
    {
        // currentBGM and the clip stay set, and RestartBGM plays them.
        StopFadeOut();
        audioSourceBGM.Stop();
    }

    // 止めたBGMを再開する
    public void RestartBGM()
    {
        // BGM.Max means no track has been set yet, so there is no clip to play.
        if (currentBGM != BGM.Max && SettingData.IsEnableBGM())
        {
            audioSourceBGM.Play();
        }
    }

    // 設定のBGM ON/OFFを反映する
    public void UpdateBGMVolume()
    {
        if (!SettingData.IsEnableBGM())
        {
            audioSourceBGM.Stop();
        }
        else if (!audioSourceBGM.isPlaying)
        {
            // The track only starts when the music is silent, so turning the setting on never
            // restarts a track that is already running.
            RestartBGM();
        }
    }

    // interval秒かけて音量を下げて止める
    public void FadeOutBGM(float interval)
    {
        StopFadeOut();
        coroutineFadeOut = StartCoroutine(FadeOutBGMStart(interval));
    }

    private IEnumerator FadeOutBGMStart(float interval)
    {
        float time = 0f;
        // Volume falls linearly from 1: with an interval of 2, it is 0.75 after 0.5 s. With an
        // interval of 0 or less the loop is skipped and the music stops at once.
        while (time < interval)
        {
            time += Time.deltaTime;
            // Max clamps the last frame, when time has passed the interval.
            audioSourceBGM.volume = Mathf.Max(0f, 1f - time / interval);
            yield return null;
        }
        audioSourceBGM.Stop();
        // The volume is reset after stopping so the next Play is heard at full level.
        audioSourceBGM.volume = 1f;
        coroutineFadeOut = null;
    }

    private void StopFadeOut()
    {
        if (coroutineFadeOut != null)
        {
            StopCoroutine(coroutineFadeOut);
            coroutineFadeOut = null;
        }
        // This runs even when no fade is running, so a call always leaves the music at volume 1.
        audioSourceBGM.volume = 1f;
    }

    // interval秒後にcallbackを呼ぶ
    public void WaitCallback(float interval, Action callback)
    {
        StartCoroutine(WaitCallbackStart(interval, callback));
    }

    private IEnumerator WaitCallbackStart(float interval, Action callback)
    {
        // The wait runs on this object, which survives scene loads, so the callback still fires
        // after a scene change.
        yield return new WaitForSeconds(interval);
        callback();
    }
}
