/*
 * Pause screen. Its Home and Restart buttons only raise events, passing this screen as Parent so
 * listeners can return to it. Options first opens the options screen with difficulty changes
 * disabled and with this screen as parent, then raises its event.
 */
using System;

public class PauseControllerBehaviour : MenuControllerBehaviour {
  #region Events
  public event EventHandler<MenuEventArgs> HomeClicked;
  public event EventHandler<MenuEventArgs> RestartClicked;
  public event EventHandler<MenuEventArgs> OptionsClicked;
  #endregion

  #region MenuName
  public override string MenuName {
    get { return "Pause"; }
  }
  #endregion

  #region Public methods
  public void HomeClick() {
    if (this.HomeClicked != null)
      this.HomeClicked(this, new MenuEventArgs { Parent = this });
  }

  public void RestartClick() {
    if (this.RestartClicked != null)
      this.RestartClicked(this, new MenuEventArgs { Parent = this });
  }

  public void OptionsClick() {
    this.Game.Menu.Find<OptionsControllerBehaviour>().ShowWithParent(this, false);

    if (this.OptionsClicked != null)
      this.OptionsClicked(this, new MenuEventArgs { Parent = this });
  }
  #endregion
}
