/*
 * Turns socket data into one line of text and back. Encode writes the open-socket count, a '|',
 * then the filled sockets separated by commas, each as prefab:rarity:effect:roll:scars. TryDecode
 * splits on the same separators and rejects the whole string if any piece is malformed, returning
 * false with data left as SocketData.Empty. All numbers use the invariant culture, so the text
 * reads the same under every locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ForgeOfEnchantment.Core
{
    public static class SocketCodec
    {
        /// <summary>
        /// These marks, along with '|', ',' and ':', are separators, so a prefab or effect token
        /// containing any of them cannot be decoded back.
        /// </summary>
        private const char PendingMark = '?';
        private const char CandidateSeparator = '/';
        private const char RollMark = '=';
        private const string NoEffect = "-";

        public static string Encode(SocketData data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(data.OpenSockets).Append('|');
            for (int index = 0; index < data.Filled.Count; index++)
            {
                TrophySocket socket = data.Filled[index];
                if (index > 0) sb.Append(',');
                sb.Append(socket.TrophyPrefab).Append(':')
                  .Append(socket.Rarity).Append(':');
                AppendEffect(sb, socket);
                // A pending socket has Roll 0, so it writes ":0" here; its real rolls sit with the
                // candidates.
                sb.Append(':').Append(Roll(socket.Roll)).Append(':').Append(socket.Scars);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives at most four decimals with trailing zeros dropped: 0.5 becomes "0.5" and 0.123456
        /// becomes "0.1235", so a decoded roll can differ slightly from the one in memory.
        /// </summary>
        private static string Roll(float roll) => roll.ToString("0.####", CultureInfo.InvariantCulture);

        private static void AppendEffect(StringBuilder sb, TrophySocket socket)
        {
            if (socket.IsPending)
            {
                sb.Append(PendingMark);
                for (int index = 0; index < socket.Candidates.Count; index++)
                {
                    if (index > 0) sb.Append(CandidateSeparator);
                    // Each candidate is written as token=roll, joined by '/', after a single
                    // leading '?'.
                    sb.Append(socket.Candidates[index].Pick.Token).Append(RollMark)
                      .Append(Roll(socket.Candidates[index].Roll));
                }
            }
            else
            {
                sb.Append(socket.Effect?.Token ?? NoEffect);
            }
        }

        public static bool TryDecode(string raw, out SocketData data)
        {
            data = SocketData.Empty;
            if (string.IsNullOrEmpty(raw)) return false;
            string[] halves = raw.Split('|');
            if (halves.Length != 2) return false;
            // NumberStyles.None accepts digits only, so "-1", " 2" and "1,000" all fail.
            if (!int.TryParse(halves[0], NumberStyles.None, CultureInfo.InvariantCulture, out int open))
                return false;
            List<TrophySocket> filled = new List<TrophySocket>();
            // An empty right half means no filled sockets; splitting it would give one empty
            // entry, and that entry would fail to decode.
            if (halves[1].Length > 0)
                foreach (string entry in halves[1].Split(','))
                {
                    if (!TryDecodeSocket(entry, out TrophySocket socket)) return false;
                    filled.Add(socket);
                }
            if (filled.Count > open) return false; // more trophies than sockets: corrupt
            data = new SocketData(open, filled);
            return true;
        }

        private static bool TryDecodeSocket(string entry, out TrophySocket socket)
        {
            socket = null;
            string[] parts = entry.Split(':');
            // Requiring a non-empty effect field also keeps the encoded[0] check below in range.
            if (parts.Length != 5 || parts[0].Length == 0 || parts[2].Length == 0) return false;
            // Only a lower bound is checked here; a rarity above the range is accepted.
            if (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int rarity) ||
                rarity < RarityRoll.Lowest)
                return false;
            // The roll is validated even for pending sockets, although Pending then discards it
            // and stores 0.
            if (!TryRoll(parts[3], out float roll)) return false;
            if (!int.TryParse(parts[4], NumberStyles.None, CultureInfo.InvariantCulture, out int scars)) return false;
            string encoded = parts[2];
            if (encoded == NoEffect)
            {
                socket = TrophySocket.Set(parts[0], rarity, null, roll, scars);
                return true;
            }
            if (encoded[0] == PendingMark)
            {
                List<EffectCandidate> candidates = new List<EffectCandidate>();
                // A bare "?" yields one empty pair; it has no '=', so mark is -1 and decoding
                // fails.
                foreach (string pair in encoded.Substring(1).Split(CandidateSeparator))
                {
                    // LastIndexOf takes the roll from after the last '='; a mark at 0 means an
                    // empty token and is rejected.
                    int mark = pair.LastIndexOf(RollMark);
                    if (mark <= 0 || !EffectPick.TryParse(pair.Substring(0, mark), out EffectPick pick) ||
                        !TryRoll(pair.Substring(mark + 1), out float candidateRoll))
                        return false;
                    candidates.Add(new EffectCandidate(pick, candidateRoll));
                }
                socket = TrophySocket.Pending(parts[0], rarity, candidates, scars);
                return true;
            }
            if (!EffectPick.TryParse(encoded, out EffectPick chosen)) return false;
            socket = TrophySocket.Set(parts[0], rarity, chosen, roll, scars);
            return true;
        }

        /// <summary>
        /// NumberStyles.Float also accepts exponents such as "1e-3"; NaN fails both range
        /// comparisons and is rejected.
        /// </summary>
        private static bool TryRoll(string text, out float roll) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out roll) &&
            roll >= 0f && roll <= 1f;
    }
}
