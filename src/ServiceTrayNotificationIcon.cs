/*
 * Shows a Windows service's state as a system tray icon with a tooltip, balloon tips, a context
 * menu and an optional busy animation. The constructor sets the icon, tooltip and menu, and wires
 * a timer whose ticks step through four busy icons from the resources. When the animation ends,
 * the next tick stops the timer and sets the icon that MainIcon picks from the ServiceController
 * status. Menu clicks are passed on through OnMenuItemChanged with the clicked item's tag value. A
 * double-click shows MainForm. Dispose releases the timer, the menu and the tray icon.
 */
using System;
using System.Windows.Forms;
using Dalvato.Utils.ServiceController.Properties;
using System.ServiceProcess;
using System.Drawing;

namespace Dalvato.Utils.ServiceController
{
    public class ServiceTrayNotificationIcon : IDisposable
    {

        #region Private Member Variables
        /// <summary>
        /// Longest tooltip text the setter lets through; longer text is cut down to this many
        /// characters.
        /// </summary>
        private const int MAX_NOTIFY_LABEL_LENGTH = 63;
        private const int TIMER_INTERVAL = 200;
        private NotifyIcon _trayNotifyIcon = new NotifyIcon();
        private System.Windows.Forms.ContextMenu _mainMenu;
        /// <summary>
        /// Cleared by StopAnimation, by the KeepAnimationAlive setter, or once the requested number
        /// of passes is done. The timer keeps running until the next tick sees the flag cleared.
        /// </summary>
        private bool _keepAnimationAlive;
        private int _timeInterval = TIMER_INTERVAL;
        private int _iconCounter = 0;
        /// <summary>
        /// -1 means animate until stopped; any positive value is the number of full passes through
        /// the icon sequence.
        /// </summary>
        private int _totalAnimations = 0;
        /// <summary>
        /// Counts finished passes through _iconSequence; compared with _totalAnimations on each
        /// tick.
        /// </summary>
        private int _animationCounter = 0;
        private Icon[] _iconSequence;
        private Timer _iconTimer;
        private bool _iconsLoaded = false;
        private Form _mainForm;
        private string _cultureCode = "en-GB";
        private System.ServiceProcess.ServiceController _serviceController;
        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// A null langCode keeps "en-GB". The tooltip must not be null, because its setter reads
        /// value.Length.
        /// </summary>
        public ServiceTrayNotificationIcon(bool visible, string tooltip, Icon icon, string langCode, System.ServiceProcess.ServiceController serviceController)
        {
            if (langCode != null)
                _cultureCode = langCode;

            _serviceController = serviceController;

            //Main Icon
            _trayNotifyIcon.Visible = visible;
            _trayNotifyIcon.Icon = icon;
            TrayNotifyIconTooltipText = tooltip;

            //Context Menu
            _trayNotifyIcon.ContextMenu = LoadContextMenu();

            //Icon Animation Timer
            _iconTimer = new Timer();
            _iconTimer.Interval = _timeInterval;
            _iconTimer.Tick += new EventHandler(IconTimerTick);

            _trayNotifyIcon.MouseDoubleClick += new MouseEventHandler(TrayNotifyIcon_MouseDoubleClick);

            // Sets _iconsLoaded, so the Animate overloads do not reload the sequence.
            LoadIcons(); //Load Icon Sequence
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Each balloon-tip method differs only in the ToolTipIcon it passes to
        /// NotifyIcon.ShowBalloonTip.
        /// </summary>
        public void ShowBallonTipInfo(int duration, string title, string message)
        {
            if (_trayNotifyIcon != null)
                _trayNotifyIcon.ShowBalloonTip(duration, title, message, ToolTipIcon.Info);
        }
        public void ShowBallonTipError(int duration, string title, string message)
        {
            if (_trayNotifyIcon != null)
                _trayNotifyIcon.ShowBalloonTip(duration, title, message, ToolTipIcon.Error);
        }
        public void ShowBallonTipWarning(int duration, string title, string message)
        {
            if (_trayNotifyIcon != null)
                _trayNotifyIcon.ShowBalloonTip(duration, title, message, ToolTipIcon.Warning);
        }

        /// <summary>
        /// The hidden form that a double-click on the tray icon shows.
        /// </summary>
        public Form MainForm
        {
            get { return _mainForm; }
            set { _mainForm = value; }
        }

        #region Icon Property Section
        //Icon Property
        public Icon ManageTrayNotifyIcon
        {
            get { return _trayNotifyIcon.Icon; }
            set { _trayNotifyIcon.Icon = value; }
        }
        
        /// <summary>
        /// Stopped and Running get their own icons. Every pending state, and Paused, share the busy
        /// icon. Any other value falls to ServiceNone.
        /// </summary>
        public Icon MainIcon
        {
            get
            {
                switch (_serviceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return Properties.Resources.ServiceStopped;

                    case ServiceControllerStatus.Running: 
                        return Properties.Resources.ServiceStartedDataAcquisitionRunning;

                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                    case ServiceControllerStatus.Paused:
                        return Properties.Resources.ServiceStartedBusy;
                    
                    default:
                        return Properties.Resources.ServiceNone;
                }
            }
        }
        public string TrayNotifyIconTooltipText
        {
            get { return _trayNotifyIcon.Text; }
            set
            {
                // Long text keeps its end, not its start. For a 100-character value, the result is
                // "..." plus the last 60 characters, which is 63 in total.
                if (value.Length > MAX_NOTIFY_LABEL_LENGTH)
                {
                    string start = "...";
                    _trayNotifyIcon.Text = string.Format("{0}{1}", start, value.Substring(value.Length - (MAX_NOTIFY_LABEL_LENGTH - start.Length), MAX_NOTIFY_LABEL_LENGTH - start.Length));
                }
                else
                    _trayNotifyIcon.Text = value;
            }
        }
        #endregion

        public void StartAnimation()
        {
            // Does nothing while an animation is active. Otherwise it starts an endless animation
            // at the default 200 ms interval.
            if (!_keepAnimationAlive)
                Animate(-1, TIMER_INTERVAL);
        }
        /// <summary>
        /// Keeps whatever interval the timer already has. A count of 0, or any negative count other
        /// than -1, is ignored.
        /// </summary>
        public void Animate(int nTimes)
        {
            if (!_iconsLoaded)
                LoadIcons();

            if (nTimes == -1 || nTimes > 0)
            {
                _totalAnimations = nTimes;
                _keepAnimationAlive = true;
                _iconTimer.Start();
            }
        }
        public void Animate(int nTimes, int timeInterval)
        {
            // Intervals outside 50 to 50000 ms fall back to 200. For example, 10 becomes 200,
            // while 1000 is kept. The fallback is stored even if nTimes is then ignored.
            _timeInterval = (timeInterval <= 50000 && timeInterval >= 50) ? timeInterval : TIMER_INTERVAL;
            if (!_iconsLoaded)
                LoadIcons();

            if (nTimes == -1 || nTimes > 0)
            {
                _totalAnimations = nTimes;
                _iconTimer.Interval = _timeInterval;
                _keepAnimationAlive = true;
                _iconTimer.Start();
            }
        }
        /// <summary>
        /// Stopping takes effect only on the next tick, which stops the timer, resets the counters
        /// and restores the status icon.
        /// </summary>
        public void StopAnimation()
        {
            _keepAnimationAlive = false;
        }
        public void Dispose()
        {
            // Removing a new delegate instance works because delegates compare equal when target
            // and method match.
            _iconTimer.Tick -= new EventHandler(IconTimerTick);
            _iconTimer.Dispose();

            if (_mainMenu != null)
                _mainMenu.Dispose();

            _trayNotifyIcon.Dispose();
        }
        #endregion

        #region Event Handler
        private void TrayNotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // MainForm must be set before the user double-clicks; otherwise _mainForm is null
            // here.
            _mainForm.Show();
        }

