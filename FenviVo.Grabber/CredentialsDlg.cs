using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Asks for a login and a password.
	/// </summary>
	public class CredentialsDlg : Form
	{
		private TextBox _txtLogin = new TextBox();
		private TextBox _txtPassword = new TextBox();

		public CredentialsDlg()
		{
			Button btnOk = new Button();
			Button btnCancel = new Button();
			_txtLogin.Location = new Point(10, 10);
			_txtLogin.Size = new Size(220, 20);
			_txtPassword.Location = new Point(10, 40);
			_txtPassword.Size = new Size(220, 20);
			// Typed characters show as '*'.
			_txtPassword.PasswordChar = '*';
			btnOk.Text = "&OK";
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new Point(74, 72);
			btnCancel.Text = "&Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(155, 72);
			Controls.AddRange(new Control[] { _txtLogin, _txtPassword, btnOk, btnCancel });
			// Enter acts as OK and Escape as Cancel. Each button's DialogResult closes the form
			// when it is shown with ShowDialog.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ClientSize = new Size(240, 105);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			// The form is centred on its parent only when it is shown with an owner.
			StartPosition = FormStartPosition.CenterParent;
		}

		public string Login
		{
			get { return _txtLogin.Text; }
			set { _txtLogin.Text = value; }
		}

		public string Password
		{
			get { return _txtPassword.Text; }
			set { _txtPassword.Text = value; }
		}
	}
}
