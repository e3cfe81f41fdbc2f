/*
 * Custom NSView whose appearance settings are exported to the Objective-C runtime under their own
 * names. DrawRect resets those settings to fixed values on each draw. It then strokes a closed
 * path of curves between (0, borderRadius) and (borderRadius, 0), near the view's origin corner.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace TelmeLin
{
    public class VDTooltip: NSView
    {
        /// <summary>
        /// Export makes each property reachable by key-value coding under the given name.
        /// </summary>
        [Export("arrowTopLeft")]
        public bool arrowTopLeft { get; set; }

        [Export("arrowTopCenter")]
        public bool arrowTopCenter { get; set; }

        [Export("arrowTopRight")]
        public bool arrowTopRight { get; set; }

        [Export("arrowBottomLeft")]
        public bool arrowBottomLeft { get; set; }

        [Export("arrowBottomCenter")]
        public bool arrowBottomCenter { get; set; }

        [Export("arrowBottomRight")]
        public bool arrowBottomRight { get; set; }

        [Export("fillColor")]
        public NSColor fillColor { get; set; }

        [Export("borderColor")]
        public NSColor borderColor { get; set; }

        [Export("borderRadius")]
        public float borderRadius { get; set; }

        [Export("borderWidth")]
        public float borderWidth { get; set; }

        NSColor shadowColor = NSColor.FromRgba(0, 0, 0, 0.14f);
				

        /// <summary>
        /// The handle constructor is the one used when the view is created from a nib; the
        /// parameterless one serves creation in code.
        /// </summary>
        public VDTooltip(IntPtr handle) : base(handle) {
              
        }
        public VDTooltip(): base(){
            
        }

        public override void DrawRect(CGRect dirtyRect) {
            // These assignments run on every draw, so values set from outside are replaced before
            // the path is built.
            arrowTopCenter = true;
            fillColor = NSColor.FromRgb(250, 250, 250);
            borderColor = NSColor.FromRgb(250, 250, 250);
            borderRadius = 18;
            borderWidth = 1;

            
            var borderPath = new NSBezierPath();
            // With borderRadius 18 the path runs from (0, 18) to (18, 0) with control points (0,
            // 9) and (9, 0), then back along the mirrored curve; the pair is repeated, so both
            // strokes follow the same arc.
            borderPath.MoveTo(new CGPoint(0, borderRadius));
            borderPath.CurveTo(new CGPoint(borderRadius, 0), new CGPoint(0, borderRadius/2), new CGPoint(borderRadius/2, 0));
            borderPath.LineTo(new CGPoint(borderRadius, 0));
            borderPath.CurveTo(new CGPoint(0, borderRadius), new CGPoint(borderRadius/2, 0), new CGPoint(0, borderRadius/2));
            borderPath.LineTo(new CGPoint(0, borderRadius));
            borderPath.CurveTo(new CGPoint(borderRadius, 0), new CGPoint(0, borderRadius/2), new CGPoint(borderRadius/2, 0));
            borderPath.LineTo(new CGPoint(borderRadius, 0));
            borderPath.CurveTo(new CGPoint(0, borderRadius), new CGPoint(borderRadius/2, 0), new CGPoint(0, borderRadius/2));
            borderPath.ClosePath();
            // The path is stroked only, never filled.
            borderPath.Stroke();
        }
    }
}
