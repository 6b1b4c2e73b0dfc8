// Replaces the songbook's content service, which can't be had here: a small HTTP server on
// 127.0.0.1 that answers the URLs that the model classes' RemoteGet and RemotePost attributes name,
// from the JSON data and the files kept beside it, with anonymous login and token checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    public class ContentServer : IDisposable
    {
        public static readonly string API_PATH = "/api/v1";
        private static readonly string[] COLLECTIONS = { "media_albums", "pexeso_games", "calendars", "quiz_games" };

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JArray> collections = new Dictionary<string, JArray>();
        private readonly Dictionary<string, string> fileHashes = new Dictionary<string, string>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly string appToken;
        private readonly string filesDir;

        public int Port { get; }

        /// <summary>
        /// Milliseconds to wait between the 4 KB pieces of a file, so that downloads take time.
        /// </summary>
        public int FileDelay { get; set; }

        /// <summary>
        /// The product ids of the recorded purchases, in order; a listed product's lockers are open.
        /// </summary>
        public List<string> Purchases { get; } = new List<string>();

        /// <summary>
        /// Serves the data in dataDir on the given port, or on a free one when port is 0.
        /// </summary>
        public ContentServer(int port, string appToken, string dataDir)
        {
            this.appToken = appToken;
            filesDir = Path.Combine(dataDir, "files");
            foreach (var name in COLLECTIONS)
            {
                collections[name] = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, name + ".json")));
            }
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(serve);
        }

        public string ApiUrl
        {
            get { return "http://127.0.0.1:" + Port + API_PATH; }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => answer(context));
            }
        }

        private async Task answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/files/") && request.HttpMethod == "GET")
                {
                    await sendFile(response, Path.GetFileName(path));
                }
                else if (path.StartsWith(API_PATH + "/"))
                {
                    var result = route(request, path.Substring(API_PATH.Length));
                    response.StatusCode = result.Item1;
                    if (result.Item2 != null)
                    {
                        var body = Encoding.UTF8.GetBytes(result.Item2.ToString(Newtonsoft.Json.Formatting.None));
                        response.ContentType = "application/json";
                        response.ContentLength64 = body.Length;
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("content service: " + e.Message);
                response.StatusCode = 500;
            }
            Console.WriteLine("content service: " + request.HttpMethod + " " + request.Url.PathAndQuery + " " + response.StatusCode);
            try
            {
                response.Close();
            }
            catch (Exception)
            {
            }
        }

        private Tuple<int, JToken> route(HttpListenerRequest request, string path)
        {
            if (request.HttpMethod == "POST" && path == "/auth")
            {
                var credentials = readBody(request);
                if ((string)credentials["token"] != appToken)
                {
                    return Tuple.Create(403, (JToken)null);
                }
                var token = Guid.NewGuid().ToString("N");
                lock (tokens)
                {
                    tokens.Add(token);
                }
                return Tuple.Create(200, (JToken)new JObject { ["token"] = token });
            }
            lock (tokens)
            {
                if (!tokens.Contains(request.Headers["Api-Token"] ?? ""))
                {
                    return Tuple.Create(401, (JToken)null);
                }
            }
            var parts = path.Trim('/').Split('/');
            if (request.HttpMethod == "POST" && (path == "/play_store_purchases" || path == "/app_store_purchases"))
            {
                foreach (var purchase in readBody(request))
                {
                    var productId = (string)purchase["product_id"];
                    lock (Purchases)
                    {
                        Purchases.Add(productId);
                    }
                    Console.WriteLine("content service: purchase of " + productId + " recorded");
                }
                return Tuple.Create(200, (JToken)new JObject());
            }
            if (request.HttpMethod != "GET")
            {
                return Tuple.Create(404, (JToken)null);
            }
            if (path == "/app_user_info")
            {
                lock (Purchases)
                {
                    return Tuple.Create(200, (JToken)new JObject { ["store_buyer"] = Purchases.Count > 0, ["play_store_buyer"] = Purchases.Count > 0 });
                }
            }
            if (!collections.ContainsKey(parts[0]))
            {
                return Tuple.Create(404, (JToken)null);
            }
            var records = collections[parts[0]];
            JToken found;
            if (parts.Length == 1)
            {
                var tags = (request.QueryString["tags"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                found = new JArray(records.Where(record => tags.Length == 0 || tags.Any(tag => record["tags"] != null && record["tags"].Values<string>().Contains(tag))));
            }
            else if (parts.Length == 3 && parts[1] == "by_ids")
            {
                var ids = parts[2].Split(',').Select(int.Parse).ToList();
                found = new JArray(records.Where(record => ids.Contains((int)record["id"])));
            }
            else
            {
                found = records.FirstOrDefault(record => (string)record["id"] == parts[1]);
            }
            return found == null ? Tuple.Create(404, (JToken)null) : Tuple.Create(200, served(found.DeepClone(), request.Url.Authority));
        }

        /// <summary>
        /// Every {"file": name} becomes a served file with an absolute URL, its content hash and
        /// extension; a bought product's lockers are open.
        /// </summary>
        private JToken served(JToken token, string authority)
        {
            foreach (var record in ((JContainer)token).DescendantsAndSelf().OfType<JObject>().ToList())
            {
                var file = (string)record["file"];
                if (file != null)
                {
                    record.Remove("file");
                    record["url"] = "http://" + authority + "/files/" + file;
                    record["hash"] = hash(file);
                    record["extension"] = Path.GetExtension(file).TrimStart('.');
                }
                lock (Purchases)
                {
                    if (record["play_store_id"] != null && Purchases.Contains((string)record["play_store_id"]))
                    {
                        record["locked"] = false;
                    }
                }
            }
            return token;
        }

        private string hash(string file)
        {
            lock (fileHashes)
            {
                if (!fileHashes.ContainsKey(file))
                {
                    using (var md5 = MD5.Create())
                    {
                        fileHashes[file] = string.Concat(md5.ComputeHash(File.ReadAllBytes(Path.Combine(filesDir, file))).Select(b => b.ToString("x2")));
                    }
                }
                return fileHashes[file];
            }
        }

        private async Task sendFile(HttpListenerResponse response, string name)
        {
            var path = Path.Combine(filesDir, name);
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                return;
            }
            var bytes = File.ReadAllBytes(path);
            response.ContentLength64 = bytes.Length;
            for (var offset = 0; offset < bytes.Length; offset += 4096)
            {
                if (FileDelay > 0)
                {
                    await Task.Delay(FileDelay);
                }
                await response.OutputStream.WriteAsync(bytes, offset, Math.Min(4096, bytes.Length - offset));
            }
        }

        private static JToken readBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }
    }
}
