using UI.Parts.Common;
using UnityEngine;
using UnityEngine.UI;
using FilterKeys = App.Model.Emblem.FilterKeys;

namespace UI.Parts
{
    /// <summary>
    /// 紋章カテゴリ選択
    /// </summary>
    public class EmblemCategoryChoice : Choice<FilterKeys>
    {
    }
}
