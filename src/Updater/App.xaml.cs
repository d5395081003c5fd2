/*
 * Holds process-wide settings: the service base address, which an environment variable can
 * override, and the directory of the running assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public static readonly string BasePath = Environment.GetEnvironmentVariable("EDUTOOLS_BASEPATH") ?? "https://edutoolsapi.example";

        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uriBuilder = new UriBuilder(codeBase);
                // Unescaping turns encoded characters such as %20 back into spaces before the file
                // name is stripped.
                var path = Uri.UnescapeDataString(uriBuilder.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
