/*
 * Appends diagnostic lines to log.txt next to the application assembly, one line per call,
 * creating the file when it does not exist.
 */
using System;
using System.IO;

namespace GARVOLIA.Edu.InfoStick.EduTools.Helpers
{
    public class FileLogger
    {
        public static void WriteLogToFile(Exception e)
        {
            WriteLogToFile("Date : " + DateTime.Now);

            var exception = e;
            // Walks the InnerException chain so every nested cause is logged, outermost first,
            // each as type name, message and stack trace.
            while (exception != null)
            {
                WriteLogToFile(exception.GetType().FullName);
                WriteLogToFile(exception.Message);
                WriteLogToFile(exception.StackTrace);
                exception = exception.InnerException;
            }
            
        }

        public static void WriteLogToFile(string message)
        {
            File.AppendAllLines(Updater.App.AssemblyDirectory + "\\" + "log.txt", new[] { message});
        }
    }
}
