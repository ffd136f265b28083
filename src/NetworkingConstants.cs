/// <summary>
/// Holds fixed hosts and ports for the master server and facilitator.
/// </summary>
public class NetworkingConstants 
{
	public const string MasterServerIP = "203.0.113.10";
	public const string FacilitatorIP = "203.0.113.10";
	
	public const int MasterServerPort = 23466;
	public const int FacilitatorPort = 50005;
}
