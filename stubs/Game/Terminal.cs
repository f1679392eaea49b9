// Stand-in for the game's console (Terminal and Console): command registry, typed lines, printed lines.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    /// <summary>Cheats allowed (devcommands).</summary>
    public static bool m_cheat;
    public static readonly Dictionary<string, ConsoleCommand> commands = new();
    public List<string> m_chatBuffer = new();

    static Terminal() => new ConsoleCommand("devcommands", a =>
    {
        m_cheat = !m_cheat;
        a.Context.AddString("Dev commands: " + m_cheat);
    });

    public class ConsoleEventArgs
    {
        /// <summary>The typed words, the command's name first.</summary>
        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        public string Command;
        public bool IsCheat;
        public Action<ConsoleEventArgs> Action;

        public ConsoleCommand(string command, Action<ConsoleEventArgs> action, bool isCheat = false)
        {
            Command = command.ToLower();
            Action = action;
            IsCheat = isCheat;
            commands[Command] = this;
        }
    }

    public bool IsCheatsEnabled() => m_cheat;

    /// <summary>Runs a typed line; a cheat is refused unless cheats are allowed.</summary>
    public void TryRunCommand(string line, bool silentFail = false, bool skipAllowedCheck = false)
    {
        string[] args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (!commands.TryGetValue(args[0].ToLower(), out ConsoleCommand command))
        {
            if (!silentFail) AddString("Unknown command: " + args[0]);
        }
        else if (command.IsCheat && !m_cheat && !skipAllowedCheck) AddString("'" + command.Command + "' is a cheat: enable devcommands first");
        else command.Action(new ConsoleEventArgs { Args = args, Context = this });
    }

    /// <summary>Shows a line: kept in m_chatBuffer and written to standard output.</summary>
    public void AddString(string text)
    {
        m_chatBuffer.Add(text);
        System.Console.Out.WriteLine(text);
    }
}

public class Console : Terminal
{
    public static Console instance;

    void Awake() => instance = this;

    public void Print(string text) => AddString(text);

    /// <summary>The console window is never open on this host.</summary>
    public static bool IsVisible() => false;
}
