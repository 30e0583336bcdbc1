using System;
using System.Drawing;
using System.IO;
using System.Threading;
using FenviVo.Common;
using FenviVo.Events;
using FenviVo.Grabber;
using Xunit;

namespace FenviVo.Tests
{
	using Grabber = FenviVo.Grabber.Grabber;

	public class CameraTests
	{
		private static GrabberFixture SignedIn()
		{
			return GrabberFixture.Registered(7, "eve", GrabControl.eState.Registered);
		}

		[Fact]
		public void AStartAllowedByTheServerShowsFramesAndAStopIsReported()
		{
			using (GrabberFixture f = SignedIn())
			{
				Grabber g = (Grabber)f.Control.Grabbers[0];
				Image frame = null;
				g.EncoderEventHandler += delegate(object s, FrameEncoderEventArgs e) { frame = e.Data; };
				// True means the request went out, not that it was granted. The camera starts when
				// the server answers, hence the wait; an expired account also gets true.
				Assert.True(f.Control.SendGrabberActivationAllowedRequest(g, eGrabberMode.CAPTURE));
				f.WaitFor(() => g.State == eGrabberState.Running && frame != null);
				// Both sides are compared as the text of the mode's byte value.
				Assert.Equal(((byte)GrabControl.eMode.Broadcasting).ToString(), f.Last(UICallbackEventArgs.eType.MODE_CHANGE).ToString());
				Assert.False(g.IsCaptureActive);

				g.Stop();
				f.Control.DistributeGrabberActivationReport(g, eGrabberMode.CAPTURE, eActivationType.local);
				Assert.Equal(eGrabberState.Idle, g.State);
				// Stopping gives the encoder one more event with no image, which clears frame.
				Assert.Null(frame);
				Assert.Equal(((byte)GrabControl.eMode.Idle).ToString(), f.Last(UICallbackEventArgs.eType.MODE_CHANGE).ToString());
				f.WaitFor(() => f.ServerLog.ToString().Contains("Activation report from eve@streaming.example"));

				// without the server the start cannot be asked for
				f.Server.Stop();
				f.WaitForState(GrabControl.eState.Connecting);
				Assert.False(f.Control.SendGrabberActivationAllowedRequest(g, eGrabberMode.CAPTURE));
			}
		}

		[Fact]
		public void AnExpiredAccountMayNotStartACamera()
		{
			using (GrabberFixture f = GrabberFixture.Registered(0, "fay", GrabControl.eState.AccountExpired))
			{
				// The refusal comes back as a notification built by the server's Permit, and the
				// camera stays Idle.
				Assert.True(f.Control.SendGrabberActivationAllowedRequest((Grabber)f.Control.Grabbers[0], eGrabberMode.CAPTURE));
				f.WaitFor(() => f.Last(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE) != null);
				Assert.StartsWith("Not allowed", ((Notification)f.Last(UICallbackEventArgs.eType.NOTIFICATION_MESSAGE)).Data.ToString());
				Assert.Equal(eGrabberState.Idle, ((Grabber)f.Control.Grabbers[0]).State);
			}
		}

		[Fact]
		public void ProfilesAreKeptAcrossStartsAndTheStatusIsReported()
		{
			using (GrabberFixture f = SignedIn())
			{
				GrabberProfile p = ((Grabber)f.Control.Grabbers[1]).Profile;
				p.Alias = "Garage";
				p.Public = true;
				p.AudioOn = true;
				p.AudioDevice = (string)f.Control.CaptureAudioDevices[0];
				p.CaptureDir = f.CaptureDir;
				p.MotionSettings.MinMotionDetectionInterval = 30;
				Assert.True(f.Control.SaveConfiguration());
				f.Control.DistributeGrabberStatus((Grabber)f.Control.Grabbers[1]);
				f.WaitFor(() => f.ServerLog.ToString().Contains("Status report from eve@streaming.example"));
				// The status report carries the profile text, in which alias and public appear.
				Assert.Contains("alias Garage, public True", f.ServerLog.ToString());

				f.RestartGrabber();
				f.WaitForState(GrabControl.eState.Registered);
				GrabberProfile kept = ((Grabber)f.Control.Grabbers[1]).Profile;
				Assert.Equal(p.ToString(), kept.ToString());
				Assert.Equal(30, kept.MotionSettings.MinMotionDetectionInterval);
				Assert.Equal("Stand-in camera 1", ((Grabber)f.Control.Grabbers[0]).Profile.Alias);
			}
		}

