namespace Dalvato.Utils.ServiceController
{
	/// <summary>
	/// Tray menu ids, kept in each menu item's Tag and compared with the Helper.MENU_ITEM_* values.
	/// </summary>
	public enum TrayMenu
	{
		Separator1 = 0,
		Start = 1,
		Stop = 2,
		StatusService = 3,
		Separator2 = 4,
		Close = 5,
		Web = 6
	}
}
