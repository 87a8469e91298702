using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

using Dalvato.Utils.ServiceController.Properties;

namespace Dalvato.Utils.ServiceController
{
	/// <summary>
	/// Kept hidden at startup. It owns the polling timers and handles the tray menu events.
	/// </summary>
	public class FrmServiceController : Form
	{
		#region Private property
		private NotifyIcon NotifyIconService;
		private ServiceTrayNotificationIcon TrayNotificationIcon;
		private Label lblServiceName;
		private TextBox tbxServiceName;
		private Label lblServiceStatus;
		private TextBox tbxServiceStatus;
		private Button btnStart;
		private Button btnStop;
		private Button btnRefreshStatus;
		private System.Windows.Forms.Timer tmrUpdateServiceStatus;
		private System.Windows.Forms.Timer tmrHideForm;
		private System.ServiceProcess.ServiceController MyServiceController { get; set; }
		#endregion

		private bool _browserAlreadyOpenedOnStartup = false;

		private IContainer components = null;

		#region Constructor
		public FrmServiceController()
		{
			InitializeComponent();
			Initialize();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Main initialize
		/// </summary>
		private void Initialize()
		{
			try
			{
				// An unknown service name fails at the Status read below, with
				// InvalidOperationException.
				MyServiceController = new System.ServiceProcess.ServiceController(Settings.Default.ServiceName);

				this.tbxServiceStatus.Text = MyServiceController.Status.ToString();
				this.tbxServiceName.Text = Settings.Default.ServiceName;

				InitializeTrayNotificationIcon();
				// Holds the constructor, and so startup, for five seconds before the first
				// refresh.
				Thread.Sleep(5000);

				this.UpdateServiceStatus(-1);
			}
			catch (Exception ex)
			{
				// The tray icon exists only if the failure came after
				// InitializeTrayNotificationIcon.
				if(TrayNotificationIcon != null)
					TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStartedWithErrors;
				throw ex;
			}
		}

		/// <summary>
		/// Initialize the Tray notify icon wrapper.
		/// </summary>
		private void InitializeTrayNotificationIcon()
		{
			TrayNotificationIcon = new ServiceTrayNotificationIcon(	true, 
																	Settings.Default.BallonTipTitle, 
																	Resources.ServiceNone,
																	"",
																	MyServiceController);
			TrayNotificationIcon.MainForm = this;

			TrayNotificationIcon.ShowBallonTipInfo(10000, Settings.Default.BallonTipTitle, "Checking status...");

			//Assign the event for the slide menu selection (this avoids the use of the mouse to trigger a service start/stop).
			TrayNotificationIcon.OnMenuItemChanged += new ServiceTrayNotificationIcon.MenuItemChanged(this.TrayNotificationIcon_OnMenuItemChanged);
		}

		/// <summary>
		/// Initialize the notify icon directly.
		/// </summary>
		/// <param name="status"></param>
		private void InitializeDirectlyNotifyIcon(ServiceControllerStatus status)
		{
			NotifyIconService = new NotifyIcon();
			NotifyIconService.Visible = true;
			NotifyIconService.Text = Settings.Default.BallonTipTitle;
			NotifyIconService.Icon = Resources.ServiceNone;

			NotifyIconService.ShowBalloonTip (2000, Settings.Default.BallonTipTitle, "Loading...", ToolTipIcon.Info);
			RefreshStatus (status);

		}

		/// <summary>
		/// Assure the form will be un-visible on startup.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FrmServiceController_Load(object sender, EventArgs e)
		{
			this.tmrHideForm.Enabled = true;
		}

		/// <summary>
		/// Method in charge of update the service status, specially when the status is changing (i.e: StartPending, StopPending).
		/// This method invokes the balloon tip notification, service status balloon tip.
		/// </summary>
		/// <param name="duration">Duration of the balloon tip notification.</param>
		private void UpdateServiceStatus(int duration)
		{
			try
			{
				// ServiceController caches Status until Refresh. Without this call every tick
				// would report the first value read.
				MyServiceController.Refresh(); //Just in case.

				this.tbxServiceStatus.Text = MyServiceController.Status.ToString(); //Update UI
				int ballonTipDuration = (duration == -1 ? Settings.Default.BallonTipDuration : duration);
				
				switch(MyServiceController.Status)
				{
					case ServiceControllerStatus.Stopped:
						SetIntervalForUpdateStatusTimer();
					
						TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStopped;
						TrayNotificationIcon.TrayNotifyIconTooltipText = string.Format("{0}: {1}", Settings.Default.ServiceName, MyServiceController.Status);
						TrayNotificationIcon.StopAnimation();
						break;

					case ServiceControllerStatus.Running:
						SetIntervalForUpdateStatusTimer();
					
						TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStartedDataAcquisitionRunning;
						TrayNotificationIcon.TrayNotifyIconTooltipText = string.Format("{0}: {1}", Settings.Default.ServiceName, MyServiceController.Status);
						TrayNotificationIcon.StopAnimation();

						//Open the browser
						if(_browserAlreadyOpenedOnStartup == false)
						{
							_browserAlreadyOpenedOnStartup = true;
							try
							{
								OpenBrowser();
							}
							catch (Exception ex)
							{
								//Do not notify the user if the browser has not benn launched
							}
						}
						break;

					case ServiceControllerStatus.StartPending:
					case ServiceControllerStatus.StopPending:
					case ServiceControllerStatus.ContinuePending:
					case ServiceControllerStatus.PausePending:
					// Paused is polled and animated like a pending state.
					case ServiceControllerStatus.Paused:
						SetIntervalForUpdateStatusTimer();

						// While an animation is alive its current frame is left alone. The static
						// busy icon is set only when no animation runs.
						if (TrayNotificationIcon.KeepAnimationAlive != true)
							TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStartedBusy;
						TrayNotificationIcon.TrayNotifyIconTooltipText = string.Format("{0}: {1}", Settings.Default.ServiceName, MyServiceController.Status);
						TrayNotificationIcon.StartAnimation();
						break;
				}
				TrayNotificationIcon.ShowBallonTipInfo(ballonTipDuration, Settings.Default.BallonTipTitle, string.Format("{0}: {1}", Settings.Default.ServiceName, MyServiceController.Status));

			}
			catch (Exception ex)
			{
				// Not StartStopActionWithErrors: it refreshes first, which would fail here again and recurse.
				TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStartedWithErrors;
				TrayNotificationIcon.TrayNotifyIconTooltipText = string.Format ("{0}: {1}", Settings.Default.ServiceName, Helper.ERROR_TOOLTIP);
				Helper.NotifyError(ex);
			}
		}

		/// <summary>
		/// This allows improve performance when the status change.
		/// </summary>
		private void SetIntervalForUpdateStatusTimer()
		{
			// The timer is restarted only when the interval really changes. Restarting resets the
			// countdown, so repeated calls in one state would otherwise keep delaying the next
			// tick. With defaults, settled states poll every 60000 ms and changing ones every 5000
			// ms.
			switch (MyServiceController.Status)
			{
				case ServiceControllerStatus.Stopped:
				case ServiceControllerStatus.Running:
					if (tmrUpdateServiceStatus.Interval != Settings.Default.TimerIntervalStartedStoppedStatus)
					{
						tmrUpdateServiceStatus.Stop();
						// The uint setting is cast to int. Timer.Interval rejects 0, and values
						// above int.MaxValue turn negative and are rejected too.
						tmrUpdateServiceStatus.Interval = (int) Settings.Default.TimerIntervalStartedStoppedStatus;
						tmrUpdateServiceStatus.Start();
					}
					break;

				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.StopPending:
				case ServiceControllerStatus.ContinuePending:
				case ServiceControllerStatus.PausePending:
				case ServiceControllerStatus.Paused:
					if (tmrUpdateServiceStatus.Interval != Settings.Default.TimerIntervalChangingStatus)
					{
						tmrUpdateServiceStatus.Stop();
						tmrUpdateServiceStatus.Interval = (int)Settings.Default.TimerIntervalChangingStatus;
						tmrUpdateServiceStatus.Start();
					}
					break;
			}
		}

		/// <summary>
		/// Event after a new menu item get selected at the tray notify menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TrayNotificationIcon_OnMenuItemChanged(object sender, ServiceTrayNotificationArgs e)
		{
			try
			{
				// Start and stop run only from the opposite settled state, so a pending transition
				// is never interrupted from the menu.
				if(e.MenuItem == Helper.MENU_ITEM_1)
				{
					if(MyServiceController.Status == ServiceControllerStatus.Stopped)
						StartService();
				}

				if(e.MenuItem == Helper.MENU_ITEM_2)
				{
					if(MyServiceController.Status == ServiceControllerStatus.Running)
						StopService();
				}

				if(e.MenuItem == Helper.MENU_ITEM_3)
				{
					UpdateServiceStatus(Settings.Default.BallonTipDurationCheckingStatus);
				}

				if(e.MenuItem == Helper.MENU_ITEM_5)
				{
					// Closing the main form ends Application.Run in Main.
					this.Close();
					TrayNotificationIcon.Dispose();
				}

				//We are placing the hidden menu 6 for testing purpouse only, so we don´t have to wait the browser to launch. This will save time while debuging.
				if(e.MenuItem == Helper.MENU_ITEM_6_HiddenItemUsedToTestBrowserOpen)
				{
					try
					{
						OpenBrowser();
					}
					catch (Exception ex)
					{
						MessageBox.Show("Failed to open browser " + ex.Message);
					}
				}
			}
			catch(Exception ex)
			{
				Helper.NotifyError(ex);
			}
		}

		/// <summary>
		/// This method assigns the icon depending the current service status
		/// </summary>
		/// <param name="status">New service status</param>
		private void RefreshStatus(ServiceControllerStatus status)
		{
			this.tbxServiceStatus.Text = status.ToString();
			switch (status)
			{
				case ServiceControllerStatus.Running:
					this.NotifyIconService.Icon = Resources.ServiceStartedDataAcquisitionRunning;
					break;
				case ServiceControllerStatus.Stopped:
					this.NotifyIconService.Icon = Resources.ServiceStopped;
					break;
				default:
					this.NotifyIconService.Icon = Resources.ServiceStartedBusy;
					break;
			}
		}

		/// <summary>
		/// Try to start the service.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnStart_Click(object sender, EventArgs e)
		{
			this.StartService();
		}

		/// <summary>
		/// Method for try to start the service.
		/// </summary>
		private void StartService()
		{
			try
			{
				// Start returns without waiting, so the refresh below usually sees StartPending
				// and switches to the fast interval.
				if (MyServiceController.Status == ServiceControllerStatus.Stopped)
				{
					MyServiceController.Start();
				}
				UpdateServiceStatus(-1);
			}
			catch(InvalidOperationException ex)
			{
				StartStopActionWithErrors();
			}
			catch(Exception ex)
			{
				StartStopActionWithErrors();
			}
		}

		/// <summary>
		/// In charge of refresh the tray notify icon, and also update the form status box, when an error occurs at starting the service.
		/// </summary>
		private void StartStopActionWithErrors()
		{
			// The refresh runs first because it would otherwise replace the error icon and tooltip
			// set below.
			UpdateServiceStatus(-1);
			TrayNotificationIcon.ManageTrayNotifyIcon = Resources.ServiceStartedWithErrors;
			TrayNotificationIcon.TrayNotifyIconTooltipText = string.Format ("{0}: {1}", Settings.Default.ServiceName, Helper.ERROR_TOOLTIP);
			TrayNotificationIcon.ShowBallonTipError (Settings.Default.BallonTipDurationCheckingStatus, Settings.Default.BallonTipTitle, Helper.ERROR_TOOLTIP);
			Thread.Sleep (5000);
		}

		/// <summary>
		/// Try to stop the service.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnStop_Click(object sender, EventArgs e)
		{
			this.StopService();
		}

		/// <summary>
		/// Method for try to stop the service.
		/// </summary>
		private void StopService()
		{
			try
			{
				// Stop also returns at once, so the refresh usually sees StopPending.
				if (MyServiceController.Status == ServiceControllerStatus.Running)
				{
					MyServiceController.Stop();
				}
				UpdateServiceStatus(-1);
			}
			catch (InvalidOperationException ex)
			{
				StartStopActionWithErrors();
			}
			catch (Exception ex)
			{
				StartStopActionWithErrors();
			}
		}

		/// <summary>
		/// Query the service status.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnRefreshStatus_Click(object sender, EventArgs e)
		{
			MyServiceController.Refresh();
			this.tbxServiceStatus.Text = MyServiceController.Status.ToString();
		}
		#endregion

		#region Timer events
		private void tmrUpdateServiceStatus_Tick(object sender, EventArgs e)
		{
			UpdateServiceStatus(-1);
		}
		#endregion

		#region Hide form

		/// <summary>
		/// Since this is a tray notifier application, we need to hide the form as soon as possible when the app starts.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tmrHideForm_Tick(object sender, EventArgs e)
		{
			this.Hide(); //We don´t want to show the application, only notify icon in the system tray notifications area.
			// Main set Opacity to 0. It is restored only after Hide so the form does not flash,
			// and a later Show displays it normally.
			this.Opacity = 1;
			this.WindowState = FormWindowState.Normal; //This is for display the form if the user want to
			this.tmrHideForm.Enabled = false;
			// One-shot timer: disabled and disposed on its first tick.
			this.tmrHideForm.Dispose();
			// Polling starts at the short interval. The first tick moves it to the long one if the
			// service is already settled.
			tmrUpdateServiceStatus.Interval = (int)Settings.Default.TimerIntervalChangingStatus;
			this.tmrUpdateServiceStatus.Enabled = true;
		}

		private void OpenBrowser()
		{
			// Opens the fixed local login page through the shell, so the default browser handles
			// it.
			Process.Start(new ProcessStartInfo("http://127.0.0.1/Login.aspx"));
		}
		#endregion

		#region Form layout

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The 10000 ms polling interval set here is replaced when tmrHideForm
		/// fires, 10 ms after Load.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblServiceName = new System.Windows.Forms.Label();
			this.tbxServiceName = new System.Windows.Forms.TextBox();
			this.lblServiceStatus = new System.Windows.Forms.Label();
			this.tbxServiceStatus = new System.Windows.Forms.TextBox();
			this.btnStart = new System.Windows.Forms.Button();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnRefreshStatus = new System.Windows.Forms.Button();
			this.tmrUpdateServiceStatus = new System.Windows.Forms.Timer(this.components);
			this.tmrHideForm = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// lblServiceName
			// 
			this.lblServiceName.AutoSize = true;
			this.lblServiceName.Location = new System.Drawing.Point(16, 16);
			this.lblServiceName.Name = "lblServiceName";
			this.lblServiceName.Size = new System.Drawing.Size(77, 13);
			this.lblServiceName.TabIndex = 0;
			this.lblServiceName.Text = "Service Name:";
			// 
			// tbxServiceName
			// 
			this.tbxServiceName.Location = new System.Drawing.Point(104, 12);
			this.tbxServiceName.Name = "tbxServiceName";
			this.tbxServiceName.Size = new System.Drawing.Size(160, 20);
			this.tbxServiceName.TabIndex = 1;
			// 
			// lblServiceStatus
			// 
			this.lblServiceStatus.AutoSize = true;
			this.lblServiceStatus.Location = new System.Drawing.Point(16, 44);
			this.lblServiceStatus.Name = "lblServiceStatus";
			this.lblServiceStatus.Size = new System.Drawing.Size(79, 13);
			this.lblServiceStatus.TabIndex = 2;
			this.lblServiceStatus.Text = "Service Status:";
			// 
			// tbxServiceStatus
			// 
			this.tbxServiceStatus.Location = new System.Drawing.Point(104, 40);
			this.tbxServiceStatus.Name = "tbxServiceStatus";
			this.tbxServiceStatus.Size = new System.Drawing.Size(160, 20);
			this.tbxServiceStatus.TabIndex = 3;
			// 
			// btnStart
			// 
			this.btnStart.Location = new System.Drawing.Point(408, 9);
			this.btnStart.Name = "btnStart";
			this.btnStart.Size = new System.Drawing.Size(75, 23);
			this.btnStart.TabIndex = 4;
			this.btnStart.Text = "Start";
			this.btnStart.UseVisualStyleBackColor = true;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(408, 37);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(75, 23);
			this.btnStop.TabIndex = 5;
			this.btnStop.Text = "Stop";
			this.btnStop.UseVisualStyleBackColor = true;
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnRefreshStatus
			// 
			this.btnRefreshStatus.Location = new System.Drawing.Point(272, 37);
			this.btnRefreshStatus.Name = "btnRefreshStatus";
			this.btnRefreshStatus.Size = new System.Drawing.Size(75, 23);
			this.btnRefreshStatus.TabIndex = 6;
			this.btnRefreshStatus.Text = "Refresh";
			this.btnRefreshStatus.UseVisualStyleBackColor = true;
			this.btnRefreshStatus.Click += new System.EventHandler(this.btnRefreshStatus_Click);
			// 
			// tmrUpdateServiceStatus
			// 
			this.tmrUpdateServiceStatus.Interval = 10000;
			this.tmrUpdateServiceStatus.Tick += new System.EventHandler(this.tmrUpdateServiceStatus_Tick);
			// 
			// tmrHideForm
			// 
			this.tmrHideForm.Interval = 10;
			this.tmrHideForm.Tick += new System.EventHandler(this.tmrHideForm_Tick);
			// 
			// FrmServiceController
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(552, 374);
			this.Controls.Add(this.btnRefreshStatus);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.tbxServiceStatus);
			this.Controls.Add(this.lblServiceStatus);
			this.Controls.Add(this.tbxServiceName);
			this.Controls.Add(this.lblServiceName);
			this.Name = "FrmServiceController";
			this.Text = "Service Controller";
			this.Load += new System.EventHandler(this.FrmServiceController_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
