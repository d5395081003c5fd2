/*
 * Decides whether the application must be installed or updated, and obtains the download address
 * from the update server. A missing app folder means installation is needed. Otherwise the version
 * of Start.exe in that folder is sent to the server, and its plain-text reply decides whether an
 * update is needed. All requests go through one WebClient with a ten-second timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using GARVOLIA.Edu.InfoStick.EduTools.Helpers;

namespace GARVOLIA.Edu.InfoStick.EduTools.Manager
{
    public class VersionManager
    {
        private readonly WebClient _webClient;

        public VersionManager()
        {
            _webClient = new WebClientWithTimeout(10000);
            // Sets TLS 1.2 for the whole process, so it applies to every later connection the
            // process opens, not only to this client's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Check if an update or an installation is needed.
        /// </summary>
        public bool IsUpdateNeeded()
        {
            // Check if an installation is needed.
            if (IsInstallationNeeded())
            {
                return true;
            }
            // Check if an update is needed.
            var installedVersion = GetInstalledVersion();
            if (CheckIfUpdateIsNeeded(installedVersion))
            {
                return true;
            }
            return false;
        }
        
        public Uri GetUpdateUri()
        {
            const string appName = "edutools" ;
            // Always sends version 0, whatever is installed. The reply body must be a valid
            // absolute URI, or the Uri constructor throws UriFormatException.
            const string installedVersion = "0";
            var uriToCheckVersion = Updater.App.BasePath +"/apps/"+ appName + "/downloaduri?version=" + installedVersion;
            return new Uri(_webClient.DownloadString(uriToCheckVersion));

        }


        public bool IsInstallationNeeded()
        {
            return !Directory.Exists(Updater.App.AssemblyDirectory + "\\app\\");
        }

        private bool CheckIfUpdateIsNeeded(string version)
        {
            const string appName = "edutools" ;
            var uriToCheckVersion = Updater.App.BasePath +"/apps/"+ appName + "/downloaduri?version=" + version;
            var response = string.Empty;

            try
            {
                response = _webClient.DownloadString(uriToCheckVersion);

            }
            catch (WebException)
            {
                throw;
            }

            // Replies are matched exactly and case-sensitively: current version means no update,
            // error throws, and any other text counts as an update being needed.
            if (response.Equals("current version"))
            {
                return false;
            }
            else if (response.Equals("error"))
            {
                throw new Entities.Exceptions.UpdateException("Server error.");
            }
            return true;
        }

        private string GetInstalledVersion()
        {
            // Get the assembly information.
            var assemblyForInfo = Assembly.Load(File.ReadAllBytes(Updater.App.AssemblyDirectory + "\\app\\" + "Start.exe"));
            var assemblyInfo = assemblyForInfo.GetName();
            var version = assemblyInfo.Version.ToString();
            return version;
        }
    }

}
