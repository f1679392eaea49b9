// Host verbs for the world's side: a server's settings, other players joining as clients, locations, pieces and
// stands, the journal's pages and the looks.
using System;
using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Integration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ForgeHost;

/// <summary>Another player's game, joined to this one as a client: its own ZNet, routed RPCs, player and session.
/// This process plays it by making those the game's current ones while the client acts or handles what it received.</summary>
public sealed class Client : MonoBehaviour
{
    public ZNet Net;
    public ZRoutedRpc Routed;
    public Player Player;
    public long Session;

    public void Run(Action action)
    {
        var host = (ZNet.instance, ZRoutedRpc.instance, Player.m_localPlayer, ZDOMan.instance.m_sessionID);
        (ZNet.instance, ZRoutedRpc.instance, Player.m_localPlayer, ZDOMan.instance.m_sessionID, Host.Player) = (Net, Routed, Player, Session, Player);
        try { action(); }
        finally
        {
            (Net, Routed, Player) = (ZNet.instance, ZRoutedRpc.instance, Player.m_localPlayer);
            (ZNet.instance, ZRoutedRpc.instance, Player.m_localPlayer, ZDOMan.instance.m_sessionID) = host;
            Host.Player = Player.m_localPlayer;
        }
    }

    /// <summary>The client's frame: its connection handles what reached it, and its player's gear is shown and published
    /// as only the owner does.</summary>
    void Update() => Run(() =>
    {
        foreach (ZNetPeer peer in Net.m_peers) peer.m_rpc.Update();
        Player.m_visEquipment.UpdateEquipmentVisuals();
    });
}

public static partial class Host
{
    static readonly Dictionary<string, Client> Clients = new();

    /// <summary>`server [version] Section/Key=value;…`: this game, as a client, gets a server's values (ServerSync; the server
    /// of that version, else of this one); `server off` disconnects.</summary>
    static void Verb_server(string[] a)
    {
        if (a[0] == "off") { ServerSync.ConfigSync.Disconnect(); Say("disconnected: own settings back"); return; }
        string version = a[0].Count(c => c == '.') == 2 && Version.TryParse(a[0], out _) ? a[0] : ForgeOfEnchantment.Plugin.PluginVersion;
        var values = string.Join(" ", a.SkipWhile(w => w == version)).Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        if (!ServerSync.ConfigSync.ApplyFromServer(values, version, M2Core.Config.ModVersion.SameMinorMinimum(version))) { Say("refused: the versions do not match"); return; }
        foreach (string key in values.Keys) Say($"{key} = {Plugin.Config[key.Split('/')[0], key.Split('/')[1]]?.BoxedValue}");
    }

    /// <summary>`join name [metres] [admin]`: another player connects as a client, standing that far ahead.</summary>
    static void Verb_join(string[] a)
    {
        string name = a[0];
        float metres = a.Length > 1 ? float.Parse(a[1]) : 5f;
        Client client = new GameObject("client " + name).AddComponent<Client>();
        client.Session = ZDOMan.GetSessionID() + Clients.Count + 1;
        Vector3 at = Player.transform.position + Vector3.forward * metres;
        client.Run(() =>
        {
            GameObject net = new GameObject("ZNet " + name);
            ZNet.instance = net.AddComponent<ZNet>();
            ZNet.instance.m_isServer = false;
            net.SetActive(false);
            GameObject body = new GameObject(name, typeof(ZNetView), typeof(VisEquipment), typeof(Player));
            body.transform.position = at;
            Player.m_localPlayer = body.GetComponent<Player>();
            Player.m_localPlayer.m_playerName = name;
        });
        var toServer = new ZNetPeer(new ISocket { m_hostName = "server" }) { m_uid = ZDOMan.GetSessionID() };
        var toClient = new ZNetPeer(new ISocket { m_hostName = name }) { m_uid = client.Session, m_playerName = name };
        (toServer.m_rpc.m_remote, toClient.m_rpc.m_remote) = (toClient.m_rpc, toServer.m_rpc);
        client.Run(() => ZNet.instance.AddPeer(toServer));
        ZNet.instance.AddPeer(toClient);
        if (a.Contains("admin")) ZNet.instance.m_adminList.Add(name);
        Clients[name] = client;
        Say($"{name} joined as a client, {metres} m away{(a.Contains("admin") ? ", admin" : "")}");
    }

    /// <summary>`as name line`: the joined player does the line in their game.</summary>
    static void Verb_as(string[] a)
    {
        Client client = Clients.TryGetValue(a[0], out Client c) ? c : throw new ArgumentException("no player " + a[0]);
        client.Run(() => Run(string.Join(" ", a.Skip(1))));
    }

