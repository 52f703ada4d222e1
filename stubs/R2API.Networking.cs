// Small working replacement for R2API.Networking (not served here): message types are registered,
// and a sent message is written to bytes, read back into a new instance of its registered type and
// received as on a client of this machine.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    public enum NetworkDestination { Clients = 1 }

    public static class NetworkingAPI
    {
        internal static readonly Dictionary<string, Type> MessageTypes = new Dictionary<string, Type>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            MessageTypes[typeof(TMessage).FullName] = typeof(TMessage);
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
        /// <summary>Only a registered message type can be sent. This machine is its only client.</summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            var writer = new NetworkWriter();
            writer.Write(message.GetType().FullName);
            message.Serialize(writer);

            var reader = new NetworkReader(writer.ToArray());
            if (!NetworkingAPI.MessageTypes.TryGetValue(reader.ReadString(), out Type type))
                throw new InvalidOperationException(message.GetType() + " is not a registered message type.");
            var received = (INetMessage)Activator.CreateInstance(type, true);
            received.Deserialize(reader);
            received.OnReceived();
        }
    }
}
