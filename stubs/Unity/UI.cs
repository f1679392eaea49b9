// Stand-in for Unity's UnityEngine.UI and Canvas types (engine, not rebuilt): values kept, no drawing, no layout pass.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { MiddleLeft }

    public class RectOffset(int left, int right, int top, int bottom);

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

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour { }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
}
