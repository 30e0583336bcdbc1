/*
 * Prepares Grabber tests: writes the server's configuration, IP and client-settings files into a
 * fresh temporary folder, and a grabber.xml in the current folder that points at the server's
 * port. It then starts the server and the GrabControl on request. Events raised by the GrabControl
 * are collected into synchronized lists, which WaitFor and WaitForState poll until a condition
 * holds or 15 seconds pass. Registered chains construction, StartServer, StartGrabber, a REGISTER
 * sign-in and the waits between them. Parallel runs are disabled because the fixture redirects
 * Console and writes into the shared current folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using FenviVo.Events;
using FenviVo.Grabber;
using FenviVo.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenviVo.Tests
{
	/// <summary>
	/// A presence-server stand-in in a temporary folder, the Grabber's files in the current folder
	/// (the test runner's, which it keeps), and the GrabControl with what it tells the window.
	/// </summary>
	public class GrabberFixture : IDisposable
	{
		private static int _port = 15400;

		public readonly string ServerDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		public readonly string GrabberDir = Environment.CurrentDirectory;
		public readonly string CaptureDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		/// <summary>
		/// Interlocked.Add returns the new value, so the first fixture gets 15402 and uses 15403 as
		/// its dedicated port; the step of 2 keeps the port pairs of successive fixtures apart.
		/// </summary>
		public readonly int Port = Interlocked.Add(ref _port, 2);
		public FenviVo.PresenceServer.PresenceServer Server;
		public GrabControl Control;
		public readonly ArrayList Events = ArrayList.Synchronized(new ArrayList());
		public readonly ArrayList Connectivity = ArrayList.Synchronized(new ArrayList());
		public readonly StringWriter ServerLog = new StringWriter();

		public GrabberFixture() : this(7)
		{
		}

		public GrabberFixture(int freeServiceDays)
		{
			// the settings of an earlier test save themselves when finalized: let them do it now
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Directory.CreateDirectory(ServerDir);
			// Deleting the profiles file keeps profiles saved by an earlier test from carrying
			// over.
			File.Delete(Path.Combine(GrabberDir, "grabber_profiles.xml"));
			File.WriteAllText(Path.Combine(ServerDir, "presence_server.xml"), string.Format(
				"<presence_server><presence_port>{0}</presence_port><dedicated_port>{1}</dedicated_port><free_service_days>{2}</free_service_days></presence_server>",
				Port, Port + 1, freeServiceDays));
			File.WriteAllText(Path.Combine(ServerDir, "ip.xml"), string.Format(
				"<server><dedicated><ip><address>127.0.0.1</address><port>{0}</port></ip></dedicated></server>", Port + 1));
			File.WriteAllText(Path.Combine(ServerDir, "client_settings.xml"),
				"<client_settings><recharge_url>http://127.0.0.1/recharge</recharge_url></client_settings>");
			File.WriteAllText(Path.Combine(GrabberDir, "grabber.xml"), string.Format(
				"<grab><version>2</version><client_settings_url>http://127.0.0.1:{0}/client_settings.xml?user=</client_settings_url>" +
				"<ip_settings_url>http://127.0.0.1:{0}/ip.xml?user=</ip_settings_url></grab>", Port));
			// Everything written to Console, including the server's output, lands in ServerLog;
			// the writer is synchronized because the timer and server threads may write
			// concurrently.
			Console.SetOut(TextWriter.Synchronized(ServerLog));
		}

		public void StartServer()
		{
			Server = new FenviVo.PresenceServer.PresenceServer(Path.Combine(ServerDir, "presence_server.xml"));
			Server.Start();
		}

		/// <summary>
		/// Starts the Grabber's logic as the window does.
		/// </summary>
		public void StartGrabber()
		{
			// Only Events is cleared, so Last and WaitForState see just the events of this start,
			// while Connectivity keeps accumulating across restarts.
			Events.Clear();
			Control = GrabControl.GetInstance();
			Control.UIReflectionRequired += delegate(object s, UICallbackEventArgs e) { Events.Add(e); };
			Control.ConnectivityChanged += delegate(object s, ConnectivityEventArgs e) { Connectivity.Add(e); };
			Control.Settings.Language = "en";
			Control.Init();
		}

		public void RestartGrabber()
		{
			GrabControl.DestroyInstance();
			StartGrabber();
		}

		public void WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!condition())
			{
				// Failing the assertion ends the test instead of polling forever.
				Assert.True(DateTime.Now < end, "timed out");
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// The data of the latest event of that type, null when there is none.
		/// </summary>
		public object Last(UICallbackEventArgs.eType type)
		{
			object data = null;
			foreach (UICallbackEventArgs e in Events.ToArray())
				if (e.Type == type)
					data = (e.Data == null) ? "" : e.Data;
			return data;
		}

		public void WaitForState(GrabControl.eState state)
		{
			// Both the control's state and the latest STATE_CHANGE data must match; for a state
			// whose byte value is 3, the data must format as "3".
			WaitFor(() => Control.State == state && ((byte)state).ToString().Equals(string.Format("{0}", Last(UICallbackEventArgs.eType.STATE_CHANGE))));
		}

		/// <summary>
		/// Starts the server and the Grabber and registers the user, who is then signed in.
		/// </summary>
		public static GrabberFixture Registered(int freeServiceDays, string login, GrabControl.eState state)
		{
			GrabberFixture f = new GrabberFixture(freeServiceDays);
			f.StartServer();
			f.StartGrabber();
			f.WaitForState(GrabControl.eState.Unspecified);
			f.SignIn(login, "pw", UIEventArgs.eType.REGISTER);
			f.WaitForState(state);
			return f;
		}

		public void SignIn(string login, string password, UIEventArgs.eType how)
		{
			Control.Settings.User.Login = login + "@streaming.example";
			Control.Settings.User.Password = password;
			Control.OnUIEvent(this, new UIEventArgs(how));
		}

		public void Dispose()
		{
			GrabControl.DestroyInstance();
			if (Server != null)
				Server.Stop();
			Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
			// Failures are swallowed; if CaptureDir was never created, its deletion throws only
			// after ServerDir is already gone.
			try
			{
				Directory.Delete(ServerDir, true);
				Directory.Delete(CaptureDir, true);
			}
			catch (Exception) {}
		}
	}
}
