/*
 * Hands out collaboration services: one lazily created ICooperationService backed by
 * CooperationBll and kept in a static field, and a MagicOnion gRPC client for
 * ICollaborationService built on each call, from the given address or, when that is empty, from
 * the CooperationAddress setting.
 */
using MelveRel.AppFrame.Core;
using MelveRel.Collaboration.Impl;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using MagicOnion.Client;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Impl
{
    public class CooperationProxy
    {
        public static string ServerAddress = "";
        /// <summary>
        /// Set on the first GetInstance call, after which every call returns this same object.
        /// </summary>
        static ICooperationService client = null;
        public static ICooperationService GetInstance()
        {
            if (client == null)
            {
                client = new CooperationBll();
            }
            return client;
        }

        public static ICollaborationService GetClientService(string address)
        {
            if (string.IsNullOrEmpty(address))
                address = Configuration.AppSettings["CooperationAddress"];
            // Each call opens a new channel; send and receive limits are 16*1024*1024 = 16,777,216
            // bytes (16 MiB).
            ICollaborationService payment = MagicOnionClient.Create<ICollaborationService>(new Grpc.Core.Channel(address, Grpc.Core.ChannelCredentials.Insecure, new List<Grpc.Core.ChannelOption>(){
               new Grpc.Core.ChannelOption("grpc.max_receive_message_length", 16*1024*1024),
               new Grpc.Core.ChannelOption("grpc.max_send_message_length", 16*1024*1024)
             }));
            return payment;
        }

    }
}
