#region

using Newtonsoft.Json;

using FenroZo.Code.DataTypes.Api;

#endregion

namespace FenroZo.Code.API.Requests
{
    /// <summary>
    /// First step of the challenge login; {0} is the user name. It does not require auth, so
    /// SendRequest starts no nested login for it.
    /// </summary>
    internal class ChallengeTokenApi : Api
    {
        public ChallengeTokenApi()
        {
            Request = "token/token/{0}";
        }
    }

    internal class DynamicServerApi : Api
    {
        public DynamicServerApi()
        {
            Request = "server";
        }
    }

    /// <summary>
    /// Get the latest official version of LorbeRel Client
    /// </summary>
    public class LatestVersionApi : Api
    {
        /// <summary>
        /// Get the latest official version of LorbeRel Client
        /// </summary>
        public LatestVersionApi()
        {
            Request = "version/check";
        }
    }

    /// <summary>
    /// POST request. Create it with ApiBase.Create&lt;LogSubmitApi&gt;(body) so the single
    /// parameter becomes the form body; the path has no placeholders.
    /// </summary>
    public class LogSubmitApi : Api
    {
        public LogSubmitApi()
        {
            Request = "log/submit";
            Method = ApiMethod.Post;
        }
    }

    internal class ProxyTestApi : Api
    {
        public ProxyTestApi()
        {
            Request = "proxy/test";
        }
    }

    /// <summary>
    /// RequiresAuth makes SendRequest log in first when no token is held, then send the token as
    /// the nToken header.
    /// </summary>
    internal class RequestTrialApi : Api
    {
        public RequestTrialApi()
        {
            RequiresAuth = true;
            Request = "trial/start";
        }
    }

    internal class SmartDnsApi : Api
    {
        public SmartDnsApi()
        {
            Request = "dns/smart";
        }
    }

    internal class UserDataByTokenApi : Api
    {
        public UserDataByTokenApi()
        {
            RequiresAuth = true;
            Request = "user/databytoken";
        }
    }

    internal class UserLoginApi : Api
    {
        public UserLoginApi()
        {
            RequiresAuth = true;
            Request = "user/login";
        }
    }

    /// <summary>
    /// {0} is the challenge token and {1} the Hash.Password result. It is read as
    /// GetData&lt;bool&gt;, so a failed request also reads as false.
    /// </summary>
    internal class VerifyChallengeApi : Api
    {
        public VerifyChallengeApi()
        {
            Request = "token/verify/{0}/{1}";
        }
    }

    /// <summary>
    /// Check the official version against a passed revision number of any application.
    /// </summary>
    public class VersionCheckApi : Api
    {
        /// <summary>
        /// Check the official version against a passed revision number of any application.
        /// </summary>
        public VersionCheckApi()
        {
            // {0} is the revision number to compare.
            Request = "version/check/{0}";
        }
    }

    /// <summary>
    /// Get latest updates for the application
    /// </summary>
    public class NewsApi : Api
    {
        /// <summary>
        /// Get latest updates for the application
        /// </summary>
        public NewsApi()
        {
            Request = "news/new";
        }
    }

    /// <summary>
    /// Use this endpoint to get the load of a server on the lorberel network
    /// </summary>
    public class ServerLoadApi : Api
    {
        /// <summary>
        /// Use this endpoint to get the load of a server on the lorberel network
        /// </summary>
        public ServerLoadApi()
        {
            // {0} selects the server.
            Request = "server/stats/{0}";
        }
    }

    /// <summary>
    /// Gets server stats (load) of all servers with their name as the dictionary key.
    /// </summary>
    public class ServerStatsApi : Api
    {
        /// <summary>
        /// Gets server stats (load) of all servers with their name as the dictionary key.
        /// </summary>
        public ServerStatsApi()
        {
            Request = "server/stats";
        }
    }

    /// <summary>
    /// Get the users current external ip address
    /// </summary>
    public class UserAddressApi : Api
    {
        /// <summary>
        /// Get the users current external ip address
        /// </summary>
        public UserAddressApi()
        {
            Request = "user/address";
        }
    }

    /// <summary>
    /// Get user information on an LorbeRel account
    /// </summary>
    public class UserDataApi : Api
    {
        /// <summary>
        /// Get user information on an LorbeRel account
        /// </summary>
        public UserDataApi()
        {
            // {0} selects the user.
            Request = "user/data/{0}";
        }
    }
}
