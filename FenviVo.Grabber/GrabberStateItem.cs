/*
 * Shows one grabber state change as a list-view row made of a timestamp, the state name in the
 * current language, and a description. The row's background takes the color that the UI settings
 * assign to that state. It is recolored each time the settings raise Modified. A column header
 * type alongside it keeps an ascending or descending sort flag.
 */
using System;
using System.Windows.Forms;

using FenviVo.Common;
using FenviVo.Events;

namespace FenviVo.Grabber
{
	public class GrabberStateItem : ListViewItem
	{
		private UISettings _settings;
		private eGrabberState _state;

		public GrabberStateItem(eGrabberState state, String description, UISettings settings)
		{	
			this.SubItems.Clear();
			Text = DateTime.Now.ToString();
			// The state is looked up by its enum name in the language pack entry for the language
			// currently chosen in the settings.
			SubItems.Add(LanguagePack.getInstance().getEntry(settings.Language).getEntry(state.ToString ()));
			SubItems.Add(description);

			_state = state;
			_settings = settings;
			// Subscribing keeps this row's color in step with later setting changes.
			_settings.Modified += new EventHandler(OnSettingsModified);

			Recolor ();
		}

		private void OnSettingsModified(object sender, EventArgs e)
		{
			Recolor ();
		}

		
		private void Recolor ()
		{
			// Any state not listed here leaves the current background color unchanged.
			switch (_state)
			{
				case eGrabberState.Stopping:
					BackColor = _settings.ColorStopping;
					break;
				case eGrabberState.Idle:
					BackColor = _settings.ColorIdle;
					break;
				case eGrabberState.Preprosessing:
					BackColor = _settings.ColorPreprosess;
					break;
				case eGrabberState.Starting:
					BackColor = _settings.ColorStarting;
					break;
				case eGrabberState.Running:
					BackColor = _settings.ColorRunning;
					break;
				case eGrabberState.Paused:
					BackColor = _settings.ColorPaused;	
					break;
				case eGrabberState.Pausing:
					BackColor = _settings.ColorPausing;
					break;
				case eGrabberState.Error:
					BackColor = _settings.ColorError;
					break;
			}
		}
	}

	public class GrabberStatusViewColumnHeader : ColumnHeader
	{
		private SortOrder _sortOrder = SortOrder.Ascending;

		public GrabberStatusViewColumnHeader (String text, int width, HorizontalAlignment textAlign)
		{
			Text = text;
			TextAlign = textAlign;
			Width = width;
		}

		public bool IsAscending
		{
			get 
			{
				return (SortOrder.Ascending == _sortOrder);
			}
			set
			{
				// False maps to Descending, so the getter then returns false.
				_sortOrder = (value) ? SortOrder.Ascending : SortOrder.Descending;
			}
		}
	}

}
