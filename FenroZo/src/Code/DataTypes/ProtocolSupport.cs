using System;

namespace FenroZo.Code.DataTypes
{
    /// <summary>
    /// Protocols a server offers, or the one the user prefers.
    /// </summary>
    [Flags]
    public enum ProtocolSupport
    {
        TCP = 1,
        UDP = 2
    }
}
