/*
 * Shows each settings page as a tab and coordinates the OK, Cancel and Apply buttons across all of
 * them. AddTab puts every page into two parallel lists, one used for the save, restore and
 * validate calls and one for relabeling. Pages report edits by calling SetModified, which sets the
 * dialog-wide flag and enables Apply. OK and Apply first check every modified page for valid data.
 * If all pass, they save the modified pages and then persist both the main frame's settings and
 * its Control's settings. Cancel restores every page when something changed. All three handlers
 * hide the form rather than dispose it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class SettingsDlg : System.Windows.Forms.Form, IMultilingualControl
	{
		/// <summary>
		/// Supplies the current language for label lookups and the two settings objects that OK and
		/// Apply persist. Pages reach it through the MainFrame property.
		/// </summary>
		MainFrame _mainFrame;

		private System.Windows.Forms.TabControl _tabControl;
		private System.Windows.Forms.TabPage _tabPageUserDetails;
		private System.Windows.Forms.Button _btnApply;
		private System.Windows.Forms.Button _btnCancel;
		private System.Windows.Forms.Button _btnOK;

		/// <summary>
		/// Set by SetModified and cleared only by Apply. OK checks it before saving and Cancel
		/// checks it before restoring, so after an Apply, Cancel keeps the applied values.
		/// </summary>
		private bool _isModified;
		/// <summary>
		/// Both lists receive the same control in AddTab. The foreach loops cast each entry, so
		/// every page must implement both ISettingsControl and IMultilingualControl or the loops
		/// throw InvalidCastException.
		/// </summary>
		private ArrayList _settingsControls;
		private ArrayList _multilingualControls;

		private System.ComponentModel.Container components = null;

		public SettingsDlg(MainFrame mainFrame)
		{
			InitializeComponent();
			_mainFrame = mainFrame;
			_isModified = false;
			_settingsControls = new ArrayList();
			_multilingualControls = new ArrayList();

			// Apply stays disabled until some page calls SetModified.
			_btnApply.Enabled = false;

			// Tabs appear in call order. Each tab label is looked up by key in the language pack
			// entry for the current language.
			AddTab(LanguagePack.getInstance().getEntry(mainFrame.Settings.Language).getEntry("language"), new LanguageSettingsPanel(this));
			AddTab(LanguagePack.getInstance().getEntry(mainFrame.Settings.Language).getEntry("color_scheme"), new ColorSchemePanel(this));
			AddTab(LanguagePack.getInstance().getEntry(mainFrame.Settings.Language).getEntry("common"), new CommonSettingsPanel(this));
			// Runs after the pages are added, so they are in _multilingualControls and get their
			// labels too.
			InitLabels();
		}

		private void AddTab(string tabLabel, Control control)
		{
			TabPage page = new TabPage(tabLabel);
			_tabControl.Controls.Add(page);
			control.Dock = DockStyle.Fill;
			page.Controls.Add(control);
			_settingsControls.Add(control);
			_multilingualControls.Add(control);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this._tabControl = new System.Windows.Forms.TabControl();
			this._tabPageUserDetails = new System.Windows.Forms.TabPage();
			this._btnApply = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// _tabControl
			// 
			this._tabControl.Location = new System.Drawing.Point(6, 5);
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.Size = new System.Drawing.Size(335, 350);
			this._tabControl.TabIndex = 0;
			// 
			// _tabPageUserDetails
			// 
			this._tabPageUserDetails.Location = new System.Drawing.Point(4, 22);
			this._tabPageUserDetails.Name = "_tabPageUserDetails";
			this._tabPageUserDetails.Size = new System.Drawing.Size(562, 261);
			this._tabPageUserDetails.TabIndex = 0;
			this._tabPageUserDetails.Text = "User Details";
			// 
			// _btnApply
			// 
			this._btnApply.Enabled = false;
			this._btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnApply.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnApply.Location = new System.Drawing.Point(265, 366);
			this._btnApply.Name = "_btnApply";
			this._btnApply.TabIndex = 3;
			this._btnApply.Text = "Apply";
			this._btnApply.Click += new System.EventHandler(this.OnBtnApply);
			// 
			// _btnCancel
			// 
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnCancel.Location = new System.Drawing.Point(182, 366);
			this._btnCancel.Name = "_btnCancel";
			this._btnCancel.TabIndex = 2;
			this._btnCancel.Text = "Cancel";
			this._btnCancel.Click += new System.EventHandler(this.OnBtnCancel);
			// 
			// _btnOK
			// 
			this._btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._btnOK.Location = new System.Drawing.Point(99, 366);
			this._btnOK.Name = "_btnOK";
			this._btnOK.TabIndex = 1;
			this._btnOK.Text = "OK";
			this._btnOK.Click += new System.EventHandler(this.OnBtnOK);
			// 
			// SettingsDlg
			// 
			this.AcceptButton = this._btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(349, 399);
			this.Controls.Add(this._btnOK);
			this.Controls.Add(this._btnCancel);
			this.Controls.Add(this._btnApply);
			this.Controls.Add(this._tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Preferences";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);
		}

		private void OnBtnOK(object sender, System.EventArgs e)
		{
			foreach(ISettingsControl settingsControl in this._settingsControls)
			{
				// A single modified page with invalid data stops the whole OK before anything is
				// saved or the form is hidden.
				if(settingsControl.IsModified && false == settingsControl.IsModifiedDataValid)
				{
					return;
				}
			}
			// Persisting is skipped when nothing changed since the last Apply.
			if(_isModified)
			{
				foreach(ISettingsControl settingsControl in this._settingsControls)
				{
					if(settingsControl.IsModified)
					{
						settingsControl.Save();
					}
				}
				_mainFrame.Settings.Save();
				_mainFrame.Control.Settings.Save();
			}
			this.Hide();
		}

		private void OnBtnCancel(object sender, System.EventArgs e)
		{
			Cancel();
		}

		/// <summary>
		/// Calls Restore on every page, not only the modified ones, so each page can fall back to
		/// its stored values.
		/// </summary>
		private void Cancel()
		{
			if(_isModified)
			{
				//restore actual and don't save
				foreach(ISettingsControl settingsControl in this._settingsControls)
				{
					settingsControl.Restore();
				}
			}		
			this.Hide();
		}

		private void OnBtnApply(object sender, System.EventArgs e)
		{
			foreach(ISettingsControl settingsControl in this._settingsControls)
			{
				if(settingsControl.IsModified && false == settingsControl.IsModifiedDataValid)
				{
					return;
				}
			}

			// Clears the dialog-wide flag and disables Apply before saving, so a following Cancel
			// will not restore pages.
			this._btnApply.Enabled = _isModified = false;

			foreach(ISettingsControl settingsControl in this._settingsControls)
			{
				if(settingsControl.IsModified)
				{
					settingsControl.Save();
				}
			}
			_mainFrame.Settings.Save();
			_mainFrame.Control.Settings.Save();
		}

		private void OnLoad(object sender, System.EventArgs e)
		{
		}

		public void SetModified()
		{
			// Pages call this on any edit, and it may run repeatedly.
			_isModified = _btnApply.Enabled = true;
		}

		public MainFrame MainFrame
		{
			get
			{
				return _mainFrame;
			}
		}

		/// <summary>
		/// Relabels the three buttons and then asks each page to relabel itself. This lets a
		/// language change take effect without rebuilding the dialog.
		/// </summary>
		public void InitLabels()
		{
			_btnOK.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("ok");
			_btnCancel.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("cancel");
			_btnApply.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("apply");

			foreach(IMultilingualControl multilingualControl in this._multilingualControls)
			{
				multilingualControl.InitLabels();
			}
		}
	}
}
