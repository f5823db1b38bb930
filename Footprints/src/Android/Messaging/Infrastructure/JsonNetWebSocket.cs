using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using Footprints.ChatServer.ServerClient.Entities;
using WebSocket4Net;

namespace Footprints.Android.Messaging.Infrastructure
{
    /// <summary>
    /// Temporary class that will be in used until WebSocket4Net does not support Type Details in Serializing and Deserializing JSON
    /// </summary>
    public class JsonNetWebSocket : JsonWebSocket
    {
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = new ChatTypesBinder()
        };

        public JsonNetWebSocket(string uri)
            : base(uri)
        {
        }

        protected override object DeserializeObject(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, jsonSerializerSettings);
        }

        protected override string SerializeObject(object target)
        {
            return JsonConvert.SerializeObject(target, jsonSerializerSettings);
        }

        /// <summary>
        /// Reads only the chat library's own types from the $type names of a frame.
        /// </summary>
        class ChatTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != typeof(Packet).Assembly.GetName().Name)
                    throw new JsonSerializationException("Type not allowed: " + typeName);
                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
