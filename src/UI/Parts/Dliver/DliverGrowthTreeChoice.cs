/*
 * Choice option whose value is a growth tree key from DliverGrowthTreeSelectPopup.Keys.
 */
using UnityEngine;
using UI.Module.Rider.Dliver;
using UI.Parts.Common;

/// <summary>
/// ダグリバーの成長の樹選択肢
/// </summary>
namespace UI.Parts.Dliver
{
    public class DliverGrowthTreeChoice : Choice<DliverGrowthTreeSelectPopup.Keys>
    {
    }
}
