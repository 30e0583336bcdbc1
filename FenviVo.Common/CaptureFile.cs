using System;
using System.Collections;
using System.IO;
using System.Text;

namespace FenviVo.Common
{
	public enum eFrameFormat : byte
	{
		jpeg		= 0,
		jpeg2000	= 1,
		png			= 2,
		MuLaw		= 3
	}

	public class Frame
	{
		private eFrameFormat _codec;
		private byte[] _data;

		public Frame(eFrameFormat codec, byte[] data)
		{
			_codec = codec;
			_data = data;
		}

		public eFrameFormat Codec
		{
			get { return _codec; }
		}

		public byte[] Data
		{
			get { return _data; }
		}
	}

	/// <summary>
	/// The .lsm capture file: the magic "LSM", a version byte, the frame rate (int) and the
	/// creation time (UTC ticks), then frames, each its codec byte, its length (int) and its data.
	/// </summary>
	public class CaptureFile
	{
		public static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("LSM");
		public const byte VERSION = 1;
		public const int HEADER_LENGTH = 3 + 1 + 4 + 8;
	}

	public class CaptureFileWriter
	{
		private BinaryWriter _writer;

		public CaptureFileWriter(string file, int frameRate)
		{
			_writer = new BinaryWriter(File.Create(file));
			_writer.Write(CaptureFile.MAGIC);
			_writer.Write(CaptureFile.VERSION);
			_writer.Write(frameRate);
			_writer.Write(DateTime.UtcNow.Ticks);
		}

		public void Write(eFrameFormat codec, byte[] data)
		{
			lock (this)
			{
				_writer.Write((byte)codec);
				_writer.Write(data.Length);
				_writer.Write(data);
			}
		}

		public void Close()
		{
			lock (this)
			{
				_writer.Close();
			}
		}
	}

	public class CaptureFileReaderFactory
	{
		/// <summary>
		/// Null for a file that cannot be read: missing, wrong magic or a newer version.
		/// </summary>
		public static CaptureFileReader GetInstance(string file)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
				{
					byte[] magic = reader.ReadBytes(CaptureFile.MAGIC.Length);
					if (Encoding.ASCII.GetString(magic) != Encoding.ASCII.GetString(CaptureFile.MAGIC) || reader.ReadByte() > CaptureFile.VERSION)
						return null;
				}
				return new CaptureFileReader();
			}
			catch (Exception)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Reads a capture file. Start indexes the frames, so CurrentFrame, the index of the frame
	/// ReadNext gives, can be set anywhere and ReadPrev reads backwards.
	/// </summary>
	public class CaptureFileReader
	{
		private FileStream _stream = null;
		private int _frameRate = 1;
		private DateTime _creationTime;
		private ArrayList _offsets = new ArrayList();
		private ArrayList _audioBefore = new ArrayList();
		private ulong _current = 0;

		/// <summary>
		/// False when the file has no whole frame.
		/// </summary>
		public bool Start(string file)
		{
			try
			{
				_stream = File.OpenRead(file);
				BinaryReader reader = new BinaryReader(_stream);
				reader.ReadBytes(CaptureFile.MAGIC.Length + 1);
				_frameRate = Math.Max(1, reader.ReadInt32());
				_creationTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);

				int audio = 0;
				long pos = CaptureFile.HEADER_LENGTH;
				while (pos + 5 <= _stream.Length)
				{
					_stream.Position = pos;
					eFrameFormat codec = (eFrameFormat)reader.ReadByte();
					int length = reader.ReadInt32();
					if (length < 0 || pos + 5 + length > _stream.Length)
						break;
					_offsets.Add(pos);
					_audioBefore.Add(audio);
					if (codec == eFrameFormat.MuLaw)
						audio++;
					pos += 5 + length;
				}
				_audioBefore.Add(audio);
				if (_offsets.Count > 0)
					return true;
			}
			catch (Exception) {}
			Stop();
			return false;
		}

		public void Stop()
		{
			lock (this)
			{
				if (_stream != null)
					_stream.Close();
				_stream = null;
			}
		}

		private Frame Read(ulong index)
		{
			lock (this)
			{
				if (_stream == null || index >= FramesCount)
					return null;
				_stream.Position = (long)_offsets[(int)index];
				BinaryReader reader = new BinaryReader(_stream);
				eFrameFormat codec = (eFrameFormat)reader.ReadByte();
				return new Frame(codec, reader.ReadBytes(reader.ReadInt32()));
			}
		}

		/// <summary>
		/// The frame at CurrentFrame, then moves on; null at the end.
		/// </summary>
		public Frame ReadNext()
		{
			Frame frame = Read(_current);
			if (frame != null)
				_current++;
			return frame;
		}

		/// <summary>
		/// Moves back and gives the frame there; null at the start.
		/// </summary>
		public Frame ReadPrev()
		{
			if (_current == 0 || _current > FramesCount)
				return null;
			_current--;
			return Read(_current);
		}

		public ulong FramesCount
		{
			get { return (ulong)_offsets.Count; }
		}

		public int FrameRate
		{
			get { return _frameRate; }
		}

		/// <summary>
		/// A position past the end is taken as the end.
		/// </summary>
		public ulong CurrentFrame
		{
			get { return _current; }
			set { _current = Math.Min(value, FramesCount); }
		}

		/// <summary>
		/// Audio frames before CurrentFrame.
		/// </summary>
		public ulong ReadAudioFrames
		{
			get { return (ulong)(int)_audioBefore[(int)_current]; }
		}

		/// <summary>
		/// The length of the video: its frames at the frame rate.
		/// </summary>
		public TimeSpan Duration
		{
			get { return TimeSpan.FromSeconds((double)(FramesCount - (ulong)(int)_audioBefore[_offsets.Count]) / _frameRate); }
		}

		/// <summary>
		/// When the recording began, in UTC.
		/// </summary>
		public DateTime CreationTime
		{
			get { return _creationTime; }
		}
	}
}
