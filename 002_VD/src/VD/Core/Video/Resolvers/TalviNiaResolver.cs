/*
 * Matches page addresses against a fixed table of site patterns and passes any matched page to the
 * TalviNia service, which does the resolving instead of the page being parsed here. SupportedSites
 * rebuilds the whole table of TalviNiaSiteId entries on every read, in a fixed order, and some
 * site names appear on more than one pattern. The page-parsing overrides produce nothing of their
 * own. The location, title, mirrors and metadata all come from a single
 * TalviNiaAPI.GetVideoLocation call in ResolveVideoURL. Any exception from that call reaches the
 * caller as a TelmeLinException.
 */
using System;
using System.Text;
using System.Collections.Generic;
using VD.Core.Models;
using VD.Core.TalviNia;

using Newtonsoft.Json;

namespace VD.Core.Video.Resolvers
{
    /// <summary>
    /// Resolver that hands matched page addresses to the TalviNia service instead of parsing pages
    /// itself. The page title and length come back from the service call in ResolveVideoURL, not
    /// from the page data.
    /// </summary>
    public class TalviNiaResolver : BaseResolver
    {
        /// <summary>
        /// Public constant, so its value is copied into every assembly that references it when that
        /// assembly is compiled; changing it means rebuilding those callers as well.
        /// </summary>
        public const string SiteName = "TalviNia";
        public const string URL_PATTERN = "";
        /// <summary>
        /// Starts with zero entries. It is a public static field rather than a constant or
        /// read-only field, so any code can replace the array or its elements, and the change
        /// applies to every instance at once.
        /// </summary>
        public static string[] VIDEO_STREAM_DOMAINS = new string[0];

        /// <summary>
        /// Expression-bodied, so each read builds a new ResourceLocation for the service root.
        /// Callers that compare by reference get a different object on every access.
        /// </summary>
        public static ResourceLocation MainPageOfServer => new ResourceLocation("https://api.talvinia.com");

        /// <summary>
        /// Every get runs the whole body below, allocating a new list and one TalviNiaSiteId per
        /// pattern, so read it once and keep the result where possible. Entries keep insertion
        /// order, and several SiteName values occur more than once. Code that looks an entry up by
        /// SiteName alone can therefore find more than one pattern for the same name.
        /// </summary>
        public static List<TalviNiaSiteId> SupportedSites
        {
            get
            {
                // A new list is built on each call, so a caller that adds, removes or reorders
                // entries changes only its own copy, and the next read returns the full table
                // again.
                List<TalviNiaSiteId> toReturn = new List<TalviNiaSiteId>();
                // Patterns are ordinary C# string literals, so each doubled backslash becomes one
                // backslash in the regex: "\\." in source is "\." in the pattern and matches a
                // literal dot. Named groups such as (?<id>...) use .NET regex syntax. Here a path
                // ending "/video/some-story-12345" gives display_id "some-story" and id "12345",
                // because the greedy [0-9a-z-]+ backtracks to the last hyphen that is followed by
                // digits.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "abcnews",
                    UrlPattern = "https?://abcnews\\.go\\.com/.*/video/(?<display_id>[0-9a-z-]+)-(?<id>\\d+)"
                });

