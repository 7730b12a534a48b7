// Stands in for the video-sites engine (namespace HDX4VideoSites.VideoSites2). The video portals
// can't be reached from here, so it reads a catalogue, VideoSites.xml beside this assembly, with
// one element per stream, and answers searches and page look-ups from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace HDX4VideoSites.VideoSites2
{
    #region Engine
    public class VideoSites2Core
    {
        // file extensions that make a URL a stream of its own
        static readonly string[] c_sMediaExt = { ".mp4", ".flv", ".avi", ".wmv", ".mov", ".mkv", ".webm", ".3gp", ".m4v", ".mpg", ".mpeg", ".mp3" };

        List<CatalogueEntry> listCatalogue = new List<CatalogueEntry>();
        ParserInstanceManager2 oParsers = new ParserInstanceManager2();

        public VideoSites2Core(bool bUnused)
        {
        }

        // loads the catalogue
        public void Init()
        {
            string sFolder = Path.GetDirectoryName(typeof(VideoSites2Core).Assembly.Location);
            Uri uriBase = new Uri(sFolder + Path.DirectorySeparatorChar);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(sFolder, "VideoSites.xml"));

            List<CatalogueEntry> listNew = new List<CatalogueEntry>();
            foreach (XmlElement xmlVideo in xmlDoc.DocumentElement.SelectNodes("Video"))
            {
                CatalogueEntry entry = new CatalogueEntry();
                entry.sPortal = xmlVideo.GetAttribute("Portal");
                entry.sTitle = xmlVideo.GetAttribute("Title");
                entry.sPageUrl = xmlVideo.GetAttribute("PageUrl");
                entry.sStreamUrl = new Uri(uriBase, xmlVideo.GetAttribute("StreamUrl")).AbsoluteUri;
                entry.sExtension = xmlVideo.GetAttribute("Extension");
                entry.iWidth = int.Parse(xmlVideo.GetAttribute("Width"));
                entry.iHeight = int.Parse(xmlVideo.GetAttribute("Height"));
                entry.sDuration = xmlVideo.GetAttribute("Duration");
                entry.sViews = xmlVideo.GetAttribute("Views");
                entry.sThumbnailUrl = new Uri(uriBase, xmlVideo.GetAttribute("ThumbnailUrl")).AbsoluteUri;
                entry.bHQ = xmlVideo.GetAttribute("HQ") == "true";
                listNew.Add(entry);
            }
            listCatalogue = listNew;
        }

        public string AssemblyVersion
        {
            get { return typeof(VideoSites2Core).Assembly.GetName().Version.ToString(); }
        }

        public ParserInstanceManager2 ParserInstanceManager
        {
            get { return oParsers; }
        }

        // null for text that is no absolute URL
        public QueryStringTypeInformation AnalyzeQueryString(string sUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(sUrl, UriKind.Absolute, out uri))
                return null;
            QueryStringTypeInformation info = new QueryStringTypeInformation();
            info.Type = QueryStringType2.Video;
            return info;
        }

        // the streams of a video page; a URL of a media file is one stream of itself
        public VideoItem2Result GetVideoItemResult(string sUrl)
        {
            VideoItem2 item = new VideoItem2();
            foreach (CatalogueEntry entry in listCatalogue)
            {
                if (!String.Equals(entry.sPageUrl, sUrl, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (item.Videos.Count == 0)
                {
                    item.Title = entry.sTitle;
                    item.Description = entry.sTitle;
                }
                item.Videos.Add(new VideoStream2(entry.sStreamUrl, entry.sExtension, entry.iWidth, entry.iHeight));
            }

            Uri uri;
            if (item.Videos.Count == 0 && Uri.TryCreate(sUrl, UriKind.Absolute, out uri))
            {
                string sExt = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
                if (Array.IndexOf(c_sMediaExt, sExt) >= 0)
                {
                    item.Title = Path.GetFileNameWithoutExtension(uri.AbsolutePath);
                    item.Description = item.Title;
                    item.Videos.Add(new VideoStream2(sUrl, sExt, 0, 0));
                }
            }

            VideoItem2Result result = new VideoItem2Result();
            result.VideoItem = item;
            return result;
        }

        // that portal's videos whose title holds the text, one item per page
        public VideoSearchResult2 SearchVideosByPortal(string sPortal, string sSearch, int iCount, bool bHD)
        {
            VideoSearchResult2 result = new VideoSearchResult2();
            List<string> listPages = new List<string>();
            foreach (CatalogueEntry entry in listCatalogue)
            {
                if (result.Videos.Count >= iCount)
                    break;
                if (!String.Equals(entry.sPortal, sPortal, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (entry.sTitle.IndexOf(sSearch, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                if (listPages.Contains(entry.sPageUrl))
                    continue;

                // a page is HQ when any of its streams is
                bool bHQ = false;
                foreach (CatalogueEntry stream in listCatalogue)
                {
                    if (stream.sPageUrl == entry.sPageUrl && stream.bHQ)
                        bHQ = true;
                }
                if (bHD && !bHQ)
                    continue;

                listPages.Add(entry.sPageUrl);
                VideoSearchItem2 video = new VideoSearchItem2();
                video.Title = entry.sTitle;
                video.IsHQ = bHQ;
                video.ThumbnailUrl = entry.sThumbnailUrl;
                video.VideoPageURL = entry.sPageUrl;
                video.EmbeddedCode = entry.sStreamUrl;
                video.Duration = entry.sDuration;
                video.Views = entry.sViews;
                result.Videos.Add(video);
            }
            return result;
        }

        // the same for each portal given, up to ten hits a page
        public VideoSearchByTypeResult2 SearchVideosByType(string sSearch, int iPageCount, bool bHD, PortalType2[] portals)
        {
            VideoSearchByTypeResult2 result = new VideoSearchByTypeResult2();
            foreach (PortalType2 portal in portals)
            {
                result.Results[portal.Name] = SearchVideosByPortal(portal.Name, sSearch, iPageCount * 10, bHD);
            }
            return result;
        }

        // one stream of the catalogue
        class CatalogueEntry
        {
            public string sPortal;
            public string sTitle;
            public string sPageUrl;
            public string sStreamUrl;
            public string sExtension;
            public int iWidth;
            public int iHeight;
            public string sDuration;
            public string sViews;
            public string sThumbnailUrl;
            public bool bHQ;
        }
    }
    #endregion

    #region Portal parsers
    // the parser of each portal, made when first asked for
    public class ParserInstanceManager2
    {
        Dictionary<string, ParserInstance2> dictParsers = new Dictionary<string, ParserInstance2>();

        public ParserInstance2 this[string sPortal]
        {
            get
            {
                lock (dictParsers)
                {
                    ParserInstance2 parser;
                    if (!dictParsers.TryGetValue(sPortal, out parser))
                    {
                        parser = new ParserInstance2();
                        dictParsers[sPortal] = parser;
                    }
                    return parser;
                }
            }
        }
    }

    public class ParserInstance2
    {
        public UserCredentials2 UserCredentials { get; } = new UserCredentials2();
    }

    public class UserCredentials2
    {
        public string Mail { get; set; }
        public string Password { get; set; }
    }
    #endregion

    #region Results
    public enum QueryStringType2
    {
        Video,
        Playlist,
        NewsGroup
    }

    public class QueryStringTypeInformation
    {
        public QueryStringType2 Type { get; set; }
    }

    public class VideoItem2Result
    {
        public VideoItem2 VideoItem { get; set; }
    }

    public class VideoItem2
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public List<VideoStream2> Videos { get; } = new List<VideoStream2>();
    }

    // one stream of a video page
    public class VideoStream2
    {
        public VideoStream2(string sUrl, string sExtension, int iWidth, int iHeight)
        {
            Url = sUrl;
            Extension = sExtension;
            Resolution = new Resolution2(iWidth, iHeight);
        }

        public string Url { get; }
        public string Extension { get; }
        public Resolution2 Resolution { get; }
        public CookieContainer Cookie { get; } = new CookieContainer();
    }

    public class Resolution2
    {
        public Resolution2(int iX, int iY)
        {
            X = iX;
            Y = iY;
        }

        public int X { get; }
        public int Y { get; }
    }

    public class PortalType2
    {
        public PortalType2(string sName)
        {
            Name = sName;
        }

        public string Name { get; }
    }

    public class VideoSearchByTypeResult2
    {
        public Dictionary<string, VideoSearchResult2> Results { get; } = new Dictionary<string, VideoSearchResult2>();
    }

    public class VideoSearchResult2
    {
        public List<VideoSearchItem2> Videos { get; } = new List<VideoSearchItem2>();
    }

    // one hit of a search
    public class VideoSearchItem2
    {
        public string Title { get; set; }
        public bool IsHQ { get; set; }
        public string ThumbnailUrl { get; set; }
        public string VideoPageURL { get; set; }
        public string EmbeddedCode { get; set; }
        public string Duration { get; set; }
        public string Views { get; set; }
    }
    #endregion
}
