/*
 * Main window of a tray-resident grabber application. Main allows one running instance, and the
 * constructor loads the language pack and UI settings and builds the tray icon, status bar and
 * message labels. On Load the form takes the GrabControl singleton, subscribes to its connectivity
 * and UI callback events and starts it. Those events are marshalled onto the UI thread and handled
 * in ProcessUICallbackEvent, which swaps the central control, resizes the window and updates icons
 * and captions. Menus and status bar clicks send user actions back to GrabControl. The window is
 * hidden and shown by fading its opacity and toggling ShowInTaskbar, not by minimizing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections;

using FenviVo.Common;
using FenviVo.Generic;
using FenviVo.Events;
using FenviVo.Net;


namespace FenviVo.Grabber
{
    /// <summary>
    /// Keeps one central control below the logo at a time: the registration panel, a tab control of
    /// grabber panels, or one of the two message labels. ClearCenter removes the current one before
    /// another is added.
    /// </summary>
    public class MainFrame : System.Windows.Forms.Form, IMultilingualControl
    {

        /// <summary>
        /// WIDTH and UNSPECIFIED_STATE_HEIGHT size the window in the message states (connecting,
        /// account problems, no camera). REGISTRATION_STATE_HEIGHT is used while the registration
        /// panel is shown.
        /// </summary>
        private const int WIDTH = 444;
        private const int UNSPECIFIED_STATE_HEIGHT = 237;
        private const int REGISTRATION_STATE_HEIGHT = 544;

        /// <summary>
        /// Kept in a static field so the named mutex stays referenced for as long as the
        /// application runs.
        /// </summary>
        private static Mutex _singleInstanceFlag;
        
        private GrabControl _grabControl = null;
		private UISettings _settings = null;
		
        private RegistrationPanel _registrationPanel;
		private Label _lblMessage;
		private LinkLabel _lblLinkMessage;
		private TabControl _tabControlGrabbers;
		private StatusBar _statusBar;
		private StatusBarPanel _statusBarPanelInfo;
		private StatusBarPanel _statusBarPanelConnectivity;
		private StatusBarPanel _statusBarPanelSchedulerState;
		private StatusBarPanel _statusBarPanelSettings;
		private NotifyIcon _taskbarIcon = null;
		
		/// <summary>
		/// Each icon array is indexed by casting an enum. The scheduler icons use
		/// GrabControl.eSchedulerState, the connectivity icons use ConnectivityEventArgs.eLevel,
		/// and the application icons use eStateIcon. The file order in each array must follow that
		/// enum's values.
		/// </summary>
		private Icon[] _iconSchedulerState;
		private Icon[] _iconConnectivity;
		private Icon[] _iconApp;
		
        /// <summary>
        /// Drained in WndProc when a WM_UI_CALLBACK message arrives. It is created as a
        /// synchronized wrapper in OnLoad, so it is null until the form has loaded.
        /// </summary>
        private Queue _uiCallbackMessages;
        private PopupNotifier _notifier;
        
        private const int WM_USER = 0x0400;
        /// <summary>
        /// Private window message taken from the WM_USER range so it cannot clash with system
        /// messages.
        /// </summary>
        private const int WM_UI_CALLBACK = WM_USER + 1;
        /// <summary>
        /// Used in WndProc to intercept the minimize command.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MINIMIZE = 0xF020;
        
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);
        
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SendMessage(IntPtr hWnd, IntPtr msg, IntPtr wParam, IntPtr lParam);

        private System.ComponentModel.Container components = null;
		
        System.Windows.Forms.MainMenu _menu;
        System.Windows.Forms.MenuItem _menuItemFile;
        System.Windows.Forms.MenuItem _menuItemHelp;
        System.Windows.Forms.MenuItem _menuItemAbout;
        System.Windows.Forms.MenuItem _menuItemExit;
        System.Windows.Forms.MenuItem _menuItemScheduler;
        System.Windows.Forms.MenuItem _menuItemShowWindow;
        System.Windows.Forms.MenuItem _menuItemManual;
        System.Windows.Forms.MenuItem _menuItemHomepage;
        System.Windows.Forms.MenuItem menuItem1;
        System.Windows.Forms.MenuItem _menuItemSupport;
        PictureBox _imageHolderLogo;
        MenuItem _menuItemPreferences;
        MenuItem menuItem2;
        MenuItem _menuItemSignOut;

        /// <summary>
        /// The language pack must be loaded before InitLabels runs at the end of the constructor,
        /// and the settings must be loaded before it too, since every text lookup uses
        /// Settings.Language.
        /// </summary>
        public MainFrame()
		{
            LanguagePack.getInstance().deserialize(Util.WorkingDir + "\\res\\lang.xml");
            InitializeComponent();

            // The form starts fully transparent. It only becomes visible when ShowWindow(true)
            // fades it in.
            this.Opacity = 0.0;

            _notifier = new PopupNotifier();

            _settings = new UISettings("grabber_ui.xml");
            _settings.Load();

			// Uses this.Icon as a fallback, so it has to run after InitializeComponent has
			// assigned the form's icon.
			InitStatusBar();
			
			try
			{
                // If a file fails to load, loading stops at that entry and the exception is
                // swallowed, so the remaining slots stay null.
                _iconApp = new System.Drawing.Icon[3];
                _iconApp[0] = new Icon(Util.WorkingDir + @"\res\app_err.ico");
                _iconApp[1] = new Icon(Util.WorkingDir + @"\res\app_idle.ico");
                _iconApp[2] = new Icon(Util.WorkingDir + @"\res\app-broadcast.ico");
            }
            catch (Exception)
            {
            }
			
			// The NotifyIcon is owned by this container, so disposing components in Dispose also
			// removes the tray icon.
			components = new System.ComponentModel.Container();
	
			_taskbarIcon = new NotifyIcon(components);
			// The tray icon starts with the form's title and icon. SetCaptionText and SetIcon keep
			// the two in step from then on.
			_taskbarIcon.Text = this.Text;
 			_taskbarIcon.Visible = true;
 			_taskbarIcon.Icon = this.Icon;
			_taskbarIcon.Click += new EventHandler(OnTaskBarIconClick);
			
			_menuItemExit = new MenuItem("E&xit", new EventHandler(OnMenuExit));
			_menuItemScheduler = new MenuItem("S&cheduler", new EventHandler(OnMenuScheduler));
			_menuItemShowWindow = new MenuItem("&Show Window", new EventHandler(OnMenuShowWindow));
		
			_taskbarIcon.ContextMenu = new ContextMenu();
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemShowWindow);
			
			_taskbarIcon.ContextMenu.MenuItems.Add(new MenuItem("-"));
			_taskbarIcon.ContextMenu.MenuItems.Add(_menuItemExit);
			
			// A copy of Exit becomes the last File menu item. InitLabels finds it by that position
			// to translate it, because _menuItemExit itself lives in the tray menu.
			_menuItemFile.MenuItems.Add(_menuItemExit.CloneMenu());

 			// Needs both _iconApp and _taskbarIcon to exist first. The error icon stays until a
 			// state change picks another one.
 			SetIcon(eStateIcon.error);

            //Error message
			_lblMessage = new Label();
            _lblMessage.BackColor = this.BackColor;
            // Both labels sit 10 pixels below the logo in the same spot. ClearCenter makes sure
            // only one is ever added.
            _lblMessage.Location = new Point(0, _imageHolderLogo.Height + 10);
			_lblMessage.Size = new System.Drawing.Size(MainFrame.WIDTH, 60);
			_lblMessage.TextAlign = ContentAlignment.MiddleCenter;
			_lblMessage.Font = new System.Drawing.Font(_lblMessage.Font.Name, 10.0f, FontStyle.Regular);

            _lblLinkMessage = new LinkLabel();
            _lblLinkMessage.BackColor = this.BackColor;
            _lblLinkMessage.Location = new Point(0, _imageHolderLogo.Height + 10);
            _lblLinkMessage.Size = new System.Drawing.Size(MainFrame.WIDTH, 60);
            _lblLinkMessage.TextAlign = ContentAlignment.MiddleCenter;
            _lblLinkMessage.Font = new System.Drawing.Font(_lblLinkMessage.Font.Name, 10.0f, FontStyle.Regular);
            // Clicking the link message, shown for an expired account, opens the recharge page.
            _lblLinkMessage.Click += new EventHandler(OnLblLinkMessageClick);

            InitLabels();
		}
        /// <summary>
        /// Reapplies all localized text for the current language. It is called at construction and
        /// again after the preferences dialog closes, so a language change takes effect without a
        /// restart.
        /// </summary>
        public void InitLabels()
        {

            //Logo
            try
            {
                // Tries a logo for the selected language first, then the generic one. If both
                // fail, the image from the form's resources stays.
                _imageHolderLogo.Image = Image.FromFile(Util.WorkingDir + @"\res\" + this.Settings.Language + @"\logo.png");
            }
            catch (Exception)
            {
                try
                {
                    _imageHolderLogo.Image = Image.FromFile(Util.WorkingDir + @"\res\logo.png");
                }
                catch (Exception)
                {
                }
            }
            
            //Menu
            _menuItemFile.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_file");
            _menuItemHelp.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_help");
            _menuItemAbout.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_about");
            _menuItemExit.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_exit");
            _menuItemFile.MenuItems[_menuItemFile.MenuItems.Count - 1].Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_exit");
            _menuItemShowWindow.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_show_window");
            _menuItemManual.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_user_manual");
            _menuItemHomepage.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_homepage");
            _menuItemSupport.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_support");
            _menuItemPreferences.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_pref");
            _menuItemSignOut.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_logout");
            
            //Status bar
            _statusBarPanelSettings.ToolTipText = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("pref");
        }

        /// <summary>
        /// Builds the recharge link with the login as an escaped query value. A login of "a b" is
        /// sent as "a%20b", and a null login as an empty value. Any failure, including no handler
        /// for the URL, is shown as an error popup.
        /// </summary>
        public void OnLblLinkMessageClick(object sender, EventArgs e)
        {
            try
            {
                Process.Start(string.Format("{0}?login={1}", _grabControl.Settings.ClientSettings.RechargeUrl, Uri.EscapeDataString(_grabControl.Settings.User.Login ?? "")));
            }
            catch (System.Exception ex)
            { 
                ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
            }
        }


        /// <summary>
        /// User actions are forwarded to GrabControl. Anything raised before OnLoad has created it
        /// is dropped.
        /// </summary>
        public void HandleUIEvent(object sender, UIEventArgs e)
        {
            if (null != _grabControl)
                _grabControl.OnUIEvent(sender, e);
        }

        #region GrabControl event handlers
        /// <summary>
        /// Delegate used to hand event arguments to BeginInvoke.
        /// </summary>
        private delegate void ProcessEventArgs(EventArgs e);

        /// <summary>
        /// GrabControl may raise this from another thread. BeginInvoke queues the update on the UI
        /// thread without blocking the caller, while calls already on the UI thread are handled at
        /// once.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityEventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new ProcessEventArgs(ProcessUICallbackEvent), new object[] { e });
            else
                ProcessUICallbackEvent(e);    
        }

        /// <summary>
        /// Same marshalling as for connectivity. The grabber panels also raise UI callbacks through
        /// this handler.
        /// </summary>
        private void OnUICallbackEvent(object sender, UICallbackEventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new ProcessEventArgs(ProcessUICallbackEvent), new object[] { e });
            else
                ProcessUICallbackEvent(e);    
        }
        #endregion

        /// <summary>
        /// Builds the status bar panels in this order: info text (springs to fill the free width),
        /// preferences, connectivity. The scheduler panel gets its Off icon here too.
        /// </summary>
        private void InitStatusBar()
        {
			try
			{
				// Slot 0 is the On icon and slot 1 the Off icon, following the eSchedulerState
				// cast used to index them.
				_iconSchedulerState = new System.Drawing.Icon[2];
				_iconSchedulerState[0] = new Icon(Util.WorkingDir + @"\res\scheduler_on.ico");
				_iconSchedulerState[1] = new Icon(Util.WorkingDir + @"\res\scheduler_off.ico");
			}
			catch (Exception)
			{
			}
			
			try
			{
				_iconConnectivity = new System.Drawing.Icon[4];
				_iconConnectivity[0] = new Icon(Util.WorkingDir + @"\res\conn_high.ico");
				_iconConnectivity[1] = new Icon(Util.WorkingDir + @"\res\conn_med.ico");
				_iconConnectivity[2] = new Icon(Util.WorkingDir + @"\res\conn_low.ico");
				_iconConnectivity[3] = new Icon(Util.WorkingDir + @"\res\conn_none.ico");
			}
			catch (Exception)
			{
			}
			
			_statusBarPanelInfo = new StatusBarPanel();
			_statusBarPanelInfo.AutoSize = StatusBarPanelAutoSize.Spring;

			_statusBar.Panels.Add(_statusBarPanelInfo);
			
			_statusBarPanelSettings = new StatusBarPanel();
            _statusBarPanelSettings.ToolTipText = "Preferences";
			_statusBarPanelSettings.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelSettings);
			
			try
			{
				// Falls back to the window icon if the settings icon cannot be loaded.
				_statusBarPanelSettings.Icon = new Icon(Util.WorkingDir + @"\res\settings.ico");				
			}
			catch (Exception)
			{
				_statusBarPanelSettings.Icon = this.Icon;
			}

			_statusBarPanelSchedulerState = new StatusBarPanel();
			_statusBarPanelSchedulerState.AutoSize = StatusBarPanelAutoSize.Contents;
			// The scheduler panel starts as Off. SCHEDULER_STATE_CHANGE callbacks update it later.
			_statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)GrabControl.eSchedulerState.Off];

			_statusBarPanelConnectivity = new StatusBarPanel();
			_statusBarPanelConnectivity.AutoSize = StatusBarPanelAutoSize.Contents;
			_statusBar.Panels.Add(_statusBarPanelConnectivity);
			_statusBarPanelConnectivity.Icon = _iconConnectivity[(int)ConnectivityEventArgs.eLevel.lNone];

			// Clicks on the scheduler and preferences panels are handled in OnStatusBarPanelClick.
			_statusBar.PanelClick += new StatusBarPanelClickEventHandler(OnStatusBarPanelClick);
			_statusBar.ShowPanels = true;
        }

		/// <summary>
		/// A click on the tray icon fades the window in and brings it to the front.
		/// </summary>
		private void OnTaskBarIconClick(object Sender, EventArgs e)
		{
            ShowWindow(true);
            Activate();
		}

		/// <summary>
		/// Unsubscribes before destroying the GrabControl instance, so no late callback reaches a
		/// form being torn down. Any exception during teardown is swallowed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
                if (disposing)
				{
                    // A window that never started the Grabber, as a second instance, has no grab
                    // control to let go.
                    if (null != _grabControl)
                    {
		            _grabControl.ConnectivityChanged -= new ConnectivityEventHandler(this.OnConnectivityChanged);
                    _grabControl.UIReflectionRequired -= new UICallbackEventHandler(this.OnUICallbackEvent);
					
					// Scheduled tasks are stopped before the shared instance is destroyed.
					_grabControl.StopScheduledTasks();
	
                    GrabControl.DestroyInstance();
					_grabControl = null;
                    }
					
                    // UI settings are saved on every disposal, including the one in Main for a
                    // second instance.
                    _settings.Save();

					if (components != null)
                        components.Dispose();
                }

				base.Dispose(disposing);
			}
			catch (Exception)
			{
			}
		}


		#region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrame));
            this._statusBar = new System.Windows.Forms.StatusBar();
            this._menu = new System.Windows.Forms.MainMenu();
            this._menuItemFile = new System.Windows.Forms.MenuItem();
            this._menuItemPreferences = new System.Windows.Forms.MenuItem();
            this._menuItemSignOut = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this._menuItemHelp = new System.Windows.Forms.MenuItem();
            this._menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this._menuItemManual = new System.Windows.Forms.MenuItem();
            this._menuItemHomepage = new System.Windows.Forms.MenuItem();
            this._menuItemSupport = new System.Windows.Forms.MenuItem();
            this._imageHolderLogo = new System.Windows.Forms.PictureBox();
            this.SuspendLayout();
            // 
            // _statusBar
            // 
            this._statusBar.Location = new System.Drawing.Point(0, 354);
            this._statusBar.Name = "_statusBar";
            this._statusBar.ShowPanels = true;
            this._statusBar.Size = new System.Drawing.Size(438, 22);
            this._statusBar.SizingGrip = false;
            this._statusBar.TabIndex = 2;
            // 
            // _menu
            // 
            this._menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItemFile,
            this._menuItemHelp});
            // 
            // _menuItemFile
            // 
            this._menuItemFile.Index = 0;
            this._menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItemPreferences,
            this._menuItemSignOut,
            this.menuItem2});
            this._menuItemFile.Text = "&File";
            // 
            // _menuItemPreferences
            // 
            this._menuItemPreferences.Index = 0;
            this._menuItemPreferences.Text = "&Preferences";
            this._menuItemPreferences.Click += new System.EventHandler(this.OnMenuPreferences);
            // 
            // _menuItemSignOut
            // 
            this._menuItemSignOut.Index = 1;
            this._menuItemSignOut.Text = "Sign &out";
            this._menuItemSignOut.Click += new System.EventHandler(this.OnMenuItemSignout);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            // 
            // _menuItemHelp
            // 
            this._menuItemHelp.Index = 1;
            this._menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._menuItemAbout,
            this.menuItem1,
            this._menuItemManual,
            this._menuItemHomepage,
            this._menuItemSupport});
            this._menuItemHelp.Text = "&Help";
            // 
            // _menuItemAbout
            // 
            this._menuItemAbout.Index = 0;
            this._menuItemAbout.Text = "&About";
            this._menuItemAbout.Click += new System.EventHandler(this.OnMenuAbout);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // _menuItemManual
            // 
            this._menuItemManual.Index = 2;
            this._menuItemManual.Text = "User &Manual";
            this._menuItemManual.Click += new System.EventHandler(this.OnMenuManual);
            // 
            // _menuItemHomepage
            // 
            this._menuItemHomepage.Index = 3;
            this._menuItemHomepage.Text = "&Homepage";
            this._menuItemHomepage.Click += new System.EventHandler(this.OnMenuHomepage);
            // 
            // _menuItemSupport
            // 
            this._menuItemSupport.Index = 4;
            this._menuItemSupport.Text = "&Support";
            this._menuItemSupport.Click += new System.EventHandler(this.OnMenuSupport);
            // 
            // _imageHolderLogo
            // 
            this._imageHolderLogo.Cursor = System.Windows.Forms.Cursors.Hand;
            this._imageHolderLogo.Dock = System.Windows.Forms.DockStyle.Top;
            this._imageHolderLogo.Image = ((System.Drawing.Image)(resources.GetObject("_imageHolderLogo.Image")));
            this._imageHolderLogo.Location = new System.Drawing.Point(0, 0);
            this._imageHolderLogo.Name = "_imageHolderLogo";
            this._imageHolderLogo.Size = new System.Drawing.Size(438, 81);
            this._imageHolderLogo.TabIndex = 3;
            this._imageHolderLogo.TabStop = false;
            this._imageHolderLogo.Click += new System.EventHandler(this.OnLogoHolderClick);
            // 
            // MainFrame
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(438, 376);
            this.Controls.Add(this._imageHolderLogo);
            this.Controls.Add(this._statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this._menu;
            this.Name = "MainFrame";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FenviVo";
            this.Load += new System.EventHandler(this.OnLoad);
            this.VisibleChanged += new System.EventHandler(this.OnVisibleChanged);
            this.ResumeLayout(false);

        }//InitializeComponent()
		#endregion


        /// <summary>
        /// The mutex is created already owned. firstInstance is false when another process holds
        /// the same name. The form is built before the check so the refusal message can use its
        /// language setting. A second instance disposes the form without running it, so Load never
        /// fires and no GrabControl is created.
        /// </summary>
        [STAThread]
        static void Main()
        {

            bool firstInstance;
            _singleInstanceFlag = new Mutex(true, "fenvivograbber", out firstInstance);

            MainFrame mf = new MainFrame();

            if (firstInstance)
                Application.Run(mf);
            else
            {
                MessageBox.Show(LanguagePack.getInstance().getEntry(mf.Settings.Language).getEntry("one_instance_allowed"), LanguagePack.getInstance().getEntry(mf.Settings.Language).getEntry("info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                mf.Dispose();
            }
        }

        #region State change
		/// <summary>
		/// The nested else belongs to the innermost if. So with grabbers present and the state
		/// Registered, a click on the scheduler panel starts the tasks when the scheduler is off
		/// and stops them when it is on.
		/// </summary>
		private void OnStatusBarPanelClick(object sender, StatusBarPanelClickEventArgs e)
		{
			if (_statusBarPanelSchedulerState.Equals(e.StatusBarPanel) && _grabControl.Grabbers.Count > 0)
				if(GrabControl.eState.Registered == _grabControl.State)
					if (!_grabControl.IsSchedulerActive)
						_grabControl.StartScheduledTasks();
					else
				_grabControl.StopScheduledTasks();
	
			// The preferences panel opens the settings dialog modally.
			if (_statusBarPanelSettings.Equals(e.StatusBarPanel))
			{
				SettingsDlg dlg = new SettingsDlg(this);
				dlg.ShowDialog();
			}
		}

        private void OnVisibleChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Window messages
        /// <summary>
        /// Minimize is swallowed: the window fades out and leaves the taskbar, and base.WndProc is
        /// skipped, so Windows never minimizes it. WM_UI_CALLBACK drains every queued event before
        /// returning. Any exception is logged, and base handling is skipped for that message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                switch (m.Msg)
                {
                    case WM_SYSCOMMAND:
                        int command = m.WParam.ToInt32();
                        if (command == SC_MINIMIZE)
                        { 
                            ShowWindow(false);
                            return; //on minimize, do nothing...
                        }
                        break;
                    case WM_UI_CALLBACK:                        
                        while (_uiCallbackMessages.Count > 0)
                            ProcessUICallbackEvent((EventArgs)_uiCallbackMessages.Dequeue());
                        return;
                }

                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
                Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the arguments. UICallbackEventArgs are handled by
        /// their Type and then return, ConnectivityEventArgs update the connectivity panel, and any
        /// other type is ignored. Exceptions are only written to the console, so a bad payload
        /// never reaches the message loop.
        /// </summary>
        private void ProcessUICallbackEvent(EventArgs e)
        {
            try
            {
                if (e is UICallbackEventArgs)
                {
                    UICallbackEventArgs ucea = (UICallbackEventArgs)e;

                    switch (ucea.Type)
                    {
                        //Notification popup
                        case UICallbackEventArgs.eType.NOTIFICATION_MESSAGE:
                            // For this type, Data must be a Notification, or the cast throws and
                            // is caught below.
                            _notifier.Popup((Notification)ucea.Data);
                            break;

                        //Hide notification popup
                        case UICallbackEventArgs.eType.NOTIFICATION_MESSAGE_CLOSE:
                            _notifier.Hide();
                            break;

                        //Request for credentials
                        case UICallbackEventArgs.eType.REQUEST_CREDENTIALS:
                            CredentialsDlg dlg = new CredentialsDlg();
                            // The login field is prefilled only when the stored login ends with
                            // the fixed domain suffix, with that suffix removed. Otherwise it is
                            // left empty. The password always starts empty.
                            dlg.Login = (_grabControl.Settings.User.Login.EndsWith("@streaming.example")) ? _grabControl.Settings.User.Login.Substring(0, _grabControl.Settings.User.Login.IndexOf("@streaming.example")) : "";
                            dlg.Password = "";

                            // OK stores the new credentials and asks GrabControl to register
                            // again. Cancel disposes the main window.
                            if (DialogResult.OK == dlg.ShowDialog(this))
                            {
                                _grabControl.Settings.User.Login = dlg.Login;
                                _grabControl.Settings.User.Password = dlg.Password;
                                HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.REGISTER));
                            }
                            else
                                this.Dispose();
                            break;
                            
                        case UICallbackEventArgs.eType.MODE_CHANGE:
                            // Data is converted through its string form into a byte. It must print
                            // as a decimal number from 0 to 255, such as "1". An enum boxed as
                            // Data would print its name, fail byte.Parse and be caught below.
                            GrabControl.eMode mode = (GrabControl.eMode)byte.Parse(ucea.Data.ToString());
                            // Every mode other than Idle shows the broadcast icon.
                            SetIcon(mode == GrabControl.eMode.Idle ? MainFrame.eStateIcon.idle : MainFrame.eStateIcon.sBroadcast);
                            break;
                            
                        // INFO_MESSAGE shows Data as raw text, while INFO_MESSAGE_ID treats Data
                        // as a language pack key.
                        case UICallbackEventArgs.eType.INFO_MESSAGE:
                            _statusBarPanelInfo.Text = ucea.Data.ToString();
                            break;
                        case UICallbackEventArgs.eType.INFO_MESSAGE_ID:
                             _statusBarPanelInfo.Text = LanguagePack.getInstance().getEntry(Settings.Language).getEntry(ucea.Data.ToString());
                             break;

                        //Scheduler state change
                        case UICallbackEventArgs.eType.SCHEDULER_STATE_CHANGE:
                            GrabControl.eSchedulerState schedulerState = (GrabControl.eSchedulerState)byte.Parse(ucea.Data.ToString());

                            // The icon is reassigned only when it changes, which avoids needless
                            // repaints on repeated notifications.
                            if (!_statusBarPanelSchedulerState.Icon.Equals(_iconSchedulerState[(int)schedulerState]))
                                _statusBarPanelSchedulerState.Icon = _iconSchedulerState[(int)schedulerState];

                            _statusBarPanelSchedulerState.ToolTipText = (GrabControl.eSchedulerState.On == schedulerState) ? "Scheduler On" : "Scheduler Off";
                            _menuItemScheduler.Checked = (GrabControl.eSchedulerState.On == schedulerState);
                            break;
                            
                        //Grabber registration          
                        case UICallbackEventArgs.eType.REGISTRATION_REQUEST:
                            // Reuses the registration panel that the Unspecified state creates.
                            ClearCenter();
                            Controls.Add(_registrationPanel);
            
                            _registrationPanel.SetEnabledMode(true);
                            SetIcon(MainFrame.eStateIcon.error);
                            ShowWindow(true);
                            break;

                        //Control state change
                        case UICallbackEventArgs.eType.STATE_CHANGE:
                            GrabControl.eState state = (GrabControl.eState)byte.Parse(ucea.Data.ToString());
                            // The caption is updated first for every state, before the central
                            // area is rebuilt.
                            SetCaptionText(state);

                            switch (state)
                            {
                                case GrabControl.eState.Registered:
                                    {
                                        _menuItemSignOut.Enabled = true;
                                        ClearCenter();
                                        // The tabs of an earlier sign-in go with their panels.
                                        if (null != _tabControlGrabbers)
                                            _tabControlGrabbers.Dispose();

                                        // The tab control is built only when there is more than
                                        // one entry.
                                        if (_grabControl.Grabbers.Count > 1) //0 is the capture card
                                        {
                                            _tabControlGrabbers = new TabControl();
                                            // The tab control is placed 7 pixels below the logo.
                                            _tabControlGrabbers.Location = new Point(5, _imageHolderLogo.Height + 7);
                                            // A throwaway panel is built with no grabber only to
                                            // measure its size. The tab control gets 10 pixels
                                            // of width and 15 of height on top of that.
                                            GrabberPanel measured = new GrabberPanel(this, _grabControl, null);
                                            _tabControlGrabbers.Size = new Size(measured.Width + 10, measured.Height + 15);
                                            measured.Dispose();
                                            _tabControlGrabbers.TabIndex = 0;

                                            // The window is sized from the tab control. For a
                                            // measured panel of 400 by 285, the tabs are 410 by
                                            // 300 and the window is 425 wide. Its height is 81 + 7
                                            // + 300 + 82 = 470 with the 81-pixel logo.
                                            Size = new System.Drawing.Size(_tabControlGrabbers.Width + 15, _imageHolderLogo.Height + 7 + _tabControlGrabbers.Height + 82);

                                            // Only grabbers with a non-negative ID get a tab,
                                            // titled with the profile alias. Each panel's
                                            // callbacks go through the same handler as
                                            // GrabControl's.
                                            foreach (Grabber g in _grabControl.Grabbers.Values)
                                                if (0 <= g.ID)
                                                {
                                                    GrabberPanel panel = new GrabberPanel(this, _grabControl, g);
                                                    panel.UIReflectionRequired += new UICallbackEventHandler(this.OnUICallbackEvent);
                                                    panel.Dock = DockStyle.Fill;
                                                    TabPage page = new TabPage(g.Profile.Alias);
                                                    page.BackColor = this.BackColor;
                                                    page.Controls.Add(panel);

                                                    _tabControlGrabbers.TabPages.Add(page);
                                                }

                                            Controls.Add(_tabControlGrabbers);
                                            SetIcon(MainFrame.eStateIcon.idle);
                                        }
                                        else // (1 == _grabControl.Grabbers.Count)
                                        {
                                            _lblMessage.Text = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("no_camera_detected");
                                            Controls.Add(_lblMessage);

                                            SetIcon(MainFrame.eStateIcon.error);

                                            Size = new System.Drawing.Size(MainFrame.WIDTH, MainFrame.UNSPECIFIED_STATE_HEIGHT);
                                            ShowWindow(true);
                                            ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(_lblMessage.Text, Notification.eType.tInfo)));
                                        }

                                        // The tooltip is refreshed from the live scheduler state,
                                        // since the panel may have been rebuilt.
                                        _statusBarPanelSchedulerState.ToolTipText = _grabControl.IsSchedulerActive ? "Scheduler On" : "Scheduler Off";
                                        break;
                                    }
                                                                        
                                case GrabControl.eState.Connecting:
                                    {
                                        // Sign out is unavailable while connecting. This state
                                        // does not force the window visible.
                                        _menuItemSignOut.Enabled = false;
                                        ClearCenter();
                                        SetIcon(MainFrame.eStateIcon.error);
                                        Controls.Add(_lblMessage);
                                        _lblMessage.Text = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("connecting");
                                        Size = new System.Drawing.Size(MainFrame.WIDTH, MainFrame.UNSPECIFIED_STATE_HEIGHT);
                                        break;
                                    }

                                case GrabControl.eState.AccountExpired:
                                    {
                                        _menuItemSignOut.Enabled = true;
                                        ClearCenter();
                                        SetIcon(MainFrame.eStateIcon.error);
                                        // The link label, not the plain one, is used here, so a
                                        // click on the message opens the recharge page.
                                        Controls.Add(_lblLinkMessage);
                                        _lblLinkMessage.Text = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("service_expired");
                                        Size = new System.Drawing.Size(MainFrame.WIDTH, MainFrame.UNSPECIFIED_STATE_HEIGHT);
                                        ShowWindow(true);
                                        break;
                                    }

                                case GrabControl.eState.AccountDisabled:
                                    {
                                        _menuItemSignOut.Enabled = true;
                                        ClearCenter();
                                        SetIcon(MainFrame.eStateIcon.error);
                                        Controls.Add(_lblMessage);
                                        _lblMessage.Text = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("account_disabled");
                                        Size = new System.Drawing.Size(MainFrame.WIDTH, MainFrame.UNSPECIFIED_STATE_HEIGHT);
                                        ShowWindow(true);
                                        break;
                                    }

                                case GrabControl.eState.Unspecified:
                                    {
                                        _menuItemSignOut.Enabled = false;
                                        ClearCenter();

                                        // The registration panel is created once and kept. Later
                                        // visits re-add it and refresh its credentials through
                                        // InitAuthInfo.
                                        if (null == _registrationPanel)
                                        {
                                            _registrationPanel = new RegistrationPanel(this);
                                            _registrationPanel.Location = new Point(0, _imageHolderLogo.Height + 27);
                                        }
                                        Controls.Add(_registrationPanel);
                                        _registrationPanel.InitAuthInfo();
                                        _registrationPanel.SetEnabledMode(true);
                                        SetIcon(MainFrame.eStateIcon.error);
                                        Size = new System.Drawing.Size(MainFrame.WIDTH, MainFrame.REGISTRATION_STATE_HEIGHT);
                                        // Centers the window on the primary screen's working area.
                                        // With a 1920 by 1040 area and a 444 by 544 window, it
                                        // lands at (738, 248).
                                        Location = new System.Drawing.Point((Screen.PrimaryScreen.WorkingArea.Width - Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
                                        ShowWindow(true);
                                        break;
                                    }

                            }//switch (state)
                            // Repaints at once after controls are swapped and the window resized.
                            this.Refresh();
                            break;
                    }
                    return;
                }
                if (e is ConnectivityEventArgs)
                {
                    ConnectivityEventArgs cea = (ConnectivityEventArgs)e;

                    // The level is cast to an index into the four connectivity icons.
                    if (!_statusBarPanelConnectivity.Icon.Equals(_iconConnectivity[(int)cea.Level]))
                        _statusBarPanelConnectivity.Icon = _iconConnectivity[(int)cea.Level];

                    // Times below 1000 are shown as milliseconds. Times of 1000 or more are
                    // divided by 1000 and labelled seconds, so 250 reads "250 ms" and 2000 reads
                    // "2 sec".
                    _statusBarPanelConnectivity.ToolTipText = string.Format("{0} {1}", cea.HalfRoundtrip < 1000 ? cea.HalfRoundtrip : cea.HalfRoundtrip / 1000, cea.HalfRoundtrip < 1000 ? "ms" : "sec");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// The caption is the localized application name, followed by the user's undecorated login
        /// when registered or a state label otherwise. An empty label leaves only the application
        /// name. The tray tooltip is kept identical.
        /// </summary>
        private void SetCaptionText(GrabControl.eState state)
        {
            string strApp = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("app");
            string strUser = "";

            switch (state)
            {
                case GrabControl.eState.Registered:
                    strUser = Util.UndecorateLogin(_grabControl.Settings.User.Login);
                    break;

                case GrabControl.eState.Connecting:
                    strUser = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("connecting");
                    break;

                case GrabControl.eState.AccountExpired:
                    strUser = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("account_expired");
                    break;

                case GrabControl.eState.AccountDisabled:
                    strUser = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("account_disabled");
                    break;

                case GrabControl.eState.Unspecified:
                    strUser = LanguagePack.getInstance().getEntry(Settings.Language).getEntry("registration");
                    break;
            }

            if (!strUser.Equals(""))
                this.Text = string.Format("{0} - {1}", strApp, strUser);
            else
                this.Text = strApp;


            _taskbarIcon.Text = this.Text;
        }

        /// <summary>
        /// Order must match _iconApp: error, idle, broadcast.
        /// </summary>
        private enum eStateIcon {error, idle, sBroadcast};
        /// <summary>
        /// Applies the same icon to the tray and the window, assigning only when it differs.
        /// </summary>
        private void SetIcon(eStateIcon state)
        {
            if (!_taskbarIcon.Icon.Equals(_iconApp[(int)state]))
                _taskbarIcon.Icon = _iconApp[(int)state];

            if (!Icon.Equals(_iconApp[(int)state]))
                Icon = _iconApp[(int)state];
        }

        /// <summary>
        /// Removes whichever central controls are present without disposing them, so the labels and
        /// registration panel can be added again later.
        /// </summary>
        private void ClearCenter()
        {
            if (null != _tabControlGrabbers && Controls.Contains(_tabControlGrabbers))
                Controls.Remove(_tabControlGrabbers);

            if (null != _registrationPanel && Controls.Contains(_registrationPanel))
                Controls.Remove(_registrationPanel);

            if (null != _lblMessage && Controls.Contains(_lblMessage))
                Controls.Remove(_lblMessage);

            if (null != _lblLinkMessage && Controls.Contains(_lblLinkMessage))
                Controls.Remove(_lblLinkMessage);
        }
        #endregion

		private void OnLoad(object sender, System.EventArgs e)
		{
            // Mono raises Load again when ShowWindow recreates the handle (ShowInTaskbar); the
            // Grabber is started once.
            if (null != _grabControl)
                return;

            // The queue is created here, so WM_UI_CALLBACK can only be handled after Load.
            _uiCallbackMessages = Queue.Synchronized(new System.Collections.Queue());

            // All handlers are attached before Init, so callbacks raised during initialisation are
            // not missed.
            _grabControl = GrabControl.GetInstance();
            _grabControl.ConnectivityChanged += new ConnectivityEventHandler(this.OnConnectivityChanged);
            _grabControl.UIReflectionRequired += new UICallbackEventHandler(this.OnUICallbackEvent);
			
			//Init UI settings (to cover n UISettings and 1 GrabControl case)
			_grabControl.Settings.Language = _settings.Language;
			
			//First use
			if (Util.IsStringEmpty(_settings.Language))
			{
				// On first use, English is set as the default and the preferences dialog opens
				// before the Grabber is initialised.
				_settings.Language = "en";
                OnMenuPreferences(this, new EventArgs());
			}
			_grabControl.Init();
		}

        #region Menu event handlers
        /// <summary>
        /// Destroys the shared GrabControl and ends the message loop. It is reachable from both the
        /// tray menu and the File menu copy.
        /// </summary>
        private void OnMenuExit(object Sender, EventArgs e)
        {
            GrabControl.DestroyInstance();
            Application.Exit();
        }

        private void OnMenuShowWindow(object Sender, EventArgs e)
        {
            ShowWindow(true);
            Activate();
        }

        /// <summary>
        /// Toggles the scheduler when at least one grabber entry exists. Unlike the status bar
        /// click, it does not check the registration state.
        /// </summary>
        private void OnMenuScheduler(object Sender, EventArgs e)
        {
            if (0 < _grabControl.Grabbers.Count)
                if (!_grabControl.IsSchedulerActive)
                    _grabControl.StartScheduledTasks();
                else
                    _grabControl.StopScheduledTasks();
        }

        private void OnMenuAbout(object sender, System.EventArgs e)
        {
            AboutDlg dlg = new AboutDlg(this);
            dlg.ShowDialog();
        }

        private void OnMenuManual(object sender, System.EventArgs e)
        {
            try
            {
                // The manual address comes from the client settings held by GrabControl.
                Process.Start(_grabControl.ClientSettings.HelpUrl);
            }
            catch (System.Exception ex)
            {
                ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
            }
        }

        private void OnMenuHomepage(object sender, System.EventArgs e)
        {
            try
            {
                // The homepage address is a language pack entry, so it can differ per language.
                Process.Start(LanguagePack.getInstance().getEntry(_settings.Language).getEntry("home_url"));
            }
            catch (System.Exception ex)
            {
                ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
            }
        }

        /// <summary>
        /// Fades in six opacity steps, 0, 0.2 and so on up to 1.0, or the reverse to hide, with no
        /// delay between steps. The window joins the taskbar before fading in and leaves it after
        /// fading out. The fade is skipped when the opacity is already at its target.
        /// </summary>
        public void ShowWindow(bool show)
        {
            if(show)
                ShowInTaskbar = true;
           
            if ((show && this.Opacity < 1.0) || (!show && this.Opacity != 0.0))
            {                
                for (int i = 0; i <= 100; i = i + 20)
                    this.Opacity = show ? i / 100.0 : (1.0 - i / 100.0);
            }

            if (!show)
                ShowInTaskbar = false;
         }

        private void OnMenuSupport(object sender, System.EventArgs e)
        {
            try
            {
                // Opens the default mail client addressed to the support address from the client
                // settings.
                Process.Start(string.Format("mailto:{0}", _grabControl.ClientSettings.SupportEmail));
            }
            catch (System.Exception ex)
            {
                ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
            }
        }

        /// <summary>
        /// After the modal dialog closes, the text is refreshed on the window itself and then on
        /// each tab page whose only control is a GrabberPanel. The registration panel is also
        /// refreshed and re-enabled if it exists.
        /// </summary>
        private void OnMenuPreferences(object sender, EventArgs e)
        {
            SettingsDlg dlg = new SettingsDlg(this);
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog();

            InitLabels();

            if (null != _tabControlGrabbers)
                foreach (TabPage page in _tabControlGrabbers.TabPages)
                    if (1 == page.Controls.Count)
                        if (page.Controls[0].GetType().Equals(typeof(GrabberPanel)))
                            ((GrabberPanel)page.Controls[0]).InitLabels();

            if (null != _registrationPanel)
            {
                _registrationPanel.InitLabels();
                _registrationPanel.SetEnabledMode(true);
            }
        }

        /// <summary>
        /// The logo opens the same localized homepage as the Help menu.
        /// </summary>
        private void OnLogoHolderClick(object sender, System.EventArgs e)
        {
            try
            {
                Process.Start(LanguagePack.getInstance().getEntry(Settings.Language).getEntry("home_url"));
            }
            catch (System.Exception ex)
            {
                ProcessUICallbackEvent(new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
            }
        }

        /// <summary>
        /// Sign out is passed to GrabControl as a UI event.
        /// </summary>
        private void OnMenuItemSignout(object sender, System.EventArgs e)
        {
            HandleUIEvent(this, new UIEventArgs(UIEventArgs.eType.SIGN_OUT));
        }
        #endregion


        /// <summary>
        /// Null until OnLoad has run, and again after Dispose.
        /// </summary>
        public GrabControl Control
        {
            get { return _grabControl; }
        }

        /// <summary>
        /// Read by Main before the form runs and by dialogs that receive this window, to choose the
        /// language.
        /// </summary>
        public UISettings Settings
        {
            get { return _settings; }
        }

    }//MainFrame

}//FenviVo.Grabber
