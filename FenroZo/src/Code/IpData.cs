namespace FenroZo.Code
{
    /// <summary>
    /// The public address seen before connecting, to tell when the tunnel's address shows.
    /// </summary>
    public static class IpData
    {
        public static string OldIpAddress;
    }
}
