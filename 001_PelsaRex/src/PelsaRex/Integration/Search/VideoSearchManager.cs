/*
 * Runs a video search across several sites in parallel background workers and reports each partial
 * result through a callback the caller supplies. SearchVideos first stops any running search, then
 * splits the parameters into one clone per site, or into four clones (channels, playlists, videos,
 * shorts) per site when the target is All, and starts one worker for each clone. Each worker maps
 * its target to a core search type and checks the shared result cache before calling the site API,
 * trimming the list to the requested size. Completion handlers count down the tracked workers and
 * raise SearchFinished when the last one reports, while StopSearch cancels everything and raises
 * it at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using VD.Core.Video;
using VD.Core.TalviNia;
using PelsaRex.Instrumentation.Search;
using PelsaRex.Properties;
using PelsaRex.UI.Enums;



namespace PelsaRex.Integration.Search
{
    public class VideoSearchManager
    {
        #region Static

        /// <summary>
        /// Static, so result callbacks from every manager run one at a time.
        /// </summary>
        static readonly object resHandlerSync = new object();
        public delegate void SearchResultHandler(VD.Core.Video.Search.SearchResult result);
        #endregion Static

        #region Private Fields
        /// <summary>
        /// Workers of the current search. A worker leaves the list when it completes or when
        /// StopSearch clears it, and only workers still listed count toward activeWorkers.
        /// </summary>
        private readonly List<BackgroundWorker> _workes = new List<BackgroundWorker>();
        private short                           activeWorkers = 0;
        #endregion Private Fields

        #region Ctors
        public VideoSearchManager()
        {

        }

        #endregion Ctors

        #region Events
        public event EventHandler<EventArgs> SearchFinished;
        public event EventHandler<EventArgs> SearchStarted;
        #endregion Events

        #region Public Properties
        /// <summary>
        /// Passed into every API call that SearchByType makes.
        /// </summary>
        public string YouTubePageToken { get; set; }

        public bool Canceled { get; private set; }

        public bool IsFinished
        {
            get { return activeWorkers > 0; }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Sites and SitesAPI must be parallel lists, with at least as many SitesAPI entries as
        /// Sites, because index i is read from both. Two sites with target All start eight workers
        /// and set activeWorkers to 8; two sites with a single target start two workers.
        /// </summary>
        public void SearchVideos(SearchParameters searchParams, SearchResultHandler searchHandlerCallBack)
        {
            VD.Core.Video.Search.SearchResult[] results = new VD.Core.Video.Search.SearchResult[searchParams.Sites.Count];

            VD.Core.Video.Search.SearchResult result = new VD.Core.Video.Search.SearchResult() {
                Results = new List<VD.Core.Models.MovieInfo>(),
                Feeds = new List<VD.Core.Feeds.FeedInfo>()
            };
            // Stopping first makes the older search's workers report null when they complete, and
            // raises SearchFinished before this search's SearchStarted.
            StopSearch();
            Canceled = false;

            for (int i = 0; i < searchParams.Sites.Count; i++)
            {
                if (Canceled)
                    break;
                // Each clone keeps only site i, which is why every worker reads index 0 of Sites
                // and SitesAPI.
                SearchParameters newParams = searchParams.Clone();
                newParams.Sites.Clear();
                newParams.SitesAPI.Clear();
                newParams.Sites.Add(searchParams.Sites[i]);
                newParams.SitesAPI.Add(searchParams.SitesAPI[i]);
                if (newParams.Type == SearchTargets.All)
                {
                    var targets = new[]
                    {
                        SearchTargets.Channels, SearchTargets.Playlists, SearchTargets.Videos,
                        SearchTargets.Shorts
                    };

                    foreach (SearchTargets target in targets)
                    {
                        // Each worker gets its own clone with one concrete target, so this branch
                        // never hands All to a worker.
                        var newSearchParams = newParams.Clone();

                        var worker = InitWorker();
                        activeWorkers++;
                        newSearchParams.Type = target;
                        _workes.Add(worker);

                        worker.RunWorkerAsync(new object[]
                        {
                            newSearchParams, searchHandlerCallBack
                        });
                    }
                }
                else
                {
                    var newSearchParams = newParams.Clone();

                    var worker = InitWorker();
                    activeWorkers++;
                    _workes.Add(worker);

                    worker.RunWorkerAsync(new object[]
                    {
                        newSearchParams, searchHandlerCallBack
                    });
                }
            }
            OnSearchStarted();
        }

        public void StopSearch()
        {
            Canceled = true;
            foreach (BackgroundWorker t in _workes)
            {
                try
                {
                    t.CancelAsync();
                }
                catch
                {
                }
            }
            _workes.Clear();
            // Forced to zero because cancelled workers are no longer tracked; their completion
            // handler leaves the counter alone. The handler treats any value of zero or less as
            // finished.
            activeWorkers = 0;
            OnSearchFinished();
        }
        #endregion Public Methods

        #region Private Methods
        private BackgroundWorker InitWorker()
        {
            // Cancellation support lets StopSearch call CancelAsync. Both handlers are shared by
            // all workers and tell them apart by sender.
            var result = new BackgroundWorker() { WorkerSupportsCancellation = true };
            result.DoWork             += worker_DoWork;
            result.RunWorkerCompleted += worker_RunWorkerCompleted;
            return result;
        }

        private void OnSearchFinished()
        {
            SearchFinished?.Invoke(this, new EventArgs());
        }

        private void OnSearchStarted()
        {
            SearchStarted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs on a worker thread. The result is packed together with the caller's callback,
        /// because the completion handler receives only e.Result and must report to that callback.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {

            var args = (object[])e.Argument;
            var param = (SearchParameters)args[0];
            var result = new VD.Core.Video.Search.SearchResult();
            if (!e.Cancel)
            {
                VD.Core.Enums.SearchType searchType;
                // Any target not listed, such as All, falls to the default search type, the same
                // as Videos.
                switch (param.Type)
                {
                    case SearchTargets.Videos:
                        searchType = VD.Core.Enums.SearchType.@default;
                        break;

                    case SearchTargets.Channels:
                        searchType = VD.Core.Enums.SearchType.channel;

                        break;

                    case SearchTargets.Playlists:
                        searchType = VD.Core.Enums.SearchType.playlist;

                        break;

                    case SearchTargets.PlaylistContent:
                        searchType = VD.Core.Enums.SearchType.playlist_content;
                        break;

                    case SearchTargets.Shorts:
                        searchType = VD.Core.Enums.SearchType.shorts;
                        break;
                    default:
                        searchType = VD.Core.Enums.SearchType.@default;
                        break;
                }

                result = SearchByType(param.SearchStartIndex, param.MaxResultsAmount, param.Keywords, param.SitesAPI[0], param.Sites[0], searchType);
            }
            else
            {
                result = null;
            }
            e.Result = new object[] { result, args[1] };
        }

        /// <summary>
        /// Looks the query up in the shared cache by type, keywords, start index, page size and
        /// lower-cased site, and calls the API only on a miss. An empty siteAPI is treated as
        /// youtube.
        /// </summary>
        private VD.Core.Video.Search.SearchResult SearchByType(int startIndex, int maxResultsAmount, string keywords, string siteAPI, string site, VD.Core.Enums.SearchType searchType)
        {
            var api = new TalviNiaAPI();
            VD.Core.Video.Search.SearchResult searchResult = new VD.Core.Video.Search.SearchResult();
            APIException                      apiException = null;

            var searchResultCollection = new List<VD.Core.Models.MovieInfo>();
            string feedUrl = string.Empty;
            string searchPageToken = string.Empty;
            searchResult.Results = searchResultCollection;
            if (string.IsNullOrEmpty(siteAPI))
                siteAPI = "youtube";

            searchResult = VD.Core.Video.Search.VideoSearchResultCache.Instance.Get(searchType, keywords, startIndex, maxResultsAmount, siteAPI.ToLower());
            bool result;
            if (searchResult == null)
            {
                // The feed URL, the next page token and the results come back through the ref
                // arguments. The stored YouTubePageToken and the static access token go in.
                result = api.Search(siteAPI, searchType, keywords, startIndex, maxResultsAmount, ref feedUrl, ref searchPageToken, ref searchResultCollection, ref apiException, YouTubePageToken, VD.Core.YouTubeAPIv3.YouTubeAPIv3.AccessToken);
                searchResult = new VD.Core.Video.Search.SearchResult();
                // Only a successful search is cached. A failed one returns a fresh SearchResult
                // without the collected items, so the same query goes to the API again next time.
                if (result)
                {
                    searchResult.Results = searchResultCollection;
                    if (!string.IsNullOrEmpty(feedUrl))
                    {
                        // A feed is offered only when the API returned a feed URL; its caption
                        // appends "channel" to the site name, as in youtube channel.
                        var feed = new VD.Core.Feeds.FeedInfo()
                        {
                            Url = feedUrl,
                            Caption = $"{siteAPI} channel"
                        };
                        searchResult.Feeds = new List<VD.Core.Feeds.FeedInfo>() { feed };
                    }
                    VD.Core.Video.Search.VideoSearchResultCache.Instance.Add(searchType, keywords, startIndex, maxResultsAmount, searchResult, siteAPI);
                }
                // For YouTube, the next page token is stored after every API call, including
                // failed ones, while cache hits leave it unchanged.
                if (siteAPI.ToLower() == "youtube")
                {
                    VD.Core.YouTubeAPIv3.YouTubeAPIv3.SearchPageToken = searchPageToken;
                }
            }
            else
            {
                result = true;
            }
            if (searchResult != null)
            {
                // Results longer than requested are cut to maxResultsAmount, so 55 results with a
                // maximum of 50 keep the first 50. Playlist contents are returned in full.
                if (searchResult.Results != null && searchResult.Results.Count > maxResultsAmount)
                {
                    if (searchType != VD.Core.Enums.SearchType.playlist_content)
                    {
                        searchResult.Results = (searchResult.Results.Take(maxResultsAmount).ToList());
                    }
                }
            }
            return searchResult;
        }

        /// <summary>
        /// Runs once per worker. Remove shows whether the worker belongs to the current search;
        /// only then is the counter lowered and SearchFinished considered.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool current = _workes.Remove(sender as BackgroundWorker);
            if (current)
                activeWorkers--;
            if (e.Result != null && e.Result is object[] result)
            {
                if (!(e.Result is Exception))
                {
                    // The shared lock keeps callbacks from overlapping. A current worker that was
                    // not cancelled passes its result; a null result or a cancelled run passes
                    // null.
                    lock (resHandlerSync)
                    {
                        var resultStats = (SearchResultHandler)result[1];
                        // Completions of workers that are no longer tracked, such as those
                        // cancelled by StopSearch, report null.
                        if (Canceled || !current)
                        {
                            resultStats(null);
                            return;
                        }
                        if (!e.Cancelled)
                        {
                            var r = result[0] as VD.Core.Video.Search.SearchResult;
                            if (r != null)
                            {
                                Debug.WriteLine($"Search result count {(r.Results == null ? 0 : r.Results.Count)}");
                                resultStats((r));
                            }
                            else
                            {
                                resultStats(null);
                            }

                        }
                        else
                        {
                            Debug.WriteLine("Search canceled");
                            resultStats(null);
                        }
                    }
                }
            }
            // Raised when the last current worker completes; with four workers, the fourth
            // completion brings the counter to zero.
            if (current && activeWorkers <= 0)
            {
                OnSearchFinished();
            }
        }

        #endregion Private Methods
    }
}
