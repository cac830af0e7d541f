/*
 * Sends HTTP requests to the configured API address and turns the replies into typed values. Each
 * request type is an Api subclass whose constructor sets a format template, a method and whether
 * it needs auth. ApiBase.Create builds one and fills either its arguments or its post body, then
 * GetData runs SendRequest and converts the body it returns. SendRequest fills the template with
 * escaped arguments, fetches a login token first when the type needs auth, and on a 401 clears the
 * token and tries again. The static constructor sets process-wide connection and certificate rules
 * before the first Api is used.
 */
#region

using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using FenroZo.Code.DataTypes;
using FenroZo.Code.DataTypes.Api;
using FenroZo.Code.Handlers;
using FenroZo.Code.Helpers;

#endregion

namespace FenroZo.Code.API
{
    public static class ApiBase
    {
        public static T Create<T>() where T : Api, new()
        {
            return new T();
        }

        /// <summary>
        /// For a Post type only param[0] is used, as the body; for other types every value becomes
        /// a template argument.
        /// </summary>
        public static T Create<T>(params string[] param) where T : Api, new()
        {
            T a = new T();

            if (a.Method == ApiMethod.Post)
            {
                a.PostData = param[0];
            }
            else
            {
                a.SetArgs(param);
            }

            return a;
        }
    }

    public class Api
    {
        public ApiMethod Method;

        protected string Base = Configuration.ApiAddress;

        protected string[] Args = new string[] { };

        protected string Request;

        protected bool RequiresAuth;

        /// <summary>
        /// Counts 401 retries on this instance and is never reset, so the limit applies across the
        /// object's whole life.
        /// </summary>
        protected int TryCount;

        protected WebProxy Proxy;

        public string PostData = "";

        /// <summary>
        /// ServicePointManager settings are global, so they also apply to every other
        /// HttpWebRequest in the process.
        /// </summary>
        static Api()
        {
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.CheckCertificateRevocationList = true;
            ServicePointManager.DefaultConnectionLimit = 10;

            // A certificate passes if it equals one in Configuration.KnownCerts, even when there
            // are policy errors; any other certificate passes only when there are no policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate(
                object sender,
                X509Certificate certification,
                X509Chain chain,
                System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                var accepted = false;
                foreach(var cert in Configuration.KnownCerts)
                {
                    if(cert.Equals(certification))
                    {
                        accepted = true;
                        break;
                    }
                }

                return accepted || sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };
        }

        public Api SetProxy(WebProxy Proxy)
        {
            this.Proxy = Proxy;
            return this;
        }

        protected string SendRequest(bool logData = true)
        {
            var jobId = JobID.Get();

            // With logging off, the raw template is logged instead of the filled query, so
            // argument values such as the password hash sent to the verify request stay out of the
            // log.
            Log.Add(LogType.Debug, jobId, "Request: {0}", logData ? Query() : this.Request);

            // Both nested requests pass false so their replies are not logged; if either fails,
            // Login.Token stays null and the request below is sent without the nToken header.
            if(RequiresAuth && Login.Token == null)
            {
                var challengeToken = ApiBase.Create<Requests.ChallengeTokenApi>(Login.UserName).GetData<ChallengeToken>(false);
                if(challengeToken == null)
                {
                    return null;
                }

                var password = Hash.Password(Login.Password, challengeToken.Salt, challengeToken.Key);
                var challengeResult = ApiBase.Create<Requests.VerifyChallengeApi>(challengeToken.Token, password).GetData<bool>(false);
                if(challengeResult)
                {
                    Login.Token = challengeToken.Token;
                }
            }

            var URL = string.Format(Configuration.Locale, "{0}{1}", Base, Query());

            try
            {
                var Request = (HttpWebRequest)WebRequest.Create(URL);
                Request.KeepAlive = false;
                Request.UserAgent = GetUserAgent();
                Request.ProtocolVersion = HttpVersion.Version11;

                // disable proxy, breaks things!
                Request.Proxy = null;

                if(RequiresAuth && Login.Token != null)
                {
                    Request.Headers.Add("nToken", Login.Token);
                }

                if(Method == ApiMethod.Post)
                {
                    Request.Method = "POST";
                    // ContentLength is the UTF-8 byte count, not the character count, because the
                    // body is written as UTF-8 bytes.
                    Request.ContentLength = System.Text.Encoding.UTF8.GetByteCount(PostData);
                    Request.ContentType = "application/x-www-form-urlencoded";
                    var oStream = Request.GetRequestStream();
                    var requestBody = System.Text.Encoding.UTF8.GetBytes(PostData);
                    oStream.Write(requestBody, 0, requestBody.Length);
                    oStream.Close();
                }

                var Response = (HttpWebResponse)Request.GetResponse();

                var Stream = Response.GetResponseStream();
                var Reader = new StreamReader(Stream);
                var Content = Reader.ReadToEnd();
                // Closing the reader closes the stream and the response with it.
                Reader.Close();

                if(Content != null && logData)
                {
                    Log.Debug(jobId, Content.EscapeBrackets());
                }
                else
                {
                    Log.Debug(jobId, "*null*");
                }

                return Content;
            }
            catch(WebException e)
            {
                // With no response object there is no status code to check, so the error is logged
                // and null is returned.
                if(e.Response == null)
                {
                    Log.Exception(e, jobId);
                    return null;
                }

                switch(((HttpWebResponse)e.Response).StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    {
                        Login.Token = null;
                        // The retry reruns all of SendRequest, so an auth type repeats the
                        // challenge. TryCount becomes 1 and then 2 with a retry each time; the
                        // third 401 makes it 3 and returns null.
                        return ++TryCount < 3 ? SendRequest(logData) : null;
                    }
                    default:
                    {
                        Log.Exception(e, jobId);
                        break;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Exception(e);
            }

            return null;
        }

        public void SetArgs(string[] Args)
        {
            this.Args = Args;
        }

        protected string Query()
        {
            // Each argument is URI-escaped and a null one becomes empty, so "a b" fills {0} as
            // "a%20b"; a null Args array counts as no arguments.
            return string.Format(Configuration.Locale, Request, Array.ConvertAll(this.Args ?? new string[] { }, Arg => Uri.EscapeDataString(Arg ?? "")));
        }

        public T GetData<T>(bool logData = true)
        {
            var data = SendRequest(logData);

            if(data == null)
            {
                // A failed request gives default(T): null for classes, false for bool and 0 for
                // numbers.
                return default(T);
            }

            var typeName = typeof(T).ToString();

            // Strings skip JSON parsing, so plain-text replies come back unchanged; floats are
            // parsed with the current culture.
            if(typeName == "System.String")
            {
                return (T)(object)data;
            }
            if(typeName == "System.Single")
            {
                return (T)(object)float.Parse(data);
            }

            // Every other type is read as JSON, so a body that is not JSON throws here instead of
            // returning default.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
        }

        private static string GetUserAgent()
        {
            return string.Concat("FenroZo_", Configuration.VersionString, " windows/", Environment.OSVersion);
        }
    }
}
