/*
 * Extension helpers for cutting strings into chunks, reading attribute text from enum members,
 * converting between byte arrays and hex text, hashing with SHA-256 and escaping braces for
 * String.Format. ToHex and ToBytes reverse each other for even-length hex, which is how byte[]
 * settings are stored as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

using FenroZo.Code.DataTypes;

namespace FenroZo.Code
{
    public static class Extentions
    {
        #region Split string
        /// <summary>
        /// Makes str.Length / chunkSize chunks, so a trailing remainder is dropped: "abcdefg" with
        /// 3 gives "abc" and "def". A chunkSize of 0 throws DivideByZeroException.
        /// </summary>
        public static List<string> Split(this string str, int chunkSize)
        {
            return Enumerable.Range(0, str.Length / chunkSize)
                .Select(i => str.Substring(i * chunkSize, chunkSize))
                .ToList();
        }
        #endregion

        #region Enums
        /// <summary>
        /// Returns the Type text of the member's first StringAttribute, or the member name if it
        /// has none. The value must name a declared member, because GetField looks the field up by
        /// that name.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string result = value.ToString();
            FieldInfo valueFetched = value.GetType().GetField(result);
            StringAttribute[] valueAttributes =
                    (StringAttribute[])valueFetched.GetCustomAttributes(typeof(StringAttribute), false);
            if (valueAttributes != null && valueAttributes.Length > 0)
                result = valueAttributes[0].Type;

            return result;
        }
        public static SpecialAttr GetSpec(this Enum value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string result = value.ToString();
            FieldInfo valueFetched = value.GetType().GetField(result);
            SpecialAttr[] valueAttributes =
                    (SpecialAttr[])valueFetched.GetCustomAttributes(typeof(SpecialAttr), false);
            if (valueAttributes != null && valueAttributes.Length > 0)
                return valueAttributes[0];

            return null;
        }
        #endregion

        #region Hex/Bytes
        public static string ToHex(this byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", "");
        }
        public static string ToHexLower(this byte[] value)
        {
            return value.ToHex().ToLower();
        }
        /// <summary>
        /// Reads two characters per byte, so "0AFF" or "0aff" gives {0x0A, 0xFF}. An odd final
        /// character is ignored.
        /// </summary>
        public static byte[] ToBytes(this string value)
        {
            int cnt = value.Length / 2;
            byte[] bytes = new byte[cnt];
            using (var reader = new System.IO.StringReader(value))
                for (int i = 0; i < cnt; i++)
                    bytes[i] = Convert.ToByte(new string(new[] { ((char)reader.Read()), ((char)reader.Read()) }), 16);

            return bytes;
        }
        public static byte[] ToSha256(this byte[] bytes)
        {
            using (SHA256 sha256Hasher = SHA256.Create())
                return sha256Hasher.ComputeHash(bytes);
        }
        #endregion

        /// <summary>
        /// Doubles each brace so the text can be used as a String.Format format without being read
        /// as placeholders: "{x}" becomes "{{x}}".
        /// </summary>
        public static string EscapeBrackets(this string val)
        {
            return val.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
