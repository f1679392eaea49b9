/*
 * Registers with AnimationSpeedManager a hook that multiplies attack animation speed by one plus
 * the attack_speed value, so 0.25 gives 1.25 times; a zero value returns the speed untouched.
 */
namespace ForgeOfEnchantment.Effects.Hooks
{
    public static class AttackSpeed
    {
        private static readonly EffectHandle Effect = new EffectHandle("attack_speed");

        public static void Register()
        {
            // Applies only to the local player's attacks.
            AnimationSpeedManager.Add((character, speed) =>
            {
                if (character != Player.m_localPlayer || !character.InAttack()) return speed;
                float v = Effect.Value;
                return v == 0f ? speed : speed * (1d + v);
            }, 400);
        }
    }
}
