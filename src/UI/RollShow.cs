using System.Collections.Generic;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using ForgeOfEnchantment.Style;
using UnityEngine;
using UnityEngine.UI;

namespace ForgeOfEnchantment.UI
{
    /// The dramatisation of one roll: each effect is its own slot-machine reel, and
    /// consecutive ticks decelerate toward its single result — name first, then
    /// value. Positions are derived from the elapsed time, so the view may redraw
    /// on whatever schedule it likes.
    public static class RollShow
    {
        /// A brief pause before anything moves, so the press reads as heavier.
        private const float LeadIn = 0.2f;
        /// <summary>
        /// Rows per second at full speed.
        /// </summary>
        private const float SpinSpeed = 18f;
        /// When the first reel starts braking; each later reel starts braking when
        /// the previous one has landed.
        private const float FirstBrake = 1.2f;
        /// Braking time of a name strip, and the tail its brake power is solved for.
        private const float NameBrake = 2.5f;
        private const float NameTail = 1f;
        /// A name must be read before its value starts to spin.
        private const float ValuePause = 0.35f;
        private const float ValueBrake = 3f;
        private const float ValueTail = 1.3f;

        /// The landed effect of each reel, in order.
        private static ReelPlan[] _reels;
        /// The names the name strips draw their spinning cells from.
        private static List<string> _names;
        private static string _prefab;
        private static int _rarity;
        private static float _startTime;
        /// The sound prefab spawned once per tick.
        private static GameObject _tickSound;
        /// When the last tick sounded.
        private static float _lastTick;
        /// <summary>
        /// Set once every strip has landed; Render then draws every reel at rest.
        /// </summary>
        private static bool _allLanded;

        public static int SocketIndex { get; private set; } = -1;
        public static ItemDrop.ItemData Item { get; private set; }
        /// The chosen column, or negative when none is known yet.
        public static int Chosen { get; set; } = -1;
        public static bool IsRunning { get; private set; }
        public static bool HasShow { get { return _reels != null; } }
        public static int Count { get { return _reels == null ? 0 : _reels.Length; } }

        /// <summary>A strip: still until it starts, spinning at full speed, then decelerating to rest.</summary>
        private sealed class Spin
        {
            public float Start;
            public float BrakeStart;
            public float Stop;
            /// Higher means harder braking early, so the reel slows quickly and coasts in.
            public float Power;
            public int Steps;
            /// <summary>
            /// Starts at -1 so that the first row this strip is seen on always counts as a change.
            /// </summary>
            public int ShownStep = -1;

            public Spin(float start, float brakeStart, float brake, float tail)
            {
                Start = start;
                BrakeStart = brakeStart;
                Stop = brakeStart + brake;
                // For a name strip braking at 1.2 s, Power comes out near 3 and Steps near 37, and
                // the strip lands at 3.7 s.
                Power = BrakePower(brake, tail);
                // Chosen so the spin carries its full speed smoothly into the brake.
                Steps = Mathf.RoundToInt(SpinSpeed * (brakeStart - start + brake / Power));
            }

            public float Position(float t)
            {
                // Past the stop the strip rests exactly on Steps, the row that carries the result.
                if (t >= Stop) return Steps;
                if (t <= Start) return 0f;
                if (t < BrakeStart) return SpinSpeed * (t - Start);
                // Rows covered at full speed before braking.
                float cruise = SpinSpeed * (BrakeStart - Start);
                float u = Mathf.Clamp01((t - BrakeStart) / (Stop - BrakeStart));
                // 1 - (1 - u)^Power starts with slope Power and flattens to zero at u = 1, so the
                // strip leaves cruise at full speed and comes to rest without a jump.
                return cruise + (Steps - cruise) * (1f - Mathf.Pow(1f - u, Power));
            }
        }

        /// <summary>One effect's reel: spin until the name lands, then spin the value until it lands.</summary>
        private sealed class ReelPlan
        {
            public EffectCandidate Candidate;
            public string Label;
            public Spin Name;
            /// Null for effects without a value range.
            public Spin Value;
            /// <summary>
            /// The moment this reel is fully at rest; the next reel starts braking then.
            /// </summary>
            public float End { get { return Value != null ? Value.Stop : Name.Stop; } }
        }

        public static Color TierColor(float roll)
        {
            return SocketText.RollColor(_rarity, roll);
        }

        public static void Start(ItemDrop.ItemData item, int socketIndex, string prefab, int rarity,
            IReadOnlyList<EffectCandidate> candidates, List<string> names)
        {
            Plan(item, socketIndex, prefab, rarity, candidates, names);
            _startTime = Time.unscaledTime;
            _allLanded = false;
            _lastTick = 0f;
            IsRunning = true;
        }

        /// <summary>
        /// The landed result without the animation or its sound.
        /// </summary>
        public static void ShowLanded(ItemDrop.ItemData item, int socketIndex, string prefab, int rarity,
            IReadOnlyList<EffectCandidate> candidates)
        {
            Plan(item, socketIndex, prefab, rarity, candidates, null);
            _allLanded = true;
            IsRunning = false;
        }

