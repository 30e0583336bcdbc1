using System.IO;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Net;
using Xunit;

namespace FenviVo.Tests
{
	public class AccountTests
	{
		[Fact]
		public void FirstStartRetriesUntilTheServerIsUpThenAsksToRegister()
		{
			using (GrabberFixture f = new GrabberFixture())
			{
				f.StartGrabber();
				f.WaitForState(GrabControl.eState.Connecting);
				// A second after reaching Connecting with no server it is still Connecting, so it
				// keeps trying instead of giving up.
				System.Threading.Thread.Sleep(1000);
				Assert.Equal(GrabControl.eState.Connecting, f.Control.State);

				f.StartServer();
				f.WaitForState(GrabControl.eState.Unspecified);
				Assert.Equal("welcome", f.Last(UICallbackEventArgs.eType.INFO_MESSAGE_ID));
			}
		}

		[Fact]
		public void RegisteringSignsInAndATakenLoginIsRefused()
		{
			using (GrabberFixture f = GrabberFixture.Registered(7, "ann", GrabControl.eState.Registered))
			{
				// The stored login is the full one, while the refusal below names it undecorated,
				// as the server's Register writes it.
				Assert.Contains("login=\"ann@streaming.example\"", File.ReadAllText(Path.Combine(f.ServerDir, "users.xml")));
				// two stand-in cameras and the capture card
				Assert.Equal(3, f.Control.Grabbers.Count);

				f.Control.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.SIGN_OUT));
				f.WaitForState(GrabControl.eState.Unspecified);
				f.SignIn("ann", "other", UIEventArgs.eType.REGISTER);
				f.WaitFor(() => f.Last(UICallbackEventArgs.eType.REGISTRATION_REQUEST) != null);
				Assert.Equal("The user name ann is taken", f.Last(UICallbackEventArgs.eType.INFO_MESSAGE));
				Assert.Equal("The user name ann is taken", ((Notification)f.Last(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE)).Data);
				Assert.Equal(GrabControl.eState.Unspecified, f.Control.State);
			}
		}

		[Fact]
		public void AWrongPasswordIsRefusedAndARightOneIsKeptForTheNextStart()
		{
			using (GrabberFixture f = GrabberFixture.Registered(7, "bob", GrabControl.eState.Registered))
			{
				f.Control.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.SIGN_OUT));
				f.WaitForState(GrabControl.eState.Unspecified);

				f.SignIn("bob", "wrong", UIEventArgs.eType.LOGIN);
				f.WaitFor(() => f.Last(UICallbackEventArgs.eType.REGISTRATION_REQUEST) != null);
				Assert.Equal("Wrong user name or password", ((Notification)f.Last(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE)).Data);

				f.SignIn("bob", "pw", UIEventArgs.eType.LOGIN);
				f.WaitForState(GrabControl.eState.Registered);
				// the password is kept, encoded, and the next start signs in by itself
				Assert.Contains("<psw>cHc=</psw>", File.ReadAllText(Path.Combine(f.GrabberDir, "grabber.xml")));
				f.RestartGrabber();
				f.WaitForState(GrabControl.eState.Registered);
				// This line appears only if the restarted grabber signed in with no input from the
				// test.
				Assert.Contains("signed in bob@streaming.example", f.ServerLog.ToString());

				// after signing out the next start asks again
				f.Control.OnUIEvent(this, new UIEventArgs(UIEventArgs.eType.SIGN_OUT));
				f.WaitForState(GrabControl.eState.Unspecified);
				f.RestartGrabber();
				f.WaitForState(GrabControl.eState.Unspecified);
			}
		}

		[Fact]
		public void AnAccountPastItsFreeDaysIsExpiredAndAMarkedOneDisabled()
		{
			using (GrabberFixture f = GrabberFixture.Registered(0, "cid", GrabControl.eState.AccountExpired))
			{
				Assert.False(f.Control.IsMotionDetectionAllowed);

				// The server reads users.xml only when it is built, so the file is edited while it
				// is stopped and a new server is started. Status checks disabled before expiry, so
				// the account now comes out disabled although it is also expired.
				f.Server.Stop();
				string users = Path.Combine(f.ServerDir, "users.xml");
				File.WriteAllText(users, File.ReadAllText(users).Replace("disabled=\"False\"", "disabled=\"True\""));
				f.StartServer();
				f.WaitForState(GrabControl.eState.AccountDisabled);
			}
		}

		[Fact]
		public void ConnectivityFollowsThePingsAndADroppedConnectionIsMadeAgain()
		{
			using (GrabberFixture f = GrabberFixture.Registered(7, "dan", GrabControl.eState.Registered))
			{
				f.WaitFor(() => f.Connectivity.Count > 0);
				Assert.Equal(ConnectivityEventArgs.eLevel.lHigh, ((ConnectivityEventArgs)f.Connectivity[0]).Level);

				// After the server stops, the last level reported is lNone. Starting it again
				// brings back Registered with no action from the test.
				f.Server.Stop();
				f.WaitForState(GrabControl.eState.Connecting);
				Assert.Equal(ConnectivityEventArgs.eLevel.lNone, ((ConnectivityEventArgs)f.Connectivity[f.Connectivity.Count - 1]).Level);
				f.StartServer();
				f.WaitForState(GrabControl.eState.Registered);
			}
		}
	}
}
