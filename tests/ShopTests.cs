/*
 * Drives the example scene through text commands given to TestGame.Run and checks the screen text
 * it returns, the wallet, the stored options and the captured console output. Each test starts a
 * fresh game with StartMain, or with StartInShop, which walks on from the main menu into the shop.
 * It then presses buttons, sends keys and waits simulated seconds. A store purchase credits
 * nothing unless OpenIAB.PayNextPurchaseForTest was called first, so each test arms the store just
 * before the press that should succeed. Console output goes into a buffer for the life of the test
 * object, so ad lines can be asserted, and the real console comes back on Dispose.
 */
using System;
using System.IO;
using OnePF;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using static TestGame;

/// <summary>
/// Profile, shop, ads, Facebook and the wallet panel, through the example's scene.
/// </summary>
public class ShopTests : IDisposable
{
	/// <summary>
	/// Receives everything written to Console during one test. xUnit builds a new instance per
	/// test, so the buffer starts empty each time, and Lines filters it by prefix.
	/// </summary>
	readonly StringWriter _printed = new StringWriter();
	/// <summary>
	/// Kept only so Dispose can put the real console back.
	/// </summary>
	readonly TextWriter _console = Console.Out;

	public ShopTests()
	{
		Console.SetOut(_printed);
	}

	public void Dispose()
	{
		// Without this restore, later test classes would keep writing into this instance's buffer.
		Console.SetOut(_console);
	}

	/// <summary>
	/// A getter reads GameManager.Instance at each use, so it follows whichever instance the latest
	/// start created.
	/// </summary>
	static GameManager Game { get { return GameManager.Instance; } }

	/// <summary>
	/// BuyMoreCoinsClick on Profile is the route into the shop, so every shop test starts on a list
	/// scrolled to its top.
	/// </summary>
	static Program StartInShop()
	{
		var program = TestGame.StartMain();
		Run(program, "press MainMenu ButtonClick 0", "press Profile BuyMoreCoinsClick");
		return program;
	}

	[Fact]
	public void ProfileBuysAPaddleThatTheNextMatchPlays()
	{
		var program = TestGame.StartMain();
		// 250 coins covers the 200-coin Speed 1 price and leaves 50, which the wallet line checks
		// after OkClick.
		Game.Wallet.AddCoins(250);
		Run(program, "press MainMenu ButtonClick 0");
		var screen = Run(program, "press Profile BuyMoreCoinsClick", "screen");
		Assert.Contains("menu Shop:", screen);
		Assert.DoesNotContain("menu Profile:", screen);

		// Escape leaves the shop for Profile, and the 0.6 s wait lets that change finish. Previous
		// then Next returns to the starting paddle, and the second Next steps to Speed 1.
		screen = Run(program, "key escape", "wait 0.6", "press Profile PreviousPowerup", "press Profile NextPowerup", "press Profile NextPowerup", "screen");
		Assert.Contains("walletCoins=\"250\" walletDiamonds=\"0\" priceCoins=\"200\" priceDiamonds=\"0\" <avivableImage> [okButton] speedPointerValueBehaviour=1 spinPointerValueBehaviour=0 sizePointerValueBehaviour=0 <selectedPud:pud_right_speed1>", screen);

		// OkClick pays for the selected paddle, 250 − 200 = 50 coins, and moves on to ChooseGame.
		screen = Run(program, "press Profile OkClick", "screen");
		Assert.Contains("menu ChooseGame:", screen);
		Assert.Contains("wallet: coins 50, diamonds 0", screen);
		Assert.True(new Powerup(PowerupType.Speed, 1).IsBought);

		screen = Run(program, "press ChooseGame SinglePlayerClick", "wait 0.5", "screen");
		// The match's right paddle picks up the bought powerup's size, speed, spin and sprite.
		Assert.Contains("PudRight(Clone): powerup Speed 1, size 0.700 speed 1.15 spin 1.00, sprite pud_right_speed1_0", screen);
	}

	[Fact]
	public void ShopCreditsOnlyPaidPacksAndFinishedVideos()
	{
		var program = StartInShop();
		// The store has not been armed, so the pack is not paid and the wallet stays at 0.
		Run(program, "press item2 Buy", "wait 0.1");
		Assert.Equal(0, Game.Wallet.Coins);

		// Arms one paid purchase, so the same press now credits item2's 1000 coins.
		OpenIAB.PayNextPurchaseForTest();
		var screen = Run(program, "press item2 Buy", "wait 0.1", "screen");
		Assert.Contains("wallet: coins 1000,", screen);

		// Pressed straight away, the video item only opens the "no video" dialog. After escape and
		// a 2 s wait, a finished video adds 50, giving 1000 + 50 = 1050.
		screen = Run(program, "press item1 Buy", "screen");
		Assert.Contains("menu CancelLoading: header=\"Video Ads\" description=\"We don't have actually video for you. Try again later\"", screen);
		screen = Run(program, "key escape", "wait 2", "press item1 Buy", "wait 0.1", "screen");
		Assert.Contains("wallet: coins 1050,", screen);
	}

