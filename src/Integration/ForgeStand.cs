using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using UnityEngine;
using ForgeOfEnchantment.Style;

namespace ForgeOfEnchantment.Integration;

/// <summary>
/// A statue's stand anchor dressed as a forge stand: only its own boss trophy mounts, the trophy
/// shows on the stand while mounted, and mounting it is handed to the forge stands.
/// No ingredient check.
/// </summary>
public sealed class ForgeStand : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>What the ruin's anchor becomes inside the clone and in materialized instances.</summary>
    public const string ObjectPrefix = "foe_forge_stand_";
    /// <summary>
    /// Paths are relative to the anchor. The chain may also sit under the empty-only part.
    /// </summary>
    const string ChainMarker = "chain_scale/chain", TrophyMarker = "trophy", EmptyOnlyMarker = "empty_only", StoneModel = "Model";
    const string VanillaStone = "BossStone_Eikthyr";
    const float ChainMetallic = 0.773f, ChainSmoothness = 0.125f;
    static readonly Color ChainGold = new(0.81f, 0.59f, 0.33f);
    static readonly Vector3 ColliderSize = new(0.5f, 0.6f, 0.4f);
    /// <summary>
    /// The mounted state can lag behind the mount itself: the trophy leaves the hand at once, the
    /// stand's state arrives a moment later. For this long after mounting the stand counts as mounted.
    /// </summary>
    const float PendingSeconds = 10f;

    public static event System.Action FirstLookedAt;

    /// <summary>The catalog id of this stand.</summary>
    public string m_standId = "";
    /// <summary>Where the trophy rests, the vanilla stand's attach-point semantics.</summary>
    public Transform m_attach;
    /// <summary>Parts shown while no trophy is mounted.</summary>
    public GameObject m_emptyOnly;
    /// <summary>The vanilla item stand's effects, played on mount.</summary>
    public EffectList m_effects = new();

    public string GetHoverName() => TextStyle.L("$foe_stand_name");
    public float GetHoverOffset() => 0f;

    GameObject m_visual;
    /// <summary>
    /// m_shown starts false, so while unmounted the first UpdateVisual changes nothing.
    /// </summary>
    bool m_shown, m_taught;
    float m_pendingUntil;

    /// <summary>The chain's material: the stone's metal without its texture, tinted gold.</summary>
    static Material s_chainMaterial;

    static Material ChainMaterial(Material metal)
    {
        // One material is shared by all stands, built from the first metal passed. Later arguments
        // are ignored.
        if (s_chainMaterial != null) return s_chainMaterial;
        // A copy, so the vanilla boss stone's material is left untouched.
        s_chainMaterial = new Material(metal) { name = "foe_stand_chain" };
        // Each property is set only when the shader has it.
        if (s_chainMaterial.HasProperty("_MainTex")) s_chainMaterial.SetTexture("_MainTex", null);
        if (s_chainMaterial.HasProperty("_Color")) s_chainMaterial.SetColor("_Color", ChainGold);
        if (s_chainMaterial.HasProperty("_Metallic")) s_chainMaterial.SetFloat("_Metallic", ChainMetallic);
        if (s_chainMaterial.HasProperty("_Glossiness")) s_chainMaterial.SetFloat("_Glossiness", ChainSmoothness);
        return s_chainMaterial;
    }

    /// <summary>A ruin anchor dressed in place as the stand: the chain marker gets the vanilla boss stone's
    /// column mesh in a gold copy of its metal, the trophy marker becomes the attach point, and the vanilla
    /// item stand's effects are borrowed.</summary>
    public static bool Create(Transform anchor, ForgeStandDefinition stand)
    {
        Transform emptyOnly = anchor.Find(EmptyOnlyMarker);
        // A chain under the empty-only part is hidden with it while a trophy is mounted.
        Transform chain = anchor.Find(ChainMarker) ?? (emptyOnly != null ? emptyOnly.Find(ChainMarker) : null);
        Transform trophy = anchor.Find(TrophyMarker);
        if (chain == null || trophy == null)
        { Plugin.Log.LogError($"Forge stand: anchor '{anchor.name}' lacks its markers ('{ChainMarker}', '{TrophyMarker}'); the stand '{stand.Id}' is missing."); return false; }

        GameObject stone = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(VanillaStone) : null;
        Transform model = stone != null ? stone.transform.Find(StoneModel) : null;
        MeshFilter column = model != null ? model.GetComponent<MeshFilter>() : null;
        MeshRenderer stoneRenderer = model != null ? model.GetComponent<MeshRenderer>() : null;
        ItemStand itemStand = stone != null ? stone.GetComponentInChildren<ItemStand>(true) : null;
        if (column == null || column.sharedMesh == null || column.sharedMesh.subMeshCount < 2 ||
            stoneRenderer == null || stoneRenderer.sharedMaterials.Length < 1 || itemStand == null)
        { Plugin.Log.LogError($"Forge stand: vanilla '{VanillaStone}' has no chain as expected; the stand '{stand.Id}' is missing."); return false; }

        int piece = LayerMask.NameToLayer("piece");
        // The same layer as the trophy's hover box, so the stand's own collider can be hovered
        // too.
        foreach (Transform part in anchor.GetComponentsInChildren<Transform>(true)) part.gameObject.layer = piece;

        anchor.name = ObjectPrefix + stand.Id;
        chain.gameObject.AddComponent<MeshFilter>().sharedMesh = column.sharedMesh;
        chain.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { ChainMaterial(stoneRenderer.sharedMaterials[0]) };

        // The touch box is centered on the trophy marker in anchor space, 0.5 × 0.6 × 0.4.
        BoxCollider touch = anchor.gameObject.AddComponent<BoxCollider>();
        touch.center = trophy.localPosition;
        touch.size = ColliderSize;

        ForgeStand mount = anchor.gameObject.AddComponent<ForgeStand>();
        mount.m_standId = stand.Id;
        mount.m_attach = trophy;
        mount.m_emptyOnly = emptyOnly != null ? emptyOnly.gameObject : null;
        // The vanilla item stand's EffectList is shared, not copied.
        mount.m_effects = itemStand.m_effects;
        return true;
    }

    ForgeStandDefinition Definition => ForgeCatalog.Current.FindStand(m_standId);

    /// <summary>
    /// The trophy is mounted per the forge stands, or was just mounted here and the state has not
    /// caught up yet.
    /// </summary>
    bool IsMounted(ForgeStandDefinition stand) => ForgeStands.IsMounted(stand) || Time.time < m_pendingUntil;

    /// <summary>Everyone but a dedicated server polls the mounted state to show or hide the trophy.</summary>
    void Awake()
    {
        // Also polls when ZNet is missing. The first check comes after 0.2 s, then every second.
        if (ZNet.instance == null || !ZNet.instance.IsDedicated()) InvokeRepeating(nameof(UpdateVisual), 0.2f, 1f);
    }

    void UpdateVisual()
    {
        ForgeStandDefinition stand = Definition;
        bool mounted = stand != null && IsMounted(stand);
        // Work is done only on a change of state. Hiding the empty-only parts and swapping the
        // visual happen together.
        if (mounted == m_shown) return;
        m_shown = mounted;
        if (m_emptyOnly != null) m_emptyOnly.SetActive(!mounted);
        if (m_visual != null)
        {
            Destroy(m_visual);
            m_visual = null;
        }
        if (!mounted || m_attach == null || ObjectDB.instance == null) return;

        // If the trophy has no item or attach prefab, no visual appears. m_shown is already true,
        // so this is not retried until the state changes.
        GameObject item = ObjectDB.instance.GetItemPrefab(stand.Trophy);
        GameObject attachPrefab = item != null ? ItemStand.GetAttachPrefab(item) : null;
        if (attachPrefab == null) return;
        m_visual = Instantiate(ItemStand.GetAttachGameObject(attachPrefab), m_attach);
        m_visual.transform.localPosition = attachPrefab.transform.localPosition;
        m_visual.transform.localRotation = attachPrefab.transform.localRotation;
        m_visual.transform.localScale = attachPrefab.transform.localScale;
        AddHoverBox(m_visual);
    }

    /// <summary>A box collider around all of the visual's meshes, in the visual's own space, so the mounted trophy can be hovered.</summary>
    static void AddHoverBox(GameObject visual)
    {
        Transform root = visual.transform;
        bool found = false;
        Bounds total = default;
        foreach (Renderer renderer in visual.GetComponentsInChildren<Renderer>(true))
        {
            Bounds local;
            Transform space;
            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            MeshFilter filter = renderer is MeshRenderer ? renderer.GetComponent<MeshFilter>() : null;
            if (skinned != null)
            {
                local = skinned.localBounds;
                // A skinned mesh's local bounds are in its root bone's space when it has one.
                space = skinned.rootBone != null ? skinned.rootBone : skinned.transform;
            }
            else if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                space = renderer.transform;
            }
            else continue;

            // The corners are mapped into the visual root's space, where the box collider sits.
            Matrix4x4 toRoot = root.worldToLocalMatrix * space.localToWorldMatrix;
            for (int corner = 0; corner < 8; corner++)
            {
                // Bits 0–2 of the corner choose the sign per axis, so corner 5 (101b) gives (+1,
                // −1, +1).
                Vector3 sign = new((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f);
                Vector3 point = toRoot.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents, sign));
                if (found) total.Encapsulate(point);
                else
                {
                    // The first corner seeds the bounds. Starting from the default would pull in
                    // the origin.
                    total = new Bounds(point, Vector3.zero);
                    found = true;
                }
            }
        }
        // A visual with no mesh gets no collider and cannot be hovered.
        if (!found) return;
        visual.layer = LayerMask.NameToLayer("piece");
        BoxCollider box = visual.AddComponent<BoxCollider>();
        box.center = total.center;
        box.size = total.size;
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        ForgeStandDefinition stand = Definition;
        // Only the local player mounts, only by a short press, and only while the stand is empty.
        if (hold || stand == null || user != Player.m_localPlayer || IsMounted(stand)) return false;
        ItemDrop.ItemData trophy = null;
        foreach (ItemDrop.ItemData item in user.GetInventory().GetAllItems())
        {
            if (!IsStandTrophy(item, stand)) continue;
            // The lowest-quality matching trophy is used. On a tie the first one found stays.
            if (trophy == null || item.m_quality < trophy.m_quality) trophy = item;
        }

        if (trophy == null) { user.Message(MessageHud.MessageType.Center, "$piece_itemstand_missingitem"); return false; }
        Mount(user, stand, trophy);
        return true;
    }

    /// <summary>The vanilla use path (Humanoid.UseItemStand / the use action): an unmountable item prints instead.</summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        ForgeStandDefinition stand = Definition;
        if (stand == null || item == null || user != Player.m_localPlayer || IsMounted(stand)) return false;
        // True even though nothing mounts, after the message is shown.
        if (!IsStandTrophy(item, stand)) { user.Message(MessageHud.MessageType.Center, "$piece_itemstand_cantattach"); return true; }
        Mount(user, stand, item);
        return true;
    }

    static bool IsStandTrophy(ItemDrop.ItemData item, ForgeStandDefinition stand) =>
        ItemTraits.IsAnyTrophy(item) && SocketRules.TrophyPrefabName(item) == stand.Trophy;

    void Mount(Humanoid user, ForgeStandDefinition stand, ItemDrop.ItemData trophy)
    {
        // Nothing is mounted unless the trophy actually left the inventory.
        if (!user.GetInventory().RemoveOneItem(trophy)) return;
        user.ShowRemovedMessage(trophy, 1);
        ForgeStands.Mount(stand, transform.position);
        // Bridges the time until the shared mounted state arrives, so UpdateVisual below already
        // shows the trophy.
        m_pendingUntil = Time.time + PendingSeconds;
        m_effects.Create(m_attach.position, Quaternion.identity, null, 1f, -1, default);
        user.Message(MessageHud.MessageType.Center, ForgeStands.LeverText(stand.Lever));
        UpdateVisual();
    }

    public string GetHoverText()
    {
        ForgeStandDefinition stand = Definition;
        if (stand == null || Player.m_localPlayer == null) return "";
        // Fires once per stand instance, and only once the stand has a definition and a local
        // player exists.
        if (!m_taught)
        {
            m_taught = true;
            FirstLookedAt?.Invoke();
        }

        if (IsMounted(stand)) return TextStyle.L(TextStyle.Colored(TextStyle.Orange, ItemPrefabs.SharedName(stand.Trophy)) + "\n" + ForgeStands.LeverText(stand.Lever));

        return TextStyle.L("$foe_stand_name\n[" + TextStyle.Colored(TextStyle.Yellow, "<b>$KEY_Use</b>") + "] $piece_itemstand_attach");
    }
}
