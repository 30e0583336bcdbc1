/*
 * Shows a fixed-size modal About dialog with a logo, the product name and version, the signed-in
 * user, a homepage link and an OK button. The constructor builds the controls and then localizes
 * the caption. Load fills every label from the language pack in the owning window's current
 * language. It also reads the version and login through that window's Control, so that property
 * must already be set when the dialog opens.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;
using FenviVo.Common;
using FenviVo.Net;
using FenviVo.Generic;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Modal About box. Its title and text come from the language pack for the current language, so
	/// the designer defaults are only placeholders.
	/// </summary>
	public class AboutDlg : Form
	{
		/// <summary>
		/// Owning main window. It supplies the UI language and, through Control, the application
		/// version and the stored login.
		/// </summary>
		private MainFrame _mainFrame;
		private PictureBox _imageHolder;
		private Label _lblUser;
		private Label _lblProduct;
        private System.Windows.Forms.Button _btnOk;
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.LinkLabel _lblHomepageLink;
        private System.Windows.Forms.Label _lblUserLabel;
        private System.Windows.Forms.Label _lblProductLabel;

		/// <summary>
		/// mainFrame must not be null, because its Settings are read here and again in OnLoad.
		/// </summary>
		public AboutDlg(MainFrame mainFrame)
		{
			InitializeComponent();
			_mainFrame = mainFrame;
			// This must follow InitializeComponent, which would otherwise reset the title to
			// "About".
			this.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("about");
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


		/// <summary>
		/// Designer layout. The logo docks to the top at 81 pixels high, OK is the accept button
		/// and closes with DialogResult.OK, and clicks on the link label go to OnHomePageLinkClick.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutDlg));
            this._lblUser = new System.Windows.Forms.Label();
            this._imageHolder = new System.Windows.Forms.PictureBox();
            this._lblProduct = new System.Windows.Forms.Label();
            this._lblUserLabel = new System.Windows.Forms.Label();
            this._lblProductLabel = new System.Windows.Forms.Label();
            this._btnOk = new System.Windows.Forms.Button();
            this._lblHomepageLink = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // _lblUser
            // 
            this._lblUser.Location = new System.Drawing.Point(19, 159);
            this._lblUser.Name = "_lblUser";
            this._lblUser.Size = new System.Drawing.Size(389, 16);
            this._lblUser.TabIndex = 0;
            this._lblUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _imageHolder
            // 
            this._imageHolder.BackColor = System.Drawing.Color.Transparent;
            this._imageHolder.Dock = System.Windows.Forms.DockStyle.Top;
            this._imageHolder.Image = ((System.Drawing.Image)(resources.GetObject("_imageHolder.Image")));
            this._imageHolder.Location = new System.Drawing.Point(0, 0);
            this._imageHolder.Name = "_imageHolder";
            this._imageHolder.Size = new System.Drawing.Size(438, 81);
            this._imageHolder.TabIndex = 1;
            this._imageHolder.TabStop = false;
            // 
            // _lblProduct
            // 
            this._lblProduct.Location = new System.Drawing.Point(19, 116);
            this._lblProduct.Name = "_lblProduct";
            this._lblProduct.Size = new System.Drawing.Size(394, 16);
            this._lblProduct.TabIndex = 2;
            this._lblProduct.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblUserLabel
            // 
            this._lblUserLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblUserLabel.Location = new System.Drawing.Point(19, 142);
            this._lblUserLabel.Name = "_lblUserLabel";
            this._lblUserLabel.Size = new System.Drawing.Size(151, 16);
            this._lblUserLabel.TabIndex = 3;
            this._lblUserLabel.Text = "User";
            this._lblUserLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblProductLabel
            // 
            this._lblProductLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._lblProductLabel.Location = new System.Drawing.Point(19, 100);
            this._lblProductLabel.Name = "_lblProductLabel";
            this._lblProductLabel.Size = new System.Drawing.Size(155, 16);
            this._lblProductLabel.TabIndex = 4;
            this._lblProductLabel.Text = "Product";
            this._lblProductLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _btnOk
            // 
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnOk.Location = new System.Drawing.Point(341, 193);
            this._btnOk.Name = "_btnOk";
            this._btnOk.TabIndex = 5;
            this._btnOk.Text = "&OK";
            // 
            // _lblHomepageLink
            // 
            this._lblHomepageLink.BackColor = System.Drawing.SystemColors.Control;
            this._lblHomepageLink.Location = new System.Drawing.Point(231, 100);
            this._lblHomepageLink.Name = "_lblHomepageLink";
            this._lblHomepageLink.Size = new System.Drawing.Size(193, 16);
            this._lblHomepageLink.TabIndex = 6;
            this._lblHomepageLink.TabStop = true;
            this._lblHomepageLink.Text = "www.broadcaster.example";
            this._lblHomepageLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._lblHomepageLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHomePageLinkClick);
            // 
            // AboutDlg
            // 
            this.AcceptButton = this._btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(438, 233);
            this.Controls.Add(this._lblHomepageLink);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._lblProductLabel);
            this.Controls.Add(this._lblUserLabel);
            this.Controls.Add(this._lblProduct);
            this.Controls.Add(this._imageHolder);
            this.Controls.Add(this._lblUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);

		}


		/// <summary>
		/// Runs after the constructor. Each label below replaces its designer placeholder, and
		/// _lblUser and _lblProduct have no designer text at all until this point.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			try
			{
				// Tries the per-language logo, then the shared one. If both fail, the image
				// embedded in the resources stays.
				_imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\" + _mainFrame.Settings.Language + "\\logo.png");
			}
			catch(Exception)
			{
				try
				{
					_imageHolder.Image = Image.FromFile(Util.WorkingDir + "\\res\\logo.png");					
				}
				catch(Exception)
				{
				}
			}
			// Shows only Major.Minor: version 3.2.1 displays as "<app> 3.2".
			_lblProduct.Text = String.Format("{0} {1}.{2}", LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("app"), _mainFrame.Control.Version.Major, _mainFrame.Control.Version.Minor);
			// Only logins ending in "@streaming.example" are shown, undecorated. Any other login
			// shows "Unknown".
			_lblUser.Text =  _mainFrame.Control.Settings.User.Login.EndsWith("@streaming.example")? Util.UndecorateLogin(_mainFrame.Control.Settings.User.Login) : "Unknown";
            // Each caption is looked up at load time in the window's current language. Because a
            // new dialog is built each time it opens, a language changed in preferences shows on
            // the next opening.
            _lblProductLabel.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("product");
            _lblUserLabel.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("user");
            _lblHomepageLink.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("home_url");
            _btnOk.Text = LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("ok");
		}

        private void OnHomePageLinkClick(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Opens the same localized "home_url" that the link displays. A failed launch is
                // ignored, so the click just does nothing.
                Process.Start(LanguagePack.getInstance().getEntry(_mainFrame.Settings.Language).getEntry("home_url"));
            }
            catch (Exception)
            {
            }
        }
    }
}
