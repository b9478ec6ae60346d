/*
 * Tests ModelListController by building it and an AdvLogListNode prefab by hand, with no scene or
 * asset loading. Private serialized fields are set by reflection before any list call. Each test
 * then checks the node transforms under the content parent, their texts and ids, and the HasNext
 * and HasPrev flags after CreateList, Next and Prev.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Model;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// ModelListController over ListController (src/ListController.cs) with the adventure log's
// AdvLogListNode: CreateList fills at most canUseObjectNum nodes from the model list, numbering them
// from 1; Next recycles the first nodes for the following rows and Prev brings the earlier rows back.
public class ModelListControllerTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so EngineLoop is reset before every test.
    /// </summary>
    public ModelListControllerTests() { EngineLoop.Reset(); }

    static void SetSerialized(object target, string field, object value)
    {
        var type = target.GetType();
        FieldInfo info = null;
        // GetField with NonPublic does not find private fields declared on a base class, so the
        // loop tries each base type in turn until one declares the field.
        while (info == null && type != null)
        {
            info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            type = type.BaseType;
        }
        // If no type declares the field, info is still null here and SetValue throws.
        info.SetValue(target, value);
    }

    static AdvLog Log(string name, params string[] messages)
    {
        return new AdvLog { charaname = name, messages = new List<string>(messages) };
    }

    static ModelListController CreateList(int canUseObjectNum, out Transform listParent)
    {
        // The child names "Name" and "Message" are the names that MessageOf and the assertions
        // look up with Find.
        var prefab = EngineLoop.NewPrefab("AdvLogNode", typeof(RectTransform));
        var nameObj = new GameObject("Name", typeof(RectTransform));
        var messageObj = new GameObject("Message", typeof(RectTransform));
        nameObj.transform.SetParent(prefab.transform);
        messageObj.transform.SetParent(prefab.transform);
        var node = prefab.AddComponent<AdvLogListNode>();
        SetSerialized(node, "nameText", nameObj.AddComponent<Text>());
        SetSerialized(node, "messageText", messageObj.AddComponent<Text>());

        var root = new GameObject("List", typeof(RectTransform));
        listParent = new GameObject("Content", typeof(RectTransform)).transform;
        listParent.SetParent(root.transform);
        var controller = root.AddComponent<ModelListController>();
        SetSerialized(controller, "listParent", listParent);
        SetSerialized(controller, "prefabObject", prefab);
        SetSerialized(controller, "canUseObjectNum", canUseObjectNum);
        return controller;
    }

    static string MessageOf(Transform node)
    {
        return node.Find("Message").GetComponent<Text>().text;
    }

    [Fact]
    public void CreateListFillsNodesFromTheLogs()
    {
        Transform parent;
        var list = CreateList(3, out parent);
        // There are four logs but only three nodes, so one row is left over and HasNext must be
        // true. The second log's empty name is the case that hides the Name object.
        var logs = new List<ModelBase> { Log("Hero", " Go!", "Now"), Log("", "..."), Log("Rival", "Wait"), Log("Hero", "No") };

        list.CreateList(logs);

        Assert.Equal(3, parent.childCount);
        // The messages of one log are each wrapped in 「」 and joined with Environment.NewLine, and
        // the leading space of " Go!" is dropped.
        Assert.Equal("「Go!」" + System.Environment.NewLine + "「Now」", MessageOf(parent.GetChild(0)));
        Assert.Equal("Hero", parent.GetChild(0).Find("Name").GetComponent<Text>().text);
        Assert.False(parent.GetChild(1).Find("Name").gameObject.activeSelf);
        Assert.Equal(new[] { 1, 2, 3 }, list.GetChildren().Select(n => n.id).ToArray());
        Assert.True(list.HasNext());
        Assert.False(list.HasPrev());
    }

    [Fact]
    public void NextRecyclesTheFirstNodesAndPrevBringsThemBack()
    {
        Transform parent;
        var list = CreateList(3, out parent);
        var logs = Enumerable.Range(1, 5).Select(i => (ModelBase)Log("N", "m" + i)).ToList();
        list.CreateList(logs);

        // Rows 1–3 are shown out of five, so Next(5) can move only two rows and returns 2. The ids
        // then become 3, 4 and 5.
        Assert.Equal(2, list.Next(5));

        Assert.Equal(3, parent.childCount);
        Assert.Equal(new[] { "「m3」", "「m4」", "「m5」" }, Enumerable.Range(0, 3).Select(i => MessageOf(parent.GetChild(i))).ToArray());
        Assert.Equal(new[] { 3, 4, 5 }, list.GetChildren().Select(n => n.id).ToArray());
        Assert.False(list.HasNext());
        Assert.True(list.HasPrev());

        // From rows 3–5, moving back two rows returns to 1–3, the start of the list.
        Assert.Equal(2, list.Prev(2));

        Assert.Equal(new[] { "「m1」", "「m2」", "「m3」" }, Enumerable.Range(0, 3).Select(i => MessageOf(parent.GetChild(i))).ToArray());
        Assert.False(list.HasPrev());
    }
}
