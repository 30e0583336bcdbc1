/*
 * Paints a Windows Forms button entirely in OnPaint and repaints it when the image or the enabled
 * state changes, because both decide what is drawn. ImageScaler passes a square bound to
 * Util.Scale.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using FenviVo.Generic;

namespace FenviVo.Common
{
	/// <summary>
	/// A button painted with a vertical gradient, its image on the left (DisabledImage while
	/// disabled) and its text.
	/// </summary>
	public class GradientButton : Button
	{
		private Color _color = Color.Empty;
		private Image _disabledImage = null;

		public GradientButton(string text) : this(text, Color.Empty)
		{
		}

		public GradientButton(string text, Color color)
		{
			Text = text;
			_color = color;
		}

		public Image DisabledImage
		{
			get { return _disabledImage; }
			set { _disabledImage = value; Invalidate(); }
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rect = ClientRectangle;
			// Color.Empty, from the one-argument constructor, falls back to
			// SystemColors.ControlDark, and the gradient runs from white at the top.
			Color color = _color.IsEmpty ? SystemColors.ControlDark : _color;
			using (LinearGradientBrush brush = new LinearGradientBrush(rect, Color.White, color, LinearGradientMode.Vertical))
				e.Graphics.FillRectangle(brush, rect);
			// Width - 1 and Height - 1 keep the right and bottom border lines inside the client
			// area.
			e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, rect.Width - 1, rect.Height - 1);

			Image img = (!Enabled && _disabledImage != null) ? _disabledImage : Image;
			int textLeft = 0;
			if (img != null)
			{
				// For a 100-pixel button with a 16-pixel image: with no text the image is centred
				// at x = 42; with text it sits at x = 4, and the text is centred in the 80 pixels
				// from 20 onward.
				int x = Util.IsStringEmpty(Text) ? (rect.Width - img.Width) / 2 : 4;
				e.Graphics.DrawImage(img, x, (rect.Height - img.Height) / 2, img.Width, img.Height);
				textLeft = x + img.Width;
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(textLeft, 0, rect.Width - textLeft, rect.Height),
				Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}

	public class ImageScaler
	{
		/// <summary>
		/// Fits the image into a size x size square, keeping its proportions.
		/// </summary>
		public static Image ScaleImage(Image img, int size)
		{
			return Util.Scale(img, size, size);
		}
	}
}
