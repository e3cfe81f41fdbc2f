/*
 * Collection view that raises OnMouseDown after the base class has finished handling each
 * mouse-down.
 */
using System;

using Foundation;
using AppKit;
using System.Linq;

namespace VD.Mac
{
    [Register("VDCollectionView")]
    public class VDCollectionView : NSCollectionView
    {
        /// <summary>
        /// Track clicking on popup
        /// </summary>
        public event EventHandler OnMouseDown;

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            // Without subscribers nothing is raised; otherwise each click sends a new empty
            // EventArgs.
            if (OnMouseDown != null)
                OnMouseDown(this, new EventArgs());
        }

        #region Constructors

        // Called when created from unmanaged code
        public VDCollectionView(IntPtr handle) : base(handle) { }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }

    }
}
