/*
 * Immutable value types for an item's sockets. A TrophySocket is either set, holding an optional
 * effect with its roll, or pending, holding candidate effects until WithChoice picks one.
 * SocketData holds the open-socket count and the filled sockets in insertion order. Each With
 * method returns a new instance over a copied list and leaves the original unchanged. Derived
 * values such as FreeSockets and PendingIndex are recomputed on every read.
 */
using System.Collections.Generic;

namespace ForgeOfEnchantment.Core
{
    public sealed class TrophySocket
    {
        public string TrophyPrefab { get; }
        public int Rarity { get; }
        public EffectPick? Effect { get; }
        public IReadOnlyList<EffectCandidate> Candidates { get; }
        public float Roll { get; }
        public int Scars { get; }

        /// <summary>
        /// Pending depends only on a non-empty candidate list; Set always passes an empty array, so
        /// a set socket is never pending.
        /// </summary>
        public bool IsPending => Candidates.Count > 0;

        private TrophySocket(string trophyPrefab, int rarity, EffectPick? effect,
            IReadOnlyList<EffectCandidate> candidates, float roll, int scars)
        {
            TrophyPrefab = trophyPrefab;
            Rarity = rarity;
            Effect = effect;
            Candidates = candidates;
            Roll = roll;
            Scars = scars;
        }

        public static TrophySocket Set(string trophyPrefab, int rarity, EffectPick? effect = null,
            float roll = 0f, int scars = 0) =>
            new TrophySocket(trophyPrefab, rarity, effect, NoCandidates, roll, scars);

        public static TrophySocket Pending(string trophyPrefab, int rarity,
            IReadOnlyList<EffectCandidate> candidates, int scars = 0) =>
            new TrophySocket(trophyPrefab, rarity, null, new List<EffectCandidate>(candidates), 0f, scars);

        private static readonly EffectCandidate[] NoCandidates = new EffectCandidate[0];

        /// <summary>
        /// The chosen candidate's pick and roll become the effect and roll, and the candidates are
        /// cleared; an out-of-range index throws.
        /// </summary>
        public TrophySocket WithChoice(int candidateIndex) =>
            new TrophySocket(TrophyPrefab, Rarity, Candidates[candidateIndex].Pick,
                NoCandidates, Candidates[candidateIndex].Roll, Scars);

        /// <summary>
        /// Only the scar count changes; a pending socket stays pending.
        /// </summary>
        public TrophySocket WithScar() =>
            new TrophySocket(TrophyPrefab, Rarity, Effect, Candidates, Roll, Scars + 1);
    }

    public sealed class SocketData
    {
        public static readonly SocketData Empty = new SocketData(0, new List<TrophySocket>());

        public int OpenSockets { get; }
        public IReadOnlyList<TrophySocket> Filled { get; }

        /// <summary>
        /// TryDecode rejects data with more filled than open sockets, so decoded data never makes
        /// this negative.
        /// </summary>
        public int FreeSockets => OpenSockets - Filled.Count;
        /// <summary>
        /// This means no open sockets, not merely no filled ones.
        /// </summary>
        public bool IsEmpty => OpenSockets == 0;

        public int MaxScars
        {
            get
            {
                int max = 0;
                foreach (TrophySocket socket in Filled)
                    if (socket.Scars > max) max = socket.Scars;
                return max;
            }
        }

        public int HighestRarity
        {
            get
            {
                // Starts at 0, so with nothing filled the result is 0.
                int max = 0;
                foreach (TrophySocket socket in Filled)
                    if (socket.Rarity > max) max = socket.Rarity;
                return max;
            }
        }

        public int PendingIndex
        {
            get
            {
                // Returns the first pending socket from the front, or -1 when there is none.
                for (int index = 0; index < Filled.Count; index++)
                    if (Filled[index].IsPending) return index;
                return -1;
            }
        }

        public bool HasPending => PendingIndex >= 0;

        /// <summary>
        /// The list is stored as given, not copied, so callers must not change it afterwards.
        /// </summary>
        public SocketData(int openSockets, List<TrophySocket> filled)
        {
            OpenSockets = openSockets;
            Filled = filled;
        }

        /// <summary>
        /// No maximum is enforced here; SocketRules.CanOpenSocket checks the slot limit.
        /// </summary>
        public SocketData WithOpened() => new SocketData(OpenSockets + 1, new List<TrophySocket>(Filled));

        /// <summary>
        /// Appends at the end without checking free sockets.
        /// </summary>
        public SocketData WithInserted(TrophySocket socket)
        {
            List<TrophySocket> copy = new List<TrophySocket>(Filled) { socket };
            return new SocketData(OpenSockets, copy);
        }

        public SocketData WithRemoved(int filledIndex)
        {
            List<TrophySocket> copy = new List<TrophySocket>(Filled);
            copy.RemoveAt(filledIndex);
            return new SocketData(OpenSockets, copy);
        }

        public SocketData WithReplaced(int filledIndex, TrophySocket socket)
        {
            // The indexer assignment runs on the copy; an out-of-range index throws
            // ArgumentOutOfRangeException.
            List<TrophySocket> copy = new List<TrophySocket>(Filled) { [filledIndex] = socket };
            return new SocketData(OpenSockets, copy);
        }
    }
}
