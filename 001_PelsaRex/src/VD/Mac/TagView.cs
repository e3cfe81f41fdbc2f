using System;

using Foundation;
using AppKit;
using CoreGraphics;
using System.Collections.Generic;
using System.Linq;
using VD.Mac.Common;

namespace VD.Mac
{
    [Register("TagView")]
    public class TagView : NSView
    {
        #region Fields

        private NSBox colorBox;
        private NSImageView imgView;
        private NSTrackingArea trackingArea;
        private bool isSelected;
        /// <summary>
        /// Tags are 30 points apart starting at x = 5, so the tag at sequence number 2 sits at x =
        /// 65, 5 points up, with a 20×20 frame.
        /// </summary>
        private float initialLeft = 5f;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the colour this tag represents
        /// </summary>
        public NSColor TagColor { get; private set; }

        /// <summary>
        /// Gets or sets the controller notified of selection
        /// </summary>
        public VDSaveAsController ParentViewController { get; set; }

        /// <summary>
        /// Gets or sets whether this colour is selected
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;

                // The setter resizes the swatch right away, so it must not run before Configure
                // has created colorBox and imgView.
                if (isSelected)
                    ExpandColorBox();
                else
                    ShrinkColorBox();
            }
        }

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public TagView(IntPtr handle) : base(handle) { }

        public TagView() { }

        #endregion

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            ParentViewController?.NewTagColorSelected(TagColor);
        }

        /// <summary>
        /// Builds the colour swatch and positions the view
        /// </summary>
        /// <param name="color">Colour of the tag</param>
        /// <param name="sequencialNumber">Position of the tag in the row</param>
        public void Configure(NSColor color, int sequencialNumber)
        {
            TagColor = color;
            PositionView(sequencialNumber);

            // The clear colour stands for "no tag": it gets a border so it stays visible, shows a
            // close mark instead of a check, and starts out selected.
            bool isClear = color == NSColor.Clear;

            //round colour swatch
            colorBox = new NSBox
            {
                BoxType = NSBoxType.NSBoxCustom,
                WantsLayer = true,
                BorderWidth = isClear ? 1 : 0,
                CornerRadius = 7,
                FillColor = color
            };
            // The small swatch is a 14×14 circle inset by 3 inside the 20×20 view; ExpandColorBox
            // fills the whole view with a radius of 10.
            colorBox.Layer.MasksToBounds = true;
            AddSubview(colorBox);
            colorBox.SetFrameSize(new CGSize(14, 14));
            colorBox.SetFrameOrigin(new CGPoint(3, 3));

            //check or clear mark shown over the swatch
            imgView = new NSImageView
            {
                Hidden = true,
                Image = isClear ? NSImage.ImageNamed("w_close") : NSImage.ImageNamed("w_check"),
                ImageScaling = NSImageScale.AxesIndependently
            };
            AddSubview(imgView);
            imgView.SetFrameSize(new CGSize(20, 20));
            imgView.SetFrameOrigin(new CGPoint(0, 0));

            //the clear colour starts selected
            if (isClear)
            {
                ExpandColorBox();
                IsSelected = true;
            }

            // The tracking area is created from Bounds, so PositionView has to run first to set
            // the 20×20 size.
            trackingArea = new NSTrackingArea(Bounds,
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect,
                this, null);
            AddTrackingArea(trackingArea);
        }

        /// <summary>
        /// Places the view in its row
        /// </summary>
        /// <param name="sequencialNumber">Position of the tag in the row</param>
        private void PositionView(int sequencialNumber)
        {
            float left = initialLeft + 30 * sequencialNumber;
            var frame = new CGRect(left, 5, 20, 20);
            SetFrameSize(frame.Size);
            SetFrameOrigin(frame.Location);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);

            if (colorBox == null)
                return;

            ExpandColorBox();
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);

            // A selected swatch stays expanded when the pointer leaves; one that is not selected
            // shrinks back.
            if (colorBox == null || IsSelected)
                return;

            ShrinkColorBox();
        }

        /// <summary>
        /// Shows the swatch at full size with its mark
        /// </summary>
        private void ExpandColorBox()
        {
            colorBox.SetFrameSize(new CGSize(20, 20));
            colorBox.SetFrameOrigin(new CGPoint(0, 0));
            colorBox.CornerRadius = 10;
            imgView.Hidden = false;
        }

        /// <summary>
        /// Shows the swatch at its small size without mark
        /// </summary>
        private void ShrinkColorBox()
        {
            colorBox.SetFrameSize(new CGSize(14, 14));
            colorBox.SetFrameOrigin(new CGPoint(3, 3));
            colorBox.CornerRadius = 7;
            imgView.Hidden = true;
        }

        void ReleaseDesignerOutlets()
        {
        }
    }

    public class TagTokenFieldDelegate: NSTokenFieldDelegate
    {
        /// <summary>
        /// Each typed token is swapped for the first system tag whose name starts with it, ignoring
        /// case; a token with no match is dropped, so only known tags can be added.
        /// </summary>
        public override NSArray ShouldAddObjects(NSTokenField tokenField, NSArray tokens, nuint index)
        {
            //auto tag matches to the system tags
            List<string> matches = new List<string>();
            List<SystemTag> systemTags = TelmeLin.Common.Helper.GetSystemTags();

            //loop newly added tags
            for (nuint i = 0, count = tokens.Count; i < count; i++)
            {
                var givenToken = (string)tokens.GetItem<NSString>(i);

                //find any tags in our collection which start with the same characters
                SystemTag match = systemTags.FirstOrDefault(t => t.TagName.ToLower().StartsWith(givenToken.ToLower(), StringComparison.CurrentCulture));

                //return match
                if (match != null)
                    matches.Add(match.TagName);
            }

            //return matched tags
            var results = matches.ToArray();
            return NSArray.FromObjects(results);
        }
    }
}
