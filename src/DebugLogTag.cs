/// <summary>
/// Tags that classify debug log messages; Any, listed first, has the value 0.
/// </summary>
public enum DebugLogTag
{
	Any,
	Common,
	UnhandledException,
	LoadingOnlineMatchObjectsFebruary08,
	Networking,
	GoogleConnectionFebruary05,
	MatchMessageTransciever,
	InternalMessageTransciever,
	Social,
	BallBehaviour,
	PudBehaviour,
	ShopFebruary08,
	Gameplay,
	ResourceLoading,
	Input
}
