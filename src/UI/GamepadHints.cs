using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI;

/// <summary>
/// Gamepad input prompts (<see cref="UIGamePad"/> with a hint object).
///
/// A button gets a <see cref="UIGamePad"/> bound to a <c>ZInput</c> key, and a hint
/// cloned from one of the game's own hint objects, whose text shows the bound
/// button's glyph - see <see cref="Glyph"/>.
/// </summary>
internal static class GamepadHints
{
    /// <summary>Bind a gamepad input to a button's click.</summary>
    public static UIGamePad Bind(Button button, string zinputKey, string glyph = null,
        KeyCode keyCode = KeyCode.None)
    {
        if (button == null)
        {
            return null;
        }

        // An existing pad is reused, so binding twice changes the key and does not add a second
        // pad.
        UIGamePad pad = button.GetComponent<UIGamePad>();
        if (pad == null)
        {
            pad = button.gameObject.AddComponent<UIGamePad>();
        }
        pad.m_zinputKey = zinputKey ?? "";
        pad.m_keyCode = keyCode;
        // An existing hint is kept, so repeated binds do not stack hints. The hint may stay null
        // when no template is found.
        if (pad.m_hint == null)
        {
            pad.m_hint = CreateHint(button.transform, glyph ?? zinputKey);
        }

        return pad;
    }

    /// <summary>
    /// A clone of one of the game's own hint objects (see <see cref="FindTemplate"/>),
    /// its text showing the given glyphs. Returned inactive.
    /// </summary>
    public static GameObject CreateHint(Transform parent, params string[] glyphs)
    {
        GameObject template = FindTemplate();
        if (template == null || parent == null)
        {
            return null;
        }

        GameObject hint = UnityEngine.Object.Instantiate(template, parent, false);
        hint.name = "gamepad_hint";
        UIInputHint widget = hint.GetComponent<UIInputHint>();
        if (widget != null)
        {
            // UIInputHint is removed at once so it does not drive the text. GamepadGlyph takes
            // that over.
            UnityEngine.Object.DestroyImmediate(widget);
        }
        // Children of the template may be inactive. Only the hint root stays hidden until shown.
        foreach (Transform child in hint.transform)
        {
            child.gameObject.SetActive(true);
        }
        // The hint never catches the pointer.
        foreach (Graphic graphic in hint.GetComponentsInChildren<Graphic>(true))
        {
            graphic.raycastTarget = false;
        }

        GamepadGlyph glyph = hint.AddComponent<GamepadGlyph>();
        // Glyphs are joined with no separator.
        glyph.Set("", glyphs);
        hint.SetActive(false);
        return hint;
    }

    /// <summary>
    /// A piece of hint text, cloned from the template hint's text, for showing and
    /// hiding by hand. The size is the template's own.
    /// </summary>
    public static TMP_Text CreateText(Transform parent, string name)
    {
        GameObject template = FindTemplate();
        TMP_Text text = template != null ? template.GetComponentInChildren<TMP_Text>(true) : null;
        if (text == null || parent == null)
        {
            return null;
        }

        TMP_Text t = UnityEngine.Object.Instantiate(text, parent, false);
        t.name = name;
        t.raycastTarget = false;
        t.gameObject.SetActive(true);                        // the template's text may be inactive
        return t;
    }

    /// <summary>
    /// Several glyphs as one hint's sprite text - <see cref="Glyph"/> apiece, joined.
    /// </summary>
    public static string Glyphs(string separator, params string[] names)
    {
        if (names == null || names.Length == 0)
        {
            return string.Empty;
        }

        string[] glyphs = new string[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            glyphs[i] = Glyph(names[i]);
        }
        return string.Join(separator, glyphs);
    }

    /// <summary>
    /// A button glyph, as rich text: the sprite for the named input on the active
    /// gamepad layout. The layout's sprite asset is taken from the bound key string of
    /// <b>JoyButtonA</b>; an input missing from the gamepad sprite map yields its bound
    /// key string instead.
    /// </summary>
    public static string Glyph(string name)
    {
        if (ZInput.instance == null || string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }

        if (!ZInput.s_gamepadSpriteMap.TryGetValue(name, out Dictionary<string, string> layout))
        {
            // Inputs absent from the sprite map show their bound key string, not a sprite.
            return ZInput.instance.GetBoundKeyString(name, true);
        }

        // The asset name is read between the first pair of quotes. For a string shaped
        // <sprite="asset" ...>, idSprite[1] is asset. Without quotes or a layout entry, the result
        // is empty.
        string[] idSprite = ZInput.instance.GetBoundKeyString("JoyButtonA", true).Split('"');
        return idSprite.Length > 1 && layout.TryGetValue(idSprite[1], out string sprite)
            ? "<sprite=\"" + idSprite[1] + "\" name=\"" + sprite + "\">"
            : string.Empty;
    }

    /// <summary>
    /// A gamepad hint object shipped by the game: the first <see cref="UIGamePad"/>
    /// hint in the skills dialog that carries a <see cref="UIInputHint"/> and text.
    /// </summary>
    private static GameObject FindTemplate()
    {
        // There is no template while the inventory GUI or its skills dialog does not exist, and
        // every hint helper then returns null.
        SkillsDialog skills = InventoryGui.instance != null ? InventoryGui.instance.m_skillsDialog : null;
        if (skills == null)
        {
            return null;
        }

        foreach (UIGamePad pad in skills.GetComponentsInChildren<UIGamePad>(true))
        {
            GameObject hint = pad.m_hint;
            if (hint != null && hint.GetComponent<UIInputHint>() != null
                && hint.GetComponentInChildren<TMP_Text>(true) != null)
            {
                return hint;
            }
        }
        return null;
    }
}

/// <summary>
/// Keeps a hint's glyph text in step with the input layout: refreshed when
/// enabled and whenever the layout changes.
/// </summary>
internal sealed class GamepadGlyph : MonoBehaviour
{
    private string _separator = "";
    private string[] _glyphs;
    private TMP_Text _text;

    public void Set(string separator, params string[] glyphs)
    {
        _separator = separator ?? "";
        _glyphs = glyphs;
        Refresh();
    }

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable keeps the two balanced, so a disabled or
    /// destroyed hint gets no layout callbacks.
    /// </summary>
    private void OnEnable()
    {
        ZInput.OnInputLayoutChanged += Refresh;
        Refresh();
    }

    private void OnDisable()
    {
        ZInput.OnInputLayoutChanged -= Refresh;
    }

    private void Refresh()
    {
        // Nothing is written until Set has supplied glyphs.
        if (_glyphs == null)
        {
            return;
        }
        if (_text == null)
        {
            _text = GetComponentInChildren<TMP_Text>(true);
        }
        if (_text != null)
        {
            _text.text = GamepadHints.Glyphs(_separator, _glyphs);
        }
    }
}
