/*
 * Describes one search site row as a key-value observable object for Cocoa bindings under the
 * exported names. Each setter wraps its change in WillChangeValue and DidChangeValue so bound
 * views update. A child array of further models changes only through the exported add, insert,
 * remove and set methods, and each of these notifies under "searchSiteModelArray".
 */
using System;
using AppKit;
using Foundation;

using TelmeLin.Common;

using VD.Core.TalviNia;

namespace TelmeLin.CollectionViews.SearchSites {
    [Register ("SearchSiteModel")]
    public class SearchSiteModel : NSObject {
        /// <summary>
        /// This is the backing for SearchSites. SetSearchSites replaces it wholesale, so readers
        /// see whichever array was set last.
        /// </summary>
        NSMutableArray results = new NSMutableArray ();
        string title;
        string logoUrl;
        bool selected;
        /// <summary>
        /// Site and SourceSite are plain properties with no export or change notification, so
        /// bindings don't observe them.
        /// </summary>
        public APISite Site { get; set; }

        [Export ("Title")]
        public string Title {
            get {
                return title;
            }
            set {
                WillChangeValue ("Title");
                this.title = value;
                DidChangeValue ("Title");
            }
        }

        [Export ("LogoUrl")]
        public string LogoUrl {
            get {
                return logoUrl;
            }
            set {
                WillChangeValue ("LogoUrl");
                // Logo has no storage of its own. Announcing it alongside LogoUrl makes bound
                // image views read it again.
                WillChangeValue ("Logo");
                this.logoUrl = value;
                DidChangeValue ("LogoUrl");
                DidChangeValue ("Logo");
            }
        }

        [Export ("Logo")]
        public NSImage Logo {
            get {
                // The image comes from Helper.GetImageFromUrl on every read and is not kept here.
                return Helper.GetImageFromUrl (logoUrl);
            }
        }

        [Export ("Selected")]
        public bool Selected {
            get {
                return selected;
            }
            set {
                WillChangeValue ("Selected");
                this.selected = value;
                DidChangeValue ("Selected");
            }
        }

        public APISite SourceSite { get; set; }

        [Export ("searchSiteModelArray")]
        public NSArray SearchSites {
            get {
                // This returns the mutable backing array itself, typed as NSArray.
                return results;
            }
        }

        [Export ("NumberOfResults")]
        public nint NumberOfResults {
            get {
                return (nint)results.Count;
            }
        }

        [Export ("addObject:")]
        public void AddSearchSite (SearchSiteModel result)
        {
            WillChangeValue ("searchSiteModelArray");
            results.Add (result);
            DidChangeValue ("searchSiteModelArray");
        }

        [Export ("insertObject:inSearchSitedModelArrayAtIndex:")]
        public void InsertDownload (SearchSiteModel result, nint index)
        {
            WillChangeValue ("searchSiteModelArray");
            results.Insert (result, index);
            DidChangeValue ("searchSiteModelArray");
        }

        [Export ("removeObjectFromSearchSiteModelArrayAtIndex:")]
        public void RemoveSearchSite (nint index)
        {
            WillChangeValue ("searchSiteModelArray");
            results.RemoveObject (index);
            DidChangeValue ("searchSiteModelArray");
        }

        [Export ("setSearchSiteModelArray:")]
        public void SetSearchSites (NSMutableArray array)
        {
            WillChangeValue ("searchSiteModelArray");
            results = array;
            DidChangeValue ("searchSiteModelArray");
        }
    }
}
