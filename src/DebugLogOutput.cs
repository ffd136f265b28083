using System;

[Flags]
public enum DebugLogOutput
{
	None = 0,
	Console = 1,
	ConsoleBehaviour = 2
}
