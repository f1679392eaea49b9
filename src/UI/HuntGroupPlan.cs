using System.Collections.Generic;
using ForgeOfEnchantment.Core;

namespace ForgeOfEnchantment.UI;

/// <summary>
/// A hunt group screen's planned outcome, worked out from the current choices.
/// </summary>
internal sealed class HuntGroupPlan
{
    public HuntGroupStanding After;

    /// <summary>
    /// These sets use the default string comparer. Names are case-sensitive, and duplicates
    /// collapse.
    /// </summary>
    public HashSet<string> Added = new HashSet<string>();

    public HashSet<string> Removed = new HashSet<string>();

    public HashSet<string> Chosen = new HashSet<string>();
}
