/*
 * A WebSocket4Net JsonWebSocket whose messages are serialized and parsed by Json.NET with embedded
 * type names, so polymorphic payloads keep their concrete types.
 */
using Newtonsoft.Json;
using System;
using WebSocket4Net;

namespace Footprints.Android.Messaging.Infrastructure
{
    /// <summary>
    /// Temporary class that will be in used until WebSocket4Net does not support Type Details in Serializing and Deserializing JSON
    /// </summary>
    public class JsonNetWebSocket : JsonWebSocket
    {
        /// <summary>
        /// TypeNameHandling.All writes a $type entry for every object and reads it back, so the
        /// other end must use matching type names.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        };

        public JsonNetWebSocket(string uri)
            : base(uri)
        {
        }

        /// <summary>
        /// The $type in the JSON decides the concrete object created, as long as it fits the
        /// requested type.
        /// </summary>
        protected override object DeserializeObject(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, jsonSerializerSettings);
        }

        protected override string SerializeObject(object target)
        {
            return JsonConvert.SerializeObject(target, jsonSerializerSettings);
        }
    }
}
