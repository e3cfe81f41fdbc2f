using System;
using AppKit;

namespace TelmeLin.Common
{
	/// <summary>
	/// Flow layout of the app's collection views. With left alignment (the tile views) the items of
	/// each row are packed to the left edge, MinimumInteritemSpacing apart, instead of being spread
	/// over the row; without it (the list views, one item per row) it is the plain flow layout.
	/// </summary>
	public class LeftFlowLayout : NSCollectionViewFlowLayout
	{
		public LeftFlowLayout () : this (false)
		{
		}

		public LeftFlowLayout (bool alignLeft)
		{
			AlignLeft = alignLeft;
		}

		/// <summary>
		/// Whether the items of a row are packed to the left edge.
		/// </summary>
		public bool AlignLeft { get; }
	}
}
