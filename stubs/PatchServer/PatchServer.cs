// ZÁSTUPCE (stand-in) patch serveru hry Syvero: skutečný server tu k dispozici není.
// Malý HTTP server nad jednou složkou, který mluví stejným protokolem jako patcher MelleTro:
//   GET patchlist.txt  – řádek na soubor ve složce files/: cesta (s /), velikost, SHA-256, oddělené tabulátorem;
//   GET files/<cesta>  – obsah souboru;
//   GET info.json      – soubor info.json ze složky, jak je;
//   POST whitelist     – zapíše (a vypíše) adresu volajícího, odpoví 204.
// Spuštění: dotnet run --project stubs/PatchServer -- <složka> [adresa, výchozí http://127.0.0.1:8080/]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PatchServer
{
    public sealed class PatchServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public PatchServer(string folder, string address)
        {
            this.folder = Path.GetFullPath(folder);
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>Adresy, které se zapsaly na whitelist.</summary>
        public ConcurrentQueue<string> Whitelist { get; } = new ConcurrentQueue<string>();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Použití: PatchServer <složka> [adresa]");
                Environment.Exit(2);
            }
            var address = args.Length > 1 ? args[1] : "http://127.0.0.1:8080/";
            using var server = new PatchServer(args[0], address);
            Console.WriteLine($"Zástupce patch serveru: {server.folder} na {address}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => listener.Close();

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                var files = Path.Combine(folder, "files");
                if (context.Request.HttpMethod == "POST" && path == "whitelist")
                {
                    var caller = context.Request.RemoteEndPoint.Address.ToString();
                    Whitelist.Enqueue(caller);
                    Console.WriteLine("Whitelist: " + caller);
                    response.StatusCode = 204;
                }
                else if (path == "patchlist.txt" && Directory.Exists(files))
                {
                    Send(response, Encoding.UTF8.GetBytes(string.Concat(Directory
                        .EnumerateFiles(files, "*", SearchOption.AllDirectories)
                        .Order(StringComparer.Ordinal)
                        .Select(file => string.Join('\t', Path.GetRelativePath(files, file).Replace('\\', '/'),
                            new FileInfo(file).Length, Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file))).ToLowerInvariant()) + "\n"))));
                }
                else if (path == "info.json" || path.StartsWith("files/"))
                {
                    var file = Path.GetFullPath(Path.Combine(folder, path));
                    if (file.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(file))
                        Send(response, File.ReadAllBytes(file));
                    else
                        response.StatusCode = 404;
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            response.Close();
        }

        private static void Send(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body);
        }
    }
}
