// Stand-in for the Facebook SDK for Unity (FB, FBResult), plain, not the real SDK: init and login succeed, and the
// Graph API answers with a small text naming the query; callbacks come on the next engine frame.
using System;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod { GET, POST }

    public class FBResult
    {
        private readonly string _text;

        public FBResult(string text) { _text = text; }

        public string Text { get { return _text; } }
    }

    public static class FB
    {
        private static bool _initialized;
        private static bool _loggedIn;

        public static bool IsLoggedIn { get { return _loggedIn; } }

        public static void Init(InitDelegate onInitComplete)
        {
            Console.WriteLine("[facebook] init");
            PluginCallbacks.NextFrame("facebook", () =>
            {
                _initialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        /// <summary>
        /// Unlike the real SDK, no dialog shows and every requested scope is granted. Login fails
        /// only before Init's callback has run.
        /// </summary>
        public static void Login(string scope, FacebookDelegate callback)
        {
            Console.WriteLine("[facebook] login (scope " + scope + ")");
            PluginCallbacks.NextFrame("facebook", () =>
            {
                _loggedIn = _initialized;
                Console.WriteLine(_loggedIn ? "[facebook] logged in" : "[facebook] login failed: not initialised");
                string text = _loggedIn
                    ? "{\"is_logged_in\":true,\"user_id\":\"0\",\"granted_scopes\":\"" + Escape(scope) + "\"}"
                    : "{\"is_logged_in\":false}";
                if (callback != null)
                    callback(new FBResult(text));
            });
        }

        /// <summary>
        /// Unlike the real FB.API, no request is sent; the answer is built here, naming
        /// GAME_PLAYER_NAME or else Player.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate callback)
        {
            Console.WriteLine("[facebook] api " + method + " " + query);
            string name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME");
            if (string.IsNullOrEmpty(name))
                name = "Player";
            string text = "{\"query\":\"" + Escape(query) + "\",\"id\":\"0\",\"name\":\"" + Escape(name) + "\"}";
            PluginCallbacks.NextFrame("facebook", () =>
            {
                Console.WriteLine("[facebook] api answer " + text);
                if (callback != null)
                    callback(new FBResult(text));
            });
        }

        /// <summary>Host/test hook: not initialised, logged out, pending callbacks dropped.</summary>
        public static void Reset()
        {
            _initialized = false;
            _loggedIn = false;
            PluginCallbacks.Clear("facebook");
        }

        private static string Escape(string s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
