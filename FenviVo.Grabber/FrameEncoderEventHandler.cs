using System;
using FenviVo.Common;
using FenviVo.Generic;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Event handler for FrameEncoderEventArgs
	/// </summary>
	public delegate void FrameEncoderEventHandler(Object sender, FrameEncoderEventArgs e);
}
