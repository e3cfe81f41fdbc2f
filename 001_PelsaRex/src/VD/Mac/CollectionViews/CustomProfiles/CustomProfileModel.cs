/*
 * Wraps a VideoConversionProfile for display. OriginalProfile keeps the source object, and
 * ProfileName is the exported text a tile can bind to; it raises key-value change notices on every
 * set and starts as an empty string.
 */
namespace VD.Mac.CollectionViews.CustomProfiles
{
    using Foundation;
    using VD.Core.Models;

    [Register("CustomProfileModel")]
    public class CustomProfileModel : NSObject
    {
        #region Private Fields

        private string name = string.Empty;

        #endregion Private Fields

        #region Public Properties

        public VideoConversionProfile OriginalProfile { get; set; }

        [Export("ProfileName")]
        public string ProfileName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.WillChangeValue("ProfileName");
                this.name = value;
                this.DidChangeValue("ProfileName");
            }
        }
        #endregion Public Properties
    }
}
