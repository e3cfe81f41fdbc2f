/*
 * Supplies a collection view with one section of file items taken from the Data list. The
 * constructor makes this object the view's data source. Each item is built from the "ConvertItem"
 * prototype and dimmed when its file is unsupported and is not an existing directory.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using System.IO;
using TelmeLin.Common;
using CoreAnimation;

namespace TelmeLin.ViewControllers.Convert
{
    public class FileDataSource : NSCollectionViewDataSource
    {
        public FileDataSource(NSCollectionView parent)
        {
            ParentCollectionView = parent;
            // From here on the view asks this instance for counts and items, and those are read
            // from Data.
            ParentCollectionView.DataSource = this;
        }

        public NSCollectionView ParentCollectionView { get; set; }

        public List<FileItemModel> Data { get; set; } = new List<FileItemModel>();

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return Data.Count;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            // If the prototype does not produce a FileItemController, the view gets null for this
            // index path.
            if(!(collectionView.MakeItem("ConvertItem", indexPath) is FileItemController item))
                return null;

            item.FileItem = Data[(int)indexPath.Item];

            // checkFolder is true only for a path that exists as a directory, so an unsupported
            // folder stays at full opacity.
            bool checkFolder = Directory.Exists(item.FileItem.FullPath) && File.GetAttributes(item.FileItem.FullPath).HasFlag(FileAttributes.Directory);

            if (!item.FileItem.IsSupported && !checkFolder)
            {
                // Dims unsupported files. Reused items are reset to full opacity below.
                item.View.AlphaValue = 0.4f;
            }
            else
            {
                item.View.AlphaValue = 1f;
            }

            return item;
        }
    }
}
