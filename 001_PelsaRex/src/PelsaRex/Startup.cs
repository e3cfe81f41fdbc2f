using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using VD.Core.Common;
using VD.Core.ErrorManagement;
using VD.Core.Settings;
using VD.Core.Conversion;
using VD.Core.Localization;
using PelsaRex.Ads;
using PelsaRex.Instrumentation;
using PelsaRex.Native;

namespace PelsaRex
{
    public class Startup
    {
        private static readonly string appGuid = "e98c5bc7-4668-4ca8-b4f6-1a06861ffd42";
        public static readonly string PARAM_SETRUNONSTARTUP = "-ias";
        public const string PARAM_CONVERTIONPROFILE = "/profile";
        public const string PARAM_CONVERTIONPROFILE_ID = "/profileid";
        public const string PARAM_START_MINIMIZED = "/minimize";
        public const string PARAM_FILE = "/file";
        public const string PARAM_SETNORUNONSTARTUP = "-ras";

        private static bool StartMinimized { get; set; }

        [STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        public static void Main(string[] args)
        {
            try
            {
                // Counts processes with the same file name as the running executable, this one
                // included, so more than one means another copy exists and a launch without
                // arguments quits silently.
                if ((args == null || args.Length == 0) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location)).Count() > 1)
                {
                    // an instance already exists
                    return;
                }

                InitNativeMethods();
                HandleStartup(args);
            }
            catch (Exception e)
            {
                Logger.Instance.FatalException("App crashed", e);
            }
        }

        private static void InitNativeMethods()
        {
            NativeImplementation.FileAccess = new NativeFileAccess();
            NativeImplementation.VideoConverterProvider = new VideoConverterProvider();
            NativeImplementation.TalviNiaTokenCryptor = new TalviNiaTokenCryptor();
            NativeImplementation.CompletedOperationsManager = new CompletedOperationsManager();
            NativeImplementation.OSFunctionProvider = new OSFunctionProvider();
        }

        private static void BringWindowToFront(IntPtr wdwIntPtr)
        {
            var placement = default(Win32.Windowplacement);
            Win32.GetWindowPlacement(wdwIntPtr, ref placement);

            // A minimised window is restored first, because bringing it forward alone would leave
            // it minimised.
            if (placement.showCmd == 2) // SW_SHOWMINIMIZED
            {
                Win32.ShowWindow(wdwIntPtr, 9);  // SW_RESTORE
                Win32.ShowWindow(wdwIntPtr, 1);  // SW_SHOWNORMAL
            }

            Win32.SetForegroundWindow(wdwIntPtr);  // Bring to the front
        }

        private static bool DetectCustomMessageBox()
        {
            return false;
        }

        private static IntPtr GetWindowHandle()
        {
            // The window is found by its localised title, so this only works while the running
            // copy shows the same title text.
            var wdwIntPtr = Win32.FindWindow(null, LocExtension.GetString("ApplicationName"));

            return wdwIntPtr;
        }

