/*
 * Writes a Release value under the framework's registry key, or leaves the key absent, then checks
 * NetVersionManager's answer for NetVersion.Net461.
 */
using System;
using GARVOLIA.Edu.InfoStick.EduTools.Entities.Enums;
using GARVOLIA.Edu.InfoStick.EduTools.Manager;
using Microsoft.Win32;
using Xunit;

namespace EduTools.Tests
{
    /// <summary>
    /// The framework check that MainWindow runs first, against the registry in MONO_REGISTRY_PATH.
    /// </summary>
    public class NetVersionManagerTests : IDisposable
    {
        private const string FrameworkKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public void Dispose()
        {
            // Passing false lets the key be absent, as in the null case, without throwing.
            Registry.LocalMachine.DeleteSubKeyTree(FrameworkKey, false);
        }

        /// <summary>
        /// A Release equal to Net461's passes because the check uses &gt;=. Net46's lower Release
        /// fails. With no key, the null-conditional read yields no int, so the check is false.
        /// </summary>
        [Theory]
        [InlineData((int)NetVersion.Net461, true)]
        [InlineData((int)NetVersion.Net46, false)]
        [InlineData(null, false)]
        public void IsNetVersionInstalled_ComparesTheInstalledReleaseWithTheVersion(int? release, bool installed)
        {
            if (release != null)
            {
                using (var key = Registry.LocalMachine.CreateSubKey(FrameworkKey))
                {
                    key.SetValue("Release", release.Value);
                }
            }

            Assert.Equal(installed, NetVersionManager.IsNetVersionInstalled(NetVersion.Net461));
        }
    }
}
