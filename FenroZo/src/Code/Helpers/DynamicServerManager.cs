/*
 * Builds the client's lists of dynamically provided VPN servers by syncing a zipped set of OpenVPN
 * config files and pairing them with server details fetched from a web API.
 * DynamicServerManagerInit drives the whole flow. It sends a HEAD request for the zip's Etag. Only
 * when that differs from the Etag saved in the ini file does it download the zip, empty the
 * dynamic config folder, unpack the zip there and store the new Etag. It then fetches the server
 * list as JSON, sorts the servers into six category groups plus one group with a single pick per
 * country, and turns a server into a VpnServer only when a matching .ovpn file exists on disk.
 * Each stage logs its failure and rethrows, so a failed step stops the steps after it.
 */
namespace FenroZo.Code.Helpers
{
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;
    using FenroZo.Code.API;
    using FenroZo.Code.API.Requests;
    using FenroZo.Code.DataTypes;
    using FenroZo.Code.Handlers;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;

    /// <summary>
    /// Keeps no state of its own: its results go into Configuration.ServersDynamic and
    /// Configuration.ServersByCountry, and the config version goes into
    /// Configuration.LatestEtagForDynamicConfigs and the ini file.
    /// </summary>
    public static class DynamicServerManager
    {
        /// <summary>
        /// Creates the dynamic server collection..
        /// </summary>
        public static void DynamicServerManagerInit()
        {
            List<DynamicServer> rawDynamicServers = new List<DynamicServer>();
            // Both lists are replaced with new empty ones before anything can fail, so a call that
            // throws before the groups are built leaves them empty rather than holding the
            // previous run's servers.
            Configuration.ServersDynamic = new List<ServerGroup>();
            Configuration.ServersByCountry = new List<ServerGroup>();
            string latestEtag = string.Empty;

            #region Extract latest Etag from 'https://api.lorberel.com/files/zipv2'

            try
            {
                // GetLatestConfigEtag returns an empty string instead of null when the header is
                // missing, so this check turns a missing header into an error. Without an Etag
                // there is no name for the zip file and nothing to compare with the saved version.
                latestEtag = GetLatestConfigEtag();
                if (string.IsNullOrEmpty(latestEtag))
                {
                    throw new Exception("Downloaded 'Etag' configuration version number is empty!");
                }
            }
            catch (Exception ex)
            {
                Log.Add(LogType.Error, "Unable to load the latest version of 'Etag' for server fingerprints... Dynamic servers will not work");
                Log.Exception(ex);
                // Rethrowing stops initialisation here, so no server lists are built when the
                // config version can't be read.
                throw ex;
            }

            #endregion Extract latest Etag from 'https://api.lorberel.com/files/zipv2'

            #region Download latest dynamic server config files

            // if latest version of configuration is not the same as already saved in the config.ini file
            if (Configuration.LatestEtagForDynamicConfigs != latestEtag)
            {
                try
                {
                    // The zip is saved in the current working directory under the Etag value plus
                    // ".zip". The unzip and delete steps below open that same relative name, so
                    // the working directory must not change in between.
                    DownloadLatestConfigs(latestEtag);
                }
                catch (Exception ex)
                {
                    Log.Add(LogType.Error, "Unable to load the latest version of 'Etag' for server config fingerprints...");
                    Log.Exception(ex);
                    // A failed download leaves the old config files and the old saved Etag in
                    // place, so the next run tries the download again.
                    throw ex;
                }

                // delete old 'configDynamic' folder items, bu not folder itself
                if (Directory.Exists(Configuration.OpenVPNConfigDynamic))
                {
                    // Clearing the folder stops files from an older set from lingering beside the
                    // new one. Only files directly in the folder are deleted; subfolders and their
                    // contents stay.
                    Log.Add(LogType.Info, "Deleting old configuration files from 'dynamicConfig' folder..");
                    try
                    {
                        // get directory
                        string[] files = Directory.GetFiles(Configuration.OpenVPNConfigDynamic);

                        // for each file remove
                        foreach (string file in files)
                        {
                            // A file that can't be deleted throws and aborts the update before the
                            // new set is unpacked. The saved Etag then stays old, so the next run
                            // repeats the whole update.
                            File.Delete(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Add(LogType.Error, "Unable to delete old configuration files!");
                        Log.Exception(ex);
                        throw ex;
                    }
                    Log.Add(LogType.Info, "Deleted old configuration files!");
                }

                // unzip config files to 'configDynamic' folder
                try
                {
                    Log.Add(LogType.Info, "Unzipping latest configuration files..");

                    // extract everything from zip
                    using (ZipFile zf = new ZipFile(latestEtag + ".zip"))
                    {
                        // The folder is turned into a full path so that it and each entry's full
                        // path, also passed through GetFullPath, can be compared as plain strings
                        // in IsPathInsideFolder. An empty setting means the current directory.
                        string configFolder = string.IsNullOrEmpty(Configuration.OpenVPNConfigDynamic)
                            ? Directory.GetCurrentDirectory()
                            : Path.GetFullPath(Configuration.OpenVPNConfigDynamic);

                        foreach (ZipEntry zipEntry in zf)
                        {
                            string currentFile = zipEntry.Name;
                            // A folder entry has no content; its folder is made with its files.
                            if (!zipEntry.IsFile)
                            {
                                continue;
                            }

                            // Manipulate the output filename here as desired.
                            String fullPath = Path.GetFullPath(Path.Combine(configFolder, currentFile.Replace(".", "_").Replace("_ovpn", ".ovpn")));
                            // Catches names that still resolve outside the folder, such as a
                            // rooted name, which Path.Combine returns unchanged in place of the
                            // folder path. Such an entry is logged and skipped, never written.
                            if (!IsPathInsideFolder(fullPath, configFolder))
                            {
                                Log.Add(LogType.Error, "Skipping configuration entry outside of the 'configDynamic' folder: " + currentFile);
                                continue;
                            }

                            var buffer = new byte[4096]; // 4K is optimum

                            // The stream decompresses the entry's bytes as the copy below reads
                            // them.
                            var zipStream = zf.GetInputStream(zipEntry);

                            string directoryName = Path.GetDirectoryName(fullPath);
                            bool directoryExists = Directory.Exists(directoryName);
                            // Entries inside zip subfolders get those subfolders created here,
                            // because folder entries themselves were skipped above.
                            if (directoryName.Length > 0 && !directoryExists)
                            {
                                Directory.CreateDirectory(directoryName);
                            }

                            // Unzip file the file in buffered chunks.
                            using (FileStream streamWriter = File.Create(fullPath))
                            {
                                // File.Create replaces any existing file of the same name, so when
                                // two entries rewrite to the same name only the later one remains.
                                StreamUtils.Copy(zipStream, streamWriter, buffer);
                            }
                        }
                    }

                    Log.Add(LogType.Info, "Latest configuration files unzipped successfully!");
                }
                catch (Exception ex)
                {
                    Log.Add(LogType.Error, "Unable to unzip latest configuration files!");
                    Log.Exception(ex);
                    // If unpacking fails partway, the folder holds a partial set and the saved
                    // Etag is not updated, so the next run downloads and unpacks again.
                    throw ex;
                }

                // delete downloaded config zip
                try
                {
                    Log.Add(LogType.Info, "Deleting the downloaded config file..");
                    // The zip is not needed once unpacked. A failure here still throws, which also
                    // leaves the Etag unsaved.
                    File.Delete(latestEtag + ".zip");
                    Log.Add(LogType.Info, "Downloaded config file deleted!");
                }
                catch (Exception ex)
                {
                    Log.Add(LogType.Error, "Unable to unzip latest configuration files!");
                    Log.Exception(ex);
                    throw ex;
                }

                // save latest Etag
                Configuration.LatestEtagForDynamicConfigs = latestEtag;
                // The Etag is stored only after download, unpacking and zip removal have all
                // succeeded. This ordering is what makes any earlier failure repeat the whole
                // update on the next run.
                AdvIniParser.Set("latest_etag", Configuration.LatestEtagForDynamicConfigs);
                AdvIniParser.Save();
            }
            #endregion Download latest dynamic server config files

            #region Download latest server info from API

            // query dynamic servers from API
            try
            {
                Log.Add(LogType.Info, "Downloading latest server information..");
                // GetServerInfo returns the servers sorted by country and then by ascending load.
                // The buckets below are filled in that order, so each keeps it.
                rawDynamicServers = GetServerInfo();
                Log.Add(LogType.Info, "Latest server information downloaded!");
            }
            catch (Exception ex)
            {
                Log.Add(LogType.Error, "Unable to download the latest server information!");
                Log.Exception(ex);
                throw ex;
            }

            #endregion Download latest server info from API

            #region make Dynamic server from queried serverinfo

            // create list of available server groups from
            List<DynamicServer> serverInfoAntiDDoS = new List<DynamicServer>();
            // Six buckets, one for each group added to ServersDynamic below.
            List<DynamicServer> serverInfoTV = new List<DynamicServer>();
            List<DynamicServer> serverInfoDouble = new List<DynamicServer>();
            List<DynamicServer> serverInfoOnion = new List<DynamicServer>();
            List<DynamicServer> serverInfoStandard = new List<DynamicServer>();
            List<DynamicServer> serverInfoDedicatedIP = new List<DynamicServer>();
            foreach (var server in rawDynamicServers)
            {
                // Only the first category decides the bucket. A server that is null, or has no
                // first category or category name, is dropped here and appears in no group,
                // including the per-country list.
                if (server != null && server.categories != null && server.categories.Length > 0 && server.categories[0] != null && server.categories[0].name != null)
                {
                    // Matching is exact and case-sensitive on the names the API sends, which
                    // differ slightly from the group titles used below; for example "Ultra fast
                    // TV" feeds the group titled "Ultra Fast TV".
                    switch (server.categories[0].name)
                    {
                        case "Standard VPN servers":
                            serverInfoStandard.Add(server);
                            break;

                        case "Dedicated IP servers":
                            serverInfoDedicatedIP.Add(server);
                            break;

                        case "Ultra fast TV":
                            serverInfoTV.Add(server);
                            break;

                        case "Double VPN":
                            serverInfoDouble.Add(server);
                            break;

                        case "Onion over VPN":
                            serverInfoOnion.Add(server);
                            break;

                        case "Anti DDoS":
                            serverInfoAntiDDoS.Add(server);
                            break;

                        default:
                            // Any first category not listed here, including one spelled
                            // differently, lands in the standard group and so also takes part in
                            // the per-country pick.
                            serverInfoStandard.Add(server);
                            break;
                    }
                }
            }

            // The groups are added in this fixed order, and each one is added even when empty, so
            // ServersDynamic receives six groups on each successful call.
            List<ServerGroup> svg = new List<ServerGroup>();
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Anti DDoS", serverInfoAntiDDoS));
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Ultra Fast TV", serverInfoTV));
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Double VPN", serverInfoDouble));
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Onion over VPN", serverInfoOnion));
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Dedicated IP servers", serverInfoDedicatedIP));
            svg.Add(CreateServerGroupFromJsonDynamicServerInfo("Standard VPN", serverInfoStandard));

            Configuration.ServersDynamic.AddRange(svg);

            // create list where there is only one server per country..
            var serversByCountry = serverInfoStandard
                .GroupBy(server => server.country)
                .Select(groups => groups
                    .OrderBy(s => s.load)
                    .Take(5)
                    .OrderBy(s => Guid.NewGuid())
                    .First());

            // add the server list by country
            ServerGroup svb = new ServerGroup();
            svb.Title = "Choose country..";
            svb.Servers = new List<VpnServer>();
            // serversByCountry is a deferred LINQ query, so the grouping and the random pick run
            // only now, as this loop enumerates it. For each country, the five lowest-load
            // standard servers are kept and one is taken at random by sorting them on fresh Guids.
            // With loads 10, 20, 30, 40, 50 and 60 the pick is one of the first five; a country
            // with two servers picks either one. Each country group has at least one server, so
            // First never runs on an empty set.
            foreach (var server in serversByCountry)
            {
                // Passing false puts the country name in the title instead of the server name. If
                // the picked server's config file is missing, it is skipped and its country is
                // left out; no other candidate from that country is tried.
                VpnServer v = MakeVpnServerEntryFromDynamicEntry(server, false);
                if (v != null)
                {
                    svb.Servers.Add(v);
                }
            }

            // ServersByCountry ends up holding just this one group.
            Configuration.ServersByCountry.Add(svb);

            #endregion make Dynamic server from queried serverinfo
        }

        #region helper methods

        /// <summary>
        /// Creates a ServerGroup from query results from api via CreateServerGroupFromQueryResult.
        /// </summary>
        /// <param name="title">Title to use for group.</param>
        /// <param name="dynamicServerList">list of servers in json query result format.</param>
        /// <param name="preferServerNameInTheTitle">by default will read ServerName from json response and prefer it else will use country name</param>
        /// <returns>
        /// Returns a server group from queryresult from name.lorberel.com.
        /// </returns>
        private static ServerGroup CreateServerGroupFromJsonDynamicServerInfo(string title, List<DynamicServer> dynamicServerList, bool preferServerNameInTheTitle = true)
        {
            ServerGroup svg = new ServerGroup();
            svg.Title = title;
            svg.Servers = new List<VpnServer>();

            foreach (var server in dynamicServerList)
            {
                // A server with no config file on disk comes back null and is left out, so a group
                // can hold fewer servers than were sorted into it.
                VpnServer v = MakeVpnServerEntryFromDynamicEntry(server, preferServerNameInTheTitle);
                if (v != null)
                {
                    svg.Servers.Add(v);
                }
            }

            return svg;
        }

        /// <summary>
        /// Makes normal server name format used by the client from dynamic format used by lorberel and that used by apps (it does not ues flags, it wsers ,ovpn)
        /// From de306.lorberel.com to de306_lorberel_com.
        /// </summary>
        /// <param name="ds">Json deserialized object contain dynamic server information retrieved from api.lorberel.com.</param>
        /// <param name="useNameInsteadOfCountryInTheTitle">instructs method to use the ServerName field from the json deserialized object or the country name otherwise..</param>
        /// <returns>
        /// Returns a VpnServer compatible with current client.
        /// </returns>
        private static VpnServer MakeVpnServerEntryFromDynamicEntry(DynamicServer ds, bool useNameInsteadOfCountryInTheTitle = true)
        {
            // ds.features, ds.flag and ds.domain are read directly, so each server from the API is
            // expected to carry them.
            if (ds != null)
            {
                bool supportsTcp = ds.features.openvpn_tcp;
                bool supportsUdp = ds.features.openvpn_udp;
                ProtocolSupport ps = ProtocolSupport.TCP;

                // When both protocols are supported, TCP and UDP are combined as flags. A server
                // marked for neither falls to the else branch and is treated as UDP: openvpn_tcp
                // false and openvpn_udp false give ProtocolSupport.UDP.
                if (supportsTcp && supportsUdp)
                {
                    ps = ProtocolSupport.TCP | ProtocolSupport.UDP;
                }
                else if (supportsTcp && !supportsUdp)
                {
                    ps = ProtocolSupport.TCP;
                }
                else
                {
                    ps = ProtocolSupport.UDP;
                }

                // Keyword bonuses come first in the list, and category markers (Onion, DoubleVPN)
                // are appended after them.
                List<ServerSpecial> serverSpecialCategoryList = ExtractSpecialServerBonuses(ds);

                serverSpecialCategoryList.AddRange(ExtractServerCategories(ds));

                // update flag format, one is thier and other is mine:D
                string flagFormat = ds.flag.ToLowerInvariant();
                // The flag code is lowercased and two codes are mapped to the client's own codes.
                // Every other code passes through lowercased.
                switch (flagFormat)
                {
                    case "qn":
                        flagFormat = "at";
                        break;

                    case "qm":
                        flagFormat = "se";
                        break;
                }

                // The same dot-to-underscore rule as the unzip step; "de306.lorberel.com" becomes
                // "de306_lorberel_com".
                string formatedDomain = ds.domain.Replace(".", "_");

                // check if tcp or udp configuration file exists
                if (File.Exists(Path.Combine(Configuration.OpenVPNConfigDynamic, formatedDomain + "_tcp443.ovpn")) ||
                    File.Exists(Path.Combine(Configuration.OpenVPNConfigDynamic, formatedDomain + "_udp1194.ovpn")))
                {
                    // Either the "_tcp443" or the "_udp1194" file is enough. The protocols in ps
                    // come from the API features and are not checked against which of the two
                    // files exists. The third argument is the underscored form used in file names;
                    // the fourth is the domain as the API gives it.
                    return new VpnServer(
                        flagFormat,
                        useNameInsteadOfCountryInTheTitle ? ds.name : ds.country,
                        formatedDomain,
                        ds.domain,
                        ps,
                        serverSpecialCategoryList,
                        false,
                        false);
                }
            }

            // Callers skip a null result, so a server without a matching file simply drops out of
            // the lists.
            Log.Add(LogType.Info, ds.name + " configuration files were not found in the 'configDynamic' folder.. Servers not added!");
            return null;
        }

        /// <summary>
        /// Parses dynamic server information retrieved from api.lorberel.com looking for 'Onion over VPN' and 'DoubleVPN'.
        /// string were discovered by hapharzardly intrument black box testing.
        /// </summary>
        /// <param name="ds">Json deserialized object contain dynamic server information retrieved from api.lorberel.com.</param>
        /// <returns>
        /// returns a list of special categories for server a ServerSpecial.Onion or ServerSpecial.DoubleVPN.
        /// </returns>
        private static List<ServerSpecial> ExtractServerCategories(DynamicServer ds)
        {
            // Servers reach this method only through the grouping in DynamicServerManagerInit,
            // which has already required a non-null categories array. The array is scanned twice
            // so that every Onion marker comes before every DoubleVPN marker, and a server with
            // both kinds of category gets both.
            List<ServerSpecial> serverSpecialList = new List<ServerSpecial>();

            foreach (var category in ds.categories)
            {
                // Contains is a case-sensitive substring test, so any category whose name includes
                // the phrase counts. A server with two such categories gets Onion twice.
                if (category.name.Contains("Onion over VPN"))
                {
                    serverSpecialList.Add(ServerSpecial.Onion);
                }
            }

            foreach (var category in ds.categories)
            {
                if (category.name.Contains("Double VPN"))
                {
                    serverSpecialList.Add(ServerSpecial.DoubleVPN);
                }
            }

            return serverSpecialList;
        }

        /// <summary>
        /// Parses dynamic server information retrieved from api.lorberel.com looking for P2P,Netflix and a bunch of other keyworks.
        /// string were discovered by hapharzardly intrument black box testing.
        /// </summary>
        /// <param name="ds">Json deserialized object contain dynamic server information retrieved from api.lorberel.com.</param>
        /// <returns>
        /// returns a list of special categories for server as defined in ServerSpecial..
        /// </returns>
        private static List<ServerSpecial> ExtractSpecialServerBonuses(DynamicServer ds)
        {
            // Always returns a list, empty when ds or its keywords are null, so the caller can
            // call AddRange on it directly.
            List<ServerSpecial> serverSpecialList = new List<ServerSpecial>();

            if (ds != null && ds.search_keywords != null)
            {
                // Each keyword is matched exactly and case-sensitively, and keywords not listed
                // are ignored. Several keywords can map to one value, and each value is added at
                // most once, in the order its first keyword appears. For example, the keywords
                // "Download", "P2P" and "Other" give just [P2P].
                foreach (var server in ds.search_keywords)
                {
                    switch (server)
                    {
                        // Here continue moves on to the next keyword of the foreach rather than
                        // leaving the switch. On a repeat it has the same effect as break; a few
                        // cases make the same check with an if instead.
                        case "ABC (US)":
                        case "ABC in Australia":
                        case "ABC in the United States":

                                if (serverSpecialList.Contains(ServerSpecial.ABCiView))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.ABCiView);
                            break;

                        case "AXN":
                            if (!serverSpecialList.Contains(ServerSpecial.AXN))
                            {
                                    serverSpecialList.Add(ServerSpecial.AXN);
                            }

                            break;

                        case "BBC":

                                if (serverSpecialList.Contains(ServerSpecial.BBC))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.BBC);
                            break;

                        // All five of these keywords mark the single P2P value.
                        case "BitTorrent":
                        case "Download":
                        case "P2P":
                        case "Torrents":
                        case "uTorrent":
                                if (serverSpecialList.Contains(ServerSpecial.P2P))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.P2P);
                            break;

                        case "Brazil MTV":

                                if (serverSpecialList.Contains(ServerSpecial.BrazilMTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.BrazilMTV);
                            break;

                        case "Canal 13 in Chile":

                                if (serverSpecialList.Contains(ServerSpecial.Canal_13))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Canal_13);
                            break;

                        case "FOUR in New Zealand":

                                if (serverSpecialList.Contains(ServerSpecial.FOUR))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.FOUR);
                            break;

                        case "France TV":

                                if (serverSpecialList.Contains(ServerSpecial.FranceTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.FranceTV);
                            break;

                        case "HKTV":

                                if (serverSpecialList.Contains(ServerSpecial.HKTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.HKTV);
                            break;

                        case "Hulu":

                                if (serverSpecialList.Contains(ServerSpecial.Hulu))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Hulu);
                            break;

                        case "Mako TV":

                                if (serverSpecialList.Contains(ServerSpecial.MakoTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.MakoTV);
                            break;

                        case "Netflix":

                                if (serverSpecialList.Contains(ServerSpecial.Netflix))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Netflix);
                            break;

                        case "ORF":

                                if (serverSpecialList.Contains(ServerSpecial.Orf))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Orf);
                            break;

                        case "ORT":

                                if (serverSpecialList.Contains(ServerSpecial.Ort))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Ort);
                            break;

                        case "Plus 7 in Australia":

                                if (serverSpecialList.Contains(ServerSpecial.Plus7))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Plus7);
                            break;

