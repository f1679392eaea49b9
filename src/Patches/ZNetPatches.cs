/*
 * After ZNet.Awake, registers OnStandMounted for the stand-mounted RPC, which takes a string and a
 * Vector3; this is skipped when ZRoutedRpc has no instance.
 */
using ForgeOfEnchantment.Integration;
using HarmonyLib;

namespace ForgeOfEnchantment.Patches
{
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.Awake))]
    public static class ZNetPatches
    {
        [HarmonyPostfix]
        static void AwakePostfix()
        {
            ZRoutedRpc.instance?.Register<string, UnityEngine.Vector3>(
                ForgeStands.RpcStandMounted, ForgeStands.OnStandMounted);
        }
    }
}
