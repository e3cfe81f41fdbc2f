// Stand-in for Xamarin.Mac (CoreAnimation): layers keep the values set on them and draw nothing.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	[Flags]
	public enum CACornerMask : ulong
	{
		MinXMinYCorner = 1,
		MaxXMinYCorner = 2,
		MinXMaxYCorner = 4,
		MaxXMaxYCorner = 8,
	}

	public class CALayer : NSObject
	{
		public CALayer ()
		{
		}

		public CALayer (IntPtr handle) : base (handle)
		{
		}

		public string Name { get; set; }
		public CGColor BackgroundColor { get; set; }
		public CGColor BorderColor { get; set; }
		public nfloat BorderWidth { get; set; }
		public nfloat CornerRadius { get; set; }
		public CACornerMask MaskedCorners { get; set; }
		public bool MasksToBounds { get; set; }
		public float Opacity { get; set; } = 1;
		public CALayer[] Sublayers { get; set; }
	}

	public class CAGradientLayer : CALayer
	{
	}
}
