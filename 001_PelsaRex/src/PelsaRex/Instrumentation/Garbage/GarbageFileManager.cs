/*
 * Tracks temporary files and folders by owner identity and deletes them on request or on disposal.
 * Each public mutation runs through InvokeLocalAction, which marshals it onto the dispatcher of
 * the thread that created the manager, so the two lists are touched on that thread. Owners get an
 * identity from GetNewIdentity, register paths with AddFile or AddFolder, withdraw them with the
 * Exclude methods, and call CollectMyGarbage to delete their own entries. Dispose deletes
 * everything still listed. An entry whose deletion throws stays listed for a later attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace PelsaRex.Instrumentation.Garbage
{
    public class GarbageFileManager : IDisposable
    {
        private delegate bool GerbageItemFilter(GarbageItem<string> garbageItem);
        private delegate void ItemProcessor(string garbageItem);

        private readonly IList<GarbageItem<String>> files;
        private readonly IList<GarbageItem<String>> folders;
        /// <summary>
        /// Captured from the creating thread. Dispatcher.CurrentDispatcher creates a dispatcher if
        /// that thread had none.
        /// </summary>
        private readonly Dispatcher mainDispatcher;

        /// <summary>
        /// Created lazily by whichever thread first reads Instance, and that thread's dispatcher is
        /// the one used.
        /// </summary>
        private static GarbageFileManager instance;

        public GarbageFileManager()
        {
            this.mainDispatcher = Dispatcher.CurrentDispatcher;
            this.files = new List<GarbageItem<string>>();
            this.folders = new List<GarbageItem<string>>();
        }


        public static GarbageFileManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GarbageFileManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs synchronously, blocking the caller until the action ends. Any
        /// exception the action throws is swallowed here, so callers get no error.
        /// </summary>
        private void InvokeLocalAction(Action mothod)
        { 
            try
            {
                if (mainDispatcher != null)
                {
                    this.mainDispatcher.Invoke(mothod);
                }
                else
                {
                    mothod.Invoke();
                }
            }
            catch
            {
            }
            
        }


        public void AddFile(String fileName, String ownerIdentity)
        {
            // Duplicates are not checked, so the same path and owner can be listed twice; Exclude
            // and Collect then remove both entries together.
            InvokeLocalAction(() =>
               files.Add(new GarbageItem<string> { ItemObject = fileName, Owner = ownerIdentity }));

        }

        public void ExcludeFile(String fileName, String ownerIdentity)
        { 
            // Removes only entries whose path and owner both match exactly; entries for the same
            // path under other owners stay.
            InvokeLocalAction(() =>
                ExcludeItem(files, item => item.ItemObject == fileName && item.Owner == ownerIdentity));
        }

        public void AddFolder(String folderName, String ownerIdentity)
        {
            InvokeLocalAction(() =>
                  folders.Add(new GarbageItem<string> { ItemObject = folderName, Owner = ownerIdentity }));

        }

        public void ExcludeFolder(String folderName, String ownerIdentity)
        {
            InvokeLocalAction(() =>
            ExcludeItem(folders, item => item.ItemObject == folderName && item.Owner == ownerIdentity));
        }

        /// <summary>
        /// Returns a fresh GUID string, so separately created owners get distinct identities.
        /// </summary>
        public static string GetNewIdentity()
        {
            return Guid.NewGuid().ToString();
        }

        public void CollectMyGarbage(String identity)
        {
            InvokeLocalAction(() =>
                {
                    // Files are processed before folders, each file on its own, even when it lies
                    // inside a listed folder that the recursive Directory.Delete would remove.
                    this.CollectGarbage(files, item => item.Owner == identity, fileItem => File.Delete(fileItem));
                    this.CollectGarbage(folders, item => item.Owner == identity, fileItem => Directory.Delete(fileItem, true));
                });
        }

        private void ExcludeItem(IList<GarbageItem<string>> garbageCollection, Func<GarbageItem<string>, bool> garbageFiler)
        {
            // The query is snapshotted with ToArray before any removal, because removing while
            // enumerating the lazy Where would invalidate the list's enumerator.
            var workItems = garbageCollection.Where(garbageFiler);
            var tmpList = workItems.ToArray();

            foreach (var garbageItem in tmpList)
            {
                garbageCollection.Remove(garbageItem);
            }
        }

        private void CollectGarbage(IList<GarbageItem<String>> garbageCollection, Func<GarbageItem<string>, bool> garbageFiler, ItemProcessor garbageProcessor)
        {
            var workItems = garbageCollection.Where(garbageFiler);
            var tmpList = workItems.ToArray();

            foreach (var garbageItem in tmpList)
            {
                try
                {
                    // An entry is removed only after its delete returns. If the delete throws, for
                    // example because a file is in use, the catch leaves the entry listed.
                    garbageProcessor(garbageItem.ItemObject);
                    garbageCollection.Remove(garbageItem);
                }
                catch
                {
                }
            }
        }


        private void CollectAllGarbage()
        {
            this.CollectGarbage(files, item => true, fileItem => File.Delete(fileItem));
            this.CollectGarbage(folders, item => true, fileItem => Directory.Delete(fileItem, true));
        }


        #region IDisposable Members

        public void Dispose()
        {
            // Collects the entries of every owner, again through the dispatcher.
            this.InvokeLocalAction(CollectAllGarbage);
        }

        #endregion

    }
}
