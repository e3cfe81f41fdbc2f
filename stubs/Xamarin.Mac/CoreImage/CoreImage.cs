// Stand-in for Xamarin.Mac's CoreImage: pictures keep their data and extent; no filter draws anything.
using CoreGraphics;
using Foundation;

namespace CoreImage
{
	public class CIImage : NSObject
	{
		public NSData Data { get; private set; }

		public CGRect Extent { get; private set; }

		public static CIImage FromData (NSData data) => new CIImage { Data = data };

		/// <summary>The same picture with the rectangle as its extent.</summary>
		public CIImage ImageByCroppingToRect (CGRect rect) => new CIImage { Data = Data, Extent = rect };
	}

	/// <summary>The blur filter: its output is its input (nothing is drawn).</summary>
	public class CIGaussianBlur : NSObject
	{
		public CIImage InputImage { get; set; }

		public float Radius { get; set; }

		public CIImage OutputImage => InputImage;
	}
}
