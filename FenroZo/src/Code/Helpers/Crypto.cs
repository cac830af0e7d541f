using System.Text;
using System.Security.Cryptography;

using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Helpers
{
    public static class Crypto
    {
        public static byte[] EncryptAES(string data)
        {
            return EncryptAES(Encoding.UTF8.GetBytes(data));
        }
        /// <summary>
        /// The key is the SHA-256 of Configuration.Key, so always 32 bytes (AES-256). PKCS7 pads up
        /// to the next 16-byte block: 20 bytes give 32, and 16 also give 32. The IV is fixed, so
        /// DecryptAES, with an AES object of its own, reads back what was written.
        /// </summary>
        public static byte[] EncryptAES(byte[] data)
        {
            byte[] ArrayToReturn;
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = Configuration.Key.ToSha256();
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                ICryptoTransform crypt = aes.CreateEncryptor();
                ArrayToReturn = crypt.TransformFinalBlock(data, 0, data.Length);
                aes.Clear();
            }
            return ArrayToReturn;
        }
        /// <summary>
        /// Input length must be a multiple of 16 and the bytes must decrypt under the same key, or
        /// TransformFinalBlock throws CryptographicException. The plaintext is read as UTF-8.
        /// </summary>
        public static string DecryptAES(byte[] data)
        {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.Key = Configuration.Key.ToSha256();
            aes.IV = new byte[16];
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            ICryptoTransform crypt = aes.CreateDecryptor();
            byte[] ArrayToReturn = crypt.TransformFinalBlock(data, 0, data.Length);
            aes.Clear();
            return Encoding.UTF8.GetString(ArrayToReturn);
        }
    }
};
