/*
 * When the local player throws a weapon that carries the climbing effect, the projectile can lodge
 * in static ground or walls above them and act as an anchor, with a networked rope drawn from the
 * hook to the player. Each motion update, Belay first checks whether to let go, then treats the
 * rope as only ever shortening while airborne, stripping outward speed once the player drifts past
 * it. The slide prefix stops slipping below the hook and notes the slope, which HandOverHand reads
 * within 0.1 s to push the player up steep ground toward the hook. Only one hook exists at a time,
 * since all state is static and Release clears it.
 */
using ForgeOfEnchantment.Core;
using HarmonyLib;
using UnityEngine;

namespace ForgeOfEnchantment.Effects.Hooks
{
    [HarmonyPatch]
    public static class Climbing
    {
        public const string Id = "climbing";
        private const float MinHookHeight = 2f;
        private const float MaxRopeLength = 80f;
        /// <summary>
        /// Also the projectile's lodged lifetime, matching the timeout ShouldRelease checks, so the
        /// hook and the projectile expire together.
        /// </summary>
        private const float MaxHookTime = 60f;
        private const float ReachedDistance = 1.5f;
        private const float RopeGive = 0.5f;
        private const float LowerSpeed = 3f;
        private const float TowardHook = 0.5f;
        private const float MaxClimbSpeed = 3f;
        private const string RopePrefab = "vfx_Harpooned";

        private static Projectile s_projectile;
        private static ZNetView s_rope;
        private static ItemDrop.ItemData s_weapon;
        private static Vector3 s_hook;
        private static float s_ropeLength;
        private static float s_hookedAt;
        private static bool s_throwOver;
        private static float s_lastHoldSlope;
        private static float s_lastHoldTime;

        /// <summary>
        /// Hooked state hangs on the weapon reference alone; Release nulls it to end every patch's
        /// work.
        /// </summary>
        private static bool IsHooked => s_weapon != null;

        [HarmonyPatch(typeof(Projectile), "Setup")]
        [HarmonyPostfix]
        private static void Thrown(Projectile __instance, Character owner, ItemDrop.ItemData item)
        {
            // Only throws by the local player with a real item are considered; everyone else's
            // projectiles behave normally.
            if (owner == null || owner != Player.m_localPlayer || item == null) return;
            if (!ItemSockets.HasEffect(item, Id)) return;
            Projectile projectile = __instance;
            projectile.m_stayAfterHitStatic = true;
            projectile.m_stayTTL = MaxHookTime;
            // The closure keeps the thrown item so OnHit can record which weapon must stay
            // equipped for the hook to hold.
            projectile.m_onHit += (collider, point, water) =>
                OnHit(projectile, item, collider, point, water);
        }

        private static void OnHit(Projectile projectile, ItemDrop.ItemData weapon,
            Collider collider, Vector3 point, bool water)
        {
            Player player = Player.m_localPlayer;
            // Water hits and anything with a rigidbody count as unsuitable, so the anchor cannot
            // move.
            bool staticSurface = !water && collider != null && collider.attachedRigidbody == null;
            // A hit in water, on a moving body, or less than 2 units above the player's feet is
            // dropped; the tiny stay time makes the projectile vanish almost at once instead of
            // lingering.
            if (!staticSurface || player == null || point.y < player.transform.position.y + MinHookHeight)
            {
                projectile.m_stayTTL = 0.001f;
                return;
            }
            // Example: a hit 90 units away exceeds the 80-unit rope, shows the too-far message and
            // discards the projectile.
            if (Vector3.Distance(point, player.transform.position) > MaxRopeLength)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_harpoon_targettoofar");
                projectile.m_stayTTL = 0.001f;
                return;
            }
            // Release runs before the new values are stored, so a previous hook's projectile and
            // rope are cleaned up rather than orphaned.
            Release();
            s_projectile = projectile;
            s_weapon = weapon;
            s_hook = point;
            // Starting rope length is the distance at the moment of the hit; Belay later only
            // shortens it while the player is airborne.
            s_ropeLength = Vector3.Distance(point, player.transform.position);
            s_hookedAt = Time.time;
            s_throwOver = false;
            s_rope = SpawnRope(point, player);
        }

        /// <summary>
        /// Returns null when the scene or prefab is missing; the hook still works without a visible
        /// rope, and Release tolerates the null.
        /// </summary>
        private static ZNetView SpawnRope(Vector3 point, Player player)
        {
            GameObject prefab = ZNetScene.instance != null
                ? ZNetScene.instance.GetPrefab(RopePrefab)
                : null;
            if (prefab == null) return null;
            GameObject rope = Object.Instantiate(prefab, point, Quaternion.identity);
            LineConnect line = rope.GetComponentInChildren<LineConnect>();
            if (line != null)
            {
                line.SetPeer(player.m_nview);
                // Zero slack keeps the drawn line straight between hook and player.
                line.SetSlack(0f);
            }
            return rope.GetComponent<ZNetView>();
        }

        [HarmonyPatch(typeof(Character), "ApplySlide")]
        [HarmonyPrefix]
        private static bool HoldOnSlope(Character __instance)
        {
            // Below-the-hook only: once the player is level with or above the anchor, sliding
            // works as usual.
            if (!IsHooked || __instance != Player.m_localPlayer) return true;
            if (__instance.transform.position.y >= s_hook.y) return true;
            Vector3 normal = __instance.m_groundTilt != Character.GroundTiltType.None
                ? __instance.m_groundTiltNormal : __instance.m_lastGroundNormal;
            // 57.29578 converts radians to degrees; clamping y keeps Acos in range. Example: a
            // normal with y 0.5 gives 60 degrees.
            float angle = Mathf.Acos(Mathf.Clamp01(normal.y)) * 57.29578f;
            __instance.m_slippage = 0f;
            if (angle > __instance.GetSlideAngle())
                __instance.m_wallRunning = true;
            s_lastHoldSlope = angle;
            s_lastHoldTime = Time.time;
            // Returning false skips the game's own slide step entirely, so no slippage builds up
            // while hanging on.
            return false;
        }

