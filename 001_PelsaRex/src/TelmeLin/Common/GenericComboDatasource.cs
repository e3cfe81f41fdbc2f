using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace TelmeLin.Common
{
	/// <summary>
	/// One entry of a combo box: the key the code works with and the text shown.
	/// </summary>
	public class GenericComboItem
	{
		public GenericComboItem (string key, string value)
		{
			Key = key;
			Value = value;
		}

		public string Key { get; }
		public string Value { get; }
	}

	/// <summary>
	/// Combo box data source over a list of key/text pairs; the box shows the texts.
	/// </summary>
	public class GenericComboDatasource : NSComboBoxDataSource
	{
		readonly List<GenericComboItem> items = new List<GenericComboItem> ();

		public void Add (GenericComboItem item)
		{
			items.Add (item);
		}

		public override nint ItemCount (NSComboBox comboBox) => items.Count;

		public override NSObject ObjectValueForItem (NSComboBox comboBox, nint index) => new NSString (ValueForIndex ((int)index));

		/// <summary>
		/// The shown text of the entry at the index; empty outside the list.
		/// </summary>
		public string ValueForIndex (int index) => index >= 0 && index < items.Count ? items [index].Value : string.Empty;

		/// <summary>
		/// The key of the entry at the index; null outside the list.
		/// </summary>
		public string KeyForIndex (int index) => index >= 0 && index < items.Count ? items [index].Key : null;

		/// <summary>
		/// The key of the first entry showing the text; null when none does.
		/// </summary>
		public string KeyForValue (string value) => items.FirstOrDefault (i => i.Value == value)?.Key;
	}
}
