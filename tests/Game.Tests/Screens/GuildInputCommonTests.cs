using System.Reflection;
using UI.Module.Friend;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// GuildInputCommon (src/UI/Module/Friend/GuildInputCommon.cs), the guild name and comment field of
// the establish, search and administer screens: the screen refuses a name that is blank (spaces
// only count as blank) or longer than its limit (10 for a guild name). It reads the text the field
// displays.
public class GuildInputCommonTests
{
    public GuildInputCommonTests() { EngineLoop.Reset(); }

    static void SetSerialized(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static GuildInputCommon CreateNameInput(out Text shown)
    {
        var root = new GameObject("GuildName", typeof(RectTransform));
        var textObj = new GameObject("Text", typeof(RectTransform));
        textObj.transform.SetParent(root.transform);
        shown = textObj.AddComponent<Text>();
        var field = root.AddComponent<InputField>();
        var input = root.AddComponent<GuildInputCommon>();
        SetSerialized(input, "inputField", field);
        SetSerialized(input, "inputText", shown);
        input.SetInputLimit(10);
        return input;
    }

    [Fact]
    public void AcceptsAPlainNameWithinTheLimit()
    {
        Text shown;
        var input = CreateNameInput(out shown);
        shown.text = "Riders0123";

        Assert.False(input.IsEmpty());
        Assert.False(input.IsExceedLen());
        Assert.True(input.IsValidateString());
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    public void RefusesABlankName(string name)
    {
        Text shown;
        var input = CreateNameInput(out shown);
        shown.text = name;

        Assert.True(input.IsEmpty());
    }

    [Fact]
    public void RefusesANameOverTheLimit()
    {
        Text shown;
        var input = CreateNameInput(out shown);
        shown.text = "Riders01234";

        Assert.True(input.IsExceedLen());
    }
}
