/*
 * Checks whether any process named after the game executable is running, and starts that
 * executable from the game folder, failing early when the file is absent.
 */
using System.Diagnostics;
using System.IO;

namespace MelleTro
{
    internal static class GameLauncher
    {
        private const string ProcessName = "Syvero";
        private const string ExeName = ProcessName + ".exe";

        public static bool IsGameRunning()
        {
            // Only the count matters, so each Process handle is released before the result is
            // returned.
            var processes = Process.GetProcessesByName(ProcessName);
            foreach (var process in processes)
                process.Dispose();
            return processes.Length > 0;
        }

        /// <summary>Spustí hru ze složky gameDir. Zrušená výzva UAC vyhodí Win32Exception 1223.</summary>
        public static void Launch(string gameDir)
        {
            var exe = Path.Combine(gameDir, ExeName);
            if (!File.Exists(exe))
                throw new FileNotFoundException($"Chybí {ExeName}.", exe);
            // WorkingDirectory lets the game resolve relative paths against its own folder.
            Process.Start(new ProcessStartInfo(exe)
            {
                UseShellExecute = true,
                WorkingDirectory = gameDir
            })?.Dispose();
        }
    }
}
