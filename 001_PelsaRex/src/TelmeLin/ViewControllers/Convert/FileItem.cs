/*
 * Defines an NSView subclass registered with the Objective-C runtime as FileItem. Both its
 * native-handle and coder constructors go through a shared initialization step that does nothing.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using TelmeLin.Common;

namespace TelmeLin.ViewControllers.Convert
{
    [Register("FileItem")]
    public class FileItem : NSView
    {
        #region Constructors

        public FileItem(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FileItem(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {

        }

        #endregion
    }
}
