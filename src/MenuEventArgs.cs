/*
 * Menu event data holding the parent menu controller; IsBackToParent starts out true.
 */
using System;

public class MenuEventArgs : EventArgs
{
	public MenuEventArgs()
	{
		IsBackToParent = true;
	}

	public MenuControllerBehaviour Parent { get; set; }

	public bool IsBackToParent { get; set; }
}
