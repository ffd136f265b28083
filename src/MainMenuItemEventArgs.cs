/// <summary>
/// Menu event data that also names the chosen main menu item.
/// </summary>
public class MainMenuItemEventArgs : MenuEventArgs
{
	public MainMenuItem MainMenuItem { get; set; }
}
