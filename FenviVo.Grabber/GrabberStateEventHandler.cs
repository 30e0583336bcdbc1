using System;
using FenviVo.Common;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Event handler for GrabberStateEventArgs.
	/// </summary>
	public delegate void GrabberStateEventHandler (Object sender, GrabberStateEventArgs e);
}
