/*
 * Plays recorded capture files in a window: the constructor builds the picture area, transport
 * buttons, position slider, language menu and status bar, then starts the file given on the
 * command line. Play opens a reader for the file and starts a worker thread that loops over
 * frames, choosing read direction and skip from the shared state, showing picture frames and
 * sending mu-law audio frames to the wave player while playing, and sleeping to keep the frame
 * rate. Buttons, slider and menus change that state through SetState, which runs on the window's
 * thread and wakes a sleeping worker. Stop releases the reader and waits for the worker to end, so
 * it runs before another file is opened.
 */
using System;
using System.Drawing;

using System.Collections;
using System.ComponentModel;

using System.Windows.Forms;
using System.Threading;

using FenviVo.Generic;
using FenviVo.Common;
using FenviVo.Audio;

namespace FenviVo.Viewer
{
	/// <summary>
	/// Main frame of the viewer.
	/// </summary>
	public class MainFrame : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu	mainMenu1			= null;
		private System.Windows.Forms.MenuItem	_menuItemFile		= null;
		private System.Windows.Forms.MenuItem	_menuItemOpen		= null;
		private System.Windows.Forms.MenuItem	_menuItemAbout		= null;
		private System.Windows.Forms.MenuItem	menuItem2			= null;
		private System.Windows.Forms.MenuItem	_menuItemExit		= null;
		private System.Windows.Forms.MenuItem	_menuItemHelp		= null;
		private System.Windows.Forms.MenuItem   _menuItemLanguage	= null;
		private System.Windows.Forms.MenuItem	_menuItemPref		= null;

		//----------

		private int				_forwardRewindCoef	= NORMAL_FORWARD_REWIND_COEF; 
		/// <summary>
		/// Speed factor for fast-forward and rewind, used both to size the frame skip and to
		/// shorten the wait between frames; pressing the same button again toggles between these
		/// two values.
		/// </summary>
		private const int		NORMAL_FORWARD_REWIND_COEF	= 128;
		private const int		HIGH_FORWARD_REWIND_COEF	= 256;

		/// <summary>
		/// An empty path means there is nothing to play, and Play then does nothing.
		/// </summary>
		private string					_file				= "";
		/// <summary>
		/// Set by Play and cleared by Stop while the reader thread keeps using it; once it is null,
		/// SetImage returns false and the thread's loop ends.
		/// </summary>
		private CaptureFileReader		_reader				= null;
		private Renderer				_renderer			= null;

		private WavePlayerRecorder		_player				= new WavePlayerRecorder(WavePlayerRecorder.eConfig.PhoneFormat);

		private GradientButton			_btnPlay			= null;

		private GradientButton	        _btnStop			= null;

		private GradientButton			_btnPause			= null;

		private GradientButton			_btnForward			= null;
		private GradientButton			_btnRewind			= null;

		/// <summary>
		/// Written on the window's thread by SetState and read by the reader thread on each pass to
		/// pick direction, skip and wait.
		/// </summary>
		private eState					_state				= eState.stopped;

		/// <summary>
		/// The thread running ReaderThreadproc; ResumeRunner interrupts it and Stop joins it.
		/// </summary>
		private Thread					_runner				= null;

		// --------

		private StatusBar				_statusBar					= null;
		private StatusBarPanel			_statusBarPanelMsg			= null;
		private StatusBarPanel			_statusBarPanelCurrent		= null;
		private StatusBarPanel			_statusBarPanelDuration		= null;
		private StatusBarPanel			_statusBarPanelDate			= null;
		private StatusBarPanel			_statusBarPanelForwardRewindCoef		= null;

		// --------

		private TrackBar				_slider						= null;

		// --------

		private PopupNotifier			_notifier					= null;

		private Settings				_settings					= null;

		private System.ComponentModel.Container components		= null;


		public MainFrame(string file)
		{
			_settings = new Settings("");

			// Languages pack
			LanguagePack.getInstance().deserialize(Util.WorkingDir + @"\res\lang.xml");

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Timed notifier
			_notifier = new PopupNotifier();

			_renderer = new Renderer();
			_renderer.Location = new Point(8, 8);
			// Key events of the picture area go to the same handlers as the form's own.
			_renderer.KeyDown  +=  new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			_renderer.KeyUp    +=  new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
			_renderer.KeyPress +=  new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPressed);

			Controls.Add(_renderer);



			_player.SetPhoneAudioFormat(false);

			// Controlers

