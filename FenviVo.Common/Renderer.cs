using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// Summary description for Renderer.
	/// </summary>
	public class Renderer : System.Windows.Forms.UserControl
	{
		private Image						_img = null;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private Bitmap						_backBuffer = null;

		public Renderer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// With UserPaint and AllPaintingInWmPaint set, all drawing goes through OnPaint.
			base.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (_backBuffer != null) _backBuffer.Dispose();
				if (components != null) components.Dispose();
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
			// 
			// Renderer
			// 
			this.Name = "Renderer";
			this.Size = new System.Drawing.Size(352, 288);
		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			// The back buffer is created at the control size and made anew when the size changes.
			if (_backBuffer == null || _backBuffer.Size != this.Size)
			{
				if (_backBuffer != null) _backBuffer.Dispose();
				_backBuffer = new Bitmap(this.Width, this.Height);
			}
			
			System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(_backBuffer);
			
			// clear
			gr.FillRectangle(Brushes.Black, 0, 0, this.Width, this.Height);
			if (_img != null)
			{
				// The image is centred: a 320x240 image in a 352x288 control is drawn at (16,24).
				// A larger image gets negative offsets and is cropped equally on both sides.
				gr.DrawImage(_img, (this.Width - _img.Width) / 2, (this.Height - _img.Height) / 2);
				// The width and height are reduced by 1 so the one-pixel frame lies on the image's
				// edge pixels.
				gr.DrawRectangle(SystemPens.ControlDarkDark, (this.Width - _img.Width) / 2, (this.Height - _img.Height) / 2, _img.Width - 1, _img.Height - 1); 
			}

			gr.Dispose();

			e.Graphics.DrawImageUnscaled(_backBuffer, 0, 0);
		}

		/// <summary>
		/// The background is not erased, because OnPaint already covers the whole area.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// prevent flickering
		}
		/// <summary>
		/// The image is kept by reference, so the caller must keep it alive while it is shown.
		/// </summary>
		public void SetImage(Image img)
		{
			_img = img;
			Invalidate();
		}
	}
}
