/*
 * Loads a tab-separated key/value table from an encrypted Resources text asset on first lookup and
 * returns localized strings by key.
 */
using UnityEngine;
using System.Collections.Generic;

public class LocaleTextManager : Singleton<LocaleTextManager>
{
    private Dictionary<string, string> matchingDic;

    /// <summary>
    /// Loads on first access. When loading returns null, the field stays null, so the next access
    /// tries the load again.
    /// </summary>
    protected Dictionary<string, string> MatchingDic
    {
        get
        {
            if(matchingDic == null)
            {
                matchingDic = LoadMatchingText();
            }
            return matchingDic;
        }
    }

    /// <summary>
    /// Each decrypted line is split on tabs; lines with fewer than two fields are skipped and extra
    /// fields ignored. A literal \n in the value becomes a newline, and trailing newlines are
    /// trimmed. A repeated key throws.
    /// </summary>
    protected static Dictionary<string, string> LoadMatchingText()
    {
        var matchingDic = new Dictionary<string, string>();

        var localeTextAsset = Resources.Load<TextAsset>("Locale/locale_text_list");
        if (localeTextAsset == null)
        {
            Debug.LogError("localeTextAsset is null");
            return null;
        }
        char[] trimChar = new char[] { '\n' };
        var decryptedStr = Cryptographer.Decrypt("LOCALE_TEXT_KEY_PLACEHOLDER", localeTextAsset.text);
        foreach (var str in decryptedStr.Split('\n'))
        {
            var tmp = str.Split('\t');
            if (tmp.Length >= 2)
            {
                if (matchingDic.ContainsKey(tmp[0]))
                {
                    throw new System.Exception("Key名(" + tmp[0] + ")が複数存在します");
                }

                var tmpStr = tmp[1].Replace("\\n", "\n");
                matchingDic.Add(tmp[0], tmpStr.TrimEnd(trimChar));
            }
        }

        return matchingDic;
    }

    /// <summary>
    /// Returns null when the table failed to load, and the empty string for an unknown key.
    /// </summary>
    public string GetText(string key)
    {
		if(MatchingDic == null)
		{
			return null;
		}

		if (MatchingDic.ContainsKey(key))
		{
			return MatchingDic[key];
		}
        
		return string.Empty;
    }
}
