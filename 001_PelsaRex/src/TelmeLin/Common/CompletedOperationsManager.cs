/*
 * Keeps one shared, observable list of finished video tasks, loads it from an XML file, saves it
 * back, and fills in missing thumbnails and stream details. Load deserializes the file on a
 * background worker, and the completion handler adds each item to the collection and then raises
 * OnLoadCompleted. Every addition passes the new items through CheckFilesActuality, which sends
 * tasks without previews to a second worker; that worker calls the video converter and writes the
 * results back through SetTaskProps. AddCompletedTask and Save write the collection on a fresh
 * thread, one save at a time.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using VD.Core.Common;
using VD.Core.Interfaces;
using VD.Core.Models;
using VD.Core.Settings;
using VD.Core.Tasks;
using VD.Core.Video;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Collections.Specialized;

#endregion

namespace TelmeLin.Common {
	public class CompletedOperationsManager : ICompletedOperationsManager {
		#region Static Fields

		private static CompletedOperationsManager instance;

		#endregion

		#region Static Properties

		/// <summary>
		/// Built on first access, not at type load.
		/// </summary>
		public static CompletedOperationsManager Instance {
			get {
				if (instance == null) {
					instance = new CompletedOperationsManager();
				}
				return instance;
			}
		}

		#endregion

		#region Fields

		private readonly string _configLocation = ApplicationSettings.CompletedTasksLocation;

		/// <summary>
		/// Static, so any instance shares it; building a second instance clears it.
		/// </summary>
		private static ItemObservableCollection<CompletedTask> _completedOperations;
		private BackgroundWorker _loadWorker = new BackgroundWorker();
		private BackgroundWorker _thumbNailsWorker = new BackgroundWorker();
		private readonly object _loadlocker = new object();
		private readonly object _savelocker = new object();

		#endregion

		#region Events

		public event EventHandler OnLoadCompleted;

		#endregion

		#region Constructors

		/// <summary>
		/// Both workers are wired before anything can start them. SetCompletedOperations then
		/// either creates the shared collection or, if an earlier instance already made it, empties
		/// it.
		/// </summary>
		public CompletedOperationsManager() {
			_loadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_loadWorker_RunWorkerCompleted);
			_loadWorker.DoWork += new DoWorkEventHandler(_loadWorker_DoWork);
			_thumbNailsWorker.DoWork+=new System.ComponentModel.DoWorkEventHandler(_thumbNailsWorker_DoWork);
			SetCompletedOperations();
		}

		#endregion

		#region Properties

		public ItemObservableCollection<CompletedTask> CompletedOperations { get { return _completedOperations; } }

		#endregion

		#region Public methods

		public void Save() {
			// Each call starts its own thread and passes the target path as the thread argument.
			new Thread(SaveThreadProc).Start(_configLocation);
		}

		#endregion

		#region Private methods

		private void DeleteItem(CompletedTask task) {
			_completedOperations.Remove(task);
		}

		/// <summary>
		/// The added items are copied into a separate list, so removals made by CheckFilesActuality
		/// touch only that copy, never the collection. On a remove or reset, NewItems is null and
		/// an empty list is checked.
		/// </summary>
		private void _completedOperations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			var newTasks = new List<CompletedTask>();
			if (e.NewItems != null) {
				foreach (CompletedTask task in e.NewItems) {
					newTasks.Add(task);
				}
			}
			CheckFilesActuality(newTasks);
		}

		private void _loadWorker_DoWork(object sender, DoWorkEventArgs e) {
			e.Result = LoadThreadProc(e.Argument as string);
		}

		private void _loadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			IList<CompletedTask> data = null;
			// A cancelled run adds nothing but still raises OnLoadCompleted.
			if (!e.Cancelled) {
				data = e.Result as SerializableList<CompletedTask>;
			}
			if (data != null && data.Count > 0) {
				foreach (CompletedTask task in data) {
					// Each Add raises CollectionChanged, so every loaded task is checked a second
					// time.
					_completedOperations.Add(task);
				}
			}
			if (OnLoadCompleted != null)
				OnLoadCompleted(this, new EventArgs());
		}

		private void _thumbNailsWorker_DoWork(object sender, DoWorkEventArgs e) {
			UpdateThumbnailsProc(e.Argument as IList<CompletedTask>);
		}

		/// <summary>
		/// Drops from the given list any task whose file name is null or whose file no longer
		/// exists. It gathers the remaining tasks that have no preview images. It loops over a
		/// ToArray copy so that removing items does not break the enumeration.
		/// </summary>
		private void CheckFilesActuality(IList<CompletedTask> tasks) {
			if (tasks == null)
				return;
			IList<CompletedTask> listToUpdate = new List<CompletedTask>();
			foreach (CompletedTask task in tasks.ToArray()) {
				if (task.FileName == null || !File.Exists(task.FileName)) {
					tasks.Remove(task);
				}
				else if (task.PreviewImages == null || task.PreviewImages.Count == 0) {
					listToUpdate.Add(task);
				}
			}
			UpdateThumbnails(listToUpdate);
		}

		private void CreateThumbnailsProc(CompletedTask task) {
			var converter = new VideoConverter();
			int audioBitrate;
			int audioSamplingrate;
			int videoBitrate;
			TimeSpan videolength;
			string[] thumbnails;
			long size;
			try {
				VideoStreamInfo info;
				// Thumbnails are requested at 300 by 235, and stream details come back through the
				// out parameter.
				thumbnails = converter.CreateThumbnails(task.FileName, new Size(300, 235), out info);
				audioBitrate = info.AudioBitrate;
				audioSamplingrate = info.AudioSamplingRate;
				videoBitrate = info.VideoBitrate;
				videolength = new TimeSpan(info.VideoDuration);
			} catch {
				thumbnails = new string[] {};
				audioBitrate = 0;
				audioSamplingrate = 0;
				videoBitrate = 0;
				videolength = new TimeSpan();
			}
			try {
				// The result is not used, and errors are ignored.
				converter.CalculateVideoDimensions(task.FileName);
			} catch {
				
			}
			
			try {
				var file = new FileInfo(task.FileName);
				size = file.Length;
			} catch {
				size = 0;
			}
			SetTaskProps(task, audioBitrate, audioSamplingrate, videoBitrate, videolength, thumbnails, size);
		}

		public void SetTaskProps(CompletedTask task, int audioBitrate, int audioSamplingrate, int videoBitrate, TimeSpan length,  string[] thumbnails, long size) {
			// The current tracking flag is saved, turned off while the properties are written, and
			// restored afterwards.
			bool oldValue = _completedOperations.TrackItemPropertyChanges;
			_completedOperations.TrackItemPropertyChanges = false;
			task.AudioBitrate = audioBitrate;
			task.AudioSamplingrate = audioSamplingrate;
			task.VideoBitrate = videoBitrate;
			task.Length = length;
			if (thumbnails != null) {
				task.PreviewImages.Clear();
				foreach (string thumbnail in thumbnails) {
					try {
						task.PreviewImages.Add(File.ReadAllBytes(thumbnail));
						// Each thumbnail file is read and then deleted. A file that fails is
						// skipped on its own.
						File.Delete(thumbnail);
					} catch {}
				}
			}
			task.Size = size;
			_completedOperations.TrackItemPropertyChanges = oldValue;
			// This is set after tracking is restored, so it runs under the original setting. It
			// keeps UpdateThumbnailsProc from processing the task again, even after a failed
			// conversion.
			task.DoNotRecreatePreviews = true;
		}

		public void LoadCompletedOperations() {
			Load();
		}

		private void Load() {
			lock (_loadlocker) {
				// The lock and the IsBusy check mean that calls arriving together start at most
				// one run; the extra calls are ignored.
				if (!_loadWorker.IsBusy) {
					_loadWorker.RunWorkerAsync(_configLocation);
				}
			}
		}

		private SerializableList<CompletedTask> LoadThreadProc(string configLocation) {
			try {
				if (File.Exists(configLocation)) {
					using (var instance = new FileStream(configLocation, FileMode.Open)) {
						var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
						var savedTasks = (SerializableList<CompletedTask>)new XmlSerializer(typeof(SerializableList<CompletedTask>)).Deserialize(XmlReader.Create(instance, readerSettings));
						instance.Close();
						// This runs on the worker thread. It prunes tasks whose files are gone
						// before they reach the collection, and it may start the thumbnail worker.
						CheckFilesActuality(savedTasks);
						return savedTasks;
					}
				}
				return new SerializableList<CompletedTask>();
			} catch {
				return new SerializableList<CompletedTask>();
			}
		}

		private 

		void SaveThreadProc(object param) {
			// A save requested while another is running waits for it to finish.
			Monitor.Enter(_savelocker);
			var configLocation = param as string;
			try {
				if (File.Exists(configLocation)) {
					try {
						// A failed delete is ignored because FileMode.Create overwrites the file
						// anyway.
						File.Delete(configLocation);
					} catch (Exception) {
					}
				}
				using (var fileStream = new FileStream(configLocation, FileMode.Create)) {
					var xmlSerializer = new XmlSerializer(typeof(SerializableList<CompletedTask>));
					// Takes a snapshot of the collection as it stands at this moment.
					var serializableList = new SerializableList<CompletedTask>(_completedOperations.ToArray());
					xmlSerializer.Serialize(fileStream, serializableList);
					fileStream.Close();
				}
			} catch (Exception) {
			} finally {
				// Errors are swallowed, but the monitor is always released so that waiting saves
				// can continue.
				Monitor.Exit(_savelocker);
			}
		}

		private void SetCompletedOperations() {
			if (_completedOperations == null) {
				_completedOperations = new ItemObservableCollection<CompletedTask>();
				_completedOperations.CollectionChanged+=new NotifyCollectionChangedEventHandler(_completedOperations_CollectionChanged);
			} else {
				_completedOperations.Clear();
			}
		}

		private void UpdateThumbnails(IList<CompletedTask> thumbnails) {
			// While the worker is busy, the list is dropped, not queued.
			if (!_thumbNailsWorker.IsBusy) {
				_thumbNailsWorker.RunWorkerAsync(thumbnails);
			}
		}

		private void UpdateThumbnailsProc(IList<CompletedTask> thumbnails) {
			if (thumbnails != null) {
				foreach (CompletedTask task in thumbnails) {
					try {
						if (!task.DoNotRecreatePreviews) {
							CreateThumbnailsProc(task);
						}
					} catch (Exception) {
					}
				}
			}
		}

		#endregion

		#region ICompletedOperationsManager Members

		/// <summary>
		/// Returns the same shared instance as CompletedOperations.
		/// </summary>
		public ObservableCollection<CompletedTask> GetCompletedOperations() {
			return _completedOperations;
		}

		public void AddCompletedTask(CompletedTask task) {

			// Tasks are matched by FileName using ordinal, case-sensitive ==. Adding a second task
			// with an identical path is ignored, and no save happens.
			var sameTask = _completedOperations.FirstOrDefault(f => f.FileName == task.FileName);
			if (sameTask == null) { //Такой задачи еще нет
				_completedOperations.Add(task);
				Save();
			}
		}

		void ICompletedOperationsManager.Load() {
			Load();
		}

		#endregion
	}
}
