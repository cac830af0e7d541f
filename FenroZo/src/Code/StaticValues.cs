namespace FenroZo.Code
{
    public static class StaticValues
    {
        private const string Octet = @"(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])";

        /// <summary>
        /// Accept an IPv4 address while it is typed: up to four octets, each followed by a dot but
        /// the last, empty text included.
        /// </summary>
        public static string[] IpMatchRules = new[]
        {
            @"^(" + Octet + @"\.){0,3}" + Octet + @"?$"
        };

        /// <summary>
        /// A whole IPv4 address.
        /// </summary>
        public static string IpMatchFinal = @"^(" + Octet + @"\.){3}" + Octet + @"$";
    }
}
