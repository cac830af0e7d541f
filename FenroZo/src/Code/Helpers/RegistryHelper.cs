using System;
using Microsoft.Win32;
using FenroZo.Code.DataTypes;
using FenroZo.Code.Handlers;

namespace FenroZo.Code.Helpers {

    public static class RegistryHelper {

        /// <summary>
        /// This is opened on first use and then reused for every later read and write.
        /// </summary>
        private static RegistryKey Key { get; set; }

        #region Methods

        /// <summary>
        /// Retrieves a key from the Registry.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetKey(string key) {
            if (RegistryHelper.Key == null)
                RegistryHelper.SetUp();
            // Returns null when the value is absent. A value stored as a non-string type makes
            // this cast throw.
            return (string)RegistryHelper.Key.GetValue(key);
        }

        /// <summary>
        /// Sets a key in the Registry to the provided parameter.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetKey(string key, string value) {
            if (RegistryHelper.Key == null)
                RegistryHelper.SetUp();
            Log.Add(LogType.Info, "RegistryHelper::SetKey({0}, {1})", key, value);
            RegistryHelper.Key.SetValue(key, value, RegistryValueKind.String);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens HKCU\SOFTWARE for writing and creates the LorbeRel subkey if it is missing. It
        /// then reopens that subkey writable, because CreateSubKey's result is not kept.
        /// </summary>
        private static void SetUp() {
            RegistryHelper.Key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
            RegistryKey First = RegistryHelper.Key.OpenSubKey("LorbeRel", true);
            if (First == null)
                RegistryHelper.Key.CreateSubKey("LorbeRel");
            RegistryHelper.Key = RegistryHelper.Key.OpenSubKey("LorbeRel", true);
        }

        #endregion

    }

}
