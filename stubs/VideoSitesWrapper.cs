// Stands in for the video-sites wrapper and its updater (namespace HDX4VideoSitesWrapper): the
// wrapper holds an initialised engine (VideoSites2.cs) and tells which portals its catalogue has;
// the updater stands in for the update server and never finds a new version.
using System;
using HDX4VideoSites.VideoSites2;

namespace HDX4VideoSitesWrapper
{
    #region Wrapper
    public class VideoSitesWrapper
    {
        public VideoSites2Core vsites2Core;
        public PortalChecker PortalChecker;

        public VideoSitesWrapper()
        {
            vsites2Core = new VideoSites2Core(false);
            vsites2Core.Init();
            PortalChecker = new PortalChecker(vsites2Core);
        }
    }

    // a search flag per portal, true when the catalogue holds that portal
    public class PortalChecker
    {
        VideoSites2Core oCore;

        public bool search_BlipTV;
        public bool search_Clipfish;
        public bool search_Dailymotion;
        public bool search_GoogleVideo;
        public bool search_MT;
        public bool search_Metacafe;
        public bool search_MyVideo;
        public bool search_NicoVideo;
        public bool search_Sevenload;
        public bool search_iFilm;
        public bool search_Vimeo;
        public bool search_Yahoo;
        public bool search_YouTube;

        public PortalChecker(VideoSites2Core core)
        {
            oCore = core;
            search_BlipTV = HasPortal("BlipTV");
            search_Clipfish = HasPortal("Clipfish");
            search_Dailymotion = HasPortal("Dailymotion");
            search_GoogleVideo = HasPortal("GoogleVideo");
            search_MT = HasPortal("Mediathek");
            search_Metacafe = HasPortal("Metacafe");
            search_MyVideo = HasPortal("MyVideo");
            search_NicoVideo = HasPortal("NicoVideo");
            search_Sevenload = HasPortal("Sevenload");
            search_iFilm = HasPortal("Spike");
            search_Vimeo = HasPortal("Vimeo");
            search_Yahoo = HasPortal("YahooVideo");
            search_YouTube = HasPortal("YouTube");
        }

        // a portal is in the catalogue when an empty search finds one of its videos
        bool HasPortal(string sPortal)
        {
            return oCore.SearchVideosByPortal(sPortal, "", 1, false).Videos.Count > 0;
        }

        // true when the engine finds at least one stream for the URL
        public bool IsPortalDownloadable(string sUrl)
        {
            return oCore.GetVideoItemResult(sUrl).VideoItem.Videos.Count > 0;
        }
    }
    #endregion

    #region Updater
    public delegate void OnUpdateHandler(object sender, EventArgs e);

    // there is no update server: the installed version is always the newest
    public class VideoSitesUpdater
    {
        public bool bNewVersion;
        public string sNewVersion;

        public event OnUpdateHandler UpdateEvent;

        public void RunUpdateCheck()
        {
            bNewVersion = false;
            sNewVersion = typeof(VideoSites2Core).Assembly.GetName().Version.ToString();
            if (UpdateEvent != null)
                UpdateEvent(this, EventArgs.Empty);
        }
    }
    #endregion
}
