// Stand-in for Unity's UnityEngine.UI and Canvas types (engine, not rebuilt): values kept, no drawing; the only layout is a
// size fitter's height.
using System;
using System.Linq;
using TMPro;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { MiddleLeft }

    /// <summary>
    /// Left and right are dropped in this stub, while Unity's RectOffset keeps all four sides.
    /// </summary>
    public class RectOffset(int left, int right, int top, int bottom) { public int top = top, bottom = bottom; }

    /// <summary>
    /// ForceUpdateCanvases does nothing in this stub, while Unity's brings every canvas up to date,
    /// layout included.
    /// </summary>
    public sealed class Canvas : Behaviour { public static void ForceUpdateCanvases() { } }
    public sealed class CanvasGroup : Behaviour { public float alpha; }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget;
        public Material material;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public float pixelsPerUnitMultiplier = 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { public bool showMaskGraphic; }
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    public struct Navigation
    {
        public enum Mode { None }
        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None }
        public bool interactable = true;
        public Transition transition;
        public Navigation navigation;
        public Graphic targetGraphic;
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new();
        /// <summary>A click or submit, answered only while the button is active and interactable.</summary>
        public void OnSubmit(EventSystems.BaseEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Scrollbar : Selectable { }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Clamped }
        public RectTransform content, viewport;
        public bool horizontal, vertical, inertia;
        public MovementType movementType;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        [SerializeField] float m_Vertical = 1f;
        /// <summary>0 is the bottom, 1 the top.</summary>
        public float verticalNormalizedPosition { get => m_Vertical; set => m_Vertical = Mathf.Clamp01(value); }
        /// <summary>
        /// Empty in this stub, while Unity's StopMovement sets the scroll velocity to zero.
        /// </summary>
        public void StopMovement() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth;
    }

    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding;
        public TextAnchor childAlignment;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth, childForceExpandHeight, childControlWidth, childControlHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { FixedColumnCount }
        public Vector2 cellSize, spacing;
        public Constraint constraint;
        public int constraintCount;
    }

    /// <summary>Grows its rect to the height its children ask for, once a frame (where Unity lays out before drawing).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        void LateUpdate() => LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
    }

    public static class LayoutRebuilder
    {
        /// <summary>A rect with a size fitter takes its preferred height; widths are left as set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Only the root is sized here. Unlike Unity, its children are neither sized nor
            // placed, and a root without a size fitter is left as it is.
            if (layoutRoot.GetComponent<ContentSizeFitter>()) layoutRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, PreferredHeight(layoutRoot));
        }

        /// <summary>A layout element's height, else a text's, else a group's.</summary>
        static float PreferredHeight(Transform t)
        {
            var element = t.GetComponent<LayoutElement>();
            float own = element && element.preferredHeight > 0f ? element.preferredHeight
                : t.GetComponent<TMP_Text>() is { } text ? text.preferredHeight
                : t.GetComponent<HorizontalOrVerticalLayoutGroup>() is { } group ? GroupHeight(group)
                : 0f;
            return Math.Max(element ? element.minHeight : 0f, own);
        }

        /// <summary>The group's active children stacked (vertical) or side by side, with its padding and spacing.</summary>
        static float GroupHeight(HorizontalOrVerticalLayoutGroup group)
        {
            var heights = group.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(PreferredHeight).ToList();
            return (group.padding != null ? group.padding.top + group.padding.bottom : 0f)
                + (group is VerticalLayoutGroup ? heights.Sum() + group.spacing * Math.Max(0, heights.Count - 1) : heights.DefaultIfEmpty(0f).Max());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
}
