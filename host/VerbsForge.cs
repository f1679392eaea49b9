// The player's acts at the forge: picking a row of its choice list, and the controller.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeHost;

public static partial class Host
{
    /// <summary>Clicks the n-th row (from 1) of the forge's choice list: a trophy, a candidate effect, a socket, a merge target.</summary>
    static void Verb_pick(string[] a) => ClickRow(Gui.m_crafting.Find("foe_trophy_panel").GetComponentInChildren<ScrollRect>().content, a);

    /// <summary>A controller press for one frame: `pad JoyRTrigger`, `pad JoyRStickDown`, `pad JoyLStickUp`, …; `pad off` puts the controller away.
    /// Prints the open panel (if only the journal is open, nothing), then each scroll list shown.</summary>
    static void Verb_pad(string[] a)
    {
        ZInput.s_gamepadActive = a[0] != "off";
        if (!ZInput.s_gamepadActive) { EngineLoop.Tick(0.1f); return; }
        ZInput.s_pressed.Add(a[0]);
        ZInput.s_rightStick = a[0] switch { "JoyRStickUp" => new(0, 1), "JoyRStickDown" => new(0, -1), "JoyRStickLeft" => new(-1, 0), "JoyRStickRight" => new(1, 0), _ => Vector2.zero };
        ZInput.s_leftStick = a[0] switch { "JoyLStickUp" => new(0, 1), "JoyLStickDown" => new(0, -1), _ => Vector2.zero };
        EngineLoop.Tick(0.1f);
        ZInput.s_pressed.Clear();
        ZInput.s_rightStick = ZInput.s_leftStick = Vector2.zero;
        EngineLoop.Tick(0.1f);
        if (InventoryGui.IsVisible() || !Gui.m_textsDialog.gameObject.activeSelf) Verb_ui(a);
        // Each scroll list shown, and where it stands (1 is the top).
        foreach (ScrollRect list in Gui.GetComponentsInChildren<ScrollRect>())
            Say($"{list.transform.parent.name}/{list.name}: {list.verticalNormalizedPosition:0.###}");
    }
}