        /// <summary>
        /// Each tick either ends the animation, when the flag is cleared, or shows the next frame
        /// and counts finished passes.
        /// </summary>
        private void IconTimerTick(object sender, EventArgs e)
        {
            if (_keepAnimationAlive.Equals(false))
            {
                _iconTimer.Stop();
                _iconCounter = 0;
                _animationCounter = 0;
                _trayNotifyIcon.Icon = MainIcon;
            }
            else
            {
                // With 4 icons and nTimes = 2, the eighth tick completes the second pass and
                // clears the flag. The ninth tick then stops the timer and shows MainIcon.
                _trayNotifyIcon.Icon = _iconSequence[_iconCounter++];
                if (_iconCounter == _iconSequence.Length)
                {
                    _iconCounter = 0;
                    _animationCounter++;
                }
                // A count of -1 never matches here, so only StopAnimation or the property ends an
                // endless animation.
                if (_animationCounter >= _totalAnimations && _totalAnimations != -1)
                {
                    _animationCounter = 0;
                    _totalAnimations = 0;
                    _keepAnimationAlive = false;
                }
            }
        }
        #endregion

        #region Private Section

        private void LoadIcons()
        {
            _iconSequence = new Icon[] { Properties.Resources.ServiceStartedBusyStep1,
                                         Properties.Resources.ServiceStartedBusyStep2,
                                         Properties.Resources.ServiceStartedBusyStep3,
                                         Properties.Resources.ServiceStartedBusyStep4};

            _iconsLoaded = true;
        }

