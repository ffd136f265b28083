/*
 * Options screen that keeps three controls and the game's options in step in both directions.
 * Option change events update the sound and vibration toggles and the difficulty picker. User
 * changes on those controls write back to GameManager.Instance.Options. Initialize registers the
 * menu through base first, then seeds each control from the current option values and subscribes
 * to its changes.
 */
using System;
using UnityEngine;

public class OptionsControllerBehaviour : MenuControllerBehaviour {
  #region Editor variables
  public ToggleControlBehaviour soundToggleControl;
  public ToggleControlBehaviour vibrationToggleControl;
  public DifficultyPickerControlBehaviour difficultyPickerControl;
  #endregion

  #region MenuName
  public override string MenuName {
    get { return "Options"; }
  }
  #endregion

  #region Public methods
  /// <summary>
  /// Shows the screen under the given parent, then sets whether difficulty may be changed; the
  /// pause menu opens it with changing disabled.
  /// </summary>
  public virtual void ShowWithParent(MenuControllerBehaviour parent, bool isDifficultyPickerEnabled) {
    this.ShowWithParent(parent);

    this.difficultyPickerControl.SetChangingEnable(isDifficultyPickerEnabled);
  }
  #endregion

  #region Protected methods
  protected override void Initialize() {
    base.Initialize();
    this.Game.Options.DifficultyChanged += Options_DifficultyChanged;
    this.Game.Options.IsSoundChanged += Options_IsSoundChanged;
    this.Game.Options.IsVibrationChanged += Options_IsVibrationChanged;

    // Each control gets its current value before its change handler is attached.
    this.soundToggleControl.SetValue(this.Game.Options.IsSound);
    this.soundToggleControl.ToggleSwitched += this.soundToggleControl_ToggleSwitched;

    this.vibrationToggleControl.SetValue(this.Game.Options.IsVibration);
    this.vibrationToggleControl.ToggleSwitched += this.vibrationToggleControl_ToggleSwitched;

    this.difficultyPickerControl.SetValue(this.Game.Options.Difficulty);
    this.difficultyPickerControl.DifficultyChanged += this.difficultyPickerControl_DifficultyChanged;
  }
  #endregion

  #region Private methods
  private void Options_IsSoundChanged(object sender, EventArgs<bool> e) {
    this.soundToggleControl.SetValue(e.Data);
  }
  
  private void Options_IsVibrationChanged(object sender, EventArgs<bool> e) {
    this.vibrationToggleControl.SetValue(e.Data);
  }
  
  private void Options_DifficultyChanged(object sender, EventArgs<string> e) {
    this.difficultyPickerControl.SetValue(e.Data);
  }
  
  private void soundToggleControl_ToggleSwitched(object sender, ToggleSwitchEventArgs e) {
    GameManager.Instance.Options.IsSound = e.Value;
  }
  
  private void vibrationToggleControl_ToggleSwitched(object sender, ToggleSwitchEventArgs e) {
    GameManager.Instance.Options.IsVibration = e.Value;
  }
  
  private void difficultyPickerControl_DifficultyChanged(object sender, DifficultyChangeEventArgs e) {
    GameManager.Instance.Options.Difficulty = e.Difficulty;
  }
  #endregion
}