    /// <summary>`spawn [location]`: the location spawns 20 m ahead, as when its zone loads; prints what it holds.</summary>
    static void Verb_spawn(string[] a)
    {
        ZoneSystem.ZoneLocation location = ZoneSystem.instance.GetLocation(a.Length > 0 ? a[0] : ForgeLocation.LocationName) ?? throw new ArgumentException("no such location");
        Vector3 at = Player.transform.position + Vector3.forward * 20f;
        GameObject placed = Object.Instantiate(location.m_prefab.Asset, at, Quaternion.identity);
        ZoneSystem.instance.m_locationInstances[new Vector2i(Mathf.FloorToInt(at.x / 64f), Mathf.FloorToInt(at.z / 64f))] =
            new ZoneSystem.LocationInstance { m_location = location, m_position = at, m_placed = true };
        Say($"{location.m_prefab.name} placed at {at}: " + string.Join(", ", placed.transform.Cast<Transform>().Select(t => t.name)));
        foreach (ForgeStand stand in placed.GetComponentsInChildren<ForgeStand>()) Say($"  stand {stand.m_standId} takes {ForgeOfEnchantment.Core.Catalogs.ForgeCatalog.Current.FindStand(stand.m_standId).Trophy}");
        EngineLoop.Tick(0.1f);
    }

    /// <summary>The map: each location planned or placed, and whether the map has its icon.</summary>
    static void Verb_map(string[] a)
    {
        foreach (ZoneSystem.LocationInstance l in ZoneSystem.instance.m_locationInstances.Values)
            Say($"{l.m_location.m_prefab.name} at {l.m_position} {(l.m_placed ? "placed" : "planned")}, icon "
                + (Minimap.instance.m_locationIcons.Find(i => i.m_name == l.m_location.m_prefab.name)?.m_icon?.name ?? "none"));
    }

    /// <summary>`build piece`: the piece is placed 2 m ahead.</summary>
    static void Verb_build(string[] a)
    {
        GameObject piece = Object.Instantiate(Prefab(a[0]), Player.transform.position + Vector3.forward * 2f, Quaternion.identity);
        EngineLoop.Tick(0.1f);
        Say("built " + piece.name);
    }

    /// <summary>The nearest live object whose name holds the given one and which has the part asked for.</summary>
    static T Nearest<T>(string name) where T : class =>
        Live<MonoBehaviour>().Where(b => b is T && b.name.Contains(name)).OrderBy(b => Vector3.Distance(b.transform.position, Player.transform.position))
            .FirstOrDefault() as T ?? throw new ArgumentException("nothing near named " + name);

    /// <summary>`interact name`: uses the nearest such object; then the forge's level and who knows the stands.</summary>
    static void Verb_interact(string[] a) => Act(a[0], target => target.Interact(Player, false, false));

    /// <summary>`useitem name item`: uses an inventory item on the nearest such object.</summary>
    static void Verb_useitem(string[] a) => Act(a[0], target => target.UseItem(Player, Held(string.Join(" ", a.Skip(1)))));

    static void Act(string name, Func<Interactable, bool> act)
    {
        Interactable target = Nearest<Interactable>(name);
        Say(act(target) ? "done" : "nothing happened");
        if (target is ForgeStand) AfterFrame = Mounted;
    }

    static void Mounted()
    {
        foreach (CraftingStation forge in CraftingStation.m_allStations.Where(ForgeStation.IsForge)) Say("forge level " + forge.GetLevel());
        Say("world keys: " + string.Join(" ", ZoneSystem.instance.m_globalKeys));
        foreach (Player p in Clients.Values.Select(c => c.Player).Prepend(Player))
            Say($"{p.GetPlayerName()}: {string.Join(" ", p.m_uniques.Where(k => k.StartsWith(ForgeStands.KeyPrefix)).DefaultIfEmpty("no stand"))}");
    }

    /// <summary>`look name`: the hover text of the nearest such object.</summary>
    static void Verb_look(string[] a) => Say(L(Nearest<Hoverable>(a[0]).GetHoverText()));

    /// <summary>`drop item`: the item falls to the ground ahead; prints its hover text.</summary>
    static void Verb_drop(string[] a)
    {
        ItemDrop.ItemData item = Held(string.Join(" ", a));
        Player.UnequipItem(item);
        Player.GetInventory().RemoveItem(item);
        ItemDrop drop = Object.Instantiate(item.m_dropPrefab, Player.transform.position + Vector3.forward, Quaternion.identity).GetComponent<ItemDrop>();
        drop.m_itemData = item;
        EngineLoop.Tick(0.1f);
        Say("on the ground: " + L(drop.GetHoverText()));
    }

