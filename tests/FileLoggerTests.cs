/*
 * Checks that FileLogger writes an exception and each inner exception to log.txt beside the
 * assembly, after a leading date, each one as its type's full name with its message on the next
 * line.
 */
using System;
using System.IO;
using System.Net;
using GARVOLIA.Edu.InfoStick.EduTools.Entities.Exceptions;
using GARVOLIA.Edu.InfoStick.EduTools.Helpers;
using Updater;
using Xunit;

namespace EduTools.Tests
{
    public class FileLoggerTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes this file after each test, so each test reads only what it wrote.
        /// </summary>
        private readonly string _logFile = Path.Combine(App.AssemblyDirectory, "log.txt");

        public void Dispose()
        {
            File.Delete(_logFile);
        }

        [Fact]
        public void WriteLogToFile_WritesTheDateAndEveryInnerException()
        {
            FileLogger.WriteLogToFile(new UpdateException("Download failed.", new WebException("Not found.")));

            var log = File.ReadAllText(_logFile);
            Assert.StartsWith("Date : ", log);
            Assert.Contains(typeof(UpdateException).FullName + Environment.NewLine + "Download failed.", log);
            Assert.Contains(typeof(WebException).FullName + Environment.NewLine + "Not found.", log);
        }
    }
}
