/*
 * Builds the main scene in code and returns its master controller, through which most other
 * controllers made here can be reached. Build goes in a fixed order: camera, analytics and court
 * colliders first. Then the game controller with its prefabs, placeholders and clips, then the
 * master controller with one object per menu, and last the wallet, versus and debug console
 * objects. WireButtons needs every menu field of the master already set, since it reads them all.
 * The small helpers each create one object or prefab with its physics parts and hand it back for
 * Build to assign.
 */
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// The main scene, built in code as the scene file would hold it. Court in world units: camera
/// size 3.2 over a 1280x720 screen, walls 2 thick with their inner faces at y = +-2.85, paddles
/// at x = +-4.3, goals at x = +-5.3. Objects are created in the order their Update must run: the
/// game controller before the master controller.
/// </summary>
public static class MainScene
{
	/// <summary>
	/// Paddle distance from the centre line: placeholders at -4.3 and +4.3. That is 1 unit inside
	/// the goal centres at +-5.3 and 0.7 inside the goal posts at +-5.
	/// </summary>
	public const float CourtPudX = 4.3f;

	public static MasterControllerBehaviour Build()
	{
		Buttons.Clear();
		var camera = Create("MainCamera");
		camera.transform.position = new Vector3(0f, 0f, -10f);
		// Size 3.2 is half the visible height, so the view is 6.4 units tall. At 1280x720 the
		// width is 6.4 * 16 / 9, about 11.4, so x runs to about +-5.69 and the goal triggers,
		// which reach 5.6, stay on screen.
		camera.AddComponent<Camera>().orthographicSize = 3.2f;

		Create("GoogleAnalytics").AddComponent<GoogleAnalyticsV3>();

		// A 2-high box centred at 3.85 spans 2.85 to 4.85, so its inner face is at 2.85. The width
		// of 12 covers x from -6 to 6, past both goals.
		var wallTop = Wall("WallTop", 3.85f);
		var wallBottom = Wall("WallBottom", -3.85f);
		// Goal triggers are 0.6 wide and 6 high. Centred at 5.3, they cover x 5.0 to 5.6 and y -3
		// to 3, closing the whole gap between the walls at +-2.85.
		var goalLeft = Goal("GoalLeft", -5.3f);
		var goalRight = Goal("GoalRight", 5.3f);
		// A trigger of radius 0.8 at the court centre; being a trigger, it reports overlaps
		// without pushing the ball.
		var centerCircle = Create("CenterCircle", 0f, 0f);
		var centerCollider = centerCircle.AddComponent<CircleCollider2D>();
		centerCollider.radius = 0.8f;
		centerCollider.isTrigger = true;

		var input = Create("InputController").AddComponent<InputControllerBehaviour>();
		// Both arrays start empty rather than null, so no scene object is registered as touchable.
		input.touchableObjects = new GameObject[0];
		input.touchableObjectsControllers = new int[0];

		var gameControllerObject = Create("GameController");
		// The stadium sound the master controller mutes and unmutes around a match.
		var stadium = gameControllerObject.AddComponent<AudioSource>();
		stadium.clip = NewClip("stadium");
		stadium.loop = true;
		stadium.mute = true;
		var game = gameControllerObject.AddComponent<GameControllerBehaviour>();
		// Ball and paddles are handed over as prefabs. The placeholders assigned next mark the
		// centre and the two paddle spots at x = +-4.3.
		game.ballObjectPrefab = BallPrefab();
		game.pudLeftObjectPrefab = PudPrefab("PudLeft", "left");
		game.pudRightObjectPrefab = PudPrefab("PudRight", "right");
		game.ballObjectPlaceHolderObject = Create("BallPlaceholder", 0f, 0f).transform;
		game.pudLeftObjectPlaceHolderObject = Create("PudLeftPlaceholder", -CourtPudX, 0f).transform;
		game.pudRightObjectPlaceHolderObject = Create("PudRightPlaceholder", CourtPudX, 0f).transform;
		// Goal posts stand at x = +-5, 0.3 short of the goal centres, and at y = 2.5 as set in
		// GoalPost.
		game.goalPostLeftBehaviour = GoalPost("GoalPostLeft", -5f);
		game.goalPostRightBehaviour = GoalPost("GoalPostRight", 5f);
		game.wallTop = wallTop;
		game.wallBottom = wallBottom;
		game.goalLeftObject = goalLeft;
		game.goalRightObject = goalRight;
		game.centerCircleObject = centerCircle;
		game.ballHitEffectPrefab = GameObject.CreatePrefab("BallHitEffect");
		game.goalStarsEffectPrefab = GameObject.CreatePrefab("GoalStarsEffect");
		game.goalTextEffectPrefab = GameObject.CreatePrefab("GoalTextEffect");
		game.goalTextEffectPlaceholder = Create("GoalTextEffectPlaceholder", 0f, 1f);
		game.inputControllerBehaviour = input;
		game.courtTextures = new Texture2D(1, 1);
		game.goalAudioClip = NewClip("goal");
		game.whistleAudioClip = NewClip("whistle");
		game.endingWhistleAudioClip = NewClip("ending-whistle");
		game.kick1AudioClip = NewClip("kick1");
		game.kick2AudioClip = NewClip("kick2");
		game.kick3AudioClip = NewClip("kick3");
		game.puff1AudioClip = NewClip("puff1");

		var masterObject = Create("MasterController");
		var music = masterObject.AddComponent<AudioSource>();
		music.clip = NewClip("menu-music");
		music.loop = true;
		// The menu music source starts disabled, unlike the stadium source, which is enabled but
		// muted.
		music.enabled = false;
		var master = masterObject.AddComponent<MasterControllerBehaviour>();
		master.gameControllerBehaviour = game;
		master.mainMenuControllerBehaviour = Menu<MainMenuControllerBehaviour>("MainMenu");
		master.optionsControllerBehaviour = Menu<OptionsControllerBehaviour>("Options");
		// The toggles start as authored: off shown, on hidden (ToggleControlBehaviour syncs only on a change).
		master.optionsControllerBehaviour.soundToggleControl.onObject.SetActive(false);
		master.optionsControllerBehaviour.vibrationToggleControl.onObject.SetActive(false);
		master.pauseControllerBehaviour = Menu<PauseControllerBehaviour>("Pause");
		master.resultControllerBehaviour = Menu<ResultControllerBehaviour>("Result");
		master.resultControllerBehaviour.newRecordScore.gameObject.SetActive(false);
		master.restartGameControllerBehaviour = Menu<ConfirmationControllerBehaviour>("Confirmation");
		master.chooseGameControllerBehaviour = Menu<ChooseGameControllerBehaviour>("ChooseGame");
		master.profileControllerBehaviour = Menu<ProfileControllerBehaviour>("Profile");
		master.cancelLoadingControllerBehaviour = Menu<CancelLoadingControllerBehaviour>("CancelLoading");
		master.loadingControllerBehaviour = Menu<LoadingControllerBehaviour>("Loading");
		master.shopControllerBehaviour = Menu<ShopControllerBehaviour>("Shop");
		var shop = master.shopControllerBehaviour;
		// Items 1 to 4 each get their notification text moved under their notification image, the
		// same kind of layout WireButtons gives the profile's price texts.
		foreach (var item in new[] { shop.item1, shop.item2, shop.item3, shop.item4 })
			item.notyficationText.transform.SetParent(item.notyficationImage.transform);
		master.reviewControllerBehaviour = Menu<ReviewControllerBehaviour>("Review");
		// Must come after every menu assignment above: WireButtons dereferences each menu field,
		// so an earlier call would meet unset fields.
		WireButtons(master);

		var wallet = Create("Wallet");
		wallet.AddComponent<Animator>();
		master.walletControllerBehaviour = AddScript<WalletControllerBehaviour>(wallet);
		var versus = Create("Versus");
		versus.AddComponent<Animator>();
		master.versusControllerBehaviour = AddScript<VersusControllerBehaviour>(versus);

		// Made last and not stored on the master, so nothing here keeps a reference to it.
		AddScript<DebugConsoleBehaviour>(Create("DebugConsole"));
		return master;
	}

