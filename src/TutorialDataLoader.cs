/*
 * Parses a tutorial script into TutorialCommand objects, one per kept line. Parsing happens once
 * in the constructor, and Commands yields the results in script order.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialDataLoader
{
    private List<TutorialCommand> commands;

    public TutorialDataLoader(string script)
    {
        commands = new List<TutorialCommand>();
        // A null or empty script leaves an empty command list.
        if(string.IsNullOrEmpty(script) == false)
        {
            LoadScript(script);
        }
    }

    public IEnumerable<TutorialCommand> Commands()
    {
        foreach(TutorialCommand command in commands)
        {
            yield return command;
        }
    }

    protected void LoadScript(string script)
    {
        StringReader reader = new StringReader(script);
        while(reader.Peek() > -1)
        {
            string line = reader.ReadLine().Trim().Replace(Environment.NewLine, string.Empty);
            // A line is dropped if it contains '#' or '//' anywhere, not only at its start, so
            // "Wait 1 // pause" is skipped entirely.
            if (line.IndexOf('#') != -1 || line.IndexOf("//") != -1 || line.Length <= 0)
            {
                continue;
            }

            TutorialCommand command = new TutorialCommand(line);
            commands.Add(command);
        }
    }
}
