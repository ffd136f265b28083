/*
 * Fills one shop entry's UI from a ShopItem. Any item gets its description and a Free or discount
 * badge; coin and diamond items also get amount text and an icon chosen by size. Buy raises
 * BuyClicked with the stored item.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemBehaviour : MonoBehaviour
{
	public Image icon;
	public Text value;
	public Text description;
	public Image notyficationImage;
	public Text notyficationText;

	public Sprite coins1Sprite;
	public Sprite coins2Sprite;
	public Sprite coins3Sprite;
	public Sprite coins4Sprite;
	public Sprite coins5Sprite;
	public Sprite diamonds1Sprite;
	public Sprite diamonds2Sprite;
	public Sprite diamonds3Sprite;

	private ShopItem _shopItem;

	public event EventHandler<ShopItemEventArgs> BuyClicked;

	public void Buy()
	{
		var handler = BuyClicked;
		if (null != handler)
		{
			handler(this, new ShopItemEventArgs { ShopItem = _shopItem });
		}
	}

	public void SetItem(ShopItem shopItem)
	{
		FillBasicItem(shopItem);

		// The type checks are separate, so an item of neither type keeps whatever value text and
		// icon were last set.
		if (shopItem is CoinsShopItem)
		{
			FillCoinsItem((CoinsShopItem)shopItem);
		}

		if (shopItem is DiamondsShopItem)
		{
			FillDiamondsItem((DiamondsShopItem)shopItem);
		}
	}

	private void FillBasicItem(ShopItem shopItem)
	{
		_shopItem = shopItem;
		// A null item is still stored, so Buy would send null, but every text update is skipped.
		if (_shopItem != null)
		{
			SetNotyfication(_shopItem);

			description.text = _shopItem.GetDescription();
		}
	}

	private void FillCoinsItem(CoinsShopItem shopItem)
	{
		value.text = shopItem.NumberOfCoins.ToString();

		// The largest threshold reached wins: 2500 coins picks coins3Sprite and 99 picks
		// coins1Sprite.
		if (shopItem.NumberOfCoins >= 10000)
		{
			icon.sprite = coins5Sprite;
		}
		else if (shopItem.NumberOfCoins >= 5000)
		{
			icon.sprite = coins4Sprite;
		}
		else if (shopItem.NumberOfCoins >= 1000)
		{
			icon.sprite = coins3Sprite;
		}
		else if (shopItem.NumberOfCoins >= 100)
		{
			icon.sprite = coins2Sprite;
		}
		else
		{
			icon.sprite = coins1Sprite;
		}

		// Resizes the image to the new sprite's native pixel size.
		icon.SetNativeSize();
	}

	private void FillDiamondsItem(DiamondsShopItem shopItem)
	{
		value.text = shopItem.NumberOfDiamonds.ToString();

		// 10 or more diamonds picks diamonds3Sprite, 5 to 9 picks diamonds2Sprite, and fewer picks
		// diamonds1Sprite.
		if (shopItem.NumberOfDiamonds >= 10)
		{
			icon.sprite = diamonds3Sprite;
		}
		else if (shopItem.NumberOfDiamonds >= 5)
		{
			icon.sprite = diamonds2Sprite;
		}
		else
		{
			icon.sprite = diamonds1Sprite;
		}

		icon.SetNativeSize();
	}

	private void SetNotyfication(ShopItem shopItem)
	{
		// Free takes precedence over a discount, and a discount of 0 or less hides the badge.
		if (shopItem.IsFree)
		{
			SetIsFreeItem();
		}
		else if (shopItem.Discount > 0)
		{
			SetDiscountItem(shopItem.Discount);
		}
		else
		{
			notyficationImage.gameObject.SetActive(false);
		}
	}

	private void SetDiscountItem(int discount)
	{
		notyficationImage.gameObject.SetActive(true);
		// A discount of 20 shows "-20%".
		notyficationText.text = string.Format("-{0}%", discount);
	}

	private void SetIsFreeItem()
	{
		notyficationImage.gameObject.SetActive(true);
		notyficationText.text = "Free";
	}
}

public class ShopItemEventArgs : EventArgs
{
	public ShopItem ShopItem { get; set; }
}