	/// <summary>
	/// Each menu's Buttons wired to the calls they stand for, and the profile's price texts in
	/// their box, as the scene file lays them out.
	/// </summary>
	static void WireButtons(MasterControllerBehaviour master)
	{
		var main = master.mainMenuControllerBehaviour;
		// The array order is the number each button passes to ButtonClick: play 0, options 1,
		// leaderboard 2, achievements 3, profile 4, invitation 5, connect-with-Facebook 6, remove
		// ads 7. Reordering the list changes those numbers.
		var items = new[] { NewButton("playButton", main), NewButton("optionsButton", main), main.leaderboardButton, main.achievementsButton,
			NewButton("profileButton", main), main.invitationButton, main.connectWithFacebookButton, main.removeAdsButton };
		for (int i = 0; i < items.Length; i++)
			OnClick(items[i], main, "ButtonClick", i);

		var options = master.optionsControllerBehaviour;
		foreach (var toggle in new[] { options.soundToggleControl, options.vibrationToggleControl })
			OnClick(toggle.gameObject.AddComponent<Button>(), toggle, "Switch");
		// Up and down are buttons of the difficulty picker, wired to the picker itself rather than
		// to the options menu.
		OnClick(options.difficultyPickerControl.up, options.difficultyPickerControl, "Up");
		OnClick(options.difficultyPickerControl.down, options.difficultyPickerControl, "Down");

		var choose = master.chooseGameControllerBehaviour;
		OnClick(choose.singlePlayerButton, choose, "SinglePlayerClick");
		OnClick(choose.multiplayerButton, choose, "MultiPlayerClick");
		OnClick(choose.friendButton, choose, "FriendClick");
		OnClick(choose.anyoneButton, choose, "AnyoneClick");

		var profile = master.profileControllerBehaviour;
		profile.priceCoins.transform.SetParent(profile.priceBox.transform);
		profile.priceDiamonds.transform.SetParent(profile.priceBox.transform);
		profile.itsYoursBox.AddComponent<Image>();
		OnClick(profile.okButton, profile, "OkClick");
		// These calls name the button by a string instead of passing a Button field; which object
		// the name resolves to is decided by SceneBuilder.
		OnClick("previousButton", profile, "PreviousPowerup");
		OnClick("nextButton", profile, "NextPowerup");
		OnClick("buyButton", profile, "Buy");
		OnClick("buyMoreCoinsButton", profile, "BuyMoreCoinsClick");

		var shop = master.shopControllerBehaviour;
		OnClick(shop.upButton, shop, "UpClick");
		OnClick(shop.downButton, shop, "DownClick");
		foreach (var item in new[] { shop.item1, shop.item2, shop.item3, shop.item4 })
			OnClick(item.gameObject.AddComponent<Button>(), item, "Buy");

		var pause = master.pauseControllerBehaviour;
		OnClick("backButton", pause, "Hide");
		OnClick("restartButton", pause, "RestartClick");
		OnClick("homeButton", pause, "HomeClick");
		OnClick("optionsButton", pause, "OptionsClick");
		var result = master.resultControllerBehaviour;
		OnClick(result.restartButton, result, "RestartClick");
		OnClick("homeButton", result, "HomeClick");
		OnClick("optionsButton", result, "OptionsClick");
		OnClick("okButton", master.restartGameControllerBehaviour, "OkClick");
		OnClick("cancelButton", master.cancelLoadingControllerBehaviour, "Hide");
		OnClick("rateButton", master.reviewControllerBehaviour, "RateAppClick");
		OnClick("neverButton", master.reviewControllerBehaviour, "NeverClick");
		OnClick("laterButton", master.reviewControllerBehaviour, "LaterClick");
	}

