/// <summary>
/// Role in an online match; Undefined until a role is assigned.
/// </summary>
public enum NetworkPlayerType
{
	Undefined = 0,
	Server,
	Client
}
