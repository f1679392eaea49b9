// Stand-in for M2Core's console commands (outside library, small replacement).
using System.Collections.Generic;
using System.Linq;

namespace M2Core.Commands
{
    /// <summary>The typed arguments after the command's name.</summary>
    public sealed class CommandInput(string[] args)
    {
        public string[] Args { get; } = args;
    }

    public abstract class ModCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        /// <summary>Cheats run only while the game's console allows cheats (devcommands).</summary>
        public virtual bool IsCheat => false;
        public virtual List<string> Options() => null;
        public abstract void Run(CommandInput input);

        /// <summary>Puts the commands into the game's console.</summary>
        public static void Register(params ModCommand[] commands)
        {
            foreach (ModCommand c in commands)
                new Terminal.ConsoleCommand(c.Name, a => c.Run(new CommandInput(a.Args.Skip(1).ToArray())), c.IsCheat);
        }
    }
}
