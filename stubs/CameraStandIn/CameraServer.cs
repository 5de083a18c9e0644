// Stand-in for the network camera (a device): it is not the camera's software. See Program.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Selnevel.Stubs.CameraStandIn
{
    /// <summary>
    /// The camera's state behind an HTTP server on 127.0.0.1: admin items (one admin session at a time, changes kept
    /// until Save), the c.1.* camera items (pan, tilt and zoom kept within their limits), one holder of the control right,
    /// a placeholder video frame and the registered panorama image. Every request needs the credentials given at start.
    /// </summary>
    public class CameraServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string authorization;
        private readonly object sync = new object();
        private readonly byte[] frame;

        /// <summary>Saved admin items and the changes of the open session that Save has not yet saved.</summary>
        private readonly Dictionary<string, string> adminItems = new Dictionary<string, string>();
        private readonly Dictionary<string, string> pendingItems = new Dictionary<string, string>();
        private string adminSession;

        /// <summary>Camera items (c.1.*, v.list) and their version, raised on every change.</summary>
        private readonly Dictionary<string, string> cameraItems = new Dictionary<string, string>();
        private int version = 1;

        private readonly HashSet<string> connections = new HashSet<string>();
        private string controlHolder;
        private byte[] panorama;
        private int nextId;

        public CameraServer(int port, string user, string password)
        {
            this.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            using (Stream stream = typeof(CameraServer).Assembly.GetManifestResourceStream("frame.jpg"))
            using (MemoryStream data = new MemoryStream())
            {
                stream.CopyTo(data);
                this.frame = data.ToArray();
            }

            this.adminItems["ra03"] = "1";
            this.adminItems["ra04"] = "8";
            for (int preset = 0; preset < 8; preset++)
            {
                for (int item = 0; item <= 15; item++)
                {
                    this.adminItems[string.Format("ea{0:00}-{1}", item, preset)] = item >= 4 && item <= 6 ? string.Empty : item >= 14 ? "128" : "0";
                }
            }
            this.SetAdmin("ea00-0,ea01-0,ea04-0,ea05-0,ea06-0", "1", "Entrance", "-45.00", "-20.00", "40.00");
            this.SetAdmin("db11-0,db12-0,db13-0,db14-0,db27-0,db28-0,db60-0,db61-0,db62-0,db63-0", "0.00", "-30.00", "60.00", "0", "0", "0", "0", "0", "128", "128");
            this.SetAdmin("db20-0,db21-0,db22-0,db23-0,db24-0,db25-0,db26-0", "0", "", "", "", "", "", "");
            this.SetAdmin("ec10,ec11", "0", "");

            string[] camera =
            {
                "c.1.pan", "0", "c.1.tilt", "-3000", "c.1.zoom", "6000",
                "c.1.pan.limit.min", "-17000", "c.1.pan.limit.max", "17000", "c.1.tilt.limit.min", "-9000", "c.1.tilt.limit.max", "0",
                "c.1.zoom.limit.min", "100", "c.1.zoom.limit.max", "6000", "c.1.zoom.d", "300",
                "c.1.exp", "auto", "c.1.me.shutter", "100", "c.1.me.iris", "50", "c.1.me.gain", "0", "c.1.ae.brightness", "0",
                "c.1.wb", "auto", "c.1.wb.value", "128-128", "c.1.shade", "off", "c.1.shade.param", "0",
                "c.1.focus", "auto", "c.1.focus.value", "0", "c.1.is", "off", "v.list", "jpg:480x270,jpg:1280x720"
            };
            for (int i = 0; i < camera.Length; i += 2)
            {
                this.cameraItems[camera[i]] = camera[i + 1];
            }
        }

        private void SetAdmin(string items, params string[] values)
        {
            string[] names = items.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                this.adminItems[names[i]] = values[i];
            }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(() =>
            {
                while (this.listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = this.listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(state => this.Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (context.Request.Headers["Authorization"] != this.authorization)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    this.Answer(response, 401, null);
                    return;
                }
                NameValueCollection query = context.Request.QueryString;
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (path.StartsWith("admin/"))
                {
                    lock (this.sync)
                    {
                        this.HandleAdmin(path, query, response);
                    }
                }
                else
                {
                    this.HandleCamera(path, query, context.Request, response);
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                this.Answer(response, 500, null);
            }
        }

        #region admin/*

        private void HandleAdmin(string path, NameValueCollection query, HttpListenerResponse response)
        {
            string session = query["session"];
            if (path == "admin/open")
            {
                if (this.adminSession != null)
                {
                    this.Answer(response, 409, null);
                    return;
                }
                this.adminSession = "s" + (++this.nextId);
                this.Answer(response, 200, "session", this.adminSession);
                return;
            }
            if (path == "admin/close" && (session == null || session == this.adminSession))
            {
                this.adminSession = null;
                this.pendingItems.Clear();
                this.Answer(response, 200);
                return;
            }
            if (session == null || session != this.adminSession)
            {
                this.Answer(response, 409, null);
                return;
            }
            switch (path)
            {
                case "admin/get":
                    string[] items = (query["items"] ?? string.Empty).Split(',');
                    if (items.Any(item => !this.adminItems.ContainsKey(item)))
                    {
                        this.Answer(response, 404, null);
                        return;
                    }
                    this.Answer(response, 200, items.SelectMany(item => new[] { item, this.pendingItems.ContainsKey(item) ? this.pendingItems[item] : this.adminItems[item] }).ToArray());
                    return;
                case "admin/set":
                    string[] names = query.AllKeys.Where(name => name != "session").ToArray();
                    if (names.Any(name => !this.adminItems.ContainsKey(name)))
                    {
                        this.Answer(response, 404, null);
                        return;
                    }
                    foreach (string name in names)
                    {
                        this.pendingItems[name] = query[name];
                    }
                    this.Answer(response, 200);
                    return;
                case "admin/save":
                    foreach (KeyValuePair<string, string> item in this.pendingItems)
                    {
                        this.adminItems[item.Key] = item.Value;
                    }
                    this.pendingItems.Clear();
                    this.Answer(response, 200);
                    return;
                default:
                    this.Answer(response, 404, null);
                    return;
            }
        }

        #endregion

        #region camera/*

        private void HandleCamera(string path, NameValueCollection query, HttpListenerRequest request, HttpListenerResponse response)
        {
            string connection = query["connection"];
            if (path == "camera/info")
            {
                this.AnswerInformation(query, response);
                return;
            }
            lock (this.sync)
            {
                if (path == "camera/open")
                {
                    connection = "c" + (++this.nextId);
                    this.connections.Add(connection);
                    this.Answer(response, 200, "connection", connection);
                    return;
                }
                if (connection == null || !this.connections.Contains(connection))
                {
                    this.Answer(response, 403, null);
                    return;
                }
                switch (path)
                {
                    case "camera/close":
                        this.connections.Remove(connection);
                        if (this.controlHolder == connection)
                        {
                            this.controlHolder = null;
                        }
                        this.Answer(response, 200);
                        return;
                    case "camera/claim":
                        if (this.controlHolder == null)
                        {
                            this.controlHolder = connection;
                        }
                        this.Answer(response, 200, "control", this.controlHolder == connection ? "enabled" : "disabled");
                        return;
                    case "camera/yield":
                        if (this.controlHolder == connection)
                        {
                            this.controlHolder = null;
                        }
                        this.Answer(response, 200, "control", "disabled");
                        return;
                    case "camera/control":
                        if (this.controlHolder != connection)
                        {
                            response.AddHeader("Livescope-Status", "408");
                            this.Answer(response, 200);
                            return;
                        }
                        this.Control(query);
                        this.Answer(response, 200);
                        return;
                    case "camera/image":
                        this.Answer(response, "image/jpeg", this.frame);
                        return;
                    case "camera/panorama":
                        if (request.HttpMethod == "POST")
                        {
                            this.Answer(response, this.RegisterPanorama(request) ? 200 : 400);
                        }
                        else if (this.panorama == null)
                        {
                            this.Answer(response, 404, null);
                        }
                        else
                        {
                            this.Answer(response, "image/jpeg", this.panorama);
                        }
                        return;
                    case "camera/session":
                        string[] sizes = this.cameraItems["v.list"].Split(',').Select(size => size.Substring(4)).ToArray();
                        int width = int.Parse(query["width"] ?? "0");
                        string chosen = sizes.LastOrDefault(size => int.Parse(size.Split('x')[0]) <= width) ?? sizes[0];
                        this.Answer(response, 200, "video", chosen);
                        return;
                    default:
                        this.Answer(response, 404, null);
                        return;
                }
            }
        }

        /// <summary>
        /// Applies a control: pan, tilt and zoom within their limits, the lock commands (keep, current, fix) as manual.
        /// </summary>
        private void Control(NameValueCollection query)
        {
            foreach (string axis in new[] { "pan", "tilt", "zoom" })
            {
                int value;
                if (int.TryParse(query[axis], out value))
                {
                    int min = int.Parse(this.cameraItems["c.1." + axis + ".limit.min"]);
                    int max = int.Parse(this.cameraItems["c.1." + axis + ".limit.max"]);
                    this.cameraItems["c.1." + axis] = Math.Max(min, Math.Min(max, value)).ToString();
                }
            }
            foreach (string name in new[] { "exp", "me.shutter", "me.iris", "me.gain", "ae.brightness", "wb", "wb.value", "focus", "focus.value", "shade", "shade.param" })
            {
                string value = query[name];
                if (value != null)
                {
                    this.cameraItems["c.1." + name] = value == "keep" || value == "current" || value == "fix" ? "manual" : value;
                }
            }
            this.Changed();
        }

        /// <summary>
        /// Keeps a panorama JPEG and reports its view area (from its 24-byte APP0 header) and image size; an upload no longer
        /// than that header is not kept.
        /// </summary>
        private bool RegisterPanorama(HttpListenerRequest request)
        {
            byte[] image;
            using (MemoryStream data = new MemoryStream())
            {
                request.InputStream.CopyTo(data);
                image = data.ToArray();
            }
            if (image.Length <= 24)
            {
                return false;
            }
            Func<int, int> word = index => (image[index] << 8) | image[index + 1];
            this.panorama = image;
            this.cameraItems["c.1.panorama.1.view"] = string.Join(",", (short)word(6), (short)word(8), word(10), word(12));
            this.cameraItems["c.1.panorama.1.image"] = word(14) + "x" + word(16);
            this.Changed();
            return true;
        }

        private void Changed()
        {
            this.version++;
            Monitor.PulseAll(this.sync);
        }

        /// <summary>
        /// Answers the camera items once the version passes "since", or after "wait" seconds (30 by default).
        /// </summary>
        private void AnswerInformation(NameValueCollection query, HttpListenerResponse response)
        {
            int since = int.Parse(query["since"] ?? "0");
            DateTime until = DateTime.UtcNow.AddSeconds(int.Parse(query["wait"] ?? "30"));
            string[] items = query["items"] == null ? null : query["items"].Split(',');
            List<string> values = new List<string>();
            lock (this.sync)
            {
                while (this.version <= since && DateTime.UtcNow < until)
                {
                    Monitor.Wait(this.sync, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds));
                }
                values.Add("version");
                values.Add(this.version.ToString());
                foreach (KeyValuePair<string, string> item in this.cameraItems.Where(item => items == null || items.Contains(item.Key)))
                {
                    values.Add(item.Key);
                    values.Add(item.Value);
                }
            }
            this.Answer(response, 200, values.ToArray());
        }

        #endregion

        /// <summary>
        /// Answers "name=value" lines (values URL-encoded), or only a status when nameValues is null.
        /// </summary>
        private void Answer(HttpListenerResponse response, int status, params string[] nameValues)
        {
            response.StatusCode = status;
            StringBuilder text = new StringBuilder();
            for (int i = 0; nameValues != null && i + 1 < nameValues.Length; i += 2)
            {
                text.Append(nameValues[i]).Append('=').Append(Uri.EscapeDataString(nameValues[i + 1])).Append('\n');
            }
            this.Answer(response, "text/plain", Encoding.UTF8.GetBytes(text.ToString()));
        }

        private void Answer(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
