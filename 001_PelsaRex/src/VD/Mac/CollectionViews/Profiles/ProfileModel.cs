/*
 * Wraps a ProfileGroup for display as a tile. OriginalProfileGroup keeps the source object, while
 * ProfileTitle and IsSelectable are exported properties that raise key-value change notices on
 * every set, so bound views update.
 */
namespace VD.Mac.CollectionViews.Profiles
{
    using Foundation;
    using VD.Core.Conversion;

    [Register("ProfileModel")]
    public class ProfileModel : NSObject
    {
        #region Private Fields

        /// <summary>
        /// Null until assigned, unlike the empty-string default in the other models.
        /// </summary>
        private string profileTitle;
        private bool isSelectable;

        #endregion Private Fields

        #region Public Properties

        public ProfileGroup OriginalProfileGroup { get; set; }

        [Export("ProfileTitle")]
        public string ProfileTitle
        {
            get
            {
                return this.profileTitle;
            }
            set
            {
                this.WillChangeValue("ProfileTitle");
                this.profileTitle = value;
                this.DidChangeValue("ProfileTitle");
            }
        }

        /// <summary>
        /// ProfileController hides its expand arrow when this is true and shows it when false,
        /// whether or not the tile is selected.
        /// </summary>
        [Export("IsSelectable")]
        public bool IsSelectable
        {
            get
            {
                return this.isSelectable;
            }
            set
            {
                this.WillChangeValue("IsSelectable");
                this.isSelectable = value;
                this.DidChangeValue("IsSelectable");
            }
        }
        #endregion Public Properties
    }
}
