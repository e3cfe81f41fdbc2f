// Stand-in for Xamarin.Mac (AppKit): controls and cells. They show nothing and no one clicks them; what the code
// reads back (text, state, selected item, value) is what was set.
using System;
using System.Globalization;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSCellStateValue : long
	{
		Mixed = -1,
		Off = 0,
		On = 1,
	}

	public enum NSTextAlignment : ulong
	{
		Left = 0,
		Right = 1,
		Center = 2,
		Justified = 3,
		Natural = 4,
	}

	public enum NSLineBreakMode : ulong
	{
		ByWordWrapping,
		CharWrapping,
		Clipping,
		TruncatingHead,
		TruncatingTail,
		TruncatingMiddle,
	}

	public enum NSImageScale : ulong
	{
		ProportionallyDown,
		AxesIndependently,
		None,
		ProportionallyUpOrDown,
	}

	public enum NSBezelStyle : ulong
	{
		Rounded = 1,
		RegularSquare = 2,
		Disclosure = 5,
		ShadowlessSquare = 6,
		Circular = 7,
		TexturedSquare = 8,
		HelpButton = 9,
		SmallSquare = 10,
		TexturedRounded = 11,
		RoundRect = 12,
		Recessed = 13,
		RoundedDisclosure = 14,
		Inline = 15,
	}

	public class NSCell : NSObject
	{
		public NSCell ()
		{
		}

		public NSCell (IntPtr handle) : base (handle)
		{
		}

		public bool Highlighted { get; set; }
	}

	public class NSActionCell : NSCell
	{
		public NSActionCell ()
		{
		}

		public NSActionCell (IntPtr handle) : base (handle)
		{
		}
	}

	public class NSButtonCell : NSActionCell
	{
		public NSButtonCell ()
		{
		}

		public NSButtonCell (IntPtr handle) : base (handle)
		{
		}

		public virtual void Highlight (bool flag, CGRect withFrame, NSView inView)
		{
			Highlighted = flag;
		}
	}

	public class NSControl : NSView
	{
		string stringValue = string.Empty;
		NSObject objectValue;

		public NSControl ()
		{
		}

		public NSControl (IntPtr handle) : base (handle)
		{
		}

		public NSControl (NSCoder coder) : base (coder)
		{
		}

		public NSControl (CGRect frameRect) : base (frameRect)
		{
		}

		public virtual NSCell Cell { get; set; } = new NSActionCell ();
		public virtual bool Enabled { get; set; } = true;
		public bool Highlighted { get; set; }
		public virtual NSFont Font { get; set; }
		public virtual NSFormatter Formatter { get; set; }
		NSText currentEditor;
		/// <summary>The field editor while the control is being edited, that is while it is its window's first responder.</summary>
		public NSText CurrentEditor => Window?.FirstResponder == this ? currentEditor ??= new NSText () : null;

		public event EventHandler Activated;

		/// <summary>The value as text; the number values read it and write it.</summary>
		public virtual string StringValue {
			get => stringValue;
			set {
				stringValue = value ?? string.Empty;
				objectValue = new NSString (stringValue);
			}
		}

		/// <summary>The value as an object; a string object also becomes the text.</summary>
		public virtual NSObject ObjectValue {
			get => objectValue;
			set {
				objectValue = value;
				stringValue = value is NSArray || value == null ? string.Empty : value.ToString ();
			}
		}

		/// <summary>The text read as a number (0 when it is none).</summary>
		public virtual int IntValue {
			get => (int)Math.Round (Number);
			set => StringValue = value.ToString (CultureInfo.InvariantCulture);
		}

		/// <summary>The text read as a number (0 when it is none).</summary>
		public virtual float FloatValue {
			get => (float)Number;
			set => StringValue = value.ToString (CultureInfo.InvariantCulture);
		}

		double Number => double.TryParse (stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
	}

	public class NSButton : NSControl
	{
		NSCellStateValue state;
		string title = string.Empty;

		public NSButton ()
		{
		}

		public NSButton (IntPtr handle) : base (handle)
		{
		}

		public NSButton (NSCoder coder) : base (coder)
		{
		}

		public NSButton (CGRect frameRect) : base (frameRect)
		{
		}

		public virtual string Title {
			get => title;
			set {
				title = value ?? string.Empty;
				attributedTitle = null;
			}
		}

		NSAttributedString attributedTitle;

		/// <summary>The styled title; setting it also sets Title to its text.</summary>
		public virtual NSAttributedString AttributedTitle {
			get => attributedTitle ?? new NSAttributedString (title);
			set {
				attributedTitle = value;
				title = value?.Value ?? string.Empty;
			}
		}

		public virtual NSImage Image { get; set; }
		public NSBezelStyle BezelStyle { get; set; }
		public bool Bordered { get; set; } = true;
		public bool AllowsMixedState { get; set; }

		public virtual NSCellStateValue State {
			get => state;
			set => state = value;
		}
	}

	public class NSTextField : NSControl
	{
		public NSTextField ()
		{
		}

		public NSTextField (IntPtr handle) : base (handle)
		{
		}

		public NSTextField (NSCoder coder) : base (coder)
		{
		}

		public NSTextField (CGRect frameRect) : base (frameRect)
		{
		}

		public NSColor BackgroundColor { get; set; }
		public NSColor TextColor { get; set; }
		public bool Bordered { get; set; }
		public bool Editable { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public bool RefusesFirstResponder { get; set; }
		public NSFocusRingType FocusRingType { get; set; }
		public NSLineBreakMode LineBreakMode { get; set; }
		public string PlaceholderString { get; set; }

		public virtual void DidChange (NSNotification notification) { }
		public virtual void DidEndEditing (NSNotification notification) { }
		public virtual bool PerformKeyEquivalent (NSEvent theEvent) => false;
	}

	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField ()
		{
		}

		public NSSecureTextField (IntPtr handle) : base (handle)
		{
		}

		public NSSecureTextField (NSCoder coder) : base (coder)
		{
		}
	}

	public class NSSearchField : NSTextField
	{
		public NSSearchField ()
		{
		}

		public NSSearchField (IntPtr handle) : base (handle)
		{
		}

		public NSSearchField (NSCoder coder) : base (coder)
		{
		}

		/// <summary>The cancel button's place: a square at the right end of the field.</summary>
		public CGRect GetRectForCancelButton (bool forBounds)
		{
			var side = Bounds.Height;
			return new CGRect (Bounds.Width - side, 0, side, side);
		}
	}

	public class NSTokenField : NSTextField
	{
		public NSTokenField ()
		{
		}

		public NSTokenField (IntPtr handle) : base (handle)
		{
		}

		public NSTokenField (NSCoder coder) : base (coder)
		{
		}

		public NSTokenFieldDelegate Delegate { get; set; }

		/// <summary>The tokens, as an array: an empty one while there are none.</summary>
		public override NSObject ObjectValue {
			get => base.ObjectValue ?? (base.ObjectValue = new NSArray ());
			set => base.ObjectValue = value;
		}
	}

	public class NSTokenFieldDelegate : NSObject
	{
		public NSTokenFieldDelegate ()
		{
		}

		public NSTokenFieldDelegate (IntPtr handle) : base (handle)
		{
		}

		public virtual string[] GetCompletionStrings (NSTokenField tokenField, string substring, nint tokenIndex, nint selectedIndex) => new string[0];

		public virtual NSArray ShouldAddObjects (NSTokenField tokenField, NSArray tokens, nuint index) => tokens;
	}

	public class NSComboBoxDataSource : NSObject
	{
		public NSComboBoxDataSource ()
		{
		}

		public NSComboBoxDataSource (IntPtr handle) : base (handle)
		{
		}

		public virtual nint ItemCount (NSComboBox comboBox) => 0;

		public virtual NSObject ObjectValueForItem (NSComboBox comboBox, nint index) => null;
	}

	public class NSComboBox : NSTextField
	{
		nint selectedIndex = -1;

		public NSComboBox ()
		{
		}

		public NSComboBox (IntPtr handle) : base (handle)
		{
		}

		public NSComboBox (NSCoder coder) : base (coder)
		{
		}

		public NSComboBoxDataSource DataSource { get; set; }
		public bool UsesDataSource { get; set; }
		public bool Completes { get; set; }
		public nint VisibleItems { get; set; }

		/// <summary>The selected item's index, or -1.</summary>
		public nint SelectedIndex => selectedIndex;

		/// <summary>Selects the item and shows its value as the text.</summary>
		public void SelectItem (nint index)
		{
			selectedIndex = index;
			if (index >= 0 && UsesDataSource && DataSource != null)
				StringValue = DataSource.ObjectValueForItem (this, index)?.ToString () ?? string.Empty;
		}
	}

	/// <summary>A pop-up button whose items are those of its menu.</summary>
	public class NSPopUpButton : NSButton
	{
		NSMenuItem selected;

		public NSPopUpButton ()
		{
		}

		public NSPopUpButton (IntPtr handle) : base (handle)
		{
		}

		public NSPopUpButton (NSCoder coder) : base (coder)
		{
		}

		public static class Notifications
		{
			public static NSObject ObserveWillPopUp (NSObject objectToObserve, EventHandler<NSNotificationEventArgs> handler)
			{
				return NSNotificationCenter.DefaultCenter.AddObserver (new NSString ("NSPopUpButtonWillPopUpNotification"),
					n => handler (n.Object, new NSNotificationEventArgs (n)), objectToObserve);
			}
		}

		public override NSMenu Menu { get; set; } = new NSMenu ();
		public bool AutoEnablesItems { get; set; } = true;
		public nint ItemCount => (nint)Menu.Count;

		/// <summary>The selected item; the first one when none was selected or the selected one was removed.</summary>
		public NSMenuItem SelectedItem {
			get {
				if (selected != null && selected.Menu == Menu)
					return selected;
				return Menu.Count > 0 ? Menu.ItemAt (0) : null;
			}
		}

		public NSMenuItem[] Items () => Menu.Items;

		public NSMenuItem ItemAtIndex (nint index) => Menu.ItemAt (index);

		public nint IndexOfItem (NSMenuItem item) => Menu.IndexOf (item);

		public void SelectItem (NSMenuItem item)
		{
			selected = item;
		}

		/// <summary>Selects the item at the index; -1 (or an index past the end) selects none.</summary>
		public void SelectItem (nint index)
		{
			selected = index >= 0 && index < Menu.Count ? Menu.ItemAt (index) : null;
		}
	}

	public class NSImageView : NSControl
	{
		public NSImageView ()
		{
		}

		public NSImageView (IntPtr handle) : base (handle)
		{
		}

		public NSImageView (NSCoder coder) : base (coder)
		{
		}

		public NSImageView (CGRect frameRect) : base (frameRect)
		{
		}

		public virtual NSImage Image { get; set; }
		public NSImageScale ImageScaling { get; set; }
	}

	public class NSProgressIndicator : NSView
	{
		public NSProgressIndicator ()
		{
		}

		public NSProgressIndicator (IntPtr handle) : base (handle)
		{
		}

		public double DoubleValue { get; set; }

		public void StartAnimation (NSObject sender)
		{
		}

		public void StopAnimation (NSObject sender)
		{
		}
	}

	public class NSSegmentedControl : NSControl
	{
		public NSSegmentedControl ()
		{
		}

		public NSSegmentedControl (IntPtr handle) : base (handle)
		{
		}

		public nint SelectedSegment { get; set; } = -1;

		public bool IsSelectedForSegment (nint segment) => SelectedSegment == segment;

		public void SelectSegment (nint segment)
		{
			SelectedSegment = segment;
		}

		/// <summary>Nothing shows the image.</summary>
		public void SetImage (NSImage image, nint segment)
		{
		}
	}

	public class NSSlider : NSControl
	{
		public NSSlider ()
		{
		}

		public NSSlider (IntPtr handle) : base (handle)
		{
		}

		public double MinValue { get; set; }
		public double MaxValue { get; set; } = 1;
	}

	public class NSDatePicker : NSControl
	{
		public NSDatePicker ()
		{
		}

		public NSDatePicker (IntPtr handle) : base (handle)
		{
		}

		public NSDate DateValue { get; set; } = new NSDate ();
	}
}
