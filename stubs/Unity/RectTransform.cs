// Stand-in for Unity's RectTransform (engine, not rebuilt): layout values kept, no layout pass.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), sizeDelta = new(100, 100), pivot = new(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        /// <summary>The pivot's place in the parent rect: from the anchors, then <see cref="anchoredPosition"/>.</summary>
        Vector2 AnchorRef
        {
            get
            {
                if (p is not RectTransform pr) return Vector2.zero;
                var r = pr.rect;
                return new(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x), r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }
        public override Vector3 localPosition { get { var a = AnchorRef + anchoredPosition; return new(a.x, a.y, lp.z); } set { anchoredPosition = (Vector2)value - AnchorRef; lp.z = value.z; } }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        /// <summary>Size from the parent's rect and the anchors, as Unity computes it.</summary>
        public Rect rect
        {
            get
            {
                var ps = p is RectTransform pr ? pr.rect.size : Vector2.zero;
                var size = Vector2.Scale(ps, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = p is RectTransform pr ? pr.rect.size : Vector2.zero;
            if (axis == Axis.Horizontal) sizeDelta.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else sizeDelta.y = size - ps.y * (anchorMax.y - anchorMin.y);
        }
        /// <summary>
        /// A null array or one shorter than four elements throws here, unlike Unity, which logs an
        /// error and returns without writing corners.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
