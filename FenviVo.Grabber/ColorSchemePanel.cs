/*
 * Shows eight colour swatches for broadcaster states, each beside a localized caption, and lets
 * the user change a swatch by double-clicking it and picking a colour. The Load handler fills the
 * swatches from the parent dialog's MainFrame settings. The double-click handler records an
 * accepted colour both locally and in the parent dialog. Save later copies the swatches back into
 * those settings, but only after such a change. The parent dialog is the single shared source for
 * settings, language and the modified state, so it must exist before the constructor runs.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using FenviVo.Net;
using FenviVo.Generic;
using FenviVo.Common;
using System.Xml.Serialization;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Settings page for broadcaster state colours. Each state's colour is held as the BackColor of
	/// its swatch label until Save copies it into MainFrame.Settings.
	/// </summary>
	public class ColorSchemePanel : UserControl, ISettingsControl, IMultilingualControl
	{
        /// <summary>
        /// Read for settings and language by the constructor, Load, Save and the double-click
        /// handler. A null parent makes the constructor throw inside InitLabels.
        /// </summary>
        private SettingsDlg _parentWnd = null;
		/// <summary>
		/// Set only by OnLabelDoubleClick and read by Save, so it alone decides whether Save writes
		/// anything.
		/// </summary>
		private bool _isModified = false;
        /// <summary>
        /// Labels without the Label suffix are swatches whose BackColor is the edited value. The
        /// ones from _lblErrorLabel on hold only caption text.
        /// </summary>
        private System.Windows.Forms.Label _lblError;
        private System.Windows.Forms.Label _lblPaused;
        private System.Windows.Forms.Label _lblPausing;
        private System.Windows.Forms.Label _lblStopping;
        private System.Windows.Forms.Label _lblRunning;
        private System.Windows.Forms.Label _lblStarting;
        private System.Windows.Forms.Label _lblPreprocess;
        private System.Windows.Forms.Label _lblIdle;
        private System.Windows.Forms.Label _lblErrorLabel;
        private System.Windows.Forms.Label _lblPausedLabel;
        private System.Windows.Forms.Label _lblPausingLabel;
        private System.Windows.Forms.Label _lblStoppingLabel;
        private System.Windows.Forms.Label _lblRunningLabel;
        private System.Windows.Forms.Label _lblStartingLabel;
        private System.Windows.Forms.Label _lblPreprocessLabel;
        private System.Windows.Forms.Label _lblIdleLabel;
        private System.Windows.Forms.GroupBox _groupBoxStatus;
        //Required designer variable.
		private System.ComponentModel.Container components = null;

		public ColorSchemePanel(SettingsDlg parentWnd)
		{
			InitializeComponent();
			_parentWnd = parentWnd;
			_isModified = false;
            // Needs _parentWnd assigned first, because the language comes from its MainFrame
            // settings.
            InitLabels();
        }


        public void Restore()
		{
		}

		/// <summary>
		/// Writes nothing unless a colour was accepted on this page. Once one was, all eight
		/// swatches are written back, so the unchanged ones are stored with their loaded values.
		/// </summary>
		public void Save()
		{
            if (_isModified)
            {
                _parentWnd.MainFrame.Settings.ColorError = _lblError.BackColor;
                _parentWnd.MainFrame.Settings.ColorPaused = _lblPaused.BackColor;
                _parentWnd.MainFrame.Settings.ColorPausing = _lblPausing.BackColor;
                _parentWnd.MainFrame.Settings.ColorStopping = _lblStopping.BackColor;
                _parentWnd.MainFrame.Settings.ColorRunning = _lblRunning.BackColor;
                _parentWnd.MainFrame.Settings.ColorStarting = _lblStarting.BackColor;
                _parentWnd.MainFrame.Settings.ColorPreprosess = _lblPreprocess.BackColor;
                _parentWnd.MainFrame.Settings.ColorIdle = _lblIdle.BackColor;
            }
		}
        
        #region Component Designer generated code

		/// <summary>
		/// components is never assigned here, so the null check skips it and base.Dispose handles
		/// the child controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Every swatch sits at x=168, one pixel below its caption at x=20, with rows 30 pixels
		/// apart from y=30 to y=240. No Size is set on the swatches, so they keep the default Label
		/// size. The English caption texts set here are replaced by InitLabels.
		/// </summary>
		private void InitializeComponent()
		{
            this._groupBoxStatus = new System.Windows.Forms.GroupBox();
            this._lblError = new System.Windows.Forms.Label();
            this._lblErrorLabel = new System.Windows.Forms.Label();
            this._lblPaused = new System.Windows.Forms.Label();
            this._lblPausedLabel = new System.Windows.Forms.Label();
            this._lblPausing = new System.Windows.Forms.Label();
            this._lblPausingLabel = new System.Windows.Forms.Label();
            this._lblStopping = new System.Windows.Forms.Label();
            this._lblStoppingLabel = new System.Windows.Forms.Label();
            this._lblRunning = new System.Windows.Forms.Label();
            this._lblRunningLabel = new System.Windows.Forms.Label();
            this._lblStarting = new System.Windows.Forms.Label();
            this._lblStartingLabel = new System.Windows.Forms.Label();
            this._lblPreprocess = new System.Windows.Forms.Label();
            this._lblPreprocessLabel = new System.Windows.Forms.Label();
            this._lblIdle = new System.Windows.Forms.Label();
            this._lblIdleLabel = new System.Windows.Forms.Label();
            this._groupBoxStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // _groupBoxStatus
            // 
            this._groupBoxStatus.Controls.Add(this._lblError);
            this._groupBoxStatus.Controls.Add(this._lblErrorLabel);
            this._groupBoxStatus.Controls.Add(this._lblPaused);
            this._groupBoxStatus.Controls.Add(this._lblPausedLabel);
            this._groupBoxStatus.Controls.Add(this._lblPausing);
            this._groupBoxStatus.Controls.Add(this._lblPausingLabel);
            this._groupBoxStatus.Controls.Add(this._lblStopping);
            this._groupBoxStatus.Controls.Add(this._lblStoppingLabel);
            this._groupBoxStatus.Controls.Add(this._lblRunning);
            this._groupBoxStatus.Controls.Add(this._lblRunningLabel);
            this._groupBoxStatus.Controls.Add(this._lblStarting);
            this._groupBoxStatus.Controls.Add(this._lblStartingLabel);
            this._groupBoxStatus.Controls.Add(this._lblPreprocess);
            this._groupBoxStatus.Controls.Add(this._lblPreprocessLabel);
            this._groupBoxStatus.Controls.Add(this._lblIdle);
            this._groupBoxStatus.Controls.Add(this._lblIdleLabel);
            this._groupBoxStatus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._groupBoxStatus.Location = new System.Drawing.Point(17, 13);
            this._groupBoxStatus.Name = "_groupBoxStatus";
            this._groupBoxStatus.Size = new System.Drawing.Size(293, 290);
            this._groupBoxStatus.TabIndex = 3;
            this._groupBoxStatus.TabStop = false;
            this._groupBoxStatus.Text = "Broadcaster States";
            // 
            // _lblError
            // 
            this._lblError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblError.Location = new System.Drawing.Point(168, 241);
            this._lblError.Name = "_lblError";
            this._lblError.TabIndex = 14;
            this._lblError.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblErrorLabel
            // 
            this._lblErrorLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblErrorLabel.Location = new System.Drawing.Point(20, 240);
            this._lblErrorLabel.Name = "_lblErrorLabel";
            this._lblErrorLabel.Size = new System.Drawing.Size(139, 23);
            this._lblErrorLabel.TabIndex = 15;
            this._lblErrorLabel.Text = "Error";
            this._lblErrorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblPaused
            // 
            this._lblPaused.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblPaused.Location = new System.Drawing.Point(168, 211);
            this._lblPaused.Name = "_lblPaused";
            this._lblPaused.TabIndex = 12;
            this._lblPaused.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblPausedLabel
            // 
            this._lblPausedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblPausedLabel.Location = new System.Drawing.Point(20, 210);
            this._lblPausedLabel.Name = "_lblPausedLabel";
            this._lblPausedLabel.Size = new System.Drawing.Size(139, 23);
            this._lblPausedLabel.TabIndex = 13;
            this._lblPausedLabel.Text = "Paused";
            this._lblPausedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblPausing
            // 
            this._lblPausing.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblPausing.Location = new System.Drawing.Point(168, 181);
            this._lblPausing.Name = "_lblPausing";
            this._lblPausing.TabIndex = 10;
            this._lblPausing.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblPausingLabel
            // 
            this._lblPausingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblPausingLabel.Location = new System.Drawing.Point(20, 180);
            this._lblPausingLabel.Name = "_lblPausingLabel";
            this._lblPausingLabel.Size = new System.Drawing.Size(139, 23);
            this._lblPausingLabel.TabIndex = 11;
            this._lblPausingLabel.Text = "Pausing";
            this._lblPausingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblStopping
            // 
            this._lblStopping.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblStopping.Location = new System.Drawing.Point(168, 151);
            this._lblStopping.Name = "_lblStopping";
            this._lblStopping.TabIndex = 8;
            this._lblStopping.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblStoppingLabel
            // 
            this._lblStoppingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblStoppingLabel.Location = new System.Drawing.Point(20, 150);
            this._lblStoppingLabel.Name = "_lblStoppingLabel";
            this._lblStoppingLabel.Size = new System.Drawing.Size(139, 23);
            this._lblStoppingLabel.TabIndex = 9;
            this._lblStoppingLabel.Text = "Stopping";
            this._lblStoppingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblRunning
            // 
            this._lblRunning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblRunning.Location = new System.Drawing.Point(168, 121);
            this._lblRunning.Name = "_lblRunning";
            this._lblRunning.TabIndex = 6;
            this._lblRunning.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblRunningLabel
            // 
            this._lblRunningLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblRunningLabel.Location = new System.Drawing.Point(20, 120);
            this._lblRunningLabel.Name = "_lblRunningLabel";
            this._lblRunningLabel.Size = new System.Drawing.Size(139, 23);
            this._lblRunningLabel.TabIndex = 7;
            this._lblRunningLabel.Text = "Running";
            this._lblRunningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblStarting
            // 
            this._lblStarting.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblStarting.Location = new System.Drawing.Point(168, 91);
            this._lblStarting.Name = "_lblStarting";
            this._lblStarting.TabIndex = 4;
            this._lblStarting.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblStartingLabel
            // 
            this._lblStartingLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblStartingLabel.Location = new System.Drawing.Point(20, 90);
            this._lblStartingLabel.Name = "_lblStartingLabel";
            this._lblStartingLabel.Size = new System.Drawing.Size(139, 23);
            this._lblStartingLabel.TabIndex = 5;
            this._lblStartingLabel.Text = "Starting";
            this._lblStartingLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblPreprocess
            // 
            this._lblPreprocess.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblPreprocess.Location = new System.Drawing.Point(168, 61);
            this._lblPreprocess.Name = "_lblPreprocess";
            this._lblPreprocess.TabIndex = 2;
            this._lblPreprocess.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblPreprocessLabel
            // 
            this._lblPreprocessLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblPreprocessLabel.Location = new System.Drawing.Point(20, 60);
            this._lblPreprocessLabel.Name = "_lblPreprocessLabel";
            this._lblPreprocessLabel.Size = new System.Drawing.Size(139, 23);
            this._lblPreprocessLabel.TabIndex = 3;
            this._lblPreprocessLabel.Text = "Preprocess";
            this._lblPreprocessLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblIdle
            // 
            this._lblIdle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblIdle.Location = new System.Drawing.Point(168, 31);
            this._lblIdle.Name = "_lblIdle";
            this._lblIdle.TabIndex = 0;
            this._lblIdle.DoubleClick += new System.EventHandler(this.OnLabelDoubleClick);
            // 
            // _lblIdleLabel
            // 
            this._lblIdleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblIdleLabel.Location = new System.Drawing.Point(20, 30);
            this._lblIdleLabel.Name = "_lblIdleLabel";
            this._lblIdleLabel.Size = new System.Drawing.Size(139, 23);
            this._lblIdleLabel.TabIndex = 1;
            this._lblIdleLabel.Text = "Idle";
            this._lblIdleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ColorSchemePanel
            // 
            this.Controls.Add(this._groupBoxStatus);
            this.Name = "ColorSchemePanel";
            this.Size = new System.Drawing.Size(332, 322);
            this.Load += new System.EventHandler(this.OnLoad);
            this._groupBoxStatus.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Captions are applied again here so they match the language in settings when the page
		/// loads, even if it changed after construction.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			InitRestoreValues();
            InitLabels();
            // Swatches start from the stored settings. _isModified stays false here, so loading
            // alone never makes Save write.
            _lblError.BackColor = _parentWnd.MainFrame.Settings.ColorError;
            _lblPaused.BackColor= _parentWnd.MainFrame.Settings.ColorPaused;
            _lblPausing.BackColor= _parentWnd.MainFrame.Settings.ColorPausing;
            _lblStopping.BackColor = _parentWnd.MainFrame.Settings.ColorStopping;
            _lblRunning.BackColor = _parentWnd.MainFrame.Settings.ColorRunning;
            _lblStarting.BackColor = _parentWnd.MainFrame.Settings.ColorStarting;
            _lblPreprocess.BackColor = _parentWnd.MainFrame.Settings.ColorPreprosess;
            _lblIdle.BackColor = _parentWnd.MainFrame.Settings.ColorIdle;
        }

		private void InitRestoreValues()
		{
		}

		private void HandleUIEvent(UIEventArgs e)
		{
		}

        /// <summary>
        /// Each caption and the group title come from the current language's LanguagePack entry by
        /// a fixed key. The lookup chain is repeated for each of the nine texts, so a new state
        /// needs both a key and a line here.
        /// </summary>
        public void InitLabels()
        {
            _lblErrorLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("error");
            _lblPausedLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("paused");
            _lblPausingLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("pausing");
            _lblStoppingLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("stopping");
            _lblRunningLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("running");
            _lblStartingLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("starting");
            _lblPreprocessLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("preprocess");
            _lblIdleLabel.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("idle");
            _groupBoxStatus.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("broadcaster_states");
        }

		/// <summary>
		/// Always true, because any colour returned by ColorDialog is accepted.
		/// </summary>
		public bool IsModifiedDataValid
		{
			get
			{
                return true;
			}
		}

        /// <summary>
        /// One handler serves all eight swatches, so only Label senders may be wired to it. The
        /// dialog opens on the swatch's current colour. Cancelling leaves the swatch and both
        /// modified flags untouched.
        /// </summary>
        private void OnLabelDoubleClick(object sender, System.EventArgs e)
        {
            Label senderLabel = (Label)sender;
            ColorDialog colorDlg = new ColorDialog();
            // Opens the dialog with its custom colour section already expanded.
            colorDlg.FullOpen = true;
            // Because the dialog starts on the current colour, pressing OK without changing it
            // still marks the page and the parent dialog modified. Save will then write all eight
            // colours.
            colorDlg.Color = senderLabel.BackColor;
            if (DialogResult.OK == colorDlg.ShowDialog())
            {
                senderLabel.BackColor = colorDlg.Color;
                // Tells the settings dialog that this page has pending changes.
                _parentWnd.SetModified();
                _isModified = true;
             }
        }

        /// <summary>
        /// Becomes true after the first accepted colour, and this class never sets it back to
        /// false.
        /// </summary>
        public bool IsModified
        {
            // SettingsDlg can poll this, and it stays true across repeated Save calls.
            get { return _isModified; }
        }
    }
}
