/*
 * Menu that shows a header and a description and raises OkClicked when the user confirms. Both
 * text fields are optional, and a click with no subscribers does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationControllerBehaviour : MenuControllerBehaviour {

	public Text header;
	public Text description;

    public event EventHandler<EventArgs> OkClicked;

    public override string MenuName {
        get {
            return "Confirmation";
        }
    }

    /// <summary>
    /// Shows the page above its parent before filling in the text.
    /// </summary>
    public void SetActiveWithParent(MenuControllerBehaviour parent, string header, string description) {
        ShowWithParent(parent);

        SetHeader(header);
        SetDescription(description);
    }

    public void SetHeader(string text) {
        if (header != null) {
            header.text = text;
        }
    }

    public void SetDescription(string text) {
        if (description != null) {
            description.text = text;
        }
    }

    public void OkClick() {
        // Copied to a local so a listener removed after the null check cannot cause a null
        // invocation.
        var handler = OkClicked;
        if (handler != null) {
            handler(this, new EventArgs());
        }
    }
}
