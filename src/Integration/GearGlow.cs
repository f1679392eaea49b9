using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Particles rising off socketed gear, coloured by its highest rarity. The
    /// look is copied from Valheim's draugr bow and shaped to the gear's meshes.
    ///
    /// Written from the same number that is synced for other players
    /// (<see cref="GearGlowSync.RarityOf"/>), so the two cannot disagree.
    /// </summary>
    public sealed class GearGlow : MonoBehaviour
    {
        /// <summary>
        /// Rarity is read at most twice a second, so a change can show up to half a second late.
        /// </summary>
        const float ReadInterval = 0.5f;

        // Valheim's own draugr bow effect, copied for every glow.
        const string TemplateItem = "BowDraugrFang";
        /// <summary>
        /// If this path is missing, Template caches the failure and no glow is made for the rest of
        /// the session.
        /// </summary>
        const string TemplatePath = "attach/DraugrFangBow/Particle System";
        const string GlowName = "foe_gear_glow";

        // Emission is a rate over the gear's length: a longer one glows more.
        // Every particle fades in and out.
        const float RatePerMeterLow = 14f;
        const float RatePerMeterHigh = 36f;
        const float OpacityLow = 0.08f;
        const float OpacityHigh = 0.26f;

        // How far toward white a particle's colour starts.
        const float StartLighter = 0.45f;

        /// <summary>
        /// The cap applies to each glow, and each solid renderer gets its own glow.
        /// </summary>
        const int MaxParticles = 300;

        // Shortest length the emission rate is scaled by.
        const float MinLength = 0.5f;

        /// <summary>
        /// How a glow is turned up by rarity.
        /// </summary>
        internal static Look GearLook(int rarity)
        {
            // Lerp clamps t to 0..1. For example, t = 0.5 gives opacity 0.17 and 25 particles per
            // metre.
            float t = RarityStyle.EffectStep(rarity);
            return new Look
            {
                Opacity = Mathf.Lerp(OpacityLow, OpacityHigh, t),
                RatePerMeter = Mathf.Lerp(RatePerMeterLow, RatePerMeterHigh, t),
                Size = 1f
            };
        }

        // Ground drops.
        public static void AttachGround(ItemDrop drop)
        {
            // A dropped item's rarity is captured once here and never re-read.
            if (drop == null || !Glows(drop.m_itemData) || !ItemSockets.HasAny(drop.m_itemData)) return;
            int rarity = ItemSockets.Read(drop.m_itemData).HighestRarity;
            if (rarity <= 0) return;
            drop.gameObject.AddComponent<GearGlow>()._rarity = () => rarity;
        }

        // Weapons and bows: what the hand and back slots hold.
        static readonly HashSet<ItemDrop.ItemData.ItemType> GlowingTypes = new HashSet<ItemDrop.ItemData.ItemType>
        {
            ItemDrop.ItemData.ItemType.OneHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeapon,
            ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft,
            ItemDrop.ItemData.ItemType.Bow
        };

        internal static bool Glows(ItemDrop.ItemData item) =>
            item?.m_shared != null && GlowingTypes.Contains(item.m_shared.m_itemType);

        static bool Glows(int itemHash)
        {
            // A hash of 0 is an empty slot. An unknown hash, or no ObjectDB yet, also means no
            // glow.
            if (itemHash == 0 || ObjectDB.instance == null) return false;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(itemHash);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null && Glows(drop.m_itemData);
        }

        /// <summary>
        /// Adds glows to the items a character or an armor stand shows.
        /// </summary>
        public static void Track(VisEquipment visual)
        {
            var stand = visual.GetComponentInParent<ArmorStand>();
            // Only the stand's own VisEquipment reads stored slots. Any other VisEquipment under a
            // stand is treated as a character.
            if (stand != null && stand.m_visEquipment == visual)
            {
                ZNetView view = stand.m_nview;
                // The rarity source is built only once the slot's hash passes the Glows check.
                Ensure(visual.m_rightItemInstance, visual.m_currentRightItemHash, () => StandSlot(stand, view, VisSlot.HandRight));
                Ensure(visual.m_leftItemInstance, visual.m_currentLeftItemHash, () => StandSlot(stand, view, VisSlot.HandLeft));
                Ensure(visual.m_rightBackItemInstance, visual.m_currentRightBackItemHash, () => StandSlot(stand, view, VisSlot.BackRight));
                Ensure(visual.m_leftBackItemInstance, visual.m_currentLeftBackItemHash, () => StandSlot(stand, view, VisSlot.BackLeft));
                return;
            }

            var owner = visual.GetComponent<ZNetView>();
            var humanoid = visual.GetComponent<Humanoid>();
            // Character needs at least one of these: the ZDO for synced values or the humanoid as
            // a fallback.
            if (owner == null && humanoid == null) return;

            Ensure(visual.m_rightItemInstance, visual.m_currentRightItemHash, () => Character(owner, humanoid, GearGlowSync.RightKey));
            Ensure(visual.m_leftItemInstance, visual.m_currentLeftItemHash, () => Character(owner, humanoid, GearGlowSync.LeftKey));
            Ensure(visual.m_rightBackItemInstance, visual.m_currentRightBackItemHash, () => Character(owner, humanoid, GearGlowSync.BackRightKey));
            Ensure(visual.m_leftBackItemInstance, visual.m_currentLeftBackItemHash, () => Character(owner, humanoid, GearGlowSync.BackLeftKey));
        }

        static void Ensure(GameObject instance, int itemHash, Func<Func<int>> source)
        {
            // One glow component per item instance, so calling Track again does nothing.
            if (instance == null || instance.GetComponent<GearGlow>() != null) return;
            if (!Glows(itemHash)) return;
            Ensure(instance, source());
        }

        /// <summary>
        /// Adds a glow to the item an item stand shows, read from the stand's stored item.
        /// </summary>
        public static void TrackItemStand(ItemStand stand)
        {
            ItemDrop drop = stand.m_visualItemDrop;
            if (drop == null || !Glows(drop.m_itemData)) return;
            // Index -1 reads the item stand's single stored item.
            Ensure(stand.m_visualItem, StoredItem(stand.m_nview, -1));
        }

        static void Ensure(GameObject instance, Func<int> rarity)
        {
            // StandSlot returns null for a slot the stand lacks, and that slot gets no glow.
            if (instance == null || rarity == null) return;
            if (instance.GetComponent<GearGlow>() != null) return;
            instance.AddComponent<GearGlow>()._rarity = rarity;
        }

        static Func<int> Character(ZNetView view, Humanoid humanoid, string key) => () =>
        {
            ZDO zdo = ZdoValues.Of(view);
            // The synced ZDO value lets other clients match the owner. Without a ZDO the held item
            // is read directly.
            return zdo != null ? zdo.GetInt(key, 0) : GearGlowSync.RarityOf(GearGlowSync.ItemIn(humanoid, key));
        };

        static Func<int> StandSlot(ArmorStand stand, ZNetView view, VisSlot slot)
        {
            int index = stand.m_slots.FindIndex(s => s.m_slot == slot);
            return index >= 0 ? StoredItem(view, index) : null;
        }

        static Func<int> StoredItem(ZNetView view, int index)
        {
            // The stored item is reloaded only when the ZDO's data revision moves. Otherwise the
            // cached rarity is returned.
            uint revision = uint.MaxValue;
            int rarity = 0;
            var item = new ItemDrop.ItemData();
            return () =>
            {
                ZDO zdo = ZdoValues.Of(view);
                if (zdo == null) return 0;
                if (zdo.DataRevision != revision)
                {
                    revision = zdo.DataRevision;
                    // A fresh dictionary keeps data from an earlier load out of this one.
                    item.m_customData = new Dictionary<string, string>();
                    ItemDrop.LoadFromZDO(item, zdo, index);
                    rarity = GearGlowSync.RarityOf(item);
                }
                return rarity;
            };
        }

        // ---- per-instance behaviour ----

        int _shown = -1;
        float _nextRead;
        Func<int> _rarity;

        readonly Dictionary<MeleeWeaponTrail, Color[]> _trails = new Dictionary<MeleeWeaponTrail, Color[]>();
        readonly List<GameObject> _glows = new List<GameObject>();

        static GameObject s_template;
        static bool s_templateMissing;

        // Kept inactive, so a copy made under it does not wake before Launch.
        static GameObject s_workshop;

        void Update()
        {
            if (Time.time < _nextRead) return;
            _nextRead = Time.time + ReadInterval;

            int rarity = _rarity != null ? _rarity() : 0;
            if (rarity != _shown) Show(rarity);
        }

        void OnDestroy() => Clear();

        void Show(int rarity)
        {
            // Tearing down first lets every change start from the unglowing look.
            Clear();
            // Set before the early return, so a rarity of 0 is remembered and not shown again
            // every read.
            _shown = rarity;
            if (rarity <= 0) return;

            AddGlow(rarity);

            // A held swing's own trail gets the colour as well, or the mote and the
            // smear behind it disagree.
            Color rank = RarityStyle.EffectColor(rarity);
            foreach (MeleeWeaponTrail trail in GetComponentsInChildren<MeleeWeaponTrail>(true))
            {
                Color[] saved = trail._colors ?? new Color[0];
                // A copy of the trail's colours is kept for Clear to put back.
                _trails[trail] = (Color[])saved.Clone();

                Color[] keys;
                if (saved.Length == 0)
                {
                    // Nothing saved to clone, so the gradient comes from the rarity alone.
                    keys = new Color[] { rank, new Color(rank.r, rank.g, rank.b, 0f) };
                }
                else
                {
                    keys = new Color[saved.Length];
                    for (int i = 0; i < saved.Length; i++)
                        keys[i] = new Color(rank.r, rank.g, rank.b, saved[i].a);
                }
                trail._colors = keys;
            }
        }

        void AddGlow(int rarity) =>
            _glows.AddRange(GlowOn(GetComponentsInChildren<Renderer>(true), rarity, GearLook(rarity), transform));

        /// <summary>
        /// A glow for every solid mesh renderer that is not the wearer's own body,
        /// instantiated so the template keeps its own materials and transform. Solid
        /// means every material draws in the geometry queues, up to 2450; an empty
        /// material array is not solid.
        /// </summary>
        internal static List<GameObject> GlowOn(IEnumerable<Renderer> renderers, int rarity, Look look, Transform root)
        {
            var made = new List<GameObject>();
            GameObject template = Template();
            if (template == null) return made;

            var mine = new List<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                // Only mesh renderers count. Materials queued above 2450 (transparent) or null
                // make a renderer not solid.
                if ((renderer is MeshRenderer || renderer is SkinnedMeshRenderer) && IsSolid(renderer.sharedMaterials))
                    mine.Add(renderer);
            }

            foreach (Renderer renderer in mine)
            {
                // Skinned to bones outside the item: the wearer's own body.
                if (OnBody(renderer, root)) continue;
                GameObject glow = Glow(template, renderer, rarity, look);
                // A renderer that has no readable mesh should not hold up the pieces
                // that can.
                if (glow != null) made.Add(glow);
            }
            return made;
        }

        // The player's own toon. Skin, hair and beard are not worn.
        static bool OnBody(Renderer renderer, Transform root)
        {
            var skinned = renderer as SkinnedMeshRenderer;
            // Unskinned renderers are never body. A skinned one is body only when its root bone
            // lies outside the item's root.
            return skinned != null && skinned.rootBone != null && root != null && !skinned.rootBone.IsChildOf(root);
        }

        static GameObject Glow(GameObject template, Renderer renderer, int rarity, Look look)
        {
            var skinned = renderer as SkinnedMeshRenderer;
            Mesh source = skinned != null ? skinned.sharedMesh : renderer.GetComponent<MeshFilter>()?.sharedMesh;
            // If Readable returns a different mesh, the shape takes that mesh directly. If not,
            // the shape follows the renderer, so skinned meshes keep deforming.
            Mesh mesh = EmissionMeshes.Readable(source);
            if (mesh == null) return null;

            GameObject glow = NewGlow(template, out ParticleSystem particles);
            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = true;
            if (mesh != source)
            {
                shape.shapeType = ParticleSystemShapeType.Mesh;
                shape.mesh = mesh;
            }
            else if (skinned != null)
            {
                shape.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                shape.skinnedMeshRenderer = skinned;
            }
            else
            {
                shape.shapeType = ParticleSystemShapeType.MeshRenderer;
                shape.meshRenderer = (MeshRenderer)renderer;
            }
            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;

            // Length is the world-space diagonal of the renderer's bounds.
            return Launch(glow, particles, rarity, look, renderer.bounds.size.magnitude, renderer.transform);
        }

        /// <summary>
        /// A stopped copy of the template, made under the inactive workshop so that
        /// it wakes only when Launch parents it to the gear.
        /// </summary>
        static GameObject NewGlow(GameObject template, out ParticleSystem particles)
        {
            GameObject glow = Instantiate(template, Workshop());
            glow.name = GlowName;
            particles = glow.GetComponent<ParticleSystem>();
            // Stopping and clearing drops anything the copy carried over from the template.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            return glow;
        }

        static GameObject Launch(GameObject glow, ParticleSystem particles, int rarity, Look look, float length, Transform parent)
        {
            float opacity = look.Opacity;

            ParticleSystem.MainModule main = particles.main;
            // Local space keeps the particles riding along with a swung weapon.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            main.scalingMode = ParticleSystemScalingMode.Shape;
            main.maxParticles = MaxParticles;
            // The template's size is scaled, not replaced. A Size of 1 leaves it as is.
            main.startSizeMultiplier *= look.Size;
            // A white start lets the gradient supply the hue. Each particle's alpha falls between
            // full opacity and 30% of it, e.g. 0.078 to 0.26.
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(1f, 1f, 1f, opacity),
                new Color(1f, 1f, 1f, opacity * 0.3f));

            // The rarity's own colour rather than the bow's, lighter at the start.
            Color rank = RarityStyle.EffectColor(rarity);
            var fade = new Gradient();
            // The colour starts 45% toward white. Alpha peaks at 40% of a particle's life and is
            // zero at both ends.
            fade.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.Lerp(rank, Color.white, StartLighter), 0f),
                    new GradientColorKey(rank, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.4f),
                    new GradientAlphaKey(0f, 1f)
                });
            ParticleSystem.ColorOverLifetimeModule colors = particles.colorOverLifetime;
            colors.enabled = true;
            colors.color = new ParticleSystem.MinMaxGradient(fade);

            ParticleSystem.EmissionModule emission = particles.emission;
            emission.enabled = true;
            // For example, a 2 m sword at 14 per metre emits 28 per second. A 0.2 m item counts as
            // 0.5 m, giving 7.
            emission.rateOverTime = look.RatePerMeter * Mathf.Max(MinLength, length);

            // Parenting without keeping world position, then resetting, puts the glow at the
            // renderer's origin, where the shape expects it. This also moves it out of the
            // inactive workshop.
            glow.transform.SetParent(parent, false);
            glow.transform.localPosition = Vector3.zero;
            glow.transform.localRotation = Quaternion.identity;
            glow.transform.localScale = Vector3.one;
            particles.Play();
            return glow;
        }

        static Transform Workshop()
        {
            if (s_workshop == null)
            {
                s_workshop = new GameObject("foe_gear_glow_workshop");
                s_workshop.SetActive(false);
                // The workshop outlives scene loads. If Unity destroys it anyway, the null check
                // builds a new one.
                DontDestroyOnLoad(s_workshop);
            }
            return s_workshop.transform;
        }

        /// <summary>
        /// Valheim's draugr bow particles, because the whole look was copied from them.
        /// </summary>
        static GameObject Template()
        {
            // The missing flag stops repeated lookups and warnings.
            if (s_template != null || s_templateMissing) return s_template;

            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(TemplateItem) : null;
            Transform inner = prefab != null ? prefab.transform.Find(TemplatePath) : null;
            if (inner == null || inner.GetComponent<ParticleSystem>() == null)
            {
                s_templateMissing = true;
                Plugin.Log.LogWarning($"Valheim's '{TemplateItem}/{TemplatePath}' not found: socketed gear does not glow.");
                return null;
            }
            s_template = inner.gameObject;
            return s_template;
        }

        static bool IsSolid(Material[] materials)
        {
            // An empty material array is not solid.
            if (materials.Length == 0) return false;
            foreach (Material material in materials)
                if (material == null || material.renderQueue > 2450) return false;
            return true;
        }

        void Clear()
        {
            foreach (KeyValuePair<MeleeWeaponTrail, Color[]> saved in _trails)
                if (saved.Key != null) saved.Key._colors = saved.Value;
            _trails.Clear();

            foreach (GameObject glow in _glows)
                if (glow != null) Destroy(glow);
            _glows.Clear();
        }

        public struct Look
        {
            public float Opacity;
            public float RatePerMeter;
            public float Size;
        }
    }
}
