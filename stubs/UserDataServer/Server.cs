// Stand-in of the game's web server: the userdata service the game reports to, and the page folder
// that serves the main scene bundle. It speaks the protocol UserManager speaks: a POST with a `req`
// field, encoded as UserManager encodes it, answered in the same encoding. It is a sign-in and
// billing stand-in too: every user it knows is the anonymous, unpaid user type; only a test's own
// call (UserType) may set another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UserDataServer
{
    public sealed class Server : IDisposable
    {
        /// <summary>The protocol's shared key: each character of a message is XORed with it.</summary>
        const string ProtocolKey = "change_me";
        public const string UserDataPath = "/game/running-man/userdata/";

        readonly HttpListener m_Listener = new HttpListener();
        readonly TextWriter m_Log;
        readonly object m_Lock = new object();
        readonly List<string> m_Requests = new List<string>();
        string m_LastUserData;

        /// <summary>The answer to UserInfo: 0 anonymous (unpaid), 2 registered, 1 paying.</summary>
        public int UserType { get; set; }
        public int Port { get; }
        /// <summary>Every request received, decoded.</summary>
        public IReadOnlyList<string> Requests { get { lock (m_Lock) return m_Requests.ToList(); } }

        public Server(int port, TextWriter log)
        {
            Port = port;
            m_Log = log;
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static string Encode(string input)
        {
            return string.Join(",", input.Select((c, i) => (c ^ ProtocolKey[i % ProtocolKey.Length]).ToString()));
        }

        static string Decode(string input)
        {
            if (input.Length == 0) return "";
            return new string(input.Split(',').Select((n, i) => (char)(int.Parse(n) ^ ProtocolKey[i % ProtocolKey.Length])).ToArray());
        }

        void Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = m_Listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); ctx.Response.Close(); }
                catch (Exception ex) { m_Log.WriteLine("server: " + ex.Message); ctx.Response.Abort(); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod == "GET")
            {
                string file = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(path));
                if (!path.EndsWith(".unity3d") || !File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                m_Log.WriteLine("server: GET " + path);
                byte[] bytes = File.ReadAllBytes(file);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            if (path != UserDataPath) { ctx.Response.StatusCode = 404; return; }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string field = body.Split('&').Select(p => p.Split('=', 2)).Where(p => p[0] == "req").Select(p => WebUtility.UrlDecode(p[1])).FirstOrDefault() ?? "";
            string req = Decode(field);
            string answer = "";
            lock (m_Lock)
            {
                m_Requests.Add(req);
                if (req == "UserInfo") answer = UserType.ToString();
                else if (req == "UserInitialize") answer = m_LastUserData ?? "none";
                else if (req.StartsWith("UserData,")) m_LastUserData = req.Substring("UserData,".Length);
            }
            m_Log.WriteLine("server: " + req + (req == "UserInfo" || req == "UserInitialize" ? " -> " + answer : ""));
            byte[] reply = Encoding.UTF8.GetBytes(Encode(answer));
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
        }

        public void Dispose() { m_Listener.Stop(); m_Listener.Close(); }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (new Server(port, Console.Out))
            {
                Console.WriteLine("server: listening on http://127.0.0.1:" + port + Server.UserDataPath + " (Ctrl+C to stop)");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
