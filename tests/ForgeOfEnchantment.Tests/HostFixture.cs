using System;
using System.IO;
using ForgeHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ForgeOfEnchantment.Tests
{
    /// <summary>The host started once for all tests (the plug-in and the game are process-wide), with
    /// what it printed captured.</summary>
    public static class Session
    {
        public static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "foe-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string StartOutput = Capture(() => Host.Start(ConfigDir));

        public static string Capture(Action action)
        {
            TextWriter before = System.Console.Out;
            var writer = new StringWriter();
            System.Console.SetOut(writer);
            try { action(); }
            finally { System.Console.SetOut(before); }
            return writer.ToString();
        }

        /// <summary>Runs host lines and answers what they printed.</summary>
        public static string Run(params string[] lines)
        {
            _ = StartOutput;
            return Capture(() => { foreach (string line in lines) Host.Run(line); });
        }

        /// <summary>Runs the lines with cheats on, as after `devcommands`.</summary>
        public static string Cheat(params string[] lines)
        {
            _ = StartOutput;
            global::Terminal.m_cheat = true;
            return Run(lines);
        }
    }
}
