/*
 * Shows an About dialog with a logo, the product name and version, a homepage link and an OK
 * button, all labelled from the shared LanguagePack for the given language. The constructor stores
 * the language and version and reads the product name and title. OnLoad fills the labels and loads
 * the logo. A link click opens the localized home_url.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FenviVo.Common
{
	public class AboutDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox _imageHolder;
		private System.Windows.Forms.Label _lblProduct;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.LinkLabel _lblHomepageLink;
		private System.Windows.Forms.Label _lblProductLabel;

		private string _language = "";
		private string _product = "";

		private Version _version = new Version( 1, 0 );

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AboutDlg( string language, Version version )
		{
			InitializeComponent();

			_language = language;
			_version	= version;
			_product	= LanguagePack.getInstance().getEntry( _language ).getEntry( @"app" );
			// InitializeComponent must run first, or its "About" title would overwrite this
			// localized one.
			Text		= LanguagePack.getInstance().getEntry( _language ).getEntry( @"about" );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AboutDlg));
			this._imageHolder = new System.Windows.Forms.PictureBox();
			this._lblProduct = new System.Windows.Forms.Label();
			this._lblProductLabel = new System.Windows.Forms.Label();
			this._btnOk = new System.Windows.Forms.Button();
			this._lblHomepageLink = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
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
			// _lblProductLabel
			// 
			this._lblProductLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this._lblProductLabel.Location = new System.Drawing.Point(19, 100);
			this._lblProductLabel.Name = "_lblProductLabel";
			this._lblProductLabel.Size = new System.Drawing.Size(191, 16);
			this._lblProductLabel.TabIndex = 4;
			this._lblProductLabel.Text = "Product";
			this._lblProductLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// _btnOk
			// 
			this._btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._btnOk.Location = new System.Drawing.Point(341, 146);
			this._btnOk.Name = "_btnOk";
			this._btnOk.TabIndex = 5;
			this._btnOk.Text = "&OK";
			// 
			// _lblHomepageLink
			// 
			this._lblHomepageLink.BackColor = System.Drawing.SystemColors.Control;
			this._lblHomepageLink.Location = new System.Drawing.Point(238, 100);
			this._lblHomepageLink.Name = "_lblHomepageLink";
			this._lblHomepageLink.Size = new System.Drawing.Size(186, 16);
			this._lblHomepageLink.TabIndex = 6;
			this._lblHomepageLink.TabStop = true;
			this._lblHomepageLink.Text = "homepage.example";
			this._lblHomepageLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._lblHomepageLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnHomePageLinkClick);
			// 
			// AboutDlg
			// 
			this.AcceptButton = this._btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(438, 185);
			this.Controls.Add(this._lblHomepageLink);
			this.Controls.Add(this._btnOk);
			this.Controls.Add(this._lblProductLabel);
			this.Controls.Add(this._lblProduct);
			this.Controls.Add(this._imageHolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion
	
		private void OnLoad( object sender, EventArgs e )
		{
			try
			{
				// For language "de" this tries res\de\logo.png under the working directory, then
				// res\logo.png. If both fail, the image from the resources stays.
				_imageHolder.Image	= System.Drawing.Image.FromFile( Generic.Util.WorkingDir + @"\res\" + _language + @"\logo.png" );
			}
			catch( Exception )
			{
				try
				{
					_imageHolder.Image	= System.Drawing.Image.FromFile( Generic.Util.WorkingDir + @"\res\logo.png" );
				}
				catch( Exception )
				{					
				}
			}

			// Only major and minor are shown, so version 2.3.1 appears as "<product> 2.3".
			_lblProduct.Text			= String.Format( "{0} {1}.{2}", _product, _version.Major, _version.Minor );
			_lblProductLabel.Text		= LanguagePack.getInstance().getEntry( _language ).getEntry( @"product" );
			_lblHomepageLink.Text		= LanguagePack.getInstance().getEntry( _language ).getEntry( @"home_url" );
			_btnOk.Text					= LanguagePack.getInstance().getEntry( _language ).getEntry( @"ok" );
		}

		private void OnHomePageLinkClick( object sender, LinkLabelLinkClickedEventArgs e )
		{
			try
			{
				// If the link cannot be opened, the error is swallowed and the click does nothing.
				System.Diagnostics.Process.Start( LanguagePack.getInstance().getEntry( _language ).getEntry( @"home_url" ) );
			}
			catch( Exception )
			{			
			}
		}
	}
}
