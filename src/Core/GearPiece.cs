using System.Collections.Generic;

namespace ForgeOfEnchantment.Core
{
    /// One worn piece with its sockets. The same plain fact for armour and for held gear, so a comparison
    /// never has to know which kind it is reading.
    public sealed class GearPiece
    {
        public GearPlace Place;
        public List<string> Trophies = new List<string>();
        public int OpenSockets;

        /// What the piece is as worn - the item itself in play, whatever the caller brought to compare with.
        public object Source;

        /// <summary>
        /// The trophy list is new so that edits to the copy never reach the original, but Source
        /// stays the same reference so Find still matches it.
        /// </summary>
        public GearPiece Copy() => new GearPiece
        {
            Place = Place,
            OpenSockets = OpenSockets,
            Trophies = new List<string>(Trophies),
            Source = Source,
        };
    }
}
