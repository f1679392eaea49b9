using System;
using System.Collections.Generic;
using System.Globalization;
using M2Core.UI;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The Hunter look: biome materials copied with the Forge's own textures and tints, grown
    /// with Vanilla's moss where our material asks for it, and the forge station's light and
    /// particles recoloured.
    /// </summary>
    public static class HunterLook
    {
        private const string EmissionKeyword = "_EMISSION";
        private const string EmissionColor = "_EmissionColor";
        private const string ColorProperty = "_Color";
        private const string MossTag = "HunterMoss";
        private const string MossTransitionTag = "HunterMossTransition";

        /// Vanilla's moss material, handed over by UseMoss.
        static Material s_moss;

        /// <summary>
        /// Gives a prefab the Hunter look in place: every material that has one of ours is
        /// swapped for its Hunter copy.
        /// </summary>
        public static void Apply(GameObject root)
        {
            // Headless instances render nothing, so no copies are made there.
            if (root == null || UiScene.IsHeadless) return;
            foreach (Renderer renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                // The array is edited locally and written back only when at least one slot was
                // swapped.
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;

                for (int i = 0; i < materials.Length; i++)
                {
                    // Null means this material has none of ours and stays Vanilla's.
                    Material copy = HunterCopy(materials[i]);
                    if (copy == null) continue;
                    materials[i] = copy;
                    changed = true;
                }

                if (changed) renderer.sharedMaterials = materials;
            }
        }

        /// Children hidden on the station.
        static readonly string[] StationHidden = { "floor_2x2_snow" };

        /// <summary>
        /// The station's lights, by path: the colour they take and the factor on their intensity.
        /// </summary>
        static readonly (string Path, Color Color, float Boost)[] StationLights =
        {
            ("_enabled/Point light", new Color(0.63f, 1f, 0.48f, 1f), 0.7f),
        };

        /// <summary>
        /// The station's particles, by path, and the start colour they take.
        /// </summary>
        static readonly (string Path, Color Color)[] StationParticles =
        {
            ("_enabled/flare", new Color(0.12f, 0.85f, 0f, 0.098f)),
        };

        public static void ApplyToStation(GameObject station)
        {
            if (station == null) return;

            foreach (string path in StationHidden)
            {
                // A path relative to the station root. A missing child is logged and skipped, and
                // the rest still applies.
                Transform child = station.transform.Find(path);

                if (child != null) child.gameObject.SetActive(false);
                else Plugin.Log.LogWarning($"Forge station: no '{path}' to hide.");
            }

            foreach ((string Path, Color Color, float Boost) entry in StationLights)
            {
                Light light = station.transform.Find(entry.Path)?.GetComponent<Light>();

                if (light != null)
                {
                    light.color = entry.Color;
                    // Multiplies the current intensity rather than setting it, so a second call on
                    // the same station compounds: 1.0 becomes 0.7, then 0.49.
                    light.intensity *= entry.Boost;
                }
                else Plugin.Log.LogWarning($"Forge station: no light at '{entry.Path}' — it keeps its vanilla color.");
            }

            foreach ((string path, Color color) particle in StationParticles)
            {
                ParticleSystem particles = station.transform.Find(particle.path)?.GetComponent<ParticleSystem>();

                if (particles != null)
                {
                    // MainModule is a struct, but Unity passes writes through it to the particle
                    // system.
                    ParticleSystem.MainModule main = particles.main;
                    main.startColor = particle.color;
                }
                else Plugin.Log.LogWarning($"Forge station: no particles at '{particle.path}' — they keep their vanilla color.");
            }
        }

        /// <summary>One copy per Vanilla base material, shared by every piece that wears it.</summary>
        static readonly Dictionary<string, Material> s_copies = new Dictionary<string, Material>();

        public static Material HunterCopy(Material vanilla)
        {
            if (vanilla == null || UiScene.IsHeadless) return null;

            // Strips Unity's instance suffix, so "rock (Instance)" and "rock" share one copy.
            string baseName = BaseName(vanilla.name);

            // Keyed by base name, so every instanced material of the same base shares one copy.
            if (s_copies.TryGetValue(baseName, out Material existing)) return existing;

            // Materials with none of ours are not cached, so this lookup runs again on every call
            // for them.
            Material ours = ForgeAssets.OurMaterialFor(baseName);
            if (ours == null) return null;

            // Starts from Vanilla's shader and every property. Only what follows is overridden.
            Material copy = new Material(vanilla);
            copy.name = baseName + "_foe_hunter";

            // Our texture and tint over the Vanilla copy; everything else stays Vanilla's.
            if (ours.mainTexture != null) copy.mainTexture = ours.mainTexture;
            // The tints multiply: Vanilla (1, 0.8, 0.6) times ours (0.5, 1, 1) gives (0.5, 0.8,
            // 0.6).
            if (ours.HasProperty(ColorProperty) && copy.HasProperty(ColorProperty))
                copy.SetColor(ColorProperty, copy.GetColor(ColorProperty) * ours.GetColor(ColorProperty));
            // Emission follows ours where ours glows, keyword and colour.
            if (ours.IsKeywordEnabled(EmissionKeyword) && copy.HasProperty(EmissionColor))
            {
                copy.EnableKeyword(EmissionKeyword);
                copy.SetColor(EmissionColor, ours.GetColor(EmissionColor));
            }

            // Cached before the moss is grown. GrowMoss changes this same instance, so the cached
            // entry carries the moss.
            s_copies[baseName] = copy;
            // When moss arrives later, UseMoss grows it on the cached copies, so either order ends
            // the same.
            if (s_moss != null && WantsMoss(baseName))
                GrowMoss(copy, MossTransition(baseName));

            return copy;
        }

        /// <summary>Vanilla's moss material, handed over by the reader; grows it on the copies made so far.</summary>
        public static void UseMoss(Material donor)
        {
            if (donor == null || UiScene.IsHeadless) return;
            // Any other donor is ignored and the moss held before stays.
            if (!donor.HasProperty("_MossTex")) return; // not a moss shader

            // A later donor replaces this one. Copies already on the moss shader are skipped by
            // GrowMoss and keep the earlier donor's values.
            s_moss = donor;
            Plugin.Log.LogInfo($"Hunter look: moss from '{donor.name}' ({donor.shader.name}), transition {donor.GetFloat("_MossTransition")}, alpha {donor.GetFloat("_MossAlpha")}.");

            // Safe to repeat, because copies already on the moss shader return early.
            foreach (KeyValuePair<string, Material> copy in s_copies)
                if (WantsMoss(copy.Key)) GrowMoss(copy.Value, MossTransition(copy.Key));
        }

        /// <summary>Whether our material for this base carries the moss tag.</summary>
        static bool WantsMoss(string vanillaName)
        {
            Material ours = ForgeAssets.OurMaterialFor(vanillaName);
            // Only the exact tag value "1" asks for moss. A missing tag or any other value means
            // none.
            return ours != null && ours.GetTag(MossTag, false) == "1";
        }

        /// <summary>Our material's moss transition tag, where it has one.</summary>
        static float? MossTransition(string vanillaName)
        {
            Material ours = ForgeAssets.OurMaterialFor(vanillaName);
            // No material gives an empty tag, which fails to parse and yields null.
            string tag = ours != null ? ours.GetTag(MossTransitionTag, false) : "";

            // Invariant culture, so "0.5" parses the same on comma-decimal machines. Null leaves
            // the donor's own transition.
            return float.TryParse(tag, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : null;
        }

        /// <summary>
        /// Dresses a copy in Vanilla's moss shader, keeping its own texture, tint, bump and
        /// gloss. Snow is turned off.
        /// </summary>
        static void GrowMoss(Material copy, float? transition)
        {
            // Already on the moss shader.
            if (copy.shader == s_moss.shader) return;

            // Saved first, because CopyPropertiesFromMaterial overwrites all of these with the
            // donor's values.
            Texture texture = copy.mainTexture;
            Vector2 scale = copy.mainTextureScale;
            Vector2 offset = copy.mainTextureOffset;
            Texture bump = copy.HasProperty("_BumpMap") ? copy.GetTexture("_BumpMap") : null;
            // Fallbacks when the copy's shader lacks the property: bump scale 1, tint white, gloss
            // 0.2.
            float bumpScale = copy.HasProperty("_BumpScale") ? copy.GetFloat("_BumpScale") : 1f;
            Color tint = copy.HasProperty(ColorProperty) ? copy.GetColor(ColorProperty) : Color.white;
            float gloss = copy.HasProperty("_Glossiness") ? copy.GetFloat("_Glossiness") : 0.2f;

            // The shader is switched before the donor's properties are copied, so the copy takes
            // the donor's full property set.
            copy.shader = s_moss.shader;
            copy.CopyPropertiesFromMaterial(s_moss);

            copy.mainTexture = texture;
            copy.mainTextureScale = scale;
            copy.mainTextureOffset = offset;
            copy.SetTexture("_BumpMap", bump);
            copy.SetFloat("_BumpScale", bumpScale);
            copy.SetColor(ColorProperty, tint);
            copy.SetFloat("_Glossiness", gloss);
            copy.SetFloat("_AddSnow", 0f);
            // Our own transition, where our material gives one.
            if (transition.HasValue) copy.SetFloat("_MossTransition", transition.Value);
            // No emission on the mossed copy.
            copy.SetColor(EmissionColor, Color.black);
        }

        static string BaseName(string name)
        {
            // Ordinal and cut at the first occurrence. A name without the suffix comes back
            // unchanged.
            int i = name.IndexOf(" (Instance)", StringComparison.Ordinal);
            return i >= 0 ? name.Substring(0, i) : name;
        }
    }
}
