/*
 * Swaps placeholder meshes and materials under a location root for the ones found in a vanilla
 * ruin object. Resolve first indexes the ruin's materials by name. It then redirects the meshes of
 * mesh filters, mesh colliders and particle renderers through the Mesh helper. Finally it walks
 * every renderer's material slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// Restores the location's vanilla mesh and material references from the vanilla ruin.
    /// </summary>
    /// <remarks>
    /// Meshes and materials named with the mock prefix are replaced by the ruin's own, matched
    /// by name; a mesh name holds the child path in the ruin, separated by "__". A material
    /// tagged "ValheimMaterial" is replaced by a copy of the ruin's material of that name.
    /// Returns how many references could not be found.
    /// </remarks>
    public static class VanillaReferences
    {
        private const string Prefix = "M2mock_";
        private const string Separator = "__";

        public static int Resolve(GameObject root, GameObject ruin)
        {
            // Keyed by material name; when several ruin materials share a name, the first one
            // found is kept.
            var vanilla = new Dictionary<string, Material>();
            foreach (var renderer in ruin.GetComponentsInChildren<Renderer>(true))
            {
                foreach (var material in renderer.sharedMaterials)
                    if (material != null && !vanilla.ContainsKey(material.name)) vanilla[material.name] = material;
            }

            int missing = 0;
            foreach (var filter in root.GetComponentsInChildren<MeshFilter>(true))
                filter.sharedMesh = Mesh(filter.sharedMesh, ruin, ref missing);
            foreach (var collider in root.GetComponentsInChildren<MeshCollider>(true))
                collider.sharedMesh = Mesh(collider.sharedMesh, ruin, ref missing);
            foreach (var particles in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
                particles.mesh = Mesh(particles.mesh, ruin, ref missing);

            foreach (var renderer in root.GetComponentsInChildren<Renderer>(true))
            {
                var materials = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null) continue;

                    // The tag is checked before the prefix. A tagged material is handled by its
                    // tag even if its name also carries the prefix, and the continue skips the
                    // name path.
                    string wanted = materials[i].GetTag(ForgeAssets.ValheimMaterialTag, false);
                    if (!string.IsNullOrEmpty(wanted))
                    {
                        if (vanilla.TryGetValue(wanted, out var original))
                        {
                            // Prefers HunterLook's copy of the ruin material and falls back to the
                            // shared original when the copy is null.
                            var own = HunterLook.HunterCopy(original);
                            materials[i] = own != null ? own : original;
                            changed = true;
                        }
                        else { missing++; Plugin.Log.LogWarning($"Forge location: material '{wanted}' not found in the vanilla ruin."); }
                        continue;
                    }

                    // Untagged materials without the prefix stay as they are and are not counted
                    // as missing.
                    if (!materials[i].name.StartsWith(Prefix, StringComparison.Ordinal)) continue;
                    string name = materials[i].name.Substring(Prefix.Length);
                    if (vanilla.TryGetValue(name, out var shared)) { materials[i] = shared; changed = true; }
                    else { missing++; Plugin.Log.LogWarning($"Forge location: material '{name}' not found in the vanilla ruin."); }
                }
                // The array from sharedMaterials is a copy, so it must be assigned back for the
                // slot changes to reach the renderer.
                if (changed) renderer.sharedMaterials = materials;
            }
            return missing;
        }

        private static Mesh Mesh(Mesh reference, GameObject ruin, ref int missing)
        {
            // Null or unprefixed meshes pass through untouched and add nothing to the count.
            if (reference == null || !reference.name.StartsWith(Prefix, StringComparison.Ordinal)) return reference;

            // For example, the prefix plus 'Ruin__Walls__Arch' splits into Ruin, Walls and Arch.
            // The first part is matched against the ruin itself or searched depth-first below it,
            // and the remaining parts are direct child names taken in order.
            var names = reference.name.Substring(Prefix.Length).Split(new[] { Separator }, StringSplitOptions.None);
            var node = ruin.name == names[0] ? ruin.transform : Utils.FindChild(ruin.transform, names[0], Utils.IterativeSearchType.DepthFirst);
            for (int i = 1; node != null && i < names.Length; i++) node = node.Find(names[i]);
            // The MeshFilter's mesh is preferred over the MeshCollider's on the found node.
            var mesh = node != null ? (node.GetComponent<MeshFilter>()?.sharedMesh ?? node.GetComponent<MeshCollider>()?.sharedMesh) : null;
            if (mesh != null) return mesh;

            missing++;
            Plugin.Log.LogWarning($"Forge location: mesh '{reference.name}' not found in the vanilla ruin.");
            // On failure the placeholder mesh stays assigned.
            return reference;
        }
    }
}
