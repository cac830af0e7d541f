// Stand-in for the provider's web API, which cannot be had here. An HttpListener on 127.0.0.1
// answers the requests the client makes, from the data folder beside it: servers.json, news.json,
// version.txt, smartdns.json and profiles/ (one .ovpn a server domain and protocol). Accounts are
// only those given to it, trial accounts among them, and each has no time left unless a test's
// own call gives it some.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class Server
    {
        private class Account
        {
            public string Password;
            public bool Trial;
            public int Seconds;
        }

        private class Challenge
        {
            public string User;
            public string Key;
            public string Salt;
            public bool SignedIn;
        }

        private readonly HttpListener Listener = new HttpListener();
        private readonly string Data;
        private readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Challenge> Tokens = new Dictionary<string, Challenge>();
        private readonly byte[] Zip;

        /// <summary>
        /// Submitted logs under the token each submission was answered with.
        /// </summary>
        public readonly Dictionary<string, string> Logs = new Dictionary<string, string>();

        /// <summary>
        /// Hex SHA-256 of the profile bundle; sent as its ETag.
        /// </summary>
        public readonly string ETag;

        public Server(int port, string dataFolder)
        {
            Data = dataFolder;
            Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            Zip = ZipProfiles();
            using (var sha = SHA256.Create())
            {
                ETag = Hex(sha.ComputeHash(Zip));
            }
        }

        public void AddAccount(string name, string password, bool trial = false)
        {
            lock (Accounts)
            {
                Accounts[name] = new Account { Password = password, Trial = trial };
            }
        }

        public void GiveTime(string name, int seconds)
        {
            lock (Accounts)
            {
                Accounts[name].Seconds = seconds;
            }
        }

        public void Start()
        {
            Listener.Start();
            new Thread(() =>
            {
                while (Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = Listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string[] path = request.RawUrl.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = path[0] + "/" + (path.Length > 1 ? path[1] : "");
            object answer;
            lock (Accounts)
            {
                answer = Route(route, path, request);
            }

            if (answer is int)
            {
                response.StatusCode = (int)answer;
            }
            else if (answer is byte[])
            {
                response.Headers["ETag"] = ETag;
                response.ContentType = "application/zip";
                if (request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write((byte[])answer, 0, ((byte[])answer).Length);
                }
            }
            else
            {
                var body = Encoding.UTF8.GetBytes(answer as string ?? JsonConvert.SerializeObject(answer));
                response.ContentType = "application/json";
                response.OutputStream.Write(body, 0, body.Length);
            }
            response.Close();
        }

        /// <summary>
        /// A string is sent as it is, a byte[] as the bundle, an int as a status code and anything
        /// else as JSON.
        /// </summary>
        private object Route(string route, string[] path, HttpListenerRequest request)
        {
            Challenge signedIn;
            switch (route)
            {
                case "token/token":
                    var challenge = new Challenge { User = path[2], Key = Random(), Salt = Random() };
                    var token = Random();
                    Tokens[token] = challenge;
                    return new { token = token, key = challenge.Key, salt = challenge.Salt };
                case "token/verify":
                    Challenge asked;
                    Account account;
                    if (!Tokens.TryGetValue(path[2], out asked) || !Accounts.TryGetValue(asked.User, out account))
                    {
                        return false;
                    }
                    asked.SignedIn = path[3] == PasswordHash(account.Password, asked.Salt, asked.Key);
                    return asked.SignedIn;
                case "user/login":
                case "user/databytoken":
                    if (request.Headers["nToken"] == null || !Tokens.TryGetValue(request.Headers["nToken"], out signedIn) || !signedIn.SignedIn)
                    {
                        return 401;
                    }
                    if (route == "user/login")
                    {
                        return true;
                    }
                    return new
                    {
                        trial = Accounts[signedIn.User].Trial,
                        expires = Accounts[signedIn.User].Seconds,
                        devices = new { current = Tokens.Values.Count(t => t.SignedIn && t.User == signedIn.User), max = 5 }
                    };
                case "user/address":
                    return request.RemoteEndPoint.Address.ToString();
                case "version/check":
                    return MajorMinor(File.ReadAllText(Path.Combine(Data, "version.txt")).Trim()) > MajorMinor(path[2]);
                case "news/new":
                    return JObject.Parse(File.ReadAllText(Path.Combine(Data, "news.json")));
                case "dns/smart":
                    return JArray.Parse(File.ReadAllText(Path.Combine(Data, "smartdns.json")));
                case "server/":
                    return Servers();
                case "server/stats":
                    var stats = Servers().ToDictionary(s => (string)s["domain"], s => new { percent = (int)s["load"] });
                    if (path.Length > 2)
                    {
                        return stats.ContainsKey(path[2]) ? (object)stats[path[2]] : 404;
                    }
                    return stats;
                case "log/submit":
                    string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    var logToken = Random();
                    Logs[logToken] = HttpUtility.ParseQueryString(form)["data"];
                    return logToken;
                case "files/zipv2":
                    return Zip;
                default:
                    return 404;
            }
        }

        private JArray Servers()
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(Data, "servers.json")));
        }

        private byte[] ZipProfiles()
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    // Subfolders go in as a folder entry followed by their files, as zip tools write them
                    string profiles = Path.Combine(Data, "profiles");
                    foreach (var file in Directory.GetFileSystemEntries(profiles, "*", SearchOption.AllDirectories).OrderBy(f => f))
                    {
                        bool folder = Directory.Exists(file);
                        var entry = zip.CreateEntry(file.Substring(profiles.Length + 1).Replace(Path.DirectorySeparatorChar, '/') + (folder ? "/" : ""));
                        entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                        if (folder)
                        {
                            continue;
                        }
                        using (var stream = entry.Open())
                        {
                            var bytes = File.ReadAllBytes(file);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                return memory.ToArray();
            }
        }

        /// <summary>
        /// The provider's rule: SHA-512 of salt and password as UTF-8, then SHA-512 of that hex and
        /// the key, both as lower-case hex.
        /// </summary>
        private static string PasswordHash(string password, string salt, string key)
        {
            using (var sha = SHA512.Create())
            {
                string first = Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
                return Hex(sha.ComputeHash(Encoding.ASCII.GetBytes(first + key)));
            }
        }

        private static int MajorMinor(string version)
        {
            var parts = version.Split('.');
            return int.Parse(parts[0]) * 1000000 + int.Parse(parts[1]);
        }

        private static string Random()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return Hex(bytes);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
