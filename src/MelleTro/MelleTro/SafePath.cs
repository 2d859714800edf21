using System;
using System.IO;

namespace MelleTro
{
    internal static class SafePath
    {
        private static readonly StringComparison PathComparison =
            OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        /// <summary>Skutečné umístění cesty: odkazy a spojení (junction) po cestě se nahradí tím, kam vedou.
        /// Části, které ještě neexistují, zůstanou, jak jsou.</summary>
        public static string GetRealPath(string path)
        {
            var full = Path.GetFullPath(path);
            var real = Path.GetPathRoot(full);
            foreach (var part in full.Substring(real.Length).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                real = Path.Combine(real, part);
                FileSystemInfo info = Directory.Exists(real) ? new DirectoryInfo(real) : new FileInfo(real);
                if (info.LinkTarget != null)
                    real = GetRealPath(info.ResolveLinkTarget(returnFinalTarget: true).FullName);
            }
            return real;
        }

        /// <summary>Vyhodí výjimku, když skutečné umístění cesty (nebo jejího nejbližšího existujícího rodiče)
        /// neleží uvnitř složky realRoot.</summary>
        public static void EnsureRealPathUnder(string realRoot, string path)
        {
            var root = Path.TrimEndingDirectorySeparator(realRoot);
            var real = GetRealPath(path);
            if (!real.StartsWith(root + Path.DirectorySeparatorChar, PathComparison) && !real.Equals(root, PathComparison))
                throw new UnauthorizedAccessException($"Cesta {path} vede mimo složku {root} (do {real}).");
        }
    }
}
