using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using VD.Core.Settings;

namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// Builds the report attached to a problem ticket.
	/// </summary>
	public static class ReportingHelper
	{
		/// <summary>
		/// An HTML page with the user's description, the system and app facts and, when there is
		/// one, the exception that caused the report.
		/// </summary>
		public static string CreateEmailBody (Exception exception, string description)
		{
			var html = new StringBuilder ();
			html.Append ("<html><head><meta charset=\"utf-8\"><title>Problem report</title></head><body>");
			html.Append ("<h2>Description</h2><p>").Append (Encode (description)).Append ("</p>");
			html.Append ("<h2>System</h2><table>");
			Row (html, "Date", DateTime.Now.ToString ("u"));
			Row (html, "Operating system", RuntimeInformation.OSDescription);
			Row (html, "Architecture", RuntimeInformation.OSArchitecture.ToString ());
			Row (html, "Runtime", RuntimeInformation.FrameworkDescription);
			Row (html, "Language", ApplicationSettings.Instance.Language);
			html.Append ("</table>");
			if (exception != null) {
				html.Append ("<h2>Exception</h2><pre>").Append (Encode (exception.ToString ())).Append ("</pre>");
			}
			html.Append ("</body></html>");
			return html.ToString ();
		}

		static void Row (StringBuilder html, string name, string value)
		{
			html.Append ("<tr><td>").Append (Encode (name)).Append ("</td><td>").Append (Encode (value)).Append ("</td></tr>");
		}

		static string Encode (string text) => WebUtility.HtmlEncode (text ?? string.Empty);
	}
}