        [HarmonyPatch(typeof(Character), "UpdateMotion")]
        [HarmonyPostfix]
        private static void Belay(Character __instance)
        {
            if (!IsHooked || __instance != Player.m_localPlayer) return;
            Player player = (Player)__instance;
            // Release is checked before any movement change, so a dropped or expired hook never
            // pulls the player.
            if (ShouldRelease(player))
            {
                Release();
                return;
            }
            HandOverHand(player);
            float distance = Vector3.Distance(player.transform.position, s_hook);
            if (player.IsOnGround())
            {
                // On the ground the rope simply follows the current distance, so walking away pays
                // out more rope.
                s_ropeLength = distance;
                return;
            }
            // Airborne, the rope can only shrink. Example: rope 10, player swings out to 10.6,
            // which is past 10 plus 0.5 give, so Hold acts.
            s_ropeLength = Mathf.Min(s_ropeLength, distance);
            if (distance > s_ropeLength + RopeGive && Hold(player))
                player.m_maxAirAltitude = player.transform.position.y;  // no fall damage, we lowered ourselves
        }

        /// <summary>
        /// Removes the outward part of the velocity and forces a descent of at least 3 units per
        /// second; returns false when the player is not moving away, so fall height is left alone.
        /// </summary>
        private static bool Hold(Player player)
        {
            Vector3 toHook = (player.transform.position - s_hook).normalized;
            Vector3 velocity = player.m_body.linearVelocity;
            float away = Vector3.Dot(velocity, toHook);
            if (away <= 0f) return false;
            velocity -= toHook * away;
            // Min with a negative value means the player always sinks at LowerSpeed or faster
            // while held.
            velocity.y = Mathf.Min(velocity.y, -LowerSpeed);
            player.m_body.linearVelocity = velocity;
            return true;
        }

        private static void HandOverHand(Player player)
        {
            // Only while standing on ground steeper than the slide angle, and only if the slide
            // prefix held the player in the last 0.1 s.
            if (!player.IsOnGround() || Time.time - s_lastHoldTime > 0.1f || s_lastHoldSlope <= player.GetSlideAngle()) return;
            Vector3 toHook = s_hook - player.transform.position;
            Vector3 horizontal = new Vector3(toHook.x, 0f, toHook.z);
            Vector3 wanted = new Vector3(player.m_moveDir.x, 0f, player.m_moveDir.z);
            if (wanted.sqrMagnitude < 0.01f || horizontal.sqrMagnitude < 0.01f) return;
            // Input must point within about 60 degrees of the horizontal direction to the hook
            // (dot of at least 0.5).
            if (Vector3.Dot(wanted.normalized, horizontal.normalized) < TowardHook) return;

            // The rope direction is flattened onto the ground plane so the push follows the slope
            // rather than lifting off it.
            Vector3 rope = Vector3.ProjectOnPlane(toHook, player.m_lastGroundNormal).normalized;
            Vector3 velocity = player.m_body.linearVelocity;
            float along = Vector3.Dot(velocity, rope);
            float wantedSpeed = player.m_currentVel.magnitude;
            if (along >= wantedSpeed) return;

            // Tops up the along-rope speed to the player's current movement speed; sideways parts
            // of velocity are kept.
            Vector3 climb = velocity + rope * (wantedSpeed - along);
            float runSpeed = player.m_speed * player.GetJogSpeedFactor();
            // Example: wanted speed 6 against a jog speed of 4 gives 3 times 1.5 = 4.5, so the
            // climb rises no faster than 4.5 unless already rising faster.
            float speed = MaxClimbSpeed * Mathf.Max(1f, runSpeed > 0f ? wantedSpeed / runSpeed : 1f);
            climb.y = Mathf.Min(climb.y, Mathf.Max(velocity.y, speed));
            player.m_body.linearVelocity = climb;
        }

        private static bool ShouldRelease(Player player)
        {
            if (s_projectile == null || player.IsDead() || player.IsTeleporting() || player.IsAttached())
                return true;
            if (!player.IsItemEquiped(s_weapon) || Time.time - s_hookedAt > MaxHookTime)
                return true;
            // The flag turns true once the throwing attack has ended, so the throw itself never
            // releases the hook, but any later attack does.
            if (!player.InAttack()) s_throwOver = true;
            if (player.IsBlocking() || (player.InAttack() && s_throwOver))
                return true;
            Vector3 up = s_hook - player.transform.position;
            // Lets go when the player is within 1.5 units below or near the hook, or more than 80
            // units away.
            return up.y < ReachedDistance || up.magnitude < ReachedDistance || up.magnitude > MaxRopeLength;
        }

        private static void Release()
        {
            if (s_projectile != null)
                s_projectile.SetStayTTL(0f);
            // The rope object is destroyed only where this client owns a valid network view for
            // it.
            if (s_rope != null && s_rope.IsValid() && s_rope.IsOwner())
                ZNetScene.instance.Destroy(s_rope.gameObject);
            s_projectile = null;
            s_rope = null;
            s_weapon = null;
        }
    }
}