	[Fact]
	public void InterstitialShowsWhenAMatchIsLeftAndLoadsAgain()
	{
		var program = TestGame.StartMain();
		// Starting the game already loads one interstitial.
		Assert.Contains("[ads] interstitial loaded", _printed.ToString());
		Run(program, "press MainMenu ButtonClick 0", "press Profile OkClick", "press ChooseGame SinglePlayerClick", "wait 1", "key escape", "wait 0.2");
		// Emptying the buffer leaves only the ad lines caused by going home from the pause menu.
		_printed.GetStringBuilder().Clear();
		var screen = Run(program, "press Pause HomeClick", "wait 0.1", "screen");
		Assert.Contains("menu MainMenu:", screen);
		// The ad is shown, closed and destroyed, and a new one is loaded, so the next exit from a
		// match has one ready.
		Assert.Equal("[ads] interstitial shown|[ads] interstitial closed|[ads] interstitial destroyed|[ads] interstitial loaded", string.Join("|", Lines("[ads]")));
	}

	[Fact]
	public void FacebookItemLogsInAndTheLikeItemOpensTheShareLink()
	{
		var program = TestGame.StartMain();
		// Enabling the Social tag makes the logged Graph query appear on screen. Tags is static,
		// so the finally block removes it again for later tests.
		InternalDebug.Tags.Add(DebugLogTag.Social);
		try
		{
			// SetActiveButton hides the connect button (left as it is), so only this call reaches it.
			TestGame.Find<MainMenuControllerBehaviour>("MainMenu").ButtonClick(6);
			var screen = Run(program, "wait 0.1", "screen");
			// Checks both the in-memory option and its PlayerPrefs copy.
			Assert.True(Game.Options.IsConnectedWithFacebook);
			Assert.Equal(1, PlayerPrefs.GetInt("IsConnectedWithFacebook", 0));
			Assert.Contains("\"query\":\"/me/picture\"", screen);
		}
		finally
		{
			InternalDebug.Tags.Remove(DebugLogTag.Social);
		}

		// The shop never lists this item (left as it is); its Buy goes through the shop's handler all the same.
		var item = TestGame.Find<ShopItemBehaviour>("item1");
		item.SetItem(new FacebookLikeShopItem());
		item.Buy();
		// Exactly one URL is opened, and it is the share link.
		Assert.StartsWith("https://www.facebook.com/sharer/sharer.php?u=market://details", Assert.Single(Application.OpenedUrls));
	}

	[Fact]
	public void TooFewCoinsOrDiamondsBuyNothing()
	{
		var program = TestGame.StartMain();
		// 199 is one coin short of Speed 1's 200.
		Game.Wallet.AddCoins(199);
		var screen = Run(program, "press MainMenu ButtonClick 4", "press Profile NextPowerup", "screen");
		Assert.Contains("[okButton disabled]", screen);
		Assert.DoesNotContain("<avivableImage>", screen);
		// The refused Buy leaves both the coins and the bought state unchanged.
		Run(program, "press Profile Buy");
		Assert.Equal(199, Game.Wallet.Coins);
		Assert.False(new Powerup(PowerupType.Speed, 1).IsBought);

		// Tops the wallet up to exactly 5000. Two more Next presses reach Speed 3, priced at 5000
		// coins and 1 diamond, so the missing diamond alone keeps OK disabled.
		Game.Wallet.AddCoins(5000 - 199);
		screen = Run(program, "press Profile NextPowerup", "press Profile NextPowerup", "screen");
		Assert.Contains("walletCoins=\"5000\" walletDiamonds=\"0\" priceCoins=\"5000\" priceDiamonds=\"1\" [okButton disabled]", screen);
		Run(program, "press Profile Buy");
		Assert.False(new Powerup(PowerupType.Speed, 3).IsBought);

		Game.Wallet.Coins = 5000;
		// With one diamond both prices are met exactly, so the buy drains both balances to 0 and
		// selects the paddle in the options.
		Game.Wallet.AddDiamonds(1);
		Run(program, "press Profile Buy");
		Assert.True(new Powerup(PowerupType.Speed, 3).IsBought);
		Assert.Equal(0, Game.Wallet.Coins);
		Assert.Equal(0, Game.Wallet.Diamonds);
		Assert.Equal(PowerupType.Speed, Game.Options.PowerupType);
		Assert.Equal(3, Game.Options.PowerupLevel);
	}

	[Fact]
	public void ShopScrollsToTheLastFourAndBackWithTheButtonsHiddenAtTheEnds()
	{
		var program = StartInShop();
		var screen = Run(program, "screen");
		// At the top only the down button shows, and the first item is the 50-coin video.
		Assert.Contains("menu Shop: [downButton] <icon:coins1Sprite> value=\"50\" description=\"Watch video\"", screen);
		// Three steps down reach the last four items, where only the up button shows.
		screen = Run(program, "press Shop DownClick", "press Shop DownClick", "press Shop DownClick", "screen");
		Assert.Contains("menu Shop: [upButton] <icon:coins5Sprite> value=\"10000\"", screen);
		Assert.Contains("value=\"10\" description=\"0.99\"", screen);
		screen = Run(program, "press Shop UpClick", "press Shop UpClick", "press Shop UpClick", "screen");
		Assert.Contains("menu Shop: [downButton] <icon:coins1Sprite>", screen);
	}