                        case "Polsat":

                                if (serverSpecialList.Contains(ServerSpecial.Polsat))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Polsat);
                            break;

                        case "Pro TV":

                                if (serverSpecialList.Contains(ServerSpecial.Protv))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Protv);
                            break;

                        case "Puls4":

                                if (serverSpecialList.Contains(ServerSpecial.Puls4))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Puls4);
                            break;

                        case "RUV TV":

                                if (serverSpecialList.Contains(ServerSpecial.RUVTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.RUVTV);
                            break;

                        case "Rai TV":

                                if (serverSpecialList.Contains(ServerSpecial.Rai))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Rai);
                            break;

                        case "Rede Bandeirantes":

                                if (serverSpecialList.Contains(ServerSpecial.RedeBandeirantes))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.RedeBandeirantes);
                            break;

                        case "Skjareinn":

                                if (serverSpecialList.Contains(ServerSpecial.Skjareinn))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Skjareinn);
                            break;

                        case "Sky TV":

                                if (serverSpecialList.Contains(ServerSpecial.Sky))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Sky);
                            break;

                        case "TV 3 in New Zealand":

                                if (serverSpecialList.Contains(ServerSpecial.TV3))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.TV3);
                            break;

                        case "TV3 Play":

                                if (serverSpecialList.Contains(ServerSpecial.Tv3Play))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Tv3Play);
                            break;

                        case "TVP":

                                if (serverSpecialList.Contains(ServerSpecial.TVP))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.TVP);
                            break;

                        case "Toggle":

                                if (serverSpecialList.Contains(ServerSpecial.Toggle))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Toggle);
                            break;

                        case "ZDF":

                                if (serverSpecialList.Contains(ServerSpecial.Zdf))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Zdf);
                            break;

                        case "Zattoo":

                                if (serverSpecialList.Contains(ServerSpecial.Zattoo))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Zattoo);
                            break;

                        case "Nippon TV":

                                if (serverSpecialList.Contains(ServerSpecial.NipponTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.NipponTV);
                            break;

                        case "yle TV":

                                if (serverSpecialList.Contains(ServerSpecial.YleTV))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.YleTV);
                            break;

                        case "Katsomo":

                                if (serverSpecialList.Contains(ServerSpecial.Katsomo))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Katsomo);
                            break;

                        case "Canal 3 in Moldova":

                                if (serverSpecialList.Contains(ServerSpecial.Canal3Moldova))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.Canal3Moldova);
                            break;

                        case "Prime in Moldova":

                                if (serverSpecialList.Contains(ServerSpecial.PrimeMoldova))
                                {
                                    continue;
                                }

                            serverSpecialList.Add(ServerSpecial.PrimeMoldova);
                            break;
                    }
                }
            }

            return serverSpecialList;
        }

        /// <summary>
        /// Queries api.lorberel.com for the list of the servers that it provide and their loaded report.
        /// Gets list of dynamic servers from api.lorberel.com and orders them by country in alphabetic order and load in ascending order.
        /// </summary>
        /// <returns>
        /// List of dynamic servers gotten from api.lorberel.com.
        /// </returns>
        private static List<DynamicServer> GetServerInfo()
        {
            // Download up to date server data
            string serverJson = string.Empty;

            DynamicServerApi dynamicApi = ApiBase.Create<DynamicServerApi>();

            // Parse the json to a list of DynamicServer objects ordered by country and load in ascending order.
            serverJson = dynamicApi.GetData<string>(false).ToString();

            #region allServers

            // Newtonsoft.Json turns the JSON array into DynamicServer objects. OrderBy and ThenBy
            // are stable, so servers with equal country and load keep their JSON order.
            List<DynamicServer> allServers = JsonConvert.DeserializeObject<DynamicServer[]>(serverJson).ToList().OrderBy(o => o.country).ThenBy(o => o.load).ToList();

            #endregion allServers

            return allServers;
        }

        /// <summary>
        /// Downloads the latest compressed zip sets of configurations.
        /// </summary>
        /// <param name="etag">Etag of zip file to be downloaded.</param>
        private static void DownloadLatestConfigs(string etag)
        {
            // An empty Etag downloads nothing and returns quietly. The only caller already rejects
            // empty Etags before getting here.
            if (!string.IsNullOrEmpty(etag))
            {
                Log.Add(LogType.Info, "Downloading latest configuration files..");
                using (WebClient wc = new WebClient())
                {
                    // With a null proxy the download goes straight to the server, and the system
                    // proxy settings are not applied.
                    wc.Proxy = GetEmptyProxy();
                    // The download uses the same address the HEAD request used, so the file
                    // matches the Etag just read unless the server changes it in between.
                    // DownloadFile overwrites an existing file of that name in the working
                    // directory.
                    wc.DownloadFile(Configuration.ConfigZipAddress, etag + ".zip");
                }

                Log.Add(LogType.Info, "Latest configuration files downloaded successfully!");
            }
        }

        /// <summary>
        /// Extracts the value of 'Etag' from the header collection of 'https://api.lorberel.com/files/zipv2'.
        /// </summary>
        /// <returns>
        /// The extracted 'Etag' value from 'https://api.lorberel.com/files/zipv2'.
        /// </returns>
        private static string GetLatestConfigEtag()
        {
            Log.Add(LogType.Info, "Getting latest 'Etag' for configuration files..");

            // request for ovpn zip headers
            var request = HttpWebRequest.Create(Configuration.ConfigZipAddress);

            // get header only
            request.Method = "HEAD";

            // HEAD asks for headers only, so checking the version costs no download. The null
            // proxy bypasses system proxy settings, as in DownloadLatestConfigs.
            request.Proxy = GetEmptyProxy();

            // get response headers
            var response = request.GetResponse();

            // empty string if for some reason the response or headers are null.
            string etag = string.Empty;
            // GetResponse throws a WebException on a failed request or an error status instead of
            // returning, so those failures reach the caller's catch rather than this check.
            if (response != null && response.Headers != null)
            {
                // The header is read from the response already received, which is then closed.
                etag = response.Headers["Etag"];
                response.Close();
                Log.Add(LogType.Info, "Latest 'Etag' for configuration files gotten!");
            }
            else
            {
                Log.Add(LogType.Info, "Unable to get the latest 'Etag' for configuration files!");
            }

            // Headers["Etag"] yields null when the header is absent. This turns null into an empty
            // string, which is the value the caller checks for.
            if (string.IsNullOrEmpty(etag))
            {
                return string.Empty;
            }

            return etag;
        }

        /// <summary>
        /// This is a proxy to prevent the System proxy from being used.
        /// </summary>
        /// <returns>
        /// null.
        /// </returns>
        private static IWebProxy GetEmptyProxy()
        {
            // When null is set as Proxy on a WebClient or web request, no proxy is used at all, so
            // system proxy settings are not applied.
            return null;
        }

        /// <summary>
        /// Checks whether a full path lies within the given full folder path.
        /// </summary>
        /// <param name="path">Full path to check.</param>
        /// <param name="folder">Full path of the folder.</param>
        /// <returns>
        /// true if the path is inside the folder.
        /// </returns>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            // Trailing separators are trimmed and exactly one is added, so a folder "C:\cfg"
            // matches "C:\cfg\a.ovpn" but not "C:\cfgold\a.ovpn". The folder path itself, with
            // nothing after it, gives false.
            string root = folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, so paths that differ only in letter case count as the
            // same.
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion helper methods
    }
}
