using System;
using System.Collections.Generic;
using network;

namespace core
{
    /// <summary>A request to the meta-game server: its endpoint, form fields and the callback of its answer.</summary>
    public class MetaGameNetworkRequestInfo
    {
        public readonly string endPoint;
        public readonly float timestamp;
        public readonly Action<MetaGameNetworkResponse> gameCallback;

        private readonly Dictionary<string, string> fieldValues = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> binaryFieldValues = new Dictionary<string, byte[]>();

        public IEnumerable<KeyValuePair<string, string>> fields => fieldValues;
        public IEnumerable<KeyValuePair<string, byte[]>> binaryFields => binaryFieldValues;

        public MetaGameNetworkRequestInfo(string endPoint, float timestamp, Action<MetaGameNetworkResponse> gameCallback)
        {
            this.endPoint = endPoint;
            this.timestamp = timestamp;
            this.gameCallback = gameCallback;
        }

        public void AddField(string key, string value)
        {
            fieldValues[key] = value;
        }

        public void AddBinaryField(string key, byte[] data)
        {
            binaryFieldValues[key] = data;
        }
    }
}
