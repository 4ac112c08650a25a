using Match3Engine.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace network
{
    /// <summary>
    /// Answer of the meta-game server: {"success", "reason", "serverTime", "data", "userState", "userStateScope"}.
    /// </summary>
    public class MetaGameNetworkResponse
    {
        [JsonProperty("success")]
        public bool isSuccessful;

        [JsonProperty("reason")]
        public string failureReason;

        public double serverTime;

        [JsonProperty("data")]
        public JObject responseData = new JObject();

        public UserState userState;

        public UserStateScope userStateScope = UserStateScope.Full;

        public MetaGameNetworkResponse()
        {
        }

        public MetaGameNetworkResponse(JObject data)
        {
            JsonConvert.PopulateObject(data.ToString(), this, new JsonSerializerSettings { ContractResolver = new CustomJsonResolver() });
        }
    }
}
