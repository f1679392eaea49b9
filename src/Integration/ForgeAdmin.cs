using System;
using M2Core.Commands;
using UnityEngine;

namespace ForgeOfEnchantment.Integration
{
    /// <summary>
    /// The admin path for planning a forge into a world that has none. Locally a console
    /// command (foe_plan_forge); on a client the command asks the server through an RPC,
    /// and only admins may do so. The results are logged and shown in the console.
    /// </summary>
    public static class ForgeAdmin
    {
        /// <summary>
        /// Both RPC names must match on server and client.
        /// </summary>
        private const string RpcPlanForge = "foe_PlanForge";
        private const string RpcReply = "foe_AdminReply";

        public static void Register()
        {
            ModCommand.Register(new PlanForgeCommand());
        }

        /// <summary>Registers the RPCs on a peer.</summary>
        public static void RegisterPeer(ZNetPeer peer)
        {
            if (ZNet.instance == null)
                return;
            // The server answers plan requests, and clients only receive replies.
            if (ZNet.instance.IsServer())
                peer.m_rpc.Register(RpcPlanForge, new ZRpc.RpcMethod.Method(OnPlanForge));
            else
                peer.m_rpc.Register<string>(RpcReply, (_, message) => Show(message));
        }

        private static void OnPlanForge(ZRpc rpc)
        {
            // The admin check goes by the requesting peer's host name.
            if (!ZNet.instance.IsAdmin(rpc.GetSocket().GetHostName()))
            {
                rpc.Invoke(RpcReply, "Only admins can plan the forge.");
                return;
            }
            ForgeLocation.PlanInExistingWorld(message => Reply(rpc, message));
        }

        private static void Reply(ZRpc rpc, string message)
        {
            Plugin.Log.LogInfo(message);
            // The message is still logged on the server when the client can no longer receive it.
            if (rpc != null && rpc.IsConnected())
                rpc.Invoke(RpcReply, message);
        }

        private static void Show(string message)
        {
            Plugin.Log.LogInfo(message);
            if (Console.instance != null)
                Console.instance.Print(message);
        }

        private sealed class PlanForgeCommand : ModCommand
        {
            public override string Name { get { return "foe_plan_forge"; } }
            public override string Help { get { return "foe_plan_forge — for worlds created before this mod: plans the Forge of Enchantment in an unexplored Black Forest area (admins; once per world)"; } }
            public override void Run(CommandInput input) { Run(input.Args); }

            private void Run(string[] args)
            {
                if (ZNet.instance == null)
                    return;
                // The server, including a local host, plans directly. A client asks the server and
                // gets the messages back through RpcReply.
                if (ZNet.instance.IsServer())
                {
                    ForgeLocation.PlanInExistingWorld(ForgeAdmin.Show);
                    return;
                }
                ZNetPeer server = ZNet.instance.GetServerPeer();
                // Without a server peer, the command does nothing.
                if (server != null)
                    server.m_rpc.Invoke(RpcPlanForge);
            }
        }
    }
}
