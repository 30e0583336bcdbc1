/*
 * Shows one checkbox for checking for updates on startup and writes it back to the main frame's
 * control settings. OnLoad localizes the label and loads the current value. A user click marks
 * both this panel and the parent dialog as modified, and Save writes the value only after such a
 * click. Restore has nothing to undo.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using FenviVo.Generic;
using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber {
	public class CommonSettingsPanel : System.Windows.Forms.UserControl, ISettingsControl, IMultilingualControl {
		private SettingsDlg _parentWnd;
		/// <summary>
		/// Set only by OnCheckForUpdateClick and never cleared, so once the user clicks, every
		/// later Save writes the checkbox value.
		/// </summary>
		private bool _isModified;
		#region Components
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox _chkCheckForUpdate;
		#endregion
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		


		public CommonSettingsPanel(SettingsDlg parentWnd) {
			InitializeComponent();

			_parentWnd = parentWnd;

			_isModified = false;
		}

		public void Restore() {
		}

		public void Save() {
			// An untouched panel leaves the stored setting as it was.
			if(_isModified)
			{
				_parentWnd.MainFrame.Control.Settings.CheckForUpdate = _chkCheckForUpdate.Checked;
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._chkCheckForUpdate = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._chkCheckForUpdate);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(17, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(293, 290);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// _chkCheckForUpdate
			// 
			this._chkCheckForUpdate.Location = new System.Drawing.Point(17, 24);
			this._chkCheckForUpdate.Name = "_chkCheckForUpdate";
			this._chkCheckForUpdate.Size = new System.Drawing.Size(253, 24);
			this._chkCheckForUpdate.TabIndex = 2;
			this._chkCheckForUpdate.Text = "Check for update on startup";
			this._chkCheckForUpdate.Click += new System.EventHandler(this.OnCheckForUpdateClick);

			// 
			// CommonSettingsPanel
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "CommonSettingsPanel";
			this.Size = new System.Drawing.Size(332, 322);
			this.Load += new System.EventHandler(this.OnLoad);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnLoad(object sender, System.EventArgs e) {
			InitRestoreValues();
		
			InitLabels();

			// Setting Checked here does not mark the panel modified, because only the Click
			// handler does that and assigning Checked does not raise Click.
			_chkCheckForUpdate.Checked = _parentWnd.MainFrame.Control.Settings.CheckForUpdate;
		}
		private void InitRestoreValues() {
		}

		private void HandleUIEvent(UIEventArgs e) {
		}

		public void InitLabels() {
			_chkCheckForUpdate.Text = LanguagePack.getInstance().getEntry(_parentWnd.MainFrame.Settings.Language).getEntry("check_for_update");
		}
		private void OnCheckForUpdateClick(object sender, System.EventArgs e) {
			_parentWnd.SetModified();
			_isModified = true;
		}
		public bool IsModifiedDataValid{
			get{
				// A checkbox can hold no invalid value, so the panel always reports valid data.
				return true;
			}
		}
		public bool IsModified{
			get{ 
				return _isModified;
			}
		}
	}
}
