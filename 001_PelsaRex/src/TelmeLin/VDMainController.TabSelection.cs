/*
 * Action handlers for the main window's tab bar and a History share item. Each tab handler ignores
 * a null sender, tints its own tab container if tabs are loaded, and then queues the page switch
 * on the main thread. It also marks the matching item in the fourth main-menu submenu as On.
 */
using System;
using System.Threading.Tasks;

using Foundation;
using AppKit;
using CoreGraphics;

using TelmeLin.TabControllers;
using TelmeLin.Common;

using System.Security.Cryptography;
using System.Collections.Concurrent;
using CoreAnimation;

namespace TelmeLin 
{
	public partial class VDMainController : NSViewController {
		#region Actions
		[Action ("TabSelectedFollow:")]
		void TabSelectedFollow (NSObject sender)
		{
			if (sender == null)
				return;

            if (tabsLoaded) {
				ClearTabsSelection();
				// The fill is white at 10% alpha in dark mode and black at 10% otherwise, applied
				// after ClearTabsSelection.
				TabContainerFollow.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1F) : NSColor.Black.ColorWithAlphaComponent(0.1F);
            }

            // The switch is posted from a background task back to the main thread, so it runs
            // after this method returns. The menu state below is therefore set before
            // SelectedTabIndex changes.
            Task.Run(() => {
				BeginInvokeOnMainThread(() => {
					// Page 3 pairs with submenu item 5; in each of the three handlers the item
					// index is the page index plus two.
					MainTabView.SelectAt(3);
					SelectedTabIndex = 3;
				});
			});

			// Handle menu options selected state
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(5).State = NSCellStateValue.On;
		}

		[Action ("TabSelectedHistory:")]
		void TabSelectedHistory (NSObject sender)
        {
            if (sender == null)
                return;

            if (tabsLoaded) {
                ClearTabsSelection();
                TabContainerHistory.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1F) : NSColor.Black.ColorWithAlphaComponent(0.1F);
            }

            Task.Run(() => {
                BeginInvokeOnMainThread(() => {
                    MainTabView.SelectAt(5);
                    SelectedTabIndex = 5;
                });
            });

            // Handle menu options selected state
            NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(7).State = NSCellStateValue.On;

			// The premium warning shows only while tabs are loaded and history saving is
			// disallowed. historyPremiumWarningShown then suppresses any repeat.
			if (tabsLoaded && !Helper.CanSaveHistory(this))
			{
				if (!historyPremiumWarningShown)
				{
					historyPremiumWarningShown = true;
					Helper.ShowPlusFeaturesRequired(Storyboard, VD.Core.Enums.PlusFeatureWarnings.SaveHistoryDisabled);
				}
			}
        }

		[Action ("TabSelectedSearch:")]
		void TabSelectedSearch (NSObject sender)
		{
			if (sender == null)
				return;

            if (tabsLoaded) {
				ClearTabsSelection();
				TabContainerSearch.FillColor = Helper.IsInDarkMode ? NSColor.White.ColorWithAlphaComponent(0.1F) : NSColor.Black.ColorWithAlphaComponent(0.1F);
            }

			Task.Run(() => {
				BeginInvokeOnMainThread(() => {
					MainTabView.SelectAt(1);
					SelectedTabIndex = 1;
				});
			});

			// Handle menu options selected state
			NSApplication.SharedApplication.MainMenu.ItemAt(3).Submenu.ItemAt(3).State = NSCellStateValue.On;
		}

		[Action("TwitterHistoryClicked:")]
		void TwitterHistoryClicked(NSObject sender)
		{
			if (sender == null)
				return;

			// The click is passed straight to logicHistory, after the same null-sender guard.
			logicHistory.MenuShareTwitterClicked();
		}
		#endregion
	}
}