    /// <summary>`page topic [button…]`: opens that journal page (the topic of the most words that names one), presses its
    /// buttons given, prints all it shows; the journal stays open until `close`.</summary>
    static void Verb_page(string[] a)
    {
        TextsDialog dialog = Gui.m_textsDialog;
        dialog.Setup(Player);
        TextsDialog.TextInfo Page(int words)
        {
            string topic = string.Join(" ", a.Take(words));
            return dialog.m_texts.Find(t => L(t.m_topic).Equals(topic, StringComparison.OrdinalIgnoreCase) || L(t.m_topic).EndsWith(": " + topic, StringComparison.OrdinalIgnoreCase));
        }
        int topic = Enumerable.Range(1, a.Length).LastOrDefault(n => Page(n) != null);
        dialog.ShowText(Page(topic) ?? throw new ArgumentException("no page " + string.Join(" ", a)));
        foreach (string button in a.Skip(topic))
        {
            dialog.GetComponentsInChildren<Button>().First(b => b.name == button).OnSubmit(null);
            EngineLoop.EndFrame();
        }
        Dump(dialog.m_textArea.transform.parent, "");
    }

    static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);

    /// <summary>What the looks set: gear glows, rare-trophy marks, the forge's hunter look, the discovery title, slot markers.</summary>
    static void Verb_looks(string[] a)
    {
        foreach (GearGlow glow in Live<GearGlow>())
        {
            ParticleSystem[] motes = glow.GetComponentsInChildren<ParticleSystem>().Where(p => p.name == "foe_gear_glow").ToArray();
            if (motes.Length > 0) Say($"glow on {glow.transform.root.name}/{glow.name}: {motes.Length} x {Hex(motes[0].colorOverLifetime.color.gradient.colorKeys[1].color)}");
        }
        foreach (Player p in Live<Player>())
            foreach (string key in new[] { GearGlowSync.RightKey, GearGlowSync.LeftKey, GearGlowSync.BackRightKey, GearGlowSync.BackLeftKey })
                if (p.m_nview.GetZDO().GetInt(key) is int rarity and > 0) Say($"{p.GetPlayerName()}'s ZDO: {key} {rarity}");
        foreach (ItemDrop drop in Live<ItemDrop>())
            if (drop.transform.Find("foe_trophy_mark(Clone)")?.GetComponentInChildren<Light>() is Light light)
                Say($"mark on {drop.name} q{drop.m_itemData.m_quality}: light {Hex(light.color)} range {light.range:0.#}");
        Transform forge = ForgeStation.Prefab.transform;
        Light lamp = forge.Find("_enabled/Point light").GetComponent<Light>();
        Say($"forge: {string.Join(" ", forge.GetComponentsInChildren<Renderer>(true).SelectMany(r => r.sharedMaterials).Select(m => m.name + (m.IsKeywordEnabled("_EMISSION") ? " glow " + Hex(m.GetColor("_EmissionColor")) : "")))}; light {Hex(lamp.color)} x{lamp.intensity:0.##}; "
            + $"flare {Hex(forge.Find("_enabled/flare").GetComponent<ParticleSystem>().main.startColor.color)}; floor shown {forge.Find("floor_2x2_snow").gameObject.activeSelf}");
        TMP_Text title = MessageHud.instance.m_biomeFoundPrefab.transform.Find("Title").GetComponent<TMP_Text>();
        Say($"discovery title: {title.textWrappingMode}, auto size {title.enableAutoSizing} {title.fontSizeMin:0.#}-{title.fontSizeMax:0.#}");
        bool open = InventoryGui.IsVisible();
        if (!open) Gui.Show(0);
        EngineLoop.Tick(0.1f);
        foreach (InventoryElement e in Gui.m_playerGrid.m_elements) Marker($"slot {e.Position.x},{e.Position.y}", e.transform);
        HotkeyBar bar = Live<HotkeyBar>().First();
        for (int i = 0; i < bar.m_elements.Count; i++) Marker("hotbar " + (i + 1), bar.m_elements[i].m_go.transform);
        if (!open) Gui.Hide();
    }

    static void Marker(string slot, Transform t)
    {
        if (t.Find("foe_socket_glow")?.GetComponent<Image>() is Image glow && glow.enabled) Say($"{slot}: marker {Hex(glow.color)}");
    }
}
