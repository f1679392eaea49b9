// Stand-in for the game's smaller UI parts: grid slots, hotkey bar, tooltips, gamepad input and hints, journal, messages, tutorial and raven (game, not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryElement : MonoBehaviour
{
    public Image m_icon, m_equiped, m_queued, m_noteleport, m_food;
    public TMP_Text m_amount, m_quality;
    public GuiBar m_durability;
    public GameObject m_selected;
    public Button m_button;
    public UITooltip m_tooltip;
    public bool m_used;
    public Vector2i Position;

    public void Initialize(int x, int y) => Position = new Vector2i(x, y);
}

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
    public RectTransform m_tooltipAnchor;
    public float m_elementSpace = 70f;
    public Inventory m_inventory;
    public List<InventoryElement> m_elements = new();

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    /// <summary>One slot per grid cell (made when the size changes), each showing its item and carrying its tooltip.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int width = m_inventory.m_width, count = width * m_inventory.m_height;
        if (m_elements.Count != count)
        {
            foreach (InventoryElement old in m_elements) Destroy(old.gameObject);
            m_elements.Clear();
            for (int i = 0; i < count; i++)
            {
                GameObject go = Instantiate(m_elementPrefab, transform);
                go.SetActive(true);
                ((RectTransform)go.transform).anchoredPosition = new Vector2(i % width, -(i / width)) * m_elementSpace;
                InventoryElement made = go.GetComponent<InventoryElement>();
                made.Initialize(i % width, i / width);
                m_elements.Add(made);
            }
        }
        foreach (InventoryElement e in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetItemAt(e.Position.x, e.Position.y);
            e.m_used = item != null;
            e.m_icon.enabled = item != null;
            e.m_icon.sprite = item?.GetIcon();
            e.m_quality.enabled = item != null && item.m_shared.m_maxQuality > 1;
            e.m_quality.text = item?.m_quality.ToString() ?? "";
            e.m_amount.enabled = item != null && item.m_shared.m_maxStackSize > 1;
            e.m_amount.text = item != null ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            e.m_equiped.enabled = item != null && item.m_equipped;
            e.m_durability.gameObject.SetActive(item != null && item.m_shared.m_useDurability && item.m_durability < item.GetMaxDurability());
            if (item != null) CreateItemTooltip(item, e.m_tooltip);
            else e.m_tooltip.Set("", "");
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateItemTooltip(ItemDrop.ItemData item, UITooltip tooltip) => tooltip.Set(item.m_shared.m_name, item.GetTooltip(), m_tooltipAnchor);
}

/// <summary>The hotbar: the inventory's first row, one slot each.</summary>
public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
    }

    public List<ElementData> m_elements = new();
    public List<ItemDrop.ItemData> m_items = new();

    void Update()
    {
        if (Player.m_localPlayer) UpdateIcons(Player.m_localPlayer);
    }

    /// <summary>
    /// Here UpdateIcons only collects the first-row items and adds one bare slot object per column;
    /// no icon, amount or key label is set, unlike the game's hotbar, which shows each item's icon
    /// in its slot.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        Inventory inventory = player.GetInventory();
        m_items = inventory.GetAllItems().FindAll(i => i.m_gridPos.y == 0);
        while (m_elements.Count < inventory.m_width) m_elements.Add(new ElementData { m_go = InventoryGui.Ui("hotkey" + m_elements.Count, transform) });
    }
}

/// <summary>A hover text; the one hovered opens the shared tooltip object (<see cref="m_tooltip"/>, texts "Topic" and "Text").</summary>
public class UITooltip : MonoBehaviour
{
    public static UITooltip m_current;
    public static GameObject m_tooltip;
    public GameObject m_tooltipPrefab, m_gamepadFocusObject;
    public string m_topic = "", m_text = "";

