// Stand-in for the game's stats and level-sharing server (the real one can't be reached here):
// takes form POSTs on 127.0.0.1, records analytics events, stores published levels under new ids,
// lists them with their votes, returns a level's data and counts votes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace GameStats {
    public class StatsServer {
        public class Level {
            public string id, title, data;
            public int up, down;
        }

        /// <summary>Everything recorded, for a reader or a test.</summary>
        public readonly List<NameValueCollection> events = new List<NameValueCollection>();
        public readonly List<Level> levels = new List<Level>();
        readonly HttpListener listener = new HttpListener();
        readonly TextWriter log;

        public StatsServer(int port, TextWriter log) {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.log = log;
        }

        public static int Main(string[] args) {
            if (args.Length != 1 || !int.TryParse(args[0], out int port)) {
                Console.Error.WriteLine("usage: GameStats PORT");
                return 2;
            }
            StatsServer server = new StatsServer(port, Console.Out);
            server.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start() {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Stop(); }

        void Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                try {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string reply;
                    lock (levels) { reply = Answer(HttpUtility.ParseQueryString(body)); }
                    log?.WriteLine(body + " -> " + reply.Replace("\n", " / "));
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                } catch (Exception e) when (e is HttpListenerException || e is IOException) {
                    // the sender left early: only its own request is lost
                    log?.WriteLine("sender left: " + e.Message);
                    context.Response.Abort();
                }
            }
        }

        /// <summary>The protocol: one form in, the reply text out.</summary>
        public string Answer(NameValueCollection form) {
            if (form["event"] != null) {
                events.Add(form);
                return "OKAY";
            }
            if (form["publish_title"] != null && form["publish_data"] != null) {
                levels.Add(new Level { id = (levels.Count + 1).ToString(), title = form["publish_title"], data = form["publish_data"] });
                return "OKAY";
            }
            if (form["request"] == "published_levels") {
                return string.Join("\n", levels.Select(l => l.id + "," + l.up + "," + l.down + "," + l.title));
            }
            Level level = levels.FirstOrDefault(l => l.id == (form["data_level"] ?? form["vote_level"]));
            if (level == null) {
                return "ERROR";
            }
            if (form["data_level"] != null) {
                return level.data;
            }
            if (form["vote_type"] == "up") {
                level.up++;
                return "OKAY";
            }
            if (form["vote_type"] == "down") {
                level.down++;
                return "OKAY";
            }
            return "ERROR";
        }
    }
}
