/*
 * After ZRoutedRpc.AddPeer, passes each newly added peer to ForgeAdmin.RegisterPeer.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches
{
    [HarmonyPatch(typeof(ZRoutedRpc), nameof(ZRoutedRpc.AddPeer))]
    public static class ZRoutedRpcPatches
    {
        [HarmonyPostfix]
        static void Postfix(ZNetPeer peer) => ForgeAdmin.RegisterPeer(peer);
    }
}
