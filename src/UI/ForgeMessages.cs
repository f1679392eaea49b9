/*
 * Shows the player a centered message for the outcome of opening a socket or merging, picking a
 * localization key per outcome and filling it with the items' shared names. Both methods go
 * through Show; an outcome outside the three handled shows nothing.
 */
using ForgeOfEnchantment.Core;
using ForgeOfEnchantment.Style;

namespace ForgeOfEnchantment.UI
{
    /// <summary>What an outcome says about itself; the probabilities themselves never appear.</summary>
    public static class ForgeMessages
    {
        public static void SocketOpened(Player player, ItemDrop.ItemData item, SocketOutcome outcome)
        {
            string name = item.m_shared.m_name;
            switch (outcome)
            {
                // The count is read from the item when the message is built, so it reflects the
                // sockets as they stand at the call.
                case SocketOutcome.Success: Show(player, "$foe_msg_socket_success", name, ItemSockets.Read(item).OpenSockets.ToString()); break;
                case SocketOutcome.Failed: Show(player, "$foe_msg_socket_failed", name); break;
                case SocketOutcome.Broke: Show(player, "$foe_msg_socket_broke", name); break;
            }
        }

        public static void Merged(Player player, ItemDrop.ItemData source, ItemDrop.ItemData target, SocketOutcome outcome, bool unscarred)
        {
            string from = source.m_shared.m_name, into = target.m_shared.m_name;
            switch (outcome)
            {
                // The source name fills the first placeholder, the target name the second.
                case SocketOutcome.Success: Show(player, unscarred ? "$foe_msg_merge_success_unscarred" : "$foe_msg_merge_success", from, into); break;
                case SocketOutcome.Failed: Show(player, "$foe_msg_merge_failed", from, into); break;
                case SocketOutcome.Broke: Show(player, "$foe_msg_merge_broke", from, into); break;
            }
        }

        private static void Show(Player player, string key, params string[] words) =>
            player.Message(MessageHud.MessageType.Center, TextStyle.L(key, words));
    }
}