			int x = _renderer.Location.X;
			// The button row begins 8 pixels below the picture area; each button is 64 wide with 8
			// pixels between them, in the order rewind, pause, play, stop, forward.
			int y = _renderer.Location.Y + _renderer.Height+8;

			int xx = x;
			int yy = y;

			// Rewind
			_btnRewind = new GradientButton("",Color.Empty);
			// The height is twice the button's default height.
			_btnRewind.Size     = new Size(64, _btnRewind.Height*2);
			_btnRewind.Click   += new EventHandler(this.OnBtnRewind);
			_btnRewind.Location = new Point(xx, yy);

			Controls.Add(_btnRewind);

			xx = xx + _btnRewind.Width + 8;

			// Pause
			_btnPause = new GradientButton("",Color.Empty);
			_btnPause.Size     = new Size(64, _btnPause.Height*2);
			_btnPause.Click   += new EventHandler(this.OnBtnPause);
			_btnPause.Location = new Point(xx, yy);

			Controls.Add(_btnPause);

			xx = xx + _btnPause.Width + 8;

			// Play
			_btnPlay = new GradientButton("",Color.Empty);
			_btnPlay.Size     = new Size(64, _btnPlay.Height*2);
			_btnPlay.Click   += new EventHandler(this.OnBtnPlay);
			_btnPlay.Location = new Point(xx, yy);

			Controls.Add(_btnPlay);

			xx = xx + _btnPlay.Width + 8;

			// Stop
			_btnStop = new GradientButton("",Color.Empty);
			_btnStop.Size     = new Size(64, _btnStop.Height*2);
			_btnStop.Click   += new EventHandler(this.OnBtnStop);
			_btnStop.Location = new Point(xx, yy);

			Controls.Add(_btnStop);

			xx = xx + _btnStop.Width + 8;

			// Forward
			_btnForward = new GradientButton("",Color.Empty);
			_btnForward.Size     = new Size(64, _btnForward.Height*2);
			_btnForward.Click   += new EventHandler(this.OnBtnForward);
			_btnForward.Location = new Point(xx, yy);

			Controls.Add(_btnForward);

			xx = xx + _btnForward.Width + 8;

			int btnSize = 48;

			// Play
			try
			{
				// Each image loads in its own try, so a missing or unreadable file leaves only
				// that button without that picture; all images are scaled with size 48.
				_btnPlay.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\play.png"), btnSize);
			}
			catch (Exception) {}
			try
			{
				_btnPlay.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\play_dis.png"), btnSize);
			}
			catch (Exception) {}

			// Stop
			try
			{
				_btnStop.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\stop.png"), btnSize);
			}
			catch (Exception) {}
			try
			{
				_btnStop.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\stop_dis.png"), btnSize);
			}
			catch (Exception) {}

			// Pause
			try
			{
				_btnPause.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\pause.png"), btnSize);
			}
			catch (Exception) {}
			try
			{
				_btnPause.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\pause_dis.png"), btnSize);
			}
			catch (Exception) {}

			// Forward
			try
			{
				_btnForward.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\fw.png"), btnSize);
			}
			catch (Exception) {}
			try
			{
				_btnForward.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\fw_dis.png"), btnSize);
			}
			catch (Exception) {}

			// Rewind
			try
			{
				_btnRewind.Image = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\rev.png"), btnSize);
			}
			catch (Exception) {}
			try
			{
				_btnRewind.DisabledImage = ImageScaler.ScaleImage(Image.FromFile(Util.WorkingDir + @"\res\rev_dis.png"), btnSize);
			}
			catch (Exception) {}

			InitLabels();

			ArrayList languages = LanguagePack.getInstance().getLanguages();

			// Sorted with LanguageComparer so the menu order matches the lookup by item index in
			// OnMenuItemLanguage.
			languages.Sort(new LanguageComparer());

			foreach(Language obj in languages)
			{
				MenuItem oMenuItem = new MenuItem(obj.getLabel());
				// Only the item whose id equals the saved language starts checked.
				oMenuItem.Checked = _settings.Language.Equals(obj.getId());

				oMenuItem.Click += new EventHandler(this.OnMenuItemLanguage);

				_menuItemLanguage.MenuItems.Add(oMenuItem);
			}

			// With one language or none there is nothing to choose, so the submenu is disabled.
			if (languages.Count <= 1)
				_menuItemLanguage.Enabled = false;


			_slider = new TrackBar ();

			_slider.Location = new Point(_btnRewind.Location.X,
				_btnRewind.Location.Y + _btnRewind.Height + 5);

