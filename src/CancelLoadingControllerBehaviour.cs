/*
 * Menu page that shows a header and a description while loading runs. Both text fields are
 * optional, and SetProgress appends a percentage to the description.
 */
using UnityEngine;
using UnityEngine.UI;

public class CancelLoadingControllerBehaviour : MenuControllerBehaviour {

	public Text header;
	public Text description;

    public override string MenuName {
        get {
            return "Cancel loading";
        }
    }

    public void SetActiveWithParent(MenuControllerBehaviour parent, string header, string description) {
        ShowWithParent(parent);

        SetHeader(header);
        SetDescription(description);
    }

    public void SetHeader(string text) {
        // A Text field left unassigned is skipped and does not throw.
        if (header != null) {
            header.text = text;
        }
    }

    public void SetDescription(string text) {
        if (description != null) {
            description.text = text;
        }
    }

    public void SetProgress(string header, string description, float progress) {
        SetHeader(header);
        // Example: description "Assets" and progress 42 give "Assets" and "42%" on two lines; the
        // value is printed as passed, with no scaling.
        SetDescription(string.Format("{0}\n{1}%", description, progress));
    }

}