	/// <summary>
	/// Creates the button as a new child of the menu's object, unlike the buttons a menu already
	/// exposes as fields.
	/// </summary>
	static Button NewButton(string name, MonoBehaviour menu)
	{
		return Create(name, menu.gameObject).AddComponent<Button>();
	}

	static T Menu<T>(string name) where T : MenuControllerBehaviour
	{
		return AddScript<T>(Create(name, null, false));
	}

	static GameObject Wall(string name, float y)
	{
		var wall = Create(name, 0f, y);
		wall.AddComponent<BoxCollider2D>().size = new Vector2(12f, 2f);
		return wall;
	}

	static GameObject Goal(string name, float x)
	{
		var goal = Create(name, x, 0f);
		var collider = goal.AddComponent<BoxCollider2D>();
		collider.size = new Vector2(0.6f, 6f);
		collider.isTrigger = true;
		return goal;
	}

	static GoalPostBehaviour GoalPost(string name, float x)
	{
		var goalPost = AddScript<GoalPostBehaviour>(Create(name, x, 2.5f));
		goalPost.scoreObject.AddComponent<SpriteRenderer>();
		goalPost.lightsAnimator = Create("lights", goalPost.gameObject).AddComponent<Animator>();
		// Eleven sprites, score_0 to score_10, are filled in directly, so the array index runs
		// from 0 to 10.
		goalPost._scoreSprites = new Sprite[11];
		for (int i = 0; i < goalPost._scoreSprites.Length; i++)
			goalPost._scoreSprites[i] = NewSprite("score_" + i);
		goalPost.winnerIcon.SetActive(false);
		return goalPost;
	}

