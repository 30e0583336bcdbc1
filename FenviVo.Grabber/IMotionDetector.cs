using System.Drawing;

namespace FenviVo.Grabber
{
	/// <summary>
	/// Summary description for IMotionDetector.
	/// </summary>
	public interface IMotionDetector
	{
		bool   MotionLevelCalculation{get; set;}
		double MotionLevel{get;}
		/// <summary>
		/// The frame is passed by ref, so an implementation may replace the caller's bitmap.
		/// </summary>
		void ProcessFrame(ref Bitmap image);
		void Reset();
	}
}
