// Stand-in for the game's servers: one HTTP server on 127.0.0.1 that plays both the backend (the
// REST API under /prod that logic.Networks calls with its x-api-key header) and the content server
// (/ver, /settings.json, /AssetBundles/<name>). State is kept in memory; the notice, settings,
// testers, coupons and event-stage bundles are data files in data/ beside the program.
//
// Usage: Server [port] [apiKey] [noticeFile]
//   port        default 8080
//   apiKey      the x-api-key the backend accepts; default the game's placeholder key
//               "YOUR_API_KEY" (logic.Common.basicAPIKey)
//   noticeFile  the file in data/ that /getlatestnotice serves; default SERVER_NOTICE, else
//               notice.json
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Server
{
    public class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string apiKey = args.Length > 1 ? args[1] : "YOUR_API_KEY";
            string noticeFile = args.Length > 2 ? args[2] : (Environment.GetEnvironmentVariable("SERVER_NOTICE") ?? "notice.json");

            serve(port, apiKey, Path.Combine(AppContext.BaseDirectory, "data"), noticeFile).Join();
            return 0;
        }

        /// <summary>
        /// Starts listening and answers on a background thread (which the returned thread is).
        /// </summary>
        public static System.Threading.Thread serve(int port, string apiKey, string dataPath, string noticeFile)
        {
            Backend backend = new Backend(dataPath, noticeFile);
            ContentServer content = new ContentServer(dataPath);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Server stand-in listening on http://127.0.0.1:" + port + "/ (data: " + dataPath + ")");

            // One request at a time: the state needs no locks, and the game waits for each reply.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    handle(context, apiKey, backend, content);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        static void handle(HttpListenerContext context, string apiKey, Backend backend, ContentServer content)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = string.Empty;
            if (request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
            }

            Reply reply;
            try
            {
                if (path.StartsWith("/prod/"))
                {
                    // Every backend request carries the key; a wrong one is refused as the API
                    // gateway would.
                    if (request.Headers["x-api-key"] != apiKey)
                    {
                        reply = new Reply(403, "{\"message\":\"Forbidden\"}");
                    }
                    else
                    {
                        reply = backend.handle(path.Substring("/prod".Length), body);
                    }
                }
                else
                {
                    reply = content.handle(path);
                }
            }
            catch (Exception e)
            {
                // A body that is not the JSON the game sends is answered as a bad request.
                reply = new Reply(400, "{\"message\":\"" + e.GetType().Name + "\"}");
            }

            Console.WriteLine(request.HttpMethod + " " + path + " " + body + " -> " + reply.status + " " + reply.describe());
            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.status;
            response.ContentType = reply.contentType;
            response.ContentLength64 = reply.bytes.Length;
            response.OutputStream.Write(reply.bytes, 0, reply.bytes.Length);
            response.Close();
        }
    }

    /// <summary>
    /// A reply: status, content type and body bytes (text as UTF-8 without a byte-order mark).
    /// </summary>
    public class Reply
    {
        public int status;
        public string contentType;
        public byte[] bytes;

        public Reply(int status, string text, string contentType = "application/json")
        {
            this.status = status;
            this.contentType = contentType;
            bytes = new UTF8Encoding(false).GetBytes(text);
        }

        public Reply(byte[] bytes, string contentType)
        {
            status = 200;
            this.contentType = contentType;
            this.bytes = bytes;
        }

        public static Reply ok(string text) { return new Reply(200, text); }
        public static Reply notFound() { return new Reply(404, "{\"message\":\"Not Found\"}"); }

        public string describe()
        {
            if (contentType == "application/zip")
            {
                return "(" + bytes.Length + " bytes zip)";
            }
            string text = Encoding.UTF8.GetString(bytes);
            return text.Length > 300 ? text.Substring(0, 300) + "..." : text;
        }
    }
}
