/*
 * Represents one selectable entry in a popup list. InitItem stores the item string and shows it,
 * with an optional explanation in parentheses on a second line. A button click passes the stored
 * item to OnClickCallback and then turns the entry yellow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DebugErrorPopupItem : MonoBehaviour
{
    public Action<string> OnClickCallback;

    [SerializeField]
    private Image bg;

    [SerializeField]
    private Text text;
    
    private string item;

    /// <summary>
    /// ボタン初期化
    /// </summary>
    public void InitItem(string item, string itemExplain = "")
    {
        this.item = item;
        text.text = item;
        // An empty explanation adds nothing, and the stored item never includes the explanation.
        if (itemExplain != string.Empty)
        {
            text.text += "\n(" + itemExplain + ")";
        }
    }

    /// <summary>
    /// アイテム名取得
    /// </summary>
    public string GetItem()
    {
        return item;
    }

    /// <summary>
    /// 選択状態のセット
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        bg.color = isSelected ? Color.yellow : Color.white;
    }

    /// <summary>
    /// ボタンが押された時
    /// </summary>
    public void OnClickButton()
    {
        if (OnClickCallback != null)
        {
            OnClickCallback(item);
        }

        // 色が変わる仕様
        SetSelected(true);
    }
}