        private static void Plan(ItemDrop.ItemData item, int socketIndex, string prefab, int rarity,
            IReadOnlyList<EffectCandidate> candidates, List<string> names)
        {
            Item = item;
            SocketIndex = socketIndex;
            // A single reel is known to hold the effect before the spin ends.
            Chosen = candidates.Count == 1 ? 0 : -1;
            _prefab = prefab;
            _rarity = rarity;
            _reels = new ReelPlan[candidates.Count];
            _names = new List<string>();

            // All name strips spin from time zero. Each one brakes only when the reel before it,
            // value included, has landed, so reels stop from left to right.
            float previousEnd = FirstBrake;
            for (int i = 0; i < candidates.Count; i++)
            {
                ReelPlan plan = new ReelPlan { Candidate = candidates[i], Label = EffectNames.Label(candidates[i].Pick) };
                plan.Name = new Spin(0f, previousEnd, NameBrake, NameTail);
                double lo, hi;
                if (SocketEffects.TryRange(candidates[i].Pick, rarity, ForgeCatalog.Current, out lo, out hi))
                {
                    // The value strip starts ValuePause after its name lands and brakes at once,
                    // since its start equals its brake start. Three seconds of braking cover about
                    // 16 rows.
                    float pause = plan.Name.Stop + ValuePause;
                    plan.Value = new Spin(pause, pause, ValueBrake, ValueTail);
                }
                previousEnd = plan.End;
                _reels[i] = plan;
                _names.Add(plan.Label);
            }
            // Extra names only pad the spinning cells; names already present are skipped.
            if (names != null)
                foreach (string extra in names)
                    if (!_names.Contains(extra)) _names.Add(extra);
        }

        /// <summary>
        /// Whether <paramref name="socket"/> is the socket still spinning, matched by
        /// reference or by equal contents.
        /// </summary>
        public static bool Conceals(TrophySocket socket)
        {
            if (!IsRunning || Item == null || socket == null) return false;
            SocketData data = ItemSockets.Read(Item);
            if (SocketIndex < 0 || SocketIndex >= data.Filled.Count) return false;
            TrophySocket active = data.Filled[SocketIndex];
            // && binds tighter than ||, so the contents test is a single clause: prefab, rarity,
            // roll and effect must all match.
            return ReferenceEquals(active, socket) || active.TrophyPrefab == socket.TrophyPrefab
                && active.Rarity == socket.Rarity && active.Roll == socket.Roll
                && Equals(active.Effect, socket.Effect);
        }

        public static void Clear()
        {
            _reels = null;
            _names = null;
            Item = null;
            SocketIndex = -1;
            Chosen = -1;
            IsRunning = false;
        }

        public static void Update(InventoryGui gui)
        {
            if (!IsRunning) return;
            // A negative craft timer ends the show at once, with every reel landed.
            if (gui.m_craftTimer < 0f)
            {
                LandAll();
                return;
            }

            float t = Elapsed();
            float total = LeadIn + _reels[_reels.Length - 1].End;
            float maxValue = Mathf.Max(0.01f, gui.m_craftProgressBar.m_maxValue);
            // t excludes the lead-in, so adding it back gives the time since Start, and the bar
            // fills linearly over the whole show.
            float fraction = (t + LeadIn) / total;
            // Held at 99.9% of the maximum until the full length has passed.
            gui.m_craftTimer = fraction >= 1f ? maxValue : Mathf.Min(fraction, 0.999f) * maxValue;
            gui.m_craftProgressBar.SetValue(gui.m_craftTimer);

            // Tick whenever the next strip to stop advances a row, but never
            // closer together than TickMinInterval.
            Spin spin = NextToStop(t);
            if (spin == null) return;
            // Only the strip due to stop next drives the sound, so there is one tick stream even
            // while other name strips spin.
            int step = Mathf.FloorToInt(spin.Position(t));
            if (step == spin.ShownStep) return;
            // The row is marked as shown even when spacing skips the tick, so skipped ticks are
            // never played later.
            spin.ShownStep = step;
            if (Time.unscaledTime - _lastTick >= TickMinInterval) Tick(gui);
        }

        public static void Complete()
        {
            if (IsRunning) LandAll();
        }

        public static string Text()
        {
            return SocketText.ColoredName(_prefab) + "  " + TextStyle.L(RarityStyle.ColoredName(_rarity));
        }

        /// <summary>
        /// Draws one column per effect: its name strip spins first, then its value
        /// strip, with the value range above and the name below once the value shows.
        /// </summary>
        public static void Render(RollReels reels, int highlight, bool selectable)
        {
            Image image = SlotImage();
            // Once landed every reel is at rest, so any time past the end will do.
            float t = _allLanded ? float.MaxValue : Elapsed();
            reels.Render(_reels.Length, position: i => Position(i, t), cellAt: (i, step) => Cell(i, step, t),
                span: i => Span(i, t), caption: i => Caption(i, t), sparkle: i => Sparkle(i, t),
                highlight: IsRunning ? -1 : highlight, selectable: selectable && !IsRunning,
                frameSprite: image != null ? image.sprite : null, frameType: image != null ? image.type : Image.Type.Simple);
        }

