/*
 * Holds the status codes that service replies are checked against, and turns the MP4Enable setting
 * into a Visibility: false collapses MP4 controls, true shows them.
 */
using System.Windows;

namespace VALNOTEC.Client
{
	public class ConstValue
	{
		public const string SuccessCode = "000000";
		public const string FailedCode = "999999";

		/// <summary>
		///mp4视频是否可用
		/// </summary>
		public static Visibility MP4Enable
		{
			get
			{
				if (Client.Properties.Settings.Default.MP4Enable == false)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
	}
}