                // The middle "/section/slug" part is optional. A path of just "/12345" gives only
                // id "12345", while "/news/my-clip/12345" also sets display_id to "my-clip", since
                // the optional group takes "/news/my-clip" before the final "/12345".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "abcotvs",
                    UrlPattern = "https?://(?:abc(?:7(?:news|ny|chicago)?|11|13|30)|6abc)\\.com(?:/[^/]+/(?<display_id>[^/]+))?/(?<id>\\d+)"
                });

                // Anchored with ^, so the address must start with the scheme. It has no groups, so
                // a match only says the address belongs to this site and gives no id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "academicearth",
                    UrlPattern = "^https?://(?:www\\.)?academicearth\\.org/.*/*."
                });

                // Captures two path segments. For "/my-show/episode-1", channel is "my-show" and
                // id is "episode-1". Because [^/#?]+ excludes those characters, id stops before
                // any further slash, query or fragment.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "acast",
                    UrlPattern = "https?://(?:((play)||(www))\\.)?acast\\.com/(?<channel>[^/]+)/(?<id>[^/#?]+)"
                });

                // The language segment is optional and limited to the four listed codes.
                // "/de/watch/show-a/clip-b" gives language "de", show_urlname "show-a" and id
                // "clip-b", while a path that starts at "/watch/" leaves language unmatched.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "adobetv",
                    UrlPattern = "https?://tv\\.adobe\\.com/(?:(?<language>fr|de|es|jp)/)?watch/(?<show_urlname>[^/]+)/(?<id>[^/]+)"
                });

                // The lazy .*? grows only as far as it must. With "/programmes/a/b/clip.html", id
                // cannot be "b" because [^/]+ may not cross the slash before ".html", so the lazy
                // part widens to "a/b" and id becomes "clip".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "aljazeera",
                    UrlPattern = "https?://(?:www\\.)?aljazeera\\.com/programmes/.*?/(?<id>[^/]+)\\.html"
                });

                // Only the digits directly after the host form id, so a path starting
                // "/4821/title" yields "4821". Text after the digits is allowed but is not
                // captured.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "anysex",
                    UrlPattern = "https?://(?:www\\.)?anysex\\.com/(?<id>\\d+)"
                });

                // \w{0,2}/? allows an optional code of up to two word characters, then an optional
                // slash, before "post". The id keeps word characters and hyphens that follow the
                // "idsa." prefix.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "appleconnect",
                    UrlPattern = "https?://itunes\\.apple\\.com/\\w{0,2}/?post/idsa\\.(?<id>[\\w-]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "appletrailers",
                    UrlPattern = "https?://(?:www\\.|movie)?trailers\\.apple\\.com/(?:trailers|ca)/(?<company>[^/]+)/(?<movie>[^/]+)"
                });

                // Ends with (?:[?].*)?$, so after the id only an optional query may follow before
                // the end of input. "/details/item-1/extra" fails, because id cannot contain "/"
                // and "/extra" is neither a query nor the end.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "archiveorg",
                    UrlPattern = "https?://(?:www\\.)?archive\\.org/(?:details|embed)/(?<id>[^/?#]+)(?:[?].*)?$"
                });

                // The language folder is limited to "en" or "de". The id stops at the next "/",
                // "?" or "#".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "audimedia",
                    UrlPattern = "https?://(?:www\\.)?audi-mediacenter\\.com/(?:en|de)/audimediatv/(?<id>[^/?#]+)"
                });

                // Both the "boos" and the "posts" path forms lead to the same purely numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "audioboom",
                    UrlPattern = "https?://(?:www\\.)?audioboom\\.com/(?:boos|posts)/(?<id>[0-9]+)"
                });

                // Here id may contain slashes, because [\w/-]+ includes "/". "/song/artist/title"
                // therefore gives id "artist/title" rather than only the last segment.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "audiomack",
                    UrlPattern = "https?://(?:www\\.)?audiomack\\.com/song/(?<id>[\\w/-]+)"
                });

                // (?:#/)? lets the show path follow a "#/" fragment. video_id and season_id share
                // one optional group, so either both are set or neither is: "/show/10/name/20/30"
                // gives show_id 10, video_id 20 and season_id 30.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "awaan",
                    UrlPattern = "https?://(?:www\\.)?(?:awaan|dcndigital)\\.ae/(?:#/)?show/(?<show_id>\\d+)/[^/]+(?:/(?<video_id>\\d+)/(?<season_id>\\d+))?"
                });

                // The title group is greedy and the pattern has no end anchor, so title takes
                // everything after "/track/", including any query string or fragment.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "bandcamp",
                    UrlPattern = "https?://.*?\\.bandcamp\\.com/track/(?<title>.*)"
                });

                // (?:\w+\.)? allows one optional subdomain label. The id stops at the first "/",
                // "?", "#" or "&".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "beampro",
                    UrlPattern = "https?://(?:\\w+\\.)?beam\\.pro/(?<id>[^/?#&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "beatport",
                    UrlPattern = "https?://(?:www\\.|pro\\.)?beatport\\.com/track/(?<display_id>[^/]+)/(?<id>[0-9]+)"
                });

                // (?:[^/]+/)+ consumes one or more folders. display_id then ends at the last
                // hyphen before digits, and an optional ",auto=true" may sit before the
                // ".bild.html" suffix. "a/b/some-clip-99.bild.html" gives "some-clip" and "99".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "bild",
                    UrlPattern = "https?://(?:www\\.)?bild\\.de/(?:[^/]+/)+(?<display_id>[^/]+)-(?<id>\\d+)(?:,auto=true)?\\.bild\\.html"
                });

                // The host prefix alternation has an empty branch, so the bare host also matches.
                // In the anime form, "/anime/5/play#77" gives anime_id "5" and id "77". The video
                // form sets only id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "bilibili",
                    UrlPattern = "https?://(?:www\\.|bangumi\\.|)bilibili\\.(?:tv|com)/(?:video/av|anime/(?<anime_id>\\d+)/play#)(?<id>\\d+)"
                });

                // A slash is required after the numeric id. A path that ends straight after the
                // digits does not match.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "bpb",
                    UrlPattern = "https?://(?:www\\.)?bpb\\.de/mediathek/(?<id>[0-9]+)/"
                });

                // The greedy folder group backs off until at least one character remains for id.
                // For "/a/b/c" the folders are "a/b/" and id is "c"; for "/a/b/c/" the same split
                // results.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "bravotv",
                    UrlPattern = "https?://(?:www\\.)?bravotv\\.com/(?:[^/]+/)+(?<id>[^/?#]+)"
                });

                // base_url captures the scheme and host together, with an optional "-klassik" host
                // suffix. id is the final name before ".html", made of lowercase letters, digits,
                // hyphens and underscores.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "br",
                    UrlPattern = "(?<base_url>https?://(?:www\\.)?br(?:-klassik)?\\.de)/(?:[a-z0-9\\-_]+/)+(?<id>[a-z0-9\\-_]+)\\.html"
                });

                // (?!event/) rejects a watch path whose next segment begins with "event/".
                // Otherwise id takes lowercase hex digits and hyphens, and an optional display_id
                // segment may follow.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "byutv",
                    UrlPattern = "https?://(?:www\\.)?byutv\\.org/watch/(?!event/)(?<id>[0-9a-f-]+)(?:/(?<display_id>[^/?#&]+))?"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "camdemy",
                    UrlPattern = "https?://(?:www\\.)?camdemy\\.com/media/(?<id>\\d+)"
                });

                // \bviewkey= can sit anywhere in the query after "view_video.php?", since .*
                // crosses other parameters. The \b stops a match inside a longer name such as
                // "xviewkey", where no word boundary comes before the "v".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "camwithher",
                    UrlPattern = "https?://(?:www\\.)?camwithher\\.tv/view_video\\.php\\?.*\\bviewkey=(?<id>\\w+)"
                });

                // Two address shapes lead to one numeric id: a path under "/video/", or a query on
                // a second host where idVideo= may follow other parameters.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "canalc2",
                    UrlPattern = "https?://(?:(?:www\\.)?canalc2\\.tv/video/|archives-canalc2\\.u-strasbg\\.fr/video\\.asp\\?.*\\bidVideo=)(?<id>\\d+)"
                });

                // Accepts a bare prefix ending in ":" as well as page paths on two hosts. For the
                // prefix form, everything of word characters and hyphens after the colon becomes
                // id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cbs",
                    UrlPattern = "(?:cbs:|https?://(?:www\\.)?(?:cbs\\.com/shows/[^/]+/video|colbertlateshow\\.com/(?:video|podcasts))/)(?<id>[\\w-]+)"
                });

                // type records whether the path names "video" or "audio". The lazy folder group
                // lets any number of folders come first, and it takes as few as it can.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ccma",
                    UrlPattern = "https?://(?:www\\.)?ccma\\.cat/(?:[^/]+/)*?(?<type>video|audio)/(?<id>\\d+)"
                });

                // The lazy id ends at the first "/index", ".html", ".shtml", "?", "#", "&" or end
                // of input that lets the match finish. For "/a/clip/index.shtml", id grows past
                // "a" until "clip" is followed by "/index.shtml".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cctv",
                    UrlPattern = "https?://(?:(?:[^/]+)\\.(?:cntv|cctv)\\.(?:com|cn)|(?:www\\.)?ncpa-classic\\.com)/(?:[^/]+/)*?(?<id>[^/?#&]+?)(?:/index)?(?:\\.s?html|[?#&]|$)"
                });

                // The second host form expects a width-by-height segment such as "640x360" before
                // the id. Both forms take lowercase letters and digits as id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cda",
                    UrlPattern = "https?://(?:(?:www\\.)?cda\\.pl/video|ebd\\.cda\\.pl/[0-9]+x[0-9]+)/(?<id>[0-9a-z]+)"
                });

                // (porady|ivysilani) is a plain numbered group, not a named one. id is the last
                // segment; trailing slashes and an optional query or fragment may follow before $.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ceskatelevize",
                    UrlPattern = "https?://(?:www\\.)?ceskatelevize\\.cz/(porady|ivysilani)/(?:[^/]+/)*(?<id>[^/#?]+)/*(?:[#?].*)?$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "charlierose",
                    UrlPattern = "https?://(?:www\\.)?charlierose\\.com/video(?:s|/player)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "chaturbate",
                    UrlPattern = "https?://(?:[^/]+\\.)?chaturbate\\.com/(?<id>[^/?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "chilloutzone",
                    UrlPattern = "https?://(?:www\\.)?chilloutzone\\.net/video/(?<id>[\\w|-]+)\\.html"
                });

                // Three prefixes lead to the same id: a plain path, a "wp/" or "pl/" folder, or a
                // player query with key=. In every case, id takes letters and digits only.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "chirbit",
                    UrlPattern = "https?://(?:www\\.)?chirb\\.it/(?:(?:wp|pl)/|fb_chirbit_player\\.swf\\?key=)?(?<id>[\\da-zA-Z]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cliprs",
                    UrlPattern = "https?://(?:www\\.)?clip\\.rs/(?<id>[^/]+)/\\d+"
                });

                // (list/\d+)? lets a list number sit between "play" and the id.
                // "/video/playlist/4/77" gives id "77", while "/video/play/77" gives the same id
                // with no list part.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "clipsyndicate",
                    UrlPattern = "https?://(?:chic|www)\\.clipsyndicate\\.com/video/play(list/\\d+)?/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "closertotruth",
                    UrlPattern = "https?://(?:www\\.)?closertotruth\\.com/(?:[^/]+/)*(?<id>[^/?#&]+)"
                });

                // The id is read from the video= query parameter, which must come directly after
                // "/gallery/?".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cnbc",
                    UrlPattern = "https?://video\\.cnbc\\.com/gallery/\\?video=(?<id>[0-9]+)"
                });

                // Three forms: a short prefix ending in ":", a page path under view, embed or
                // coubs, and a player query carrying coubID or coubid. All three end in the same
                // lowercase id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "coub",
                    UrlPattern = "(?:coub:|https?://(?:coub\\.com/(?:view|embed|coubs)/|c-cdn\\.coub\\.com/fb-player\\.swf\\?.*\\bcoub(?:ID|id)=))(?<id>[\\da-z]+)"
                });

                // id is the digits between "video_" and the next underscore. The rest of the file
                // name must be lowercase letters, digits or hyphens, followed by ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cracked",
                    UrlPattern = "https?://(?:www\\.)?cracked\\.com/video_(?<id>\\d+)_[\\da-z-]+\\.html"
                });

                // The numeric id must be followed by a hyphen and at least one more character, so
                // a path that ends at the digits does not match.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "criterion",
                    UrlPattern = "https?://(?:www\\.)?criterion\\.com/films/(?<id>[0-9]+)-.+"
                });

                // Two lowercase segments and one numeric segment come before the numeric id, which
                // must end in ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ctsnews",
                    UrlPattern = "https?://news\\.cts\\.com\\.tw/[a-z]+/[a-z]+/\\d+/(?<id>\\d+)\\.html"
                });

                // Either a video?clipId=, playlistId= or binId= form, or, through the lazy .*?,
                // the first run of digits and dots in the path. Since [0-9.]+ includes dots, id
                // can be a value such as "1.2345".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ctvnews",
                    UrlPattern = "https?://(?:.+?\\.)?ctvnews\\.ca/(?:video\\?(?:clip|playlist|bin)Id=|.*?)(?<id>[0-9.]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cultureunplugged",
                    UrlPattern = "https?://(?:www\\.)?cultureunplugged\\.com/documentary/watch-online/play/(?<id>\\d+)(?:/(?<display_id>[^/]+))?"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "curiositystream",
                    UrlPattern = "https?://app\\.curiositystream\\.com/video/(?<id>\\d+)"
                });

                // id must sit in a play= or watch= query parameter and have five groups of 8, 4,
                // 4, 4 and 12 lowercase letters or digits, joined by hyphens.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "cwtv",
                    UrlPattern = "https?://(?:www\\.)?cw(?:tv(?:pr)?|seed)\\.com/(?:shows/)?(?:[^/]+/)+[^?]*\\?.*\\b(?:play|watch)=(?<id>[a-z0-9]{8}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{4}-[a-z0-9]{12})"
                });

                // The id is the digits directly after "video-" in the second path segment.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dailymail",
                    UrlPattern = "https?://(?:www\\.)?dailymail\\.co\\.uk/video/[^/]+/video-(?<id>[0-9]+)"
                });

                // Two forms, a page path and a player query with vid=, both give an id that ends
                // at "?", "#" or "&".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "daum",
                    UrlPattern = "https?://(?:(?:m\\.)?tvpot\\.daum\\.net/v/|videofarm\\.daum\\.net/controller/player/VodPlayer\\.swf\\?vid=)(?<id>[^?#&]+)"
                });

                // [^\?]* can match zero characters, so the bare root path also matches, with an
                // empty id. A longer path gives id up to any "?", slashes included.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "democracynow",
                    UrlPattern = "https?://(?:www\\.)?democracynow\\.org/(?<id>[^\\?]*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dotsub",
                    UrlPattern = "https?://(?:www\\.)?dotsub\\.com/view/(?<id>[^/]+)"
                });

                // The assetId group is optional, so an address with no assetId still matches and
                // leaves id unset. The match must end at "#", "&" or the end of input.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "drbonanza",
                    UrlPattern = "https?://(?:www\\.)?dr\\.dk/bonanza/(?:[^/]+/)+(?:[^/])+?(?:assetId=(?<id>\\d+))?(?:[#&]|$)"
                });

                // id must be followed by "/", "#", "?" or the end of input. Otherwise a longer run
                // of lowercase letters, digits and hyphens would be needed.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "drtv",
                    UrlPattern = "https?://(?:www\\.)?dr\\.dk/(?:tv/se|nyheder|radio/ondemand)/(?:[^/]+/)*(?<id>[\\da-z-]+)(?:[/#?]|$)"
                });

                // protocol records whether the address used "http" or "https". id contains a
                // slash, as in "123/abc": digits, a slash, then letters and digits.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dumpert",
                    UrlPattern = "(?<protocol>https?)://(?:www\\.)?dumpert\\.nl/(?:mediabase|embed)/(?<id>[0-9]+/[0-9a-zA-Z]+)"
                });

                // id is exactly 32 lowercase hex characters directly after "r~". Any number of
                // folders may come before it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dvtv",
                    UrlPattern = "https?://video\\.aktualne\\.cz/(?:[^/]+/)+r~(?<id>[0-9a-f]{32})"
                });

                // Accepts either "av-" or "e-" before the numeric id, after one or more folders.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dw",
                    UrlPattern = "https?://(?:www\\.)?dw\\.com/(?:[^/]+/)+(?:av|e)-(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ebaumsworld",
                    UrlPattern = "https?://(?:www\\.)?ebaumsworld\\.com/videos/[^/]+/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "echomsk",
                    UrlPattern = "https?://(?:www\\.)?echo\\.msk\\.ru/sounds/(?<id>\\d+)"
                });

                // Only https is accepted here, while most entries allow "https?". An http address
                // for this host does not match.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "egghead",
                    UrlPattern = "https://egghead\\.io/courses/(?<id>[a-zA-Z_0-9-]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ellentv",
                    UrlPattern = "https?://(?:www\\.)?(?:ellentv|ellentube)\\.com/videos/(?<id>[a-z0-9_-]+)"
                });

                // (?:$|[?#]) requires ".html" either to end the input or to be followed by a query
                // or fragment. id is the file name before it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "elpais",
                    UrlPattern = "https?://(?:[^.]+\\.)?elpais\\.com/.*/(?<id>[^/#?]+)\\.html(?:$|[?#])"
                });

                // id is the url= parameter value, up to "#" or "&". The optional (?:[^#]*?&)? lets
                // url= follow other parameters, for example "a=1&url=x" gives id "x".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "embedly",
                    UrlPattern = "https?://(?:www|cdn\\.)?embedly\\.com/widgets/media\\.html\\?(?:[^#]*?&)?url=(?<id>[^#&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "engadget",
                    UrlPattern = "https?://(?:www\\.)?engadget\\.com/video/(?<id>[^/?#]+)"
                });

                // display_id and its slash are optional, so "/hd-porn/abc" and
                // "/hd-porn/abc/some-title" both give id "abc".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "eporner",
                    UrlPattern = "https?://(?:www\\.)?eporner\\.com/hd-porn/(?<id>\\w+)(?:/(?<display_id>[\\w-]+))?"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "extremetube",
                    UrlPattern = "https?://(?:www\\.)?extremetube\\.com/(?:[^/]+/)?video/(?<id>[^/#?&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "fczenit",
                    UrlPattern = "https?://(?:www\\.)?fc-zenit\\.ru/video/(?<id>[0-9]+)"
                });

                // A bare prefix ending in ":" followed by digits is accepted as well as the page
                // path. Both give a numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "filmon",
                    UrlPattern = "(?:https?://(?:www\\.)?filmon\\.com/vod/view/|filmon:)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "firsttv",
                    UrlPattern = "https?://(?:www\\.)?1tv\\.ru/(?:[^/]+/)+(?<id>[^/?#]+)"
                });

                // A four-digit folder and a one- or two-digit folder must come before the file
                // name. The lazy id stops at the first ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "formula1",
                    UrlPattern = "https?://(?:www\\.)?formula1\\.com/(?:content/fom-website/)?en/video/\\d{4}/\\d{1,2}/(?<id>.+?)\\.html"
                });

                // The host group keeps the matched host name, including the optional "insider."
                // label and either of the two name variants. The id may follow "/v/" directly or
                // come after a "video-embed.html?video_id=" query.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "foxnews",
                    UrlPattern = "https?://(?<host>video\\.(?:insider\\.)?fox(?:news|business)\\.com)/v/(?:video-embed\\.html\\?video_id=)?(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "fox",
                    UrlPattern = "https?://(?:www\\.)?fox\\.com/watch/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "franceculture",
                    UrlPattern = "https?://(?:www\\.)?franceculture\\.fr/emissions/(?:[^/]+/)*(?<id>[^/?#&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "franceinter",
                    UrlPattern = "https?://(?:www\\.)?franceinter\\.fr/emissions/(?<id>[^?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "freesound",
                    UrlPattern = "https?://(?:www\\.)?freesound\\.org/people/[^/]+/sounds/(?<id>[^/]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "fusion",
                    UrlPattern = "https?://(?:www\\.)?fusion\\.net/video/(?<id>\\d+)"
                });

                // The folder group is greedy, so for "a/b/c.aspx" the folders are "a/b/" and id is
                // "c". The pattern needs ".aspx" after the id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gameinformer",
                    UrlPattern = "https?://(?:www\\.)?gameinformer\\.com/(?:[^/]+/)*(?<id>.+)\\.aspx"
                });

                // .*, is greedy, so id is the digits after the last comma that is followed by
                // digits and ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gamestar",
                    UrlPattern = "https?://(?:www\\.)?gamestar\\.de/videos/.*,(?<id>[0-9]+)\\.html"
                });

                // \.html? accepts both ".htm" and ".html". categories and id are the two segments
                // after "/tv/".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gaskrank",
                    UrlPattern = "https?://(?:www\\.)?gaskrank\\.tv/tv/(?<categories>[^/]+)/(?<id>[^/]+)\\.html?"
                });

                // The name group is optional, so "/play/123/" matches with only id "123". A
                // trailing slash after the id is required.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gdcvault",
                    UrlPattern = "https?://(?:www\\.)?gdcvault\\.com/play/(?<id>\\d+)/(?<name>(\\w|-)+)?"
                });

                // An optional "ifr/" folder may come before the id, which stops at "/", "?" or
                // "#".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gfycat",
                    UrlPattern = "https?://(?:www\\.)?gfycat\\.com/(?:ifr/)?(?<id>[^/?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "godtube",
                    UrlPattern = "https?://(?:www\\.)?godtube\\.com/watch/\\?v=(?<id>[\\da-zA-Z]+)"
                });

                // Anchored with ^. With both groups lazy, id is the second path segment: for
                // "/a/b/c/", the first lazy part takes "a" and id takes "b".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "golem",
                    UrlPattern = "^https?://video\\.golem\\.de/.+?/(?<id>.+?)/"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "goshgay",
                    UrlPattern = "https?://(?:www\\.)?goshgay\\.com/video(?<id>\\d+?)($|/)"
                });

                // vid= may come after other parameters, because .* crosses them. The id is digits
                // only.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hbo",
                    UrlPattern = "https?://(?:www\\.)?hbo\\.com/video/video\\.html\\?.*vid=(?<id>[0-9]+)"
                });

                // id is the digits after the last hyphen of the final file name, which must end in
                // ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "heise",
                    UrlPattern = "https?://(?:www\\.)?heise\\.de/(?:[^/]+/)+[^/]+-(?<id>[0-9]+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hellporno",
                    UrlPattern = "https?://(?:www\\.)?hellporno\\.(?:com/videos|net/v)/(?<id>[^/]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hitbox",
                    UrlPattern = "https?://(?:www\\.)?hitbox\\.tv/video/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hitrecord",
                    UrlPattern = "https?://(?:www\\.)?hitrecord\\.org/records/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hornbunny",
                    UrlPattern = "http?://(?:www\\.)?hornbunny\\.com/videos/(?<title_dash>[a-z-]+)-(?<id>\\d+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ign",
                    UrlPattern = "https?://.+?\\.ign\\.com/(?:[^/]+/)?(?<type>videos|show_videos|articles|feature|(?:[^/]+/\\d+/video))(/.+)?/(?<name_or_id>.+)"
                });

                // Both the embed path form and the player query form with vID= or vid= give a
                // lowercase hex id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "indavideo",
                    UrlPattern = "https?://(?:(?:embed\\.)?indavideo\\.hu/player/video/|assets\\.indavideo\\.hu/swf/player\\.swf\\?.*\\b(?:v(?:ID|id))=)(?<id>[\\da-f]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "jamendo",
                    UrlPattern = "https?://(?:www\\.)?jamendo\\.com/track/(?<id>[0-9]+)/(?<display_id>[^/?#&]+)"
                });

                // Uses a plain numbered group rather than a named one. It holds the name before
                // ".htm", and with no end anchor, names ending ".html" match as well.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "jeuxvideo",
                    UrlPattern = "https?://.*?\\.jeuxvideo\\.com/.*/(.*?)\\.htm"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "jove",
                    UrlPattern = "https?://(?:www\\.)?jove\\.com/video/(?<id>[0-9]+)"
                });

                // display_id and its trailing hyphen are optional, so "/video/123" and
                // "/video/some-title-123" both give id "123"; in the second, display_id backtracks
                // to "some-title".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "keezmovies",
                    UrlPattern = "https?://(?:www\\.)?keezmovies\\.com/video/(?:(?<display_id>[^/]+)-)?(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ketnet",
                    UrlPattern = "https?://(?:www\\.)?ketnet\\.be/(?:[^/]+/)*(?<id>[^/?#&]+)"
                });

                // id ([^/]*) may be empty, and a further "/" is required after it, followed by
                // anything.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "kickstarter",
                    UrlPattern = "https?://(?:www\\.)?kickstarter\\.com/projects/(?<id>[^/]*)/.*"
                });

                // (?:\.)* allows any number of dots, including none, between the id and "html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ku6",
                    UrlPattern = "https?://v\\.ku6\\.com/show/(?<id>[a-zA-Z0-9\\-_]+)(?:\\.)*html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "lemonde",
                    UrlPattern = "https?://(?:.+?\\.)?lemonde\\.fr/(?:[^/]+/)*(?<id>[^/]+)\\.html"
                });

                // Two forms, an item path or a query on a feature page with rec=, both give a
                // numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "libraryofcongress",
                    UrlPattern = "https?://(?:www\\.)?loc\\.gov/(?:item/|today/cyberlc/feature_wdesc\\.php\\?.*\\brec=)(?<id>[0-9]+)"
                });

                // mainurl wraps the whole address, with id nested inside it, so one match yields
                // both the full address and its numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "libsyn",
                    UrlPattern = "(?<mainurl>https?://html5-player\\.libsyn\\.com/embed/episode/id/(?<id>[0-9]+))"
                });

                // The account is either "accounts/N" or a name, and the event is either "events/N"
                // or a name; a "/videos/N" tail is optional. "/accounts/12/events/34/videos/56"
                // gives account_id 12, event_id 34 and id 56.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "livestream",
                    UrlPattern = "https?://(?:new\\.)?livestream\\.com/(?:accounts/(?<account_id>\\d+)|(?<account_name>[^/]+))/(?:events/(?<event_id>\\d+)|(?<event_name>[^/]+))(?:/videos/(?<id>\\d+))?"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "m6",
                    UrlPattern = "https?://(?:www\\.)?m6\\.fr/[^/]+/videos/(?<id>\\d+)-[^\\.]+\\.html"
                });

                // (?:.*) is greedy, then a lowercase name with an optional hyphen precedes the
                // digits. An optional "_" plus text may follow before ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "mdr",
                    UrlPattern = "https?://(?:www\\.)?(?:mdr|kika)\\.de/(?:.*)/[a-z-]+-?(?<id>\\d+)(?:_.+?)?\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "metacritic",
                    UrlPattern = "https?://(?:www\\.)?metacritic\\.com/.+?/trailers/(?<id>\\d+)"
                });

                // id is the segment just before the final "/player", after one or more folders.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "mitele",
                    UrlPattern = "https?://(?:www\\.)?mitele\\.es/(?:[^/]+/)+(?<id>[^/]+)/player"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "mofosex",
                    UrlPattern = "https?://(?:www\\.)?mofosex\\.com/videos/(?<id>\\d+)/(?<display_id>[^/?#&.]+)\\.html"
                });

                // display_id comes from the "video-" segment, and id is the hex segment after it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "mojvideo",
                    UrlPattern = "https?://(?:www\\.)?mojvideo\\.com/video-(?<display_id>[^/]+)/(?<id>[a-f0-9]+)"
                });

                // The [cC] character classes make only those two letters match in either case; the
                // rest of the path is case-sensitive.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "morningstar",
                    UrlPattern = "https?://(?:www\\.)?morningstar\\.com/[cC]over/video[cC]enter\\.aspx\\?id=(?<id>[0-9]+)"
                });

                // id takes uppercase letters and digits only, after an optional "g/name/" prefix.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "motherless",
                    UrlPattern = "https?://(?:www\\.)?motherless\\.com/(?:g/[a-z0-9_]+/)?(?<id>[A-Z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "movingimage",
                    UrlPattern = "https?://movingimage\\.nls\\.uk/film/(?<id>\\d+)"
                });

                // No groups at all: any path on this host matches, and nothing is captured.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "myspass",
                    UrlPattern = "https?://(?:www\\.)?myspass\\.de/.*"
                });

                // Uses a plain numbered group for the first path segment, and a trailing slash
                // after it is required.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "nationalgeographic",
                    UrlPattern = "https?://video\\.nationalgeographic\\.com/([a-zA-Z0-9\\-_]+)/"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "naver",
                    UrlPattern = "https?://(?:m\\.)?tv(?:cast)?\\.naver\\.com/v/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ndr",
                    UrlPattern = "https?://(?:www\\.)?ndr\\.de/(?:[^/]+/)*(?<id>[^/?#]+),[\\da-z]+\\.html"
                });

                // Two alternatives are joined by "|" at the top level, each inside its own
                // numbered group. Neither has an id group.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ndtv",
                    UrlPattern = "(https?://(.*?)\\.ndtv\\.com/video/*.)|(https?://(.*?)\\.ndtv\\.com/videos/*.)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "newgrounds",
                    UrlPattern = "https?://(?:www\\.)?newgrounds\\.com/(?:audio/listen|portal/view)/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "nintendo",
                    UrlPattern = "https?://(?:www\\.)?nintendo\\.com/games/detail/(?<id>[^/?#&]+)"
                });

                // The lazy id must end at the end of input, "?" or "#". A trailing slash after the
                // id therefore stops the match, because id cannot contain "/".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "nowness",
                    UrlPattern = "https?://(?:(?:www|cn)\\.)?nowness\\.com/(?:story|(?:series|category)/[^/]+)/(?<id>[^/]+?)(?:$|[?#])"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "npr",
                    UrlPattern = "https?://(?:www\\.)?npr\\.org/player/v2/mediaPlayer\\.html\\?.*\\bid=(?<id>\\d+)"
                });

                // The folder group is lazy (+?), so it takes as few folders as needed before the
                // numeric id. The second host uses an iframe query with videoId=.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "nytimes",
                    UrlPattern = "https?://(?:(?:www\\.)?nytimes\\.com/video/(?:[^/]+/)+?|graphics8\\.nytimes\\.com/bcvideo/\\d+(?:\\.\\d+)?/iframe/embed\\.html\\?videoId=)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "odatv",
                    UrlPattern = "https?://(?:www\\.)?odatv\\.com/(?:mob|vid)_video\\.php\\?.*\\bid=(?<id>[^&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ondemandkorea",
                    UrlPattern = "https?://(?:www\\.)?ondemandkorea\\.com/(?<id>[^/]+)\\.html"
                });

                // (?!-) after the id rejects any position where the digits are directly followed
                // by a hyphen. The embed form takes id= from the query.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "onionstudios",
                    UrlPattern = "https?://(?:www\\.)?onionstudios\\.com/(?:videos/[^/]+-|embed\\?.*\\bid=)(?<id>\\d+)(?!-)"
                });

                // Only plain http is accepted here. The id is the digits directly after the host.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "pandatv",
                    UrlPattern = "http://(?:www\\.)?panda\\.tv/(?<id>[0-9]+)"
                });

				// id is the digits between "0,," and ",00.html".
				toReturn.Add(new TalviNiaSiteId
				{
					SiteName = "people",
					UrlPattern = "https?://(?:www\\.)?people\\.com/people/videos/0,,(?<id>\\d+),00\\.html"
				});

                // This entry and the next share a site name. This one needs a user segment before
                // the id; the next one needs a single segment that ends the address.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "periscope",
                    UrlPattern = "https?://(?:www\\.)?periscope\\.tv/[^/]+/(?<id>[^/?#]+)"
                });

                // With /?$, the single segment may be followed by one slash and then nothing else.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "periscope",
                    UrlPattern = "https?://(?:www\\.)?periscope\\.tv/(?<id>[^/]+)/?$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "piksel",
                    UrlPattern = "https?://player\\.piksel\\.com/v/(?<id>[a-z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "pinkbike",
                    UrlPattern = "https?://(?:(?:www\\.)?pinkbike\\.com/video/|es\\.pinkbike\\.org/i/kvid/kvid-y5\\.swf\\?id=)(?<id>[0-9]+)"
                });

                // slug nests id: for "/a/b/c", slug is "a/b/c" and id is "c". The end must be
                // reached, or a query or fragment must follow, after an optional slash.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "playfm",
                    UrlPattern = "https?://(?:www\\.)?play\\.fm/(?<slug>(?:[^/]+/)+(?<id>[^/]+))/?(?:$|[?#])"
                });

                // The "playtv" entry further down uses this same pattern text, so an address that
                // matches one also matches the other.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "playtvak",
                    UrlPattern = "https?://(?:.+?\\.)?(?:playtvak|idnes|lidovky|metro)\\.cz/.*\\?(?:c|idvideo)=(?<id>[^&]+)"
                });

                // Anchored with ^. proto and channel are captured, with channel being the
                // subdomain, and id runs up to any "?".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "podomatic",
                    UrlPattern = "^(?<proto>https?)://(?<channel>[^.]+)\\.podomatic\\.com/entry/(?<id>[^?]+)"
                });

                // The two alternatives set different groups: the play= form with 32 characters
                // sets id, and the numbered-path form sets display_id, so only one of them is
                // filled per match.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "pokemon",
                    UrlPattern = "https?://(?:www\\.)?pokemon\\.com/[a-z]{2}(?:.*?play=(?<id>[a-z0-9]{32})|/[^/]+/\\d+_\\d+-(?<display_id>[^/?#]+))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "polskieradio",
                    UrlPattern = "https?://(?:www\\.)?polskieradio\\.pl/\\d+/\\d+/Artykul/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "porn91",
                    UrlPattern = "(?:https?://)(?:www\\.|)91porn\\.com/.+?\\?viewkey=(?<id>[\\w\\d]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "porncom",
                    UrlPattern = "https?://(?:[a-zA-Z]+\\.)?porn\\.com/videos/(?:(?<display_id>[^/]+)-)?(?<id>\\d+)"
                });

				toReturn.Add(new TalviNiaSiteId
				{
					SiteName = "pornotube",
					UrlPattern = "https?://(?:\\w+\\.)?pornotube\\.com/(?:[^?#]*?)/video/(?<id>[0-9]+)"
				});

                // y, m and d capture three numeric folders before the id. display_id is optional.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "presstv",
                    UrlPattern = "https?://(?:www\\.)?presstv\\.ir/[^/]+/(?<y>\\d+)/(?<m>\\d+)/(?<d>\\d+)/(?<id>\\d+)/(?<display_id>[^/]+)?"
                });

                // id has five hex groups of 8, 4, 4, 4 and 12 characters, taken from the file name
                // before an optional suffix and ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rai",
                    UrlPattern = "https?://(?:.+?\\.)?(?:rai\\.it|rai\\.tv|rainews\\.it)/dl/(?:[^/]+/)+(?:media|ondemand)/.+?-(?<id>[\\da-f]{8}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{12})(?:-.+?)?\\.html"
                });

                // [eé] and %C3%A9 let the accented letter appear either raw or percent-encoded as
                // its UTF-8 bytes. id is the name before a final hyphen and a dotted number.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rds",
                    UrlPattern = "https?://(?:www\\.)?rds\\.ca/vid(?:[eé]|%C3%A9)os/(?:[^/]+/)*(?<id>[^/]+)-\\d+\\.\\d+"
                });

                // A bare prefix ending in ":" or one of two page paths, both followed by a numeric
                // id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rentv",
                    UrlPattern = "(?:rentv:|https?://(?:www\\.)?ren\\.tv/(?:player|video/epizod)/)(?<id>\\d+)"
                });

				// Anchored at both ends, with lazy .*? on each side. id is the digits after
				// "/song/".
				toReturn.Add(new TalviNiaSiteId
				{
					SiteName = "reverbnation",
					UrlPattern = "^https?://(?:www\\.)?reverbnation\\.com/.*?/song/(?<id>\\d+).*?$"
				});

                // Captures playlist_id, not id. The prefix form may carry a playlist_type between
                // two colons, while the page form reads videoId= from an embed query.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "revision3",
                    UrlPattern = "(?:revision3:(?:(?<playlist_type>[^:]+):)?|https?://(?:(?:(?:www|embed)\\.)?(?:revision3|animalist)|(?:(?:api|embed)\\.)?seekernetwork)\\.com/player/embed\\?videoId=)(?<playlist_id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rockstargames",
                    UrlPattern = "https?://(?:www\\.)?rockstargames\\.com/videos(?:/video/|#?/?\\?.*\\bvideo=)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "roosterteeth",
                    UrlPattern = "https?://(?:.+?\\.)?roosterteeth\\.com/episode/(?<id>[^/?#&]+)"
                });

                // [^/]{2,3} requires a two- or three-character segment after "/player/". The
                // numeric id comes after the show name.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rte",
                    UrlPattern = "https?://(?:www\\.)?rte\\.ie/player/[^/]{2,3}/show/[^/]+/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rtl2",
                    UrlPattern = "http?://(?:www\\.)?rtl2\\.de/[^?#]*?/(?<id>[^?#/]*?)(?:$|/(?:$|[?#]))"
                });

                // At the top level, a prefix "rts:" followed by digits sets rts_id; otherwise the
                // page form sets id and display_id. {2,} requires at least two folders before the
                // id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rts",
                    UrlPattern = "rts:(?<rts_id>\\d+)|https?://(?:.+?\\.)?rts\\.ch/(?:[^/]+/){2,}(?<id>[0-9]+)-(?<display_id>.+?)\\.html"
                });

                // (m/)? allows an optional "m/" path prefix. Two section forms each need two
                // further segments before the numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rtve",
                    UrlPattern = "https?://(?:www\\.)?rtve\\.es/(m/)?(alacarta/videos|filmoteca)/[^/]+/[^/]+/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rtvnh",
                    UrlPattern = "https?://(?:www\\.)?rtvnh\\.nl/video/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ruhd",
                    UrlPattern = "https?://(?:www\\.)?ruhd\\.ru/play\\.php\\?vid=(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ruutu",
                    UrlPattern = "https?://(?:www\\.)?(?:ruutu|supla)\\.fi/(?:video|supla)/(?<id>\\d+)"
                });

                // No id group: course_id and part are read from the last two segments, the second
                // before ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "safari",
                    UrlPattern = "https?://(?:www\\.)?safaribooksonline\\.com/library/view/[^/]+/(?<course_id>[^/]+)/(?<part>[^/?#&]+)\\.html"
                });

                // id is exactly 20 letters or digits. The host accepts several two-letter
                // suffixes.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sapo",
                    UrlPattern = "https?://(?:(?:v2|www)\\.)?videos\\.sapo\\.(?:pt|cv|ao|mz|tl)/(?<id>[\\da-zA-Z]{20})"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sbs",
                    UrlPattern = "https?://(?:www\\.)?sbs\\.com\\.au/(?:ondemand|news)/video/(?:single/)?(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "screencastomatic",
                    UrlPattern = "https?://screencast-o-matic\\.com/watch/(?<id>[0-9a-zA-Z]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "screencast",
                    UrlPattern = "https?://(?:www\\.)?screencast\\.com/t/(?<id>[a-zA-Z0-9]+)"
                });

                // The greedy display_id runs to the last hyphen that is followed by digits and
                // ".html". article_id holds those digits.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "seeker",
                    UrlPattern = "https?://(?:www\\.)?seeker\\.com/(?<display_id>.*)-(?<article_id>\\d+)\\.html"
                });

                // type records "episode" or "movie", and the numeric id follows it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "shahid",
                    UrlPattern = "https?://shahid\\.mbc\\.net/ar/(?<type>episode|movie)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "skysports",
                    UrlPattern = "https?://(?:www\\.)?skysports\\.com/watch/video/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "slutload",
                    UrlPattern = "^https?://(?:\\w+\\.)?slutload\\.com/video/[^/]+/(?<id>[^/]+)/?$"
                });

                // id nests realvideoid: "v", digits, then four lowercase-or-digit characters. For
                // "v12345678", realvideoid backtracks from "12345678" to "1234" so that four
                // characters remain, and id is the whole "v12345678".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "smotri",
                    UrlPattern = "https?://(?:www\\.)?(?:smotri\\.com/video/view/\\?id=|pics\\.smotri\\.com/(?:player|scrubber_custom8)\\.swf\\?file=)(?<id>v(?<realvideoid>[0-9]+)[a-z0-9]{4})"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "snotr",
                    UrlPattern = "http?://(?:www\\.)?snotr\\.com/video/(?<id>\\d+)/([\\w]+)"
                });

                // user and title are the two segments after "/u/", each limited to letters,
                // digits, underscore and hyphen.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "soundgasm",
                    UrlPattern = "https?://(?:www\\.)?soundgasm\\.net/u/(?<user>[0-9a-zA-Z_\\-]+)/(?<title>[0-9a-zA-Z_\\-]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "spankbang",
                    UrlPattern = "https?://(?:(?:www|[a-z]{2})\\.)?spankbang\\.com/(?<id>[\\da-z]+)/video"
                });

                // The url group holds the host and path without the scheme. The numeric id follows
                // "video" with no separator.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "spankwire",
                    UrlPattern = "https?://(?:www\\.)?(?<url>spankwire\\.com/[^/]*/video(?<id>[0-9]+)/?)"
                });

                // An optional "-embed" or "-iframe" suffix, an optional ".html" and an optional
                // fragment may follow the id, and then the input must end.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "spiegel",
                    UrlPattern = "https?://(?:www\\.)?spiegel\\.de/video/[^/]*-(?<id>[0-9]+)(?:-embed|-iframe)?(?:\\.html)?(?:#.*)?$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "spiegeltv",
                    UrlPattern = "https?://(?:www\\.)?spiegel\\.tv/(?:#/)?filme/(?<id>[\\-a-z0-9]+)"
                });

                // id comes from a path segment or from an id= or nid= query parameter.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sportbox",
                    UrlPattern = "https?://news\\.sportbox\\.ru/vdl/player(?:/[^/]+/|\\?.*?\\bn?id=)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sportschau",
                    UrlPattern = "https?://(?:www\\.)?sportschau\\.de/(?:[^/]+/)+video-?(?<id>[^/#?]+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sprout",
                    UrlPattern = "https?://(?:www\\.)?sproutonline\\.com/watch/(?<id>[^/?#]+)"
                });

                // An optional "e/" folder comes before the word-character id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "streamable",
                    UrlPattern = "https?://streamable\\.com/(?:e/)?(?<id>\\w+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "streamcz",
                    UrlPattern = "https?://(?:www\\.)?stream\\.cz/.+/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "streetvoice",
                    UrlPattern = "https?://(?:.+?\\.)?streetvoice\\.com/[^/]+/songs/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sunporno",
                    UrlPattern = "https?://(?:(?:www\\.)?sunporno\\.com/videos|embeds\\.sunporno\\.com/embed)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "swrmediathek",
                    UrlPattern = "https?://(?:www\\.)?swrmediathek\\.de/(?:content/)?player\\.htm\\?show=(?<id>[\\da-f]{8}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{12})"
                });

                // Shares its site name with the next entry. The video and audio patterns differ
                // only in folder name and file prefix.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tagesschau",
                    UrlPattern = "https?://(?:www\\.)?tagesschau\\.de/multimedia/video/video-(?<id>\\d+)~player(?:_[^/?#&]+)?\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tagesschau",
                    UrlPattern = "https?://(?:www\\.)?tagesschau\\.de/multimedia/audio/audio-(?<id>\\d+)~player(?:_[^/?#&]+)?\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tass",
                    UrlPattern = "https?://(?:tass\\.ru|itar-tass\\.com)/[^/]+/(?<id>\\d+)"
                });

                // site records which of the two host names matched, and id is the final name
                // before ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tbs",
                    UrlPattern = "https?://(?:www\\.)?(?<site>tbs|tntdrama)\\.com/videos/(?:[^/]+/)+(?<id>[^/?#]+)\\.html"
                });

                // Four path prefixes, held in a plain numbered group, lead to the same numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "teachertube",
                    UrlPattern = "https?://(?:www\\.)?teachertube\\.com/(viewVideo\\.php\\?video_id=|music\\.php\\?music_id=|video/(?:[\\da-z-]+-)?|audio/)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "teachingchannel",
                    UrlPattern = "https?://(?:www\\.)?teachingchannel\\.org/videos/(?<title>.+)"
                });

                // video_id is optional and display_id (.*) may be empty, so a bare "/video/" path
                // matches.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "teamcoco",
                    UrlPattern = "https?://teamcoco\\.com/video/(?<video_id>[0-9]+)?/?(?<display_id>.*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "teamfourstar",
                    UrlPattern = "https?://(?:www\\.)?teamfourstar\\.com/(?<id>[a-z0-9\\-]+)"
                });

                // The slash after the section name is optional (/?), so id may follow the section
                // word directly.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "telebruxelles",
                    UrlPattern = "https?://(?:www\\.)?(?:telebruxelles|bx1)\\.be/(news|sport|dernier-jt|emission)/?(?<id>[^/#?]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "telegraaf",
                    UrlPattern = "https?://(?:www\\.)?telegraaf\\.nl/tv/(?:[^/]+/)+(?<id>\\d+)/[^/]+\\.html"
                });

                // The lazy display_id stops at the first "_d_" that is followed by digits and
                // ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "telemb",
                    UrlPattern = "https?://(?:www\\.)?telemb\\.be/(?<display_id>.+?)_d_(?<id>\\d+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "teletask",
                    UrlPattern = "https?://(?:www\\.)?tele-task\\.de/archive/video/html5/(?<id>[0-9]+)"
                });

                // {2} requires exactly two folders between the language folder and the numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tfo",
                    UrlPattern = "https?://(?:www\\.)?tfo\\.org/(?:en|fr)/(?:[^/]+/){2}(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "thestar",
                    UrlPattern = "https?://(?:www\\.)?thestar\\.com/(?:[^/]+/)*(?<id>.+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "theweatherchannel",
                    UrlPattern = "https?://(?:www\\.)?weather\\.com/(?:[^/]+/)*video/(?<id>[^/?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "thisamericanlife",
                    UrlPattern = "https?://(?:www\\.)?thisamericanlife\\.org/(?:radio-archives/episode/|play_full\\.php\\?play=)(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "thisav",
                    UrlPattern = "https?://(?:www\\.)?thisav\\.com/video/(?<id>[0-9]+)/.*"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "thisoldhouse",
                    UrlPattern = "https?://(?:www\\.)?thisoldhouse\\.com/(?:watch|how-to|tv-episode)/(?<id>[^/?#]+)"
                });

                // id has five hex groups of 8, 4, 4, 4 and 12 characters, directly after the host.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "threeqsdn",
                    UrlPattern = "https?://playout\\.3qsdn\\.com/(?<id>[\\da-f]{8}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{12})"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tmz",
                    UrlPattern = "https?://(?:www\\.)?tmz\\.com/videos/(?<id>[^/?#]+)"
                });

                // id may carry a season-and-episode suffix of the form "/S1E2".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "toutv",
                    UrlPattern = "https?://ici\\.tou\\.tv/(?<id>[a-zA-Z0-9_-]+(?:/S[0-9]+E[0-9]+)?)"
                });

                // The alternatives set different groups: path for pages under "/shows/", and id
                // for "/full-episodes/" pages.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "trutv",
                    UrlPattern = "https?://(?:www\\.)?trutv\\.com(?:(?<path>/shows/[^/]+/videos/[^/?#]+?)\\.html|/full-episodes/[^/]+/(?<id>\\d+))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tubitv",
                    UrlPattern = "https?://(?:www\\.)?tubitv\\.com/video/(?<id>[0-9]+)"
                });

                // blog_name comes from the subdomain. After the numeric id, the match must end or
                // reach "/", "?" or "#".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tumblr",
                    UrlPattern = "https?://(?<blog_name>[^/?#&]+)\\.tumblr\\.com/(?:post|video)/(?<id>[0-9]+)(?:$|[/?#])"
                });

                // A hyphen must follow the numeric id, so a path that ends at the digits does not
                // match.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "turbo",
                    UrlPattern = "https?://(?:www\\.)?turbo\\.fr/videos-voiture/(?<id>[0-9]+)-"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tutv",
                    UrlPattern = "https?://(?:www\\.)?tu\\.tv/videos/(?<id>[^/?]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tv2",
                    UrlPattern = "https?://(?:www\\.)?tv2\\.no/v/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tvc",
                    UrlPattern = "https?://(?:www\\.)?tvc\\.ru/video/iframe/id/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tvnoe",
                    UrlPattern = "https?://(?:www\\.)?tvnoe\\.cz/video/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tweakers",
                    UrlPattern = "https?://tweakers\\.net/video/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "unistra",
                    UrlPattern = "https?://utv\\.unistra\\.fr/(?:index|video)\\.php\\?id_video\\=(?<id>\\d+)"
                });

                // id is either digits or a word-and-hyphen form ending in uppercase letters or
                // digits. Several path and query shapes lead to it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "uol",
                    UrlPattern = "https?://(?:.+?\\.)?uol\\.com\\.br/.*?(?:(?:mediaId|v)=|view/(?:[a-z0-9]+/)?|video(?:=|/(?:\\d{4}/\\d{2}/\\d{2}/)?))(?<id>\\d+|[\\w-]+-[A-Z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "urplay",
                    UrlPattern = "https?://(?:www\\.)?ur(?:play|skola)\\.se/(?:program|Produkter)/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "usanetwork",
                    UrlPattern = "https?://(?:www\\.)?usanetwork\\.com/(?:[^/]+/videos|movies)/(?<id>[^/?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "usatoday",
                    UrlPattern = "https?://(?:www\\.)?usatoday\\.com/(?:[^/]+/)*(?<id>[^?/#]+)"
                });

                // type records which path form matched: "recorded", "embed" or "embed/recorded".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ustream",
                    UrlPattern = "https?://(?:www\\.)?ustream\\.tv/(?<type>recorded|embed|embed/recorded)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ustudio",
                    UrlPattern = "https?://(?:(?:www|v1)\\.)?ustudio\\.com/video/(?<id>[^/]+)/(?<display_id>[^/?#&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "veehd",
                    UrlPattern = "https?://veehd\\.com/video/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "viddler",
                    UrlPattern = "https?://(?:www\\.)?viddler\\.com/(?:v|embed|player)/(?<id>[a-z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "videodetective",
                    UrlPattern = "https?://(?:www\\.)?videodetective\\.com/[^/]+/[^/]+/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vidio",
                    UrlPattern = "https?://(?:www\\.)?vidio\\.com/watch/(?<id>\\d+)-(?<display_id>[^/?#&]+)"
                });

                // The embed form sets embed_id, and the other form sets display_id with an
                // optional id, so the groups filled depend on the branch taken.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vier",
                    UrlPattern = "https?://(?:www\\.)?vier\\.be/(?:[^/]+/videos/(?<display_id>[^/]+)(?:/(?<id>\\d+))?|video/v3/embed/(?<embed_id>\\d+))"
                });

                // id is three hyphen-separated runs of digits, as in "1-2-3".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "viewster",
                    UrlPattern = "https?://(?:www\\.)?viewster\\.com/(?:serie|movie)/(?<id>\\d+-\\d+-\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vlive",
                    UrlPattern = "https?://(?:(?:www|m)\\.)?vlive\\.tv/video/(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vodpl",
                    UrlPattern = "https?://vod\\.pl/(?:[^/]+/)+(?<id>[0-9a-zA-Z]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "voxmedia",
                    UrlPattern = "https?://(?:www\\.)?(?:theverge|vox|sbnation|eater|polygon|curbed|racked)\\.com/(?:[^/]+/)*(?<id>[^/?]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vuclip",
                    UrlPattern = "https?://(?:m\\.)?vuclip\\.com/w\\?.*?cid=(?<id>[0-9]+)"
                });

                // A prefix ending in ":" or a video path, each followed by an id with five hex
                // groups.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "washingtonpost",
                    UrlPattern = "(?:washingtonpost:|https?://(?:www\\.)?washingtonpost\\.com/video/(?:[^/]+/)*)(?<id>[\\da-f]{8}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{4}-[\\da-f]{12})"
                });

                // Only the scheme and host are captured, as page_url. The host may carry a digit
                // after "www" and after the site name.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "wdr",
                    UrlPattern = "(?<page_url>https?://(?:www\\d\\.)?wdr\\d?\\.de)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "webofstories",
                    UrlPattern = "https?://(?:www\\.)?webofstories\\.com/play/(?:[^/]+/)?(?<id>[0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "wimp",
                    UrlPattern = "https?://(?:www\\.)?wimp\\.com/(?<id>[^/]+)"
                });

                // The id (.*) takes the rest of the address after v=, including any later
                // parameters.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "worldstarhiphop",
                    UrlPattern = "https?://(?:www|m)\\.worldstar(?:candy|hiphop)\\.com/(?:videos|android)/video\\.php\\?v=(?<id>.*)"
                });

                // proto records the scheme. An optional query may follow ".html", and seo is the
                // lazy name part before it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "xhamster",
                    UrlPattern = "(?<proto>https?)://(?:.+?\\.)?xhamster\\.com/movies/(?<id>[0-9]+)/(?<seo>.*?)\\.html(?:\\?.*)?"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "xnxx",
                    UrlPattern = "https?://(?:video|www)\\.xnxx\\.com/video-?(?<id>[0-9a-z]+)/"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "xuite",
                    UrlPattern = "https?://vlog\\.xuite\\.net/(?:play|embed)/(?<id>%s)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "yesjapan",
                    UrlPattern = "https?://(?:www\\.)?yesjapan\\.com/video/(?<slug>[A-Za-z0-9\\-]*)_(?<id>[A-Za-z0-9]+)\\.html"
                });

                // The branches fill different groups: a ".html" page sets display_id, and an
                // index.php query sets id from media_id=.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "zapiks",
                    UrlPattern = "https?://(?:www\\.)?zapiks\\.(?:fr|com)/(?:(?:[a-z]{2}/)?(?<display_id>.+?)\\.html|index\\.php\\?.*\\bmedia_id=(?<id>\\d+))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "zdf",
                    UrlPattern = "https?://www\\.zdf\\.de/(?:[^/]+/)*(?<id>[^/?]+)\\.html"
                });

                // Alphabetical order restarts here, so a search by name must scan the whole list
                // rather than rely on sorting. lang is limited to four codes.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "artetv",
                    UrlPattern = "https?://videos\\.arte\\.tv/(?<lang>fr|de|en|es)/.*-(?<id>.*?)\\.html"
                });

                // id comes after "#!/play/", which places it inside the fragment of the address.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "azubutv",
                    UrlPattern = "https?://(?:www\\.)?azubu\\.(?:tv|uol.com.br)/[^/]+#!/play/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "betcom",
                    UrlPattern = "https?://(?:www\\.)?bet\\.com/(?:[^/]+/)+(?<id>.+?)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "biobiochile",
                    UrlPattern = "https?://(?:tv|www)\\.biobiochile\\.cl/(?:notas|noticias)/(?:[^/]+/)+(?<id>[^/]+)\\.shtml"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "clypit",
                    UrlPattern = "https?://(?:www\\.)?clyp\\.it/(?<id>[a-z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "comediansincargettingcoffee",
                    UrlPattern = "https?://(?:www\\.)?comediansincarsgettingcoffee\\.com/(?<id>[a-z0-9\\-]*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dctptv",
                    UrlPattern = "https?://(?:www\\.)?dctp\\.tv/(#/)?filme/(?<id>.+?)/$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dfbtv",
                    UrlPattern = "https?://tv\\.dfb\\.de/video/(?<display_id>[^/]+)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "dhmde",
                    UrlPattern = "https?://(?:www\\.)?dhm\\.de/filmarchiv/(?:[^/]+/)+(?<id>[^/]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "faznet",
                    UrlPattern = "https?://(?:www\\.)?faz\\.net/(?:[^/]+/)*.*?-(?<id>\\d+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "francetvinfo",
                    UrlPattern = "https?://(?:www|mobile|france3-regions)\\.francetvinfo\\.fr/(?:[^/]+/)*(?<title>[^/?#&.]+)"
                });

                // A fixed folder path leads to the id, which is the digits after a literal "S" and
                // before ".html".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "gputechnoconf",
                    UrlPattern = "https?://on-demand\\.gputechconf\\.com/gtc/2015/video/S(?<id>\\d+)\\.html"
                });

                // Anchored at the end with /?$. artist and title are the last two segments, with
                // at most one trailing slash.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "hearthis",
                    UrlPattern = "https?://(?:www\\.)?hearthis\\.at/(?<artist>[^/]+)/(?<title>[A-Za-z0-9\\-]+)/?$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "inafr",
                    UrlPattern = "https?://(?:www\\.)?ina\\.fr/video/(?<id>I?[A-Z0-9]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "lecom",
                    UrlPattern = "https?://(?:www\\.le\\.com/ptv/vplay|(?:sports\\.le|(?:www\\.)?lesports)\\.com/(?:match|video))/(?<id>\\d+)\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "onettv",
                    UrlPattern = "https?://(?:www\\.)?onet\\.tv/[a-z]/[a-z]+/(?<display_id>[0-9a-z-]+)/(?<id>[0-9a-z]+)"
                });

                // The second of three entries with this site name. It accepts a single lowercase
                // segment as id, ending the address or followed by "?" or "#".
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "onettv",
                    UrlPattern = "https?://(?:www\\.)?onet\\.tv/[a-z]/(?<id>[a-z]+)(?:[?#]|$)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "onettv",
                    UrlPattern = "https?://(?:[^/]+\\.)?(?:onet|businessinsider\\.com|plejada)\\.pl/(?:[^/]+/)+(?<id>[0-9a-z]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "oratv",
                    UrlPattern = "https?://(?:www\\.)?(?:ora\\.tv|unsafespeech\\.com)/([^/]+/)*(?<id>[^/\\?#]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "playtv",
                    UrlPattern = "https?://(?:.+?\\.)?(?:playtvak|idnes|lidovky|metro)\\.cz/.*\\?(?:c|idvideo)=(?<id>[^&]+)"
                });

                // The negative lookahead skips a listed set of reserved first segments, so only
                // other names become id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "showroom",
                    UrlPattern = "https?://(?:www\\.)?showroom-live\\.com/(?!onlive|timetable|event|campaign|news|ranking|room)(?<id>[^/?#&]+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "sportdeutchland",
                    UrlPattern = "https?://sportdeutschland\\.tv/(?<sport>[^/?#]+)/(?<id>[^?#/]+)(?:$|[?#])"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "techchannelatt",
                    UrlPattern = "https?://techchannel\\.att\\.com/play-video\\.cfm/([^/]+/)*(?<id>.+)"
                });

                // A long host alternation shares one path shape. The part group is optional, and
                // trailing slashes plus an optional query or fragment may follow before $.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "videolectures",
                    UrlPattern = "https?://(?:www\\.)?(?:videolectures\\.net|flexilearn\\.viidea\\.net|presentations\\.ocwconsortium\\.org|video\\.travel-zoom\\.si|video\\.pomp-forum\\.si|tv\\.nil\\.si|video\\.hekovnik.com|video\\.szko\\.si|kpk\\.viidea\\.com|inside\\.viidea\\.net|video\\.kiberpipa\\.org|bvvideo\\.si|kongres\\.viidea\\.net|edemokracija\\.viidea\\.com)(?:/lecture)?/(?<id>[^/]+)(?:/video/(?<part>\\d+))?/*(?:[#?].*)?$"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "wattv",
                    UrlPattern = "(?:wat:|https?://(?:www\\.)?wat\\.tv/video/.*-)(?<id>[0-9a-z]+)"
                });

                // Character classes spell the host case-insensitively letter by letter. There is
                // no scheme requirement and no group.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "veoh",
                    UrlPattern = "(?:[Vv][Ee][Oo][Hh]\\.[Cc][Oo][Mm]/.*watch/.*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "redtube",
                    UrlPattern = "(?:(\\w*)(\\w*\\.)?[Rr][Ee][Dd][Tt][Uu][Bb][Ee]\\.[Cc][Oo][Mm]/(-?\\w[\\w-]*))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "xtube",
                    UrlPattern = "(:?http://)?(:?\\w*.)?[xX][Tt][Uu][Bb][Ee]\\.[Cc][Oo][Mm](/\\w*)*/((watch_video\\.php)|(video-watch)|(play\\.php)|(play_re\\.php)|(watch\\.php))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "youporn",
                    UrlPattern = "[http://]?(\\w*.)?[yY][oO][uU][pP][oO][rR][nN]\\.[cC][oO][mM][\\w\\W]*(/[wW][aA][tT][cC][hH]/[0-9]*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "xvideos",
                    UrlPattern = "[http://]?(\\w*.)?[xX][vV][iI][dD][eE][oO][sS]\\.[cC][oO][mM](/[vV][iI][dD][eE][oO][0-9]*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "youku",
                    UrlPattern = "youku\\.com/(?:v_show/id_)?([-+_\\w=]+)*\\.html"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rederecord",
                    UrlPattern = "^https?://(www.)?((rederecord)|(videos)|(noticias)).r7.com/(videos+/)?\\S+"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "flickr",
                    UrlPattern = "(http://)?.*flickr\\.com/.*$"
                });

                // id is the greedy text after "current=" or "_" up to ".flv" or ".mp4", and ext
                // records which extension matched.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "photobucket",
                    UrlPattern = "https?://(?:[a-z0-9]+\\.)?photobucket\\.com/.*(([\\?\\&]current=)|_)(?<id>.*)\\.(?<ext>(flv)|(mp4))"
                });

                // id follows a two-letter prefix and a hyphen in the last segment, and display_id
                // is the segment before it.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "msn",
                    UrlPattern = "https?://(?:www\\.)?msn\\.com/(?:[^/]+/)+(?<display_id>[^/]+)/[a-z]{2}-(?<id>[\\da-zA-Z]+)"
                });

                // The alternatives fill different groups, id or idf, so a caller reading the match
                // has to check both.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "mtvhive",
                    UrlPattern = "([http://]?(\\w*.)?[mM][tT][vV][hH][iI][vV][eE].[cC][oO][mM]/[aA][rR][tT][iI][sS][tT]/.*/[vV][iI][dD][eE][oO][sS]/(?<id>[0-9]*)/.*)|([http://]?(\\w*.)?[mM][tT][vV][hH][iI][vV][eE].[cC][oO][mM]/.*/(?<idf>[0-9]*)/.*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "youjizz",
                    UrlPattern = "[http://]?(\\w*.)?[yY][oO][uU][jJ][iI][zZ][zZ]\\.[cC][oO][mM]/[vV][iI][dD][eE][oO][sS]/[a-zA-Z0-9/-]*"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "ted",
                    UrlPattern = "[http://]?(\\w*.)?ted.com/talks/[a-z0-9_]*"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "tunepk",
                    UrlPattern = "[http://]?(\\w*.)?[tT][uU][nN][eE]\\.[pP][kK]/video(/[0-9]*)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "liveleak",
                    UrlPattern = "(?:[lL][iI][vV][eE][lL][eE][aA][kK]\\.[Cc][Oo][Mm]/[vV][iI][eE][wW][?][t]([\\D\\d]*))"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "vidme",
                    UrlPattern = "(https://)?vid.me/[a-zA-Z0-9]+"
                });

                // Accepts "p" or "reel" paths. The trailing identifier part may be empty.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "instagram",
                    UrlPattern = "https://(\\w*.)?instagram.com/(p|reel)/[a-zA-Z0-9]*"
                });

                // This is the first of three entries sharing this site name. A status address
                // gives user_id and a numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "twitter",
                    UrlPattern = "https?://(?:www\\.|m\\.|mobile\\.)?twitter\\.com/(?<user_id>[^/]+)/status/(?<id>\\d+)"
                });

                // A card or video path form that gives only the numeric id.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "twitter",
                    UrlPattern = "https?://(?:www\\.)?twitter\\.com/i/(?:cards/tfw/v1|videos(?:/tweet)?)/(?<id>\\d+)"
                });

                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "twitter",
                    UrlPattern = "[http://]?(\\w*.)?twitter.com/"
                });

                // Two anchored alternatives: a video path on the main host or a regional one, or a
                // shows path.
                toReturn.Add(new TalviNiaSiteId
                {
                    SiteName = "rt",
                    UrlPattern = "(^https?://(?:russian\\.)?rt\\.com/.*/video/.*)|(^https?://(?:www\\.)?rt\\.com/shows/.*)"
                });

                // Returns the list just built. Nothing caches it, so the next read repeats the
                // whole construction.
                return toReturn;
            }
        }

        /// <summary>
        /// Ignores pageData and returns an empty string. The title for this resolver comes from the
        /// videoTitle out value of ResolveVideoURL instead.
        /// </summary>
        protected override string GetTitle(string pageData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Ignores pageData, in the same way as GetTitle; no length is read from the page.
        /// </summary>
        protected override string ReadVideoLength(string pageData)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sends the page address to the TalviNia service. The page data is not used. The returned
        /// location and out values come from the service unchanged, and a null result is passed on
        /// without a check.
        /// </summary>
        protected override ResourceLocation ResolveVideoURL(
            string url, 
            string pageData, 
            out string videoTitle, 
            out ResourceLocation[] mirrors, 
            out VideoMetaData metaData)
        {
            // Defaults are set before the service call, so each out parameter has a defined value
            // before GetVideoLocation writes its own.
            mirrors = null;
            metaData = null;
            videoTitle = string.Empty;

            // A new TalviNiaAPI is created for each resolution, so no client state is shared
            // between calls.
            var api = new TalviNiaAPI();
            // Only a placeholder: as an out argument, it is always overwritten by
            // GetVideoLocation.
            var date = DateTime.Now;
            var sstr = string.Empty;
            // Starts as null, and only GetVideoLocation assigns it.
            APIException apiError = null;
            try
            {
                // videoTitle, mirrors and metaData are passed straight through as out arguments,
                // so what GetVideoLocation writes lands in the caller's variables and replaces the
                // defaults set above.
                return api.GetVideoLocation(url,
                    out videoTitle, out date, out mirrors, out metaData,
                    out apiError, out sstr);
            }
            catch
            {
                // The bare catch takes every exception type from the service call and replaces it
                // with a TelmeLinException. That exception carries only the text looked up under
                // "UnableToObtainInitialInfo", and the original exception is not attached.
                throw new TelmeLinException(Localization.LocExtension.GetString("UnableToObtainInitialInfo"));
            }
        }
    }
}
