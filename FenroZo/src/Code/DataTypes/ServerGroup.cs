/*
 * Pairs a display title with the list of servers shown under it.
 */
#region

using System.Collections.Generic;

#endregion

namespace FenroZo.Code.DataTypes
{
    public class ServerGroup
    {
        public string Title { get; set; }

        public List<VpnServer> Servers { get; set; }
    }
}