	[Fact]
	public void APressOnTheDisabledOkStoresNothing()
	{
		var program = TestGame.StartMain();
		var refused = Run(program, "press MainMenu ButtonClick 0", "press Profile NextPowerup", "press Profile NextPowerup", "press Profile OkClick");
		// Run returns the refusal text in place of pressing the disabled button.
		Assert.Equal("okButton is disabled\n", refused);
		Assert.Equal(PowerupType.None, Game.Options.PowerupType);
		Assert.Contains("menu Profile:", Program.Screen());
	}

	[Fact]
	public void APressOnAHiddenControlChangesNothing()
	{
		var program = StartInShop();
		var last = Run(program, "press Shop DownClick", "press Shop DownClick", "press Shop DownClick", "screen");
		// A press on a hidden button only returns a message, and the screen stays identical to
		// before.
		Assert.Equal("downButton is hidden\n", Run(program, "press Shop DownClick"));
		Assert.Equal(last, Program.Screen());
	}

	[Fact]
	public void AConsumedPackIsCreditedByItsSku()
	{
		var program = StartInShop();
		// Two steps down bring item4 into view. Its purchase adds 5 diamonds and no coins.
		Run(program, "press Shop DownClick", "press Shop DownClick");
		OpenIAB.PayNextPurchaseForTest();
		Run(program, "press item4 Buy", "wait 0.1");
		Assert.Equal(5, Game.Wallet.Diamonds);
		Assert.Equal(0, Game.Wallet.Coins);
	}

	[Fact]
	public void RemovedAdsStopInterstitialsAndComeBackFromTheInventoryOnRestart()
	{
		var program = TestGame.StartMain();
		OpenIAB.PayNextPurchaseForTest();
		// Button 7 buys ad removal. Because the store was armed, the purchase is paid, and the
		// button disappears.
		var screen = Run(program, "press MainMenu ButtonClick 7", "wait 0.1", "screen");
		Assert.True(Game.Options.IsAdsRemoved);
		Assert.DoesNotContain("[removeAdsButton]", screen);
		Run(program, "press MainMenu ButtonClick 0", "press Profile OkClick", "press ChooseGame SinglePlayerClick", "wait 1", "key escape", "wait 0.2", "press Pause HomeClick", "wait 0.1");
		// Leaving a match after the purchase shows no interstitial.
		Assert.DoesNotContain("[ads] interstitial shown", _printed.ToString());

		// A new install: no local flag, but the store still holds the purchase.
		TestGame.Reset();
		OpenIAB.PayNextPurchaseForTest();
		// The purchase is placed in the store before the Program starts, so the start-up inventory
		// check finds it.
		OpenIAB.purchaseProduct(ShopManager.RemoveAdsSku);
		program = new Program(false);
		Assert.DoesNotContain("[removeAdsButton]", Run(program, "wait 0.1", "screen"));
		Assert.True(Game.Options.IsAdsRemoved);

		// A local flag the store doesn't back is dropped.
		TestGame.Reset();
		// A local flag is set with nothing in the store behind it.
		PlayerPrefs.SetInt("IsAdsRemoved", 1);
		program = new Program(false);
		Assert.Contains("[removeAdsButton]", Run(program, "wait 0.1", "screen"));
		Assert.False(Game.Options.IsAdsRemoved);
	}

	[Fact]
	public void AVideoNotWatchedToTheEndCreditsNothing()
	{
		var program = StartInShop();
		// Marks the next video as skipped. The 2 s wait lets a video become ready, and a skipped
		// result credits no coins.
		Advertisement.SkipNextVideoForTest();
		Run(program, "wait 2", "press item1 Buy", "wait 0.1");
		Assert.Contains("[ads] video result Skipped", _printed.ToString());
		Assert.Equal(0, Game.Wallet.Coins);
	}

	[Fact]
	public void ADestroyedWalletPanelNoLongerFollowsTheWallet()
	{
		var program = TestGame.StartMain();
		var wallet = TestGame.Find<WalletControllerBehaviour>("Wallet");
		// Destroy takes effect at the end of a frame, which the 0.1 s wait runs. Adding coins
		// afterwards leaves the panel's text at "0".
		UnityEngine.Object.Destroy(wallet.gameObject);
		program.Execute("wait 0.1");
		Game.Wallet.AddCoins(5);
		Assert.Equal("0", wallet.coinsValueText.text);
	}

	string[] Lines(string tag)
	{
		// Splits on '\n' and keeps, in printed order, the lines that begin with the tag.
		return Array.FindAll(_printed.ToString().Split('\n'), l => l.StartsWith(tag));
	}
}
