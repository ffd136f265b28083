/*
 * Menu for choosing offline or online play. The four click methods follow one pattern: each logs a
 * Google Analytics event with MenuName as the category and its own action text. It then raises its
 * matching event with this menu as Parent, so a handler can open the next menu above this one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChooseGameControllerBehaviour : MenuControllerBehaviour 
{
    public Image offlineSheet;
    public Image onlineSheet;

    public Button singlePlayerButton;
    public Button multiplayerButton;

    public Button friendButton;
	public Button anyoneButton;

    public event EventHandler<MenuEventArgs> SinglePlayerClicked;
    public event EventHandler<MenuEventArgs> MultiPlayerClicked;
    public event EventHandler<MenuEventArgs> FriendClicked;
    public event EventHandler<MenuEventArgs> AnybodyClicked;

    public override string MenuName {
        get {
            return "Choose game";
        }
    }

    public void FriendClick()
	{
        GoogleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory(MenuName).SetEventAction("Online friend"));

		// Copying to a local means a listener removed between the null check and the call cannot
		// cause a null invocation.
		var handler = FriendClicked;
		if (handler != null)
		{
			// Setting Parent to this menu tells the handler which page to return to.
			handler(this, new MenuEventArgs { Parent = this });
		}
	}

	public void AnyoneClick()
	{
        GoogleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory(MenuName).SetEventAction("Online anyone"));

		var handler = AnybodyClicked;
		if (handler != null)
		{
			handler(this, new MenuEventArgs { Parent = this });
		}
	}

	public void SinglePlayerClick()
	{
        GoogleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory(MenuName).SetEventAction("Offline single player"));

		var handler = SinglePlayerClicked;
		if (handler != null)
		{
			handler(this, new MenuEventArgs { Parent = this });
		}
	}

	public void MultiPlayerClick()
	{
        GoogleAnalytics.LogEvent(new EventHitBuilder().SetEventCategory(MenuName).SetEventAction("Offline two players"));
		
		var handler = MultiPlayerClicked;
		if (handler != null)
		{
			handler(this, new MenuEventArgs { Parent = this });
		}
	}

	/// <summary>
	/// Adds nothing to the base setup.
	/// </summary>
	protected override void Initialize()
	{
        base.Initialize();
	}
}
