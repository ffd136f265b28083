/// <summary>
/// Reasons an online match setup can fail; it holds a single value.
/// </summary>
public enum NetworkMatchSetupFailedCode
{
	GoogleOnRoomConnectedFailed
}