        /// The inventory slot's own image, used as the fallback reel frame.
        private static Image SlotImage()
        {
            return InventoryGui.instance != null
                ? InventoryGui.instance.m_playerGrid.m_elementPrefab.GetComponent<Image>()
                : null;
        }

        /// <summary>
        /// Negative during the lead-in, which Spin.Position treats as not yet started.
        /// </summary>
        private static float Elapsed() { return Time.unscaledTime - _startTime - LeadIn; }

        private static bool ShowsValue(int reel, float t)
        {
            // A null Value means the effect has no range. Its name strip then stays in the column,
            // and the span and caption stay empty.
            return _reels[reel].Value != null && t >= _reels[reel].Value.Start;
        }

        private static float Position(int reel, float t)
        {
            ReelPlan plan = _reels[reel];
            return ShowsValue(reel, t) ? plan.Value.Position(t) : plan.Name.Position(t);
        }

        private static ReelCell Cell(int reel, int step, float t)
        {
            ReelPlan plan = _reels[reel];
            if (!ShowsValue(reel, t))
                return new ReelCell(step == plan.Name.Steps ? plan.Label : _names[Hash(reel, step, _names.Count)], Mid);
            float roll = step == plan.Value.Steps ? plan.Candidate.Roll : Noise(reel, step);
            return new ReelCell(SocketText.ValueText(plan.Candidate.Pick, _rarity, roll), TierColor(roll));
        }

        /// Only the landed tier's dust appears; no landed value means no dust.
        private static int Sparkle(int reel, float t)
        {
            ReelPlan plan = _reels[reel];
            return plan.Value != null && t >= plan.Value.Stop
                && SocketText.Sparkles(_rarity, plan.Candidate.Roll) ? _rarity : 0;
        }

        private static string Caption(int reel, float t) { return ShowsValue(reel, t) ? _reels[reel].Label : ""; }
        private static string Span(int reel, float t) { return ShowsValue(reel, t) ? SocketText.SpanText(_reels[reel].Candidate.Pick, _rarity) : ""; }

        private static Spin NextToStop(float t)
        {
            foreach (ReelPlan plan in _reels)
            {
                // Reels in order, each name before its value, matching the schedule built in Plan.
                if (t < plan.Name.Stop) return plan.Name;
                if (plan.Value != null && t < plan.Value.Stop) return plan.Value;
            }
            // Finding no strip left to stop ends the show here, as a side effect of the tick
            // check.
            _allLanded = true;
            IsRunning = false;
            return null;
        }

        private static void LandAll() { _allLanded = true; IsRunning = false; }

        /// <summary>
        /// The brake power for a strip braking over <paramref name="brake"/> seconds
        /// with the given <paramref name="tail"/>, found by bisection between
        /// FirstBrake and 10.
        /// </summary>
        private static float BrakePower(float brake, float tail)
        {
            // The end computed below is the time left when one row remains to travel. It grows
            // with the power, so the search raises the power while end is short of tail; for a
            // name strip (2.5 s, tail 1) it settles near 3. A tail outside the range yields the
            // nearest bound.
            float low = FirstBrake, high = 10f;
            for (int step = 0; step < 30; step++)
            {
                float p = (low + high) * 0.5f;
                float end = brake * Mathf.Pow(p / (SpinSpeed * brake), 1f / p);
                if (end < tail) low = p; else high = p;
            }
            return (low + high) * 0.5f;
        }

        /// <summary>Stable per-reel noise, so a strip keeps its values between redraws.</summary>
        private static float Noise(int reel, int step)
        {
            // Depends only on reel and step, and returns the fractional part, in [0, 1).
            float s = Mathf.Sin(reel * 12.9898f + step * 78.233f) * 43758.547f;
            return s - Mathf.Floor(s);
        }

        /// <summary>
        /// Offsetting the reel draws names from different noise than the values of the same reel
        /// and step. Min guards against a product that rounds up to count.
        /// </summary>
        private static int Hash(int reel, int step, int count) { return Mathf.Min(count - 1, (int)(Noise(reel + 7, step) * count)); }

        private static readonly Color Mid = Color.white;
        /// No sound closer together than this, whatever the reel speed.
        private const float TickMinInterval = 0.03f;

        private static void Tick(InventoryGui gui)
        {
            _lastTick = Time.unscaledTime;
            // Looked up on first use, and retried on later ticks while it stays missing.
            if (_tickSound == null)
            {
                // Borrow the upgrade tab's button sound.
                ButtonSfx sfx = gui.m_tabUpgrade != null ? gui.m_tabUpgrade.GetComponent<ButtonSfx>() : null;
                _tickSound = sfx != null ? sfx.m_sfxPrefab : null;
            }
            // Every tick spawns a new instance of the sound prefab.
            if (_tickSound != null) Object.Instantiate(_tickSound);
        }
    }
}
