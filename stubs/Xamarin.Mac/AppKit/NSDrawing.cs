// Stand-in for Xamarin.Mac (AppKit): colours, fonts, images, paths, gradients, shadows, cursors, text
// attributes and layout constraints. They keep their values; nothing is drawn and images are blank.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	/// <summary>A colour as red, green, blue and alpha from 0 to 1.</summary>
	public class NSColor : NSObject
	{
		readonly double r, g, b, a;

		NSColor (double r, double g, double b, double a)
		{
			this.r = Clamp (r);
			this.g = Clamp (g);
			this.b = Clamp (b);
			this.a = Clamp (a);
		}

		static double Clamp (double v) => v < 0 ? 0 : v > 1 ? 1 : v;

		public static NSColor Black { get; } = new NSColor (0, 0, 0, 1);
		public static NSColor White { get; } = new NSColor (1, 1, 1, 1);
		public static NSColor Clear { get; } = new NSColor (0, 0, 0, 0);
		public static NSColor LabelColor { get; } = new NSColor (0, 0, 0, 0.85);
		public static NSColor SecondaryLabelColor { get; } = new NSColor (0, 0, 0, 0.5);
		public static NSColor Control { get; } = new NSColor (1, 1, 1, 1);
		public static NSColor ControlBackground { get; } = new NSColor (1, 1, 1, 1);
		public static NSColor WindowBackground { get; } = new NSColor (0.925, 0.925, 0.925, 1);

		/// <summary>Components from 0 to 255.</summary>
		public static NSColor FromRgb (int red, int green, int blue) => new NSColor (red / 255.0, green / 255.0, blue / 255.0, 1);

		/// <summary>Components from 0 to 1 (larger values count as 1).</summary>
		public static NSColor FromRgb (nfloat red, nfloat green, nfloat blue) => new NSColor (red, green, blue, 1);

		/// <summary>Components from 0 to 1 (larger values count as 1).</summary>
		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);

		public static NSColor FromGamma22White (nfloat white, nfloat alpha) => new NSColor (white, white, white, alpha);

		public static NSColor FromHsba (nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
		{
			double h = hue * 6, s = saturation, v = brightness;
			var i = (int)Math.Floor (h) % 6;
			var f = h - Math.Floor (h);
			double p = v * (1 - s), q = v * (1 - f * s), t = v * (1 - (1 - f) * s);
			switch (i) {
			case 0: return new NSColor (v, t, p, alpha);
			case 1: return new NSColor (q, v, p, alpha);
			case 2: return new NSColor (p, v, t, alpha);
			case 3: return new NSColor (p, q, v, alpha);
			case 4: return new NSColor (t, p, v, alpha);
			default: return new NSColor (v, p, q, alpha);
			}
		}

		public nfloat RedComponent => (nfloat)r;
		public nfloat GreenComponent => (nfloat)g;
		public nfloat BlueComponent => (nfloat)b;
		public nfloat AlphaComponent => (nfloat)a;
		public nfloat BrightnessComponent => (nfloat)Math.Max (r, Math.Max (g, b));

		public nfloat SaturationComponent {
			get {
				double max = BrightnessComponent, min = Math.Min (r, Math.Min (g, b));
				return (nfloat)(max == 0 ? 0 : (max - min) / max);
			}
		}

		public nfloat HueComponent {
			get {
				double max = BrightnessComponent, min = Math.Min (r, Math.Min (g, b)), d = max - min;
				if (d == 0)
					return 0;
				double h = max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
				h /= 6;
				return (nfloat)(h < 0 ? h + 1 : h);
			}
		}

		public CGColor CGColor => new CGColor ((nfloat)r, (nfloat)g, (nfloat)b, (nfloat)a);

		public NSColor ColorWithAlphaComponent (nfloat alpha) => new NSColor (r, g, b, alpha);

		public void Set ()
		{
		}

		public void SetStroke ()
		{
		}

		public override bool Equals (object obj) => obj is NSColor c && c.r == r && c.g == g && c.b == b && c.a == a;

		public override int GetHashCode () => HashCode.Combine (r, g, b, a);

		public override string ToString () => $"NSColor({r}, {g}, {b}, {a})";
	}

	public class NSFont : NSObject
	{
		NSFont (string name, nfloat size)
		{
			FontName = name;
			PointSize = size;
		}

		public string FontName { get; }
		internal nfloat PointSize { get; }

		public static NSFont TitleBarFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFontBold", fontSize);

		internal static NSFont Make (string name, nfloat size) => new NSFont (name, size);
	}

	[Flags]
	public enum NSFontTraitMask : ulong
	{
		Italic = 1,
		Bold = 2,
		Unbold = 4,
		NonStandardCharacterSet = 8,
		Narrow = 0x10,
		Expanded = 0x20,
		Condensed = 0x40,
		SmallCaps = 0x80,
		Poster = 0x100,
		Compressed = 0x200,
		FixedPitch = 0x400,
		Unitalic = 0x01000000,
	}

	public class NSFontManager : NSObject
	{
		public static NSFontManager SharedFontManager { get; } = new NSFontManager ();

		/// <summary>The same font at the new size.</summary>
		public NSFont ConvertFont (NSFont fontObj, nfloat size) => NSFont.Make (fontObj?.FontName ?? ".AppleSystemUIFont", size);

		public NSFont FontWithFamily (string family, NSFontTraitMask traits, nint weight, nfloat size) => NSFont.Make (family, size);
	}

	/// <summary>A blank image: there is no asset catalogue or decoder; images keep their name and size.</summary>
	public class NSImage : NSObject
	{
		public NSImage ()
		{
		}

		/// <summary>An image of the file: it keeps the file's path as its name.</summary>
		public NSImage (NSUrl url)
		{
			Name = url?.Path;
		}

		public NSImage (CGSize size)
		{
			Size = size;
		}

		public string Name { get; set; }
		public CGSize Size { get; set; }

		public List<NSImageRep> Representations { get; } = new List<NSImageRep> ();

		public void AddRepresentation (NSImageRep imageRep)
		{
			Representations.Add (imageRep);
		}

		/// <summary>A blank image with the name (there is no asset catalogue, so every name is found).</summary>
		public static NSImage ImageNamed (string name) => new NSImage { Name = name };

		public NSData AsTiff () => new NSData (new byte[0]);
	}

	public class NSImageRep : NSObject
	{
	}

	/// <summary>An image representation holding a Core Image picture.</summary>
	public class NSCIImageRep : NSImageRep
	{
		public CoreImage.CIImage CIImage { get; private set; }

		public static NSCIImageRep FromCIImage (CoreImage.CIImage image) => new NSCIImageRep { CIImage = image };
	}

	public enum NSBitmapImageFileType : ulong
	{
		Tiff,
		Bmp,
		Gif,
		Jpeg,
		Png,
		Jpeg2000,
	}

	public class NSBitmapImageRep : NSImageRep
	{
		/// <summary>A 1×1 transparent PNG.</summary>
		static readonly byte[] blankPng = Convert.FromBase64String ("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		public static NSImageRep ImageRepFromData (NSData data) => new NSBitmapImageRep ();

		/// <summary>The blank image encoded as a 1×1 transparent PNG, whatever type is asked for.</summary>
		public NSData RepresentationUsingTypeProperties (NSBitmapImageFileType storageType, NSDictionary properties) => new NSData (blankPng);
	}

	public class NSBezierPath : NSObject
	{
		public NSBezierPath ()
		{
		}

		public static NSBezierPath FromOvalInRect (CGRect inRect) => new NSBezierPath ();

		public static NSBezierPath FromRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius) => new NSBezierPath ();

		public void MoveTo (CGPoint point) { }
		public void LineTo (CGPoint point) { }
		public void CurveTo (CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2) { }
		public void ClosePath () { }

		public void Fill ()
		{
		}

		public void Stroke ()
		{
		}
	}

	public class NSGradient : NSObject
	{
		public NSGradient (NSColor startingColor, NSColor endingColor)
		{
		}

		public void DrawInRect (CGRect rect, nfloat angle)
		{
		}

		public void DrawInBezierPath (NSBezierPath path, nfloat angle)
		{
		}
	}

	public class NSGraphicsContext : NSObject
	{
		public static void GlobalSaveGraphicsState ()
		{
		}

		public static void GlobalRestoreGraphicsState ()
		{
		}
	}

	public class NSShadow : NSObject
	{
		public NSShadow ()
		{
		}

		public CGSize ShadowOffset { get; set; }
		public nfloat ShadowBlurRadius { get; set; }
		public NSColor ShadowColor { get; set; }

		public void Set ()
		{
		}
	}

	public class NSCursor : NSObject
	{
		NSCursor ()
		{
		}

		public static NSCursor ArrowCursor { get; } = new NSCursor ();
		public static NSCursor PointingHandCursor { get; } = new NSCursor ();

		public void Set ()
		{
		}
	}

	public class NSParagraphStyle : NSObject
	{
		public NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
	}

	public class NSMutableParagraphStyle : NSParagraphStyle
	{
		public NSMutableParagraphStyle ()
		{
		}
	}

	/// <summary>Text attributes, kept by name.</summary>
	public class NSStringAttributes : Foundation.DictionaryContainer
	{
		public NSStringAttributes ()
		{
		}

		public NSFont Font {
			get => Get<NSFont> ("NSFont");
			set => Set ("NSFont", value);
		}

		public NSColor ForegroundColor {
			get => Get<NSColor> ("NSColor");
			set => Set ("NSColor", value);
		}

		public NSParagraphStyle ParagraphStyle {
			get => Get<NSParagraphStyle> ("NSParagraphStyle");
			set => Set ("NSParagraphStyle", value);
		}
	}

	public class NSLayoutConstraint : NSObject
	{
		public NSLayoutConstraint ()
		{
		}

		public NSLayoutConstraint (IntPtr handle) : base (handle)
		{
		}

		public nfloat Constant { get; set; }
		public bool Active { get; set; } = true;
	}
}

namespace Foundation
{
	/// <summary>A dictionary of typed values behind named properties.</summary>
	public abstract class DictionaryContainer
	{
		protected DictionaryContainer ()
		{
			Dictionary = new NSMutableDictionary ();
		}

		public NSDictionary Dictionary { get; }

		protected T Get<T> (string key) where T : NSObject => Dictionary [key] as T;

		protected void Set (string key, NSObject value)
		{
			Dictionary [key] = value;
		}
	}

	/// <summary>Text with attributes; the text is what shows (nothing is drawn).</summary>
	public class NSAttributedString : NSObject
	{
		public NSAttributedString (string str)
		{
			Value = str ?? string.Empty;
		}

		public NSAttributedString (string str, AppKit.NSStringAttributes attributes) : this (str)
		{
		}

		public string Value { get; }

		/// <summary>The size the text takes, at the system font's average glyph size (nothing is measured).</summary>
		public CGSize Size => new CGSize (Value.Length * 7, 17);

		public override string ToString () => Value;
	}
}
