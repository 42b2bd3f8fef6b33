/*
 * Scales a WPF element uniformly from one factor to another over the given time along a power
 * ease, replacing the element's existing render transform.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace VALNOTEC.Client
{
	public class AnimationHelper
	{
		/// <summary>
		/// 渐变，放大显示
		/// </summary>
		public static void ScaleEasingAnimationShow(UIElement element, double Sizefrom, double Sizeto, int power, TimeSpan time)
		{

			ScaleTransform sc = new ScaleTransform();

			element.RenderTransform = sc;

			// Origin (0,0) makes the element grow from its top-left corner.
			element.RenderTransformOrigin = new Point(0, 0);

			EasingFunctionBase easingfunction = new PowerEase()
			{
				EasingMode = EasingMode.EaseInOut,
				//设置指数  
				Power = power
			};

			DoubleAnimation Scaleanimation = new DoubleAnimation()
			{
				From = Sizefrom,
				To = Sizeto,
				FillBehavior = FillBehavior.HoldEnd,
				EasingFunction = easingfunction,
				Duration = time
			};

			// One clock drives both axes so they stay equal, and HoldEnd keeps the final scale
			// after the animation finishes.
			AnimationClock clock = Scaleanimation.CreateClock();
			sc.ApplyAnimationClock(ScaleTransform.ScaleXProperty, clock);
			sc.ApplyAnimationClock(ScaleTransform.ScaleYProperty, clock);

		}
	}
}
