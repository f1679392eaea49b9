// The start: plays the game's part around the plug-in, as BepInEx and the game would, then reads
// the player's and the game's acts, one a line, from standard input or the file given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ForgeOfEnchantment;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ForgeHost;

public static partial class Host
{
    public static Player Player;
    public static Plugin Plugin;
    public static InventoryGui Gui;
    /// <summary>What a line prints once its frame has run.</summary>
    static Action AfterFrame;

    public static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : System.Console.In;
        Start(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "foe-host-config"));
        for (string line; (line = input.ReadLine()) != null;) Run(line);
    }

    /// <summary>The world, the plug-in through the loader, then the game's start-up in its order.</summary>
    public static void Start(string configDir)
    {
        new GameObject("Console").AddComponent<global::Console>();
        Player = World.Create();
        Plugin = BepInEx.Bootstrap.Chainloader.LoadPlugin<Plugin>(configDir);
        M2Core.Content.GameData.RaiseVanillaPrefabsReady();
        M2Core.Content.GameData.RaiseObjectDbReady();
        new GameObject("ZNet").AddComponent<ZNet>();
        new GameObject("Game").AddComponent<Game>();
        EngineLoop.Frame(0f);
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>().SetupLocations();
        Gui = InventoryGui.CreateForHost();
        EngineLoop.Tick(0.1f);
    }

    /// <summary>A host verb when the first word names one, else the line goes to the game's console as typed.</summary>
    public static void Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return;
        System.Console.WriteLine("> " + line);
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        MethodInfo verb = typeof(Host).GetMethod("Verb_" + words[0], BindingFlags.NonPublic | BindingFlags.Static);
        try
        {
            if (verb != null) verb.Invoke(null, new object[] { words.Skip(1).ToArray() });
            else global::Console.instance.TryRunCommand(line);
        }
        catch (TargetInvocationException e) { System.Console.WriteLine("error: " + e.InnerException.Message); }
        catch (Exception e) { System.Console.WriteLine("error: " + e.Message); }
        // Each line ends with one frame of the game's loop, played as this game (a client's act ends with the `as` line).
        if (ZNet.instance.IsServer()) { EngineLoop.Frame(EngineLoop.FrameTime); AfterFrame?.Invoke(); AfterFrame = null; }
        string message = MessageHud.instance?.m_messageCenterText?.text;
        if (!string.IsNullOrEmpty(message)) { System.Console.WriteLine("[centre] " + L(message)); MessageHud.instance.m_messageCenterText.text = ""; }
    }

    static void Say(string text) => System.Console.WriteLine(text);
    static string L(string text) => Localization.instance.Localize(text);

    static GameObject Prefab(string name) => ZNetScene.instance.GetPrefab(name) ?? throw new ArgumentException("no prefab " + name);

    /// <summary>An inventory item by prefab or shown name; equipped ones first when asked.</summary>
    static ItemDrop.ItemData Held(string name) =>
        Player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab?.name == name || L(i.m_shared.m_name) == name)
        ?? throw new ArgumentException("no " + name + " in the inventory");

    static void Verb_give(string[] a)
    {
        ItemDrop prefab = Prefab(a[0]).GetComponent<ItemDrop>();
        ItemDrop.ItemData item = prefab.m_itemData.Clone();
        item.m_dropPrefab = prefab.gameObject;
        item.m_stack = a.Length > 1 ? int.Parse(a[1]) : 1;
        item.m_quality = a.Length > 2 ? int.Parse(a[2]) : 1;
        Player.GetInventory().AddItem(item);
        Player.GetInventory().m_onChanged?.Invoke();
        Say($"gave {item.m_stack} {L(item.m_shared.m_name)}");
    }

    static void Verb_equip(string[] a) => Say(Player.EquipItem(Held(string.Join(" ", a))) ? "equipped" : "not equipped");
    static void Verb_unequip(string[] a) { Player.UnequipItem(Held(string.Join(" ", a))); Say("unequipped"); }

    static void Verb_inventory(string[] a)
    {
        foreach (ItemDrop.ItemData i in Player.GetInventory().GetAllItems())
            Say($"{i.m_dropPrefab?.name} \"{L(i.m_shared.m_name)}\" x{i.m_stack} q{i.m_quality}{(i.m_equipped ? " equipped" : "")} durability {i.m_durability:0.#}"
                + (i.m_customData.Count > 0 ? " " + string.Join(" ", i.m_customData.Select(kv => kv.Key + "=" + kv.Value)) : ""));
    }

    /// <summary>Uses a station: one standing in the world, else one placed beside the player.</summary>
    static void Verb_use(string[] a)
    {
        CraftingStation station = CraftingStation.m_allStations.FirstOrDefault(s => Utils.GetPrefabName(s.gameObject) == a[0])
            ?? Object.Instantiate(Prefab(a[0]), Player.transform.position + Vector3.forward, Quaternion.identity).GetComponent<CraftingStation>();
        station.name = a[0];
        station.Interact(Player, false, false);
        EngineLoop.Tick(0.1f);
        Verb_ui(a);
    }

    static IEnumerable<T> Live<T>() where T : Component => Resources.FindObjectsOfTypeAll<T>().Where(c => c.gameObject.activeInHierarchy);

    static IEnumerable<Button> Buttons() => Live<Button>().Where(b => b.gameObject.activeInHierarchy);

    /// <summary>Presses an active button by its object's name or its text.</summary>
    static void Verb_click(string[] a)
    {
        string name = string.Join(" ", a);
        Button button = Buttons().FirstOrDefault(b => b.name == name)
            ?? Buttons().FirstOrDefault(b => b.GetComponentsInChildren<TMP_Text>().Any(t => L(t.text).Trim() == name))
            ?? throw new ArgumentException("no button " + name);
        button.OnSubmit(null);
        EngineLoop.Tick(0.1f);
        Verb_ui(a);
    }

    static void Verb_tab(string[] a) => Verb_click(a);

    /// <summary>Selects the n-th row (from 1) of the open recipe list.</summary>
    static void Verb_select(string[] a) => ClickRow(Gui.m_recipeListRoot, a);

    /// <summary>Clicks the n-th button (from 1) under a list.</summary>
    static void ClickRow(Transform list, string[] a)
    {
        Button[] rows = list.GetComponentsInChildren<Button>().ToArray();
        int n = int.Parse(a[0]);
        if (n < 1 || n > rows.Length) throw new ArgumentException($"no row {n} of {rows.Length}");
        rows[n - 1].OnSubmit(null);
        EngineLoop.Tick(0.1f);
        Verb_ui(a);
    }

    /// <summary>Presses the craft button and lets the craft time pass.</summary>
    static void Verb_craft(string[] a)
    {
        Gui.m_craftButton.OnSubmit(null);
        EngineLoop.Tick(a.Length > 0 ? float.Parse(a[0]) : Gui.m_craftDuration + 0.3f);
        Verb_ui(a);
    }

    static void Verb_tick(string[] a) => EngineLoop.Tick(float.Parse(a[0]));

    /// <summary>Prints the open panel: every shown text and button, top down.</summary>
    static void Verb_ui(string[] a)
    {
        if (!InventoryGui.IsVisible()) { Say("(no panel open)"); return; }
        if (Player.GetCurrentCraftingStation() is { } station) Say($"{L(station.m_name)} level {station.GetLevel()}");
        Dump(Gui.m_inventoryRoot, "");
    }

    static void Dump(Transform t, string indent)
    {
        if (!t.gameObject.activeSelf || (t.parent == Gui.m_playerGrid.transform && t.GetComponent<InventoryElement>() is { m_used: false })) return;
        TMP_Text shown = t.GetComponent<TMP_Text>();
        string text = shown && shown.enabled ? shown.text : null;
        Button button = t.GetComponent<Button>();
        string tip = button && !button.interactable ? t.GetComponent<UITooltip>()?.m_text : null;
        string marks = (button && !button.interactable ? " (off)" : "") + (t.Find("selected") is { } chosen && chosen.gameObject.activeSelf ? " (selected)" : "");
        if (button != null) Say($"{indent}[{t.name}]{marks}{(string.IsNullOrEmpty(tip) ? "" : " " + L(tip))}");
        else if (!string.IsNullOrWhiteSpace(text)) Say($"{indent}{t.name}: {L(text).Replace("\n", "\n" + indent + "  ")}");
        foreach (Transform child in t) Dump(child, button != null || text != null ? indent + "  " : indent);
    }

    static void Verb_close(string[] a) { Gui.Hide(); Gui.m_textsDialog.gameObject.SetActive(false); Say("closed"); }

    /// <summary>An inventory item's tooltip as the game shows it on hover.</summary>
    static void Verb_hover(string[] a)
    {
        ItemDrop.ItemData item = Held(string.Join(" ", a));
        bool open = InventoryGui.IsVisible();
        if (!open) Gui.Show(0);
        EngineLoop.Tick(0.1f);
        InventoryElement element = Gui.m_playerGrid.m_elements.Find(e => e.Position.x == item.m_gridPos.x && e.Position.y == item.m_gridPos.y);
        element.m_tooltip.OnHoverStart(element.gameObject);
        foreach (TMP_Text t in UITooltip.m_tooltip.GetComponentsInChildren<TMP_Text>().Where(t => t.enabled)) Say($"{t.name}: {L(t.text)}");
        Object.Destroy(UITooltip.m_tooltip);
        if (!open) Gui.Hide();
    }

    /// <summary>Spawns a creature near the player and kills it with the player's hit; prints what drops.</summary>
    static void Verb_kill(string[] a)
    {
        Character creature = Object.Instantiate(Prefab(a[0]), Player.transform.position + Vector3.forward * 3f, Quaternion.identity).GetComponent<Character>();
        if (a.Length > 1) creature.SetLevel(int.Parse(a[1]));
        var before = new HashSet<ItemDrop>(Live<ItemDrop>());
        creature.Damage(new HitData { m_damage = { m_damage = 1e6f }, m_attacker = Player.GetZDOID() });
        EngineLoop.Tick(a.Length > 2 ? float.Parse(a[2]) : 5f);
        foreach (ItemDrop drop in Live<ItemDrop>().Where(d => !before.Contains(d)))
            Say($"dropped {Utils.GetPrefabName(drop.gameObject)} rarity {drop.m_itemData.m_quality}: {L(drop.GetHoverText()).Split('\n')[0]}");
    }

    /// <summary>Picks up every item lying in the world.</summary>
    static void Verb_pickup(string[] a)
    {
        foreach (ItemDrop drop in Live<ItemDrop>().Where(d => d.transform.parent == null).ToArray())
            if (Player.Pickup(drop.gameObject)) Say("picked up " + L(drop.m_itemData.m_shared.m_name));
        Player.GetInventory().m_onChanged?.Invoke();
    }

    /// <summary>Opens the journal (the game's texts dialog) and prints its pages; it stays open until `close`.</summary>
    static void Verb_journal(string[] a)
    {
        Gui.m_textsDialog.Setup(Player);
        foreach (TextsDialog.TextInfo info in Gui.m_textsDialog.m_texts)
        {
            if (a.Length > 0 && !L(info.m_topic).Contains(string.Join(" ", a), StringComparison.OrdinalIgnoreCase)) { Say("- " + L(info.m_topic)); continue; }
            Gui.m_textsDialog.ShowText(info);
            Say("== " + L(info.m_topic) + "\n" + L(Gui.m_textsDialog.m_textArea.text));
        }
    }

    /// <summary>Raven hints told so far.</summary>
    static void Verb_hints(string[] a)
    {
        foreach (Raven.RavenText text in Raven.m_tempTexts) Say($"{L(text.m_topic)}: {L(text.m_text)}");
    }

    /// <summary>Changes a setting: `config Section/Key value`.</summary>
    static void Verb_config(string[] a)
    {
        string[] key = string.Join(" ", a.Take(a.Length - 1)).Split('/');
        var entry = Plugin.Config[key[0], key[1]] ?? throw new ArgumentException("no setting " + key[0] + "/" + key[1]);
        entry.SetSerializedValue(a[^1]);
        Say($"{key[0]}/{key[1]} = {entry.BoxedValue}");
    }
}
