/*
 * Keeps a list of menu behaviours and finds, shows or queries them by type. Each show method does
 * nothing when no menu of the requested type is registered. Find returns the first registered menu
 * assignable to T, so registration order decides between subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuManager
{
	List<MenuControllerBehaviour> _menus;

	public MenuManager()
	{
		_menus = new List<MenuControllerBehaviour>();
	}

	public void RegisterMenu(MenuControllerBehaviour menu)
	{
		// Duplicates are judged by ToString text rather than by reference, so a later menu with
		// equal text is ignored.
		if (menu != null && !_menus.Exists(o => o.ToString() == menu.ToString()))
		{
			_menus.Add(menu);
		}
	}

	public void ShowCancelLoadingMenu(MenuControllerBehaviour parent, string header, string description)
	{
		CancelLoadingControllerBehaviour menu = Find<CancelLoadingControllerBehaviour>();
		if (menu != null)
		{
			menu.SetActiveWithParent(parent, header, description);
		}
	}

	public void ShowMenuWithParent<T>(MenuControllerBehaviour parent) where T : MenuControllerBehaviour
	{
		T menu = Find<T>();
		if (menu != null)
		{
			menu.ShowWithParent(parent);
		}
	}

	public MenuControllerBehaviour GetShowedMenu()
	{
		return _menus.FirstOrDefault(o => o.IsActive);
	}

	public bool IsAnyMenuShowed()
	{
		return _menus.Exists(o => o.IsActive);
	}

	public T Find<T>() where T : MenuControllerBehaviour
	{
		return _menus.FirstOrDefault(o => o is T) as T;
	}

	public void ForceInitializeMenus(bool isActive)
	{
		_menus.ForEach(o => o.gameObject.SetActive(isActive));
	}
}
