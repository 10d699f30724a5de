using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 共通の便利関数
/// </summary>
public static class Lib
{
    private const char SEPARATOR_INT_LIST = ',';

    // 文字列を数値に変換する 数値でなければ0
    public static int StringToInt(string str)
    {
        int value;
        if (int.TryParse(str, out value))
        {
            return value;
        }
        return 0;
    }

    /// <summary>
    /// Writes the ids as "1,2,3"; an empty list gives "". The text holds no '|', so callers may
    /// join it with other values on '|'.
    /// </summary>
    public static string GetStringByIntList(List<int> list)
    {
        return string.Join(SEPARATOR_INT_LIST.ToString(), list);
    }

    /// <summary>
    /// Replaces the list's contents with the ids in "1,2,3". Empty entries are skipped, so ""
    /// gives an empty list.
    /// </summary>
    public static void SetIntListByString(List<int> list, string text)
    {
        list.Clear();
        foreach (string str in text.Split(SEPARATOR_INT_LIST))
        {
            if (str.Length == 0)
            {
                continue;
            }
            list.Add(StringToInt(str));
        }
    }

    // bool値をFLAGの数値にする
    public static int GetIntValueByBool(bool value)
    {
        return value ? (int)FLAG.ON : (int)FLAG.OFF;
    }

    // FLAGの数値をbool値にする
    public static bool IsFlagByInt(int value)
    {
        return value == (int)FLAG.ON;
    }

    // 0～max-1の乱数
    public static int GetRandomValue(int max)
    {
        return Random.Range(0, max);
    }

    // percent%の確率でtrue
    public static bool IsHitPercent(int percent)
    {
        return Random.Range(0, 100) < percent;
    }

    // 100分率の確率判定
    public static bool IsPercent100(int percent)
    {
        return IsHitPercent(percent);
    }

    // 改行して文字列を追加する 元が空なら改行しない
    public static string AddNewLineText(string text, string add)
    {
        if (text.Length == 0)
        {
            return add;
        }
        return text + "\n" + add;
    }

    // リッチテキストの色タグで囲む
    public static string GetStringWithColorTag(string text, Color color)
    {
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>{4}</color>",
            (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255), (int)(color.a * 255), text);
    }

    public static Sprite LoadSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    public static void SetButtonEnable(Button button, bool isEnable)
    {
        button.interactable = isEnable;
    }

    public static void SetUIText(Text text, string str)
    {
        text.text = str;
    }

    public static void SetUIText(Text text, Str str)
    {
        text.text = StringData.Get(str);
    }
}
