namespace ForgeOfEnchantment.Core
{
    /// <summary>How a socket or merge attempt ended.</summary>
    public enum SocketOutcome { Success, Failed, Broke }
}
