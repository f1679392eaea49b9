using System.Collections.Generic;

namespace ForgeOfEnchantment.Core
{
    /// The pieces one Viking wears, as the hunt groups read them.
    public sealed class HuntGroupGear
    {
        public readonly List<GearPiece> Pieces = new List<GearPiece>();

        /// <summary>
        /// Every piece is copied, so a preview can add and remove pieces without touching the gear
        /// being read.
        /// </summary>
        public HuntGroupGear Copy()
        {
            HuntGroupGear copy = new HuntGroupGear();
            foreach (GearPiece piece in Pieces) copy.Pieces.Add(piece.Copy());
            return copy;
        }

        /// The worn piece made from this source, or null.
        public GearPiece Find(object source)
        {
            // Matching uses Equals, and pieces with no Source are skipped, so Find(null) returns
            // null.
            foreach (GearPiece piece in Pieces) if (piece.Source != null && piece.Source.Equals(source)) return piece;
            return null;
        }
    }
}
