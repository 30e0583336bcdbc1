/*
 * Lets the user edit one Grabber's profile: alias, public flag, audio device, capture folder and
 * motion-detection settings. The constructor copies the profile into the controls while
 * _isAdjusting is set, then subscribes to the grabber's state events, which enable or disable the
 * edit groups as the grabber changes state. Change handlers call SetModified, which enables Ok and
 * refreshes the slider labels. OnBtnOk writes the controls back into the profile, asks the
 * GrabControl to save the configuration and disposes the form, while Cancel disposes it without
 * writing. Errors go out through the UIReflectionRequired event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Relabels itself from the language pack through InitLabels, which is the IMultilingualControl
	/// member, and reports errors only through UIReflectionRequired, so a caller that does not
	/// subscribe never sees them.
	/// </summary>
	public class GrabberProfileDlg : System.Windows.Forms.Form, IMultilingualControl
	{
		/// EVENTS
		public event UICallbackEventHandler UIReflectionRequired;

		private GrabControl _grabControl;
		private Grabber _grabber;
		/// <summary>
		/// True only while the constructor loads profile values into the controls, so that change
		/// events raised by those assignments do not count as user edits.
		/// </summary>
		private bool _isAdjusting;
		private System.Windows.Forms.TextBox _txtAlias;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.GroupBox _groupGeneral;
		private System.Windows.Forms.CheckBox _chkPublic;
		private System.Windows.Forms.GroupBox _groupBoxCapture;
		private System.Windows.Forms.CheckBox _chkCapture;
		private System.Windows.Forms.Button _btnCaptureDir;
		private System.Windows.Forms.TextBox _txtCaptureDir;
		private System.Windows.Forms.GroupBox _groupAudio;
		private System.Windows.Forms.CheckBox _chkAudioOn;
		private System.Windows.Forms.ComboBox _cmbAudioDevices;
		private System.Windows.Forms.GroupBox _groupMotionDetection;
		private System.Windows.Forms.CheckBox _chkMotionDetection;
		private System.Windows.Forms.TrackBar _sliderMotionDetectionSensitivity;
		private System.Windows.Forms.TrackBar _sliderMinAlertInterval;
		private System.Windows.Forms.Label _lblMinAlertInterval;
		private System.Windows.Forms.CheckBox _chkCaptureOnMotion;
		private System.Windows.Forms.TrackBar _sliderCaptureDuration;
		private System.Windows.Forms.Label _lblCaptureLength;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label _lblAlias;
		private System.Windows.Forms.Label _lblFolder;
		private System.Windows.Forms.Label _lblDevice;
		private System.Windows.Forms.TextBox _lblTips;
		private System.Windows.Forms.Label _lblSensitivity;
		/// <summary>
		/// Designer container, disposed in Dispose; it may stay null when no designer component
		/// needs it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GrabberProfileDlg(GrabControl grabControl, Grabber grabber)
		{
			InitializeComponent();

			// While _isAdjusting is true, SetModified does not touch the Ok button, so the initial
			// assignments below leave it in the state set by the designer.
			_isAdjusting = true;
			_grabControl = grabControl;
			_grabber = grabber;
		
			/// INITIALIZE PROFILES
			_txtAlias.Text = _grabber.Profile.Alias;
			Text           = _grabber.Profile.Alias;
			_chkPublic.Checked = _grabber.Profile.Public;
			/// AUDIO DEVICES
			_cmbAudioDevices.Items.AddRange(_grabControl.CaptureAudioDevices);
			// Items.Contains compares by Equals, so the stored device name must match a listed
			// item exactly. Otherwise the first device is picked, and with an empty list nothing
			// is selected, which later makes OnBtnOk force SaveCapture off.
			if(_cmbAudioDevices.Items.Contains(_grabber.Profile.AudioDevice))
				_cmbAudioDevices.SelectedItem = _grabber.Profile.AudioDevice;
			else
				if(_cmbAudioDevices.Items.Count > 0)
				_cmbAudioDevices.SelectedIndex = 0;
			_chkAudioOn.Checked = _grabber.Profile.AudioOn;
			/// CAPTURE
			_chkCapture.Checked = _grabber.Profile.SaveCapture;
			// The folder box and its button follow the capture checkbox here, and OnChkCapture
			// keeps them in step afterwards.
			_txtCaptureDir.Enabled = _btnCaptureDir.Enabled = _grabber.Profile.SaveCapture;
			_txtCaptureDir.Text = _grabber.Profile.CaptureDir;
			// EnableControls can later re-enable this whole group from a state event, so the
			// checkbox and sliders below each repeat the IsMotionDetectionAllowed check on their
			// own.
			this._groupMotionDetection.Enabled = _grabControl.IsMotionDetectionAllowed;
			/// MOTION DETECTION
			_chkMotionDetection.Checked = _grabber.Profile.MotionSettings.NotifyOnMotion;
			// _chkMotionDetection reacts to Click, not CheckedChanged, so setting Checked above
			// does not run OnChkMotionDetection, and the enable states are worked out here by hand
			// instead.
			_chkMotionDetection.Enabled = _grabControl.IsMotionDetectionAllowed;
			_chkCaptureOnMotion.Checked = _grabber.Profile.MotionSettings.ActivateCaptureOnMotionDetection;
			_chkCaptureOnMotion.Enabled = _chkMotionDetection.Checked && _grabControl.IsMotionDetectionAllowed;
			_sliderMotionDetectionSensitivity.Maximum = 100;
			// With 0..100 the inverted value stays in range for any stored value from 0 to 100.
			// For example, a stored 30 puts the slider at 70, the label shows (70%), and OnBtnOk
			// writes back 100 - 70 = 30.
			_sliderMotionDetectionSensitivity.Minimum = 0;
			/// Inverted for user - resolves to increasing sensitivity as slider moves to the right.
			_sliderMotionDetectionSensitivity.Value = 100 - _grabber.Profile.MotionSettings.MotionDetectionSensitivity;
			_sliderMotionDetectionSensitivity.Enabled = _grabber.Profile.MotionSettings.NotifyOnMotion && _grabControl.IsMotionDetectionAllowed;
			_sliderMinAlertInterval.Maximum = 240;
			_sliderMinAlertInterval.Minimum = 1;
			// TrackBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
			// Minimum and Maximum must be set before Value. A stored interval of 0 or above 240
			// makes the constructor throw.
			_sliderMinAlertInterval.Value   = _grabber.Profile.MotionSettings.MinMotionDetectionInterval;
			_sliderMinAlertInterval.Enabled = _grabber.Profile.MotionSettings.NotifyOnMotion && _grabControl.IsMotionDetectionAllowed;
			_sliderCaptureDuration.Maximum = 240;
			_sliderCaptureDuration.Minimum = 1;
			// As with the interval slider, a stored CaptureLength outside 1..240 makes this
			// assignment throw.
			_sliderCaptureDuration.Value   = _grabber.Profile.MotionSettings.CaptureLength;
			// The duration slider is enabled only when detection is on, detection is allowed, and
			// capture-on-motion is checked.
			_sliderCaptureDuration.Enabled = _chkMotionDetection.Checked && _grabControl.IsMotionDetectionAllowed && _chkCaptureOnMotion.Checked;
			// This runs while _isAdjusting is still true, so it only refreshes the slider labels;
			// the Ok button is left unchanged.
			SetModified(true);
			_isAdjusting = false;

			// Dispose can remove the handler with a fresh delegate because delegates with the same
			// target and method compare equal.
			_grabber.StateEventHandler+=new GrabberStateEventHandler(OnGrabberStateEvent);
			// Replays the current state once, so the controls match the grabber before any state
			// event arrives.
			OnGrabberStateEvent(this, new GrabberStateEventArgs(_grabber.Profile.Mode, _grabber.State));
			// Runs last so the language-pack texts replace the designer texts, and through
			// UpdateDynamicLabels it fills the slider labels in the current language.
			InitLabels();
		}

		/// <summary>
		/// Each text is looked up by key in the entry for _grabControl.Settings.Language. Calling
		/// it again relabels the whole form in whatever language is set at that moment.
		/// </summary>
		public void InitLabels()
		{
			_btnOk.Text                  = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("ok");
			_btnCancel.Text              = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("cancel");
			_groupGeneral.Text           = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("general");
			_chkPublic.Text              = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("public");
			_groupBoxCapture.Text        = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("capture");    			
			_chkCapture.Text			 = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("on");
			_groupAudio.Text             = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("audio");    			
			_chkAudioOn.Text			 = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("on");
			_groupMotionDetection.Text   = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("motion_detection");    			
			_chkMotionDetection.Text	 = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("on");
			_chkCaptureOnMotion.Text	 = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("capture_on_motion");
			_lblAlias.Text               = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("alias");
			_lblFolder.Text              = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("folder");
			_lblDevice.Text              = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("device");
			// _lblTips is a borderless read-only multiline TextBox, so its text can wrap over two
			// lines.
			_lblTips.Text                = LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("motion_detection_tips");
			UpdateDynamicLabels();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Unsubscribes from the grabber's state events so the grabber no longer keeps this
				// form alive or calls into it after disposal.
				_grabber.StateEventHandler-=new GrabberStateEventHandler(OnGrabberStateEvent);
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Started and stopped enable the editable controls. The listed transitional states disable
		/// them. States not listed in the switch leave the controls unchanged.
		/// </summary>
		public void OnGrabberStateEvent(object sender, GrabberStateEventArgs e)
		{
			// State events can arrive from a camera or the network thread: they are handed to the
			// dialog's own thread.
			if(InvokeRequired)
			{
				// BeginInvoke queues the call and returns at once. The handler then runs again on
				// the form's thread, where InvokeRequired is false.
				BeginInvoke(new GrabberStateEventHandler(OnGrabberStateEvent), new object[] { sender, e });
				return;
			}
			// Only e.State is read, and the mode passed with the event plays no part here.
			switch(e.State)
			{
				case eGrabberState.Running:
				case eGrabberState.Idle:
					EnableControls(true);
					break;

				case eGrabberState.Pausing:
				case eGrabberState.Preprosessing:
				case eGrabberState.Starting:
				case eGrabberState.Error:
				case eGrabberState.Paused:    
				case eGrabberState.Stopping:
					EnableControls(false);
					break;
			}
		}

		/// <summary>
		/// Wired to _txtAlias.TextChanged, so it also fires when the constructor sets the alias,
		/// which _isAdjusting then keeps away from the Ok button.
		/// </summary>
		private void OnChanged(object sender, System.EventArgs e)
		{
			SetModified(true);
		}

		/// <summary>
		/// The sensitivity label shows the slider position, which is the inverted value and not the
		/// stored one.
		/// </summary>
		private void UpdateDynamicLabels()
		{
			// Each label is the language entry plus the current slider value. A sensitivity slider
			// at 70 gives the entry followed by (70%), and an interval of 15 gives the entry
			// followed by (15 and the min entry).
			_lblSensitivity.Text         = string.Format(
				"{0} ({1}%)", 
				LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("motion_detection_sensitivity"),
				_sliderMotionDetectionSensitivity.Value);
			_lblMinAlertInterval.Text    = string.Format(
				"{0} ({1} {2})", 
				LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("motion_alert_interval"),
				_sliderMinAlertInterval.Value,
				LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("min"));
			_lblCaptureLength.Text       = string.Format(
				"{0} ({1} {2})", 
				LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("capture_duration"),
				_sliderCaptureDuration.Value,
				LanguagePack.getInstance().getEntry(_grabControl.Settings.Language).getEntry("min"));
		}

		/// <summary>
		/// Also refreshes the slider labels, which is why every slider Scroll handler calls this
		/// method.
		/// </summary>
		private void SetModified(bool state)
		{
			// SetModified(false) from OnBtnOk is the only call that disables Ok. Every other call
			// passes true.
			if(!_isAdjusting)
				_btnOk.Enabled = state;
			UpdateDynamicLabels();
		}

		private void OnBtnOk(object sender, System.EventArgs e)
		{
			try
			{
				// Fields are written one by one in this order, so an exception part way leaves the
				// earlier ones already changed.
				_grabber.Profile.Alias         = _txtAlias.Text;
				_grabber.Profile.Public        = _chkPublic.Checked;
				/// AUDIO
				_grabber.Profile.AudioOn       = _chkAudioOn.Checked;
				// A device must be selected for SaveCapture to take the checkbox value. With no
				// selection or an empty name, SaveCapture is forced off and the stored AudioDevice
				// is left unchanged.
				if(_cmbAudioDevices.SelectedItem != null && !_cmbAudioDevices.SelectedItem.ToString().Equals(""))
				{
					// The item's ToString is what gets stored, which is the same form the
					// constructor compares against with Items.Contains.
					_grabber.Profile.AudioDevice = _cmbAudioDevices.SelectedItem.ToString();
					_grabber.Profile.SaveCapture = _chkCapture.Checked;
				}
				else
				{
					_grabber.Profile.SaveCapture = false;
				}
				
				/// CAPTURE
				_grabber.Profile.CaptureDir    = _txtCaptureDir.Text;
				/// MOTION DETECTION
				_grabber.Profile.MotionSettings.NotifyOnMotion = _chkMotionDetection.Checked;
				/// Inverted for user - resolves to increasing sensitivity as slider moves to the right.
				_grabber.Profile.MotionSettings.MotionDetectionSensitivity = 100 - _sliderMotionDetectionSensitivity.Value;
				_grabber.Profile.MotionSettings.MinMotionDetectionInterval = _sliderMinAlertInterval.Value;
				_grabber.Profile.MotionSettings.ActivateCaptureOnMotionDetection = _chkCaptureOnMotion.Checked;
				_grabber.Profile.MotionSettings.CaptureLength = _sliderCaptureDuration.Value;
				// If SaveConfiguration returns false, the profile object already holds the edited
				// values but the Ok button stays enabled. The dialog is disposed either way.
				if(_grabControl.SaveConfiguration())
					SetModified(false);

				// Refreshes the caption to the saved alias before the form is disposed.
				Text = _grabber.Profile.Alias;
				Dispose();
			}
			catch(Exception ex)
			{
				// Any exception from the profile setters or the save is shown through
				// UIReflectionRequired. The dialog stays open, and some profile fields may already
				// have been updated.
				SetUI(this, new UICallbackEventArgs(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE, new Notification(ex.Message, Notification.eType.tError)));
			}
		}

		/// <summary>
		/// Only the group boxes are switched, so the controls inside them keep their own Enabled
		/// values and are simply greyed out with their group.
		/// </summary>
		private void EnableControls(bool enable)
		{
			// The editable groups follow the state. The folder button can be enabled only while
			// capture is checked, so a state change cannot re-enable it with capture off.
			_groupGeneral.Enabled = _groupAudio.Enabled = _groupBoxCapture.Enabled = _groupMotionDetection.Enabled = enable;
			_btnCaptureDir.Enabled         = enable && _chkCapture.Checked;
		}

		/// <summary>
		/// Builds and lays out the controls and wires their events. _chkPublic and
		/// _chkMotionDetection use Click, so only a user click fires them, while the other
		/// checkboxes, the alias box and the device list use change events that programmatic
		/// assignments also fire. The pictureBox1 image comes from the form's resources.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GrabberProfileDlg));
			this._txtAlias = new System.Windows.Forms.TextBox();
			this._groupGeneral = new System.Windows.Forms.GroupBox();
			this._lblAlias = new System.Windows.Forms.Label();
			this._chkPublic = new System.Windows.Forms.CheckBox();
			this._btnOk = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._groupBoxCapture = new System.Windows.Forms.GroupBox();
			this._btnCaptureDir = new System.Windows.Forms.Button();
			this._chkCapture = new System.Windows.Forms.CheckBox();
			this._lblFolder = new System.Windows.Forms.Label();
			this._txtCaptureDir = new System.Windows.Forms.TextBox();
			this._groupAudio = new System.Windows.Forms.GroupBox();
			this._lblDevice = new System.Windows.Forms.Label();
			this._cmbAudioDevices = new System.Windows.Forms.ComboBox();
			this._chkAudioOn = new System.Windows.Forms.CheckBox();
			this._groupMotionDetection = new System.Windows.Forms.GroupBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this._lblTips = new System.Windows.Forms.TextBox();
			this._sliderCaptureDuration = new System.Windows.Forms.TrackBar();
			this._lblCaptureLength = new System.Windows.Forms.Label();
			this._chkCaptureOnMotion = new System.Windows.Forms.CheckBox();
			this._sliderMinAlertInterval = new System.Windows.Forms.TrackBar();
			this._lblMinAlertInterval = new System.Windows.Forms.Label();
			this._sliderMotionDetectionSensitivity = new System.Windows.Forms.TrackBar();
			this._chkMotionDetection = new System.Windows.Forms.CheckBox();
			this._lblSensitivity = new System.Windows.Forms.Label();
			this._groupGeneral.SuspendLayout();
			this._groupBoxCapture.SuspendLayout();
			this._groupAudio.SuspendLayout();
			this._groupMotionDetection.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._sliderCaptureDuration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._sliderMinAlertInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._sliderMotionDetectionSensitivity)).BeginInit();
			this.SuspendLayout();
			// 
			// _txtAlias
			// 
			this._txtAlias.Location = new System.Drawing.Point(119, 17);
			this._txtAlias.Name = "_txtAlias";
			this._txtAlias.Size = new System.Drawing.Size(284, 20);
			this._txtAlias.TabIndex = 1;
			this._txtAlias.Text = "";
			this._txtAlias.TextChanged += new System.EventHandler(this.OnChanged);
			// 
			// _groupGeneral
			// 
			this._groupGeneral.Controls.Add(this._lblAlias);
			this._groupGeneral.Controls.Add(this._chkPublic);
			this._groupGeneral.Controls.Add(this._txtAlias);
			this._groupGeneral.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupGeneral.Location = new System.Drawing.Point(10, 9);
			this._groupGeneral.Name = "_groupGeneral";
			this._groupGeneral.Size = new System.Drawing.Size(416, 72);
			this._groupGeneral.TabIndex = 0;
			this._groupGeneral.TabStop = false;
			this._groupGeneral.Text = "General";
			// 
			// _lblAlias
			// 
			this._lblAlias.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblAlias.Location = new System.Drawing.Point(14, 15);
			this._lblAlias.Name = "_lblAlias";
			this._lblAlias.Size = new System.Drawing.Size(94, 23);
			this._lblAlias.TabIndex = 0;
			this._lblAlias.Text = "Alias";
			this._lblAlias.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _chkPublic
			// 
			this._chkPublic.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._chkPublic.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._chkPublic.Location = new System.Drawing.Point(119, 41);
			this._chkPublic.Name = "_chkPublic";
			this._chkPublic.Size = new System.Drawing.Size(275, 24);
			this._chkPublic.TabIndex = 2;
			this._chkPublic.Text = "&Public (any FenviVo user can watch)";
			this._chkPublic.Click += new System.EventHandler(this.OnChkPublic);
			// 
			// _btnOk
			// 
			this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnOk.Location = new System.Drawing.Point(270, 662);
			this._btnOk.Name = "_btnOk";
			this._btnOk.TabIndex = 2;
			this._btnOk.Text = "&Ok";
			this._btnOk.Click += new System.EventHandler(this.OnBtnOk);
			// 
			// _btnCancel
			// 
			this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnCancel.CausesValidation = false;
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnCancel.Location = new System.Drawing.Point(352, 662);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 3;
			this._btnCancel.Text = "&Cancel";
			this._btnCancel.Click += new System.EventHandler(this.OnBtnCancel);
			// 
			// _groupBoxCapture
			// 
			this._groupBoxCapture.Controls.Add(this._btnCaptureDir);
			this._groupBoxCapture.Controls.Add(this._chkCapture);
			this._groupBoxCapture.Controls.Add(this._lblFolder);
			this._groupBoxCapture.Controls.Add(this._txtCaptureDir);
			this._groupBoxCapture.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupBoxCapture.Location = new System.Drawing.Point(10, 186);
			this._groupBoxCapture.Name = "_groupBoxCapture";
			this._groupBoxCapture.Size = new System.Drawing.Size(416, 90);
			this._groupBoxCapture.TabIndex = 1;
			this._groupBoxCapture.TabStop = false;
			this._groupBoxCapture.Text = "Capture";
			// 
			// _btnCaptureDir
			// 
			this._btnCaptureDir.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnCaptureDir.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnCaptureDir.Location = new System.Drawing.Point(380, 52);
			this._btnCaptureDir.Name = "_btnCaptureDir";
			this._btnCaptureDir.Size = new System.Drawing.Size(23, 23);
			this._btnCaptureDir.TabIndex = 2;
			this._btnCaptureDir.Text = "...";
			this._btnCaptureDir.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this._btnCaptureDir.Click += new System.EventHandler(this.OnBtnCaptureDir);
			// 
			// _chkCapture
			// 
			this._chkCapture.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._chkCapture.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._chkCapture.Location = new System.Drawing.Point(14, 18);
			this._chkCapture.Name = "_chkCapture";
			this._chkCapture.Size = new System.Drawing.Size(100, 24);
			this._chkCapture.TabIndex = 0;
			this._chkCapture.Text = "&On";
			this._chkCapture.CheckedChanged += new System.EventHandler(this.OnChkCapture);
			// 
			// _lblFolder
			// 
			this._lblFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblFolder.Location = new System.Drawing.Point(14, 51);
			this._lblFolder.Name = "_lblFolder";
			this._lblFolder.Size = new System.Drawing.Size(94, 23);
			this._lblFolder.TabIndex = 13;
			this._lblFolder.Text = "Folder";
			this._lblFolder.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _txtCaptureDir
			// 
			this._txtCaptureDir.Location = new System.Drawing.Point(120, 54);
			this._txtCaptureDir.Name = "_txtCaptureDir";
			this._txtCaptureDir.ReadOnly = true;
			this._txtCaptureDir.Size = new System.Drawing.Size(252, 20);
			this._txtCaptureDir.TabIndex = 1;
			this._txtCaptureDir.Text = "";
			// 
			// _groupAudio
			// 
			this._groupAudio.Controls.Add(this._lblDevice);
			this._groupAudio.Controls.Add(this._cmbAudioDevices);
			this._groupAudio.Controls.Add(this._chkAudioOn);
			this._groupAudio.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupAudio.Location = new System.Drawing.Point(10, 89);
			this._groupAudio.Name = "_groupAudio";
			this._groupAudio.Size = new System.Drawing.Size(416, 89);
			this._groupAudio.TabIndex = 4;
			this._groupAudio.TabStop = false;
			this._groupAudio.Text = "Audio";
			// 
			// _lblDevice
			// 
			this._lblDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblDevice.Location = new System.Drawing.Point(15, 53);
			this._lblDevice.Name = "_lblDevice";
			this._lblDevice.Size = new System.Drawing.Size(92, 23);
			this._lblDevice.TabIndex = 14;
			this._lblDevice.Text = "Device";
			this._lblDevice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _cmbAudioDevices
			// 
			this._cmbAudioDevices.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbAudioDevices.Location = new System.Drawing.Point(119, 53);
			this._cmbAudioDevices.Name = "_cmbAudioDevices";
			this._cmbAudioDevices.Size = new System.Drawing.Size(284, 21);
			this._cmbAudioDevices.TabIndex = 1;
			this._cmbAudioDevices.SelectedIndexChanged += new System.EventHandler(this.OnCmbAudioDevicesChanged);
			// 
			// _chkAudioOn
			// 
			this._chkAudioOn.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._chkAudioOn.Location = new System.Drawing.Point(14, 22);
			this._chkAudioOn.Name = "_chkAudioOn";
			this._chkAudioOn.Size = new System.Drawing.Size(98, 24);
			this._chkAudioOn.TabIndex = 0;
			this._chkAudioOn.Text = "On";
			this._chkAudioOn.CheckedChanged += new System.EventHandler(this.OnChkAudioOn);
			// 
			// _groupMotionDetection
			// 
			this._groupMotionDetection.Controls.Add(this.pictureBox1);
			this._groupMotionDetection.Controls.Add(this._lblTips);
			this._groupMotionDetection.Controls.Add(this._sliderCaptureDuration);
			this._groupMotionDetection.Controls.Add(this._lblCaptureLength);
			this._groupMotionDetection.Controls.Add(this._chkCaptureOnMotion);
			this._groupMotionDetection.Controls.Add(this._sliderMinAlertInterval);
			this._groupMotionDetection.Controls.Add(this._lblMinAlertInterval);
			this._groupMotionDetection.Controls.Add(this._sliderMotionDetectionSensitivity);
			this._groupMotionDetection.Controls.Add(this._chkMotionDetection);
			this._groupMotionDetection.Controls.Add(this._lblSensitivity);
			this._groupMotionDetection.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._groupMotionDetection.Location = new System.Drawing.Point(10, 284);
			this._groupMotionDetection.Name = "_groupMotionDetection";
			this._groupMotionDetection.Size = new System.Drawing.Size(416, 362);
			this._groupMotionDetection.TabIndex = 5;
			this._groupMotionDetection.TabStop = false;
			this._groupMotionDetection.Text = "Motion Detection";
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(14, 29);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(18, 18);
			this.pictureBox1.TabIndex = 22;
			this.pictureBox1.TabStop = false;
			// 
			// _lblTips
			// 
			this._lblTips.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this._lblTips.Location = new System.Drawing.Point(46, 23);
			this._lblTips.Multiline = true;
			this._lblTips.Name = "_lblTips";
			this._lblTips.ReadOnly = true;
			this._lblTips.Size = new System.Drawing.Size(357, 27);
			this._lblTips.TabIndex = 21;
			this._lblTips.Text = "Light fluctuations may cause false motion detection on some cameras.\r\nPlease take" +
				" a moment to adjust sensitivity carefully.";
			// 
			// _sliderCaptureDuration
			// 
			this._sliderCaptureDuration.Location = new System.Drawing.Point(14, 311);
			this._sliderCaptureDuration.Name = "_sliderCaptureDuration";
			this._sliderCaptureDuration.Size = new System.Drawing.Size(389, 45);
			this._sliderCaptureDuration.TabIndex = 20;
			this._sliderCaptureDuration.TickFrequency = 10;
			this._sliderCaptureDuration.TickStyle = System.Windows.Forms.TickStyle.Both;
			this._sliderCaptureDuration.Scroll += new System.EventHandler(this.OnSliderCaptureDuration);
			// 
			// _lblCaptureLength
			// 
			this._lblCaptureLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblCaptureLength.Location = new System.Drawing.Point(14, 288);
			this._lblCaptureLength.Name = "_lblCaptureLength";
			this._lblCaptureLength.Size = new System.Drawing.Size(389, 23);
			this._lblCaptureLength.TabIndex = 19;
			this._lblCaptureLength.Text = "Capture duration (min)";
			this._lblCaptureLength.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _chkCaptureOnMotion
			// 
			this._chkCaptureOnMotion.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._chkCaptureOnMotion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._chkCaptureOnMotion.Location = new System.Drawing.Point(14, 256);
			this._chkCaptureOnMotion.Name = "_chkCaptureOnMotion";
			this._chkCaptureOnMotion.Size = new System.Drawing.Size(364, 24);
			this._chkCaptureOnMotion.TabIndex = 18;
			this._chkCaptureOnMotion.Text = "&Start capture on motion detection";
			this._chkCaptureOnMotion.CheckedChanged += new System.EventHandler(this.OnChkCaptureOnMotion);
			// 
			// _sliderMinAlertInterval
			// 
			this._sliderMinAlertInterval.Location = new System.Drawing.Point(14, 197);
			this._sliderMinAlertInterval.Name = "_sliderMinAlertInterval";
			this._sliderMinAlertInterval.Size = new System.Drawing.Size(389, 45);
			this._sliderMinAlertInterval.TabIndex = 17;
			this._sliderMinAlertInterval.TickFrequency = 10;
			this._sliderMinAlertInterval.TickStyle = System.Windows.Forms.TickStyle.Both;
			this._sliderMinAlertInterval.Scroll += new System.EventHandler(this.OnSliderMinAlertInterval);
			// 
			// _lblMinAlertInterval
			// 
			this._lblMinAlertInterval.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblMinAlertInterval.Location = new System.Drawing.Point(14, 174);
			this._lblMinAlertInterval.Name = "_lblMinAlertInterval";
			this._lblMinAlertInterval.Size = new System.Drawing.Size(389, 23);
			this._lblMinAlertInterval.TabIndex = 16;
			this._lblMinAlertInterval.Text = "Min interval between notifications (min)";
			this._lblMinAlertInterval.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _sliderMotionDetectionSensitivity
			// 
			this._sliderMotionDetectionSensitivity.Location = new System.Drawing.Point(14, 118);
			this._sliderMotionDetectionSensitivity.Name = "_sliderMotionDetectionSensitivity";
			this._sliderMotionDetectionSensitivity.Size = new System.Drawing.Size(389, 45);
			this._sliderMotionDetectionSensitivity.TabIndex = 15;
			this._sliderMotionDetectionSensitivity.TickFrequency = 10;
			this._sliderMotionDetectionSensitivity.TickStyle = System.Windows.Forms.TickStyle.Both;
			this._sliderMotionDetectionSensitivity.Scroll += new System.EventHandler(this.OnSliderMotionDetectionSensitivity);
			// 
			// _chkMotionDetection
			// 
			this._chkMotionDetection.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._chkMotionDetection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._chkMotionDetection.Location = new System.Drawing.Point(14, 64);
			this._chkMotionDetection.Name = "_chkMotionDetection";
			this._chkMotionDetection.Size = new System.Drawing.Size(366, 24);
			this._chkMotionDetection.TabIndex = 14;
			this._chkMotionDetection.Text = "&On";
			this._chkMotionDetection.Click += new System.EventHandler(this.OnChkMotionDetection);
			// 
			// _lblSensitivity
			// 
			this._lblSensitivity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblSensitivity.Location = new System.Drawing.Point(14, 97);
			this._lblSensitivity.Name = "_lblSensitivity";
			this._lblSensitivity.Size = new System.Drawing.Size(389, 23);
			this._lblSensitivity.TabIndex = 14;
			this._lblSensitivity.Text = "Sensitivity";
			this._lblSensitivity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// GrabberProfileDlg
			// 
			this.AcceptButton = this._btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(439, 697);
			this.Controls.Add(this._groupMotionDetection);
			this.Controls.Add(this._groupAudio);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._groupGeneral);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this._groupBoxCapture);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GrabberProfileDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Profile";
			this._groupGeneral.ResumeLayout(false);
			this._groupBoxCapture.ResumeLayout(false);
			this._groupAudio.ResumeLayout(false);
			this._groupMotionDetection.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._sliderCaptureDuration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._sliderMinAlertInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._sliderMotionDetectionSensitivity)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Closes the dialog without writing anything to the profile.
		/// </summary>
		private void OnBtnCancel(object sender, System.EventArgs e)
		{
			Dispose();
		}

		public void SetUI(object sender, UICallbackEventArgs e)
		{
			// Raised on whatever thread calls SetUI. OnBtnOk calls it from the Ok click, which
			// runs on the form's thread.
			if(UIReflectionRequired != null)
				UIReflectionRequired(sender, e);
		}

		private void OnChkPublic(object sender, System.EventArgs e)
		{
			SetModified(true);
		}
		
		private void OnChkCapture(object sender, System.EventArgs e)
		{
			// The folder box and its button are both enabled or disabled together with the capture
			// checkbox.
			_btnCaptureDir.Enabled = _txtCaptureDir.Enabled = _chkCapture.Checked;
			SetModified(true);
		}

		private void OnBtnCaptureDir(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			// Browsing starts at the folder currently shown, so an empty text starts at the
			// dialog's default location.
			dlg.SelectedPath = _txtCaptureDir.Text;
			// SelectedPath is written back only when the user confirms the folder dialog, so
			// Cancel keeps the previous folder.
			if(DialogResult.OK == dlg.ShowDialog())
			{
				_txtCaptureDir.Text = dlg.SelectedPath;
				SetModified(true);
			}
		}

		private void OnChkAudioOn(object sender, System.EventArgs e)
		{
			// The device list can be used only while audio is on. OnBtnOk still reads the selected
			// device either way.
			_cmbAudioDevices.Enabled = _chkAudioOn.Checked;
			SetModified(true);
		}
	
		private void OnCmbAudioDevicesChanged(object sender, System.EventArgs e)
		{
			SetModified(true);
		}

		private void OnChkMotionDetection(object sender, System.EventArgs e)
		{
			// SetModified runs first so the Ok button and labels update before the enable states
			// change.
			SetModified(true);
			// The first chain enables all four motion controls together, and the next line narrows
			// the duration slider further.
			_sliderCaptureDuration.Enabled = 
				_chkCaptureOnMotion.Enabled = 
				_sliderMinAlertInterval.Enabled = 
				_sliderMotionDetectionSensitivity.Enabled = _chkMotionDetection.Checked && _grabControl.IsMotionDetectionAllowed;
			// This must follow the assignment above, because it reads the capture-on-motion
			// checkbox's Enabled state that was just set.
			_sliderCaptureDuration.Enabled = _chkCaptureOnMotion.Enabled && _chkCaptureOnMotion.Checked;
		}

		private void OnSliderMotionDetectionSensitivity(object sender, System.EventArgs e)
		{
			SetModified(true);
		}

		private void OnSliderMinAlertInterval(object sender, System.EventArgs e)
		{
			SetModified(true);
		}
		/// <summary>
		/// Like the other two Scroll handlers, it exists only to mark the profile as modified and
		/// to refresh the value shown in the label.
		/// </summary>
		private void OnSliderCaptureDuration(object sender, System.EventArgs e)
		{
			SetModified(true);
		}

		private void OnChkCaptureOnMotion(object sender, System.EventArgs e)
		{
			SetModified(true);
			// Unlike OnChkMotionDetection, this ignores the detection checkbox. It relies on this
			// checkbox being disabled whenever detection is off.
			_sliderCaptureDuration.Enabled = _chkCaptureOnMotion.Checked;
		}
	}
}
