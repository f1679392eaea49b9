namespace ForgeOfEnchantment.Effects.Hooks;

using System.Collections.Generic;
using System;
using M2Core.Content;
using HarmonyLib;
using ForgeOfEnchantment.Core;
using UnityEngine;

/// <summary>
/// Throwing: a one-handed axe socketed with throwing can be thrown with its secondary attack
/// instead of swung, and spins through the air as the axe itself.
/// The spear's attack is borrowed whole — its throw phase, its draw, its speed at launch, what
/// it costs — only the projectile it launches and the item that appears to fly are ours.
/// </summary>
[HarmonyPatch]
public static class ThrowingAxe {
    public const string Id = "throwable";
    public const string ProjectilePrefab = "foe_thrown_axe";

    private const string SpearPrefab = "SpearFlint"; // its throw is the one the spear has
    private const string SpearProjectile = "flintspear_projectile"; // borrowed whole, its model aside
    private const string SpearVisual = "spear"; // the spear's model child, replaced by the axe
    private const float Spin = 900f; // degrees per second about the local X axis
    private const string PivotName = "foe_axe_pivot";

    static GameObject s_projectile;
    static Attack s_throw;
    static ObjectDB s_throwDb;

    /// <summary>
    /// Deferred until vanilla prefabs exist, because the projectile is cloned from the spear's.
    /// </summary>
    public static void Register() => GameData.VanillaPrefabsReady += CreateProjectile;

    private static void CreateProjectile() {
        // Unsubscribed first, and guarded below, so the clone is made once even if the event fires
        // again.
        GameData.VanillaPrefabsReady -= CreateProjectile;
        if (s_projectile != null) return;

        GameObject prefab = Prefabs.Find(SpearProjectile);
        if (prefab == null) {
            Plugin.Log.LogWarning("'" + SpearProjectile + "' not found: axes cannot be thrown.");
            return;
        }
        // The projectile is needed to fly, and its model child is what the axe's model replaces.
        if (prefab.GetComponent<Projectile>() == null || prefab.transform.Find(SpearVisual) == null) {
            Plugin.Log.LogWarning("'" + SpearProjectile + "' has no '" + SpearVisual + "' model: axes cannot be thrown.");
            return;
        }

        // Cloned under its own name, so the spear's projectile keeps working as before.
        s_projectile = Prefabs.Clone(prefab, ProjectilePrefab);
        Projectile projectile = s_projectile.GetComponent<Projectile>();
        projectile.m_canChangeVisuals = true; // without this UpdateVisual never runs and the model is never swapped

        // The spear's model is the visual UpdateVisual swaps for the item.
        projectile.m_visual = s_projectile.transform.Find(SpearVisual).gameObject;

        // The mark is what lets PoseAsItem act on this clone and leave every other projectile
        // alone.
        s_projectile.AddComponent<ThrownAxe>();
        Prefabs.Register(s_projectile);
    }

    /// <summary>The model root the item stands on — where its weapon mesh is.</summary>
    private static Transform Model(GameObject item) {
        GameObject model = ItemStand.GetAttachPrefab(item);
        return model != null ? ItemStand.GetAttachGameObject(model).transform : null;
    }

    private static readonly Dictionary<string, Bounds> s_span = new();

