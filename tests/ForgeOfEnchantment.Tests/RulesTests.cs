/*
 * Tests the pure rule code directly, without the host: socket odds bands, the socket text codec,
 * rarity rolls, effect pool draws, hunt group stages, trophy drop math and socket costs. Rolls
 * stands in for the random source with a fixed cycle of values, so each draw in a test can be
 * traced by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ForgeOfEnchantment.Balance;
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Core.Catalogs;
using Xunit;

namespace ForgeOfEnchantment.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Returns a closure whose counter i is shared across calls; the modulo makes the values
        /// repeat, so Rolls(0.0) returns 0 every time.
        /// </summary>
        static Func<double> Rolls(params double[] values)
        {
            int i = 0;
            return () => values[i++ % values.Length];
        }

        [Fact]
        public void SocketOddsSplitIntoSuccessFailAndBreak()
        {
            var odds = new SocketOdds(0.6f, 0.3f);
            // A roll equal to the success chance 0.6 still counts as success; the fail band of 0.3
            // runs up to 0.9, so 0.85 fails and 0.95 breaks.
            Assert.Equal(SocketOutcome.Success, SocketAttempt.Resolve(odds, 0.6f));
            Assert.Equal(SocketOutcome.Failed, SocketAttempt.Resolve(odds, 0.85f));
            Assert.Equal(SocketOutcome.Broke, SocketAttempt.Resolve(odds, 0.95f));
            // No break band: every miss is a plain failure.
            Assert.Equal(SocketOutcome.Failed, SocketAttempt.Resolve(new SocketOdds(0.6f, 0.4f), 0.99f));
            // The fail band is capped at what success leaves.
            var capped = new SocketOdds(0.7f, 0.5f);
            // Success 0.7 leaves 0.3, so the requested 0.5 fail band is cut to 0.3 and nothing is
            // left for a break.
            Assert.Equal(0.3f, capped.FailChance, 5);
            Assert.Equal(0f, capped.BreakChance);
            Assert.True(SocketAttempt.SkipsScars(0.25f, 0.2f));
            Assert.False(SocketAttempt.SkipsScars(0f, 0f));
        }

        [Fact]
        public void SocketCodecRoundTripsSetAndPendingSockets()
        {
            // Three sockets hold one set Boar trophy and one pending Neck trophy with a single
            // candidate, which leaves 3 − 2 = 1 free.
            var data = new SocketData(3, new List<TrophySocket>
            {
                TrophySocket.Set("TrophyBoar", 2, new EffectPick("skill_level_active", "Swords"), 0.5f, 1),
                TrophySocket.Pending("TrophyNeck", 4, new[] { new EffectCandidate(new EffectPick("stamina_regen"), 0.25f) }),
            });
            string raw = SocketCodec.Encode(data);
            // The format is the socket count, "|", then comma-separated entries of
            // prefab:quality:effect:roll:scars; "@" adds the effect's argument, and a pending
            // entry writes "?effect=roll" with roll and scars 0.
            Assert.Equal("3|TrophyBoar:2:skill_level_active@Swords:0.5:1,TrophyNeck:4:?stamina_regen=0.25:0:0", raw);
            Assert.True(SocketCodec.TryDecode(raw, out SocketData back));
            // Re-encoding the decoded value gives the same text back.
            Assert.Equal(raw, SocketCodec.Encode(back));
            Assert.True(back.HasPending);
            Assert.Equal(1, back.FreeSockets);
        }

        /// <summary>
        /// Empty text, a missing "|", a negative count, more entries than sockets, quality 0, a
        /// roll of 1.5, a candidate with no roll and an argument with no effect are all rejected.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("1")]
        [InlineData("-1|")]
        [InlineData("1|A:1:-:0:0,B:1:-:0:0")]
        [InlineData("2|A:0:-:0:0")]
        [InlineData("2|A:1:-:1.5:0")]
        [InlineData("2|A:1:?x=:0:0")]
        [InlineData("2|A:1:@x:0:0")]
        public void SocketCodecRejectsCorruptText(string raw)
        {
            Assert.False(SocketCodec.TryDecode(raw, out _));
        }

        /// <summary>
        /// Every LootClass gets the same tier-up chance; the array has to have one entry per class,
        /// as the last assertion of the next test shows.
        /// </summary>
        static RarityParameters Parameters(double tierUp = 0.5) =>
            new RarityParameters(4.5, Enumerable.Repeat(tierUp, Enum.GetValues(typeof(LootClass)).Length).ToArray(), 0, 1, 0.15);

        [Fact]
        public void RarityRollFollowsBiomeStarsAndClimbs()
        {
            // Biome 1 gives tier 1.0 and biome 12 reaches the given top of 4.5.
            Assert.Equal(1.0, RarityRoll.BaseTier(1, 4.5), 6);
            Assert.Equal(4.5, RarityRoll.BaseTier(12, 4.5), 6);
            var p = Parameters();
            // Biome 8 at 4.5: fraction roll 0.4 < 0.5 starts at 5; climb 0.4 < 0.5 to 6.
            Assert.Equal(6, RarityRoll.Roll(8, 1, LootClass.Normal, p, Rolls(0.4, 0.4)));
            // Fraction missed, no climb: tier 4.
            Assert.Equal(4, RarityRoll.Roll(8, 1, LootClass.Normal, p, Rolls(0.9, 0.9)));
            // Three stars: shift 1 and the star bonus; Meadows start at 1, promoted to 2.
            Assert.Equal(2, RarityRoll.Roll(1, 3, LootClass.Normal, p, Rolls(0.0, 0.7)));
            Assert.Equal(0.9, RarityRoll.TierUp(3, LootClass.Boss, Parameters(0.95)), 6);
            // Biome 4 at two stars for an Elite gives weights that add up to 1 with none on the
            // first tier.
            double[] weights = RarityRoll.Distribution(4, 2, LootClass.Elite, p);
            Assert.Equal(1.0, weights.Sum(), 6);
            Assert.Equal(0.0, weights[0], 6);
            // An array with one entry does not match the number of LootClass values and is
            // refused.
            Assert.Throws<ArgumentException>(() => new RarityParameters(4.5, new double[1], 0, 1, 0));
        }

        /// <summary>
        /// Builds an effect allowed on one slot; restriction, when given, is the only trait that
        /// slot requires for it.
        /// </summary>
        static EffectDefinition Effect(string id, int index, ItemSlot slot, int minRarity = 1, HuntGroup? home = null,
            string exclusive = null, string restriction = null) =>
            new EffectDefinition(id, index, id, EffectUnit.Percent, new[] { slot },
                restriction == null ? new Dictionary<ItemSlot, IReadOnlyList<string>>()
                    : new Dictionary<ItemSlot, IReadOnlyList<string>> { [slot] = new[] { restriction } },
                10f, minRarity, home, exclusive, true);

        [Fact]
        public void EffectPoolDrawsOnlyWhatFitsAndIsFree()
        {
            // Six helmet-or-chest effects, each excluded from the helmet pool for a different
            // reason.
            var effects = new[]
            {
                Effect("a", 0, ItemSlot.Helmet, home: HuntGroup.Brutes),
                Effect("b", 1, ItemSlot.Helmet, home: HuntGroup.Wildlife),
                Effect("c", 2, ItemSlot.Helmet, minRarity: 3),
                Effect("d", 3, ItemSlot.Chest),
                Effect("e", 4, ItemSlot.Helmet, restriction: "bow"),
                Effect("f", 5, ItemSlot.Helmet, exclusive: "a"),
            };
            // A helmet with no traits.
            var helmet = new PoolItem(ItemSlot.Helmet, new string[0], null);
            // c needs rarity 3, d another slot, e a trait; f shares a's uniqueness key.
            Assert.Equal(2, EffectPool.Size(effects, helmet, 1, new List<string>()));
            Assert.Equal(3, EffectPool.Size(effects, helmet, 3, new List<string>()));
            // With "a" already on the item, both a and f drop out, leaving only b.
            Assert.Equal(1, EffectPool.Size(effects, helmet, 1, new List<string> { "a" }));
            // Giving the helmet the "bow" trait admits e alongside a and b.
            Assert.Equal(3, EffectPool.Size(effects, new PoolItem(ItemSlot.Helmet, new[] { "bow" }, null), 1, new List<string>()));
            // Home share 1: the home group's entry comes first; the pool never repeats.
            List<EffectPick> picks = EffectPool.Draw(effects, helmet, 1, HuntGroup.Wildlife, new List<string>(), 5, 1.0, Rolls(0.0));
            Assert.Equal(new[] { "b", "a" }, picks.Select(p => p.EffectId));
            // Home share 0: the others' band.
            picks = EffectPool.Draw(effects, helmet, 1, HuntGroup.Wildlife, new List<string>(), 1, 0.0, Rolls(0.5, 0.0, 0.0));
            Assert.Equal("a", picks.Single().EffectId);
        }

        [Fact]
        public void HuntGroupStagesAndBreadth()
        {
            // A count of 9 passes all three thresholds 2, 4 and 6, so the stage is 3.
            Assert.Equal(3, SynergyRules.Stage(9, new[] { 2, 4, 6 }));
            var into = new HuntGroupStanding();
            var thresholds = new Dictionary<HuntGroup, int[]> { [HuntGroup.Brutes] = new[] { 1, 2, 3 }, [HuntGroup.Mystics] = new[] { 2, 4, 6 } };
            var counts = new Dictionary<HuntGroup, int> { [HuntGroup.Brutes] = 2, [HuntGroup.Mystics] = 2, [HuntGroup.Wildlife] = 5 };
            // Brutes at 2 pass the thresholds 1 and 2 (stage 2), Mystics at 2 pass only 2 (stage
            // 1), and Wildlife has no thresholds, so stays at 0 despite its count of 5.
            SynergyRules.FromCounts(counts, thresholds, new[] { 0.1f, 0.2f, 0.3f }, 0.05f, into);
            Assert.Equal(2, into.Stage(HuntGroup.Brutes));
            Assert.Equal(1, into.Stage(HuntGroup.Mystics));
            Assert.Equal(0, into.Stage(HuntGroup.Wildlife));
            // The stage bonus 0.2 plus the extra 0.05 gives 0.25; Mystics get 0.1 + 0.05 = 0.15.
            Assert.Equal(0.25f, into.Bonus(HuntGroup.Brutes), 5);
            Assert.Equal(0.15f, into.Bonus(HuntGroup.Mystics), 5);
            Assert.Equal(0f, into.Bonus(HuntGroup.Wildlife));
        }

        [Fact]
        public void TrophyDropMathLiftsToTheFloorAndBonus()
        {
            // A base of 0.02 is lifted to the floor 0.05 and the bonus 0.5 scales that to 0.075; a
            // base of 0 stays 0, and 0.9 with a bonus of 1 is held at 1.
            Assert.Equal(0.075f, TrophyDropMath.Target(0.02f, 0.05f, 0.5f), 5);
            Assert.Equal(0f, TrophyDropMath.Target(0f, 0.3f, 1f));
            Assert.Equal(1f, TrophyDropMath.Target(0.9f, 0.3f, 1f));
            // A second chance x after a missed base roll satisfies 0.02 + 0.98x = 0.075, giving x
            // = 0.055 / 0.98.
            Assert.Equal(0.055f / 0.98f, TrophyDropMath.ExtraChance(0.02f, 0.075f), 5);
            // When the target is below the base, no extra chance is added.
            Assert.Equal(0f, TrophyDropMath.ExtraChance(0.5f, 0.4f));
            Assert.Equal(0f, TrophyDropMath.ExtraChance(1f, 1f));
        }

        [Fact]
        public void CostsGrowPerSocket()
        {
            // The mushroom cost is 2, 4 and 6 for sockets 0, 2 and 5.
            Assert.Equal(("MushroomYellow", 2), Cost(ForgeBalance.CostsForSocket(0)));
            Assert.Equal(("MushroomYellow", 4), Cost(ForgeBalance.CostsForSocket(2)));
            Assert.Equal(("MushroomYellow", 6), Cost(ForgeBalance.CostsForSocket(5)));
        }

        /// <summary>
        /// Single makes the helper fail if a socket ever costs more than one kind of item.
        /// </summary>
        static (string, int) Cost(SocketCost[] costs) => (costs.Single().ItemPrefab, costs.Single().Amount);
    }
}
