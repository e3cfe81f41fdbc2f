/*
 * Presents one TagModel as a colored swatch and a name in the tag collection view. The swatch is
 * painted by DrawColor, which runs whenever the tag, the selection or the layout changes, so its
 * border follows light or dark appearance. A mouse press selects the item and, unless Command is
 * held, reports the tag to the collection view's TagsViewDelegate, which is how a click reaches
 * the save-as controller.
 */
using System;
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.Tags
{
    [Register ("TagController")]
    public partial class TagController : NSCollectionViewItem
	{
        private TagModel tag;

        [Export("Tag")]
        public TagModel Tag 
        { 
            get { return tag; }
            set { 
                WillChangeValue("Tag");
                tag = value;
                // The swatch is repainted before observers are told of the change.
                DrawColor();
                DidChangeValue("Tag");
            }
        }

        public override bool Selected {
            get {
                return base.Selected;
            }
            set {
                base.Selected = value;
                if (value)
                {
                    View.Layer.BackgroundColor = NSColor.FromRgb(36, 142, 251).CGColor;
                    lblTagName.TextColor = NSColor.White;

                }
                else
                {
                    View.Layer.BackgroundColor = NSColor.Clear.CGColor;
                    // Unselected text is solid white on dark appearance and solid black on light,
                    // over a cleared layer background.
                    lblTagName.TextColor = TelmeLin.Common.Helper.IsViewInDarkMode(View) ? NSColor.White : NSColor.Black;
                }
                DrawColor();
            }
        }

        public override void MouseDown (NSEvent theEvent)
        {
            // Selection is set before the modifier check, so a Command-click still selects the
            // item but does not report it.
            Selected = true;
            if (!theEvent.ModifierFlags.HasFlag (NSEventModifierMask.CommandKeyMask)) 
            {
                if (View.Superview is NSCollectionView) 
                {
                    ((View.Superview as NSCollectionView).Delegate as  TagsViewDelegate).TagClicked(this.Tag);
                }
            }
            base.MouseDown (theEvent);
        }

        public override void ViewWillLayout()
        {
            // The self-assignment reruns the setter, refreshing colors after an appearance change.
            Selected = Selected;
            DrawColor();
            base.ViewWillLayout();
        }

        void DrawColor()
        {
            // Does nothing while Tag is null.
            if (this.Tag == null)
                return;

            boxColor.FillColor = this.Tag.TagColor;
            boxColor.WantsLayer = true;
            boxColor.Layer.CornerRadius = 5;
            // Only a clear swatch gets a 1-point outline, 40% white on dark appearance or 40%
            // black on light, so it still has a visible edge.
            boxColor.Layer.BorderWidth = this.Tag.TagColor == NSColor.Clear ? 1 : 0;
            boxColor.Layer.BorderColor = TelmeLin.Common.Helper.IsViewInDarkMode (View) ? NSColor.White.ColorWithAlphaComponent(0.4f).CGColor : NSColor.Black.ColorWithAlphaComponent(0.4f).CGColor;
            boxColor.Layer.MasksToBounds = true;
        }

        public override void ViewDidLoad()
        {
            
            boxColor.CornerRadius = 5;
            boxColor.BorderWidth = 0;
            boxColor.WantsLayer = true;
            base.ViewDidLoad();
        }

        public TagController (IntPtr handle) : base (handle)
		{
            Initialize ();
		}

		[Export ("initWithCoder:")]
		public TagController (Foundation.NSCoder coder) : base (coder)
		{
            Initialize ();
		}

		public TagController () : base ("Tag", NSBundle.MainBundle)
		{
            Initialize ();
		}

		public TagController (string nibName, NSBundle nibBundle) : base (nibName, nibBundle)
		{
            Initialize ();
		}

		void Initialize ()
		{
        }
        
		public new Tag View {
			get {
				return (Tag)base.View;
			}
		}
	}
}
