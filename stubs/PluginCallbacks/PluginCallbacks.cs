// Stand-in helper for the plug-ins' native-to-script callback channel (plain, not a real plug-in): callbacks queued
// by the ads, billing and Facebook stand-ins run at the start of the next engine frame (UnityEngine.Engine.FrameStarted).
using System;
using System.Collections.Generic;

internal static class PluginCallbacks
{
    private static List<KeyValuePair<string, Action>> _pending = new List<KeyValuePair<string, Action>>();

    /// <summary>Runs the callback at the start of the next Engine.Frame(); owner names the plug-in, for Clear.</summary>
    public static void NextFrame(string owner, Action callback)
    {
        // Unsubscribe first so there is exactly one subscription, even if the host has cleared the event.
        UnityEngine.Engine.FrameStarted -= Drain;
        UnityEngine.Engine.FrameStarted += Drain;
        _pending.Add(new KeyValuePair<string, Action>(owner, callback));
    }

    /// <summary>Drops the callbacks still waiting for the given plug-in (used by the Reset hooks).</summary>
    public static void Clear(string owner)
    {
        _pending.RemoveAll(p => p.Key == owner);
    }

    private static void Drain()
    {
        // Callbacks queued while draining wait for the following frame.
        var batch = _pending;
        _pending = new List<KeyValuePair<string, Action>>();
        // Every callback runs even if one throws; the first exception is rethrown afterwards.
        System.Runtime.ExceptionServices.ExceptionDispatchInfo first = null;
        foreach (var p in batch)
        {
            try { p.Value(); }
            catch (Exception e) { if (first == null) first = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e); }
        }
        if (first != null)
            first.Throw();
    }
}
