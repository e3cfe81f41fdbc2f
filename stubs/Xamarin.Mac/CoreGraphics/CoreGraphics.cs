// Stand-in for Xamarin.Mac (System.nfloat and CoreGraphics): the native float and the point, size, rect and
// colour values as plain structs and classes. Nothing is drawn.
using System;
using System.Globalization;

namespace System
{
	/// <summary>The native float: a double, with the conversions of Xamarin's nfloat.</summary>
	public readonly struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;

		public nfloat (double v)
		{
			this.v = v;
		}

		public nfloat (float v)
		{
			this.v = v;
		}

		public static readonly nfloat MaxValue = new nfloat (double.MaxValue);
		public static readonly nfloat MinValue = new nfloat (double.MinValue);
		public static readonly nfloat NaN = new nfloat (double.NaN);

		public static implicit operator nfloat (float v) => new nfloat (v);
		public static implicit operator nfloat (long v) => new nfloat (v);
		public static explicit operator nfloat (double v) => new nfloat (v);
		public static implicit operator double (nfloat n) => n.v;
		public static explicit operator float (nfloat n) => (float)n.v;
		public static explicit operator int (nfloat n) => (int)n.v;
		public static explicit operator long (nfloat n) => (long)n.v;
		public static explicit operator nint (nfloat n) => (nint)n.v;
		public static explicit operator decimal (nfloat n) => (decimal)n.v;

		public static nfloat operator + (nfloat a) => a;
		public static nfloat operator - (nfloat a) => new nfloat (-a.v);
		public static nfloat operator ++ (nfloat a) => new nfloat (a.v + 1);
		public static nfloat operator -- (nfloat a) => new nfloat (a.v - 1);
		public static nfloat operator + (nfloat a, nfloat b) => new nfloat (a.v + b.v);
		public static nfloat operator - (nfloat a, nfloat b) => new nfloat (a.v - b.v);
		public static nfloat operator * (nfloat a, nfloat b) => new nfloat (a.v * b.v);
		public static nfloat operator / (nfloat a, nfloat b) => new nfloat (a.v / b.v);
		public static nfloat operator % (nfloat a, nfloat b) => new nfloat (a.v % b.v);
		public static bool operator == (nfloat a, nfloat b) => a.v == b.v;
		public static bool operator != (nfloat a, nfloat b) => a.v != b.v;
		public static bool operator < (nfloat a, nfloat b) => a.v < b.v;
		public static bool operator > (nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <= (nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >= (nfloat a, nfloat b) => a.v >= b.v;

		public static bool IsNaN (nfloat f) => double.IsNaN (f.v);

		public int CompareTo (nfloat other) => v.CompareTo (other.v);

		public int CompareTo (object obj) => obj is nfloat n ? CompareTo (n) : v.CompareTo (obj);

		public bool Equals (nfloat other) => v.Equals (other.v);

		public override bool Equals (object obj) => obj is nfloat n && Equals (n);

		public override int GetHashCode () => v.GetHashCode ();

		public override string ToString () => v.ToString (CultureInfo.CurrentCulture);

		public string ToString (string format, IFormatProvider provider) => v.ToString (format, provider);
	}
}

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y)
		{
			X = x;
			Y = y;
		}

		public CGPoint (double x, double y) : this ((nfloat)x, (nfloat)y)
		{
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }

		public static bool operator == (CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;
		public static bool operator != (CGPoint a, CGPoint b) => !(a == b);
		public bool Equals (CGPoint other) => this == other;
		public override bool Equals (object obj) => obj is CGPoint p && this == p;
		public override int GetHashCode () => HashCode.Combine (X, Y);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height)
		{
			Width = width;
			Height = height;
		}

		public CGSize (double width, double height) : this ((nfloat)width, (nfloat)height)
		{
		}

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public static bool operator == (CGSize a, CGSize b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator != (CGSize a, CGSize b) => !(a == b);
		public bool Equals (CGSize other) => this == other;
		public override bool Equals (object obj) => obj is CGSize s && this == s;
		public override int GetHashCode () => HashCode.Combine (Width, Height);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public static readonly CGRect Empty;

		public CGRect (CGPoint location, CGSize size)
		{
			X = location.X;
			Y = location.Y;
			Width = size.Width;
			Height = size.Height;
		}

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public CGRect (double x, double y, double width, double height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height)
		{
		}

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGPoint Location {
			get => new CGPoint (X, Y);
			set {
				X = value.X;
				Y = value.Y;
			}
		}

		public CGSize Size {
			get => new CGSize (Width, Height);
			set {
				Width = value.Width;
				Height = value.Height;
			}
		}

		public nfloat Left => X;
		public nfloat Top => Y;

		public bool Contains (CGPoint point) => point.X >= X && point.X < X + Width && point.Y >= Y && point.Y < Y + Height;

		public static bool operator == (CGRect a, CGRect b) => a.Location == b.Location && a.Size == b.Size;
		public static bool operator != (CGRect a, CGRect b) => !(a == b);
		public bool Equals (CGRect other) => this == other;
		public override bool Equals (object obj) => obj is CGRect r && this == r;
		public override int GetHashCode () => HashCode.Combine (Location, Size);
		public override string ToString () => $"{{{Location}, {Size}}}";
	}

	/// <summary>A colour as red, green, blue and alpha components from 0 to 1.</summary>
	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue) : this (red, green, blue, 1)
		{
		}

		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new nfloat[] { red, green, blue, alpha };
		}

		public nfloat[] Components { get; }
	}
}
