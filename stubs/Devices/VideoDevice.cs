// Stand-in for the cameras: lists a fixed number of devices (FENVIVO_CAMERAS, 2 when unset) and
// draws frames with a moving disc and the time at a steady rate.
using System;
using System.Drawing;
using System.Threading;

namespace FenviVo.Video
{
	public delegate void VideoFrameEventHandler(object sender, Bitmap frame);

	public class VideoDevice
	{
		public const int WIDTH = 320;
		public const int HEIGHT = 240;

		private int _index;
		private Timer _timer = null;
		private int _tick = 0;

		public event VideoFrameEventHandler FrameReady;

		private VideoDevice(int index)
		{
			_index = index;
		}

		public static VideoDevice[] List()
		{
			int count;
			if (!int.TryParse(Environment.GetEnvironmentVariable("FENVIVO_CAMERAS"), out count))
				count = 2;
			VideoDevice[] devices = new VideoDevice[count];
			for (int i = 0; i < count; i++)
				devices[i] = new VideoDevice(i);
			return devices;
		}

		public Guid Guid
		{
			get { return new Guid(_index + 1, 0x5e, 0xca, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 }); }
		}

		public string Name
		{
			get { return string.Format("Stand-in camera {0}", _index + 1); }
		}

		public void Start(int frameRate)
		{
			Stop();
			_timer = new Timer(OnTick, null, 0, 1000 / frameRate);
		}

		public void Stop()
		{
			if (_timer != null)
				_timer.Dispose();
			_timer = null;
		}

		private void OnTick(object state)
		{
			Bitmap bmp = new Bitmap(WIDTH, HEIGHT);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.DarkSlateGray);
				int x = (_tick * 8) % (WIDTH + 60) - 60;
				g.FillEllipse(Brushes.Orange, x, HEIGHT / 2 - 30, 60, 60);
				g.DrawString(DateTime.Now.ToString("HH:mm:ss") + " " + Name, SystemFonts.DefaultFont, Brushes.White, 5, HEIGHT - 20);
			}
			_tick++;
			VideoFrameEventHandler handler = FrameReady;
			if (handler != null)
				handler(this, bmp);
		}
	}
}
