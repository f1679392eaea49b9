using System.Collections.Generic;

namespace ForgeOfEnchantment.Core
{
    /// What wearing a piece would change, without wearing it.
    public static class HuntGroupPreview
    {
        /// The gear with this piece put on: the same item already worn is what comes off, otherwise whatever
        /// is worn in the place it bids for - a both-hands piece puts down what both hands hold, and a piece
        /// for one hand puts down a both-hands piece.
        public static HuntGroupGear With(HuntGroupGear gear, GearPiece piece)
        {
            HuntGroupGear worn = gear.Copy();
            // Re-wearing an item already worn replaces only that piece, whatever its place, and
            // nothing else is displaced.
            GearPiece displaced = piece.Source != null ? worn.Find(piece.Source) : null;
            if (displaced != null) worn.Pieces.Remove(displaced);
            else worn.Pieces.RemoveAll(current => Displaces(piece.Place, current.Place));
            // The piece is copied so the preview never aliases the caller's piece.
            worn.Pieces.Add(piece.Copy());
            return worn;
        }

        /// The gear with this source taken off.
        public static HuntGroupGear Without(HuntGroupGear gear, object source)
        {
            HuntGroupGear worn = gear.Copy();
            GearPiece off = worn.Find(source);
            if (off != null) worn.Pieces.Remove(off);
            return worn;
        }

        /// The set shown after a change from 'before' to 'after', applied to what shows 'now': what the change
        /// took away leaves, what it put up joins. 'added' ends up as what is new against 'now', 'removed' as
        /// what left of what was in 'now'.
        public static HashSet<string> Shift(
            ICollection<string> now,
            ICollection<string> before,
            ICollection<string> after,
            out HashSet<string> added,
            out HashSet<string> removed)
        {
            // Example: now {A,B}, before {A}, after {C}. The result is {B,C}, added is {C} and
            // removed is {A}.
            added = new HashSet<string>(after);
            added.ExceptWith(before);
            removed = new HashSet<string>(before);
            removed.ExceptWith(after);
            HashSet<string> shifted = new HashSet<string>(now);
            shifted.ExceptWith(removed);
            shifted.UnionWith(added);
            // The two outputs are trimmed against 'now' only after the result is built, so they
            // describe the visible change.
            added.ExceptWith(now);
            removed.IntersectWith(now);
            return shifted;
        }

        /// Whether a piece bidding for one place takes off what is worn at another: the same place, a
        /// both-hands piece over either hand, and either hand over a both-hands piece.
        public static bool Displaces(GearPlace place, GearPlace worn)
        {
            if (place == worn) return true;
            // A hand never displaces the other hand; it only displaces a both-hands piece.
            if (place == GearPlace.MainHand || place == GearPlace.OffHand) return worn == GearPlace.BothHands;
            if (place == GearPlace.BothHands) return worn == GearPlace.MainHand || worn == GearPlace.OffHand;
            // Armour places displace only their own place.
            return false;
        }
    }
}
