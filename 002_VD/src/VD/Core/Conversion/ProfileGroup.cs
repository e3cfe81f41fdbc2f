using System.Collections.Generic;
using VD.Core.Common;

namespace VD.Core.Conversion
{
    /// <summary>
    /// A node of the tree of profiles that the screens list: a group that holds other groups, or
    /// a selectable leaf whose Identity is a profile's.
    /// </summary>
    public class ProfileGroup : Notifier
    {
        private bool _isSelected;

        public string Identity { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// The key of the group's caption, e.g. "LastUsed" for the profiles used last.
        /// </summary>
        public string CaptionId { get; set; }

        public object Tag { get; set; }

        public ProfileGroupIcons Icon { get; set; }

        public bool IsSelectable { get; set; }

        public bool IsPremium { get; set; }

        public bool AudioOnly { get; set; }

        public bool VideoOnly { get; set; }

        public int Order { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public List<ProfileGroup> Groups { get; set; }

        public bool HasGroups
        {
            get { return Groups != null && Groups.Count > 0; }
        }

        public bool SelectableOrHasGroups
        {
            get { return IsSelectable || HasGroups; }
        }
    }
}
