using System;
using System.Diagnostics;
using System.Text;

namespace PelsaRex.Wrapper
{
    /// <summary>
    /// Runs yt-dlp (with the deployed node as its script runtime) with the given arguments and keeps what it printed: Output holds its standard
    /// output and Error its error output, lines joined by new lines.
    /// </summary>
    public class YtdlpWrapperRaw
    {
        public const string ToolFileName = "yt-dlp.exe";

        public YtdlpWrapperRaw()
        {
            Output = new StringBuilder();
            Error = new StringBuilder();
        }

        public StringBuilder Output { get; private set; }

        public StringBuilder Error { get; private set; }

        public int ExitCode { get; private set; }

        public static string ToolPath
        {
            get { return ToolDeployer.GetToolPath(ToolFileName); }
        }

        public static bool EnsureToolDeployed()
        {
            return ToolDeployer.EnsureDeployed(ToolFileName);
        }

        /// <summary>
        /// Runs the tool and waits until it ends. Output and Error are cleared first.
        /// </summary>
        public int ExecuteSync(string arguments)
        {
            Output.Clear();
            Error.Clear();
            // yt-dlp is told where the deployed node is, for the sites' script challenges.
            if (System.IO.File.Exists(NodeWrapper.ToolPath))
                arguments = "--js-runtimes \"node:" + NodeWrapper.ToolPath + "\" " + arguments;
            var startInfo = new ProcessStartInfo(ToolPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            try
            {
                using (var process = new Process { StartInfo = startInfo })
                {
                    process.OutputDataReceived += (s, e) => Append(Output, e.Data);
                    process.ErrorDataReceived += (s, e) => Append(Error, e.Data);
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    ExitCode = process.ExitCode;
                }
            }
            catch (Exception e)
            {
                Append(Error, "ERROR: " + e.Message);
                ExitCode = -1;
            }
            return ExitCode;
        }

        private static void Append(StringBuilder target, string line)
        {
            if (line == null)
                return;
            lock (target)
            {
                if (target.Length > 0)
                    target.Append('\n');
                target.Append(line);
            }
        }
    }
}
