using System;
using Match3Engine.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace network
{
    /// <summary>
    /// Contract resolver for the server's JSON: pending server messages are read as the subclass named by their "type".
    /// </summary>
    public class CustomJsonResolver : DefaultContractResolver
    {
        protected override JsonConverter ResolveContractConverter(Type objectType)
        {
            if (objectType == typeof(PendingServerMessage))
            {
                return new PendingServerMessageConverter();
            }
            return base.ResolveContractConverter(objectType);
        }
    }
}
