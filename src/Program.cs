/*
 * Starts the desktop app, or the console flow of UserInputScreen when the first argument is
 * --console. Main first sets up the shared HTTP client, then runs the Avalonia
 * desktop lifetime until the window closes. Any exception that escapes is written to a timestamped
 * crash log in a folder under the system temp path and then rethrown. In every case, the
 * configured temp directory is removed when deletion is enabled, and the console then waits for
 * Enter.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;

namespace ConsoleCensusizer
{
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main_original(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        [STAThread]
        public static void Main(string[] args)
        {
            // The console flow has its own crash log, temp-file cleanup and closing prompt.
            if (args.Length > 0 && args[0] == "--console")
            {
                UserInputScreen.Main_CONSOLE();
                return;
            }

            try
            {
                // This must come before the UI starts, so the client is configured before any
                // screen can send a request.
                Messenger.InitializeHttpClient();
                BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
            }

            catch (Exception e)
            {
                // The folder is created by the first crash, and later logs go into the same
                // folder.
                string tempFolderPath = Path.GetTempPath() + "TorreRix" + Path.DirectorySeparatorChar;
                DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempFolderPath);
                if (!tempDirectoryInfo.Exists)
                {
                    tempDirectoryInfo.Create();
                }
                // The timestamp pattern has no colons, so it can be used in a Windows file name.
                string fileName = String.Format("CrashLog{0}.log", DateTime.Now.ToString("MMM-dd-yyyy HH-mm-ss"));
                string logFilePath = tempFolderPath + fileName;
                string stackTrace = e.StackTrace != null ? e.StackTrace : "exception.StackTrace is null";
                string exceptionMessage = e.Message != null ? e.Message : "exception.Message is null";
                string innerException = e.InnerException != null ? e.InnerException.ToString() : "exception.InnerException is null";
                string logFileMessage = String.Format("Exception: {0} " +
                    "\nStack Trace:\n{1} " +
                    "\nMessage:\n{2} " +
                    "\nInnerException:\n{3}",
                    e.ToString(), stackTrace, exceptionMessage, innerException);
                File.WriteAllText(logFilePath, logFileMessage);
                Console.WriteLine("Crashed!  Message written to logfile.");
                throw;
            }

            finally
            {
                // This runs after a normal exit and also after a crash, before the rethrown
                // exception leaves Main; the delete is recursive.
                if (Directory.Exists(ConfigurationFile.TempFileDirectory) && ConfigurationFile.DeleteTempFile == true)
                {
                    Directory.Delete(ConfigurationFile.TempFileDirectory, true);
                }
                Console.WriteLine("\nHit the ENTER key to quit the program.");
                Console.ReadLine();
            }
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace();
    }
}
