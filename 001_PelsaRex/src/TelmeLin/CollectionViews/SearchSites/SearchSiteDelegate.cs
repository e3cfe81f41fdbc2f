/*
 * Passes a search site row's toggle on to VDSearchTabLogic.SearchSiteToggle and holds no other
 * state.
 */
using AppKit;
using Foundation;

using TelmeLin.ViewControllers.Search;
using TelmeLin.Common;
using TelmeLin.TabControllers;

namespace TelmeLin.CollectionViews.SearchSites {
    public class SearchSiteDelegate : NSCollectionViewDelegateFlowLayout {

        public VDSearchTabLogic Logic { get; set; }

        public SearchSiteDelegate (VDSearchTabLogic logic) : base ()
        {
            Logic = logic;
        }

        public void ItemToggled (SearchSiteModel model)
        {
            Logic.SearchSiteToggle (model);
        }
    }
}
