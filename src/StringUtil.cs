/*
 * Static string helpers. They join int lists with commas and turn seconds or TimeSpans into either
 * compact duration text built from caller-given formats or HH:MM:SS. They also strip line breaks
 * and reject strings in which a character fails a UTF-32 conversion.
 */
using System;
using UnityEngine;

public class StringUtil : MonoBehaviour
{

    /// <summary>
    /// int配列をカンマ区切りの文字列にする
    /// </summary>
    /// <param name="intList">int配列文字列</param>
    /// <returns>カンマ区切り文字列</returns>
    public static string IntArrayToString(System.Collections.Generic.List<int> intList)
    {
        // Null and empty lists both give an empty string; a list of 1, 2 and 3 gives 1,2,3.
        if (intList == null || intList.Count == 0)
        {
            return String.Empty;
        }

        var strList = new System.Collections.Generic.List<string>();
        foreach (var item in intList)
        {
            strList.Add(item.ToString());
        }

        return String.Join(",", strList.ToArray());
    }

    public static string TimeSpanToFormatString(TimeSpan remainTime, string hourFormat, string minFormat, string secFormat)
    {
        // Days fold into hours, so 1 day and 2 hours gives hour 26.
        var hour = remainTime.Hours + (remainTime.Days * 24);
        var minute = remainTime.Minutes;
        var second = remainTime.Seconds;
        var str = String.Empty;

        // Shows the largest unit that is at least 1, followed by the next unit padded to two
        // digits, or seconds alone. So 5:03:42 gives the hour text with 5 plus the minute text
        // with 03, 9:08 gives minute 9 plus second 08, and 15 seconds gives only the second text.
        if (hour >= 1)
        {
            str = String.Format(hourFormat, hour.ToString("D1")) + String.Format(minFormat, minute.ToString("D2"));
        }
        else if (minute >= 1)
        {
            str = String.Format(minFormat, minute.ToString("D1")) + String.Format(secFormat, second.ToString("D2"));
        }
        else
        {
            str = String.Format(secFormat, second.ToString("D1"));
        }

        return str;
    }

    public static string TimeSpanToFormatString(TimeSpan remainTime, string dayFormat, string hourFormat, string minFormat, string secFormat)
    {
        var day = remainTime.Days;

        // One day or more shows whole days only and drops the remainder; below a day it falls back
        // to the four-argument overload.
        if (day >= 1)
        {
            return String.Format(dayFormat, day.ToString("D1"));
        }
        else
        {
            return TimeSpanToFormatString(remainTime, hourFormat, minFormat, secFormat);
        }
    }

    /// <summary>
    /// 秒数を時間文字列に直す.
    /// 5時間03分42秒  ... 5時間03分
    /// 0時間09分08秒  ... 9分08秒
    /// 0時間00分15秒  ... 15秒
    /// </summary>
    /// <param name="second"></param>
    /// <returns></returns>
    public static string SecondToFormatString(int second, string hourFormat, string minFormat, string secFormat)
    {
        var remainTime = TimeSpan.FromSeconds(second);
        return TimeSpanToFormatString(remainTime, hourFormat, minFormat, secFormat);
    }

    /// <summary>
    /// TimeSpanを時間:分:秒に直す.
    /// </summary>
    /// <param name="remainTime"></param>
    /// <returns></returns>
    public static string TimeSpanToHMSFormatString(TimeSpan remainTime)
    {
        // D2 does the padding, and the format then inserts the strings unchanged, since numeric
        // formats such as 00 have no effect on string arguments; 3725 seconds gives 01:02:05 and
        // 90000 seconds gives 25:00:00.
        var hour = (remainTime.Hours + (remainTime.Days * 24)).ToString("D2");
        var minute = remainTime.Minutes.ToString("D2");
        var second = remainTime.Seconds.ToString("D2");
        return String.Format("{0:00}:{1:00}:{2:00}", hour, minute, second);
    }

    /// <summary>
    /// 秒数を時間:分:秒に直す.
    /// </summary>
    /// <param name="second"></param>
    /// <returns></returns>
    public static string SecondToHMSFormatString(int second)
    {
        var remainTime = TimeSpan.FromSeconds(second);
        return TimeSpanToHMSFormatString(remainTime);
    }

    /// <summary>
    /// 表示上の文字列は trim して、表示できないゴミ文字を削除する
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public static string GetGenericParsedText(string target)
    {
        // Trims first, then removes each CR and LF, including those inside the text; an invalid
        // result is replaced by an empty string.
        string ret = RemoveNewLine(target.Trim());

        // 不正な文字が含まれている場合は空文字にする
        if (!CheckStringValidity(ret))
        {
            ret = string.Empty;
        }

        return ret;
    }

    /// <summary>
    /// 文字列に有効な文字が含まれているかチェックする
    /// 
    /// 表示できないゴミ文字が含まれていると、
    /// TMPro側でUnityNullされた子オブジェクトを生成してしまいクラッシュするっぽい
    /// 
    /// この関数で文字列をチェックし、エラー文字を含む文字列は使わないようにする。
    /// </summary>
    /// <param name="text">チェック対象バイト列</param>
    /// <returns>チェック結果</returns>
    public static bool CheckStringValidity(string text)
    {
        var stringInfo = new System.Globalization.StringInfo(text);
        // Big-endian UTF-16 without a byte order mark, so each char's bytes come high byte first.
        var unicode = new System.Text.UnicodeEncoding(true, false);
        bool result = false;

        // Works one UTF-16 char at a time, so each half of a surrogate pair is checked on its own.
        for (var i = 0; i < text.Length; i++)
        {
            var charString = text[i].ToString();
            var bytes = unicode.GetBytes(charString);

            var unicodeString = "";
            foreach (var oneByte in bytes)
            {
                // Each byte is appended as hex, so char A gives bytes 00 and 41, text 041 and
                // value 0x41.
                unicodeString += System.Convert.ToString(oneByte, 16);
            }

            try
            {
                int unicodeInt32 = 0;
                var hasConverted = int.TryParse(unicodeString,
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.NumberFormatInfo.InvariantInfo,
                    out unicodeInt32);

                if (hasConverted)
                {
                    // The result is discarded; the call is made only to see whether it throws,
                    // which it does for a surrogate such as 0xD83D, and the string is then
                    // reported invalid.
                    var _ = char.ConvertFromUtf32(unicodeInt32);
                }
                else
                {
                    // Text that does not parse as hex also marks the string invalid.
                    result = true;
                    break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                result = true;
                break;
            }
        }

        // 有効な文字が含まれているかを返す
        return !result;
    }

    /// <summary>
    /// 改行コードを削除
    /// </summary>
    /// <param name="str">Target</param>
    /// <returns></returns>
    public static string RemoveNewLine(string str)
    {
        // Removes CR and LF separately, so CRLF, a lone CR and a lone LF all disappear.
        return str.Replace("\r", String.Empty).Replace("\n", String.Empty);
    }
}
