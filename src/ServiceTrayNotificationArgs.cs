/*
 * Carries the number of the chosen tray menu item, read-only after construction.
 */
using System;

namespace Dalvato.Utils.ServiceController
{
	public class ServiceTrayNotificationArgs : EventArgs
	{
		public int MenuItem
		{
			get { return _menuItem; }
		}
		private int _menuItem = -1;
		
		public ServiceTrayNotificationArgs(int menuItem)
		{
			_menuItem = menuItem;
		}
	}
}
