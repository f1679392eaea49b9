using System.Linq;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;
using M2Core.Assets;
using M2Core.Content;
using M2Core.UI;
using UnityEngine;
using UnityEngine.Audio;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The signifier of rarity on the ground: a light, a glow and a hum on trophies above
    /// the lowest quality. The piece is the bundle's "foe_trophy_mark"; its placeholder
    /// sounds are swapped for Valheim's own clips and played through Valheim's SFX group.
    /// </summary>
    public static class TrophyMark
    {
        const string BundleName = "foe_vfx";
        const string PrefabName = "foe_trophy_mark";

        const float LightIntensity = 1.2825f;
        const float LightAboveTrophy = 0.25f;  // metres
        const float LightPerTrophy = 4.5f;     // range per metre of trophy, so it covers it
        const float MinLightRange = 2.5f;      // a small trophy still reads from its marker
        const float MeshGlow = 0.162f;         // the mesh's own emission
        const string EmissionProperty = "_EmissionColor";
        const float NoiseGlow = 4.05f;         // the noise glow's colour factor
        const float NoiseGlowSize = 3f;
        const string NoiseGlowKeyword = "NOISEGLOW";
        const string NoiseGlowEnabled = "_NoiseGlowEnabled";
        const string NoiseGlowTex = "_NoiseGlowTex";
        const string NoiseGlowColor = "_NoiseGlowColor";
        const string NoiseGlowSizeProperty = "_NoiseGlowSize";
        const string NoiseGlowEdge = "_NoiseGlowEdge";
        const float HumPitch = 0.9f;
        const float HumVolume = 0.6f;
        const float PitchSpread = 0.03f;       // pitch band: 0.87-0.93
        // The hum takes the game's mixer group from this Valheim prefab's own audio source.
        const string MixerSourcePrefab = "Pickable_GlowWorm";

        static GameObject s_prefab;
        static Texture s_noiseGlowTex;
        static readonly GearGlow.Look GlowLook = new GearGlow.Look { Opacity = 0.26f, RatePerMeter = 54f, Size = 2f };

        /// <summary>
        /// LoadPrefab unsubscribes itself, so it runs once.
        /// </summary>
        public static void Register() => GameData.VanillaPrefabsReady += LoadPrefab;

        public static void Attach(ItemDrop drop)
        {
            // Quality 1 is the lowest and gets no mark. Without a loaded prefab, as when headless
            // or the bundle is missing, nothing is attached.
            int rarity = drop.m_itemData.m_quality;
            if (s_prefab == null || rarity <= RarityRoll.Lowest) return;

            // The model: mesh and skinned mesh renderers, which the bounds of the item are measured from.
            Renderer[] model = drop.GetComponentsInChildren<Renderer>()
                .Where(r => r is MeshRenderer || r is SkinnedMeshRenderer).ToArray();
            // With no enabled, active mesh renderer there is nothing to measure, so no mark.
            if (!ModelBounds(model, out Bounds trophy)) return;

            // Sampled before the mark's own particles join the drop's children.
            ParticleSystem[] sparkle = drop.GetComponentsInChildren<ParticleSystem>(true);

            // worldPositionStays false keeps the prefab's local layout under the drop. TopAnchor
            // then moves it to the model's top.
            GameObject mark = Object.Instantiate(s_prefab, drop.transform, false);

            Light light = mark.GetComponentInChildren<Light>(true);
            if (light != null)
            {
                TuneLight(light, RarityStyle.EffectColor(rarity),
                    Mathf.Max(trophy.size.x, trophy.size.y, trophy.size.z));
                // Local to the mark, which TopAnchor keeps upright on the model's top.
                light.transform.localPosition = new Vector3(0f, LightAboveTrophy, 0f);
            }

            // Uses the particles sampled before instantiation, so the mark's own particles keep
            // their colours.
            TintSparkle(sparkle, RarityStyle.EffectColor(rarity));
            GlowMesh(model, rarity);
            GearGlow.GlowOn(model, rarity, GlowLook, drop.transform);

            // A prefab without a "sound" child simply stays silent.
            Transform sound = mark.transform.Find(SoundChild);
            if (sound != null) TuneSound(sound.gameObject);

            // Follow places the mark at once, not on the next frame.
            mark.AddComponent<TopAnchor>().Follow(drop, model);
        }

        static void TuneLight(Light light, Color color, float largest)
        {
            light.color = color;
            light.intensity = LightIntensity;
            // Range is max(2.5, largest × 4.5). A 0.4 m trophy gets 2.5 and a 1 m trophy gets 4.5.
            light.range = Mathf.Max(MinLightRange, largest * LightPerTrophy);
        }

        /// The hum's pitch band and volume, set on its ZSFX.
        static void TuneSound(GameObject sound)
        {
            ZSFX zsfx = sound.GetComponent<ZSFX>();
            if (zsfx == null) return;

            // 0.9 ± 0.03 gives 0.87 to 0.93. The volume is fixed at 0.6.
            zsfx.m_minPitch = HumPitch - PitchSpread;
            zsfx.m_maxPitch = HumPitch + PitchSpread;
            zsfx.m_minVol = zsfx.m_maxVol = HumVolume;
        }

        /// Colours the item's own particles in the rarity colour, each keeping its own alpha.
        static void TintSparkle(ParticleSystem[] sparkle, Color color)
        {
            foreach (ParticleSystem particle in sparkle)
            {
                if (particle == null) continue;

                ParticleSystem.MainModule main = particle.main;
                // Keeps each system's own alpha, so faint particles stay faint.
                float alpha = main.startColor.color.a;
                main.startColor = new Color(color.r, color.g, color.b, alpha);
            }
        }

        /// <summary>
        /// The mesh's own glow: its materials swapped for copies with emission turned on
        /// in the rarity colour.
        /// </summary>
        static void GlowMesh(Renderer[] model, int rarity)
        {
            foreach (Renderer renderer in model)
            {
                if (renderer == null) continue;

                Material[] materials = renderer.sharedMaterials;
                bool changed = false;

                for (int i = 0; i < materials.Length; i++)
                {
                    Material glow = GlowCopy(materials[i], rarity);
                    if (glow == null) continue;
                    materials[i] = glow;
                    changed = true;
                }

                if (changed) renderer.sharedMaterials = materials;
            }
        }

        /// One emission-on copy per material and rarity, with Valheim's noise glow where the
        /// shader has it.
        static readonly System.Collections.Generic.Dictionary<(Material, int), Material> s_glowCopies = new();
        /// <summary>
        /// Holds shader names already logged, so each appears once.
        /// </summary>
        static readonly System.Collections.Generic.HashSet<string> s_noEmission = new();

        static Material GlowCopy(Material material, int rarity)
        {
            if (material == null) return null;
            // Keyed by material and rarity. Drops of the same rarity share a copy, and each rarity
            // gets its own.
            if (s_glowCopies.TryGetValue((material, rarity), out Material existing)) return existing;

            if (!material.HasProperty(EmissionProperty))
            {
                // A shader without emission: warn once per shader, no glow.
                if (s_noEmission.Add(material.shader.name))
                    Plugin.Log.LogDebug($"Rarity glow: shader '{material.shader.name}' has no emission, its mesh does not shimmer.");
                return null;
            }

            Color color = RarityStyle.EffectColor(rarity);
            // Rarity colour × 4.05 with alpha forced to 1: (0.2, 0.1, 0.05) becomes (0.81, 0.405,
            // 0.2025).
            Color noise = color * NoiseGlow;
            noise.a = 1f;

            Material copy = new(material);
            copy.name = material.name + "_foe_glow_" + rarity;

            copy.EnableKeyword("_EMISSION");
            // With no GI flags, the emission lights only the mesh itself, not the scene's global
            // illumination.
            copy.globalIlluminationFlags = MaterialGlobalIlluminationFlags.None;
            // A faint glow: the rarity colour × 0.162.
            copy.SetColor(EmissionProperty, color * MeshGlow);

            // Noise glow needs both the found texture and a shader that takes it. Otherwise only
            // plain emission is set.
            if (s_noiseGlowTex != null && copy.HasProperty(NoiseGlowTex))
            {
                copy.EnableKeyword(NoiseGlowKeyword);
                copy.SetFloat(NoiseGlowEnabled, 1f);
                copy.SetTexture(NoiseGlowTex, s_noiseGlowTex);
                copy.SetColor(NoiseGlowColor, noise);
                copy.SetFloat(NoiseGlowSizeProperty, NoiseGlowSize);
                copy.SetFloat(NoiseGlowEdge, 0f);
            }

            s_glowCopies[(material, rarity)] = copy;
            return copy;
        }

        static bool ModelBounds(Renderer[] model, out Bounds bounds)
        {
            // `found` stays false until a usable renderer is found. It doubles as the return
            // value.
            bounds = default;
            bool found = false;

            foreach (Renderer renderer in model)
            {
                // Hidden or inactive renderers do not count toward the size.
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;

                // Grows the world-space box to include each later renderer.
                if (found) bounds.Encapsulate(renderer.bounds);
                else { bounds = renderer.bounds; found = true; }
            }

            return found;
        }

        static void LoadPrefab()
        {
            // Unsubscribed before any early return, so a failed load is never retried.
            GameData.VanillaPrefabsReady -= LoadPrefab;
            if (UiScene.IsHeadless) return;

            AssetBundle bundle = EmbeddedBundles.Get(BundleName, "rare trophies are not marked");
            if (bundle == null) return;

            GameObject prefab = bundle.LoadAsset<GameObject>(PrefabName);
            if (prefab == null)
            {
                Plugin.Log.LogError($"Bundle '{BundleName}' has no prefab '{PrefabName}'.");
                return;
            }

            // Edits the loaded asset itself, so every instance inherits the swapped clips and
            // mixer group.
            SwapSounds(prefab);
            s_noiseGlowTex = FindNoiseGlowTexture();
            if (s_noiseGlowTex == null)
                Plugin.Log.LogWarning("Valheim's noise glow texture (Custom/Creature) not found: rare trophies glow without it.");
            // Set last, so Attach only ever instantiates a fully prepared prefab.
            s_prefab = prefab;
        }

        /// <summary>
        /// Valheim's noise glow texture: taken from any loaded material with the noise glow
        /// enabled and a texture set, at runtime.
        /// </summary>
        static Texture FindNoiseGlowTexture()
        {
            foreach (Material material in Resources.FindObjectsOfTypeAll<Material>())
            {
                if (material == null || !material.HasProperty(NoiseGlowTex)) continue;
                // The float flag is read as on at 0.5 and above.
                if (!material.HasProperty(NoiseGlowEnabled) || material.GetFloat(NoiseGlowEnabled) < 0.5f) continue;

                Texture texture = material.GetTexture(NoiseGlowTex);
                if (texture != null) return texture;
            }

            return null;
        }

        /// <summary>
        /// Every placeholder clip to its game clip, dropping those not found, and every sound's
        /// audio source onto the game's SFX group.
        /// </summary>
        static void SwapSounds(GameObject prefab)
        {
            foreach (ZSFX zsfx in prefab.GetComponentsInChildren<ZSFX>(true))
            {
                // Placeholders whose game clip is missing are removed, which can leave a ZSFX with
                // no clips. Names that don't match are kept.
                zsfx.m_audioClips = zsfx.m_audioClips
                    .Select(GameClip)
                    .Where(clip => clip != null)
                    .ToArray();

                AudioSource source = zsfx.GetComponent<AudioSource>();
                // The group is looked up again for each ZSFX, and a null result is assigned as it
                // is.
                if (source != null) source.outputAudioMixerGroup = SfxGroup();
            }
        }

        /// Valheim's SFX group, from a vanilla prefab's audio source that carries it.
        static AudioMixerGroup SfxGroup()
        {
            GameObject source = AssetLookup.Find<GameObject>(MixerSourcePrefab);
            AudioMixerGroup group = source != null
                ? source.GetComponentsInChildren<AudioSource>(true).Select(a => a.outputAudioMixerGroup).FirstOrDefault(g => g != null)
                : null;

            if (group == null)
                Plugin.Log.LogWarning("No vanilla SFX mixer group found: the trophy hum ignores the game's volume.");

            return group;
        }

        /// <summary>
        /// The game's clip for a bundle placeholder: its name carries the Valheim clip's own
        /// name between a prefix and a suffix. Anything that does not match is left as it is.
        /// </summary>
        static AudioClip GameClip(AudioClip placeholder)
        {
            // A null placeholder fails the prefix test and comes back null, which SwapSounds
            // filters out.
            string name = placeholder != null ? placeholder.name : "";
            if (!name.StartsWith(ClipPrefix, System.StringComparison.Ordinal) ||
                !name.EndsWith(ClipSuffix, System.StringComparison.Ordinal))
                return placeholder;

            // "foe_valheim_fire_clip" yields "fire".
            string gameName = name.Substring(ClipPrefix.Length, name.Length - ClipPrefix.Length - ClipSuffix.Length);
            AudioClip clip = AssetLookup.Find<AudioClip>(gameName);

            if (clip == null)
                Plugin.Log.LogWarning($"Valheim's sound '{gameName}' not found: rare trophies do not hum.");

            return clip;
        }

        const string ClipPrefix = "foe_valheim_";
        const string ClipSuffix = "_clip";
        const string SoundChild = "sound";

        /// <summary>
        /// Keeps the mark upright over the top of the trophy's model, centred on it, and moves
        /// it again whenever the drop moves or turns.
        /// </summary>
        sealed class TopAnchor : MonoBehaviour
        {
            Renderer[] _model;
            Transform _drop;
            Vector3 _placedAt;
            Quaternion _placedTurn;

            public void Follow(ItemDrop drop, Renderer[] model)
            {
                _model = model;
                _drop = drop.transform;
                Place();
            }

            void LateUpdate()
            {
                // Unity's Vector3 and Quaternion comparisons are approximate, so tiny jitter does
                // not re-place the mark.
                if (_drop.position != _placedAt || _drop.rotation != _placedTurn) Place();
            }

            void Place()
            {
                _placedAt = _drop.position;
                _placedTurn = _drop.rotation;
                // World rotation identity keeps the mark upright however the drop turns.
                transform.rotation = Quaternion.identity;

                // With no usable renderer the mark stays put. The pose is already recorded, so it
                // retries only after the drop moves again.
                if (!ModelBounds(_model, out Bounds trophy)) return;
                // Centred horizontally on the model and set at its highest point.
                transform.position = new Vector3(trophy.center.x, trophy.max.y, trophy.center.z);
            }
        }
    }
}
