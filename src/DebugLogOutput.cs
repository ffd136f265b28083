/*
 * Flags for where debug logs go; values combine, so 3 means both.
 */
using System;

[Flags]
public enum DebugLogOutput
{
	Console = 1,
	ConsoleBehaviour = 2
}