			// The slider spans from the left edge of rewind to the right edge of forward: 5
			// buttons of 64 plus 4 gaps of 8 give 352 pixels.
			_slider.Size     = new Size (_btnForward.Location.X + _btnForward.Width - _btnRewind.Location.X, 
									_slider.Size.Height);

			_slider.TickStyle = System.Windows.Forms.TickStyle.None;

			_slider.Scroll += new EventHandler(this.OnSliderScroll);

			Controls.Add(_slider);

			//------------------------------------------

			// StatusBar Panel message
			_statusBarPanelMsg  = new StatusBarPanel();
			// The message panel takes the room the other panels, sized to their text, leave free;
			// panels appear in the order they are added.
			_statusBarPanelMsg.AutoSize = StatusBarPanelAutoSize.Spring;

			_statusBar.Panels.Add(_statusBarPanelMsg);

			// StatusBar Panel current position
			_statusBarPanelCurrent  = new StatusBarPanel();
			_statusBarPanelCurrent.AutoSize = StatusBarPanelAutoSize.Contents;

			_statusBar.Panels.Add(_statusBarPanelCurrent);

			// StatusBar Panel duration
			_statusBarPanelDuration  = new StatusBarPanel();
			_statusBarPanelDuration.AutoSize = StatusBarPanelAutoSize.Contents;

			_statusBar.Panels.Add(_statusBarPanelDuration);

			// StatusBar Panel date
			_statusBarPanelDate  = new StatusBarPanel();
			_statusBarPanelDate.AutoSize = StatusBarPanelAutoSize.Contents;

			_statusBar.Panels.Add(_statusBarPanelDate);

			// StatusBar Panel forward rewind coefficient
			_statusBarPanelForwardRewindCoef  = new StatusBarPanel();
			_statusBarPanelForwardRewindCoef.AutoSize = StatusBarPanelAutoSize.Contents;

			_statusBar.Panels.Add(_statusBarPanelForwardRewindCoef);



			// Start
			_file = file;