        #region Context Menu Section
        /// <summary>
        /// Setting false ends the animation on the next tick. Setting true does not start the
        /// timer, so it animates only if the timer is already running.
        /// </summary>
        public bool KeepAnimationAlive
        {
            get { return _keepAnimationAlive; }
            set { _keepAnimationAlive = value; }
        }

        /// <summary>
        /// Define Menu Action Delegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void MenuItemChanged(object sender, ServiceTrayNotificationArgs e);
        /// <summary>
        /// Notify for Menu change
        /// </summary>
        public event MenuItemChanged OnMenuItemChanged;

        #endregion
        /// <summary>
        /// Each item's Tag holds its TrayMenu value as an int, which MenuEventHandler turns back
        /// into a number. If building fails, the error goes to Helper.NotifyError and the menu is
        /// returned with whatever items were added before the failure.
        /// </summary>
        private ContextMenu LoadContextMenu()
        {
            _mainMenu = new System.Windows.Forms.ContextMenu();
            try 
            {
                MenuItem startMenu = new System.Windows.Forms.MenuItem(string.Format("Start [{0}]", Settings.Default.ServiceName), MenuEventHandler);
                startMenu.Tag = ((int)TrayMenu.Start);
                _mainMenu.MenuItems.Add(startMenu);
                MenuItem stopMenu = new System.Windows.Forms.MenuItem(string.Format("Stop [{0}]", Settings.Default.ServiceName), MenuEventHandler);
                stopMenu.Tag = ((int)TrayMenu.Stop);
                _mainMenu.MenuItems.Add(stopMenu);
                
                // A caption of "-" makes Windows Forms draw a separator line.
                MenuItem sep1Menu = new System.Windows.Forms.MenuItem("-", MenuEventHandler);
                sep1Menu.Tag = ((int)TrayMenu.Separator1);
                _mainMenu.MenuItems.Add(sep1Menu);
                MenuItem UpdateStatusMenu = new System.Windows.Forms.MenuItem(string.Format("Update Status [{0}]", Settings.Default.ServiceName), MenuEventHandler);
                UpdateStatusMenu.Tag = ((int)TrayMenu.StatusService);
                _mainMenu.MenuItems.Add(UpdateStatusMenu);

                MenuItem sep2Menu = new System.Windows.Forms.MenuItem("-", MenuEventHandler);
                sep2Menu.Tag = ((int)TrayMenu.Separator2);
                _mainMenu.MenuItems.Add(sep2Menu);

                MenuItem webMenu = new System.Windows.Forms.MenuItem(string.Format("Open Browser"), MenuEventHandler);
                webMenu.Tag = ((int)TrayMenu.Web);
                // The item stays in the collection and keeps its tag; it is only hidden.
                webMenu.Visible = false; // in this specific service is not really used
                _mainMenu.MenuItems.Add(webMenu);

                MenuItem closeMenu = new System.Windows.Forms.MenuItem(string.Format("Close"), MenuEventHandler);
                closeMenu.Tag = ((int)TrayMenu.Close);
                _mainMenu.MenuItems.Add(closeMenu);
            }
            catch(Exception ex)
            {
                Helper.NotifyError(ex);
            }
            return _mainMenu;
        }
        private void MenuEventHandler(object sender, EventArgs e)
        {
            if (OnMenuItemChanged != null)
                OnMenuItemChanged(this, new ServiceTrayNotificationArgs(int.Parse(((MenuItem)sender).Tag.ToString())));
        }
        #endregion
    }
}