    /// <summary>
    /// The model's extent in the item's own frame, taken from its meshes' boxes rather than from
    /// the transform tree, and remembered per item.
    /// </summary>
    private static Bounds Span(GameObject item) {
        // Remembered by prefab name, so the first item seen under a name sets the extent for all
        // of them.
        if (s_span.TryGetValue(item.name, out Bounds memo)) return memo;
        // With no mesh found, the extent stays a zero box at the origin.
        Bounds span = default;
        bool any = false;
        Transform local = item.transform;
        Transform model = Model(item);
        if (model != null)
            foreach (MeshFilter filter in model.GetComponentsInChildren<MeshFilter>(true)) {
                if (filter.sharedMesh == null) continue;
                Bounds box = filter.sharedMesh.bounds;
                for (int i = 0; i < 8; i++) { // every corner of the box
                    // The three low bits of i pick a sign per axis. For example, i = 5 gives (+1,
                    // -1, +1).
                    Vector3 corner = new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1);
                    // Mapped from mesh to world to the item's frame, so rotations and scales of
                    // nested children are counted.
                    Vector3 point = local.InverseTransformPoint(filter.transform.TransformPoint(box.center + Vector3.Scale(box.extents, corner)));
                    if (any) span.Encapsulate(point);
                    else { span = new Bounds(point, Vector3.zero); any = true; }
                }
            }
        s_span[item.name] = span;
        return span;
    }

    /// <summary>
    /// Where the spawn point stands: the tip forward, so the axe is what comes out of the hand.
    /// </summary>
    private static Vector3 ItemRoot(GameObject item) => new Vector3(0f, 0f, -Span(item).max.z);

    /// <summary>
    /// Points the model's local Z along the pivot's up and its Y along the pivot's right.
    /// </summary>
    private static readonly Quaternion Upright = Quaternion.LookRotation(Vector3.up, Vector3.right);

    /// <summary>The projectile's mark: Posed says the model swap happened, not that it is wanted again.</summary>
    public class ThrownAxe : MonoBehaviour {
        public bool Posed;
    }

    /// <summary>Spins about its own local X, so the wheel's axle runs through the item in every attitude.</summary>
    public class AxeSpin : MonoBehaviour {
        /// <summary>
        /// 900 degrees a second is two and a half turns a second. Scaling by deltaTime keeps it
        /// independent of frame rate.
        /// </summary>
        private void Update() => transform.Rotate(Spin * Time.deltaTime, 0f, 0f);
    }

    /// <summary>Mounts the item's model under a spinning pivot on the projectile.</summary>
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.UpdateVisual)), HarmonyPostfix]
    static void PoseAsItem(Projectile __instance) {
        // Acts only once UpdateVisual has really swapped in the item's model.
        if (!__instance.m_changedVisual || __instance.m_visual == null) return;
        ThrownAxe mark = __instance.GetComponent<ThrownAxe>();
        if (mark == null || mark.Posed) return;
        // Marked before anything below can return, so a pose that fails is not retried every
        // frame.
        mark.Posed = true;

        GameObject item = ItemOf(__instance);
        Transform model = item != null ? Model(item) : null;
        if (model == null) return;

        Transform axe = item.transform;

        // The pivot stands at the centre of the model's extent, so the model spins about its middle.
        Vector3 centre = Span(item).center;
        Transform pivot = new GameObject(PivotName, typeof(AxeSpin)).transform;
        pivot.SetParent(__instance.transform, false);
        // The spawn offset plus the centre of the extent puts the axle through the middle of the
        // axe.
        pivot.localPosition = ItemRoot(item) + centre;

        Transform holder = __instance.m_visual.transform; // the swapped-in item model
        holder.SetParent(pivot, false);
        Vector3 scale = model.lossyScale, blade = axe.lossyScale;
        // Per axis, the model's world scale over the item root's. For example, a model at 0.5
        // under a root at 1 gives 0.5.
        holder.localScale = new Vector3(scale.x / blade.x, scale.y / blade.y, scale.z / blade.z);

        holder.localRotation = Upright;

        // The rotation turns about the pivot, so the model is shifted back until its centre sits on it.
        Vector3 model_pivot = Vector3.Scale(holder.localScale, model.InverseTransformPoint(axe.TransformPoint(centre)));
        holder.localPosition = -(Upright * model_pivot);

        // From here on the pivot is the visual, so later visual handling moves the spinning whole.
        __instance.m_visual = pivot.gameObject;
    }

    /// <summary>The thrown axe's own item: it brings its prefab along on the projectile's ZDO.</summary>
    private static GameObject ItemOf(Projectile projectile) {
        ZNetView view = projectile.GetComponent<ZNetView>();
        // A projectile without a visual name on its ZDO has no item to show.
        if (view == null || !view.IsValid() || !view.GetZDO().GetString(ZDOVars.s_visual, out string name)) return null;
        return ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
    }

    /// <summary>The spear's secondary, cloned with our projectile: its speed, charge and draw, not their projectile.</summary>
    private static Attack Throw() {
        // The cache is valid only for the ObjectDB it was built from. A new ObjectDB rebuilds it.
        if (s_throw != null && s_throwDb == ObjectDB.instance) return s_throw;
        s_throw = null;

        GameObject spear = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(SpearPrefab) : null;
        Attack secondary = spear != null ? spear.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_secondaryAttack : null;
        if (secondary == null || s_projectile == null) return null;

        // The clone carries our projectile, so the spear's own secondary attack is not changed.
        s_throw = secondary.Clone();
        s_throw.m_attackProjectile = s_projectile;
        s_throwDb = ObjectDB.instance;
        return s_throw;
    }

    /// <summary>The held weapon, when it is a one-handed axe with the throw in it.</summary>
    private static bool Throws(ItemDrop.ItemData weapon) =>
        weapon != null && weapon.m_dropPrefab != null && ItemTraits.Of(weapon).Contains("one_handed_axe") && ItemSockets.HasEffect(weapon, Id);

    public struct Swap {
        public ItemDrop.ItemData.SharedData Shared;
        public Attack Own;
    }

    /// <summary>The hand's attack is swapped before the swing is chosen, and swapped back after the call has read it.</summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack)), HarmonyPrefix]
    static void PutThrowIn(Humanoid __instance, bool secondaryAttack, out Swap __state) {
        // Default leaves Shared null, which the finalizer reads as nothing to restore.
        __state = default;
        // Only a player's secondary attack is replaced.
        if (!secondaryAttack || !(__instance is Player)) return;

        ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
        if (!Throws(weapon)) return;

        Attack attack = Throw();
        if (attack == null) return;

        __state = new Swap { Shared = weapon.m_shared, Own = weapon.m_shared.m_secondaryAttack };
        // The finalizer puts the axe's own attack back, even if StartAttack throws.
        weapon.m_shared.m_secondaryAttack = attack;
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack)), HarmonyFinalizer]
    static void TakeThrowOut(Swap __state) {
        if (__state.Shared != null) __state.Shared.m_secondaryAttack = __state.Own;
    }

    /// <summary>Turns the projectile that was just fired into a thrown axe.</summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst)), HarmonyPostfix]
    static void ShowAxe(Attack __instance) {
        // Only attacks that fire our projectile are touched.
        if (s_projectile == null || __instance.m_attackProjectile != s_projectile) return;

        ItemDrop.ItemData weapon = __instance.m_weapon;
        GameObject instance = weapon?.m_lastProjectile;
        ZNetView view = instance != null ? instance.GetComponent<ZNetView>() : null;
        if (view == null || !view.IsValid() || weapon.m_dropPrefab == null) return;

        Projectile projectile = instance.GetComponent<Projectile>();
        if (projectile != null) {
            // The spear's own model is hidden, so nothing of the spearhead travels.
            if (projectile.m_visual != null) projectile.m_visual.SetActive(false);

            // The tip has to stand forward, so the axe comes out of the hand.
            projectile.m_spawnOffset = ItemRoot(weapon.m_dropPrefab);
        }

        // Travels with the projectile on its ZDO, so every client shows the same item.
        view.GetZDO().Set(ZDOVars.s_visual, weapon.m_dropPrefab.name);
    }
}
