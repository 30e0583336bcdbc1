/*
 * A settings page that lists the available languages in a checked list box, sorted with
 * LanguageComparer, with the current language pre-checked. Selection changes uncheck every other
 * item, so at most the selected one stays checked. They also flag both this panel and the parent
 * dialog as modified. Save acts only after such a change. It writes the first checked language id
 * into both the main frame settings and the control settings when that id differs from the current
 * one. Restore does nothing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	public class LanguageSettingsPanel : System.Windows.Forms.UserControl, ISettingsControl, IMultilingualControl
	{
		/// <summary>
		/// Gives access to the main frame's settings and to SetModified on the dialog.
		/// </summary>
		private SettingsDlg _parentWnd;	
		/// <summary>
		/// Set by the selection and click handlers; Save does nothing while it is false.
		/// </summary>
		private bool _isModified;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckedListBox _chkLanguages;
		private System.ComponentModel.Container components = null;

		public LanguageSettingsPanel(SettingsDlg parentWnd)
		{
			InitializeComponent();

			_parentWnd = parentWnd;

			_isModified = false;
			
			ArrayList langs = LanguagePack.getInstance().getLanguages();
			langs.Sort (new LanguageComparer());

			foreach (Language lang in langs)
			{
				// The second argument checks only the item whose id equals the current language.
				_chkLanguages.Items.Add (lang, _parentWnd.MainFrame.Settings.Language.Equals(lang.getId()));
			}

			// With zero or one language there is no choice to make, so the list is disabled.
			if (langs.Count <= 1)
			{
				_chkLanguages.Enabled = false;
			}
		}

		public void Restore()
		{
		}

		public void Save()
		{
			if (_isModified)
			{
				// If the user unchecked every item, the language is left as it was.
				if (_chkLanguages.CheckedItems.Count > 0)
				{
					if (!_parentWnd.MainFrame.Settings.Language.Equals(((Language)_chkLanguages.CheckedItems[0]).getId()))
					{
						_parentWnd.MainFrame.Settings.Language = ((Language)_chkLanguages.CheckedItems[0]).getId();
						// Both settings objects get the same id so they stay in agreement.
						_parentWnd.MainFrame.Control.Settings.Language = ((Language)_chkLanguages.CheckedItems[0]).getId();
					}
				}				
			}
		}		

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this._chkLanguages = new System.Windows.Forms.CheckedListBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this._chkLanguages);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(17, 13);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(293, 290);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// _chkLanguages
			// 
			this._chkLanguages.CheckOnClick = true;
			this._chkLanguages.Location = new System.Drawing.Point(11, 18);
			this._chkLanguages.Name = "_chkLanguages";
			this._chkLanguages.Size = new System.Drawing.Size(270, 259);
			this._chkLanguages.TabIndex = 0;
			this._chkLanguages.ThreeDCheckBoxes = true;
			this._chkLanguages.SelectedIndexChanged += new System.EventHandler(this.OnSelectedOndexChanged);
			// 
			// LanguageSettingsPanel
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "LanguageSettingsPanel";
			this.Size = new System.Drawing.Size(332, 322);
			this.Load += new System.EventHandler(this.OnLoad);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region EventHandling

		private void OnLoad(object sender, System.EventArgs e)
		{
			InitRestoreValues ();
			InitLabels ();
		}		

		private void InitRestoreValues ()
		{
		}

		private void HandleUIEvent(UIEventArgs e)
		{
		}		

		public void InitLabels ()
		{
		}

		private void OnCheckForUpdateClick(object sender, System.EventArgs e)
		{
			_parentWnd.SetModified ();
			_isModified = true;
		}

		private void OnSelectedOndexChanged(object sender, System.EventArgs e)
		{
			_parentWnd.SetModified ();
			_isModified = true;

			// The checked indices are copied first because SetItemChecked changes that collection
			// during the loop. With items 0 and 2 checked and item 2 selected, index 0 is
			// unchecked and only 2 remains.
			foreach (int checkedIndex in new ArrayList(_chkLanguages.CheckedIndices))
			{
				if (_chkLanguages.SelectedIndex != checkedIndex)
				{
					_chkLanguages.SetItemChecked (checkedIndex, false);
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// No check is needed, because any checked item is a listed language.
		/// </summary>
		public bool IsModifiedDataValid
		{
			get
			{
				return true;
			}
		}

		public bool IsModified
		{
			get
			{
				return _isModified;
			}
		}

		#endregion
	}
}
