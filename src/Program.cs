using System;
using System.Windows.Forms;

using Dalvato.Utils.ServiceController.Properties;

namespace Dalvato.Utils.ServiceController
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				FrmServiceController form = new FrmServiceController();
				//Hide the form (actually do not show it)
				form.Visible = false;
				// Application.Run shows the form despite Visible = false. Zero opacity keeps it
				// unseen until tmrHideForm hides it.
				form.Opacity = 0;
				Application.Run(form);
			}
			catch(Exception ex)
			{
				Helper.NotifyError(ex, string.Format("{0} - {1}", Settings.Default.ServiceName, ex.Message));
			}
		}
	}
}
