// Stand-in for the Unity Ads 1.x plug-in (UnityEngine.Advertisements), plain, not the real SDK: the video is ready
// 2 s of game time after Initialize (its download), and showing it "plays" it and reports Finished on the next engine
// frame (Skipped when a test has called SkipNextVideoForTest).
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
        /// <summary>Game time the first video takes to download after Initialize.</summary>
        public const float DownloadSeconds = 2f;
        private static bool _initialized;
        private static float _readyAt;
        private static bool _skipNext;

        public static bool isSupported { get { return true; } }

        public static bool allowPrecache { set { } }

        public static void Initialize(string appId, bool testMode)
        {
            _initialized = true;
            _readyAt = Time.time + DownloadSeconds;
            Console.WriteLine("[ads] video initialised (" + appId + (testMode ? ", test mode" : "") + "): ready in " + DownloadSeconds + " s");
        }

        public static bool isReady(string zoneId = null) { return _initialized && Time.time >= _readyAt; }

        public static void Show(string zoneId, ShowOptions options)
        {
            bool ready = isReady(zoneId);
            ShowResult result = !ready ? ShowResult.Failed : _skipNext ? ShowResult.Skipped : ShowResult.Finished;
            _skipNext = false;
            Console.WriteLine(ready ? "[ads] video shown" : "[ads] video not ready");
            Action<ShowResult> callback = options != null ? options.resultCallback : null;
            if (callback != null)
                PluginCallbacks.NextFrame("unityads", () =>
                {
                    Console.WriteLine("[ads] video result " + result);
                    callback(result);
                });
        }

        /// <summary>Test hook: the user closes the next video before its end (result Skipped).</summary>
        public static void SkipNextVideoForTest()
        {
            _skipNext = true;
        }

        /// <summary>Host/test hook: back to not initialised (no video ready), pending results dropped.</summary>
        public static void Reset()
        {
            _initialized = false;
            _skipNext = false;
            PluginCallbacks.Clear("unityads");
        }
    }
}
