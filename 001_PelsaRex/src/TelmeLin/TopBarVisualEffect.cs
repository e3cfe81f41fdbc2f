/*
 * A visual-effect view that, on every layout pass, turns on layer backing and tints each sublayer
 * named "color copy" with a nearly opaque color; the constructors only pass through to
 * NSVisualEffectView.
 */
using AppKit;
using Foundation;
using System;
using CoreGraphics;
using CoreAnimation;

namespace TelmeLin
{
    [Register("TopBarVisualEffect")]
    public class TopBarVisualEffect : NSVisualEffectView
    {
        #region Constructors

        public TopBarVisualEffect()
        {
        }

        // Called when created from unmanaged code
        public TopBarVisualEffect(IntPtr handle) : base(handle)
        {
        }

        public TopBarVisualEffect(NSCoder coder) : base(coder)
        {
        }

        protected TopBarVisualEffect(NSObjectFlag t) : base(t)
        {
        }

        public TopBarVisualEffect(CGRect frameRect) : base(frameRect)
        {
        }

        #endregion

        void ReleaseDesignerOutlets()
        {
        }

        public override void Layout ()
        {
			base.Layout();

            if (!this.WantsLayer)
                this.WantsLayer = true;
                                  
          
            // A layer with no sublayers is left alone; the recolor repeats on each Layout call, so
            // a sublayer's color set elsewhere is replaced on the next pass.
            if (this.Layer.Sublayers == null)
                return;
            foreach(var sublayer in this.Layer.Sublayers)
            {
                if (sublayer.Name == "color copy")
                {
                    NSColor color = NSColor.FromRgb (0, 36, 26);
                    color = color.ColorWithAlphaComponent((nfloat)0.99f);

					sublayer.BackgroundColor = color.CGColor;
                }
            }

        }
    }
}
