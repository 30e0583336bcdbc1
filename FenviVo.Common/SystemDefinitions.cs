using System;
using FenviVo.Generic;

namespace FenviVo.Common
{
	public class SystemDefinitions
	{
		/// <summary>
		/// Opens .lsm files with the Viewer beside the running program, where the registry allows.
		/// </summary>
		public static void CreateMediaFileAssosiation()
		{
			try
			{
				Microsoft.Win32.RegistryKey classes = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes");
				classes.CreateSubKey(".lsm").SetValue("", "FenviVo.Media");
				classes.CreateSubKey(@"FenviVo.Media\shell\open\command").SetValue("", string.Format("\"{0}\\FenviVo.Viewer.exe\" \"%1\"", Util.WorkingDir));
			}
			catch (Exception ex)
			{
				Logger.WriteLog(ex.Message, Logger.LOG_ERRORS);
			}
		}
	}
}
