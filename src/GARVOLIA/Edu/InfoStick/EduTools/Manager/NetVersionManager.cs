using GARVOLIA.Edu.InfoStick.EduTools.Entities.Enums;
using Microsoft.Win32;

namespace GARVOLIA.Edu.InfoStick.EduTools.Manager
{
    public static class NetVersionManager
    {
        /// <summary>
        /// Check if the .NET Framework is installed in the given version or a later one. The framework
        /// writes its Release number to the registry; the values of NetVersion are the lowest Release
        /// number of each version.
        /// </summary>
        public static bool IsNetVersionInstalled(NetVersion version)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                var release = key?.GetValue("Release");
                return release is int && (int)release >= (int)version;
            }
        }
    }
}
