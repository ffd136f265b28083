// Stand-in for the Unity engine's services (plain, not the real engine): Application (URLs and quit printed and
// recorded, log callback), Debug, Handheld, PlayerPrefs kept in a file, Resources read from a folder, WWW over HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum NetworkStateSynchronization { Off, ReliableDeltaCompressed, Unreliable }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        static LogCallback _log;
        static bool _inLog;
        /// <summary>Host records: every URL opened, and whether Quit was called.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        /// <summary>As in Unity 4, the handler replaces the previous one (null removes it).</summary>
        public static void RegisterLogCallback(LogCallback handler) { _log = handler; }
        /// <summary>
        /// Unity opens the URL in the system browser; this stub only prints it and appends it to
        /// OpenedUrls, so a test can check which links were opened.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("[app] open url " + url); OpenedUrls.Add(url); }
        /// <summary>
        /// Unity closes the player; this stub only prints and sets QuitRequested, and the program
        /// keeps running.
        /// </summary>
        public static void Quit() { Console.WriteLine("[app] quit"); QuitRequested = true; }
        /// <summary>NotReachable when GAME_NETWORK=none.</summary>
        public static NetworkReachability internetReachability
        {
            // Unity reports the device's real connection; this stub reads only GAME_NETWORK,
            // giving NotReachable when it equals none in any letter case and a local network
            // otherwise.
            get
            {
                return string.Equals(Environment.GetEnvironmentVariable("GAME_NETWORK"), "none", StringComparison.OrdinalIgnoreCase)
                    ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            var h = _log;
            if (h == null || _inLog) return;
            _inLog = true;
            try { h(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("[engine] exception in log callback: " + e.Message); }
            finally { _inLog = false; }
        }
        internal static void Reset() { _log = null; OpenedUrls.Clear(); QuitRequested = false; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(text);
            Application.Log(text, "", type);
        }
    }

    public static class Handheld
    {
        public static int VibrateCount;
        /// <summary>
        /// Unity makes the device vibrate; this stub only prints and counts the calls in
        /// VibrateCount.
        /// </summary>
        public static void Vibrate() { Console.WriteLine("[device] vibrate"); VibrateCount++; }
    }

    /// <summary>Kept in GAME_PREFS_DIR/playerprefs.txt (default ./prefs): loaded on first access, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _data;

        /// <summary>GAME_PREFS_DIR, default ./prefs.</summary>
        internal static string Folder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("GAME_PREFS_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "prefs") : dir;
            }
        }

        static string FilePath { get { return Path.Combine(Folder, "playerprefs.txt"); } }

        static Dictionary<string, object> Data
        {
            get
            {
                if (_data != null) return _data;
                _data = new Dictionary<string, object>();
                var path = FilePath;
                if (!File.Exists(path)) return _data;
                var inv = CultureInfo.InvariantCulture;
                foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[1]), value = Unescape(parts[2]);
                    int i; float f;
                    if (parts[0] == "i" && int.TryParse(value, NumberStyles.Integer, inv, out i)) _data[key] = i;
                    else if (parts[0] == "f" && float.TryParse(value, NumberStyles.Float, inv, out f)) _data[key] = f;
                    else if (parts[0] == "s") _data[key] = value;
                }
                return _data;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static void Write()
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var sb = new StringBuilder();
            var inv = CultureInfo.InvariantCulture;
            foreach (var kv in Data)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = kv.Value is float ? ((float)kv.Value).ToString("R", inv) : Convert.ToString(kv.Value, inv);
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
            }
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
            File.Move(tmp, path, true);
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Data.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }
        /// <summary>
        /// Unity keeps changes in memory and writes them to disk on Save or when the application
        /// quits; this stub rewrites the whole file on every set.
        /// </summary>
        static void Set(string key, object value) { Data[key] = value; Write(); }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Data.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void Save() { Write(); }
        internal static void Reset() { _data = null; }
    }

    /// <summary>Reads the Resources folder beside the program (AppContext.BaseDirectory/Resources); only file names matter.</summary>
    public static class Resources
    {
        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
        /// <summary>
        /// Unity's Load returns the asset read from the file; this stub only builds an empty
        /// instance of T named after the file, never reads the file's content, and gives null for
        /// an abstract T.
        /// </summary>
        static T Make<T>(string file) where T : Object
        {
            if (typeof(T).IsAbstract) return null;
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }
        static bool Usable(string f) { return !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase); }

        /// <summary>An instance of T named after the file "path.*", or null if there is no such file.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full); var name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            var files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (var f in files)
                if (Usable(f) && Path.GetFileNameWithoutExtension(f) == name) return Make<T>(f);
            return null;
        }

        /// <summary>One T per file under the folder (recursively), in ordinal order of their paths.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(dir)) return new T[0];
            var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.RemoveAll(f => !Usable(f));
            files.Sort(StringComparer.Ordinal);
            var list = new List<T>();
            foreach (var f in files) { var o = Make<T>(f); if (o != null) list.Add(o); }
            return list.ToArray();
        }
    }

    /// <summary>A real HTTP GET started at once; GAME_WEB_HOST replaces scheme, host and port of the URL.</summary>
    public class WWW
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool _done;
        string _error, _text = "";

        public WWW(string url)
        {
            this.url = Rewrite(url);
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await Http.GetAsync(this.url).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        if (response.IsSuccessStatusCode) _text = body;
                        else _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e) { _error = e.Message; }
                finally { _done = true; }
            });
        }

        /// <summary>
        /// Unity's WWW requests the URL as given; this stub, when GAME_WEB_HOST is set and both
        /// URLs parse as absolute, swaps in that scheme, host and port and keeps the path and
        /// query.
        /// </summary>
        static string Rewrite(string url)
        {
            var host = Environment.GetEnvironmentVariable("GAME_WEB_HOST");
            Uri u, h;
            if (string.IsNullOrEmpty(host) || !Uri.TryCreate(url, UriKind.Absolute, out u) || !Uri.TryCreate(host, UriKind.Absolute, out h)) return url;
            return new UriBuilder(u) { Scheme = h.Scheme, Host = h.Host, Port = h.Port }.Uri.AbsoluteUri;
        }

        public string url { get; private set; }
        public bool isDone { get { return _done; } }
        /// <summary>Null on success, else a message (with the status code for HTTP errors).</summary>
        public string error { get { return _done ? _error : null; } }
        public string text { get { return _done ? _text : ""; } }
    }
}
