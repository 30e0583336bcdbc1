using System;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Event handler for GrabberProfileEventArgs.
	/// </summary>
	public delegate void GrabberProfileEventHandler (Object sender, GrabberProfileEventArgs e);	
}
