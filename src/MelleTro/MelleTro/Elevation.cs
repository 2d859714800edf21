using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MelleTro
{
    internal static class Elevation
    {
        /// <summary>Příznak na příkazové řádce kopie, kterou patcher spustil jako správce.</summary>
        private const string ElevatedCopyFlag = "--elevated";

        public static bool IsElevated => Environment.IsPrivilegedProcess;

        /// <summary>Do složky hry nelze zapisovat a patcher neběží jako správce.</summary>
        public static bool NeedsElevation(string gameDir) => !IsElevated && !CanWrite(gameDir);

        public static bool IsElevatedCopy(string[] args) => args.Contains(ElevatedCopyFlag);

        /// <summary>Spustí patcher znovu jako správce. Když už správcem je, vrátí false.
        /// Odmítnutí ve výzvě UAC vyhodí Win32Exception.</summary>
        public static bool RestartElevated()
        {
            if (IsElevated)
                return false;
            Process.Start(new ProcessStartInfo(Environment.ProcessPath, ElevatedCopyFlag)
            {
                UseShellExecute = true,
                Verb = "runas"
            })?.Dispose();
            return true;
        }

        private static bool CanWrite(string dir)
        {
            try
            {
                File.Create(Path.Combine(dir, ".melletro-write-test"), 1, FileOptions.DeleteOnClose).Dispose();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
