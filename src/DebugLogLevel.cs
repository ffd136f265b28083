/// <summary>
/// Ordered from the most to the least verbose.
/// </summary>
public enum DebugLogLevel
{
	Trace,
	Debug,
	Error
}
