/*
 * Main menu that turns button clicks into a MainMenuItemClicked event and keeps button visibility
 * in line with game options. Initialize subscribes to ad-removal changes so the remove-ads button
 * hides when ads are removed, while the Facebook button is always hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuControllerBehaviour : MenuControllerBehaviour
{
	public event EventHandler<MainMenuItemEventArgs> MainMenuItemClicked;

	public override string MenuName { get { return "Main"; }}

	public Button leaderboardButton;
	public Button achievementsButton;
	public Button removeAdsButton;
	public Button connectWithFacebookButton;
	public Button invitationButton;
	public Image invitationCircleImage;
	public Text numberOfInvitationsText;

	/// <summary>
	/// The int is cast to MainMenuItem without a range check, so any value is passed on. Copying
	/// the event to a local first keeps a handler removed mid-check from causing a null call.
	/// </summary>
	public void ButtonClick(int menuItem)
	{
		EventHandler<MainMenuItemEventArgs> mainMenuItemClicked = MainMenuItemClicked;
		if(mainMenuItemClicked != null)
		{
			mainMenuItemClicked(this, new MainMenuItemEventArgs() { MainMenuItem = (MainMenuItem)menuItem });
		}
	}

	public void SetActiveButton()
	{
		if (removeAdsButton != null) 
		{
			removeAdsButton.gameObject.SetActive (!Game.Options.IsAdsRemoved);
		}

		if(connectWithFacebookButton != null)
		{
			connectWithFacebookButton.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// The badge is toggled only when the count text is assigned: count 3 shows "3" with the
	/// circle, 0 shows "0" and hides it.
	/// </summary>
	public void SetNumberOfInvitation(int count)
	{
		if(numberOfInvitationsText != null)
		{
			numberOfInvitationsText.text = count.ToString();
			if(count > 0 && invitationCircleImage != null)
			{
				invitationCircleImage.gameObject.SetActive(true);
			}
			else if(invitationCircleImage != null)
			{
				invitationCircleImage.gameObject.SetActive(false);
			}
		}
	}

	protected override void Initialize ()
	{
		base.Initialize ();
		// The handler reruns SetActiveButton; the call after it sets the starting state.
		Game.Options.IsAdsRemovedChanged += Options_IsAdsRemovedChanged;
		SetActiveButton ();
		SetNumberOfInvitation(0);
	}

	void Options_IsAdsRemovedChanged (object sender, EventArgs<bool> e)
	{
		SetActiveButton ();
	}
}
