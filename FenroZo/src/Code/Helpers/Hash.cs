namespace FenroZo.Code.Helpers
{
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Makes have of text.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// Generate a Hash password
        /// </summary>
        /// <param name="pass">Password in Text</param>
        /// <param name="salt">Salt Hex</param>
        /// <param name="skey">The system Key</param>
        /// <returns>Return Hex Hash Password</returns>
        public static string Password(string pass, string salt, string skey)
        {
            // Step 1: LorbeRel Hash
            SHA512 st1 = new SHA512Managed();
            // The salt is prepended to the password, read as UTF-8 so that no two passwords give
            // the same bytes.
            byte[] raw_b = st1.ComputeHash(Encoding.UTF8.GetBytes(salt + pass));
            string raw = raw_b.ToHexLower();

            // Step 2: Our Key
            byte[] sky_b = st1.ComputeHash(Encoding.ASCII.GetBytes(raw + skey));
            return sky_b.ToHexLower();
        }
    }
}
