using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using GARVOLIA.Edu.InfoStick.EduTools.Entities.Exceptions;
using GARVOLIA.Edu.InfoStick.EduTools.Manager;
using Updater;
using Xunit;

// The tests share the launcher's own folder (app\, log.txt, the downloaded zip).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EduTools.Tests
{
    /// <summary>
    /// The update as MainWindow.Fade_Completed joins VersionManager and UpdateManager, against the stand-in update
    /// server started where App.BasePath points.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly string _packageFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _appFolder = Path.Combine(App.AssemblyDirectory, "app");
        /// <summary>
        /// Every package entry holds this assembly's bytes, so an installed Start.exe carries this
        /// version, and the server then answers current version.
        /// </summary>
        private readonly Version _startVersion = typeof(Assert).Assembly.GetName().Version;
        private readonly UpdateServer.UpdateServer _server;
        private readonly List<int> _progress = new List<int>();
        private bool _finished;

        public UpdateTests()
        {
            // The app's package folder must exist but may stay empty: with no zip in it, Max over
            // no versions yields null and the server answers error.
            Directory.CreateDirectory(Path.Combine(_packageFolder, "edutools"));
            // The server takes App.BasePath's port so the launcher's requests reach it.
            _server = new UpdateServer.UpdateServer(new Uri(App.BasePath).Port, _packageFolder);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_packageFolder, true);
            if (Directory.Exists(_appFolder))
            {
                Directory.Delete(_appFolder, true);
            }
            // The downloaded zip lands beside the assembly, and a leftover one would break the
            // next test's Assert.Empty.
            foreach (var zip in Directory.GetFiles(App.AssemblyDirectory, "*.zip"))
            {
                File.Delete(zip);
            }
        }

        [Fact]
        public void InstallsTheLatestPackageThenUpdatesWhenTheServerHasANewerOne()
        {
            AddPackage(_startVersion, "Start.exe", "tools/readme.txt");
            var versionManager = new VersionManager();

            Assert.True(versionManager.IsUpdateNeeded());
            var uri = versionManager.GetUpdateUri();
            // Version.ToString prints all four parts, matching the file name AddPackage gave the
            // package.
            Assert.Equal(App.BasePath + "/packages/edutools/" + _startVersion + ".zip", uri.ToString());
            Assert.Null(RunUpdate(uri));
            Assert.True(_finished);
            Assert.True(File.Exists(Path.Combine(_appFolder, "Start.exe")));
            Assert.True(File.Exists(Path.Combine(_appFolder, "tools", "readme.txt")));
            Assert.Empty(Directory.GetFiles(App.AssemblyDirectory, "*.zip"));
            // OrderBy is stable, so this holds only if the reported progress never went down.
            Assert.Equal(_progress.OrderBy(progress => progress), _progress);
            Assert.Equal(100, _progress.Last());

            // The same VersionManager asks again. The installed version now equals the latest, and
            // then a major-plus-one package becomes the latest.
            Assert.False(versionManager.IsUpdateNeeded());
            AddPackage(new Version(_startVersion.Major + 1, 0, 0, 0), "Start.exe");
            Assert.True(versionManager.IsUpdateNeeded());
        }

        [Fact]
        public void IsUpdateNeeded_ThrowsWhenTheServerAnswersError()
        {
            // The stand-in holds no package of the app, so it answers "error".
            Directory.CreateDirectory(_appFolder);
            // A Start.exe with a readable version is there, so only the server's error answer can
            // make IsUpdateNeeded throw.
            File.Copy(typeof(Assert).Assembly.Location, Path.Combine(_appFolder, "Start.exe"));

            Assert.Throws<UpdateException>(() => new VersionManager().IsUpdateNeeded());
        }

        [Fact]
        public void StartUpdate_FailedDownloadReachesTheDispatcher()
        {
            // No such package exists, so the server answers 404.
            var error = RunUpdate(new Uri(App.BasePath + "/packages/edutools/9.9.9.9.zip"));

            Assert.Equal("Download failed.", Assert.IsType<UpdateException>(error).Message);
            Assert.False(_finished);
            Assert.Empty(Directory.GetFiles(App.AssemblyDirectory, "*.zip"));
        }

        [Fact]
        public void StartUpdate_EntryOutsideTheAppFolderReachesTheDispatcher()
        {
            // The entry's path climbs out of the app folder. The assertions expect the update to
            // fail naming that entry and to write nothing beside the assembly.
            AddPackage(_startVersion, "../outside.txt");

            var error = RunUpdate(new VersionManager().GetUpdateUri());

            Assert.Equal("Invalid entry in update package: ../outside.txt", Assert.IsType<UpdateException>(error).InnerException.Message);
            Assert.False(_finished);
            Assert.False(File.Exists(Path.Combine(App.AssemblyDirectory, "outside.txt")));
        }

        /// <summary>
        /// Lays a package of the given version in the stand-in's folder; every entry holds the bytes of an
        /// assembly of version _startVersion.
        /// </summary>
        private void AddPackage(Version version, params string[] entryNames)
        {
            var path = Path.Combine(_packageFolder, "edutools", version + ".zip");
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var entryName in entryNames)
                {
                    using (var entry = zip.CreateEntry(entryName).Open())
                    {
                        var bytes = File.ReadAllBytes(typeof(Assert).Assembly.Location);
                        entry.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the update as Fade_Completed does, on a thread whose context stands in for the window's
        /// dispatcher, and runs what the update posts there until it finishes; returns what it threw there.
        /// </summary>
        private Exception RunUpdate(Uri uri)
        {
            // The previous context is restored in finally so later code on this thread does not
            // post into this pump.
            var previous = SynchronizationContext.Current;
            var dispatcher = new PumpingSynchronizationContext();
            // The context is set before UpdateManager is built and StartUpdate runs, so whatever
            // context the update captures is this one.
            SynchronizationContext.SetSynchronizationContext(dispatcher);
            try
            {
                var updateManager = new UpdateManager();
                updateManager.UpdateProgressChanged += (sender, e) => _progress.Add(e.Progress);
                updateManager.UpdateFinished += (sender, e) => _finished = true;
                updateManager.StartUpdate(uri);
                // RunUntil pumps posted callbacks until UpdateFinished has set _finished. It
                // returns the first exception a callback throws, and throws TimeoutException after
                // 10 seconds with nothing posted.
                return dispatcher.RunUntil(() => _finished);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