    /// <summary>
    /// The anchor and anchor offset are ignored in this stub, and only the topic and text are kept;
    /// the game's UITooltip uses the anchor to place the tooltip.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Set(string topic, string text, RectTransform anchor = null, Vector2 anchorOffset = default)
    {
        m_topic = topic;
        m_text = text;
        if (m_current == this && m_tooltip) Fill();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHoverStart(GameObject go)
    {
        if (m_tooltip) Destroy(m_tooltip);
        m_current = this;
        m_tooltip = Instantiate(m_tooltipPrefab, transform.root);
        m_tooltip.SetActive(true);
        Fill();
    }

    void Fill()
    {
        m_tooltip.transform.Find("Topic").GetComponent<TMP_Text>().text = Localization.instance.Localize(m_topic);
        m_tooltip.transform.Find("Text").GetComponent<TMP_Text>().text = Localization.instance.Localize(m_text);
    }
}

/// <summary>A controller key bound to its button: pressed, it clicks; its hint shows while a controller is in use.</summary>
public class UIGamePad : MonoBehaviour
{
    public string m_zinputKey = "";
    public KeyCode m_keyCode;
    public GameObject m_hint;

    void Update()
    {
        bool pad = ZInput.IsExclusiveGamepadActive();
        if (m_hint) m_hint.SetActive(pad);
        if (pad && ZInput.GetButtonDown(m_zinputKey) && TryGetComponent(out Button button) && button.interactable) button.onClick.Invoke();
    }
}

public class UIInputHint : MonoBehaviour { }
public class UIInputHandler : MonoBehaviour { }
public class UIDragHandler : MonoBehaviour { }
public class SkillsDialog : MonoBehaviour { }

public class UIGroupHandler : MonoBehaviour
{
    public bool IsActive;
}

public class GuiBar : MonoBehaviour
{
    public float m_maxValue = 1f;
    /// <summary>
    /// SetValue ignores its value in this stub, so the bar never changes; the game's GuiBar sets
    /// its fill to the given value.
    /// </summary>
    public void SetValue(float value) { }
}

public class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab;
    public void OnClick() { if (m_sfxPrefab) Instantiate(m_sfxPrefab, transform.position, Quaternion.identity); }
}

public class GamepadRumble : MonoBehaviour
{
    public static GamepadRumble instance;
    void Awake() => instance = this;
    /// <summary>
    /// The vibration call does nothing in this stub; the game's GamepadRumble rumbles the
    /// controller here.
    /// </summary>
    public void PlayGlobalSelectVibration() { }
}

/// <summary>
/// The game's input. The host plays the controller: <see cref="s_gamepadActive"/> while one is in use, the buttons pressed
/// this frame (<see cref="s_pressed"/>, cleared by the host after the frame) and held, and both sticks.
/// </summary>
public class ZInput
{
    public static ZInput instance = new();
    public static bool s_gamepadActive;
    public static HashSet<string> s_pressed = new(), s_held = new();
    public static Vector2 s_rightStick, s_leftStick;
    public static event Action OnInputLayoutChanged;
    /// <summary>Per input, its glyph's sprite name in each sprite asset (here the one layout "xbox").</summary>
    public static Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap =
        "JoyLTrigger:lt JoyRTrigger:rt JoyLStick:ls JoyRStick:rs rightStick:rs JoyButtonA:a JoyButtonB:b JoyButtonX:x".Split(' ')
            .ToDictionary(s => s.Split(':')[0], s => new Dictionary<string, string> { ["xbox"] = s.Split(':')[1] });
    public Dictionary<string, string> m_bindings = new() { ["JoyButtonA"] = "<sprite=\"xbox\" name=\"a\">" };

    public static bool IsExclusiveGamepadActive() => s_gamepadActive;
    public static bool IsTouchActive() => false;
    public static bool GetButtonDown(string name) => s_pressed.Contains(name);
    public static bool GetButton(string name) => s_held.Contains(name) || s_pressed.Contains(name);
    public static Vector2 GetJoyRightStick() => s_rightStick;
    /// <summary>Down is positive here, unlike <see cref="GetJoyRightStick"/>.</summary>
    public static float GetJoyRightStickY() => -s_rightStick.y;
    public string GetBoundKeyString(string name, bool emptyIfNotFound = false) => m_bindings.TryGetValue(name, out string s) ? s : emptyIfNotFound ? "" : name;
}

