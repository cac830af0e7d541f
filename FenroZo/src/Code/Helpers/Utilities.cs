using System;

namespace FenroZo.Code.Helpers {

    public static class Utilities {


        /// <summary>
        /// Compares two versions, '5.0.0'
        /// One is compared against Two.
        /// 
        /// True means One is newer, false: opposite
        /// </summary>
        public static bool VersionCompare(string one, string two) {
            string[] one_split = one.Split('.');
            string[] two_split = two.Split('.');

            // Only major and minor count. "5.2.0" becomes 5000002, so "5.2.9" is not newer than
            // "5.2.1". A string with fewer than two parts throws.
            int one_full = int.Parse(one_split[0]) * 1000000 + int.Parse(one_split[1]);
            int two_full = int.Parse(two_split[0]) * 1000000 + int.Parse(two_split[1]);

            return one_full > two_full;
        }

        public static bool IsVistaOrHigher() {
            OperatingSystem OSInfo = Environment.OSVersion;
            // Vista has major version 6, so every later NT version also passes.
            return OSInfo.Platform == PlatformID.Win32NT && OSInfo.Version.Major >= 6;
        }
    }

}
