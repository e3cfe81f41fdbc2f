using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using PelsaRex.Entities;
using VD.Core.ErrorManagement;

namespace PelsaRex.Instrumentation
{
    /// <summary>
    /// The report attached to a support ticket: the user's description, the app's and the system's
    /// versions and the recent log (the report's activity log, or the app's last 50 log entries),
    /// as a PDF or as an HTML page.
    /// </summary>
    public static class ReportingHelper
    {
        private const int LogEntries = 50;

        public static string CreateEmailBody(IBugReport report, string description)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Report</title></head><body>");
            foreach (var section in GetSections(report, description))
            {
                html.Append("<h3>").Append(WebUtility.HtmlEncode(section.Key)).Append("</h3>");
                html.Append("<pre>");
                foreach (var line in section.Value)
                    html.Append(WebUtility.HtmlEncode(line)).Append('\n');
                html.Append("</pre>");
            }
            html.Append("</body></html>");
            return html.ToString();
        }

        /// <summary>
        /// The same content as a PDF of plain text pages.
        /// </summary>
        public static byte[] CreatePdfReport(IBugReport report, string description)
        {
            var lines = new List<string>();
            foreach (var section in GetSections(report, description))
            {
                lines.Add(section.Key);
                foreach (var line in section.Value)
                    lines.AddRange(Wrap(line, 95));
                lines.Add(string.Empty);
            }
            return SimplePdf.Write(lines);
        }

        private static IEnumerable<KeyValuePair<string, IList<string>>> GetSections(IBugReport report, string description)
        {
            yield return new KeyValuePair<string, IList<string>>("Description",
                (description ?? string.Empty).Replace("\r\n", "\n").Split('\n'));
            yield return new KeyValuePair<string, IList<string>>("System", new List<string>
            {
                "Application: " + Assembly.GetExecutingAssembly().GetName().Version,
                "Windows: " + Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)"),
                ".NET: " + Environment.Version,
                "Culture: " + CultureInfo.CurrentUICulture.Name,
                "Date: " + DateTime.Now.ToString("u", CultureInfo.InvariantCulture)
            });
            yield return new KeyValuePair<string, IList<string>>("Activity log", GetLog(report));
        }

        private static IList<string> GetLog(IBugReport report)
        {
            if (report != null && report.ActivityLog != null)
                return report.ActivityLog.ToList();
            var log = new List<string>();
            try
            {
                var lm = LogManager.Instance;
                int count = lm.Count;
                for (int i = Math.Max(0, count - LogEntries); i < count; i++)
                    log.Add(lm[i].ToString());
            }
            catch (Exception)
            {
                // The log may change while it is read; what was read is kept.
            }
            return log;
        }

        private static IEnumerable<string> Wrap(string line, int width)
        {
            if (string.IsNullOrEmpty(line))
            {
                yield return string.Empty;
                yield break;
            }
            for (int i = 0; i < line.Length; i += width)
                yield return line.Substring(i, Math.Min(width, line.Length - i));
        }

        /// <summary>
        /// Writes lines of text as A4 pages in Courier (WinAnsi; other characters become '?').
        /// </summary>
        private static class SimplePdf
        {
            private const int LinesPerPage = 60;

            public static byte[] Write(IList<string> lines)
            {
                var pages = new List<IList<string>>();
                for (int i = 0; i < Math.Max(lines.Count, 1); i += LinesPerPage)
                    pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());

                // Objects: 1 catalog, 2 pages, 3 font, then per page a page and its content.
                var objects = new List<string>
                {
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    null,
                    "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"
                };
                var kids = new List<string>();
                foreach (var page in pages)
                {
                    int pageNumber = objects.Count + 1;
                    kids.Add(pageNumber + " 0 R");
                    objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (pageNumber + 1) + " 0 R >>");
                    var content = new StringBuilder("BT /F1 9 Tf 11 TL 36 806 Td\n");
                    foreach (var line in page)
                        content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                    content.Append("ET");
                    objects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                }
                objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

                var encoding = Encoding.GetEncoding(1252);
                using (var stream = new MemoryStream())
                {
                    var offsets = new List<long>();
                    WriteText(stream, encoding, "%PDF-1.4\n");
                    for (int i = 0; i < objects.Count; i++)
                    {
                        offsets.Add(stream.Position);
                        WriteText(stream, encoding, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                    }
                    long xref = stream.Position;
                    var trailer = new StringBuilder();
                    trailer.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
                    foreach (var offset in offsets)
                        trailer.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
                    trailer.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
                    WriteText(stream, encoding, trailer.ToString());
                    return stream.ToArray();
                }
            }

            private static void WriteText(Stream stream, Encoding encoding, string text)
            {
                byte[] bytes = encoding.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }

            private static string Escape(string text)
            {
                var escaped = new StringBuilder();
                foreach (char c in text)
                {
                    if (c == '\\' || c == '(' || c == ')')
                        escaped.Append('\\').Append(c);
                    else if (c < 32 || c > 255)
                        escaped.Append('?');
                    else
                        escaped.Append(c);
                }
                return escaped.ToString();
            }
        }
    }
}
