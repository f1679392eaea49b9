// Stand-in for the AnimationSpeedManager library (character animation speed handlers; small replacement).
using System;
using System.Collections.Generic;

public static class AnimationSpeedManager
{
    static readonly List<(int priority, Func<Character, double, double> handler)> s_handlers = new();

    /// <summary>Higher priority runs first; equal ones in the order added.</summary>
    public static void Add(Func<Character, double, double> handler, int priority = 400)
    {
        int at = s_handlers.FindIndex(h => h.priority < priority);
        s_handlers.Insert(at < 0 ? s_handlers.Count : at, (priority, handler));
    }

    /// <summary>The game's animation speed for the character, through every handler.</summary>
    public static double Apply(Character character, double speed)
    {
        foreach (var h in s_handlers) speed = h.handler(character, speed);
        return speed;
    }
}
