/// <summary>
/// Holds only a double Timestamp, which is 0 in a default instance.
/// </summary>
public struct PudNetworkRigidbody2DSyncState
{
	public double Timestamp;
}
