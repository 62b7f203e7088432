// Stands in for the bank's server: an HttpListener on loopback that answers the app's form posts to
// /ib2/ and /ib2/id=<ticket> (dispatched on appdata[controller] + appdata[method] to [Handler]
// methods) and serves the static files under /currency/ from www/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    /// <summary>Marks a static method <c>JObject M(Request r)</c> as the handler of one controller/method pair.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HandlerAttribute : Attribute
    {
        public string Controller { get; }
        public string Method { get; }
        /// <summary>Posted to /ib2/ without a ticket; r.Session and r.Client are null unless a valid ticket came anyway.</summary>
        public bool Sessionless { get; set; }
        /// <summary>Also allowed for a session that still waits for its login SMS code.</summary>
        public bool Pending { get; set; }
        public HandlerAttribute(string controller, string method) { Controller = controller; Method = method; }
    }

    public class Server
    {
        static readonly Dictionary<string, (HandlerAttribute Info, Func<Request, JObject> Run)> Handlers = FindHandlers();
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        readonly HttpListener listener = new HttpListener();
        readonly string wwwDir;

        public string BaseAddress { get; private set; }
        public BankState State { get; }
        public List<Mail> Outbox => State.Outbox;
        /// <summary>Raised (after the reply is sent) for every SMS code the server issues: phone, code.</summary>
        public event Action<string, string> SmsSent;

        Server(BankState state, string dir)
        {
            State = state;
            wwwDir = Path.Combine(dir, "www");
        }

        public static Server Start(int port = 0)
        {
            string dir = AppContext.BaseDirectory;
            if (!File.Exists(Path.Combine(dir, "seed.json")))
                dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
            var server = new Server(BankState.Load(Path.Combine(dir, "seed.json")), dir);
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                server.listener.Prefixes.Clear();
                server.listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { server.listener.Start(); server.BaseAddress = "http://127.0.0.1:" + p; break; }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { }
            }
            Task.Run(server.Loop);
            return server;
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static Dictionary<string, (HandlerAttribute, Func<Request, JObject>)> FindHandlers()
        {
            var map = new Dictionary<string, (HandlerAttribute, Func<Request, JObject>)>();
            foreach (var m in typeof(Server).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                foreach (var a in m.GetCustomAttributes<HandlerAttribute>())
                    map.Add(a.Controller + "/" + a.Method, (a, (Func<Request, JObject>)m.CreateDelegate(typeof(Func<Request, JObject>))));
            return map;
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var sms = new List<(string Phone, string Code)>();
            try
            {
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
                if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/currency/"))
                    ServeFile(ctx, path.Substring("/currency/".Length));
                else if ((ctx.Request.HttpMethod == "POST" || ctx.Request.HttpMethod == "GET" && path == "/ib2/") && path.StartsWith("/ib2/") && (path == "/ib2/" || path.StartsWith("/ib2/id=")))
                {
                    string body;
                    using (var rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = ctx.Request.HttpMethod == "GET" ? ctx.Request.Url.Query.TrimStart('?') : rd.ReadToEnd();
                    var r = new Request(this, ParseForm(body), path == "/ib2/" ? null : path.Substring("/ib2/id=".Length));
                    string json;
                    lock (State)
                    {
                        json = Dispatch(r).ToString(Formatting.None);
                        sms.AddRange(r.SmsOut);
                    }
                    foreach (var c in r.Cookies)
                        ctx.Response.Headers.Add("Set-Cookie", c.Key + "=" + c.Value + "; Path=/");
                    if (r.Html != null)
                        Write(ctx, 200, "text/html; charset=utf-8", Utf8.GetBytes(r.Html));
                    else
                        Write(ctx, 200, "application/json; charset=utf-8", Utf8.GetBytes(json));
                }
                else if (ctx.Request.HttpMethod == "GET" && (path.StartsWith("/ib2/printjpg/") || path.StartsWith("/ib2/print/")))
                    Printing.Serve(State, ctx, path);
                else
                    Write(ctx, 404, "text/plain", Utf8.GetBytes("not found"));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("BankServer: " + e);
                try { Write(ctx, 500, "text/plain", Utf8.GetBytes(e.Message)); } catch { }
            }
            foreach (var s in sms)
                SmsSent?.Invoke(s.Phone, s.Code);
        }

        JObject Dispatch(Request r)
        {
            string key = r["appdata[controller]"] + "/" + r["appdata[method]"];
            if (!Handlers.TryGetValue(key, out var h))
                return J.Error("Unknown request " + key);
            if (r.Ticket != null && r.Ticket != "")
            {
                r.Session = State.Sessions.FirstOrDefault(s => s.ticket == r.Ticket);
                if (r.Session != null && r.Session.state != "active" && !h.Info.Pending)
                    r.Session = null;
                r.Client = r.Session == null ? null : State.ClientById(r.Session.clientid);
            }
            if (!h.Info.Sessionless && r.Client == null)
                return J.Error(r.Ticket == null || r.Ticket == "" ? "Empty access ticket" : "access denied");
            try { return h.Run(r); }
            catch (Exception e)
            {
                Console.Error.WriteLine("BankServer " + key + ": " + e);
                return J.Error("Server error: " + e.Message);
            }
        }

        void ServeFile(HttpListenerContext ctx, string name)
        {
            string file = Path.Combine(wwwDir, name);
            if (name.Contains("..") || !File.Exists(file))
            {
                Write(ctx, 404, "text/plain", Utf8.GetBytes("not found"));
                return;
            }
            string type = name.EndsWith(".json") ? "application/json; charset=utf-8" : name.EndsWith(".html") ? "text/html; charset=utf-8" : name.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream";
            Write(ctx, 200, type, File.ReadAllBytes(file));
        }

        static void Write(HttpListenerContext ctx, int status, string type, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>application/x-www-form-urlencoded with literal keys ("id[0]"); a repeated key keeps the last value.</summary>
        static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = eq < 0 ? pair : pair.Substring(0, eq);
                string v = eq < 0 ? "" : pair.Substring(eq + 1);
                string key = Uri.UnescapeDataString(k.Replace('+', ' ')), val = Uri.UnescapeDataString(v.Replace('+', ' '));
                form[key] = val;
                // a repeated "name[]" (templateContent[]) is also numbered name[0], name[1]... for List("name")
                if (key.EndsWith("[]")) { int n = 0; while (form.ContainsKey(key.Substring(0, key.Length - 1) + n + "]")) n++; form[key.Substring(0, key.Length - 1) + n + "]"] = val; }
            }
            return form;
        }
    }

    /// <summary>One form post, as a handler sees it.</summary>
    public class Request
    {
        readonly Dictionary<string, string> form;
        public Server Server { get; }
        public BankState State => Server.State;
        /// <summary>null for /ib2/, "" for /ib2/id=.</summary>
        public string Ticket { get; }
        public Session Session { get; set; }
        public Client Client { get; set; }
        /// <summary>Cookies to set on the reply (Path=/).</summary>
        public Dictionary<string, string> Cookies { get; } = new Dictionary<string, string>();
        /// <summary>When set, the reply is this text as text/html instead of the JSON.</summary>
        public string Html { get; set; }
        internal List<(string, string)> SmsOut { get; } = new List<(string, string)>();

        public Request(Server server, Dictionary<string, string> form, string ticket)
        {
            Server = server; this.form = form; Ticket = ticket;
        }

        /// <summary>A form field, "" when absent.</summary>
        public string this[string key] => form.TryGetValue(key, out var v) ? v : "";

        public bool Has(string key) => form.ContainsKey(key);

        /// <summary>name[0], name[1], ... up to the first missing index.</summary>
        public List<string> List(string name)
        {
            var l = new List<string>();
            while (form.TryGetValue(name + "[" + l.Count + "]", out var v)) l.Add(v);
            return l;
        }

        /// <summary>Issues a new code for (purpose, reference), replacing an older one, and "sends" it by SMS to phone (SmsSent). The demo client gets 123456 and no SMS.</summary>
        public string IssueOtp(string purpose, string reference, string phone, Client client = null)
        {
            string code = client != null && client.demo == "1" ? "123456" : Random.Shared.Next(100000, 1000000).ToString();
            State.Otps.RemoveAll(o => o.purpose == purpose && o.reference == reference);
            State.Otps.Add(new Otp { purpose = purpose, reference = reference, phone = phone, code = code });
            if (client == null || client.demo != "1")
                SmsOut.Add((phone, code));
            return code;
        }

        /// <summary>True and the code is used up when it matches the one issued for (purpose, reference).</summary>
        public bool CheckOtp(string purpose, string reference, string code)
        {
            var o = State.Otps.FirstOrDefault(x => x.purpose == purpose && x.reference == reference);
            if (o == null || o.code != code.Trim()) return false;
            State.Otps.Remove(o);
            return true;
        }
    }

    /// <summary>Reply helpers: every value a JSON string, "result" first.</summary>
    public static class J
    {
        public static JObject Error(string text) => new JObject { ["result"] = "ERROR", ["clienterror"] = text };

        /// <summary>{"result":"OK"} plus the members of data (an anonymous or state object), all as strings.</summary>
        public static JObject Ok(object data = null)
        {
            var o = new JObject { ["result"] = "OK" };
            if (data != null)
                foreach (var p in (JObject)Str(data)) o[p.Key] = p.Value;
            return o;
        }

        /// <summary>Converts an object to JSON with every scalar as a string (null as "").</summary>
        public static JToken Str(object data)
        {
            var t = data as JToken ?? JToken.FromObject(data);
            return Fix(t);
        }

        static JToken Fix(JToken t)
        {
            switch (t)
            {
                case JObject o: foreach (var p in o.Properties().ToList()) p.Value = Fix(p.Value); return o;
                case JArray a: for (int i = 0; i < a.Count; i++) a[i] = Fix(a[i]); return a;
                case JValue v: return new JValue(v.Type == JTokenType.Null ? "" : v.Type == JTokenType.Boolean ? ((bool)v ? "1" : "0") : Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture));
                default: return t;
            }
        }

        public static string Today => DateTime.Now.ToString("dd.MM.yyyy");
        public static string Now => DateTime.Now.ToString("HH:mm:ss");
    }
}
