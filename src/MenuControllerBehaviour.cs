/*
 * Base for every menu screen. Awake loads the click sound, hooks it to every child button and then
 * runs Initialize, which registers the menu with the game's menu manager, so an override must call
 * base for the menu to stay registered. Showing and hiding go through IsActive, which logs the
 * screen and raises Showed when shown. Hide raises Hidden and, if a handler sets IsBackToParent,
 * hides this menu and shows the parent given to ShowWithParent. Each frame, Escape hides the menu
 * while it is active.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class MenuControllerBehaviour : MonoBehaviour {
  #region Private constant variables
  private const float AnimationLengthInSeconds = 0.5f;
  private const string AnimationActiveControlerProperty = "isActive";
  #endregion
  #region Private variables
  private MenuControllerBehaviour _parent;
  private AudioClip _buttonClickClip;
  private AudioManager _menuAudioManager;
  private GoogleAnalyticsV3 _googleAnalytics;
  /// <summary>
  /// Pending delayed switch-off, kept so that a later show or hide can stop it.
  /// </summary>
  private Coroutine _waitForAnimationEndCoroutine;
  #endregion
  #region MenuName
  public abstract string MenuName {
    get;
  }
  #endregion

  #region Events
  public event EventHandler<MenuEventArgs> Hidden;
  public event EventHandler<MenuEventArgs> Showed;
  #endregion

  #region Properties
  public virtual bool IsActive {
    get {
      return this.gameObject.activeInHierarchy;
    }
    // With an Animator, showing activates the object before the "isActive" bool is set so the show
    // animation can run; hiding leaves it active for 0.5 s so the hide animation can play first,
    // and a show or hide within that time stops the pending switch-off.
    set {
      var animator = this.GetComponent<Animator>();

      if (animator != null) {
        if (this._waitForAnimationEndCoroutine != null)
          this.StopCoroutine(this._waitForAnimationEndCoroutine);
        if (value)
          this.gameObject.SetActive(value);
        else if (!value && this.IsActive)
          this._waitForAnimationEndCoroutine = this.StartCoroutine(this.WaitForAnimationEndCorutine());
        animator.SetBool(AnimationActiveControlerProperty, value);
      } else
        this.gameObject.SetActive(value);

      // Showed fires on every true assignment, even when the menu is already active, and only
      // after the screen is logged.
      if (value) {
        GoogleAnalytics.LogScreen(MenuName);

        if (this.Showed != null) {
          this.Showed(this, new MenuEventArgs { Parent = this._parent });
        }
      }
    }
  }
  
  protected GameManager Game {
    get { return GameManager.Instance; }
  }
  
  protected GoogleAnalyticsV3 GoogleAnalytics {
    get {
      // Found once in the scene and then cached; while none exists, the search runs again on each
      // access.
      if (this._googleAnalytics == null)
        this._googleAnalytics = FindObjectOfType<GoogleAnalyticsV3>();

      return this._googleAnalytics;
    }
  }
  #endregion

  #region Monobehaviours
  public void Awake() {
    this._buttonClickClip = Resources.Load<AudioClip>("Audio/button-click");
    this._menuAudioManager = new AudioManager(this.gameObject, this);

    var buttons = this.GetComponentsInChildren<Button>();
    if (buttons != null) {
      foreach (var button in buttons) {
        button.onClick.AddListener(PlayButtonClickSound);
      }
    }

    this.Initialize();
  }
  
  public void Start() { }
  
  public void Update() {
    this.HandleBackButton();
  }
  #endregion

  #region Public methods
  public virtual void Hide() {
    var args = new MenuEventArgs {
      Parent = this._parent
    };

    if (this.Hidden != null) {
      this.Hidden(this, args);
    }

    // Handlers all receive this same args object. Hide itself changes no visibility unless a
    // handler sets IsBackToParent.
    if (args.IsBackToParent) {
      this.HideThisAndShowParent();
    }
  }
  
  public virtual void ShowWithParent(MenuControllerBehaviour parent) {
    this.SetParent(parent);
      
    // The parent is switched off before this menu is shown; a null parent leaves other menus
    // untouched.
    if (this._parent != null) {
      this._parent.IsActive = false;
    }

    this.IsActive = true;
  }
  
  public void SetParent(MenuControllerBehaviour parent) {
    this._parent = parent;
  }
  #endregion

  #region Protected methods
  protected virtual void Initialize() {
    this.Game.Menu.RegisterMenu(this);
  }

  protected virtual void HideThisAndShowParent() {
    this.IsActive = false;

    if (this._parent != null) {
      this._parent.IsActive = true;
    }
  }
  
  protected virtual void HandleBackButton() {
    // Every active menu checks Escape on its own, so all menus active in that frame hide together.
    if (Input.GetKeyDown(KeyCode.Escape) && this.IsActive) {
      this.Hide();
    }
  }

  protected virtual IEnumerator WaitForAnimationEndCorutine() {
    yield return new WaitForSeconds(AnimationLengthInSeconds);

    this.gameObject.SetActive(false);
  }
  
  protected virtual void PlayButtonClickSound() {
    if (this._buttonClickClip != null && Game.Options.IsSound) {
      this._menuAudioManager.PlayAndDestroy(this._buttonClickClip, 1f);
    }
  }
  #endregion
}
