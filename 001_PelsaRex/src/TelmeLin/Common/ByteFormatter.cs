using System;
using System.Globalization;

namespace TelmeLin.Common
{
	/// <summary>
	/// Writes a number of bytes for people: 512 B, 1.5 KB, 12.3 MB, 1.02 GB.
	/// </summary>
	public static class ByteFormatter
	{
		static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

		public static string ToString (long bytes)
		{
			double value = Math.Abs ((double)bytes);
			int unit = 0;
			while (value >= 1024 && unit < units.Length - 1) {
				value /= 1024;
				unit++;
			}
			if (bytes < 0)
				value = -value;
			string format = unit == 0 ? "0" : value >= 100 ? "0" : value >= 10 ? "0.#" : "0.##";
			return value.ToString (format, CultureInfo.CurrentCulture) + " " + units [unit];
		}
	}
}
