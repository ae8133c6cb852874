// Stand-in for the vendor's update server: it answers the versions path with a JSON document read from a
// file, and 404 for any other path. It listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace QuateDex.Stubs.UpdateServer
{
    /// <summary>
    /// Serves the products document of the update check at http://127.0.0.1:port/wp-json/info/v1/versions.
    /// </summary>
    public sealed class UpdateServer : IDisposable
    {
        public const string VersionsPath = "/wp-json/info/v1/versions";

        public UpdateServer(int port, string documentPath)
        {
            this.documentPath = documentPath;
            VersionsAddress = $"http://127.0.0.1:{port}{VersionsPath}";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public string VersionsAddress { get; }

        public void Start()
        {
            listener.Start();
            Task.Run(ServeAsync);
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
                using (var response = context.Response)
                {
                    if (context.Request.Url.AbsolutePath == VersionsPath)
                    {
                        var body = Encoding.UTF8.GetBytes(File.ReadAllText(documentPath));
                        response.ContentType = "application/json";
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                }
            }
        }

        /// <summary>
        /// dotnet run --project stubs/UpdateServer -- PORT [DOCUMENT]; runs until stdin closes or Enter.
        /// </summary>
        public static void Main(string[] args)
        {
            var document = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "versions.json");
            using (var server = new UpdateServer(int.Parse(args[0]), document))
            {
                server.Start();
                Console.WriteLine($"Update server stand-in on {server.VersionsAddress}");
                Console.ReadLine();
            }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string documentPath;
    }
}
