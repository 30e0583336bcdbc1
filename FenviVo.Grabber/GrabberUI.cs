namespace FenviVo.Grabber
{
	/// <summary>
	/// Interface which should be implemented by every Grabber UI
	/// </summary>
	public interface IMultilingualControl
	{
		/// <summary>
		/// Re-reads every caption for the current language. SettingsDlg calls it on each page after
		/// building the tabs.
		/// </summary>
		void InitLabels();
	}

	/// <summary>
	/// Interface which should be implemented by every page of the <c>SettingsDlg</c>
	/// </summary>
	public interface ISettingsControl
	{
		/// <summary>
		/// Called when Cancel pressed
		/// </summary>
		void Restore();
		/// <summary>
		/// Called when settings need to be stored
		/// </summary>
		void Save();

		/// <summary>
		/// Called when modified data need to be validated
		/// </summary>
		bool IsModifiedDataValid{get;}

		/// <summary>
		/// Signals whether this page is actually modified
		/// </summary>
		bool IsModified{get;}
	}
}