	static GameObject BallPrefab()
	{
		var ball = GameObject.CreatePrefab("Ball");
		ball.AddComponent<Rigidbody2D>();
		ball.AddComponent<CircleCollider2D>().radius = 0.25f;
		var renderer = Create("BallRenderer", ball);
		renderer.AddComponent<SpriteRenderer>();
		renderer.AddComponent<Animator>();
		Create("BallTrail", ball).AddComponent<TrailRenderer>();
		ball.AddComponent<BallBehaviour>().ballRenderer = renderer;
		return ball;
	}

	static GameObject PudPrefab(string name, string side)
	{
		var pud = GameObject.CreatePrefab(name);
		pud.AddComponent<Rigidbody2D>();
		// The collider is a 0.4 by 1.68 rectangle centred on the paddle, listed corner by corner
		// from the bottom left.
		pud.AddComponent<PolygonCollider2D>().points = new[]
		{
			new Vector2(-0.2f, -0.84f), new Vector2(0.2f, -0.84f), new Vector2(0.2f, 0.84f), new Vector2(-0.2f, 0.84f)
		};
		var slider = pud.AddComponent<SliderJoint2D>();
		// Travel of 2 either way along the joint's axis: with the 0.84 half-height, 2 + 0.84 =
		// 2.84 stays just under the walls' inner faces at 2.85.
		var limits = new JointTranslationLimits2D();
		limits.min = -2f;
		limits.max = 2f;
		slider.limits = limits;
		var group = Create("PudRenderingGroup", pud);
		var renderer = Create("PudRenderer", group);
		// The sprite name follows the side: pud_left_0 for the left paddle, pud_right_0 for the
		// right.
		renderer.AddComponent<SpriteRenderer>().sprite = NewSprite("pud_" + side + "_0");
		renderer.AddComponent<Animator>();
		Create("TrailTop", group).AddComponent<TrailRenderer>();
		Create("TrailBottom", group).AddComponent<TrailRenderer>();
		pud.AddComponent<PudBehaviour>();
		return pud;
	}
}
