/*
 * Runs the startup window: once the fade completes it checks for .NET Framework 4.6.1, then either
 * launches the installed app directly or runs an update, showing its progress and launching the
 * app when the update finishes. Failures during the check or the update are logged and shown, and
 * the start button is offered when an installation exists. Launching the app and the stop button
 * both end this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GARVOLIA.Edu.InfoStick.EduTools.Entities.Enums;
using GARVOLIA.Edu.InfoStick.EduTools.Helpers;
using GARVOLIA.Edu.InfoStick.EduTools.Manager;
using Updater;
using Updater.Entities.Events;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Clipboard;

namespace GARVOLIA.Edu.InfoStick.EduTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Opacity = 0.0;

            // The start button and the update area stay hidden until Fade_Completed decides which
            // one is needed.
            ButtonStart.Visibility = Visibility.Collapsed;
            GridUpdate.Visibility = Visibility.Collapsed;
        }

        private void Fade_Completed(object sender, EventArgs e)
        {
            var versionManager = new VersionManager();

            // Without 4.6.1 the user is sent to the download page on OK; both choices end the
            // process, so nothing below runs.
            if (!NetVersionManager.IsNetVersionInstalled(NetVersion.Net461))
            {
                if (MessageBox.Show(
                    "Für die EduTools wird mindestens das .NET-Framework in der Version 4.6.1 benötigt. Sie werden auf die Website zum Herunterladen und Installieren weitergeleitet.", ".NET-Framework installieren",
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    Process.Start("https://www.microsoft.com/de-de/download/details.aspx?id=49982");
                    Environment.Exit(0);
                }
                else
                {
                    Environment.Exit(0);
                }
            }


            // Exceptions thrown while this block runs, and those the update throws later on this window's
            // dispatcher, are logged and reported.
            try
            {
                // When no update is needed, the installed app starts at once and this process
                // exits.
                if (versionManager.IsUpdateNeeded())
                {
                    GridUpdate.Visibility = Visibility.Visible;
                    var uri = versionManager.GetUpdateUri();
                    var updateManager = new UpdateManager();
                    updateManager.UpdateProgressChanged += UpdateManagerOnUpdateProgressChanged;
                    updateManager.UpdateFinished += UpdateManagerOnUpdateFinished;
                    // Subscribed before StartUpdate, so exceptions raised on the dispatcher during
                    // the update are marked handled instead of terminating the application.
                    Dispatcher.UnhandledException += (o, args) =>
                    {
                        args.Handled = true;
                        ReportUpdateFailure(args.Exception, versionManager);
                    };
                    updateManager.StartUpdate(uri);
                }
                else
                {
                    GridUpdate.Visibility = Visibility.Collapsed;
                    StartMainApp();
                }
            }
            catch (Exception exception)
            {
                ReportUpdateFailure(exception, versionManager);
            }
        }

        /// <summary>
        /// Logs a failed update, tells the user and offers the start button if an installation is there.
        /// </summary>
        private void ReportUpdateFailure(Exception exception, VersionManager versionManager)
        {
            FileLogger.WriteLogToFile(exception);
            TextBlockErrorMessage.Text = "Aktualisierung fehlgeschlagen. Weitere Informationen in der Log-Datei.";
            if (!versionManager.IsInstallationNeeded())
            {
                ButtonStart.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Once the update completes, the updated app is launched and this process exits.
        /// </summary>
        private void UpdateManagerOnUpdateFinished(object sender, EventArgs e)
        {
            StartMainApp();
        }

        private void UpdateManagerOnUpdateProgressChanged(object sender, UpdateProgressEventArgs e)
        {
            // The bar takes Progress as it is; the percentage is shown rounded with F0, so 42.6
            // becomes "43 %".
            ProgressBarUpdate.Value = e.Progress;
            TextBlockProgressBarUpdate.Text = $"{e.ProgressInPercent:F0} %";
        }

        private void StartMainApp()
        {
            // The relative name Start.exe is resolved against this working directory, so the
            // directory must be set first.
            Directory.SetCurrentDirectory(App.AssemblyDirectory + "\\app\\");
            var proc = new Process
            {
                StartInfo =
                {
                    FileName = "Start.exe",
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                },
                EnableRaisingEvents = true
            };
            proc.Start();
            // Gives the started process one second to get going before this one exits.
            Thread.Sleep(1000);
            Environment.Exit(0);
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            StartMainApp();
        }
    }
}