        private static void HandleStartup(string[] args)
        {
            try
            {
                // The name has the Global prefix, so one copy is kept across all user sessions,
                // not just the current one.
                using (var appSingleton = new Mutex(false, "Global\\" + appGuid))
                {
                    var hasStarted = false;
                    // A zero timeout only tests ownership; failing means another process holds the
                    // mutex.
                    if (!appSingleton.WaitOne(0, false))
                    {
                        // This code section means that app has a running instance
                        if (args == null || args.Length == 0)
                        {
                            if (!DetectCustomMessageBox())
                            {
                                // A one-shot flag lets a single relaunch start while the old copy
                                // is still running; it is cleared and saved so the next plain
                                // launch shows the existing window instead.
                                if (ApplicationSettings.Instance.RelaunchAllowed)
                                {
                                    ApplicationSettings.Instance.RelaunchAllowed = false;
                                    ApplicationSettings.Instance.Save();
                                }
                                else
                                {
                                    try
                                    {
                                        ShowAppWindow();
                                    }
                                    catch { }
                                    // With no arguments and no permitted relaunch, this launch
                                    // just asks the running copy to show itself and exits, even
                                    // when that request fails.
                                    return;
                                }
                            }
                        }
                        else if (args.Length != 0)
                        {
                            // The launch-at-login switches only change the setting and end this
                            // launch; other arguments are forwarded to the running copy.
                            hasStarted = HandleStartupOption(args);
                            if (!hasStarted)
                            {
                                return;
                            }

                            SendUrlToActiveApplication(args);
                            return;
                        }
                    }

                    // Startup continues here after a permitted relaunch or when no copy is
                    // running; a launch-at-login switch still stops it.
                    hasStarted = HandleStartupOption(args);
                    if (hasStarted)
                    {
                        StartApplication(args);
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    Logger.Instance.FatalException("VD crashed on start", e);
                }
                catch
                {
                }
            }
        }

        private static void HandleStartupArgs(App app, string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            // A first argument without a slash is taken as a download URL, and any later arguments
            // are ignored.
            if (!args[0].StartsWith("/"))
            {
                // URL to download need to be in args[0]
                app.StartupDownloadUrl = args[0];
                return;
            }

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case PARAM_CONVERTIONPROFILE:
                        // A switch given as the last argument has no value and is skipped.
                        if (i + 1 >= args.Length)
                        {
                            break;
                        }

                        string paramName = args[++i];
                        if (!string.IsNullOrEmpty(paramName) && paramName.StartsWith("\""))
                        {
                            var withQuotation = paramName.EndsWith("\"");
                            if (withQuotation)
                            {
                                // Strips one pair of surrounding quotes, so "\"My Profile\""
                                // becomes "My Profile"; a lone opening quote is kept.
                                paramName = paramName.Substring(1, paramName.Length - 2);
                            }
                        }

                        // The profile is looked up by name and its identity stored, so /profile
                        // and /profileid end up in the same field; a later one overrides an
                        // earlier one.
                        var profile = ConversionProfileManager.Instance.Find(paramName);
                        app.StartupConversionProfileId = profile?.Identity;
                        break;
                    case PARAM_CONVERTIONPROFILE_ID:
                        if (i + 1 >= args.Length)
                        {
                            break;
                        }

                        string paramId = args[++i];

                        if (!string.IsNullOrEmpty(paramId) && paramId.StartsWith("\""))
                        {
                            var withQuotation = paramId.EndsWith("\"");
                            if (withQuotation)
                            {
                                paramId = paramId.Substring(1, paramId.Length - 2);
                            }
                        }

                        app.StartupConversionProfileId = paramId;
                        break;
                    case PARAM_FILE:
                        if (i + 1 >= args.Length)
                        {
                            break;
                        }

                        var paramValue = args[++i];
                        if (!string.IsNullOrEmpty(paramValue) && paramValue.StartsWith("\""))
                        {
                            var withQuotation = paramValue.EndsWith("\"");
                            if (withQuotation)
                            {
                                paramValue = paramValue.Substring(1, paramValue.Length - 2);
                            }
                        }

                        // /file may be repeated; each path is added in order.
                        app.StartupConversionPath.Add(paramValue);
                        break;
                    case PARAM_START_MINIMIZED:
                        app.StartMinimized = true;
                        break;
                }
            }
        }

        private static bool HandleStartupOption(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return true;
            }

            for (var i = 0; i < args.Length; i++)
            {
                // The first launch-at-login switch found wins, and its change is not saved here.
                if (args[i] == Startup.PARAM_SETRUNONSTARTUP)
                {
                    ApplicationSettings.Instance.LaunchAtStartup = true;
                    return false;
                }
                else if (args[i] == Startup.PARAM_SETNORUNONSTARTUP)
                {
                    ApplicationSettings.Instance.LaunchAtStartup = false;
                    return false;
                }
            }

            return true;
        }

        private static void SendData(IntPtr hWnd, string data)
        {
            // The byte count uses the system default code page while the string itself goes in the
            // structure, so cbData is the encoded length plus one for the terminator.
            byte[] sarr = System.Text.Encoding.Default.GetBytes(data);
            int len = sarr.Length;
            Win32.COPYDATASTRUCT_STR cds;
            // Tag 100 marks the data for the receiving window's WM_COPYDATA handler.
            cds.dwData = (IntPtr)100;
            cds.lpData = data;
            cds.cbData = len + 1;
            // SendMessage waits until the receiving window has handled the data.
            Win32.SendMessage(hWnd, Win32.WM_COPYDATA, 0, ref cds);
        }

        private static void SendUrlToActiveApplication(string[] args)
        {
            IntPtr wdwIntPtr = GetWindowHandle();

            var sb = new System.Text.StringBuilder();
            foreach (var p in args)
            {
                // Arguments are joined with single spaces and lose their original quoting, so the
                // receiver has to split them again.
                sb.AppendFormat(" {0}", p);
            }

            SendData(wdwIntPtr, sb.ToString().Trim());
        }

        private static void ShowAppWindow()
        {
            using (var pipeClient = new NamedPipeClientStream(".", "\\\\.\\pipe\\vd_f83c137c-ea9f-4556-b5ef-c6cfb3611f40", PipeDirection.Out))
            {
                // Connect has no timeout and waits until the running copy opens the pipe.
                pipeClient.Connect();

                using (var sw = new StreamWriter(pipeClient))
                {
                    sw.WriteLine("showwindow");
                    sw.Flush();
                }
            }
        }

        private static void StartApplication(string[] args)
        {
            GC.Collect();
            AdsHelper.ParseCountryCode();

            var app = new App();
            // Arguments must be applied before InitializeComponent and Run so the startup URL,
            // profile and files are in place when the app starts.
            HandleStartupArgs(app, args);

            app.InitializeComponent();
            app.Run();
        }

        private static void TerminateAllInstances(bool ignoreCurrentProcess)
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process p in processes)
            {
                // With ignoreCurrentProcess false, this process is killed as well.
                if (p.Id == currentProcess.Id && ignoreCurrentProcess)
                {
                    continue;
                }

                p.Kill();
            }
        }

        private static void UpgradeApplication(string data)
        {
            IntPtr wdwIntPtr = GetWindowHandle();

            SendData(wdwIntPtr, data);
        }
    }
}
