// Stand-in for R2API: written from this mod's calls, not the library itself.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    public enum NetworkDestination { Clients = 1 }

    public static class NetworkingAPI
    {
        public static readonly List<Type> messageTypes = new List<Type>();
        public static readonly List<INetMessage> received = new List<INetMessage>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            if (messageTypes.Contains(typeof(TMessage))) return false;
            messageTypes.Add(typeof(TMessage));
            return true;
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        /// <summary>
        /// Nothing crosses the network here: a copy read back from the written bytes is logged in
        /// received and handled at once in this process, whereas R2API sends the message to the
        /// peers.
        /// </summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            Type type = message.GetType();
            if (!NetworkingAPI.messageTypes.Contains(type)) throw new InvalidOperationException("Message type not registered: " + type);
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var copy = (INetMessage)Activator.CreateInstance(type);
            copy.Deserialize(new NetworkReader(writer.ToArray()));
            NetworkingAPI.received.Add(copy);
            copy.OnReceived();
        }
    }
}
