// Stand-in for Xamarin.Mac (CoreMedia): a time as value / timescale.
using System;

namespace CoreMedia
{
	public struct CMTime
	{
		public CMTime (long value, int timescale)
		{
			Value = value;
			TimeScale = timescale;
		}

		public long Value { get; set; }
		public int TimeScale { get; set; }
		public static readonly CMTime Zero = new CMTime (0, 1);

		public static CMTime FromSeconds (double seconds, int preferredTimeScale)
		{
			return new CMTime ((long)Math.Round (seconds * preferredTimeScale), preferredTimeScale);
		}
	}
}
