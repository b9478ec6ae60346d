/*
 * List icon that adds nothing to its ListIconBase parent.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using Icon = UI.Parts.Common.Icon;

public class EmblemListIcon : Icon.ListIconBase
{
}
