using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// <summary>
    /// A glow behind an inventory slot's item, used two ways:
    /// rarity of its best socket on gear, or — for the socket slots shown in
    /// upgrade recipes — the color of the SocketGroup the socket sits in.
    ///
    /// Legendaries and mythic gear also carry little rays around the slot,
    /// popping with a lag on a quieter cadence.
    /// </summary>
    public class SlotMarkers : MonoBehaviour
    {
        const float GlowOutset = 5f;   // how far past the slot edge the glow reaches
        const float GlowLine = 2.4f;   // how thick it shows, as a border line
        const float CoreAlpha = 0.9f;  // the soft, blurry glow layer underneath
        const float CoreTint = 0.35f;  // the core blends this far toward white first

        public const int SparkleFrom = 5;
        const float SparkleLife = 1.2f;       // seconds a ray takes to fade in and out
        const float SparkleTurn = 30f;        // degrees a ray rotates over its life
        const int LegendaryStars = 2;         // points shown at once by a legendary...
        const float LegendarySize = 22f;      // px: ...small enough to scatter across the face
        const int MythicStars = 3;            // a mythic shows three...
        const float MythicSize = 27f;         // ...larger than a legendary's
        const float SparkleTint = 0.3f;       // fraction of a ray's life spent fading in

        const float BrightCoreAlpha = 1f;     // bright core: full strength, not a haze
        const float BrightCoreTint = 0.15f;   // ...and kept much of its own colour
        static readonly Color EmptySocketsColor = new Color(0.5f, 0.48f, 0.45f, 0.85f); // a dull ring: chrome, not a reward
        static readonly Vector2 LegendaryPause = new Vector2(0.9f, 1.8f); // seconds between rays
        static readonly Vector2 MythicPause = new Vector2(0.35f, 0.8f);

        /// <summary>
        /// Sentinels below -1, so they never equal a glow state (a rarity of 0 or more, or -1 for
        /// none).
        /// </summary>
        const int ColorState = -2;
        const int SparklesState = -3;

        Image _glow;
        Image _core;
        Image[] _stars;          // one per concurrent ray (legendary 2, mythic 3)
        float[] _starStart;      // when each live ray began its life
        int _shown = -1;         // last state applied — the method is per-frame
        int _sparkleRarity;      // 0 = quiet; otherwise the rarity whose rays run
        float _nextSparkle;      // when the next ray may begin
        float _starScale = 1f;   // target pixel scale each star was sized against
        public static void Show(GameObject slot, ItemDrop.ItemData item)
        {
            if (slot == null) return;

            var glow = GlowState(item);
            var markers = slot.GetComponent<SlotMarkers>();
            if (markers == null)
            {
                if (glow < 0) return; // nothing to show: don't add a component onto every slot
                markers = slot.AddComponent<SlotMarkers>();
            }
            markers.Apply(glow);
        }
        public static void ShowColor(GameObject slot, Color? color, float slotScale = 1f)
        {
            if (slot == null) return;

            var markers = slot.GetComponent<SlotMarkers>();
            if (markers == null)
            {
                if (color == null) return; // nothing to show: don't add a component onto every slot
                markers = slot.AddComponent<SlotMarkers>();
            }
            markers.ApplyColor(color, slotScale);
        }
        /// <summary>
        /// Rays only, no glow, for a legendary or mythic target.
        /// Called per frame; settles into a no-op once applied.
        /// </summary>
        public static void ShowSparkles(GameObject target, int rarity, float targetScale = 1f)
        {
            if (target == null) return;

            var sparkleRarity = rarity >= SparkleFrom ? rarity : 0;

            var markers = target.GetComponent<SlotMarkers>();
            if (markers == null)
            {
                if (sparkleRarity == 0) return;
                markers = target.AddComponent<SlotMarkers>();
            }

            // Floored at 0.05 because sizes and insets are divided by it. It is refreshed on every
            // call, even when the state below is unchanged.
            markers._starScale = Mathf.Max(0.05f, targetScale);

            // Only restart when the state actually changes.
            if (markers._shown == SparklesState && markers._sparkleRarity == sparkleRarity) return;

            markers._shown = SparklesState;

            // The layers are hidden, not destroyed, so a later Apply or ApplyColor can reuse them.
            if (markers._glow != null) markers._glow.enabled = false;
            if (markers._core != null) markers._core.enabled = false;

            markers.StartSparkles(sparkleRarity);
        }
        void StartSparkles(int sparkleRarity)
        {
            _sparkleRarity = sparkleRarity;
            // Disabling the component stops Update, so a quiet slot costs nothing per frame.
            enabled = _sparkleRarity > 0;

            // Live rays are cut off so a changed rarity starts from none.
            if (_stars != null)
                foreach (var star in _stars)
                    if (star != null) star.enabled = false;

            if (_sparkleRarity > 0)
                _nextSparkle = Time.unscaledTime + Random.Range(0f, PauseFor(_sparkleRarity).x);
        }
        void ApplyColor(Color? color, float slotScale)
        {
            // ApplyColor has no unchanged-state check; it reapplies on every call.
            _shown = ColorState;
            StartSparkles(0); // static: no sparkles in a recipe slot, live rays hidden
            if (color != null)
            {
                // Glow() creates both layers on first use, and _core is only set there, so it must
                // come before _core is touched.
                Glow().color = color.Value;
                _core.color = UiKit.WithAlpha(Color.Lerp(Color.white, color.Value, CoreTint), CoreAlpha);

                var scale = Mathf.Max(0.05f, slotScale);
                foreach (var layer in new[] { _glow, _core })
                {
                    // Offsets are divided by the scale so the glow reaches 5 px on screen past the
                    // edge. Example: at scale 0.5 that is 10 local units. The multiplier keeps the
                    // sliced border's on-screen thickness the same.
                    layer.rectTransform.offsetMin = new Vector2(-GlowOutset, -GlowOutset) / scale;
                    layer.rectTransform.offsetMax = new Vector2(GlowOutset, GlowOutset) / scale;
                    layer.pixelsPerUnitMultiplier = scale;
                }
            }
            // With no colour the layers may never have been made, hence the null checks.
            if (_glow != null) _glow.enabled = color != null;
            if (_core != null) _core.enabled = color != null;
        }
        /// <summary>
        /// What the glow should show for an item:
        /// the sockets' best rarity when it has any, otherwise the plain empty-socket colour.
        /// -1 means no glow at all: a trophy of the lowest quality, gear without
        /// sockets, or gear whose socket data is empty.
        /// </summary>
        static int GlowState(ItemDrop.ItemData item)
        {
            if (item == null) return -1;
            // Trophies glow by quality instead of sockets. Quality 1 shows nothing, and quality 2
            // gives glow state 2.
            if (SocketRules.IsTrophy(item)) return item.m_quality > 1 ? item.m_quality : -1;
            if (!ItemSockets.HasAny(item)) return -1;
            var data = ItemSockets.Read(item);
            return data.IsEmpty ? -1 : data.HighestRarity;
        }
        void Apply(int glow)
        {
            // This runs every frame; an unchanged state returns before any image is touched.
            if (glow == _shown) return;
            _shown = glow;

            if (glow >= 0)
            {
                // Rarity 0 (sockets, none filled) gets the dull empty-socket ring rather than a
                // rarity colour.
                var color = glow > 0 ? RarityStyle.Color(glow) : EmptySocketsColor;
                Glow().color = color;

                // From SparkleFrom (5) up, the core is full strength and keeps more of its hue.
                var bright = glow >= SparkleFrom;
                _core.color = UiKit.WithAlpha(Color.Lerp(Color.white, color, bright ? BrightCoreTint : CoreTint),
                                               bright ? BrightCoreAlpha : CoreAlpha);
            }
            if (_glow != null) _glow.enabled = glow >= 0;
            if (_core != null) _core.enabled = glow >= 0;

            _starScale = 1f; // gear slots sit on the slot's own 1:1 scale
            // Below 5 this passes 0, which stops any running rays.
            StartSparkles(glow >= SparkleFrom ? glow : 0);
        }
        /// <summary>
        /// A rarity of 6 or more counts as mythic; 5 is legendary.
        /// </summary>
        static bool IsMythic(int rarity) => rarity >= RarityRoll.Highest;
        static Vector2 PauseFor(int rarity) => IsMythic(rarity) ? MythicPause : LegendaryPause;

        void Update()
        {
            if (_sparkleRarity == 0) return; // quiet: nothing to animate
            if (_stars == null)
            {
                // Sized for the most rays at once (mythic's 3); a legendary uses only the first 2.
                _stars = new Image[MythicStars];
                _starStart = new float[_stars.Length];
            }

            var now = Time.unscaledTime;
            var count = IsMythic(_sparkleRarity) ? MythicStars : LegendaryStars;

            for (var i = 0; i < _stars.Length; i++)
            {
                var star = _stars[i];
                if (star == null || !star.enabled)
                {
                    // Slots past the current count stay idle. Starting a ray pushes _nextSparkle
                    // forward, so at most one new ray begins per pause.
                    if (i >= count || now < _nextSparkle) continue;

                    star = StartStar(i, now);
                    var pause = PauseFor(_sparkleRarity);
                    _nextSparkle = now + Random.Range(pause.x, pause.y);
                }

                // t runs from 0 to 1 over SparkleLife, 1.2 s.
                var t = (now - _starStart[i]) / SparkleLife;
                // An expired ray disables itself, which frees its slot for the next start.
                if (t >= 1f) { star.enabled = false; continue; }

                // Fade in over the first share of its life, out over the rest.
                var alpha = t < SparkleTint
                    ? Mathf.SmoothStep(0f, 1f, t / SparkleTint)
                    : Mathf.SmoothStep(1f, 0f, (t - SparkleTint) / (1f - SparkleTint));

                var c = star.color;
                c.a = alpha;
                star.color = c;

                // Dwindle as it dies — and as it turns, like a glint in a blade.
                var rt = star.rectTransform;
                // The scale follows alpha, from 0.55 when invisible to 1 at full.
                rt.localScale = Vector3.one * (0.55f + 0.45f * alpha);
                // The ray turns from 0 to 30 degrees over its life.
                rt.localEulerAngles = new Vector3(0f, 0f, SparkleTurn * t);
            }
        }
        // Starts a ray in the given place, creating its image on first use.
        Image StartStar(int index, float now)
        {
            var star = _stars[index];
            if (star == null)
            {
                var go = new GameObject("foe_socket_sparkle", typeof(RectTransform));
                var rt = go.GetComponent<RectTransform>();
                rt.SetParent(transform, false);
                // Placed just above the core so rays draw over both glow layers. Without a core it
                // stays last among the children.
                if (_core != null) rt.SetSiblingIndex(_core.transform.GetSiblingIndex() + 1);
                // Center-anchored, so the ray turns about its own middle.
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);

                star = go.AddComponent<Image>();
                star.sprite = ForgeSprites.SlotSparkle;
                star.raycastTarget = false;
                _stars[index] = star;
            }

            // Divided by the scale to keep the on-screen size. Example: a legendary at scale 0.5
            // is 44 local units, 22 on screen.
            var size = (IsMythic(_sparkleRarity) ? MythicSize : LegendarySize) / _starScale;
            star.rectTransform.sizeDelta = new Vector2(size, size);

            // A ray starts at a random point on a rectangle just inside the
            // slot's edges; the inset shrinks as the target's scale grows.
            var bounds = ((RectTransform)transform).rect;
            // The inset equals SparkleLife's value: 1.2 units at scale 1, 2.4 at scale 0.5.
            var inset = SparkleLife / _starScale;
            // Floored at 1 so the perimeter stays positive on very small slots.
            var w = Mathf.Max(1f, bounds.width - inset * 2f);
            var h = Mathf.Max(1f, bounds.height - inset * 2f);

            // p is a distance along the perimeter: bottom left to right, right side up, top right
            // to left, left side down. Example: w = h = 60 and p = 150 lands on the top edge at x
            // = 30.
            var p = Random.Range(0f, 2f * (w + h));
            var local = p < w ? new Vector2(p, 0f)
                      : p < w + h ? new Vector2(w, p - w)
                      : p < 2f * w + h ? new Vector2(2f * w + h - p, h)
                      : new Vector2(0f, 2f * (w + h) - p);

            // Shifts from a corner origin to the centre anchor set on creation.
            star.rectTransform.anchoredPosition = local - new Vector2(w, h) * 0.5f;

            // The colour is 30% of the way from white to the rarity colour.
            var color = Color.Lerp(Color.white, RarityStyle.Color(_sparkleRarity), SparkleTint);
            // Starts invisible; Update sets the real alpha from t.
            color.a = 0f;
            star.color = color;
            star.enabled = true;

            _starStart[index] = now;
            return star;
        }
        // One sprite covers the whole slot; the edge shows the color, the
        // middle stays clear.
        Image Glow()
        {
            if (_glow != null) return _glow;

            // Both layers go right after "equiped" (or first when it is missing),
            // the core just above the outer glow.
            var equiped = transform.Find("equiped");
            // With no "equiped" child, the layers go first, behind every other child.
            var siblingIndex = equiped != null ? equiped.GetSiblingIndex() + 1 : 0;

            _glow = EdgeImage("foe_socket_glow", ForgeSprites.SlotGlow, siblingIndex);
            _core = EdgeImage("foe_socket_glow_core", ForgeSprites.SlotGlowCore, siblingIndex + 1);
            return _glow;
        }
        // Stretched over the slot, so it tracks the slot's size.
        Image EdgeImage(string name, Sprite sprite, int siblingIndex)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = go.GetComponent<RectTransform>();
            rt.SetParent(transform, false);
            rt.SetSiblingIndex(siblingIndex);

            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // These are the scale-1 outsets; ApplyColor rescales them for recipe slots.
            rt.offsetMin = new Vector2(-GlowOutset, -GlowOutset);
            rt.offsetMax = new Vector2(GlowOutset, GlowOutset);

            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            // Sliced, so the sprite's border keeps its thickness while the image stretches.
            image.type = Image.Type.Sliced;
            image.raycastTarget = false;
            return image;
        }
    }
}
