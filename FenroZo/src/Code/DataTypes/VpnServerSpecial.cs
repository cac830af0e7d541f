/*
 * Holds a name together with an image URI.
 */
#region

using System;

#endregion

namespace FenroZo.Code.DataTypes
{
    public class VpnServerSpecial
    {
        public string Name { get; set; }

        public Uri Image { get; set; }
    }
}
