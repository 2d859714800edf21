using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MelleTro
{
    /// <summary>Pro jednu složku hry smí běžet jen jeden patcher.</summary>
    internal static class SingleInstance
    {
        private static Mutex claimed;

        /// <summary>Zabere složku hry pojmenovaným mutexem. False, když ji drží jiný patcher.</summary>
        public static bool Claim(string gameDir)
        {
            // Jméno mutexu nesmí obsahovat zpětná lomítka, proto se z cesty bere otisk.
            var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(gameDir)).ToUpperInvariant();
            var name = "MelleTro-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fullPath)));
            var mutex = new Mutex(true, name, out bool created);
            if (!created)
            {
                mutex.Dispose();
                return false;
            }
            claimed = mutex;
            return true;
        }

        public static void Release()
        {
            claimed?.ReleaseMutex();
            claimed?.Dispose();
            claimed = null;
        }
    }
}
