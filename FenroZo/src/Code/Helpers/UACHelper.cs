using System;

using System.Security.Principal;
using System.Windows;

namespace FenroZo.Code.Helpers
{
    class UACHelper
    {
        /// <summary>
        /// Reports false if the role check throws, so callers treat an error as not elevated.
        /// </summary>
        public static bool IsUserAdministrator()
        {
            try
            {
                //Get current Windows user
                WindowsIdentity identity = WindowsIdentity.GetCurrent();

                // Get current Windows user principal
                WindowsPrincipal principal = new WindowsPrincipal(identity);

                // Return TRUE if user is in role "Administrator"
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                Console.WriteLine("Failed to check for administrative privileges...");
            }

            return false;
        }
    }
}
