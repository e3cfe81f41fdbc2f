/*
 * Backs a dialog that collects video URLs, a conversion profile group, an output folder and merge
 * options for a batch download. Each constructor picks the profile group that matches the given
 * profile, or the default profile ID. Selecting a group derives SelectedProfile, which in turn
 * sets OutputFolder. URLs come straight from the caller, or from a BackgroundWorker that fetches a
 * playlist's items and writes them into UrlText when it completes. UrlText is the single stored
 * form of the list. OK validates the folder and merge settings before raising OkPressed, and
 * Cancel raises CancelPressed.
 */
using GameAnalyticsSDK.Net;
using Newtonsoft.Json.Linq;
using VD.Core.Conversion;
using VD.Core.ErrorManagement;
using VD.Core.Helpers;
using VD.Core.Interfaces;
using VD.Core.Localization;
using VD.Core.Settings;
using VD.Core.Video;
using PelsaRex.Instrumentation;
using PelsaRex.Properties;
using PelsaRex.UI.Helpers;
using PelsaRex.UI.Windows;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Linq;
using VD.Core.Models;

namespace PelsaRex.ViewModel
{
    public class BatchDownloadViewModel : CustomDialogViewModel, IOkCancelViewModel, ICancelViewModel
    {
        #region Construction

        public BatchDownloadViewModel(IList<string> urls, VideoConversionProfile conversionProfile)
        {
            InitCommands();
            // Searches the groups, flattened through their Groups property, for an Identity
            // matching the passed profile, or the default profile ID when none is passed. If
            // nothing matches, FirstOrDefault yields null and the setter sees no change from the
            // initial null. SelectedProfile then stays null, which ExecuteConfirmDialog reports.
            SelectedProfileGroup = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == (conversionProfile != null ? conversionProfile.Identity :  ConversionProfileManager.DEFAULT_PROFILE_ID));
            KeepOriginals = ApplicationSettings.Instance.KeepOriginalVideos;
            // Urls is assigned last; its setter joins the list into UrlText.
            Urls = urls;
        }

        public BatchDownloadViewModel(string playlistUrl, VideoConversionProfile conversionProfile)
        {
            InitCommands();
            SelectedProfileGroup = ConversionProfiles.Flatten(profile => profile.Groups).FirstOrDefault(profile => profile.Identity == (conversionProfile != null ? conversionProfile.Identity : ConversionProfileManager.DEFAULT_PROFILE_ID));
            KeepOriginals = ApplicationSettings.Instance.KeepOriginalVideos;
            // The playlist is expanded asynchronously, so UrlText is still unset when the
            // constructor returns and is filled once the worker completes.
            this.ExpandPlaylist(playlistUrl);
        }

