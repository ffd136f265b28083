// Stand-in for the Unity Ads 1.x plug-in (UnityEngine.Advertisements), plain, not the real SDK: the video is ready
// once initialised, and showing it "plays" it and reports Finished on the next engine frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public bool pause { get; set; }
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        private static bool _initialized;

        public static bool isSupported { get { return true; } }

        public static bool allowPrecache { set { } }

        public static void Initialize(string appId, bool testMode)
        {
            _initialized = true;
            Console.WriteLine("[ads] video initialised (" + appId + (testMode ? ", test mode" : "") + "): ready");
        }

        public static bool isReady(string zoneId = null) { return _initialized; }

        public static void Show(string zoneId, ShowOptions options)
        {
            ShowResult result = _initialized ? ShowResult.Finished : ShowResult.Failed;
            Console.WriteLine(_initialized ? "[ads] video shown" : "[ads] video not ready");
            Action<ShowResult> callback = options != null ? options.resultCallback : null;
            if (callback != null)
                PluginCallbacks.NextFrame("unityads", () =>
                {
                    Console.WriteLine("[ads] video result " + result);
                    callback(result);
                });
        }

        /// <summary>Host/test hook: back to not initialised (no video ready), pending results dropped.</summary>
        public static void Reset()
        {
            _initialized = false;
            PluginCallbacks.Clear("unityads");
        }
    }
}
