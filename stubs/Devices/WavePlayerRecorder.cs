// Stand-in for the sound card: lists one capture device, records a generated tone, and takes the
// PCM it is given to play without a speaker.
using System;
using System.Threading;

namespace FenviVo.Audio
{
	public delegate void WaveDataEventHandler(object sender, byte[] pcm);

	public class WavePlayerRecorder
	{
		/// <summary>
		/// PhoneFormat: 8000 Hz, 8-bit unsigned, mono.
		/// </summary>
		public enum eConfig { PhoneFormat }

		public const int SAMPLE_RATE = 8000;
		private const int CHUNK_MS = 100;

		private bool _phoneFormat = true;
		private long _playedBytes = 0;
		private Timer _recorder = null;
		private double _phase = 0;

		public event WaveDataEventHandler DataAvailable;

		public WavePlayerRecorder(eConfig config)
		{
		}

		public static string[] CaptureDevices
		{
			get { return new string[] { "Stand-in microphone" }; }
		}

		public void SetPhoneAudioFormat(bool on)
		{
			_phoneFormat = on;
		}

		public void Play(byte[] pcm)
		{
			Interlocked.Add(ref _playedBytes, pcm.Length);
		}

		public void Stop()
		{
			StopRecording();
		}

		/// <summary>
		/// Bytes handed to Play so far.
		/// </summary>
		public long PlayedBytes
		{
			get { return Interlocked.Read(ref _playedBytes); }
		}

		/// <summary>
		/// Raises DataAvailable every 100 ms with a 440 Hz tone.
		/// </summary>
		public void StartRecording(string device)
		{
			StopRecording();
			_recorder = new Timer(delegate(object state)
			{
				byte[] pcm = new byte[SAMPLE_RATE * CHUNK_MS / 1000];
				for (int i = 0; i < pcm.Length; i++, _phase += 2 * Math.PI * 440 / SAMPLE_RATE)
					pcm[i] = (byte)(128 + 60 * Math.Sin(_phase));
				WaveDataEventHandler handler = DataAvailable;
				if (handler != null)
					handler(this, pcm);
			}, null, CHUNK_MS, CHUNK_MS);
		}

		public void StopRecording()
		{
			if (_recorder != null)
				_recorder.Dispose();
			_recorder = null;
		}
	}
}
