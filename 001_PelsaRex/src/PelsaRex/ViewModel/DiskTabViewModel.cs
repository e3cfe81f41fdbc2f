/*
 * Drives a two-pane disk browser and starts local media conversions from it. The first pane
 * (RootItems) holds favorites and drives, or the contents of one folder; the second pane
 * (SecondaryList, shown through the filtered SecondaryItems view) holds the children of the first
 * pane's selection. Opening a folder in the second pane calls MoveDeeper, which pushes the current
 * first selection onto _historyStack and promotes the second list into the first; MoveUpper pops
 * that stack and rebuilds the first pane through ParentOfRootItems and SetRootItems. The convert
 * commands gather FileRecords into InitConversion, which applies the profile and daily-count
 * checks, queues tasks with TaskManager and raises SwitchToDownloadPanel. The chosen profile group
 * and the favorites list are kept in ApplicationSettings.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VD.Core;
using VD.Core.Conversion;
using VD.Core.Enums;
using VD.Core.FunctionalityManagement;
using VD.Core.Helpers;
using VD.Core.Localization;
using VD.Core.Settings;
using PelsaRex.UI.Disk;
using PelsaRex.Instrumentation;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using GameAnalyticsSDK.Net;
using VD.Core.Common;
using VD.Core.Models;
using VD.Core.Tasks;

namespace PelsaRex.ViewModel
{
    public class DiskTabViewModel : BasicTabViewModel
    {
        #region Const
        /// <summary>
        /// Upper bound on the file length IsMediaFile accepts; at long.MaxValue it admits any
        /// length, so only _minSize really filters.
        /// </summary>
        private const long _maxSize = long.MaxValue;
        /// <summary>
        /// Files shorter than 8 bytes are not treated as media, so they are hidden from the panes
        /// and cannot be converted.
        /// </summary>
        private const long _minSize = 8;
        #endregion

        #region Private Fields

        private ProfileGroup _profileGroup = null;
        /// <summary>
        /// Each MoveDeeper pushes the first-pane selection it replaces, and each MoveUpper pops one
        /// entry; CanCloseFolder is true only while the stack holds something.
        /// </summary>
        private readonly Stack<IFileSystemRecord> _historyStack = new Stack<IFileSystemRecord>();
        private Cursor _cursor;
        private bool _isContextMenuEnabled;
        private IFileSystemRecord _itemEdit;
        private string _keywordFilter;
        private bool _onlyCompatibleFiles;
        /// <summary>
        /// Folder whose parent's contents fill the first pane, or null when the first pane shows
        /// favorites and drives; MoveUpper and the refresh methods match items against its
        /// FullPath.
        /// </summary>
        private IFileSystemRecord _parentOfRootItems;
        private ICollectionView _secondaryItems;
        private ObservableCollection<IFileSystemRecord> _secondaryList = new ObservableCollection<IFileSystemRecord>();
        private FileRecord _selectedFile;
        private IFileSystemRecord _selectedItemFirst;
        private IFileSystemRecord _selectedItemSecond;
        /// <summary>
        /// Re-entrancy flag for MoveDeeper: it is false while MoveDeeper rebuilds the lists, so any
        /// nested call made by selection changes during that rebuild returns at once.
        /// </summary>
        private bool HandleSelectedItemSecondChanged = true;
        private string _warningMessage;
        private bool _warningVisibility;

        #endregion

        #region Public Properties

        public ObservableCollection<IFileSystemRecord> RootItems { get; } = new ObservableCollection<IFileSystemRecord>();

        #endregion

        #region Construction


        /// <summary>
        /// Restores the saved profile group at start-up; when the setting is empty it stores the
        /// default id first, so the lookup below always has an identity to match.
        /// </summary>
        void InitializeProfileGroup()
        {
            if (string.IsNullOrEmpty(ApplicationSettings.Instance.ConversionProfileIdentify))
            {
                ApplicationSettings.Instance.ConversionProfileIdentify = ConversionProfileManager.DEFAULT_PROFILE_ID;
                ApplicationSettings.Instance.Save();
            }

            // Assigning through the property also writes the identity back to settings and raises
            // the change notification.
            SelectedProfileGroupDisk = ConversionProfiles.Flatten(profile => profile.Groups)
                .FirstOrDefault(profile => profile.Identity == (ApplicationSettings.Instance.ConversionProfileIdentify ?? ConversionProfileManager.DEFAULT_PROFILE_ID));

            //Failsafe if premium has been removed
            if (SelectedProfileGroupDisk.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.VideoOptionPremium))
            {
                // A saved premium group that is no longer available is replaced by the default
                // group rather than left selected.
                SelectedProfileGroupDisk = ConversionProfiles.Flatten(profile => profile.Groups)
                        .FirstOrDefault(profile => profile.Identity == ConversionProfileManager.DEFAULT_PROFILE_ID);
            }
        }

        /// <summary>
        /// Order matters: the profile is restored before the PropertyChanged handler is attached,
        /// and assigning null to ParentOfRootItems builds the favorites and drives list and selects
        /// its first entry, because that setter calls SetRootItems even when the value does not
        /// change.
        /// </summary>
        public DiskTabViewModel(Window mainAppWindow)
            : base(mainAppWindow)
        {
            InitializeProfileGroup();
            this.PropertyChanged += DiskTabViewModel_PropertyChanged;
            
            InitCommands();
            ChangeViewMode();
            ParentOfRootItems = null;

            ApplicationSettings.Instance.FavoriteDiskLocations.CollectionChanged += FavoriteDiskLocations_CollectionChanged;
        }

        /// <summary>
        /// Any change to the favorites rebuilds the first pane; Dispatcher.Invoke runs the rebuild
        /// on the thread that owns the main window, whichever thread changed the collection.
        /// </summary>
        private void FavoriteDiskLocations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MainAppWindow.Dispatcher.Invoke(new Action(() =>
            {
                SetRootDriveInfo();
            }));
        }
        #endregion


        public event EventHandler<string> OpenFile;
        public event EventHandler<EventArgs<string>> OpenSettings;
        public event EventHandler SwitchToDownloadPanel;
        /// <summary>
        /// Drives the availability of the "go up" action; MoveUpper pops the history stack, so it
        /// needs at least one entry.
        /// </summary>
        public bool CanCloseFolder
        {
            get
            {
                return this._historyStack.Count > 0;
            }
        }
        /// <summary>
        /// True as soon as anything is selected in the second pane.
        /// </summary>
        public bool CanOpenFolder
        {
            get
            {
                if (SelectedItemSecond == null) return false;
                return true;
            }
        }
        public ICommand CloseFolderCommand { get; private set; }
        
        public ICommand CompleteEditCommand { get; private set; }

        /// <summary>
        /// The three visibility properties read ViewExplorerMode directly and have no notification
        /// of their own, so the view only re-reads them when it rebinds.
        /// </summary>
        public Visibility ContentViewVisibility
        {
            get { return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.Content ? Visibility.Visible : Visibility.Collapsed; }
        }
        public ICommand ConvertCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public Visibility FileViewVisibility
        {
            get { return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.DataView ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsContextMenuEnabled
        {
            get
            {
                return _isContextMenuEnabled;
            }
            set
            {
                if (_isContextMenuEnabled != value)
                {
                    _isContextMenuEnabled = value;
                    NotifyPropertyChanged("IsContextMenuEnabled");
                }
            }
        }

        public ICommand ItemActionCommand { get; private set; }

        public IFileSystemRecord ItemEdit
        {
            get { return _itemEdit; }
            set
            {
                if (_itemEdit == value) return;
                _itemEdit = value;
                NotifyPropertyChanged("ItemEdit");
            }
        }

        /// <summary>
        /// Changing the keyword does not refresh SecondaryItems by itself; the filter is
        /// re-evaluated when SearchCommand runs.
        /// </summary>
        public string KeywordFilter
        {
            get { return _keywordFilter; }
            set
            {
                _keywordFilter = value;
                NotifyPropertyChanged("KeywordFilter");
            }
        }
        public string MainButtonCaption => LocalizationManager.ResourceManager.GetString("ConvertFile");

        public bool OnlyCompatibleFiles
        {
            get { return _onlyCompatibleFiles; }
            set
            {
                _onlyCompatibleFiles = value;
                NotifyPropertyChanged("OnlyCompatibleFiles");
            }
        }

        public ICommand OpenCommand { get; private set; }
        public ICommand OpenFolderCommand { get; private set; }
        public ICommand OpenSettingsCommand { get; private set; }

        public ICommand RenameCommand { get; private set; }

        public ICommand SearchCommand { get; private set; }

        /// <summary>
        /// Created lazily over SecondaryList; every item then passes through FilterFunction before
        /// it is shown.
        /// </summary>
        public ICollectionView SecondaryItems
        {
            get
            {
                if (_secondaryItems == null)
                {
                    _secondaryItems = CollectionViewSource.GetDefaultView(SecondaryList);
                    _secondaryItems.Filter = p => { return FilterFunction((IFileSystemRecord)p); };
                }
                return _secondaryItems;
            }
        }

        public ObservableCollection<IFileSystemRecord> SecondaryList
        {
            get { return _secondaryList; }
            set
            {
                if (_secondaryList == value) return;
                _secondaryList = value;
                NotifyPropertyChanged("SecondaryList");
            }
        }

        /// <summary>
        /// Besides storing the file, the setter enables the context menu only for media files and
        /// recomputes CanDownload, which also decides MainActionCommandConditions.
        /// </summary>
        public FileRecord SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                _selectedFile = value;
                IsContextMenuEnabled = _selectedFile != null && IsMediaFile(_selectedFile);
                NotifyPropertyChanged("SelectedFile");
                RenewCanDownload();
            }
        }

        /// <summary>
        /// Selecting a first-pane item clears the second-pane selection through the field, so no
        /// MoveDeeper runs, then rebuilds the second list from the new item's children. A
        /// FileRecord becomes SelectedFile and anything else clears it; IncreaseActivity and
        /// DecreaseActivity are paired through finally.
        /// </summary>
        public IFileSystemRecord SelectedItemFirst
        {
            get { return _selectedItemFirst; }
            set
            {
                if (_selectedItemFirst == value) return;
                IncreaseActivity();
                try
                {
                    _selectedItemSecond = null;
                    _selectedItemFirst = value;
                    ItemEdit = null;
                    ListSecond();
                    NotifyPropertyChanged("SelectedItemFirst");
                    NotifyPropertyChanged("CanOpenFolder");
                    NotifyPropertyChanged("CanCloseFolder");

                    if (_selectedItemFirst != null && _selectedItemFirst is FileRecord)
                    {
                        SelectedFile = ((FileRecord)_selectedItemFirst);
                    }
                    else
                    {
                        SelectedFile = null;
                    }
                }
                finally
                {
                    DecreaseActivity();
                }
            }
        }

        /// <summary>
        /// A file picked in the second pane becomes SelectedFile; a folder or drive makes
        /// MoveDeeper open it into the first pane. Setting null still raises the notifications and
        /// recomputes CanDownload but leaves SelectedFile as it was.
        /// </summary>
        public IFileSystemRecord SelectedItemSecond
        {
            get { return _selectedItemSecond; }
            set
            {
                if (_selectedItemSecond == value) return;
                _selectedItemSecond = value;
                ItemEdit = null; ;
                NotifyPropertyChanged("SelectedItemSecond");
                NotifyPropertyChanged("CanOpenFolder");
                NotifyPropertyChanged("CanCloseFolder");
                RenewCanDownload();
                if (_selectedItemSecond == null)
                {
                    return;
                }
                if (_selectedItemSecond is FileRecord)
                {
                    SelectedFile = ((FileRecord)_selectedItemSecond);
                }
                else
                {
                    MoveDeeper(_selectedItemSecond);
                    SelectedFile = null;
                }
            }
        }

        public Visibility TileFileViewVisibility
        {
            get { return ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.TileFile || ApplicationSettings.Instance.ViewExplorerMode == ExplorerMode.TileDirectory ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Cursor UICursor
        {
            get { return _cursor; }
            set
            {
                _cursor = value;
                NotifyPropertyChanged("UICursor");
            }
        }
        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                if (_warningMessage == value)
                    return;
                _warningMessage = value;

                NotifyPropertyChanged("WarningMessage");
            }
        }

        public bool WarningVisibility
        {
            get { return _warningVisibility; }
            set
            {
                if (_warningVisibility == value)
                    return;

                _warningVisibility = value;
                NotifyPropertyChanged("WarningVisibility");
            }
        }

        protected override bool MainActionCommandConditions
        {
            get { return CanDownload; }
        }
        
        /// <summary>
        /// The setter calls SetRootItems on every assignment, even when the value is unchanged, so
        /// assigning it is the way to rebuild the first pane from a folder's parent; MoveDeeper
        /// writes the field directly to avoid that rebuild.
        /// </summary>
        private IFileSystemRecord ParentOfRootItems
        {
            get 
            { 
                return _parentOfRootItems; 
            }
            set
            {
                if (_parentOfRootItems != value)
                {
                    _parentOfRootItems = value;
                    NotifyPropertyChanged("ParentOfRootItems");
                }

                SetRootItems(_parentOfRootItems);

            }
        }

        /// <summary>
        /// A premium group is ignored when premium options are unavailable, and the previous group
        /// stays selected; any accepted group is saved to settings immediately.
        /// </summary>
        public ProfileGroup SelectedProfileGroupDisk
        {
            get => _profileGroup;
            set
            {


                if (value.IsPremium && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.VideoOptionPremium, true))
                {

                    return;
                }

                _profileGroup = value;

                ApplicationSettings.Instance.ConversionProfileIdentify = _profileGroup.Identity;
                ApplicationSettings.Instance.Save();

                NotifyPropertyChanged(nameof(SelectedProfileGroupDisk));
            }
        }

        /// <summary>
        /// Implement Dispose method in each class that should dispose allocated memory or resource
        /// </summary>
        public override void Dispose()
        {
        }

        public void MainButtonClick_Handler(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Non-file items in the parameter list, such as folders, are skipped; the rest go to
        /// InitConversion.
        /// </summary>
        protected override void ExecuteDownloadVideoCommand(object parameter)
        {
            IList fileTabParameters = parameter as IList;
            Collection<FileRecord> t = new Collection<FileRecord>();
            foreach (var item in fileTabParameters)
            {
                if (item is FileRecord)
                {
                    t.Add((FileRecord)item);
                }
            }
            InitConversion(t);
        }

        /// <summary>
        /// Every element of the list must be a FileRecord or null, since Cast throws
        /// InvalidCastException on any other type; null entries are dropped.
        /// </summary>
        protected override void ExecuteFlashDownloadVideoCommand(object parameter)
        {
            IList fileTabParameters = (IList)parameter;
            IEnumerable<FileRecord> fileRecords = fileTabParameters.Cast<FileRecord>();
            Collection<FileRecord> t = new Collection<FileRecord>();
            foreach (FileRecord selectesvideo in fileRecords)
            {
                if (selectesvideo != null)
                {

                    t.Add(selectesvideo);
                }
            }
            InitConversion(t);
        }


        #region Profiles


        #region public Properties


        /// <summary>
        /// The getter is fixed; the setter saves the chosen mode to ViewModeConvert and re-raises
        /// both mode properties so that bound toggles re-read their state.
        /// </summary>
        public bool IsDetailsMode
        {
            get { return true; }
            set
            {
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeConvert = ExplorerMode.DataView;
                    ApplicationSettings.Instance.Save();
                }
                ChangeViewMode();
            }
        }
        public bool IsTilesMode
        {
            get { return false; }
            set
            {
                if (value)
                {
                    ApplicationSettings.Instance.ViewModeConvert = ExplorerMode.TileFile;
                    ApplicationSettings.Instance.Save();
                }
                ChangeViewMode();
            }
        }

        /// <summary>
        /// Notifies both mode flags so that a pair of mutually exclusive toggles stays consistent
        /// after either one changes.
        /// </summary>
        private void ChangeViewMode()
        {
            NotifyPropertyChanged("IsTilesMode");
            NotifyPropertyChanged("IsDetailsMode");
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Files pass only if IsMediaFile accepts them and, when a keyword is set, their name
        /// contains it; directories pass unless a keyword excludes them; other record kinds such as
        /// drives always pass. The name test uses string.Contains, which is case-sensitive, so
        /// "Clip" does not match "clip.mp4".
        /// </summary>
        protected bool FilterFunction(IFileSystemRecord fileSystemRecord)
        {
            if (fileSystemRecord is FileRecord)
            {
                // Check if its file extension
                bool filterCompliant = IsMediaFile(fileSystemRecord);
                // Check if its name
                if (filterCompliant && !string.IsNullOrEmpty(KeywordFilter))
                {
                    FileRecord f = (FileRecord)fileSystemRecord;
                    filterCompliant = f.Info.Name.Contains(KeywordFilter);
                }
                return filterCompliant;
            }
            else if (fileSystemRecord is DirectoryRecord)
            {
                // Check if its name
                var directoryRecord = (DirectoryRecord)fileSystemRecord;
                if (!string.IsNullOrEmpty(KeywordFilter))
                {
                    return directoryRecord.Info.Name.Contains(KeywordFilter);
                }
                return true;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Only OpenCommand and the commands after it are given a can-execute delegate, and that
        /// delegate returns true.
        /// </summary>
        protected void InitCommands()
        {
            this.SearchCommand = new RelayCommand(ExecuteSearchCommand, null);
            this.ItemActionCommand = new RelayCommand(ExecuteItemActionCommand, null);
            this.CloseFolderCommand = new RelayCommand(ExecuteCloseFolderCommand, null);
            this.OpenFolderCommand = new RelayCommand(ExecuteOpenFolderCommand, null);
            this.OpenCommand = new RelayCommand(ExecuteOpenCommand, (param) => true);
            this.ConvertCommand = new RelayCommand(ExecuteConvertCommand, (param) => true);
            this.DeleteCommand = new RelayCommand(ExecuteDeleteCommand, (param) => true);
            this.RenameCommand = new RelayCommand(ExecuteRenameCommand, (param) => true);
            this.CompleteEditCommand = new RelayCommand(ExecuteCompleteEditCommand, (param) => true);
        }
        /// <summary>
        /// Folders that no longer exist on disk are not added; the add also fires
        /// FavoriteDiskLocations_CollectionChanged.
        /// </summary>
        private void AddToFavorite(string path)
        {
            if (Directory.Exists(path))
            {
                ApplicationSettings.Instance.FavoriteDiskLocations.Add(path);
                ApplicationSettings.Instance.Save();
            }
        }
        /// <summary>
        /// Deletes each file on its own, so one failure is logged to GameAnalytics and shown, and
        /// the loop carries on with the rest. Afterwards it refreshes whichever pane the files came
        /// from, judged by whether the first file is in RootItems.
        /// </summary>
        private async void DeleteFiles(IList<FileRecord> files)
        {
            if (files != null && files.Count > 0)
            {
                // Taken before deletion, because the refresh branch depends on which pane held the
                // files.
                bool isRootList = RootItems.Contains(files[0]);
                foreach (FileRecord file in files)
                {
                    try
                    {
                        File.Delete(file.FullPath);
                    }
                    catch (Exception ex)
                    {
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Warning, "DiskTabViewModel.DeleteFiles " + ex.Message);
                        await ((MainWindow)MainAppWindow).ShowNotificationMessage(ex.Message);
                    }
                }
                NotifyPropertyChanged("CanSearch");
                if (isRootList)
                {
                    // Rebuilds the first pane from the deleted file's own folder, since
                    // SetRootItems takes Info.Directory for a FileRecord, then reselects the entry
                    // whose path matches ParentOfRootItems.
                    SetRootItems(files[0]);
                    SelectedItemFirst = RootItems.FirstOrDefault(itm => itm.FullPath == ParentOfRootItems.FullPath);
                    
                }
                else
                {
                    
                    SelectedItemFirst.RefreshDirectories();
                    SelectedItemFirst.RefreshFiles();
                    ListSecond();
                    // The default view of an ObservableCollection is a ListCollectionView;
                    // ListSecond refills the same collection, so _secondaryItems still views it.
                    ListCollectionView secondaryItemCollection = (ListCollectionView)_secondaryItems;
                    bool gotIt = false;
                    for (int i = 0; i < secondaryItemCollection.Count && !gotIt; i++)
                    {
                        IFileSystemRecord itm = (IFileSystemRecord)secondaryItemCollection.GetItemAt(i);
                        // The rebuilt list holds new record objects, so the previous folder is
                        // found by FullPath, not by reference; RootItems[0] stands in when no
                        // parent folder is set.
                        string fullPath = ParentOfRootItems == null ? RootItems[0].FullPath : ParentOfRootItems.FullPath;
                        if (itm != null && itm.FullPath == fullPath)
                        {
                            SelectedItemSecond = itm;
                            gotIt = true;
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// Only the "ConversionProfile" notification matters here, because CanDownload depends on
        /// the profile as well as the selected file.
        /// </summary>
        private void DiskTabViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConversionProfile")
            {
                RenewCanDownload();
            }
        }
        private void ExecuteCloseFolderCommand(object obj)
        {
            MoveUpper();
        }
        private void ExecuteCompleteEditCommand(object param)
        {
            ItemEdit = null;
        }
        /// <summary>
        /// The parameter is expected to be an ObservableCollection&lt;object&gt; of selected items;
        /// folders in it are ignored.
        /// </summary>
        private void ExecuteConvertCommand(object param)
        {
            if (param != null)
            {
                ObservableCollection<object> files = ((ObservableCollection<object>)param);
                List<FileRecord> selectedFiles = new List<FileRecord>();
                foreach (var itm in files)
                {
                    if (itm is FileRecord)
                    {
                        selectedFiles.Add((FileRecord)itm);
                    }
                }
                InitConversion(selectedFiles);
            }
        }
        /// <summary>
        /// Only files are collected; folders in the selection are never deleted, and no
        /// confirmation is shown when the selection has no files.
        /// </summary>
        private async void ExecuteDeleteCommand(object param)
        {
            if (param != null)
            {
                ObservableCollection<object> selectedItems = ((ObservableCollection<object>)param);
                var selectedFiles = new List<FileRecord>();
                foreach (var itm in selectedItems)
                {
                    if (itm is FileRecord)
                    {
                        FileRecord fItm = (FileRecord)itm;
                        selectedFiles.Add((FileRecord)itm);
                    }
                }
                if (selectedFiles.Count > 0)
                {
                    await ((MainWindow)MainAppWindow).ShowConfirmationMessage(LocExtension.GetString("DeleteFileConfirmation"), (MessageWindowViewModel model) =>
                        {
                            // Runs only when the user confirms with the "Yes" option.
                            DeleteFiles(selectedFiles);
                        }, null, false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
                }
            }

        }

        /// <summary>
        /// Used for activating an item: drives and folders open into the first pane, supported
        /// files raise OpenFile with their full path, and anything else shows a "not a media file"
        /// notice.
        /// </summary>
        private async void ExecuteItemActionCommand(object obj)
        {
            if (obj != null)
            {
                if (obj is DriveRecord || obj is DirectoryRecord)
                {
                    MoveDeeper((IFileSystemRecord)obj);
                }
                else if (obj is FileRecord)
                {
                    FileRecord file = (FileRecord)obj;
                    string fileExtension = System.IO.Path.GetExtension(file.FullPath);
                    if (SupportedFormats.FileExtensions.Contains(fileExtension))
                    {
                        OpenFile?.Invoke(this, file.FullPath);
                    }
                    else
                    {
                        await UIHelper.ShowNotificationMessage(LocExtension.GetString("NotMediaFile"));
                    }
                }
            }
        }
        /// <summary>
        /// Hands the selected file's path to Process.Start; a failure is logged to GameAnalytics
        /// and reported to the user instead of being thrown.
        /// </summary>
        private async void ExecuteOpenCommand(object param)
        {
            if (SelectedFile != null)
            {
                FileRecord item = SelectedFile;
                if (item != null)
                {

                    try
                    {
                        Process.Start(item.FullPath);
                    }
                    catch (Exception ex)
                    {
                        GameAnalytics.AddErrorEvent(EGAErrorSeverity.Warning, "DiskTabViewModel.ExecuteOpenCommand " + ex.Message);
                        await ((MainWindow)MainAppWindow).ShowNotificationMessage(LocExtension.GetString("UnableToPlayFile"), null, LocExtension.GetString("Ok"));
                    }
                }
            }
        }
        private void ExecuteOpenFolderCommand(object obj)
        {
            MoveDeeper(obj as IFileSystemRecord);
        }

        /// <summary>
        /// Asks the host to open the settings window on the "tabProfiles" page.
        /// </summary>
        private void ExecuteOpenSettingsCommand(object param)
        {
            OpenSettings?.Invoke(this, new EventArgs<string>("tabProfiles"));
        }
        /// <summary>
        /// Puts the selected file into edit mode through ItemEdit; CompleteEditCommand, or any new
        /// selection in either pane, leaves that mode again.
        /// </summary>
        private void ExecuteRenameCommand(object param)
        {
            if (SelectedFile != null)
            {
                ItemEdit = SelectedFile;
            }
        }

        /// <summary>
        /// Reapplies the filter so that the current KeywordFilter takes effect.
        /// </summary>
        private void ExecuteSearchCommand(object obj)
        {
            Search();
        }

        /// <summary>
        /// Checks run in this order: empty selection, the "VideoOptionOriginal" profile, a missing
        /// file format (defaulted to "mp4"), then the daily count in LNC. A single file, unless
        /// silentConversion is set, goes to the dialog in InitSingleConverstion; several files are
        /// split into convertible and non-convertible ones and queued together.
        /// </summary>
        private async void InitConversion(IList<FileRecord> files, bool silentConversion = false)
        {
            if (files.Count == 0)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("NoFilesSelectedForConversion"));
                return;
            }
            if (ConversionProfile.Identity == "VideoOptionOriginal")
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("NoProfileSelectedForConversion"));
                return;
            }
            
            if (string.IsNullOrEmpty(ConversionProfile.FileFormat))
            {
                ConversionProfile.FileFormat = "mp4";
            }
            // When LNCDT is unset the time is taken as now, so the count is not reset; a last
            // conversion more than 24 hours ago resets LNC to zero.
            var lastConverted = ApplicationSettings.Instance.LNCDT.HasValue ? Convert.ToDateTime(ApplicationSettings.Instance.LNCDT) : DateTime.Now;
            if ((DateTime.Now - lastConverted).TotalHours > 24)
                ApplicationSettings.Instance.LNC = 0;

            // The limit counts every selected file, convertible or not. Example: with LNC at 2,
            // two files give 4 > 3 and are blocked, while one file gives 3 and proceeds, unless
            // the MaximumDailyConversionLimit function is available.
            if (files.Count + ApplicationSettings.Instance.LNC > 3 && !FunctionalityManagementCore.Instance.CheckAvailability(LimitedFunctions.MaximumDailyConversionLimit))
            {
                if (!FunctionalityManagementCore.Instance.DowngradeMessageShown)
                {
                    var feature = FunctionalityManagementCore.Instance.WarningFromLimitedFunction(LimitedFunctions.MaximumDailyConversionLimit);
                    DialogResult result = await UIHelper.ShowPlusFeaturesWarning(feature);
                    // A positive answer opens registration on the main window and stops; a
                    // negative answer opens the features page in the browser; either way the
                    // conversion does not start.
                    if (result == DialogResult.Positive)
                    {
                        var app = ((App)Application.Current);
                        var mainWindow = ((MainWindow)app.MainWindow);
                        if (mainWindow != null)
                        {
                            mainWindow.Register();
                            return;
                        }
                    }
                    else if (result == DialogResult.Negative)
                    {
                        Process.Start("https://www.vendor.example/features");
                    }
                }
                FunctionalityManagementCore.Instance.DowngradeMessageShown = false;
                return;
            }

            string targetPath = string.Empty;
            bool isSingleFile = false;
            isSingleFile = files.Count == 1;
            var supportedFiles = new List<FileInfo>();

            // The single-file path counts toward LNC only after its dialog is confirmed, in
            // InitSingleConverstion.
            if (isSingleFile && !silentConversion)
            {
                this.InitSingleConverstion(files[0].Info);
                return;
            }
            var unsupportedFiles = new List<FileInfo>();
            foreach (FileRecord file in files)
            {
                FileInfo fileInfo = file.Info;
                if (!SupportedFormats.CanConvert(fileInfo.Name, this.ConversionProfile))
                {
                    unsupportedFiles.Add(fileInfo);
                }
                else
                {
                    supportedFiles.Add(fileInfo);
                }
            }
            if (supportedFiles.Count == 0)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("SelectedFilesCantBeConverted"));
                return;
            }
            // Partly convertible selections need confirmation; the message shows how many files
            // will be skipped, and declining cancels the whole batch.
            if (unsupportedFiles.Count > 0)
            {
                string msg = string.Format(LocExtension.GetString("UnsupportedFilesSelected"), unsupportedFiles.Count);
                bool isConfirmed = false;
                DialogResult res = await UIHelper.ShowConfirmationMessage(msg, false, LocExtension.GetString("OptionYes"), LocExtension.GetString("OptionNo"));
                isConfirmed = (res == DialogResult.Positive);
                if (!isConfirmed) return;
            }
            IncreaseActivity();
            if (supportedFiles != null && supportedFiles.Count > 0 && this.ConversionProfile != null)
            {
                List<string> filePaths = new List<string>();
                foreach (var sFile in supportedFiles)
                {
                    filePaths.Add(sFile.FullName);
                }
                // Only the files actually queued are added to the daily count, and the time is
                // stamped for the 24-hour reset.
                ApplicationSettings.Instance.LNC += supportedFiles.Count;
                ApplicationSettings.Instance.LNCDT = DateTime.Now;
                ApplicationSettings.Instance.Save();
                var profile = ConversionProfileManager.Instance.FromProfileGroup(SelectedProfileGroupDisk);
                // targetPath is empty here, so the output location is left to
                // AddConversionTasksWithTarget.
                TaskManager.Instance.AddConversionTasksWithTarget(filePaths.ToArray(), targetPath, profile, new VideoConverter());
                SwitchToDownloadPanel.Invoke(null, null);
            }
            DecreaseActivity();
        }

        /// <summary>
        /// Opens the save dialog for one file, then queues it with the folder and name chosen
        /// there. The duration read by VideoConverter goes to the dialog in whole seconds, and an
        /// audio source or an audio profile picks the audio placeholder image.
        /// </summary>
        private async void InitSingleConverstion(FileInfo selectedFile)
        {
            if (!SupportedFormats.CanConvert(selectedFile.Name, ConversionProfile))
            {
                string targetFormat = ConversionProfile.FileFormat.ToLower() == "gif" ? "animated GIF" : "video";
                await UIHelper.ShowNotificationMessage(string.Format(LocExtension.GetString("SelectedFilesCantBeConvertedTemplate"), targetFormat));
                return;
            }
            VideoConverter videoConverter = new VideoConverter();
            string duration = videoConverter.GetVideoLength(selectedFile.FullName);
            videoConverter.Dispose();
            // Both the extension and the profile identity are lowercased before comparison, so
            // ".MP3" and an "Audio..." identity both count as audio.
            bool isSourceAudio = SupportedFormats.AudioExtensions.Contains(Path.GetExtension(selectedFile.Name).ToLower());
            if (ConversionProfile.Identity.ToLower().Contains("audio"))
            {
                isSourceAudio = true;
            }
            var noPreviewImage = isSourceAudio ? "/TelmeLin;component/images/NoAudioPreview.png" : "/TelmeLin;component/images/NoVideoPreview.png";
            var thumbImage = new BitmapImage(new Uri(noPreviewImage, UriKind.RelativeOrAbsolute));
            // A short duration such as "03:25" becomes "00:03:25", which TimeSpan.TryParse reads
            // as 3 minutes 25 seconds, so the dialog receives 205 seconds.
            if (duration.Length < 6)
            {
                duration = "00:" + duration;
            }

            TimeSpan ts = TimeSpan.FromSeconds(1);
            // When parsing fails, TryParse sets ts to TimeSpan.Zero, so the initial one second is
            // replaced and the dialog gets 0.
            TimeSpan.TryParse(duration, out ts);

            // The proposed name keeps the source's base name with the profile's format, so
            // "holiday.avi" with format "mp4" becomes "holiday.mp4".
            var ext = ConversionProfile.FileFormat ?? Path.GetExtension(selectedFile.Name);
            var targetFileName = Path.GetFileNameWithoutExtension(selectedFile.Name);
            targetFileName += "." + ext;
            SaveVideo saveWindow = new SaveVideo(selectedFile.Name, String.Empty, (int)ts.TotalSeconds, LocExtension.GetString("LocalFile"), targetFileName, Path.GetDirectoryName(selectedFile.FullName), this.ConversionProfile, isOffline: true, thumbnailImage: thumbImage);
            saveWindow.SetNoPreviewVisibility(true);

            // The quality notice appears only for a video-to-video conversion, with both the
            // target format and the source extension found in VideoExtensions.
            if (SupportedFormats.VideoExtensions.Contains("." + ConversionProfile.FileFormat.ToLower()) && SupportedFormats.VideoExtensions.Contains(Path.GetExtension(selectedFile.Name).ToLower()))
            {
                var msg = string.Format(LocExtension.GetString("ConversionWarning"), ConversionProfile.Name);
                saveWindow.QualityLabel.Text = msg;
                saveWindow.ShowQualityInfo = true;
            }

            bool? res = await this.ShowSaveVideoDialog(saveWindow);
            if (res == true)
            {
                var vm = saveWindow.DataContext as SaveVideoViewModel;
                var targetPath = vm.SaveFolder + "\\" + vm.FileName;
                // An empty file name from the dialog cancels the conversion without counting it.
                if (!string.IsNullOrEmpty(vm.FileName))
                {
                    ApplicationSettings.Instance.LNC += 1;
                    ApplicationSettings.Instance.LNCDT = DateTime.Now;
                    ApplicationSettings.Instance.Save();
                    var profile = ConversionProfileManager.Instance.FromProfileGroup(SelectedProfileGroupDisk);
                    // For a cut, the start and end are written into the profile, falling back to
                    // the default profile when the group yields none.
                    if (vm.IsVideoCut)
                    {
                        if (profile == null)
                        {
                            profile = ConversionProfileManager.Instance.FindById(ConversionProfileManager.DEFAULT_PROFILE_ID);
                        }
                        profile.InitTimeline = vm.InitTimeline;
                        profile.DurationTimeline = vm.EndTimeline;
                    }
                    TaskManager.Instance.AddConversionTasksWithTarget(new string[] { selectedFile.FullName }, targetPath, profile, new VideoConverter());
                    SwitchToDownloadPanel.Invoke(null, null);
                }
            }
        }
     
        /// <summary>
        /// A file counts as media when its lowercased extension is in
        /// SupportedFormats.FileExtensions and its length is at least _minSize; a file with no
        /// extension is tested with null. Any record that is not a FileRecord returns false.
        /// </summary>
        private bool IsMediaFile(IFileSystemRecord fileSystemRecord)
        {
            if (fileSystemRecord is FileRecord)
            {
                var fileRecord = (FileRecord)fileSystemRecord;
                string fileExtentsion = Path.GetExtension(fileRecord.FullPath);
                string ext = !string.IsNullOrEmpty(fileExtentsion) ? fileExtentsion.ToLower() : null;
                var length = fileRecord.Info.Length;
                return length >= _minSize && length <= _maxSize && SupportedFormats.FileExtensions.Contains(ext);
            }
            return false;
        }

        /// <summary>
        /// Same test as the overload above, applied to a FileInfo from a directory listing; null
        /// returns false.
        /// </summary>
        private bool IsMediaFile(FileInfo fileInfo)
        {
            if (fileInfo != null)
            {
                string fileExtentsion = Path.GetExtension(fileInfo.FullName);
                string ext = !string.IsNullOrEmpty(fileExtentsion) ? fileExtentsion.ToLower() : null;
                var length = fileInfo.Length;
                return length >= _minSize && length <= _maxSize && SupportedFormats.FileExtensions.Contains(ext);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the second pane from the first-pane selection: a folder or drive fills it with
        /// new DirectoryRecord and FileRecord wrappers, folders first and then files, no selection
        /// empties it, and a selected file leaves it untouched. The warning text is reset on every
        /// call.
        /// </summary>
        private void ListSecond()
        {
            //Build second list as childrens of first list item
            WarningMessage = LocExtension.GetString("FolderEmptyWarning");
            if (SecondaryList == null)
            {
                SecondaryList = new ObservableCollection<IFileSystemRecord>();
            }
            if (SelectedItemFirst == null)
            {
                SecondaryList.Clear();
            }
            else
            {
                if (SelectedItemFirst is DirectoryRecord || SelectedItemFirst is DriveRecord)
                {
                    SecondaryList.Clear();
                    // Collect all Directories
                    if (SelectedItemFirst != null)
                    {
                        if (SelectedItemFirst.Directories != null)
                        {
                            // New records are created rather than reusing the children, which is
                            // why the code elsewhere finds entries by FullPath and never by
                            // reference.
                            foreach (DirectoryRecord directory in SelectedItemFirst.Directories)
                            {
                                IFileSystemRecord dirRecord = new DirectoryRecord() { Info = directory.Info };
                                SecondaryList.Add(dirRecord);
                            }

                            foreach (var file in SelectedItemFirst.Files)
                            {
                                IFileSystemRecord fileItm = new FileRecord() { Info = file };
                                SecondaryList.Add(fileItm);

                            }


                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a second-pane item by making the current second list the new first pane: the old
        /// first selection is pushed for MoveUpper and the clicked entry is reselected there, which
        /// lists its children in the second pane.
        /// </summary>
        private void MoveDeeper(IFileSystemRecord folderRecord)
        {
            if (!HandleSelectedItemSecondChanged)
            {
                return;
            }

            HandleSelectedItemSecondChanged = false;
            IncreaseActivity();
            try
            {
                // The items are copied before RootItems is cleared, so the loop below does not
                // rely on SecondaryList staying unchanged while the first pane is rebuilt.
                var tempItems = new IFileSystemRecord[this.SecondaryList.Count];
                this.SecondaryList.CopyTo(tempItems, 0);
                int index = this.SecondaryList.IndexOf(this.SelectedItemSecond);
                _historyStack.Push(SelectedItemFirst);
                // Written to the field so that the ParentOfRootItems setter does not rebuild the
                // first pane from the folder's parent.
                _parentOfRootItems = SelectedItemFirst;

                RootItems.Clear();
                foreach (var item in tempItems)
                {
                    // Non-media files are dropped when promoted. Since ListSecond puts folders
                    // before files, a folder's index stays the same: in [dirA, dirB, song.mp3,
                    // notes.txt] with dirB at index 1, the first pane becomes [dirA, dirB,
                    // song.mp3] and index 1 is still dirB.
                    if (item is FileRecord && !IsMediaFile(item))
                    {
                        continue;
                    }
                    RootItems.Add(item);
                }

                if (index >= 0)
                {
                    SelectedItemFirst = RootItems.ElementAt(index);
                }
            }
            finally
            {
                HandleSelectedItemSecondChanged = true;
                DecreaseActivity();
            }

            NotifyPropertyChanged("CanOpenFolder");
            NotifyPropertyChanged("CanCloseFolder");
        }
        /// <summary>
        /// Goes back one level: the popped record decides what the first pane shows, and the record
        /// is then reselected by path. The stack must not be empty, which CanCloseFolder reports to
        /// the view.
        /// </summary>
        private void MoveUpper()
        {
            //Build first list as secondary parent
            IFileSystemRecord firstListSelectedItem = this._historyStack.Pop();
            if (firstListSelectedItem != null)
            {
                try
                {
                    IncreaseActivity();
                    // A favorite popped as the last history entry returns to the favorites and
                    // drives list rather than to that folder's parent.
                    if (firstListSelectedItem is FavoriteRecord && this._historyStack.Count == 0)
                    {
                        ParentOfRootItems = null;
                    }
                    else
                    {
                        // Assigning the property makes SetRootItems list the popped record's
                        // parent folder, or favorites and drives for other record kinds.
                        ParentOfRootItems = firstListSelectedItem;
                    }

                    SelectedItemFirst = RootItems.FirstOrDefault(itm => itm.FullPath == firstListSelectedItem.FullPath);
                }
                finally
                {
                    DecreaseActivity();
                }

                NotifyPropertyChanged("CanOpenFolder");
                NotifyPropertyChanged("CanCloseFolder");
            }
        }

        /// <summary>
        /// Download is possible only with a media file selected and a conversion profile set; a
        /// null SelectedFile goes to the FileInfo overload and fails there.
        /// </summary>
        private void RenewCanDownload()
        {
            CanDownload = IsMediaFile(SelectedFile) && ConversionProfile != null;
        }

        /// <summary>
        /// Setting Filter on a collection view refreshes it, so every item is tested again against
        /// the current keyword.
        /// </summary>
        private void RenewSecondaryListItems()
        {
            // Cause parameter may be changed, renew
            _secondaryItems = CollectionViewSource.GetDefaultView(SecondaryList);
            _secondaryItems.Filter = p => { return FilterFunction((IFileSystemRecord)p); };
            NotifyPropertyChanged("SecondaryItems");
        }
        private void Search()
        {
            // Renew
            RenewSecondaryListItems();
        }
        /// <summary>
        /// Rebuilds the first pane with favorites, newest first, followed by every drive. The
        /// default music and default folders are added to the favorites when missing, and the
        /// favorites list is trimmed to its last 10 entries.
        /// </summary>
        private void SetRootDriveInfo()
        {
            RootItems.Clear();
            if (!ApplicationSettings.Instance.FavoriteDiskLocations.Contains(ApplicationSettings.Instance.DefaultMusicDirectory))
            {
                AddToFavorite(ApplicationSettings.Instance.DefaultMusicDirectory);
            }
            if (!ApplicationSettings.Instance.FavoriteDiskLocations.Contains(ApplicationSettings.Instance.DefaultDirectory))
            {
                AddToFavorite(ApplicationSettings.Instance.DefaultDirectory);
            }
            // Keeps the 10 most recently added favorites in their original order: for f1..f12,
            // Reverse().Take(10) gives f12..f3 and the second Reverse gives f3..f12.
            if (ApplicationSettings.Instance.FavoriteDiskLocations.Count > 10)
            {
                var favorites = ApplicationSettings.Instance.FavoriteDiskLocations.Reverse().Take(10).ToList();
                favorites.Reverse();
                ApplicationSettings.Instance.FavoriteDiskLocations.Clear();
                Utils.Add(ApplicationSettings.Instance.FavoriteDiskLocations, favorites);
            }
            // Listed in reverse, so the latest favorite appears first and becomes RootItems[0].
            foreach (var favorite in ApplicationSettings.Instance.FavoriteDiskLocations.Reverse())
            {
                RootItems.Add(new FavoriteRecord() { Info = new DirectoryInfo(favorite) });
            }


            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                RootItems.Add(new DriveRecord() { Info = drive });
            }
        }

        /// <summary>
        /// A folder or file record fills the first pane with the subfolders and media files of its
        /// containing folder; for a folder at a drive root the parent is null and the pane stays
        /// empty. Any other input, null included, shows favorites and drives and selects the first
        /// entry.
        /// </summary>
        public void SetRootItems(IFileSystemRecord firstListSelectedItem)
        {
            RootItems.Clear();
            SecondaryList.Clear();
            if (firstListSelectedItem is DirectoryRecord || firstListSelectedItem is FileRecord)
            {
                // RootItem(s) list is display when RightButton was clicked, and displayed items are folder(s)  
                DirectoryInfo parent = firstListSelectedItem is DirectoryRecord ? ((DirectoryRecord)firstListSelectedItem).Info.Parent : ((FileRecord)firstListSelectedItem).Info.Directory;
                if (parent != null)
                {
                    DirectoryInfo directoryInfo = parent;
                    if (directoryInfo != null)
                    {
                        foreach (var dir in directoryInfo.GetDirectories())
                        {
                            RootItems.Add(new DirectoryRecord() { Info = dir });
                        }
                        foreach (var file in directoryInfo.GetFiles())
                        {
                            if (IsMediaFile(file))
                            {
                                RootItems.Add(new FileRecord() { Info = file });
                            }
                        }
                    }
                }
                Debug.WriteLine("MoveUpper Folder");
            }
            else
            {
                SetRootDriveInfo();
                // Select first drive
                SelectedItemFirst = RootItems[0];
                Debug.WriteLine("MoveUpper Drive");
            }
        }

        /// <summary>
        /// Re-reads the selected first-pane item from disk, rebuilds the second list and reselects
        /// the entry whose path matches ParentOfRootItems; any exception is logged to GameAnalytics
        /// with its stack trace and not thrown further.
        /// </summary>
        public void RefreshView()
        {
            try
            {
                SelectedItemFirst.RefreshDirectories();
                SelectedItemFirst.RefreshFiles();
                
                ListSecond();
                ListCollectionView secondaryItemCollection = (ListCollectionView)_secondaryItems;
                bool gotIt = false;
                for (int i = 0; i < secondaryItemCollection.Count && !gotIt; i++)
                {
                    IFileSystemRecord itm = (IFileSystemRecord)secondaryItemCollection.GetItemAt(i);
                    if (itm != null && ParentOfRootItems != null)
                    {
                        if (itm.FullPath == ParentOfRootItems.FullPath)
                        {
                            SelectedItemSecond = itm;
                            gotIt = true;
                        }
                        
                    }
                }

            }
            catch (Exception ex)
            {
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Warning, "DiskTabViewModel.RefreshView => " + ex.Message + " | Stack Track => " + ex.StackTrace);
            }
        }
        public void RefreshView1()
        {

            // The count check comes first, so RootItems[0] is read only when the list is not
            // empty.
            var isSpecial = (RootItems.Count == 0 || (SelectedItemFirst == RootItems[0]) || SelectedItemFirst == null);
            // With nothing selected, or the first entry selected, the root list is rebuilt, which
            // selects RootItems[0], and that entry is then re-read.
            if (isSpecial)
            {
                SetRootItems(null);
                SelectedItemFirst.RefreshDirectories();
                SelectedItemFirst.RefreshFiles();
                ListSecond();
                return;
            }
            try
            {
                SelectedItemFirst.RefreshDirectories();
                SelectedItemFirst.RefreshFiles();
                ListSecond();
                ListCollectionView secondaryItemCollection = (ListCollectionView)this._secondaryItems;
                bool gotIt = false;
                for (int i = 0; i < secondaryItemCollection.Count && !gotIt; i++)
                {
                    IFileSystemRecord itm = (IFileSystemRecord)secondaryItemCollection.GetItemAt(i);
                    if (itm != null && ParentOfRootItems != null)
                    {
                        if (itm.FullPath == ParentOfRootItems.FullPath)
                        {
                            SelectedItemSecond = itm;
                            gotIt = true;
                        }
                    }
                }
            }
            catch
            {
                // Any failure while refreshing falls back to rebuilding the favorites and drives
                // list.
                SetRootItems(null);
            }
        }
        #endregion
        #region Helper Classes

        private class SearchData
        {
            public string Path { get; set; }
            public string Query { get; set; }
        }

        #endregion
    }
}
