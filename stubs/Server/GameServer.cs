// Stand-in for the game's server: a tiny HTTP server on 127.0.0.1 (a free port) answering what
// the game asks, from the data files beside it: GET /api/clients (the app catalogue),
// GET /api/translations (key/value pairs for the LanguageCode header's language) and the images
// the catalogue names (blank placeholder PNGs). POST is answered like GET; any other path is 404.
// Any other /api/<name> answers Data/<name>.json when there is one; Data/statuses.json names paths
// the server refuses, with the status it answers them with (e.g. 401 Unauthorized).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GameServerStandIn
{
    public sealed class GameServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_DataFolder = Path.Combine(AppContext.BaseDirectory, "ServerData");

        /// <summary>The address to set as ServerController.serverURI, e.g. http://127.0.0.1:5123</summary>
        public string Url { get; }

        public GameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                finally { context.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string statuses = Path.Combine(m_DataFolder, "statuses.json");
            int status;
            if (File.Exists(statuses) && Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, int>>(File.ReadAllText(statuses)).TryGetValue(path, out status))
            {
                context.Response.StatusCode = status;
                return;
            }
            string file = null, type = "application/json";
            if (path == "/api/clients") file = "clients.json";
            else if (path == "/api/translations")
                file = "translations_" + Path.GetFileName(context.Request.Headers["LanguageCode"] ?? "en") + ".json";
            else if (path.StartsWith("/api/")) file = Path.GetFileName(path) + ".json";
            else if (path.StartsWith("/images/")) { file = Path.Combine("images", Path.GetFileName(path)); type = "image/png"; }

            string full = file == null ? null : Path.Combine(m_DataFolder, file);
            if (full == null || !File.Exists(full))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] body = File.ReadAllBytes(full);
            if (type == "application/json") body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace("{server}", Url));
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() { m_Listener.Close(); }
    }
}
