/*
 * Drives the service controller form and its tray icon end to end. Each test gets a fresh temp
 * folder, points SERVICES_DIR at it and writes a service's status word into a file there before
 * building the form or tray. It then acts through tray menu items, private fields and methods
 * reached by reflection, and the form's own timers. Rewriting the file between steps changes the
 * status the controller reads next. Dispose releases the tray and form, then deletes the folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Dalvato.Utils.ServiceController.Properties;
using Xunit;

// The forms share one UI thread's X11 queue, and SERVICES_DIR is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvato.Utils.ServiceController.Tests
{
	/// <summary>
	/// Drives the real form and tray menu against the stand-in service files in a temp folder.
	/// </summary>
	public class FrmServiceControllerTests : IDisposable
	{
		/// <summary>
		/// A random name gives each test instance its own folder, and xUnit builds a new instance
		/// for every test, so no status file carries over.
		/// </summary>
		private readonly string _servicesDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private FrmServiceController _form;

		public FrmServiceControllerTests()
		{
			Directory.CreateDirectory(_servicesDir);
			// This must be set before any ServiceController is built, because its constructor
			// reads the variable once to fix its file path.
			Environment.SetEnvironmentVariable("SERVICES_DIR", _servicesDir);
		}

		public void Dispose()
		{
			// The Close test has already disposed the form, so this check stops a second dispose.
			if (_form != null && !_form.IsDisposed)
			{
				Tray.Dispose();
				_form.Dispose();
			}
			// The recursive delete also removes the status file, and it runs even when no form was
			// created.
			Directory.Delete(_servicesDir, true);
		}

		#region Jobs
		[Fact]
		public void StartShowsTheServiceStatus()
		{
			StartForm("Stopped");

			Assert.Equal("Stopped", StatusBox);
			Assert.Equal("TelevisService: Stopped", Tray.TrayNotifyIconTooltipText);
		}

		[Fact]
		public void MenuStartStartsTheServiceRunningOnTheNextStatusUpdate()
		{
			StartForm("Stopped");

			ClickMenu(TrayMenu.Start);
			Assert.Equal("StartPending", ServiceFile);
			Assert.Equal("TelevisService: StartPending", Tray.TrayNotifyIconTooltipText);

			// Three seconds matches the controller's pending time, so the next read settles
			// StartPending to Running and writes Running back to the file.
			Thread.Sleep(3000);
			// The form's polling timer fires only while messages are pumped, so waiting on the
			// tooltip lets a real status update run.
			WaitForTooltip("TelevisService: Running");
			Assert.Equal("Running", StatusBox);
		}

		[Fact]
		public void MenuStopStopsTheService()
		{
			StartForm("Running");

			ClickMenu(TrayMenu.Stop);

			Assert.Equal("StopPending", ServiceFile);
			Assert.Equal("TelevisService: StopPending", Tray.TrayNotifyIconTooltipText);
		}

		[Fact]
		public void MenuUpdateStatusPicksUpAChangeMadeOutside()
		{
			StartForm("Stopped");
			// Once read, the status is cached until Refresh, so the form keeps showing Stopped
			// until a status update re-reads the file.
			SetService("Running");

			ClickMenu(TrayMenu.StatusService);

			Assert.Equal("Running", StatusBox);
			Assert.Equal("TelevisService: Running", Tray.TrayNotifyIconTooltipText);
		}

		[Fact]
		public void MenuCloseClosesTheForm()
		{
			StartForm("Stopped");

			ClickMenu(TrayMenu.Close);

			Assert.True(_form.IsDisposed);
		}

		[Fact]
		public void DoubleClickShowsTheFormWhoseRefreshShowsAChangeMadeOutside()
		{
			StartForm("Stopped");

			// The handler is called through reflection, so both the sender and the event args are
			// null.
			Invoke(Tray, "TrayNotifyIcon_MouseDoubleClick", null, null);
			Assert.True(_form.Visible);

			SetService("Running");
			Field<Button>(_form, "btnRefreshStatus").PerformClick();
			Assert.Equal("Running", StatusBox);
		}

		[Fact]
		public void AServiceThatIsNotInstalledFailsTheStart()
		{
			// No status file is written, so reading the status throws from inside the form's
			// constructor.
			Assert.Throws<InvalidOperationException>(() => new FrmServiceController());
		}
		#endregion

		#region Rules
		[Fact]
		public void AStatusThatCannotBeReadShowsTheErrorIcon()
		{
			StartForm("Stopped");
			File.Delete(Path.Combine(_servicesDir, "TelevisService"));

			// Closes the error dialog, which would otherwise wait for the user.
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer() { Interval = 200 };
			// The dialog's own message loop runs this tick while the menu click is blocked, and
			// the last open form is taken to be that dialog.
			closer.Tick += (sender, e) => Application.OpenForms[Application.OpenForms.Count - 1].Close();
			closer.Start();
			ClickMenu(TrayMenu.StatusService);
			closer.Dispose();

			Assert.Equal("TelevisService: Errors", Tray.TrayNotifyIconTooltipText);
			// Icons are compared by the colour of one pixel, not by reference.
			Assert.Equal(Color(Resources.ServiceStartedWithErrors), Color(Tray.ManageTrayNotifyIcon));
		}

		[Fact]
		public void PollingIsFastWhileTheStatusChangesAndSlowOnceSettled()
		{
			StartForm("Stopped");
			// A settled Stopped service polls every 60000 ms, while Paused counts as changing and
			// drops the interval to 5000 ms.
			Assert.Equal(60000, PollingInterval);

			SetService("Paused");
			ClickMenu(TrayMenu.StatusService);
			Assert.Equal(5000, PollingInterval);

			SetService("Stopped");
			ClickMenu(TrayMenu.StatusService);
			Assert.Equal(60000, PollingInterval);
		}

		[Fact]
		public void TooltipIsTrimmedTo63CharactersKeepingItsTail()
		{
			using (ServiceTrayNotificationIcon tray = NewTray("Stopped", new string('a', 100)))
			{
				// With a limit of 63, 100 characters become "..." plus the last 60, which makes 63
				// in all.
				Assert.Equal("..." + new string('a', 60), tray.TrayNotifyIconTooltipText);

				string exact = new string('a', 63);
				tray.TrayNotifyIconTooltipText = exact;
				Assert.Equal(exact, tray.TrayNotifyIconTooltipText);

				// 40 a's followed by 60 b's leaves only the b's in the kept tail.
				tray.TrayNotifyIconTooltipText = new string('a', 40) + new string('b', 60);
				Assert.Equal("..." + new string('b', 60), tray.TrayNotifyIconTooltipText);
			}
		}

		[Fact]
		public void MainIconFollowsTheServiceStatus()
		{
			Assert.Equal(Color(Resources.ServiceStopped), Color(NewTray("Stopped").MainIcon));
			Assert.Equal(Color(Resources.ServiceStartedDataAcquisitionRunning), Color(NewTray("Running").MainIcon));
			Assert.Equal(Color(Resources.ServiceStartedBusy), Color(NewTray("Paused").MainIcon));
		}

		[Fact]
		public void AnimateIgnoresCountsBelowOneButMinusOneAndOutOfRangeIntervals()
		{
			using (ServiceTrayNotificationIcon tray = NewTray("StartPending"))
			{
				// A count of 0 and a count of -2 both leave the animation off.
				tray.Animate(0);
				tray.Animate(-2, 100);
				Assert.False(tray.KeepAnimationAlive);

				// 49 is out of range, so the timer falls back to 200 ms, while 50 below is kept.
				tray.Animate(2, 49);
				Assert.True(tray.KeepAnimationAlive);
				Assert.Equal(200, Field<System.Windows.Forms.Timer>(tray, "_iconTimer").Interval);

				tray.Animate(-1, 50);
				Assert.Equal(50, Field<System.Windows.Forms.Timer>(tray, "_iconTimer").Interval);
			}
		}
		#endregion

		#region Helpers
		private void StartForm(string status)
		{
			SetService(status);
			_form = new FrmServiceController();
		}

		private void SetService(string status)
		{
			File.WriteAllText(Path.Combine(_servicesDir, "TelevisService"), status);
		}

		private ServiceTrayNotificationIcon NewTray(string status, string tooltip = "")
		{
			SetService(status);
			// The tray is built directly with its own controller, so its icon and tooltip can be
			// checked without the form or its timers.
			return new ServiceTrayNotificationIcon(false, tooltip, null, "", new System.ServiceProcess.ServiceController("TelevisService"));
		}

		private string ServiceFile
		{
			get { return File.ReadAllText(Path.Combine(_servicesDir, "TelevisService")); }
		}

		private string StatusBox
		{
			get { return Field<TextBox>(_form, "tbxServiceStatus").Text; }
		}

		private int PollingInterval
		{
			get { return Field<System.Windows.Forms.Timer>(_form, "tmrUpdateServiceStatus").Interval; }
		}

		private ServiceTrayNotificationIcon Tray
		{
			get { return Field<ServiceTrayNotificationIcon>(_form, "TrayNotificationIcon"); }
		}

		private void ClickMenu(TrayMenu item)
		{
			// Menu items are matched by comparing the int in each Tag with the TrayMenu value.
			foreach (MenuItem menuItem in Field<NotifyIcon>(Tray, "_trayNotifyIcon").ContextMenu.MenuItems)
				if ((int)menuItem.Tag == (int)item)
				{
					// Close disposes the menu, so the loop ends at the clicked item.
					menuItem.PerformClick();
					return;
				}
		}

		/// <summary>
		/// Lets the form's polling timer run until the tooltip reads the expected text, or 10 s pass.
		/// </summary>
		private void WaitForTooltip(string expected)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (Tray.TrayNotifyIconTooltipText != expected && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(50);
			}
			// After a timeout this assert reports the tooltip that was actually shown.
			Assert.Equal(expected, Tray.TrayNotifyIconTooltipText);
		}

		private static Color Color(Icon icon)
		{
			return icon.ToBitmap().GetPixel(8, 8);
		}

		private static T Field<T>(object target, string name)
		{
			// A private field that is missing under this name shows up here as a
			// NullReferenceException.
			return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		private static void Invoke(object target, string name, params object[] args)
		{
			target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}
		#endregion
	}
}
