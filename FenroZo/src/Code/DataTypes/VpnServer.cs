/*
 * Represents one VPN server as a bindable item for the UI. Its name, ping and load raise
 * PropertyChanged so bound views refresh. Reading Ping while no value is stored queues a
 * background ping, and the ping's callback writes the result back through the Ping setter.
 * Protocols flags decide which config names are derived from the Config base name.
 */
using FenroZo.Code.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FenroZo.Code.DataTypes
{
    public class VpnServer : INotifyPropertyChanged
    {
        public string Code;
        public string Config;
        public string Address;

        public bool IsSeparator { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private int _ping;
        public object Ping
        {
            get
            {
                // While _ping is still 0, each read queues another ping until a callback stores a
                // value. Separators and servers the user may not connect to are never pinged.
                if (_ping == 0 && AllowConnect && !IsSeparator)
                {
                    if (AdvIniParser.Get<bool>("use_hostnames"))
                        Name = Address.Replace(".lorberel.com", "");

                    Threaded.Add(() =>
                    {
                        Pinger.GetPing(Address, (ping) =>
                        {
                            // The stored value decides the display. A positive value is a
                            // round-trip time in milliseconds and a negative value marks the
                            // server down.
                            Ping = (int)ping;
                        }, null);
                    });
                }

                // For example, 35 gives "35ms", -1 gives "Down" and 0 gives "--".
                if (_ping > 0)
                    return $"{_ping}ms";
                else if (_ping < 0)
                    return "Down";
                else
                    return "--";
            }
            set
            {
                // The value must be a boxed int, because unboxing any other type throws
                // InvalidCastException.
                _ping = (int)value;
                NotifyPropertyChanged("Ping"); NotifyPropertyChanged("IsDown");
            }
        }
        public bool IsDown => _ping < 0;

        public ProtocolSupport Protocols;
        public List<ServerSpecial> Special;

        /// <summary>
        /// A logged-in user may connect unless they are on a trial, in which case only servers
        /// flagged Trial are allowed.
        /// </summary>
        public bool AllowConnect => Login.UserData != null && (!Login.UserData.IsTrial || Trial);

        public bool Trial;
        public bool DynamicServer;

        private int _load = 0;
        public int Load
        {
            get { return _load; }
            set
            {
                _load = value;
                NotifyPropertyChanged("Load");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            // Nothing is raised when no handler is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }


        public VpnServer(string Code, string Name, string Config, string Address, ProtocolSupport Protocols, List<ServerSpecial> Special = null, bool AllowTrial = false, bool DynamicServer = false)
        {
            this.Code = Code;
            this.Name = Name;
            this.Config = Config;
            this.Protocols = Protocols;
            this.Special = Special;
            this.Address = Address;
            this.Trial = AllowTrial;
            this.DynamicServer = DynamicServer;
        }

        /// <summary>
        /// For example, Code "de" gives the relative path /Resources/Images/Flags/de.png.
        /// </summary>
        public Uri Flag => new Uri($@"/Resources/Images/Flags/{Code}.png", UriKind.Relative);

        public List<VpnServerSpecial> GSpecial
        {
            get
            {
                var returnval = new List<VpnServerSpecial>();
                // A null Special yields an empty list rather than null.
                if (Special != null)
                {
                    foreach (ServerSpecial s in Special)
                    {
                        var spec = s.GetSpec();
                        returnval.Add(new VpnServerSpecial()
                        {
                            Name = spec.Name,
                            Image = new Uri($@"/Resources/Images/Provider/{spec.Icon}.png", UriKind.Relative)
                        });
                    }
                }
                return returnval;
            }
        }

        public string[] Configs
        {
            get
            {
                var r = new List<string>();
                // For example, Config "x" with both flags gives "x_tcp443" then "x_udp1194". With
                // neither flag the array is empty.
                if ((Protocols & ProtocolSupport.TCP) == ProtocolSupport.TCP)
                    r.Add(Config + "_tcp443");

                if ((Protocols & ProtocolSupport.UDP) == ProtocolSupport.UDP)
                    r.Add(Config + "_udp1194");

                return r.ToArray();
            }
        }

        public string ConfigTCP
        {
            get
            {
                // This is null when TCP is not among the Protocols flags, and ConfigUDP likewise
                // for UDP.
                return ((Protocols & ProtocolSupport.TCP) == ProtocolSupport.TCP) ? Config + "_tcp443" : null;
            }
        }

        public string ConfigUDP
        {
            get
            {
                return ((Protocols & ProtocolSupport.UDP) == ProtocolSupport.UDP) ? Config + "_udp1194" : null;
            }
        }
    }
}
