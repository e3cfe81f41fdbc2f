/*
 * Main WPF application class: it sets up process-wide services and the tray icon during
 * construction, and tears them down again in the Exit handler. The constructor deletes leftover
 * files and shows a splash window on its own STA thread, blocking until that window exists. It
 * then creates the cache, builds the tray icon with its licence-dependent menu, and deploys helper
 * tools. OnStartup starts the analytics session and a generic host running two hosted services;
 * App_Exit ends both, cancels running tasks, cleans temporary files and saves state. Tray and
 * balloon clicks are only re-raised as events for other code to handle, and skins switch by
 * rebuilding the application resource dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using GameAnalyticsSDK.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using VD.Core;
using VD.Core.Cache;
using VD.Core.Common;
using VD.Core.Enums;
using VD.Core.ErrorManagement;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Services;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video.Cache;
using PelsaRex;
using PelsaRex.Instrumentation;
using PelsaRex.Instrumentation.Cache;
using PelsaRex.Instrumentation.Garbage;
using static PelsaRex.Licensing.LicenseFactory;
using PelsaRex.Services;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Skin;
using PelsaRex.Wrapper;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ToolTipIcon = System.Windows.Forms.ToolTipIcon;

namespace PelsaRex {
public partial class App : Application, IDisposable {
	/// <summary>
	/// Base MahApps style dictionaries, merged again ahead of the skin dictionary every time a skin
	/// is applied.
	/// </summary>
	private static readonly string[] predefined_resources = new string[5] {
		"pack://application:,,,/MahApps.Metro;component/Styles/Controls.xaml",
		"pack://application:,,,/MahApps.Metro;component/Styles/Fonts.xaml",
		"pack://application:,,,/MahApps.Metro;component/Styles/Colors.xaml",
		"pack://application:,,,/MahApps.Metro;component/Styles/Accents/Blue.xaml",
		"pack://application:,,,/MahApps.Metro;component/Styles/Accents/BaseLight.xaml"
	};

	/// <summary>
	/// Splash window created on the splash thread; it stays null when splash creation failed or was
	/// skipped, so HideCustomSplashScreen then does nothing.
	/// </summary>
	public static ISplashScreen CustSplashScreen;

	private ApplicationSettings _applicationSettings;

	private IContainer _components;

	private readonly GarbageFileManager _garbageManager;

	private NotifyIcon _notifyIcon;

	/// <summary>
	/// Signalled by ShowSplash once the splash window is shown or has failed, releasing the
	/// constructor, which waits on it.
	/// </summary>
	private ManualResetEvent _resetSplashCreated;

	private SkinResourceDictionary _sources;

	private SplashScreen _splashScreen;

	private Thread _splashThread;

	/// <summary>
	/// Balloon display time in milliseconds, used by both DisplayBalloonTip overloads.
	/// </summary>
	private const int BaloonTipTimeout = 5000;

	// 托管宿主（用于跟随主程序一起启动/停止 PackageUpdaterHostedService / TimeToLiveHostedService）
	public static IHost AppHost { get; private set; }

	public static Skin Skin { get; set; } = Skin.LightBlue;

	/// <summary>
	/// Reads ApplicationSettings.Instance on first use and keeps that reference afterwards.
	/// </summary>
	private ApplicationSettings AppSettings => _applicationSettings ?? (_applicationSettings = ApplicationSettings.Instance);

	public static string Version {
		get {
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			return StringHelper.RemoveFromEnd(entryAssembly.GetName().Version.ToString(), ".0");
		}
	}

	/// <summary>
	/// Builds the path fresh on each read as the "PelsaRex" folder under the user's local
	/// application data; nothing here creates it.
	/// </summary>
	public string ApplicationDataFolder {
		get {
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelsaRex");
			return folder;
		}
	}

	public ICache CacheManager {
		get;
		set;
	}

	public bool IsMainFormActive {
		get;
		set;
	}

	public object NotificationTag {
		get {
			return _notifyIcon.Tag;
		}
		set {
			_notifyIcon.Tag = value;
		}
	}

	public string RunOnExit {
		get;
		set;
	}

	public IList<string> StartupConversionPath {
		get;
		protected set;
	} = new List<string>();

	public string StartupConversionProfileId {
		get;
		set;
	}

	public string StartupDownloadUrl {
		get;
		set;
	}

	public bool StartMinimized {
		get;
		set;
	}

	public bool UpdateNotificationBaloonDisplayed {
		get;
		set;
	}

	/// <summary>
	/// Each tray event below is raised by a one-line relay handler, with the menu item or icon as
	/// sender; nothing is raised when there are no subscribers.
	/// </summary>
	public event EventHandler NotificationBaloonClick;

	public event EventHandler NotificationIconClick;

	public event EventHandler NotificationIconExitClick;

	public event EventHandler NotificationIconHideClick;

	public event EventHandler NotificationIconMaximizeClick;

	public event EventHandler NotificationIconSchedulerClick;

	public event EventHandler NotificationIconUpdatesClick;

	public event EventHandler NotificationIconVisitSiteClick;

	public App() {
		try {
			DispatcherUnhandledException += App_DispatcherUnhandledException;
			Exit += App_Exit;
			// A failed delete is ignored, so a locked VD.Core_Old.dll stays in place until a later
			// start removes it.
			string oldCorePath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "VD.Core_Old.dll");
			if (File.Exists(oldCorePath)) {
				try {
					File.Delete(oldCorePath);
				}
				catch {
				}
			}
			NativeImplementation.IPAddressManager = NetworkManager.Instance;
			_garbageManager = GarbageFileManager.Instance;
			string location = Assembly.GetExecutingAssembly().Location;
			location = Path.GetDirectoryName(location);
			// FFmpeg binaries are expected in an "ffmpeg32" folder beside the executing assembly;
			// FFME loads them from that directory.
			string ffmpegPath = location + "\\ffmpeg32";
			Unosquare.FFME.Library.FFmpegDirectory = ffmpegPath;
			CleanThumbnails();
			// Blocks until the splash thread has shown its window or failed, so the steps below
			// run while the splash is visible.
			ShowCustomSplashScreen();
			CacheManager = new TelmeLinCache(ApplicationSettings.CacheLocation);
			// The tray menu asks the licence about the scheduler, so the host is set before it.
			FunctionalityManagementCore.Instance.HostAssembly = Assembly.GetExecutingAssembly();
			AppendTrayIcon();
			YtdlpWrapperRaw.EnsureToolDeployed();
			NodeWrapper.EnsureToolDeployed();
		}
		catch (Exception e) {
			// Any failure is logged and swallowed, so the App object still exists and may hold
			// null for the tray icon or cache.
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App()", e);
		}
	}

	/// <summary>
	/// Every dispatcher exception is logged and reported to analytics, but only those from
	/// PresentationFramework are marked handled so the app keeps running; all others keep WPF's
	/// default handling, which ends the process.
	/// </summary>
	private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
		VD.Core.ErrorManagement.Logger.Instance.FatalException("App crashed", e.Exception);
		GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "App.xaml.cs.App_DispatcherUnhandledException: " + e.Exception?.ToString());
		if (e.Exception.Source == "PresentationFramework") {
			e.Handled = true;
		}
	}

	/// <summary>
	/// Only LightBlue and Dark rebuild resources; any other value just updates the static Skin
	/// property.
	/// </summary>
	public void ChangeSkin(Skin newSkin) {
		Skin = newSkin;
		switch (newSkin) {
			case Skin.LightBlue:
				ApplyResources(_sources.LightBlueSource);
				break;
			case Skin.Dark:
				ApplyResources(_sources.DarkSource);
				break;
		}
	}

	protected void AppendContextMenu() {
		if (_notifyIcon == null) {
			return;
		}
		// The menu is rebuilt from scratch on each call, so licence checks inside
		// InitNotificationIconItems are evaluated again.
		_notifyIcon.ContextMenu = InitNotificationIconItems();
	}

	private void AppendMenuItem(ContextMenu contextMenu, string caption, EventHandler handler) {
		MenuItem menuItem = new MenuItem {
			Text = caption
		};
		menuItem.Click += handler;
		contextMenu.MenuItems.Add(menuItem);
	}

	private void AppendTrayIcon() {
		Uri uriResource = new Uri("/images/vdicon.ico", UriKind.RelativeOrAbsolute);
		_components = new System.ComponentModel.Container();
		// Created inside the _components container, so disposing the container also disposes the
		// icon; the 16×16 size selects that image from the .ico resource.
		_notifyIcon = new NotifyIcon(_components) {
			BalloonTipTitle = "ApplicationName".GetString(),
			Text = "ApplicationName".GetString(),
			Icon = new Icon(GetResourceStream(uriResource).Stream, new System.Drawing.Size(16, 16))
		};
		_notifyIcon.Click += notifyIcon_Click;
		_notifyIcon.Visible = true;
		_notifyIcon.BalloonTipClicked += notifyIcon_BalloonTipClicked;
		AppendContextMenu();
	}

	/// <summary>
	/// Copies the loaded dictionary's merged dictionaries and top-level keys into the application
	/// resources; a key already present is overwritten, so dictionaries applied later win.
	/// </summary>
	private void ApplyResource(Uri src) {
		ResourceDictionary resourceDictionary = new ResourceDictionary {
			Source = src
		};
		foreach (ResourceDictionary mergedDictionary in resourceDictionary.MergedDictionaries) {
			base.Resources.MergedDictionaries.Add(mergedDictionary);
		}
		foreach (object key in resourceDictionary.Keys) {
			base.Resources[key] = resourceDictionary[key];
		}
	}

	/// <summary>
	/// Clears all resources first, then adds the MahApps defaults and finally the skin, so skin
	/// keys override the base styles and no keys from the previous skin survive.
	/// </summary>
	private void ApplyResources(Uri src) {
		base.Resources.Clear();
		base.Resources.MergedDictionaries.Clear();
		MergeDefaultResources();
		ApplyResource(src);
	}

	/// <summary>
	/// Deletes .jpg files directly in LocalAppData (the extension check is case-insensitive through
	/// ToLower) and every file in its Thumbnails subfolder; subfolders are not entered and locked
	/// files are skipped silently.
	/// </summary>
	private void CleanThumbnails() {
		string[] files = Directory.GetFiles(ApplicationSettings.LocalAppData);
		foreach (string file in files) {
			if (file.ToLower().EndsWith(".jpg")) {
				try {
					File.Delete(file);
				}
				catch {
				}
			}
		}
		string thumbnailsFolder = Path.Combine(ApplicationSettings.LocalAppData, "Thumbnails");
		if (Directory.Exists(thumbnailsFolder)) {
			string[] files2 = Directory.GetFiles(thumbnailsFolder);
			string[] array = files2;
			foreach (string thumbnail in array) {
				try {
					File.Delete(thumbnail);
				}
				catch {
				}
			}
		}
	}

	/// <summary>
	/// Deletes files whose names contain "-Frag" (case-sensitive) from the PHP folder beside the
	/// executable; the first failing delete throws out of the loop and the rest remain.
	/// </summary>
	private void DeleteAdobePhpFragmets() {
		string phpFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\PHP\\";
		if (Directory.Exists(phpFolder)) {
			DirectoryInfo directoryInfo = new DirectoryInfo(phpFolder);
			List<FileInfo> list = directoryInfo.GetFiles().Where((FileInfo t) => t.Name.Contains("-Frag")).ToList();
			for (int index = list.Count - 1; index >= 0; index--) {
				FileInfo fileInfo = list[index];
				fileInfo.Delete();
			}
		}
	}

	/// <summary>
	/// Hiding the icon before disposing removes it from the tray at once; errors are swallowed
	/// because this runs during exit.
	/// </summary>
	private void DisposeNotifyIcon() {
		try {
			if (_notifyIcon != null) {
				_notifyIcon.Visible = false;
				_notifyIcon.Dispose();
				_notifyIcon = null;
			}
			if (_components != null) {
				_components.Dispose();
			}
		}
		catch {
		}
	}

	/// <summary>
	/// Clearing the tag and the update flag makes this balloon read as a plain message to
	/// NotificationBaloonClick listeners that check NotificationTag or
	/// UpdateNotificationBaloonDisplayed.
	/// </summary>
	public void DisplayBalloonTip(string title, string message, ToolTipIcon icon) {
		UpdateNotificationBaloonDisplayed = false;
		_notifyIcon.Tag = null;
		_notifyIcon.ShowBalloonTip(BaloonTipTimeout, title, message, icon);
	}

	/// <summary>
	/// Same as the overload above, with the localized application name as title and the Info icon.
	/// </summary>
	public void DisplayBalloonTip(string message) {
		UpdateNotificationBaloonDisplayed = false;
		_notifyIcon.Tag = null;
		_notifyIcon.ShowBalloonTip(BaloonTipTimeout, "ApplicationName".GetString(), message, ToolTipIcon.Info);
	}

	/// <summary>
	/// Most steps run in their own try block, so one failing step (for example a settings save)
	/// does not stop the later cleanup, host shutdown or RunOnExit launch.
	/// </summary>
	protected void App_Exit(object sender, ExitEventArgs e) {
		try {
			GameAnalyticsSessionEnd();
		}
		catch {
		}
		try {
			DisposeNotifyIcon();
		}
		catch {
		}
		// Only tasks in Canceling, MediaCreationInterrupting or Started are cancelled; ToList
		// takes a snapshot, so the loop is unaffected if Cancel changes the task collection.
		List<VD.Core.Tasks.Task> activeTasks = TaskManager.Instance.Tasks.Where((VD.Core.Tasks.Task t) => t.Status == VD.Core.Enums.TaskStatus.Canceling || t.Status == VD.Core.Enums.TaskStatus.MediaCreationInterrupting || t.Status == VD.Core.Enums.TaskStatus.Started).ToList();
		foreach (VD.Core.Tasks.Task item in activeTasks) {
			try {
				item.Cancel();
			}
			catch {
			}
		}
		CleanThumbnails();
		try {
			VideoCache.DeleteTempFiles();
		}
		catch (Exception ex) {
			Exception cacheException = ex;
			VD.Core.ErrorManagement.Logger.Instance.ErrorException("App_Exit", cacheException);
		}
		try {
			ApplicationSettings.Instance.Save();
		}
		catch (Exception ex2) {
			Exception ex = ex2;
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App_Exit: Saving settings exception", ex);
		}
		try {
			DeleteAdobePhpFragmets();
		}
		catch (Exception ex3) {
			Exception ex = ex3;
			VD.Core.ErrorManagement.Logger.Instance.ErrorException("App_Exit: Deletion adobe fragments exception", ex);
		}
		try {
			CompletedOperationsManager.Instance.Save();
		}
		catch (Exception ex4) {
			Exception ex = ex4;
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App_Exit: Saving operations stat exception", ex);
		}
		try {
			_garbageManager.Dispose();
		}
		catch (Exception ex5) {
			Exception ex = ex5;
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App_Exit: Cleaning garbage exception", ex);
		}
		// 停止托管服务（当主程序退出时）
		try {
			// Waits here inside the Exit handler for the hosted services to stop, so that the code
			// after it still runs before the process ends.
			System.Threading.Tasks.Task.Run(() => AppHost.StopAsync()).GetAwaiter().GetResult();
			AppHost.Dispose();
		}
		catch (Exception ex6) {
			Exception ex = ex6;
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App_Exit: Stoping Hosted Services", ex);
		}
		try {
			if (!string.IsNullOrEmpty(RunOnExit)) {
				// RunOnExit is split around " /": with no command part the whole string is run
				// without arguments; otherwise the part after it has its "/" put back, so a
				// returned "s" is passed as "/s".
				string cmd = RunOnExit.JustBefore(" /");
				string cmdParams = null;
				if (string.IsNullOrEmpty(cmd)) {
					cmd = RunOnExit;
				}
				else {
					cmdParams = RunOnExit.JustAfter(" /");
				}
				Process.Start(cmd, (!string.IsNullOrEmpty(cmdParams)) ? ("/" + cmdParams) : null);
			}
		}
		catch (Exception ex7) {
			Exception ex = ex7;
			VD.Core.ErrorManagement.Logger.Instance.FatalException("App_Exit: Runing on exit exception", ex);
		}
	}

	/// <summary>
	/// The relay handlers below forward the original sender and arguments to the matching public
	/// event unchanged.
	/// </summary>
	protected void NotificationIconExitItem_Click(object sender, EventArgs e) {
		this.NotificationIconExitClick?.Invoke(sender, e);
	}

	protected void NotificationIconMaximizeItem_Click(object sender, EventArgs e) {
		this.NotificationIconMaximizeClick?.Invoke(sender, e);
	}

	protected void NotificationIconSchedulerItem_Click(object sender, EventArgs e) {
		this.NotificationIconSchedulerClick?.Invoke(sender, e);
	}

	protected void NotificationIconShowHideItem_Click(object sender, EventArgs e) {
		this.NotificationIconHideClick?.Invoke(sender, e);
	}

	protected void NotificationIconUpdatesItem_Click(object sender, EventArgs e) {
		this.NotificationIconUpdatesClick?.Invoke(sender, e);
	}

	protected void NotificationIconVisitSiteItem_Click(object sender, EventArgs e) {
		this.NotificationIconVisitSiteClick?.Invoke(sender, e);
	}

	protected void notifyIcon_BalloonTipClicked(object sender, EventArgs e) {
		this.NotificationBaloonClick?.Invoke(sender, e);
	}

	/// <summary>
	/// async void lets startup return to the dispatcher while hosted services start; errors after
	/// the await are caught below and logged instead of reaching the dispatcher handler.
	/// </summary>
	protected override async void OnStartup(StartupEventArgs e) {
		base.OnStartup(e);
		// Set before the try block so ChangeSkin has sources even if analytics or host startup
		// fails.
		_sources = new SkinResourceDictionary(new Uri("Themes/Generic.xaml", UriKind.Relative), new Uri("Themes/Generic.xaml", UriKind.Relative));
		try {
			// 1) 初始化分析与会话
			InitGameAnalytics();
			GameAnalyticsSessionStart();

			// 2) 构建主机（从命令行参数读取 --key=value 作为配置），并注册受管托管服务
			AppHost = Host.CreateDefaultBuilder(e.Args)
						 .ConfigureServices((context, services) => {
							 // 包更新服务
							 services.AddHostedService<PackageUpdaterHostedService>();
							 // 后台 TTL 清理
							 services.AddHostedService<TimeToLiveHostedService>();
						 })
						 .Build();

			// 3) 启动托管服务（不阻塞 UI）
			await AppHost.StartAsync();
		}
		catch (Exception exec) {
			LogManager.Instance.Add(new LogItem {
				Exception = exec,
				Type = LogItemType.Error,
				Description = exec.Message
			});
		}
	}

	private void MergeDefaultResources() {
		string[] array = predefined_resources;
		foreach (string src in array) {
			ApplyResource(new Uri(src, UriKind.Absolute));
		}
	}

	private void notifyIcon_Click(object sender, EventArgs e) {
		this.NotificationIconClick?.Invoke(sender, e);
	}

	private void SetUILanguage(string language) {
		if (!string.IsNullOrEmpty(language)) {
			LocalizationManager.UICulture = new System.Globalization.CultureInfo(language);
		}
		else {
			LocalizationManager.UICulture = System.Globalization.CultureInfo.InstalledUICulture;
		}
	}

	/// <summary>
	/// The /nosplash and /silent switches are matched exactly and case-sensitively against the
	/// process arguments.
	/// </summary>
	public void ShowCustomSplashScreen() {
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		bool noSplash = commandLineArgs.Contains("/nosplash") || commandLineArgs.Contains("/silent");
		try {
			if (!noSplash) {
				_resetSplashCreated = new ManualResetEvent(initialState: false);
				// An unknown language name makes CultureInfo throw, which lands in the catch below
				// and shows the static WPF splash image instead.
				SetUILanguage(ApplicationSettings.Instance.Language);
				object splashMessage = LocalizationManager.ResourceManager.GetString("SplashMessage");
				_splashThread = new Thread(() => ShowSplash(null));
				// The splash window needs its own STA thread with a running dispatcher; making it
				// a background thread keeps it from holding the process open at exit.
				_splashThread.SetApartmentState(ApartmentState.STA);
				_splashThread.IsBackground = true;
				_splashThread.Name = "Splash Screen";
				_splashThread.Start();
				_resetSplashCreated.WaitOne();
			}
		}
		catch (Exception e) {
			VD.Core.ErrorManagement.Logger.Instance.ErrorException("ShowCustomSplashScreen exception", e);
			if (!noSplash) {
				_splashScreen = new SplashScreen("/images/gui/splash.png");
				// autoClose false keeps this fallback image on screen until it is closed
				// explicitly rather than when the main window loads.
				_splashScreen.Show(autoClose: false);
			}
		}
	}

	/// <summary>
	/// Runs on the splash thread: after Show it signals the waiting constructor and then
	/// Dispatcher.Run pumps this thread's messages until that dispatcher is shut down.
	/// </summary>
	private void ShowSplash(object splashmsg) {
		VD.Core.ErrorManagement.Logger.Instance.Trace("ShowSplash");
		try {
			CustomSpashScreen customSpashScreen = new CustomSpashScreen();
			CustSplashScreen = customSpashScreen;
			try {
				if (splashmsg != null) {
					CustSplashScreen.AddMessage(splashmsg.ToString());
				}
			}
			catch {
			}
			customSpashScreen.Show();
			_resetSplashCreated.Set();
			System.Windows.Threading.Dispatcher.Run();
		}
		catch (Exception item) {
			LogManager.Instance.Add(new LogItem {
				Exception = item,
				Type = LogItemType.Error,
				Description = item.Message
			});
			// Dropped so that LoadComplete does not wait on this thread's dispatcher, which no
			// longer runs.
			CustSplashScreen = null;
			// Also signalled on failure so the constructor's WaitOne never blocks forever.
			_resetSplashCreated.Set();
		}
	}

	public void ProcessHistoryCatcherSettings() {
		if (!FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.BrowserIntegration, showPopup: false)) {
			return;
		}
		ApplicationSettings instance = ApplicationSettings.Instance;
		// LHDT is read as a date; with LHDT four days back, TotalDays is 4 ≥ 3, so the method
		// returns when HistoryCatcher is unavailable.
		if (instance.LHDT.HasValue && (DateTime.Now - Convert.ToDateTime(instance.LHDT)).TotalDays >= 3.0 && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.HistoryCatcher, showPopup: false)) {
			return;
		}
		if (instance.LNH >= 3 && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.HistoryCatcher, showPopup: false)) {
			return;
		}
		if (!AppSettings.EnableHistoryCatcher) {
		}
	}

	/// <summary>
	/// Uses the title set in AppendTrayIcon with a 2000 ms timeout, and resets the update flag like
	/// DisplayBalloonTip.
	/// </summary>
	public void ShowFirstTimeNotification() {
		if (_notifyIcon != null) {
			UpdateNotificationBaloonDisplayed = false;
			_notifyIcon.BalloonTipText = "ClickToOpenMainForm".GetString();
			_notifyIcon.ShowBalloonTip(2000);
		}
	}

	/// <summary>
	/// Manual session handling means sessions only start and end through the two methods below,
	/// called from OnStartup and App_Exit; IsGenuine is checked before the trial state, so a
	/// genuine licence always reports "Plus".
	/// </summary>
	public static void InitGameAnalytics() {
		GameAnalytics.ConfigureBuild(Version);
		GameAnalytics.SetEnabledManualSessionHandling(enabled: true);
		if (LicenseHelper.IsGenuine) {
			GameAnalytics.SetCustomDimension01("Plus");
		}
		else if (LicenseHelper.IsTrialActivated) {
			GameAnalytics.SetCustomDimension01("Trial");
		}
		else {
			GameAnalytics.SetCustomDimension01("Basic");
		}
		GameAnalytics.SetEnabledInfoLog(enabled: true);
		GameAnalytics.Initialize("YOUR_GAME_KEY", "YOUR_SECRET_KEY");
	}

	public static void GameAnalyticsSessionStart() {
		GameAnalytics.StartSession();
	}

	public static void GameAnalyticsSessionEnd() {
		GameAnalytics.EndSession();
		GameAnalytics.OnQuit();
	}

	/// <summary>
	/// Exceptions from LoadComplete are logged only at debug level and never reach the caller.
	/// </summary>
	public void HideCustomSplashScreen() {
		try {
			if (CustSplashScreen != null) {
				CustSplashScreen.LoadComplete();
			}
		}
		catch (Exception e) {
			VD.Core.ErrorManagement.Logger.Instance.DebugException("HideSplashScreen", e);
		}
	}

	/// <summary>
	/// The scheduler item appears only when the licence allows ScheduleTasks; "-" entries become
	/// separators in a WinForms context menu.
	/// </summary>
	private System.Windows.Forms.ContextMenu InitNotificationIconItems() {
		ContextMenu contextMenu = new ContextMenu();
		if (FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.ScheduleTasks, showPopup: false)) {
			AppendMenuItem(contextMenu, "ScheduleEnable".GetString(), NotificationIconSchedulerItem_Click);
		}
		contextMenu.MenuItems.Add("-");
		AppendMenuItem(contextMenu, "CheckForUpdates".GetString(), NotificationIconUpdatesItem_Click);
		AppendMenuItem(contextMenu, "VisitOurWebsite".GetString(), NotificationIconVisitSiteItem_Click);
		contextMenu.MenuItems.Add("-");
		AppendMenuItem(contextMenu, "ShowHideWindow".GetString(), NotificationIconShowHideItem_Click);
		AppendMenuItem(contextMenu, "MaximizeWindow".GetString(), NotificationIconMaximizeItem_Click);
		AppendMenuItem(contextMenu, "Exit".GetString(), NotificationIconExitItem_Click);
		return contextMenu;
	}

	/// <summary>
	/// Disposing the container also disposes the tray icon created inside it.
	/// </summary>
	public void Dispose() {
		if (_components != null) {
			_components.Dispose();
		}
	}
}
}
