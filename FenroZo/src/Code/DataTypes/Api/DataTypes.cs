#region

using Newtonsoft.Json;

#endregion

namespace FenroZo.Code.DataTypes.Api
{
    /// <summary>
    /// Response of token/token. Salt and Key go into Hash.Password. Token is the first verify
    /// argument and, once verified, the nToken header value.
    /// </summary>
    internal class ChallengeToken
    {
        [JsonProperty(PropertyName = "token")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "salt")]
        public string Salt { get; set; }
    }

    public class NewPost
    {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
    }

    /// <summary>
    /// A json object that HAS to be synchronized using JsonProperty with Required enabled, otherwise this might cause some issues
    /// </summary>
    public class ServerStat
    {
        /// <summary>
        /// Get the percentual load of a server
        /// </summary>
        [JsonProperty(PropertyName = "percent", Required = Required.Always)]
        public int Percent { get; set; }
    }

    /// <summary>
    /// Information about a user (trial, remaining time)
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// Is the user on a trial account?
        /// </summary>
        [JsonProperty(PropertyName = "trial")]
        public bool IsTrial { get; set; }

        /// <summary>
        /// Subscription seconds
        /// </summary>
        [JsonProperty(PropertyName = "expires")]
        public int Seconds { get; set; }

        /// <summary>
        /// Null when the response has no "devices" field.
        /// </summary>
        [JsonProperty(PropertyName = "devices")]
        public UserDevices Devices { get; set; }

        /// <summary>
        /// Device information (max, current)
        /// </summary>
        public class UserDevices
        {
            /// <summary>
            /// Current devices logged in.
            /// </summary>
            [JsonProperty(PropertyName = "current")]
            public int Current { get; set; }

            /// <summary>
            /// Maximum devices allowed.
            /// </summary>
            [JsonProperty(PropertyName = "max")]
            public int Max { get; set; }
        }
    }
}
