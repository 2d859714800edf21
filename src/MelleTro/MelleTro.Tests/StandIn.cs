/*
 * Gives tests a patch server on a free loopback port backed by its own temporary folder, and
 * TempDir for unique temporary folders. The constructor sets MELLETRO_SERVER, which
 * Config.ServerUrl reads, to the server address. Dispose clears the variable, closes the server
 * and deletes the folder. The variable is process-wide, so only one StandIn works at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Testy sdílejí proměnnou MELLETRO_SERVER a patcher.cfg, proto běží jeden po druhém.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelleTro.Tests
{
    /// <summary>Zástupce patch serveru (stubs/PatchServer) na volném portu loopbacku s dočasnou složkou;
    /// patcher se na něj nasměruje proměnnou MELLETRO_SERVER.</summary>
    internal sealed class StandIn : IDisposable
    {
        public StandIn()
        {
            Directory.CreateDirectory(Folder);
            // Port 0 lets the system choose a free port. The probe is stopped so that HttpListener
            // can bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener needs the prefix to end with a slash.
            var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            Server = new PatchServer.PatchServer(Folder, address);
            Environment.SetEnvironmentVariable("MELLETRO_SERVER", address);
        }

        /// <summary>
        /// The initializer runs before the constructor body, and TempDir.Create has already made
        /// the folder.
        /// </summary>
        public string Folder { get; } = TempDir.Create();
        public PatchServer.PatchServer Server { get; }

        /// <summary>
        /// The path may contain subfolders, as in files/data/missing.txt, which are created first.
        /// </summary>
        public void Put(string path, string text)
        {
            var file = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MELLETRO_SERVER", null);
            Server.Dispose();
            Directory.Delete(Folder, recursive: true);
        }
    }

    internal static class TempDir
    {
        /// <summary>
        /// Format N gives 32 hex digits without hyphens, so each call returns a new folder.
        /// </summary>
        public static string Create()
            => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "melletro-" + Guid.NewGuid().ToString("N"))).FullName;
    }
}
