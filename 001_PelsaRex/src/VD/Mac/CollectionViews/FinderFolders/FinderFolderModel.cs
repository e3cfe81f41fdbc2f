/*
 * Observable description of one folder, for binding. Assigning FolderPath derives the folder's
 * name, whether the helper finds any contents, and the workspace icon, with change notices around
 * the whole update. The model also carries a child list under the key "finderFolderModelArray";
 * its add, insert, remove and replace methods are exported under selector names and each sends a
 * change notice for that key. The constructor assigns through FolderPath so the derived values are
 * filled from the start.
 */
using System;
using AppKit;
using Foundation;
using System.IO;
using System.Collections.Generic;

namespace VD.Mac.CollectionViews.FinderFolders
{
    [Register("FinderFolderModel")]
    public class FinderFolderModel : NSObject
    {
        /// <summary>
        /// Backing store for the child list; SetFeeds can replace it.
        /// </summary>
        NSMutableArray results = new NSMutableArray();

        string folderPath;

        #region Computed Properties

        [Export("FolderPath")]
        public string FolderPath
        {
            get { return folderPath; }
            set
            {
                WillChangeValue("FolderPath");
                WillChangeValue("FolderName");
                WillChangeValue("HasSubfolders");
                WillChangeValue("FolderIcon");
                WillChangeValue("Subfolders");
                folderPath = value;
                // Path.GetFileName takes the last component: "/Volumes/Media/Movies" gives
                // "Movies", while a trailing separator, as in "/Volumes/Media/", gives an empty
                // name.
                FolderName = Path.GetFileName(folderPath);
                List<NSUrl> folderContents = TelmeLin.Common.Helper.GetFolderContents(folderPath, true);
                // True when the helper returns null or an empty list; the icon is read either way.
                NoSubfolders = folderContents == null || folderContents.Count == 0;
                FolderIcon = NSWorkspace.SharedWorkspace.IconForFile(folderPath);
                DidChangeValue("FolderPath");
                DidChangeValue("FolderName");
                DidChangeValue("HasSubfolders");
                DidChangeValue("FolderIcon");
                DidChangeValue("Subfolders");
            }
        }

        [Export("FolderName")]
        public string FolderName
        {
            get;
            private set;
        }

        [Export("NoSubfolders")]
        public bool NoSubfolders
        {
            get; private set;
        }

        [Export("FolderIcon")]
        public NSImage FolderIcon
        {
            get; private set;
        }

        [Export("finderFolderModelArray")]
        public NSArray FinderFolterItems => results;


        /// <summary>
        /// Count of the child list; it sends no change notice of its own.
        /// </summary>
        [Export("NumberOfResults")]
        public nint NumberOfResults
        {
            get
            {
                return (nint)results.Count;
            }
        }

        #endregion

        #region Constructor

        public FinderFolderModel(string path)
        {
            FolderPath = path;
        }

        #endregion

        #region Methods

        [Export("addObject:")]
        public void AddFinderFolderItem(FinderFolderModel result)
        {
            WillChangeValue("finderFolderModelArray");
            results.Add(result);
            DidChangeValue("finderFolderModelArray");
        }

        [Export("insertObject:inFinderFolderModelArrayAtIndex:")]
        public void InsertFinderFolder(FinderFolderModel result, nint index)
        {
            WillChangeValue("finderFolderModelArray");
            results.Insert(result, index);
            DidChangeValue("finderFolderModelArray");
        }

        [Export("removeObjectFromFonderFolderModelArrayAtIndex:")]
        public void RemoveFinderFolder(nint index)
        {
            WillChangeValue("finderFolderModelArray");
            results.RemoveObject(index);
            DidChangeValue("finderFolderModelArray");
        }

        [Export("setFinderFolderModelArray:")]
        public void SetFeeds(NSMutableArray array)
        {
            WillChangeValue("finderFolderModelArray");
            // The passed array becomes the backing store itself rather than a copy of it.
            results = array;
            DidChangeValue("finderFolderModelArray");
        }

        #endregion
    }
}
