/*
 * Shows the coin balance, user name and profile picture, kept current by GameManager's wallet and
 * social events. Start gets the Animator before Initialize subscribes and refreshes, because the
 * refresh methods set Animator bools. Show, Hide and the refresh methods set two Animator bools,
 * isActive and isAuthenticated.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WalletControllerBehaviour : MonoBehaviour
{
	private const float GetImageCorutineTimeout = 5f;
	private const string AnimationActiveControlerProperty = "isActive";
	private const string AnimationAutenthicateControlerProperty = "isAuthenticated";

	public Text coinsValueText;
	public Text userNameText;
	public Image userProfileImage;

	private Animator _animator;

    private static GameManager Game
    {
        // Every access reads GameManager.Instance again.
        get { return GameManager.Instance; }
    }

	public void Start()
	{
		_animator = GetComponent<Animator>();

		Initialize();
	}

	public void Show()
	{
		_animator.SetBool(AnimationActiveControlerProperty, true);
	}

	public void Hide()
	{
		_animator.SetBool(AnimationActiveControlerProperty, false);
	}

	public void OnDestroy()
	{
		Game.Wallet.WalletChanged -= _wallet_WalletChanged;
		Game.Social.BeforeAuthenticate -= Social_BeforeAuthenticate;
		Game.Social.AfterAuthenticate -= Social_AfterAuthenticate;
		Game.Social.LoggedOut -= Social_Logouted;
	}

	/// <summary>
	/// Subscribes to wallet and social events; OnDestroy unsubscribes, since GameManager outlives
	/// this object.
	/// </summary>
	protected virtual void Initialize()
	{
		Game.Wallet.WalletChanged += new System.EventHandler<GameWalletEventArgs>(_wallet_WalletChanged);
		Game.Social.BeforeAuthenticate += Social_BeforeAuthenticate;
		Game.Social.AfterAuthenticate += Social_AfterAuthenticate;
		Game.Social.LoggedOut += Social_Logouted;

		// Shows the current state at once instead of waiting for the first event.
		RefreshWallet(Game.Wallet.Coins, Game.Wallet.Diamonds);
		RefreshProfile(Game.Social.IsAuthenticated);
	}

	private void RefreshWallet(int coinsAfterTransaction, int diamondsAfterTransaction)
	{
		coinsValueText.text = coinsAfterTransaction.ToString();
		// Every wallet change sets isActive back to true, even after Hide.
		_animator.SetBool(AnimationActiveControlerProperty, true);
	}

	private void RefreshProfile(bool isAuthenticated)
	{
		// When not authenticated, the last name and picture stay in place, and only
		// isAuthenticated is cleared.
		if (isAuthenticated)
		{
			userNameText.text = GetDisplayUserName();
			StartCoroutine(WaitForGetImageCoroutine());
		}

		_animator.SetBool(AnimationAutenthicateControlerProperty, isAuthenticated);
	}

	private static string GetDisplayUserName()
	{
		var displayUserName = Game.Social.GetDisplayUserName();
		if (!string.IsNullOrEmpty(displayUserName))
		{
			// Keeps the first space-separated word, so "Player One" becomes "Player". Split never
			// returns an empty array, so the check always passes.
			var split = displayUserName.Split(' ');
			if (null != split && split.Length > 0)
			{
				displayUserName = split[0];
			}
		}

		return displayUserName;
	}

	private IEnumerator WaitForGetImageCoroutine()
	{
		Texture2D image = null;
		float timer = 0;
		// Polls GetImage about every 0.1 s for up to 5 s, around 50 tries. The first non-null
		// texture becomes a sprite with a bottom-left pivot, and the loop ends.
		while (null == image && timer < GetImageCorutineTimeout)
		{
			image = Game.Social.GetImage();

			timer += 0.1f;
			yield return new WaitForSeconds(0.1f);

			if (null != image)
			{
				var rect = new Rect(0, 0, image.width, image.height);
				userProfileImage.sprite = Sprite.Create(image, rect, Vector2.zero);
			}
		}
	}

	private void _wallet_WalletChanged(object sender, GameWalletEventArgs e)
	{
		RefreshWallet(e.CoinsAfterTransaction, e.DiamondsAfterTransaction);
	}

	private void Social_BeforeAuthenticate(object sender, AuthenticateEventArgs e)
	{
	}

	private void Social_AfterAuthenticate(object sender, AuthenticateEventArgs e)
	{
		// Login and logout results both go through RefreshProfile with the event's IsAuthenticated
		// flag.
		RefreshProfile(e.IsAuthenticated);
	}

	private void Social_Logouted(object sender, AuthenticateEventArgs e)
	{
		RefreshProfile(e.IsAuthenticated);
	}
}
