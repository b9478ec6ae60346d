using System;
using System.Collections.Generic;

public static class Extensions
{
    /// <summary>
    /// 空もしくは要素数なし判定を行う
    /// </summary>
    /// <typeparam name="T">Generic Type</typeparam>
    /// <param name="list">this List</param>
    /// <returns>要素数つきnullなら false </returns>
    public static bool IsNullOrEmpty<T>(this List<T> list)
    {
        bool isNullOrEmpty = false;
		// nullProtecter
		if (list == null)
		{
			isNullOrEmpty = true;
		}

		// A null list and a list with zero elements both return true.
		if (list != null && list.Count < 1)
		{
			isNullOrEmpty = true;
		}

        return isNullOrEmpty;
    }

    /// <summary>
    /// 文字列をDateTime型へ
    /// 空文字列ならDateTime.MinValueを返還する
    /// </summary>
    public static DateTime ToDateTime(this string str)
    {
        // Only null or empty maps to MinValue. Any other text that DateTime.Parse cannot read
        // throws.
        return string.IsNullOrEmpty(str) ? DateTime.MinValue : DateTime.Parse(str);
    }
}
