using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FenviVo.Grabber;
using Xunit;

namespace FenviVo.Tests
{
	public class WindowTests
	{
		private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// Reads a private instance field by name. A renamed field makes GetField return null, and
		/// this then throws.
		/// </summary>
		private static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, PRIVATE).GetValue(o);
		}

		private static void Call(object o, string method)
		{
			// Runs a private handler as if the control raised it, with the object itself as sender
			// and empty event args.
			o.GetType().GetMethod(method, PRIVATE).Invoke(o, new object[] { o, EventArgs.Empty });
		}

		/// <summary>
		/// The window and the popup it leaves behind (the program ends with it). One window is
		/// made in the test process: under Mono a second one, after the other tests, may fail to
		/// set its menu.
		/// </summary>
		private static void Close(MainFrame frame)
		{
			Get<Form>(frame, "_notifier").Dispose();
			frame.Dispose();
		}

		/// <summary>
		/// Work posted to the window thread runs only while messages are pumped. Gives up after 15
		/// s.
		/// </summary>
		private static void Pump(Func<bool> until)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!until())
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		[Fact]
		public void TheFirstStartAsksForTheLanguageAndThePreferencesAreAppliedAndKept()
		{
			using (GrabberFixture f = new GrabberFixture())
			{
				f.StartServer();
				// Without grabber_ui.xml the start counts as the first, which opens the settings
				// dialog to choose the language.
				File.Delete(Path.Combine(f.GrabberDir, "grabber_ui.xml"));
				MainFrame frame = new MainFrame();
				bool asked = false;
				// Show returns only after the dialog is answered, since asked is checked right
				// after it. So the dialog is found and confirmed from timer ticks, which run on
				// the window thread meanwhile.
				Timer timer = new Timer();
				timer.Interval = 200;
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms)
					{
						if (form is SettingsDlg && form.Visible)
						{
							timer.Stop();
							asked = true;
							CheckedListBox list = Get<CheckedListBox>(Get<ArrayList>(form, "_settingsControls")[0], "_chkLanguages");
							for (int i = 0; i < list.Items.Count; i++)
								if (list.Items[i].ToString() == "Tiếng Việt")
								{
									list.SetItemChecked(i, true);
									list.SelectedIndex = i;
								}
							Call(form, "OnBtnOK");
							return;
						}
					}
				};
				timer.Start();
				frame.Show();

				Assert.True(asked);
				Assert.Equal("vi", frame.Settings.Language);
				Assert.Contains("<lang>vi</lang>", File.ReadAllText(Path.Combine(f.GrabberDir, "grabber_ui.xml")));
				Assert.Equal("&Tệp", Get<MenuItem>(frame, "_menuItemFile").Text);
				Pump(() => Get<object>(frame, "_registrationPanel") != null);
				Assert.Equal("Người dùng đã có", Get<GroupBox>(Get<object>(frame, "_registrationPanel"), "_groupBoxLogin").Text);

				// colours and the update check are applied and kept; cancel keeps nothing
				GrabberStateItem row = new GrabberStateItem(eGrabberState.Idle, "", frame.Settings);

				SettingsDlg dlg = new SettingsDlg(frame);
				dlg.Show();
				ArrayList pages = Get<ArrayList>(dlg, "_settingsControls");
				Get<Label>(pages[1], "_lblIdle").BackColor = Color.Red;
				pages[1].GetType().GetField("_isModified", PRIVATE).SetValue(pages[1], true);
				Get<CheckBox>(pages[2], "_chkCheckForUpdate").Checked = false;
				Call(pages[2], "OnCheckForUpdateClick");
				Call(dlg, "OnBtnApply");

				Assert.Equal(Color.Red.ToArgb(), row.BackColor.ToArgb());
				// Colours are stored as red;green;blue, so Color.Red is 255;0;0.
				Assert.Contains("<idle>255;0;0</idle>", File.ReadAllText(Path.Combine(f.GrabberDir, "grabber_ui.xml")));
				Assert.Contains("<check_for_update>False</check_for_update>", File.ReadAllText(Path.Combine(f.GrabberDir, "grabber.xml")));
				dlg.Dispose();

				dlg = new SettingsDlg(frame);
				dlg.Show();
				pages = Get<ArrayList>(dlg, "_settingsControls");
				Get<Label>(pages[1], "_lblIdle").BackColor = Color.Blue;
				Get<CheckBox>(pages[2], "_chkCheckForUpdate").Checked = true;
				Call(pages[2], "OnCheckForUpdateClick");
				// Cancel keeps the red from the first dialog and leaves the update check off.
				Call(dlg, "OnBtnCancel");
				Assert.Equal(Color.Red.ToArgb(), frame.Settings.ColorIdle.ToArgb());
				Assert.False(frame.Control.Settings.CheckForUpdate);
				dlg.Dispose();

				// the sign-in field shows the stored login, which signs in as it is
				frame.Control.Settings.User.Login = "hal@streaming.example";
				RegistrationPanel reg = Get<RegistrationPanel>(frame, "_registrationPanel");
				reg.InitAuthInfo();
				Call(reg, "OnBtnLogin");
				Assert.Equal("hal@streaming.example", frame.Control.Settings.User.Login);
				Close(frame);
			}
		}

		[Fact]
		public void AStartGrantedByTheServerReachesTheCameraPanelOnTheWindowsThread()
		{
			using (GrabberFixture f = GrabberFixture.Registered(7, "gus", GrabControl.eState.Registered))
			{
				MainFrame frame = new MainFrame();
				FenviVo.Grabber.Grabber g = (FenviVo.Grabber.Grabber)f.Control.Grabbers[0];
				GrabberPanel panel = new GrabberPanel(frame, f.Control, g);
				panel.CreateControl();
				ListView log = Get<ListView>(panel, "_listViewStateLog");
				Call(panel, "OnBtnStart");
				f.WaitFor(() => g.State == eGrabberState.Running);

				// the server's answer came on the network thread: the panel waits for its own
				Assert.Equal(1, log.Items.Count);
				Pump(() => log.Items.Count == 4);
				Assert.False(Get<Control>(panel, "_btnStart").Enabled);
				Call(panel, "OnBtnStop");
				Assert.True(Get<Control>(panel, "_btnStart").Enabled);

				// the profile cannot be edited while the camera is on its way
				GrabberProfileDlg profile = new GrabberProfileDlg(f.Control, g);
				profile.OnGrabberStateEvent(g, new GrabberStateEventArgs(g.Profile.Mode, eGrabberState.Starting));
				Assert.False(Get<Control>(profile, "_txtAlias").Enabled);
				profile.OnGrabberStateEvent(g, new GrabberStateEventArgs(g.Profile.Mode, eGrabberState.Idle));
				Assert.True(Get<Control>(profile, "_chkMotionDetection").Enabled);
				profile.Dispose();
				panel.Dispose();
				Close(frame);
			}
		}
	}
}
