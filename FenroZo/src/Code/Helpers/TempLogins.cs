/*
 * Saves a name and password to the Configuration.TempLogins file, one per line, each encrypted
 * with DPAPI for the current user and Base64-encoded. Read returns them decrypted in the same
 * order and deletes the file, so the stored pair can be read only once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace FenroZo.Code.Helpers {

    public static class TempLogins {

        public static void Save(string name, string password) {
            File.WriteAllLines(Configuration.TempLogins, new string[] {
                TempLogins.Protect(name),
                TempLogins.Protect(password)
            });
        }

        public static List<string> Read() {
            // Returns null, not an empty list, when nothing was saved.
            if (!File.Exists(Configuration.TempLogins)) return null;

            List<string> Lines = File.ReadAllLines(Configuration.TempLogins).ToList();
            // The file is deleted before decrypting, so a failure while decrypting still removes
            // it.
            File.Delete(Configuration.TempLogins);
            return Lines.Select(TempLogins.Unprotect).ToList();
        }

        private static string Protect(string value) {
            // A null value is saved as an empty string.
            byte[] Data = Encoding.UTF8.GetBytes(value ?? string.Empty);
            return Convert.ToBase64String(ProtectedData.Protect(Data, null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string value) {
            // Only the same Windows user can decrypt what Protect wrote.
            byte[] Data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(Data);
        }

    }

}