        private void ExpandPlaylist(string playlistUrl)
        {
            try
            {
                // The worker runs BwPlaylistGetter_DoWork off the calling thread. It raises
                // RunWorkerCompleted on the starting thread when that thread has a synchronization
                // context, such as the UI dispatcher.
                BackgroundWorker bwPlaylistGetter = new BackgroundWorker();
                bwPlaylistGetter.DoWork += BwPlaylistGetter_DoWork;
                bwPlaylistGetter.RunWorkerCompleted += BwPlaylistGetter_RunWorkerCompleted;
                bwPlaylistGetter.WorkerSupportsCancellation = true;
                bwPlaylistGetter.WorkerReportsProgress = true;
                // The URL travels as the first element of an object array, which DoWork unpacks.
                object[] objArray1 = new object[] {playlistUrl};
                LogManager.Instance.Add(new LogItem
                {
                    Type = LogItemType.Information,
                    Occured = DateTime.Now,
                    TaskEventType = TaskEventType.None,
                    Description =
                    "Extracting playlist videos. Please, wait..."
                });
                bwPlaylistGetter.RunWorkerAsync(objArray1);
            }
            catch (Exception exception)
            {
                // Only failures while starting the worker land here; exceptions thrown inside
                // DoWork arrive in RunWorkerCompleted as e.Error.
                GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "BatchDownloadViewModel.ExpandPlaylist " + exception.Message);
            }
        }

        private void BwPlaylistGetter_DoWork(object sender, DoWorkEventArgs e)
        {
            string url = (e.Argument as object[])[0] as string;
            LogManager.Instance.Add(new LogItem {
                Type = LogItemType.Information,
                Occured = DateTime.Now,
                TaskEventType = TaskEventType.None,
                Description =
                "Extracting playlist videos. Please, wait..."
            });
            // While IsActive is true, IsValidForm is false for the whole fetch.
            IsActive = true;
            var downloader = VideoDownloadExtension.GetPlaylistDownloader(url);
            // The downloader's Type is instantiated by reflection, so it needs a public
            // parameterless constructor and must implement IPlaylistDownloader, or the cast
            // throws.
            IPlaylistDownloader downloader2 = (IPlaylistDownloader)Activator.CreateInstance(downloader.Type);
            // The result is materialized into a list because the completion handler reads it back
            // with as List<string>; any other type would arrive as null.
            e.Result = downloader2.GetPlaylistItems(url, false).ToList();
        }

        private void BwPlaylistGetter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsActive is cleared first, so the busy state ends whether the fetch succeeded or
            // failed.
            IsActive = false;
            // A failed extraction is logged as such, as reading e.Result would throw it here.
            if (e.Error != null)
            {
                LogManager.Instance.Add(new LogItem { Type = LogItemType.Error, Occured = DateTime.Now, TaskEventType = TaskEventType.None, Description = e.Error.Message });
                return;
            }
            LogManager.Instance.Add(new LogItem {
                Type = LogItemType.Done,
                Occured = DateTime.Now,
                TaskEventType = TaskEventType.None,
                Description =
                "Playlist videos extraction finished"
            });
            // A null result passes through the Urls setter as a null UrlText, which keeps
            // IsValidForm false.
            Urls = e.Result as List<string>;
        }

        #endregion

        #region ICancelViewModel Members

        public event EventHandler CancelPressed;

        #endregion

        #region Private fields

        private string _mergedFile;
        private VideoConversionProfile _selectedProfile;

        public bool _isActive;
        public bool _keepOriginals;
        public bool _mergeFiles;
        public string _outputFolder;
        public VD.Core.Conversion.ProfileGroup _selectedProfileGroup;
        public string _urlText;
        #endregion

        #region Public properties

        public ICommand CancelDialogCommand { get; private set;}
        public IEnumerable<ProfileGroup> ConversionProfiles => ConversionProfileManager.Instance.Groups;

        public bool IsValidForm
        {
            get
            {
                // The form is valid only when no fetch is running, a group is selected, and an
                // output folder and URL text are present, plus a merge file name when merging. For
                // example, MergeFiles true with an empty MergedFile gives false even when
                // everything else is set.
                return !this.IsActive && this.SelectedProfileGroup != null && !string.IsNullOrEmpty(OutputFolder) && (!MergeFiles || (MergeFiles && !string.IsNullOrEmpty(MergedFile)))  && !string.IsNullOrEmpty(UrlText);
                
            }
        }

        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
            protected set
            {
                // The change check avoids redundant notifications; IsValidForm is raised too
                // because it reads IsActive.
                if (this._isActive != value)
                {
                    this._isActive = value;
                    base.NotifyPropertyChanged("IsActive");
                    base.NotifyPropertyChanged("IsValidForm");
                }
            }
        }

        public bool KeepOriginals
        {
            get
            {
                return this._keepOriginals;
            }
            set
            {
                // This setter notifies on every assignment, even when the value is unchanged.
                this._keepOriginals = value;
                base.NotifyPropertyChanged("KeepOriginals");
            }
        }

        public string MergedFile
        {
            get
            {
                return this._mergedFile;
            }
            set
            {
                this._mergedFile = value;
                base.NotifyPropertyChanged("MergedFile");
                base.NotifyPropertyChanged("IsValidForm");
            }
        }

        public bool MergeFiles
        {
            get
            {
                return this._mergeFiles;
            }
            set
            {
                this._mergeFiles = value;
                base.NotifyPropertyChanged("MergeFiles");
                base.NotifyPropertyChanged("IsValidForm");
            }
        }

        public ICommand OkDialogCommand {get; private set;}

        public string OutputFolder
        {
            get
            {
                return this._outputFolder;
            }
            set
            {
                this._outputFolder = value;
                base.NotifyPropertyChanged("OutputFolder");
                base.NotifyPropertyChanged("IsValidForm");
            }
        }

        public VideoConversionProfile SelectedProfile
        {
            get
            {
                return _selectedProfile;
            }
            set
            {
                _selectedProfile = value;
                // The value must be non-null because its FileLocation is read at once. Every
                // profile change resets OutputFolder, replacing any folder chosen earlier.
                this.OutputFolder = this.GetDefaultTargetPath(_selectedProfile.FileLocation);
                base.NotifyPropertyChanged("SelectedProfile");
            }
        }

        public ProfileGroup SelectedProfileGroup
        {
            get
            {
                return this._selectedProfileGroup;
            }
            set
            {
                // Because the comparison is by reference, reassigning the same group neither
                // re-derives the profile nor resets OutputFolder.
                if (!ReferenceEquals(this._selectedProfileGroup, value))
                {
                    this._selectedProfileGroup = value;
                    base.NotifyPropertyChanged("SelectedProfileGroup");

                    // This runs after the group notification, so listeners see the new group
                    // before SelectedProfile and OutputFolder change.
                    this.SelectedProfile = ConversionProfileManager.Instance.FromProfileGroup(this.SelectedProfileGroup);
                }
            }
        }

        public IList<string> Urls
        {
            get
            {
                // The getter splits on line feeds only and expects UrlText to be non-null. Because
                // the setter ends each URL with AppendLine, on Windows the list [a, b] comes back
                // as "a\r", "b\r" and a trailing empty string.
                return new List<string>(this.UrlText.Split('\n'));;
            }
            set
            {
                IList<string> list = value;
                // A null list sets UrlText to null rather than to an empty string; either way
                // IsValidForm is false.
                if (list != null)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (string str in list)
                    {
                        builder.AppendLine(str);
                    }
                    this.UrlText = builder.ToString();
                }
                else
                {
                    this.UrlText = null;
                }
            }
        }

        public string UrlText
        {
            get
            {
                return this._urlText;
            }
            set
            {
                this._urlText = value;
                base.NotifyPropertyChanged("UrlText");
                base.NotifyPropertyChanged("IsValidForm");
            }
        }
        #endregion
        #region Private methods

        private void ExecuteCancelDialog(object param)
        {
            // Only the result is set here before the event; callers react through CancelPressed.
            this.Result = DialogResult.Negative;
            if (CancelPressed != null)
            {
                CancelPressed(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// This runs as async void from the command, so each awaited notification returns control
        /// to the dialog while the message shows. Unlike IsValidForm, these checks also require the
        /// output folder to exist on disk.
        /// </summary>
        private async void ExecuteConfirmDialog(object param)
        {
            _logger.Trace("btnOk_Click");
            if (this.SelectedProfile == null)
            {
                await UIHelper.ShowNotificationMessage(LocExtension.GetString("NoConversionProfileSpecified"));
                return;
            }
            // Without merging, URL text must be present and the output folder must exist before
            // the result becomes positive.
            if (!MergeFiles)
            {
                if (!string.IsNullOrEmpty(UrlText))
                {
                    if (Directory.Exists(this.OutputFolder))
                    {
                        this.Result = DialogResult.Positive;
                        OkPressed?.Invoke(this, new System.EventArgs());
                    }
                    else
                    {
                        _logger.Trace("Output directory does not exists");
                        await UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidOutputDirectory"));
                    }
                }
                else
                {
                    _logger.Trace("Please, select output directory");
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("SelectOutputDirectory"));
                }

            }
            else
            {
                // With merging, the checks run in order: folder set, folder exists, merge file
                // named. Only the first failing check is reported, and URL text is not checked in
                // this branch.
                if (string.IsNullOrEmpty(OutputFolder))
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("SelectOutputDirectory"));

                }
                else if(!Directory.Exists(OutputFolder))
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("InvalidOutputDirectory"));

                }
                else if (string.IsNullOrEmpty(MergedFile))
                {
                    await UIHelper.ShowNotificationMessage(LocExtension.GetString("SpecifyMergeFile"));
                } else {
                    Result = DialogResult.Positive;
                    OkPressed?.Invoke(this, new System.EventArgs());
                }
            }
        }

        /// <summary>
        /// The profile's file location is preferred; otherwise the application default directory is
        /// returned as is, without being created. For example, an empty converterPath with an empty
        /// default yields null, which leaves IsValidForm false.
        /// </summary>
        private string GetDefaultTargetPath(string converterPath)
        {
            string path = null;
            if (!string.IsNullOrEmpty(converterPath))
            {
                path = converterPath;
            }
            else if (!string.IsNullOrEmpty(ApplicationSettings.Instance.DefaultDirectory))
            {
                return ApplicationSettings.Instance.DefaultDirectory;
            }
            // Only a missing profile location is created. If creation fails, the failure is logged
            // and the path is still returned, so the Directory.Exists check in
            // ExecuteConfirmDialog catches it later.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception exception1)
                {
                    GameAnalytics.AddErrorEvent(EGAErrorSeverity.Error, "BatchDownloadViewModel.GetDefaultTargetPath " + exception1.Message);
                    _logger.TraceException("DefaultTargetPath", exception1);
                }
            }
            return path;
        }

        private void InitCommands()
        {
            // Both commands can always execute; validation happens inside ExecuteConfirmDialog
            // rather than through CanExecute.
            OkDialogCommand = new RelayCommand(new Action<object>(ExecuteConfirmDialog), param => true);
            CancelDialogCommand = new RelayCommand(new Action<object>(ExecuteCancelDialog), param => true);
        }
        #endregion

        /// <summary>
        /// OkPressed is raised only after ExecuteConfirmDialog has set a positive result.
        /// </summary>
        public event EventHandler OkPressed;
    }
}
