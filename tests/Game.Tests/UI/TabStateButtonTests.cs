using System.Collections.Generic;
using System.Reflection;
using UI.Module.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// TabStateButton (src/UI/Module/Common/TabStateButton.cs): its Awake hooks its Button's onClick; a
// click on the tab shows the selected view and reports the tab's id, a click on the selected tab
// does nothing.
public class TabStateButtonTests
{
    public TabStateButtonTests() { EngineLoop.Reset(); }

    static void SetSerialized(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void ClickSelectsTheTabOnceAndReportsItsId()
    {
        // Built inactive and then activated, as a prefab instance is, so Awake sees its fields.
        var root = new GameObject("Tab", typeof(RectTransform));
        root.SetActive(false);
        var normalView = new GameObject("Normal", typeof(RectTransform));
        var selectedView = new GameObject("Selected", typeof(RectTransform));
        normalView.transform.SetParent(root.transform);
        selectedView.transform.SetParent(root.transform);
        var button = root.AddComponent<Button>();
        var tab = root.AddComponent<TabStateButton>();
        SetSerialized(tab, "normalView", normalView);
        SetSerialized(tab, "selectedView", selectedView);
        SetSerialized(tab, "button", button);
        root.SetActive(true);
        var reported = new List<int>();
        tab.SetId(3);
        tab.SetOnSelectedTabButton(reported.Add);
        Assert.True(normalView.activeSelf);
        Assert.False(selectedView.activeSelf);

        var click = new PointerEventData(EventSystem.current);
        button.OnPointerClick(click);

        Assert.False(normalView.activeSelf);
        Assert.True(selectedView.activeSelf);
        Assert.Equal(new[] { 3 }, reported);

        button.OnPointerClick(click);

        Assert.True(selectedView.activeSelf);
        Assert.Equal(new[] { 3 }, reported);
    }
}
