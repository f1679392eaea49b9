using System.Collections.Generic;
using UnityEngine;

namespace ForgeOfEnchantment.Core
{
    /// The socket data an item carries, read off its custom data. Reading is pure and cheap; writing is the
    /// only place the on-disk form can change.
    public static class ItemSockets
    {
        /// <summary>
        /// Read, HasAny and Write all find socket data by this key, so renaming it hides data
        /// already stored under the old name.
        /// </summary>
        public const string Key = "ForgeOfEnchantment.Sockets";

        private const int DecodeCacheLimit = 512;

        private static readonly Dictionary<string, SocketData> DecodeCache = new Dictionary<string, SocketData>();

        /// The socket data rides the item's custom-data channel: every system that reads customData reads
        /// the same thing, with no shared store to keep alive across saves.
        public static SocketData Read(ItemDrop.ItemData item)
        {
            string data;
            // An item with no custom data or no key reads as Empty.
            if (item?.m_customData == null || !item.m_customData.TryGetValue(Key, out data)) return SocketData.Empty;
            SocketData cached;
            // The cache is keyed by the raw string, so every item carrying the same string gets
            // the same cached SocketData.
            if (DecodeCache.TryGetValue(data, out cached)) return cached;
            // Undecodable data reads as Empty and is cached as Empty, so it is not decoded again
            // on the next read.
            SocketData decoded = SocketCodec.TryDecode(data, out SocketData result) ? result : SocketData.Empty;
            // A long session decodes many values; the set is tiny in practice, so a small ceiling bounds it
            // without clearing between every burst of reads.
            if (DecodeCache.Count >= DecodeCacheLimit) DecodeCache.Clear();
            DecodeCache[data] = decoded;
            return decoded;
        }

        public static bool HasAny(ItemDrop.ItemData item)
            => item?.m_customData != null && item.m_customData.ContainsKey(Key);

        /// Whether a filled, rolled socket of the item carries this effect; pending sockets never count.
        public static bool HasEffect(ItemDrop.ItemData item, string effectId)
        {
            if (!HasAny(item)) return false;
            foreach (TrophySocket trophy in Read(item).Filled)
            {
                // A filled socket with no effect never matches.
                if (!trophy.IsPending && trophy.Effect.HasValue && trophy.Effect.Value.EffectId == effectId) return true;
            }
            return false;
        }

        /// Empty data removes the key; anything else is encoded and written over it.
        public static void Write(ItemDrop.ItemData item, SocketData data)
        {
            // With no dictionary there is nothing to remove, and nothing is created.
            if (data.IsEmpty) item.m_customData?.Remove(Key);
            else WriteRaw(item, SocketCodec.Encode(data));
        }

        /// Raw form, for carrying data that a decode-then-encode round trip would not preserve byte-for-byte.
        public static string ReadRaw(ItemDrop.ItemData item)
        {
            string data;
            return item?.m_customData != null && item.m_customData.TryGetValue(Key, out data) ? data : null;
        }

        public static void WriteRaw(ItemDrop.ItemData item, string raw)
        {
            // Null or empty raw input leaves any stored value untouched; it never clears it.
            if (string.IsNullOrEmpty(raw)) return;
            // The dictionary is created lazily on the first write.
            if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
            item.m_customData[Key] = raw;
        }
    }
}
