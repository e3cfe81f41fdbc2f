/*
 * Records a profile picked in one of three collection views (left, middle, right) on the parent
 * ProfileChooserController. SetManualSelection ignores a click on the profile already selected in
 * that list. Otherwise it sets SelectedProfile to the profile, or to null if the profile is not
 * selectable, stores it as that list's selection, and calls ProfileClicked.
 */
using AppKit;
using VD.Core.Conversion;

namespace VD.Mac.CollectionViews.Profiles
{
	public class ProfileViewDelegate : NSCollectionViewDelegateFlowLayout
	{
		public ProfileChooserController ParentViewController { get; set; }

		public ProfileViewDelegate (ProfileChooserController controller)
		{
			ParentViewController = controller;
		}

		public void SetManualSelection(ProfileModel profile, NSCollectionView list)
		{
			if (list.Identifier == "ProfileListLeft" && profile == ParentViewController.ProfileSelectedLeft) {
				return;
			}
			if (list.Identifier == "ProfileListMiddle" && profile == ParentViewController.ProfileSelectedMiddle) {
				return;
			}
			if (list.Identifier == "ProfileListRight" && profile == ParentViewController.ProfileSelectedRight) {
				return;
			}
			if (profile.IsSelectable) {
				ParentViewController.SelectedProfile = profile;
			} else {
				ParentViewController.SelectedProfile = null;
			}
			switch (list.Identifier) {
				case "ProfileListLeft":
					ParentViewController.ProfileSelectedLeft = profile;
					break;
				case "ProfileListMiddle":
					ParentViewController.ProfileSelectedMiddle = profile;
					break;
				case "ProfileListRight":
					ParentViewController.ProfileSelectedRight = profile;
					break;
				default:
					// A list with an unknown identifier is treated as the left list.
					ParentViewController.ProfileSelectedLeft = profile;
					break;
			}
			ParentViewController.ProfileClicked (list);
		}
	}
}
