/*
 * Static logger that writes a message only when its tag is enabled (or Any is) and its level
 * reaches the threshold. It writes to the Unity console, to the in-game console behaviour, or to
 * both, according to the output flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InternalDebug
{
	public static HashSet<DebugLogTag> Tags { get; set; }

	public static DebugLogLevel ThresholdLevel { get; set; }

	public static DebugLogOutput Output { get; set; }

	static InternalDebug()
	{
		// By default only two tags are enabled and output goes only to the console behaviour.
		// Messages under other tags, including Common from the two-argument Log, are therefore
		// dropped.
		Tags = new HashSet<DebugLogTag>();
		Tags.Add(DebugLogTag.UnhandledException);
		Tags.Add(DebugLogTag.LoadingOnlineMatchObjectsFebruary08);

		ThresholdLevel = DebugLogLevel.Debug;

		Output = DebugLogOutput.ConsoleBehaviour;
	}

	public static void Log(DebugLogLevel level, string message)
	{
		Log(level, DebugLogTag.Common, message);
	}

	public static void Log(DebugLogLevel level, DebugLogTag tag, string message)
	{
		if (Tags.Contains(DebugLogTag.Any) || Tags.Contains(tag))
			if (level >= ThresholdLevel)
			{
				// Each output is a flag bit tested on its own, so both outputs can be on at once.
				if ((Output & DebugLogOutput.Console) == DebugLogOutput.Console)
					Debug.Log(message);
				if ((Output & DebugLogOutput.ConsoleBehaviour) == DebugLogOutput.ConsoleBehaviour)
					DebugConsoleBehaviour.Log(false, message);
			}
	}
}
