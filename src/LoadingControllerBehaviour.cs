/*
 * Loading menu that, when shown over a parent menu, writes the given header and description into
 * its text fields; an unassigned text field is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingControllerBehaviour : MenuControllerBehaviour
{
	public override string MenuName
	{
		get
		{
			return "Loading";;
		}
	}

	public Text header;
	public Text description;

	/// <summary>
	/// Shows the menu before setting its text, so both texts are written even if showing changes
	/// state.
	/// </summary>
	public void SetActiveWithParent(MenuControllerBehaviour parent, string header, string description)
	{
		ShowWithParent(parent);
		SetHeader (header);
		SetDescription (description);

	}

	public void SetHeader (string text)
	{
		if (header != null) 
		{
			header.text = text;
		}
	}

	public void SetDescription(string text)
	{
		if (description != null) 
		{
			description.text = text;
		}
	}

	protected override void Initialize ()
	{
		base.Initialize ();
	}
}
