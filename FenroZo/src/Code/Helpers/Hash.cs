namespace FenroZo.Code.Helpers
{
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Makes hashes of text.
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
            SHA512 sha512 = new SHA512Managed();
            // The salt is prepended to the password, read as UTF-8 so that no two passwords give
            // the same bytes.
            byte[] raw_bytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(salt + pass));
            string raw = raw_bytes.ToHexLower();

            // Step 2: Our Key
            byte[] keyed_bytes = sha512.ComputeHash(Encoding.ASCII.GetBytes(raw + skey));
            return keyed_bytes.ToHexLower();
        }
    }
}
