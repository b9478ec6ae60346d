/*
 * Parses a script string into AdvCommand objects on construction and hands them out in order
 * through a cursor. Pop advances the cursor, while Commands lists every command without moving it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

public class AdvDataLoader
{
    private List<AdvCommand> commands = new List<AdvCommand>();
    /// <summary>
    /// Index of the next command Pop returns; it only grows.
    /// </summary>
    private int selectIndex;

    public AdvDataLoader(App.Model.Adv adv)
    {
        LoadScript(adv.script);
        this.selectIndex = 0;
    }

    public IEnumerable<AdvCommand> Commands()
    {
        foreach (AdvCommand command in this.commands)
        {
            yield return command;
        }
    }

    public AdvCommand Pop()
    {
        // Returns null once the cursor passes the end, so with three commands the fourth call gets
        // null.
        if (this.commands.Count <= this.selectIndex)
        {
            return null;
        }
        AdvCommand command = this.commands[this.selectIndex];
        this.selectIndex++;
        return command;
    }

    public string LoadFile(string filename)
    {
        TextAsset asset;
        // A null or empty name falls back to the testAdv asset.
        if (string.IsNullOrEmpty(filename))
        {
            asset = Resources.Load("AB/Public/Basic/Adv/" + "testAdv") as TextAsset;
        }
        else
        {
            asset = Resources.Load("AB/Public/Basic/Adv/" + filename) as TextAsset;
        }
        return asset.text;
    }

    /// <summary>
    /// Appends to the existing list without clearing it.
    /// </summary>
    public void LoadScript(string script)
    {
        StringReader reader = new StringReader(script);
        while (reader.Peek() > -1)
        {
            string line = reader.ReadLine().Trim().Replace(Environment.NewLine, string.Empty);
            // Skips blank lines and any line containing '#' anywhere, not only at its start.
            if ((line.IndexOf('#') == -1) && (line.Length > 0))
            {
                AdvCommand command = new AdvCommand(line);
                this.commands.Add(command);
            }
        }
    }
}
