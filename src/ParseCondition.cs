/*
 * Evaluates a scenario condition to true or false. Eval splits the text on || into alternatives
 * and each alternative on && into comparisons. Compare finds the operator and compares two
 * integers from GetValue, and GetValue reads any side that is not a number from PlayerData.
 */
using UnityEngine;

/// <summary>
/// シナリオの条件文字列を評価する
/// A condition is comparisons joined by && and ||, e.g. "scenario_phase==0 && _dice>=4 || CF_ENDING!=1".
/// Operators are ==, !=, >=, <=, > and <. Each side is an integer or a name read through
/// PlayerData.GetValue. && binds tighter than ||, and there are no brackets.
/// </summary>
public static class ParseCondition
{
    public static bool isDebugPrint = false;

    // 2文字の演算子を先に探す
    private static readonly string[] listOperator = { "==", "!=", ">=", "<=", ">", "<" };

    public static bool Eval(string condition, PlayerData playerData)
    {
        bool result = false;
        // Example: "A==1 && B>2 || C!=0" is checked as "A==1 && B>2" first, then " C!=0" only if
        // the first fails. Empty text gives one empty comparison, which logs an error and is
        // false.
        foreach (string orTerm in condition.Split(new string[] { "||" }, System.StringSplitOptions.None))
        {
            bool isAllTrue = true;
            foreach (string andTerm in orTerm.Split(new string[] { "&&" }, System.StringSplitOptions.None))
            {
                if (!Compare(andTerm, playerData))
                {
                    isAllTrue = false;
                    // Later comparisons in this alternative are not evaluated or logged.
                    break;
                }
            }
            if (isAllTrue)
            {
                result = true;
                break;
            }
        }

        if (isDebugPrint)
        {
            Debug.LogFormat("ParseCondition: {0} = {1}", condition, result);
        }
        return result;
    }

    // 比較1つを評価する
    private static bool Compare(string text, PlayerData playerData)
    {
        // The listed order decides, not the position in the text: in "x>=3" the ">=" is found
        // before ">", so the right side is "3" and not "=3".
        foreach (string op in listOperator)
        {
            int index = text.IndexOf(op);
            if (index < 0)
            {
                continue;
            }

            int left = GetValue(text.Substring(0, index), playerData);
            int right = GetValue(text.Substring(index + op.Length), playerData);
            bool result = false;
            switch (op)
            {
                case "==": result = (left == right); break;
                case "!=": result = (left != right); break;
                case ">=": result = (left >= right); break;
                case "<=": result = (left <= right); break;
                case ">":  result = (left > right);  break;
                case "<":  result = (left < right);  break;
            }

            if (isDebugPrint)
            {
                Debug.LogFormat("ParseCondition: {0} -> {1} {2} {3} = {4}", text.Trim(), left, op, right, result);
            }
            return result;
        }

        Debug.LogError("ParseCondition: operator not found = " + text);
        return false;
    }

    // 数値ならその値、それ以外はPlayerDataの値
    private static int GetValue(string text, PlayerData playerData)
    {
        // An unset name, or an empty side as in "==1", reads PlayerData.GetValue, which gives 0.
        text = text.Trim();
        int value;
        if (int.TryParse(text, out value))
        {
            return value;
        }
        return playerData.GetValue(text);
    }
}
