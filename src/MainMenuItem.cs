/// <summary>
/// Main menu items; the numbers are the ints the menu buttons pass to ButtonClick.
/// </summary>
public enum MainMenuItem
{
	PlayGame = 0,
	Options = 1,
	Leaderboards = 2,
	Achievements = 3,
	Profile = 4,
	Invitations = 5,
	ConnectWithFacebook = 6,
	RemoveAds = 7
}