/// <summary>The journal: its topics (texts the player knows, active effects first) and the shown one.</summary>
public class TextsDialog : MonoBehaviour
{
    public class TextInfo
    {
        public string m_topic, m_text;
        public TextInfo(string topic, string text) { m_topic = topic; m_text = text; }
    }

    public TMP_Text m_textArea;
    public Scrollbar m_rightScrollbar;
    public List<TextInfo> m_texts = new();

    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        UpdateTextsList();
        if (m_texts.Count > 0) ShowText(m_texts[0]);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextsList()
    {
        m_texts.Clear();
        foreach (Raven.RavenText read in Raven.m_tempTexts)
            m_texts.Add(new TextInfo(Localization.instance.Localize(read.m_topic), Localization.instance.Localize(read.m_text)));
        m_texts.Sort((a, b) => a.m_topic.CompareTo(b.m_topic));
        AddActiveEffects();
    }

    /// <summary>The effects the HUD shows (those with an icon).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddActiveEffects()
    {
        StringBuilder text = new();
        foreach (StatusEffect se in Player.m_localPlayer.GetSEMan().m_statusEffects)
            if (se.m_icon) text.Append("<color=orange>" + Localization.instance.Localize(se.m_name) + "</color>\n");
        m_texts.Insert(0, new TextInfo(Localization.instance.Localize("$inventory_activeeffects"), text.ToString()));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowText(TextInfo text) => m_textArea.text = text.m_text;

    void Update() => UpdateGamepadInput();

    /// <summary>The left stick scrolls the shown text: a full deflection, the whole text in a second.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGamepadInput()
    {
        if (m_textArea.GetComponentInParent<ScrollRect>() is { } area) area.verticalNormalizedPosition += ZInput.s_leftStick.y * Time.unscaledDeltaTime;
    }
}

/// <summary>Messages: the centre one replaces the last; top-left ones queue (<see cref="m_msgQeue"/>).</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public GameObject m_biomeFoundPrefab;
    public TMP_Text m_messageCenterText;
    public Queue<string> m_msgQeue = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0)
    {
        text = Localization.instance.Localize(text);
        if (type == MessageType.Center) m_messageCenterText.text = text;
        else m_msgQeue.Enqueue(amount > 1 ? text + " x" + amount : text);
    }
}

public class Tutorial : MonoBehaviour
{
    [Serializable]
    public class TutorialText
    {
        public string m_name = "", m_globalKeyTrigger, m_tutorialTrigger, m_topic = "", m_label, m_text = "";
    }

    public static Tutorial instance;
    public List<TutorialText> m_texts = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    /// <summary>The named text is handed to the raven to tell.</summary>
    public void ShowText(string name, bool force)
    {
        TutorialText text = m_texts.Find(t => t.m_name == name);
        if (text != null) Raven.AddTempText(text.m_name, text.m_topic, text.m_text);
    }
}

/// <summary>The raven's hints; each told one stays in the journal and counts as seen by the local player.</summary>
public class Raven : MonoBehaviour
{
    [Serializable]
    public class RavenText
    {
        public bool m_alwaysSpawn = true, m_munin, m_isTutorial;
        public int m_priority;
        public string m_key = "", m_topic = "", m_label, m_text = "";
    }

    public static List<RavenText> m_tempTexts = new();

    public static void AddTempText(string key, string topic, string text)
    {
        Player.m_localPlayer?.m_shownTutorials.Add(key);
        if (!m_tempTexts.Exists(t => t.m_key == key))
            m_tempTexts.Add(new RavenText { m_key = key, m_topic = topic, m_text = text });
    }
}

public class GuidePoint : MonoBehaviour
{
    public Raven.RavenText m_text = new();
}
