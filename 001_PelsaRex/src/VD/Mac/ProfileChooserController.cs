/*
 * Drives a three-column chooser of conversion profile groups. The left column holds the root
 * groups, and clicking an item in a column fills the next column with that item's subgroups.
 * ProfileClicked is the hub, keyed on each collection view's Identifier, and it expects the
 * clicked item to be stored already in the matching ProfileSelected property. SelectedProfile
 * switches the window's default button between Select and Cancel. Select or Cancel ends the sheet
 * on whichever parent controller was supplied, and the save-as parent is checked first.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using Foundation;
using AppKit;
using VD.Core.Conversion;
using VD.Core.Localization;
using VD.Mac.CollectionViews.Profiles;
using CoreGraphics;
using TelmeLin.Common;

namespace VD.Mac
{
	public partial class ProfileChooserController : AppKit.NSViewController
	{
		#region Constructors
		public TelmeLin.VDMainController MainController { get; set; }
		public VDSaveAsController SaveAsController { get; set; }

		private ProfileModel selectedProfile;
		public ProfileModel SelectedProfile
		{
			get
			{
				return selectedProfile;
			}
			// Set to null whenever the left column is clicked, so any earlier choice is dropped
			// and Select stays disabled until a new profile is chosen.
			set
			{
				selectedProfile = value;
				if (selectedProfile != null)
				{
					MakeButtonDefault(btnSelect);
				}
				else
				{
					btnSelect.Enabled = false;
					MakeButtonDefault(btnCancel);
				}
			}
		}

		/// <summary>
		/// The item last clicked in each column; ProfileClicked reads these to decide which group
		/// to expand.
		/// </summary>
		public ProfileModel ProfileSelectedLeft { get; set; }
		public ProfileModel ProfileSelectedMiddle { get; set; }
		public ProfileModel ProfileSelectedRight { get; set; }

		public ProfileDataSource DataSourceLeft { get; set; }
		public ProfileDataSource DataSourceMiddle { get; set; }
		public ProfileDataSource DataSourceRight { get; set; }

		public void ProfileClicked(NSCollectionView list)
		{
			// A left-column click invalidates everything to its right, so the chosen profile and
			// both other columns are cleared before the new subgroups are listed.
			if (list.Identifier == "ProfileListLeft")
			{
				SelectedProfile = null;
				ProfileSelectedMiddle = null;
				ProfileSelectedRight = null;

				DataSourceMiddle.Data.Clear();
				DataSourceRight.Data.Clear();
				ListRight.ReloadData();
				ListMiddle.ReloadData();

				// A group without subgroups leaves the middle column empty.
				if (!ProfileSelectedLeft.OriginalProfileGroup.HasGroups)
				{
					return;
				}

				foreach (var gr in ProfileSelectedLeft.OriginalProfileGroup.Groups)
				{
					var profileGroup = new ProfileModel()
					{
						ProfileTitle = gr.Caption,
						IsSelectable = gr.IsSelectable,
						OriginalProfileGroup = gr
					};
					DataSourceMiddle.Data.Add(profileGroup);
				}
				ListMiddle.ReloadData();
			}
			else if (list.Identifier == "ProfileListMiddle")
			{
				// Only the right column depends on the middle choice, so only it is cleared.
				ProfileSelectedRight = null;

				DataSourceRight.Data.Clear();
				ListRight.ReloadData();

				if (!ProfileSelectedMiddle.OriginalProfileGroup.HasGroups)
				{
					return;
				}

				foreach (var gr in ProfileSelectedMiddle.OriginalProfileGroup.Groups)
				{
					var profileGroup = new ProfileModel()
					{
						ProfileTitle = gr.Caption,
						IsSelectable = gr.IsSelectable,
						OriginalProfileGroup = gr
					};
					DataSourceRight.Data.Add(profileGroup);
				}
				ListRight.ReloadData();
			}
			else if (list.Identifier == "ProfileListRight")
			{
				// Clicking a right-column group that has subgroups moves the view one level
				// deeper. Columns A | B1,B2 | C1,C2 with a click on C1 (subgroups D1,D2) become A
				// | C1,C2 | D1,D2.
				if (!ProfileSelectedRight.OriginalProfileGroup.HasGroups)
				{
					return;
				}

				DataSourceMiddle.Data.Clear();
				DataSourceMiddle.Data.AddRange(DataSourceRight.Data);

				DataSourceRight.Data.Clear();
				foreach (var gr in ProfileSelectedRight.OriginalProfileGroup.Groups)
				{
					var profileGroup = new ProfileModel()
					{
						ProfileTitle = gr.Caption,
						IsSelectable = gr.IsSelectable,
						OriginalProfileGroup = gr
					};
					DataSourceRight.Data.Add(profileGroup);
				}

				ListMiddle.ReloadData();
				ListRight.ReloadData();

				// Re-selects the group just opened in the middle column by matching titles, so
				// ProfileSelectedMiddle points at it; with duplicate titles the first match wins.
				for (nint i = 0; i < ListMiddle.GetNumberOfItems(0); i++)
				{
					var controller = ListMiddle.ItemAtIndex(i) as ProfileController;
					if (controller.ProfileItem.ProfileTitle == ProfileSelectedRight.ProfileTitle)
					{
						controller.Selected = true;
						ProfileSelectedMiddle = controller.ProfileItem;
						break;
					}
				}

				// The right column now holds fresh subgroups, so nothing there counts as selected.
				ProfileSelectedRight = null;
			}
		}

		public ProfileChooserController(IntPtr handle) : base(handle)
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The data sources must exist before the root load, because LoadRootProfiles writes into
		/// DataSourceLeft and uses the delegate set by ConfigureCollectionView.
		/// </summary>
		public override void ViewDidLoad()
		{
			DataSourceLeft = new ProfileDataSource(ListLeft);
			DataSourceMiddle = new ProfileDataSource(ListMiddle);
			DataSourceRight = new ProfileDataSource(ListRight);

			ConfigureCollectionView(ListLeft);
			ConfigureCollectionView(ListMiddle);
			ConfigureCollectionView(ListRight);

			Localize();

			LoadRootProfiles();

			base.ViewDidLoad();
		}

		private void Localize()
		{
			btnCancel.Title = "Cancel".GetString();
			btnSelect.Title = "Select".GetString();
			btnCustomFormat.Title = "CreateCustomFormat".GetString();

			// Each button is sized to its localized title plus 30 pixels of padding. The
			// custom-format button gets a new frame size, while Select and Cancel are resized
			// through their width constraints.
			int buttonWidth = Helper.GetStringLengthInPixels(btnCustomFormat.Title, btnCustomFormat.Font) + 30;
			CGSize size = btnCustomFormat.Frame.Size;
			size.Width = buttonWidth;
			btnCustomFormat.SetFrameSize(size);

			buttonWidth = Helper.GetStringLengthInPixels(btnSelect.Title, btnSelect.Font) + 30;
			btnSelectWidthConstraint.Constant = buttonWidth;

			buttonWidth = Helper.GetStringLengthInPixels(btnCancel.Title, btnCancel.Font) + 30;
			btnCancelWidthConstraint.Constant = buttonWidth;
		}

		private void LoadRootProfiles()
		{
			// Only groups that are not selectable themselves form the root column, sorted by
			// ascending Order; the LastUsed group is skipped below.
			var groups = ConversionProfileManager.Instance.Groups.OrderBy(gr => gr.Order).ToList().Where(gr => !gr.IsSelectable).ToList();

			foreach (var gr in groups)
			{
				if (gr.CaptionId != "LastUsed")
				{
					var profileGroup = new ProfileModel()
					{
						ProfileTitle = gr.Caption,
						IsSelectable = gr.IsSelectable,
						OriginalProfileGroup = gr
					};
					DataSourceLeft.Data.Add(profileGroup);
				}
			}
			ListLeft.ReloadData();

			// The first root group is selected on load, both through the delegate and through the
			// item's Selected flag.
			if (ListLeft.Delegate is ProfileViewDelegate del)
			{
				del.SetManualSelection(DataSourceLeft.Data[0], ListLeft);

				var controller = ListLeft.ItemAtIndex(0) as ProfileController;
				controller.Selected = true;
			}
		}

		/// <summary>
		/// Each appearance resets the buttons to the no-choice state: Cancel is the default and
		/// Select is disabled.
		/// </summary>
		public override void ViewDidAppear()
		{
			MakeButtonDefault(btnCancel);
			btnSelect.Enabled = false;
			base.ViewDidAppear();
		}

		#endregion

		#region Private Methods

		private void MakeButtonDefault(NSButton btn)
		{
			btn.Enabled = true;
			btn.BezelStyle = NSBezelStyle.Rounded;

			// Before the view sits in a window, the button is only enabled and restyled; the
			// default-button cell can be set only once a window exists.
			if (View.Window == null)
			{
				return;
			}
			View.Window.DefaultButtonCell = btn.Cell;
		}

		private void ConfigureCollectionView(NSCollectionView view)
		{
			// All three columns share this setup: ProfileController items of 165 by 20 points,
			// single selection, and each column gets its own ProfileViewDelegate bound to this
			// controller.
			view.RegisterClassForItem(typeof(ProfileController), "ProfileItem");

			var flowLayout = new TelmeLin.Common.LeftFlowLayout(false);
			flowLayout.ItemSize = new CoreGraphics.CGSize(165, 20);
			flowLayout.SectionInset = new NSEdgeInsets(0, 0, 0, 0);
			flowLayout.MinimumInteritemSpacing = 5;
			flowLayout.MinimumLineSpacing = 3;

			view.WantsLayer = true;
			view.Selectable = true;
			view.AllowsMultipleSelection = false;
			view.CollectionViewLayout = flowLayout;
			view.Delegate = new ProfileViewDelegate(this);
		}

		#endregion


		partial void CancelCommand(NSObject sender)
		{
			// A null sender means no control triggered the action, so nothing happens.
			if (sender == null)
			{
				return;
			}
			// If neither parent is set, the sheet is not ended.
			if (SaveAsController != null)
			{
				SaveAsController.View.Window.EndSheet(View.Window, NSModalResponse.Cancel);
			}
			else if (MainController != null)
			{
				MainController.View.Window.EndSheet(View.Window, NSModalResponse.Cancel);
			}
		}

		partial void CreateCustomFormat(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}

			// The main controller is taken directly or through the save-as controller. It is used
			// both for the upgrade prompt and to launch the custom profile editor.
			var controller = MainController == null ? SaveAsController.MainController : MainController;
			// Without the output-profiles-management feature, only the prompt is shown and the
			// chooser is left unchanged.
			if (!FunctionalityManagementCore.Instance.CheckAvailability(FunctionalityManagementCore.LimitedFunctions.OutputProfilesManagement, false))
			{
				Helper.ShowPlusFeaturesRequired(controller.Storyboard, Core.Enums.PlusFeatureWarnings.OutputProfilesManagement, null);

				return;
			}

			Helper.LaunchCreateCustomProfile(controller);
			// After the editor launches, every left item is deselected and the item at index 2 is
			// selected. ProfileClicked is then called directly so the middle column lists that
			// group's subgroups.
			if (ListLeft.Delegate is ProfileViewDelegate del)
			{
				var size = ListLeft.GetNumberOfItems(0);
				for (nint i = 0; i < size; i++)
				{
					(ListLeft.ItemAtIndex(i) as ProfileController).Selected = false;
				}

				del.SetManualSelection(DataSourceLeft.Data[2], ListLeft);
				(ListLeft.ItemAtIndex(2) as ProfileController).Selected = true;
				ProfileClicked(ListLeft);
			}
		}

		partial void SelectCommand(NSObject sender)
		{
			if (sender == null)
			{
				return;
			}
			// Ends with OK; the chosen profile remains in SelectedProfile on this controller.
			if (SaveAsController != null)
			{
				SaveAsController.View.Window.EndSheet(View.Window, NSModalResponse.OK);
			}
			else if (MainController != null)
			{
				MainController.View.Window.EndSheet(View.Window, NSModalResponse.OK);
			}
		}
	}
}