			// Puts the buttons in their stopped layout before Play, which opens a file only from
			// the stopped state; with an empty path the window stays stopped.
			SetState(eState.stopped);
			Play();
		}

		/// <summary>
		/// Init labels
		/// </summary>
		private void InitLabels()
		{
			{
				// Each text is looked up in the language pack for the current language; the title
				// is reset to the application name, without any file name Play added.
				_menuItemFile.Text     = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_file");

				_menuItemOpen.Text     = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_open");
				_menuItemHelp.Text     = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_help");

				_menuItemAbout.Text    = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_about");
				_menuItemExit.Text     = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_exit");
				_menuItemLanguage.Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_language");
				_menuItemPref.Text     = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("menu_pref");

				Text = LanguagePack.getInstance().getEntry(_settings.Language).getEntry("app");
			}
		}

		/// <summary>
		/// Play button clicked
		/// </summary>
		private void OnBtnPlay(object sender, System.EventArgs e)
		{
			Play();
		}

		/// <summary>
		/// Stop button clicked
		/// </summary>
		private void OnBtnStop(object sender, System.EventArgs e)
		{
			Stop();
		}

		/// <summary>
		/// Pause button clicked
		/// </summary>
		private void OnBtnPause(object sender, System.EventArgs e)
		{
			// Pause does nothing while stopped.
			if (_state != eState.stopped)
			{
				SetState(eState.paused);
			}
		}

		/// <summary>
		/// Forward button clicked
		/// </summary>
		private void OnBtnForward(object sender, System.EventArgs e)
		{
			Forward();
		}

		/// <summary>
		/// Forward
		/// </summary>
		private void Forward()
		{
			// A first press while playing, paused or rewinding switches to forwarding; a further
			// press while forwarding toggles the factor between 128 and 256; while stopped nothing
			// happens.
			switch (_state)
			{
				case eState.forwarding:
					switch (_forwardRewindCoef)
					{
						case NORMAL_FORWARD_REWIND_COEF:
							_forwardRewindCoef = HIGH_FORWARD_REWIND_COEF;
							break;
						case HIGH_FORWARD_REWIND_COEF:
							_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
							break;
					}
					break;
				case eState.stopped:
					break;
				default:
					SetState(eState.forwarding);
					break;
			}
		}

		/// <summary>
		/// Rewind button clicked
		/// </summary>
		private void OnBtnRewind(object sender, System.EventArgs e)
		{
			Rewind();
		}

		/// <summary>
		/// Rewind
		/// </summary>
		private void Rewind()
		{
			// Same rules as Forward, applied to rewinding.
			if (_state != eState.stopped)
			{
				if (_state == eState.rewinding)
				{
					switch (_forwardRewindCoef)
					{
						case NORMAL_FORWARD_REWIND_COEF:
							_forwardRewindCoef = HIGH_FORWARD_REWIND_COEF;
							break;
						case HIGH_FORWARD_REWIND_COEF:
							_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
							break;
					}
				}
				else
					SetState(eState.rewinding);
			}
		}

		/// <summary>
		/// Play
		/// </summary>
		private void Play()
		{
			// From the stopped state a file is opened and a new reader thread started; from
			// paused, forwarding or rewinding this only switches back to normal playing.
			if (_state == eState.stopped)
			{
				if (_file.Length > 0)
				{
					// The reader of a file that played to its end is let go first.
					if (_reader != null)
						_reader.Stop();
					// A null reader from the factory gives the upgrade notice; a reader whose
					// Start fails gives the invalid-file notice, and the state stays stopped in
					// both cases.
					_reader = CaptureFileReaderFactory.GetInstance(_file);

					if (_reader != null)
					{
						if (_reader.Start(_file))
						{
							_settings.DefaultDir = ExtractDir(_file);

							// Keeps the part after the last backslash, then drops a ".lsm" ending:
							// "C:\rec\cam1.lsm" becomes "cam1".
							string t = _file.LastIndexOf("\\") >=0 ? _file.Substring(_file.LastIndexOf("\\")+1, _file.Length-_file.LastIndexOf("\\")-1) : _file;

							if (t.EndsWith(".lsm"))
								t = t.Substring(0, t.Length-".lsm".Length);

							Text = string.Format("{0} - {1}",
								LanguagePack.getInstance().getEntry(_settings.Language).getEntry("app"),
								t);

							_slider.Minimum  =  0;
							// One slider step per frame, so the slider value is the reader's
							// CurrentFrame.
							_slider.Maximum  =  (int) _reader.FramesCount;

							// Resume thread
							_runner = new Thread(new ThreadStart(this.ReaderThreadproc));

							// The new thread sets the playing state itself as its first step.
							_runner.Start();
						}
						else
						{
							_notifier.Popup(
								new Notification(string.Format("{0}\n({1})", LanguagePack.getInstance().getEntry(_settings.Language).getEntry("invalid_file"),
								_file.LastIndexOf("\\") >=0 ? _file.Substring(_file.LastIndexOf("\\")+1, _file.Length-_file.LastIndexOf("\\")-1) : _file), Notification.DEFAULT_DURATION, Notification.eType.tError));
						}
					}
					else
					{
						_notifier.Popup(
							new Notification(string.Format("{0}\n({1})",
							LanguagePack.getInstance().getEntry(_settings.Language).getEntry("incompatible_file_format_upgrade"),
							_file.LastIndexOf("\\") >=0 ? _file.Substring(_file.LastIndexOf("\\")+1, _file.Length-_file.LastIndexOf("\\")-1) : _file), Notification.DEFAULT_DURATION, Notification.eType.tError));
					}
				}
			}
			else 
			{
				SetState(eState.playing);
			}
		}

		/// <summary>
		/// Resume runner thread
		/// </summary>
		private void ResumeRunner()
		{
			// Resume thread
			if (_runner != null)
			{
				// Only a thread blocked in a sleep or wait is interrupted, so a state change ends
				// its frame wait or pause poll at once; the interrupt exception lands in the
				// loop's inner catch.
				if (ThreadState.WaitSleepJoin == _runner.ThreadState)
				{
					_runner.Interrupt();
				}
			}
		}

		/// <summary>
		/// Stop
		/// </summary>
		private void Stop()
		{
			// Clearing _reader is what ends the thread: its next SetImage sees null and returns
			// false.
			if (_reader != null)
			{
				// Stop
				_reader.Stop();
				_reader = null;
			}

			if (_player != null)
				_player.Stop();

			// Setting stopped before the join also ends a paused thread's poll, which waits only
			// while the state is paused.
			SetState(eState.stopped);

			// The reader thread ends on its next read and is waited for, so it can neither read
			// the next file's reader nor stop its playback.
			if (_runner != null)
			{
				_runner.Join();
				_runner = null;
			}
		}

		/// <summary>
		/// File reader thread proc
		/// </summary>
		private void ReaderThreadproc()
		{
			// Runs on the worker, so this change is queued to the window's thread rather than
			// applied at once.
			SetState(eState.playing);

			try
			{
				while (true)
				{
					eDirection dir = eDirection.next;

					switch (_state)
					{
						case eState.playing:
						default:
							dir = eDirection.next;
							break;
						case eState.forwarding:
							// Frames are skipped only when rate times factor exceeds 1000, by
							// factor divided by rate in whole frames: at 10 frames per second and
							// factor 128 (1280) 12 frames are skipped before the next read; at 5
							// frames per second (640) none are, and speed comes only from the
							// shorter wait.
							if (_reader.FrameRate * _forwardRewindCoef > 1000)
								_reader.CurrentFrame = _reader.CurrentFrame + (((ulong) _forwardRewindCoef) / (ulong) _reader.FrameRate);
							dir = eDirection.next;
							break;
						case eState.rewinding:
							// Rewind applies the same skip as fast-forward, but subtracts it from
							// CurrentFrame, stopping at the first frame. The frame itself is then read
							// backwards with ReadPrev.
							if (_reader.FrameRate * _forwardRewindCoef > 1000)
								_reader.CurrentFrame = _reader.CurrentFrame - Math.Min(_reader.CurrentFrame, ((ulong) _forwardRewindCoef) / (ulong) _reader.FrameRate); 
							dir = eDirection.prev;
							break;
					}

					eFrameFormat codec = eFrameFormat.jpeg;

					// Marks the start of reading and showing the frame, so that time can be taken
					// off the wait below.
					DateTime now = DateTime.Now;

					// A false return (no reader, no more frames, or an image that cannot be
					// decoded) ends the loop.
					if (!SetImage(dir, ref codec))
						break;

					long diff = (long) DateTime.Now.Subtract(now).TotalMilliseconds;

					try
					{
						if (_state == eState.playing)
						{
							switch (codec)
							{
								case eFrameFormat.jpeg:
								case eFrameFormat.jpeg2000:
								case eFrameFormat.png:
									// Waits one frame interval minus the time spent on the frame:
									// at 25 frames per second the interval is 40 ms, so a frame
									// that took 15 ms waits 25 ms and one that took 50 ms waits 0.
									// Mu-law frames fall outside the switch and get no wait.
									Thread.Sleep(Math.Max(0, (1000 / _reader.FrameRate) - (int) diff));
									break;
							}
						}
						else if (_state == eState.paused)
						{
							// A paused thread sleeps while the state stays paused, until SetState
							// calls ResumeRunner, which interrupts it. The interrupt exception is
							// caught below, so the loop goes on and reads the new state. A resume
							// that comes just before the sleep is seen after one short step.
							while (_state == eState.paused)
								Thread.Sleep(50);
						}
						else if (_state == eState.forwarding || _state == eState.rewinding)
						{
							switch (codec)
							{
								case eFrameFormat.jpeg:
								case eFrameFormat.jpeg2000:
								case eFrameFormat.png:
									// Integer division: at 10 frames per second and factor 128 the
									// wait is 1000 / 1280 = 0 ms; at 2 frames per second and
									// factor 256 it is 1000 / 512 = 1 ms.
									Thread.Sleep(1000 / (_reader.FrameRate * _forwardRewindCoef));
									break;
							}
						}
					}
					catch(Exception)
					{
					}
				}
			}
			catch(Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
				Logger.WriteLog(ex.StackTrace, Logger.LOG_ERRORS);
			}

			// The loop ended at end of file, on a failed read or on an exception. The picture is
			// cleared and the buttons go back to the stopped layout, on the window's thread and
			// only while this is still the reader thread.
			_renderer.SetImage(null);

			// Stop sets _runner to null, and a following Play can set a new thread before this
			// queued call runs; comparing with the captured thread keeps an old thread's end from
			// stopping the new playback.
			Thread self = Thread.CurrentThread;
			MethodInvoker stop = delegate { if (_runner == self) SetState(eState.stopped); };
			if (InvokeRequired)
				BeginInvoke(stop);
			else
				stop();
		}

		/// <summary>
		/// Set the image, false if end
		/// </summary>
		private bool SetImage(eDirection dir, ref eFrameFormat codec)
		{
			if (_reader == null)
				return false;

			Frame frame = null;

			switch (dir)
			{
				case eDirection.prev:
					// Rewinding reads one frame backward per pass, on top of any skip applied in
					// ReaderThreadproc.
					frame = _reader.ReadPrev();
					break;
				case eDirection.next:
					frame = _reader.ReadNext();
					break;
			}

			if (frame == null)
				return false;

			// The codec is handed back so the caller chooses the wait that fits the frame type.
			codec = frame.Codec;

			switch (frame.Codec)
			{
				case eFrameFormat.jpeg:
				case eFrameFormat.jpeg2000:
				case eFrameFormat.png:
				{
					Image image = Util.ByteArray2Image(frame.Data);

					if (image == null)
						return false;

					// The picture is scaled to the renderer's size before it is shown.
					_renderer.SetImage(Util.Scale(image, _renderer.Width, _renderer.Height));

					// Update slider value and status, on the window's thread
					MethodInvoker showPosition = delegate
					{
						// Queued when called from the reader thread and run directly from Scroll
						// on the window's thread; _reader is checked because Stop may clear it
						// before a queued call runs.
						_slider.Value = ((_reader != null) ?  (int) _reader.CurrentFrame:0);

						SetStatusMessage();
					};
					if (InvokeRequired)
						BeginInvoke(showPosition);
					else
						showPosition();
					break;
				}
				case eFrameFormat.MuLaw:
				{
					// Audio is played only in normal playing; in other states mu-law frames are
					// read and dropped, and the method still returns true.
					if (_state == eState.playing)
					{
						// The decoded buffer is given the same length as the encoded frame.
						byte[] data = new byte[frame.Data.Length];

						MuLawDecoder.MuLawDecode(frame.Data, ref data);

						_player.Play(data);
					}

					break;
				}
			}


			return true;
		}


		


		/// <summary>
		/// Set the status message
		/// </summary>
		private void SetStatusMessage()
		{
			if (_state != eState.stopped)
			{
				try
				{
					// Capitalises the state name, so playing becomes "Playing".
					_statusBarPanelMsg.Text = _state.ToString().Substring(0, 1).ToUpper() + _state.ToString().Substring(1, _state.ToString().Length-1);
					// Position in seconds is CurrentFrame minus ReadAudioFrames over the frame
					// rate: frame 300 with 50 audio frames at 10 frames per second shows 25 s. The
					// date panel adds the same offset to CreationTime in local time; any exception
					// leaves the panels as they were.
					_statusBarPanelCurrent.Text = String.Format("{0}", Util.FormatTimeSpan(TimeSpan.FromSeconds((((_reader.CurrentFrame - _reader.ReadAudioFrames))/(double) _reader.FrameRate))));
					_statusBarPanelDuration.Text = String.Format("{0}", Util.FormatTimeSpan(_reader.Duration));
					_statusBarPanelDate.Text = String.Format("{0}", TimeZone.CurrentTimeZone.ToLocalTime(_reader.CreationTime.Add(TimeSpan.FromSeconds((((_reader.CurrentFrame - _reader.ReadAudioFrames))/(double) _reader.FrameRate)))));
				}
				catch(Exception)
				{
				}
			}
			else
			{
				_statusBarPanelCurrent.Text = "";
				_statusBarPanelMsg.Text = "";
			}

			switch(_state)
			{
				case eState.forwarding:
				case eState.rewinding:
				{
					// The speed panel shows the "high" entry only while forwarding or rewinding at
					// the higher factor, and is empty otherwise.
					switch(_forwardRewindCoef)
					{
						case NORMAL_FORWARD_REWIND_COEF:
							_statusBarPanelForwardRewindCoef.Text = "";
							break;
						case HIGH_FORWARD_REWIND_COEF:
							_statusBarPanelForwardRewindCoef.Text = LanguagePack.getInstance().getEntry(
								_settings.Language).getEntry("high");
							break;
					}

					break;
				}
				default:
					_statusBarPanelForwardRewindCoef.Text = "";
					break;
			}
		}

		/// <summary>
		/// Signature used to queue SetState to the window's thread.
		/// </summary>
		private delegate void StateHandler(eState state);

		/// <summary>
		/// Set state
		/// </summary>
		private void SetState(eState state)
		{
			// The reader thread's state changes are handed to the window's thread.
			if (InvokeRequired)
			{
				// BeginInvoke queues the change and returns without waiting, so the reader thread
				// does not block on the window's thread while Stop is joining it; the state is
				// applied later, not on return.
				BeginInvoke(new StateHandler(SetState), new object[] { state });
				return;
			}

			_state = state;

			// Wakes the reader thread so it sees the new state without finishing its current wait.
			ResumeRunner();

			switch (_state)
			{
				case eState.playing:
				{
					_btnPlay.Enabled    = false;
					_btnStop.Enabled    = true;
					_btnPause.Enabled   = true;
					_btnForward.Enabled = true;
					_btnRewind.Enabled  = true;

					// Playing, stopped and paused reset the speed factor to normal; forwarding and
					// rewinding keep it, so Forward and Rewind can toggle it.
					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
					_slider.Enabled    = true;

					break;
				}
				case eState.stopped:
				{
					_btnPlay.Enabled    = true;
					_btnStop.Enabled    = false;
					_btnPause.Enabled   = false;
					_btnForward.Enabled = false;
					_btnRewind.Enabled  = false;

					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
					// Scrolling is possible only outside the stopped state.
					_slider.Value      = 0;
					_slider.Enabled    = false;

					break;
				}
				case eState.paused:
				{
					_btnPlay.Enabled    = true;
					_btnStop.Enabled    = true;
					_btnPause.Enabled   = false;
					_btnForward.Enabled = true;
					_btnRewind.Enabled  = true;

					_forwardRewindCoef = NORMAL_FORWARD_REWIND_COEF;
					_slider.Enabled     = true;

					break;
				}
				case eState.forwarding:
				{
					_btnPlay.Enabled    = true;
					_btnStop.Enabled    = true;
					_btnPause.Enabled   = true;
					_btnForward.Enabled = true;
					_btnRewind.Enabled  = true;

					_slider.Enabled     = true;

					break;
				}
				case eState.rewinding:
				{
					_btnPlay.Enabled    = true;
					_btnStop.Enabled    = true;
					_btnPause.Enabled   = true;
					_btnForward.Enabled = true;
					_btnRewind.Enabled  = true;

					_slider.Enabled     = true;

					break;
				}
			}

			SetStatusMessage();
		}

		/// <summary>
		/// Clean up
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stop ends playback and the reader thread before the components and the form are
				// disposed.
				Stop();

				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// Component designer generated code
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainFrame));

			this._statusBar  = new StatusBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this._menuItemFile = new System.Windows.Forms.MenuItem();
			this._menuItemOpen = new System.Windows.Forms.MenuItem();

			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this._menuItemExit = new System.Windows.Forms.MenuItem();

			this._menuItemHelp = new System.Windows.Forms.MenuItem();
			this._menuItemAbout = new System.Windows.Forms.MenuItem();

			this._menuItemLanguage = new System.Windows.Forms.MenuItem();
			this._menuItemPref     = new System.Windows.Forms.MenuItem();

			this.SuspendLayout();

			//
			// _statusBar
			//
			this._statusBar.Location = new System.Drawing.Point(0, 392);
			this._statusBar.Name = "_statusBar";
			this._statusBar.ShowPanels = true;
			this._statusBar.Size = new System.Drawing.Size(368, 22);
			this._statusBar.SizingGrip = false;
			this._statusBar.TabIndex = 0;

			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this._menuItemFile, this._menuItemPref, this._menuItemHelp});
			// 
			// _menuItemFile
			// 
			this._menuItemFile.Index = 0;

			this._menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this._menuItemOpen, this.menuItem2, this._menuItemExit});

			this._menuItemFile.Text = "&File";
			// 
			// _menuItemOpen
			// 
			this._menuItemOpen.Index = 0;
			this._menuItemOpen.Text = "&Open";
			this._menuItemOpen.Click += new System.EventHandler(this.OnMenuOpen);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// _menuItemExit
			// 
			this._menuItemExit.Index = 2;
			this._menuItemExit.Text = "&Exit";
			this._menuItemExit.Click += new System.EventHandler(this.OnMenuExit);

			// 
			// _menuItemHelp
			// 
			this._menuItemHelp.Index = 2;

			this._menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { this._menuItemAbout});

			this._menuItemHelp.Text = "&Help";
			// 
			// _menuItemAbout
			// 
			this._menuItemAbout.Index = 0;
			this._menuItemAbout.Text = "&About";
			this._menuItemAbout.Click += new System.EventHandler(this.OnMenuAbout);

			//
			// _menuItemLanguage
			//
			this._menuItemLanguage.Index  = 0;
			this._menuItemLanguage.Text   = "&Language";
			this._menuItemLanguage.Click += new System.EventHandler(this.OnMenuItemLanguage);
			//
			// _menuItemPref
			//
			this._menuItemPref.Index = 1;
			this._menuItemPref.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this._menuItemLanguage});
			this._menuItemPref.Text = "&Preferences";

			// 
			// MainFrame
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(368, 414);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this._statusBar});

			this.ForeColor = System.Drawing.SystemColors.WindowText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));

			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.Name = "MainFrame";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FenviVo Viewer";

			this.KeyDown  +=  new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.KeyUp    +=  new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Start main
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			//
			// Create a new file association for the media player
			//
			SystemDefinitions.CreateMediaFileAssosiation();

			// The first argument, if given, is the file to play; without one the window opens with
			// nothing playing.
			if (args.Length > 0)
				Application.Run(new MainFrame(args[0]));
			else
				Application.Run(new MainFrame(""));
		}

		/// <summary>
		/// Key Event
		/// </summary>
		private void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Key Event
		/// </summary>
		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		/// <summary>
		/// Key Event
		/// </summary>
		private void OnKeyPressed(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// Raised when the user scrolls the pointer
		/// </summary>
		private void OnSliderScroll(object sender, System.EventArgs e)
		{
			Scroll((ulong) _slider.Value);
		}

		/// <summary>
		/// Scroll
		/// </summary>
		private void Scroll(ulong frame)
		{
			// Scrolling pauses, moves CurrentFrame to the slider value, shows the frame there with
			// one forward read, then restores the earlier state. Because the pause resets the
			// speed factor, a scroll during high-speed forwarding resumes at the normal factor of
			// 128.
			eState state = _state;

			if (_state != eState.paused)
			{
				SetState(eState.paused);
			}

			// Move to the current frame
			_reader.CurrentFrame = frame;

			// Update image
			eFrameFormat codec = eFrameFormat.jpeg;

			// Runs on the window's thread, so SetImage updates slider and status directly.
			SetImage(eDirection.next, ref codec);

			// Ok now resume to the current state
			if (state != eState.paused)
			{
				SetState(state);
			}

			SetStatusMessage();
		}

		/// <summary>
		/// Handle the selection of the menu Open
		/// </summary>
		private void OnMenuOpen(object sender, System.EventArgs e)
		{
			// Show an open file dialog box
			OpenFileDialog dlg = new OpenFileDialog();

			dlg.Multiselect = false;
			dlg.InitialDirectory = _settings.DefaultDir;

			// Index 1 is the localized label and index 0 the extension, giving "label
			// (*.lsm)|*.lsm".
			dlg.Filter = string.Format("{1} (*.{0})|*.{0}", 
				"lsm",
				LanguagePack.getInstance().getEntry(_settings.Language).getEntry("media_files"));
			dlg.RestoreDirectory = true;

			// Cancelling leaves the current file as it was.
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// Stop runs before the new path is set, since Play opens a file only from the
				// stopped state.
				if (dlg.FileName.Length > 0)
				{
					// Stop previous
					Stop();

					_file = dlg.FileName;

					Play();
				}
			}

			
		}

		/// <summary>
		/// Extract the directory
		/// </summary>
		private string ExtractDir(string path)
		{
			// Tested as greater than 0: a path with no backslash, or only one at the start, gives
			// ""; "C:\rec\a.lsm" gives "C:\rec".
			if (path.LastIndexOf("\\") > 0)
			{
				return path.Substring(0, path.LastIndexOf("\\"));
			}

			return "";
		}

		/// <summary>
		/// On Menu Item about
		/// </summary>
		private void OnMenuAbout(object sender, System.EventArgs e)
		{
			// The dialog gets the current language and the running assembly's version.
			AboutDlg dlg = new AboutDlg(_settings.Language, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);

			dlg.ShowDialog(this);
		}

		/// <summary>
		/// On Menu Item exit 
		/// </summary>
		private void OnMenuExit(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// On Menu Item Language
		/// </summary>
		private void OnMenuItemLanguage(object sender, System.EventArgs e)
		{

			// Only the clicked item ends up checked.
			foreach(MenuItem obj in _menuItemLanguage.MenuItems)
			{
				obj.Checked = obj.Equals(sender);
			}

			{
				ArrayList languages = LanguagePack.getInstance().getLanguages();

				languages.Sort(new LanguageComparer());

				// The item's Index is its place in the submenu, matching the language list sorted
				// the same way as in the constructor; InitLabels then rewrites the menu texts and
				// title in that language.
				_settings.Language = ((Language) languages[((MenuItem)sender).Index]).getId();
				InitLabels();
			}
		}

		/// <summary>
		/// Read direction
		/// </summary>
		private enum eDirection
		{
			prev,
			next
		}

		/// <summary>
		/// Player state
		/// </summary>
		private enum eState
		{
			/// <summary>
			/// State names are shown capitalised in the status bar by SetStatusMessage.
			/// </summary>
			playing,
			stopped,
			paused,
			forwarding,
			rewinding
		}
	}
}