		[Fact]
		public void ARunningCameraRecordsPicturesAndSound()
		{
			using (GrabberFixture f = SignedIn())
			{
				Grabber g = (Grabber)f.Control.Grabbers[0];
				g.Profile.SaveCapture = true;
				g.Profile.AudioOn = true;
				g.Profile.CaptureDir = Path.Combine(f.CaptureDir, "archive");
				f.Control.SendGrabberActivationAllowedRequest(g, eGrabberMode.CAPTURE);
				f.WaitFor(() => g.IsCaptureActive);
				Thread.Sleep(1500);
				g.Stop();
				Assert.False(g.IsCaptureActive);

				// Capture files are named after the camera, then an underscore, with the .lsm
				// extension. [0] fails the test if none was written.
				string file = Directory.GetFiles(g.Profile.CaptureDir, "Stand-in camera 1_*.lsm")[0];
				CaptureFileReader reader = CaptureFileReaderFactory.GetInstance(file);
				Assert.True(reader.Start(file));
				int video = 0, sound = 0;
				for (Frame frame = reader.ReadNext(); frame != null; frame = reader.ReadNext())
				{
					if (frame.Codec == eFrameFormat.jpeg && Util(frame) != null) video++;
					if (frame.Codec == eFrameFormat.MuLaw) sound++;
				}
				reader.Stop();
				Assert.InRange(video, 5, 30);
				Assert.InRange(sound, 5, 30);
			}
		}

		/// <summary>
		/// In this class the name Util means this method, so the library class is written in full.
		/// </summary>
		private static Image Util(Frame frame)
		{
			return FenviVo.Generic.Util.ByteArray2Image(frame.Data);
		}

		[Fact]
		public void MotionIsMarkedReportedOnceAnIntervalAndStartsACapture()
		{
			using (GrabberFixture f = SignedIn())
			{
				Grabber g = (Grabber)f.Control.Grabbers[0];
				g.Profile.MotionSettings.NotifyOnMotion = true;
				g.Profile.MotionSettings.MotionDetectionSensitivity = 5;
				g.Profile.MotionSettings.ActivateCaptureOnMotionDetection = true;
				g.Profile.SaveCapture = true;
				g.Profile.CaptureDir = Path.Combine(f.CaptureDir, "motion");
				int red = 0;
				// Counts red pixels, sampling every fourth pixel both ways. A 320 x 240 frame
				// gives 80 x 60 = 4800 samples.
				g.EncoderEventHandler += delegate(object s, FrameEncoderEventArgs e)
				{
					Bitmap bmp = e.Data as Bitmap;
					for (int x = 0; bmp != null && x < bmp.Width; x += 4)
						for (int y = 0; y < bmp.Height; y += 4)
							if (bmp.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
								red++;
				};
				f.Control.SendGrabberActivationAllowedRequest(g, eGrabberMode.CAPTURE);
				f.WaitFor(() => g.LastMotionTime > DateTime.Now.AddSeconds(-2) && g.IsCaptureActive);
				Thread.Sleep(1000);
				g.Stop();
				// a capture started by motion does not keep the mode broadcasting
				Assert.Equal(((byte)GrabControl.eMode.Idle).ToString(), f.Last(UICallbackEventArgs.eType.MODE_CHANGE).ToString());
				Assert.True(red > 0);
				// One file: the motion during the run started a single capture.
				Assert.Single(Directory.GetFiles(g.Profile.CaptureDir));
				string log = f.ServerLog.ToString();
				// Equal first and last index, together with the check below, means exactly one
				// motion report in the run.
				Assert.Equal(log.IndexOf("Motion report from eve"), log.LastIndexOf("Motion report from eve"));
				Assert.NotEqual(-1, log.IndexOf("Motion report from eve"));

				// the least sensitive setting takes the moving disc for no motion
				g.Profile.MotionSettings.MotionDetectionSensitivity = 100;
				DateTime last = g.LastMotionTime;
				f.Control.SendGrabberActivationAllowedRequest(g, eGrabberMode.CAPTURE);
				f.WaitFor(() => g.State == eGrabberState.Running);
				Thread.Sleep(1000);
				g.Stop();
				Assert.Equal(last, g.LastMotionTime);
			}
		}
	}
}
