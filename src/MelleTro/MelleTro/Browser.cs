/*
 * Opens a URL with the shell's default handler and disposes the returned process handle at once.
 */
using System.Diagnostics;

namespace MelleTro
{
    internal static class Browser
    {
        /// <summary>Otevře adresu ve výchozím prohlížeči.</summary>
        public static void Open(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
        }
    }
}
