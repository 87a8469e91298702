/*
 * Shared menu-item numbers matched against each tray event's MenuItem, plus modal error dialogs.
 */
using System;
using System.Windows.Forms;

namespace Dalvato.Utils.ServiceController
{
	public static class Helper
	{
		public const int MENU_ITEM_0 = 0;
		public const int MENU_ITEM_1 = 1;
		public const int MENU_ITEM_2 = 2;
		public const int MENU_ITEM_3 = 3;
		public const int MENU_ITEM_4 = 4;
		public const int MENU_ITEM_5 = 5;
		public const int MENU_ITEM_6_HiddenItemUsedToTestBrowserOpen = 6;

		public const string ERROR_TOOLTIP = "Errors";

		/// <summary>
		/// Shows the stack trace as the body and the exception message as the caption; the overload
		/// below takes a custom caption instead.
		/// </summary>
		public static void NotifyError(Exception ex)
		{
			MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void NotifyError(Exception ex, string caption)
		{
			MessageBox.Show(ex.StackTrace, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
