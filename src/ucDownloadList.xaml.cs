/*
 * Manages a list of video pages to download. A pasted URL is checked against known portals and
 * queued, a background worker resolves it into direct stream links, and the result becomes a row
 * in the list view's ObservableCollection. InitControl must run before any URL is parsed, since it
 * creates the parser core, the worker and the synchronized queue. DoWork stores its outcome in
 * shared fields (queryResult, vsites2ResultItem, sCurInputUrl, sCurInputPortal), which
 * RunWorkerCompleted reads back to add a row or show a failure; it then restarts the worker while
 * links remain queued. Downloading runs one checked row at a time: DownloadVideo starts a transfer
 * and returns, and the completion callback updates that row, advances iDownloadIndex and calls
 * DownloadVideo again. Options and the output folder are read from the registry in InitControl and
 * written back in CloseControl.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Reflection;
using HDX4VideoSites;
using HDX4VideoSites.VideoSites2;
using HDX4RTMPLoaderLib;

namespace MyTube6
{
    public partial class ucDownloadList : UserControl
    {
        /// <summary>
        /// Taken from Application.Current.MainWindow in the constructor, and null if the main
        /// window is of another type. Most handlers below reach the other panels (settings, search
        /// list, convert list, playlist) and the shared language XML through it.
        /// </summary>
        private MainWindow mainWindow;

        #region "Download list"
        /// <summary>
        /// Parser core used for every URL resolution. It is created and initialised in InitControl,
        /// used on the worker thread in DoWork, and used on the UI thread in ParseUrl to set
        /// NicoVideo credentials.
        /// </summary>
        HDX4VideoSites.VideoSites2.VideoSites2Core vsites2CoreDownload;
        /// <summary>
        /// Written by DoWork and read on the UI thread by RunWorkerCompleted and
        /// AddVideoToDownloadList, so it only ever describes the most recently parsed URL.
        /// </summary>
        HDX4VideoSites.VideoSites2.VideoItem2 vsites2ResultItem;
        /// <summary>
        /// Page URL and logo of the link DoWork dequeued; AddVideoToDownloadList copies them into
        /// the new row.
        /// </summary>
        String sCurInputUrl;
        String sCurInputPortal;
        String vsites2ResultUrl;

        /// <summary>
        /// Outcome of one parse, set by DoWork. RunWorkerCompleted maps each value to adding the
        /// video, showing a failure message or doing nothing.
        /// </summary>
        private enum MyTubeQueryResult
        {
            LinkFound,
            MultipleLinksFound,
            ProtectedContent,
            RtmpStream,
            ExternalVideo,
            ErrorParsingWebPage,
            OtherError,
            VideoRemoved,
            PlaylistEntriesFound
        }

        /// <summary>
        /// Backs the header's three-state checkbox: true means every row is checked, false means
        /// none, null means some. The default is false, matching an empty list.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxCheckedProperty = DependencyProperty.Register("IsCheckBoxChecked", typeof(bool?), typeof(ucDownloadList), new UIPropertyMetadata(false));

        /// <summary>
        /// Reset to LinkFound at the start of each DoWork, so a value never carries over from the
        /// previous URL.
        /// </summary>
        MyTubeQueryResult queryResult;

        /// <summary>
        /// Runs DoWork for one queued link at a time; RunWorkerCompleted starts it again while the
        /// queue is not empty.
        /// </summary>
        BackgroundWorker WorkerUrlParser;
        /// <summary>
        /// Logo chosen by ParseUrl for the URL being queued. It travels inside the queue entry, so
        /// later calls that overwrite this field do not change links already queued.
        /// </summary>
        String sCurPortal;
        /// <summary>
        /// Holds URLs waiting to be parsed, each with its portal logo. They are enqueued on the UI
        /// thread and dequeued in DoWork.
        /// </summary>
        Queue linkQueue;

        //Download Video to FileStream
        CookieAwareWebClient VideoDownloadClient;
        /// <summary>
        /// Holds the rtmp loader of the current or last rtmp download; BtnCancelDownload_Click
        /// cancels through it.
        /// </summary>
        RtmpCom rtmpLib;

        /// <summary>
        /// True from a successful Start click until DownloadVideo ends the run, so a second Start
        /// click cannot begin a parallel run.
        /// </summary>
        bool bDownloading;
        /// <summary>
        /// Set by Cancel and cleared when DownloadVideo ends the run. While it is set, the progress
        /// and completion callbacks leave rows untouched.
        /// </summary>
        bool bDownloadCanceled;
        /// <summary>
        /// Position in the list of the row being downloaded. The progress and completion callbacks
        /// use it to find their row, so it must not move while a transfer runs.
        /// </summary>
        int iDownloadIndex;
        /// <summary>
        /// Full target path of the file in flight, kept so the completion callback can hand it to
        /// the convert list and the playlist.
        /// </summary>
        String sCurDownloadPath;

        /// <summary>
        /// Column headers come from MyTube.xml in the program folder. If the file or any attribute
        /// is missing, node.Value throws, the catch swallows it, and the remaining headers keep
        /// their XAML values.
        /// </summary>
        public ucDownloadList()
        {
            InitializeComponent();
            this.mainWindow = Application.Current.MainWindow as MainWindow;

            try
            {
                string sPath = AppDomain.CurrentDomain.BaseDirectory;
                sPath += "MyTube.xml";
                XmlDocument xmlLangFile = new XmlDocument();
                xmlLangFile.Load(sPath);
                XmlElement root = xmlLangFile.DocumentElement;

                XmlNode node = root.SelectSingleNode(@"/MyTube/Playlist/@LIST_HEADER_PORTAL");
                lvHeaderPortal.Header = node.Value;                
                
                node = root.SelectSingleNode(@"/MyTube/Messages/@TXT_STATUS");
                lvHeaderStatus.Header = node.Value;

                node = root.SelectSingleNode(@"/MyTube/V6/@TXT_LIST_NAME");
                lvHeaderName.Header = node.Value;    
                
                node = root.SelectSingleNode(@"/MyTube/V6/@TXT_LIST_PROGRESS");
                lvHeaderProgress.Header = node.Value;    
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Must be called before ParseUrl or any download. Each checkbox value must be a DWORD in
        /// the registry; otherwise the cast throws and the remaining checkboxes keep their current
        /// state.
        /// </summary>
        public void InitControl()
        {
            //Read registry
            AssemblyTitleAttribute AssemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sProgName = AssemblyTitle.Title;
            // The key is per user and includes the assembly title, so an assembly with another
            // title keeps separate settings.
            string sRegPath = @"Software\Ralbevel Media\" + sProgName + @"\Download";

            Microsoft.Win32.RegistryKey oKey;
            //Create / Open sub key
            oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRegPath);
            try
            {
                // Order matters for the catch: a failure on the first value skips the other two.
                this.checkBoxBestQuality.IsChecked = IntToBool((int)oKey.GetValue("cbBestQuality"));
                this.checkBoxAddConvert.IsChecked = IntToBool((int)oKey.GetValue("cbAddConvert"));
                this.checkBoxAddPlaylist.IsChecked = IntToBool((int)oKey.GetValue("cbAddPlaylist"));
            }
            catch (System.Exception)
            {
            }

            String sOutputPath = null;
            try
            {
                // A missing value or a null key gives null here, either directly or through the
                // catch, and null selects the default folder below.
                sOutputPath = (String)oKey.GetValue("OutputPath");
            }
            catch
            {
                sOutputPath = null;
            }
            // Closed only after both reads, since both use the key.
            if (oKey != null) oKey.Close();
            if (sOutputPath == null)
            {
                try
                {
                    sOutputPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                }
                catch (System.Exception)
                {
                    sOutputPath = null;
                }
                if (sOutputPath == null || sOutputPath.Length <= 1)
                {
                    sOutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                try
                {
                    String sLastChar;
                    // Remove(0, Length - 1) leaves only the last character. On an empty string it
                    // throws, and the catch leaves the path unchanged.
                    sLastChar = sOutputPath.Remove(0, sOutputPath.Length - 1);
                    if(sLastChar == "\\")
                    {
                        //Do nothing
                    }
                    else
                    {
                        sOutputPath += "\\";    //Personal folder does not use \
                    }
                }
                catch (System.Exception)
                {
                }
                                
                sOutputPath += "MyTube Download\\";
                DirectoryInfo downloadDir = new DirectoryInfo(sOutputPath);
                if (!downloadDir.Exists)
                {
                    // Create throws if the folder cannot be made. Nothing catches this, so
                    // InitControl stops before the parser and worker are created.
                    downloadDir.Create();
                }
                this.txtOutputPath.Text = sOutputPath;
            }
            // Runs for both branches, so a folder read from the registry is shown exactly as
            // stored, trailing backslash or not.
            this.txtOutputPath.Text = sOutputPath;

            vsites2CoreDownload = new HDX4VideoSites.VideoSites2.VideoSites2Core(false);
            vsites2CoreDownload.Init();
            
            WorkerUrlParser = new BackgroundWorker();
            WorkerUrlParser.DoWork += new DoWorkEventHandler(WorkerUrlParser_DoWork);
            WorkerUrlParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUrlParser_RunWorkerCompleted);

            // Queue.Synchronized wraps the queue so that Enqueue on the UI thread and Dequeue on
            // the worker thread lock the same object.
            linkQueue = Queue.Synchronized(new Queue());
        }

        /// <summary>
        /// Counterpart of InitControl. CreateSubKey opens the key, or creates it on the first save.
        /// Casting IsChecked to bool throws if a box is indeterminate; the catch then skips the
        /// remaining values, including the output path.
        /// </summary>
        public void CloseControl()
        {
            //Save registry
            AssemblyTitleAttribute AssemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sProgName = AssemblyTitle.Title;
            string sRegPath = @"Software\Ralbevel Media\" + sProgName + @"\Download";

            Microsoft.Win32.RegistryKey oKey;
            //Create / Open sub key
            oKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegPath);
            try
            {
                oKey.SetValue("cbBestQuality", BoolToInt((bool)this.checkBoxBestQuality.IsChecked), Microsoft.Win32.RegistryValueKind.DWord);
                oKey.SetValue("cbAddConvert", BoolToInt((bool)this.checkBoxAddConvert.IsChecked), Microsoft.Win32.RegistryValueKind.DWord);
                oKey.SetValue("cbAddPlaylist", BoolToInt((bool)this.checkBoxAddPlaylist.IsChecked), Microsoft.Win32.RegistryValueKind.DWord);
                oKey.SetValue("OutputPath", this.txtOutputPath.Text);
            }
            catch (System.Exception)
            {
            }
            oKey.Close();
        }

        /// <summary>
        /// Reads any non-zero registry value as true: 0 gives false, while 1 or 5 give true.
        /// </summary>
        private bool IntToBool(int i)
        {
            if (i == 0) return false;
            return true;
        }

        /// <summary>
        /// Writes true as 1 and false as 0, which IntToBool reads back unchanged.
        /// </summary>
        private int BoolToInt(bool b)
        {
            if (b == false) return 0;
            return 1;
        }

        /// <summary>
        /// Add URL button was pressed
        /// </summary>
        private void btnAddUrl_Click(object sender, RoutedEventArgs e)
        {
            // An empty box returns below without touching the queue; text made only of whitespace
            // is passed on as it is.
            String sURL = this.txtVideoUrl.Text;
            
            //Check so that url is valid
            if(sURL.Length <= 0) return;

            // ParseUrl returns as soon as the URL is queued; the row appears later, when the
            // worker finishes.
            ParseUrl(sURL);

            //Clear Text
            this.txtVideoUrl.Text = null;
        }

        /// <summary>
        /// Public, so other panels can queue a URL. Validates the URL on the UI thread, chooses its
        /// logo, queues it together with the logo, and starts the worker if it is idle. A rejected
        /// URL produces a message and is not queued.
        /// </summary>
        public void ParseUrl(String inputurl)
        {
            // NicoVideo needs a login, so the mail and password from the settings panel are
            // checked first and copied into that parser's credentials.
            if (inputurl.Contains("nicovideo.jp"))
            {
                // If either field is empty, a dialog shows the language file's message and the URL
                // is dropped. ShowDialog blocks until the user closes it.
                if (mainWindow.ctrlSettings.pwd_NicoPassword.Password.Equals(String.Empty)
                    || mainWindow.ctrlSettings.txtBox_NicoEmailAddress.Text.Equals(String.Empty))
                {
                    wndMessage wndMsg = new wndMessage();
                    try
                    {
                        XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/V5/@MSG_NICODATAMISSING");
                        wndMsg.SetText(node.Value);
                    }
                    catch
                    {
                    }
                    wndMsg.ShowDialog();
                    return;
                }
                if (mainWindow.ctrlSettings.txtBox_NicoEmailAddress.Text != null && mainWindow.ctrlSettings.pwd_NicoPassword.Password != null)
                {
                    // The credentials are copied for every NicoVideo URL, so edits in the settings
                    // panel apply to the next added link.
                    vsites2CoreDownload.ParserInstanceManager["NicoVideo"].UserCredentials.Mail = mainWindow.ctrlSettings.txtBox_NicoEmailAddress.Text;
                    vsites2CoreDownload.ParserInstanceManager["NicoVideo"].UserCredentials.Password = mainWindow.ctrlSettings.pwd_NicoPassword.Password;
                }
            }

            //Test if url is supported for download (test with search list method)
            bool isMediathek = false;

            // Substrings are tested in this order and the first match wins, so a URL containing
            // both "google" and "youtube" gets the Google Video logo. Matching is case sensitive
            // and covers the whole URL, query string included.
            if (inputurl.Contains("blip"))
            { sCurPortal = "pack://application:,,,/Images/Logos/LogoBlipTv.png"; }
            else
                if (inputurl.Contains("clipfish"))
                { sCurPortal = "pack://application:,,,/Images/Logos/LogoClipfish.png"; }
                else
                    if (inputurl.Contains("dailymotion"))
                    { sCurPortal = "pack://application:,,,/Images/Logos/LogoDailyMotion.png"; }
                    else
                        if (inputurl.Contains("google"))
                        { sCurPortal = "pack://application:,,,/Images/Logos/LogoGoogleVideo.png"; }
                        else
                            if (inputurl.Contains("ifilm"))
                            { sCurPortal = "pack://application:,,,/Images/Logos/LogoSpike.png"; }
                            else
                                if (inputurl.Contains("metacafe"))
                                { sCurPortal = "pack://application:,,,/Images/Logos/LogoMetacafe.png"; }
                                else
                                    if (inputurl.Contains("vimeo"))
                                    { sCurPortal = "pack://application:,,,/Images/Logos/LogoVimeo.png"; }
                                    else
                                        if (inputurl.Contains("myvideo"))
                                        { sCurPortal = "pack://application:,,,/Images/Logos/LogoMyVideo.png"; }
                                        else
                                            if (inputurl.Contains("sevenload"))
                                            { sCurPortal = "pack://application:,,,/Images/Logos/LogoSevenLoad.png"; }
                                            else
                                                if (inputurl.Contains("yahoo"))
                                                { sCurPortal = "pack://application:,,,/Images/Logos/LogoYahoo.png"; }
                                                else
                                                    if (inputurl.Contains("youtube"))
                                                    { sCurPortal = "pack://application:,,,/Images/Logos/LogoYouTube.png"; }
                                                    else
                                                        if (inputurl.Contains("nicovideo"))
                                                        { sCurPortal = "pack://application:,,,/Images/Logos/LogoNico.png"; }
                                                        else
                                                        {
                                                            // Any URL that matches none of the listed substrings
                                                            // is treated as Mediathek and is queued without the
                                                            // downloadable check below.
                                                            isMediathek = true;
                                                            sCurPortal = "pack://application:,,,/Images/Logos/LogoMediathek.png";
                                                        }

            // For the listed portals, the search list's PortalChecker decides. A rejected URL gets
            // a message in the search list if that is visible, otherwise a dialog if this control
            // is visible, otherwise no message at all.
            if (!mainWindow.ctrlSearchList.videoSitesWrapper.PortalChecker.IsPortalDownloadable(inputurl) && !isMediathek)
            {
                //Display error message
                if (mainWindow.ctrlSearchList.Visibility == Visibility.Visible)
                {
                    try
                    {
                        XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@MSG_NOT_DOWNLOADABLE");
                        mainWindow.ctrlSearchList.ShowMessage(node.Value);
                    }
                    catch
                    {
                    }
                }
                else
                    if (this.Visibility == Visibility.Visible)
                    {
                        wndMessage wndMsg = new wndMessage();
                        try
                        {
                            XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@MSG_NOT_DOWNLOADABLE");
                            wndMsg.SetText(node.Value);
                        }
                        catch
                        {
                        }
                        wndMsg.ShowDialog();
                    }

                return;
            }

            //Download is supported, continue

            linkQueue.Enqueue(new String[] { inputurl, sCurPortal });

            //A parse in progress takes the queued link when it is done
            if (WorkerUrlParser.IsBusy) return;

            // Starts DoWork on a thread-pool thread; RunWorkerCompleted is raised back through the
            // UI thread's synchronization context.
            WorkerUrlParser.RunWorkerAsync();                
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no controls and only writes the shared fields
        /// that RunWorkerCompleted reads. Each run takes one queue entry.
        /// </summary>
        private void WorkerUrlParser_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each entry is a two-element array built in ParseUrl: the page URL, then the logo
            // path.
            String[] link = (String[])(linkQueue.Dequeue());
            String inputurl = link[0];
            sCurInputUrl = inputurl;
            sCurInputPortal = link[1];

            queryResult = MyTubeQueryResult.LinkFound;

            // A null analysis means the core does not recognise the URL, which counts as
            // OtherError.
            QueryStringTypeInformation queryType = vsites2CoreDownload.AnalyzeQueryString(inputurl);
            if (queryType == null)
            {
                queryResult = MyTubeQueryResult.OtherError;
                return;
            }

            // Playlist URLs are reported as failures here rather than expanded.
            if (queryType.Type == HDX4VideoSites.VideoSites2.QueryStringType2.Playlist)
            {
                queryResult = MyTubeQueryResult.OtherError;
                return;
            }
            
            //Try to get a single video url
            if (queryType.Type == HDX4VideoSites.VideoSites2.QueryStringType2.Video)
            {
                try
                {
                    // Any exception from the core, or a result with no videos (Videos[0] out of
                    // range), lands in the catch as OtherError.
                    VideoItem2Result parseResult = vsites2CoreDownload.GetVideoItemResult(inputurl);
                    vsites2ResultItem = parseResult.VideoItem;                    
                    
                    
                    // The first entry's URL is used only to classify the stream;
                    // AddVideoToDownloadList picks the entry to download separately.
                    vsites2ResultUrl = vsites2ResultItem.Videos[0].Url;

                    // mms links are rejected. rtmp links are marked RtmpStream and go to the rtmp
                    // loader at download time.
                    if (vsites2ResultUrl.StartsWith("mms"))
                    {
                        queryResult = MyTubeQueryResult.OtherError;                        
                    }

                    if (vsites2ResultUrl.StartsWith("rtmp"))
                    {
                        queryResult = MyTubeQueryResult.RtmpStream;
                    }

                    // Tested last, so it overrides the results above: a URL of four characters or
                    // fewer is OtherError whatever its scheme.
                    if (vsites2ResultUrl == null || vsites2ResultUrl.Length <= 4)
                    {
                        queryResult = MyTubeQueryResult.OtherError;
                    }
                }
                catch
                {
                    queryResult = MyTubeQueryResult.OtherError;
                }
            }    
        }

        /// <summary>
        /// Worker completed parsing a url
        /// </summary>
        private void WorkerUrlParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised after DoWork returns, on the UI thread, so it can add rows and show messages.
            switch (queryResult)
            {
                case MyTubeQueryResult.LinkFound:
                    // The row is added in any case; the title message appears only while the
                    // search list is visible.
                    AddVideoToDownloadList();
                    if (mainWindow.ctrlSearchList.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            // Titles longer than 40 characters are cut to 40 and get "..."
                            // appended. A 55-character title shows as 40 characters plus "...", 43
                            // in all.
                            XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@MSG_URL_ADDED");                            
                            string title = vsites2ResultItem.Title;
                            if(title.Length > 40)
                            {
                                title = title.Remove(40);
                                title += "...";
                            }
                            mainWindow.ctrlSearchList.ShowMessage(title + " :   " + node.Value);
                        }
                        catch
                        {
                        }
                    }
                    break;
                // Handled exactly like LinkFound; DownloadVideo tells rtmp and http links apart by
                // the link's prefix.
                case MyTubeQueryResult.ProtectedContent:
                case MyTubeQueryResult.RtmpStream:
                    AddVideoToDownloadList();
                    if (mainWindow.ctrlSearchList.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@MSG_URL_ADDED");
                            string title = vsites2ResultItem.Title;
                            if (title.Length > 40)
                            {
                                title = title.Remove(40);
                                title += "...";
                            }
                            mainWindow.ctrlSearchList.ShowMessage(title + " :   " + node.Value);
                        }
                        catch
                        {
                        }
                    }
                    break;
                // All failure kinds share one message, shown in the search list if it is visible,
                // otherwise in a dialog if this control is visible.
                case MyTubeQueryResult.ExternalVideo:
                case MyTubeQueryResult.ErrorParsingWebPage:
                case MyTubeQueryResult.OtherError:
                case MyTubeQueryResult.VideoRemoved:
                    if (mainWindow.ctrlSearchList.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Download/@TXT_INFO_FAILED");
                            mainWindow.ctrlSearchList.ShowMessage(node.Value);
                        }
                        catch
                        {
                        }
                    }
                    else
                        if (this.Visibility == Visibility.Visible)
                        {
                            wndMessage wndMsg = new wndMessage();
                            try
                            {
                                XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Download/@TXT_INFO_FAILED");
                                wndMsg.SetText(node.Value);
                            }
                            catch
                            {
                            }
                            wndMsg.ShowDialog();
                        }
                    break;
                // No row is added and no message is shown.
                case MyTubeQueryResult.PlaylistEntriesFound:                    
                    break;
            }

            // Starts the next queued link. Together with ParseUrl's IsBusy check, this keeps to
            // one parse at a time and handles links in the order they were added.
            if (linkQueue.Count > 0)
            {
                WorkerUrlParser.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds a FlashVideo row from vsites2ResultItem and the current URL and logo, then
        /// appends it to the list's ObservableCollection. The title becomes the file name, so
        /// characters Windows forbids in file names, plus newline and tab, are replaced with
        /// spaces, and some HTML entities are decoded. Example: "A/B: C?" becomes "A B  C ".
        /// </summary>
        private void AddVideoToDownloadList()
        {            
            // An empty or null title falls back to the description.
            String sTitle = vsites2ResultItem.Title;
            if (sTitle == null || sTitle.Length <= 0)
            {
                sTitle = vsites2ResultItem.Description;
            }

            sTitle = sTitle.Replace("\\", " ");
            sTitle = sTitle.Replace("/", " ");
            sTitle = sTitle.Replace("|", " ");
            sTitle = sTitle.Replace(":", " ");
            sTitle = sTitle.Replace("*", " ");
            sTitle = sTitle.Replace("?", " ");
            sTitle = sTitle.Replace("<", " ");
            sTitle = sTitle.Replace(">", " ");
            sTitle = sTitle.Replace("\"", " ");
            sTitle = sTitle.Replace("\n", " ");
            sTitle = sTitle.Replace("\t", " ");
            // Umlaut and sharp-s entities become two-letter ASCII spellings; for example,
            // "M&uuml;nchen" gives "Muenchen".
            sTitle = sTitle.Replace("&auml;", "ae");
            sTitle = sTitle.Replace("&Auml;", "Ae");
            sTitle = sTitle.Replace("&ouml;", "oe");
            sTitle = sTitle.Replace("&Ouml;", "Oe");
            sTitle = sTitle.Replace("&uuml;", "ue");
            sTitle = sTitle.Replace("&Uuml;", "Ue");
            sTitle = sTitle.Replace("&szlig;", "ss");
            // "&amp;" is replaced after the umlaut entities, so "&amp;auml;" becomes "&auml;" and
            // not "ae". Moving this line up would change such titles.
            sTitle = sTitle.Replace("&amp;", "&");
            // Both spellings of the apostrophe entity are decoded.
            sTitle = sTitle.Replace("&#039;", "'");
            sTitle = sTitle.Replace("&#39;", "'");

            DownloadData.FlashVideo video = new DownloadData.FlashVideo();
            video.FileName = sTitle;
            video.InputUrl = sCurInputUrl;

            // Without "best quality", the first entry (index 0) is downloaded.
            int iBestResolution = 0;
            int iBestResolutionIndex = 0;
            if (checkBoxBestQuality.IsChecked == true)
            {   
                //Select highest resolution
                for (int i = 0; i < vsites2ResultItem.Videos.Count; i++)
                {
                    Resolution2 reso = vsites2ResultItem.Videos[i].Resolution;
                    int tgtResolution = reso.X * reso.Y;
                    if (tgtResolution > iBestResolution)
                    {
                        iBestResolution = tgtResolution;
                        iBestResolutionIndex = i;
                    }
                }
            }
            try
            {
                // An empty Videos list throws here, and the video is silently not added.
                video.FileLink = vsites2ResultItem.Videos[iBestResolutionIndex].Url;
            }
            catch (System.Exception)
            {
                return;
            }

            try
            {
                // The cookie is kept per row and later passed to CookieAwareWebClient for http
                // downloads.
                video.Cookie = vsites2ResultItem.Videos[iBestResolutionIndex].Cookie;
            }
            catch
            {
            }
            // FileExt is appended directly to the file name in DownloadVideo.
            video.FileExt = vsites2ResultItem.Videos[iBestResolutionIndex].Extension;

            String sFileExt = video.FileExt.ToUpper();
            // The display format is upper case without dots: ".mp4" gives "MP4".
            video.FileFormat = sFileExt.Replace(".", "");
            video.PortalLogo = sCurInputPortal;

            // New rows start checked, so the next download run includes them.
            video.IsSelected = true;
            video.ProgressValue = 0;

            //Default status pending
            try
            {
                // If the language entry is missing, Status keeps the FlashVideo default.
                XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@TXT_STATUS_PENDING");
                video.Status = node.Value;
            }
            catch (System.Exception)
            {
            }

            //Add object to list
            ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource).Add(video);

            //Update IsCheckBoxChecked
            CheckListSelection();
        }

        /// <summary>
        /// Start the Download
        /// </summary>
        private void BtnStartDownload_Click(object sender, RoutedEventArgs e)
        {
            // Guards run in this order: no run already going, a non-empty list, at least one
            // checked row, an existing output folder. Any failing guard returns without changing
            // state.
            if (bDownloading) return;            

            if (this.listViewDownload.Items.Count <= 0) return;

            //Check if one or more videos are checked
            int numberVidsChecked = 0;
            // Counts with Items.Count but reads ItemsSource by index, so both must hold the same
            // number of rows.
            for (int i = 0; i < this.listViewDownload.Items.Count; i++)
            {
                if (((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[i].IsSelected)
                {
                    numberVidsChecked++;
                }
            }
            if (numberVidsChecked <= 0) return;

            //Do nothing if output path is invalid
            DirectoryInfo downloadDir = new DirectoryInfo(this.txtOutputPath.Text);
            // The folder is checked here but not created; a missing folder shows the invalid-path
            // dialog.
            if (!downloadDir.Exists)
            {
                wndMessage wndMsg = new wndMessage();
                try
                {
                    XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@TXT_INVALID_PATH");
                    wndMsg.SetText(node.Value);
                }
                catch
                {
                }
                wndMsg.ShowDialog();
                return;
            }

            // The list is disabled so rows cannot be removed while iDownloadIndex points into it.
            this.bDownloading = true;
            // Shared flag on the main window, cleared again on cancel and at the end of the run.
            mainWindow.g_bDownloadVideo = true;
            this.listViewDownload.IsEnabled = false;

            BtnStartDownload.Visibility = System.Windows.Visibility.Hidden;
            BtnCancelDownload.Visibility = System.Windows.Visibility.Visible;

            // Every run starts from the top. Rows finished in an earlier run were unchecked and
            // are skipped.
            this.iDownloadIndex = 0;
            DownloadVideo();
        }

        /// <summary>
        /// Cancel pressed
        /// </summary>
        private void BtnCancelDownload_Click(object sender, RoutedEventArgs e)
        {
            // Cancels whichever transfer objects exist; both may be non-null from earlier
            // downloads.
            try
            {
                if (rtmpLib != null)
                {
                    rtmpLib.CancelDownload();
                }
                if (VideoDownloadClient != null)
                {
                    VideoDownloadClient.CancelAsync();
                }
            }
            catch
            {
            }

            mainWindow.g_bDownloadVideo = false;
            // When the running transfer's completion callback fires, this flag makes it skip the
            // row update, and the following DownloadVideo call ends the run and clears the flag.
            bDownloadCanceled = true;
            // Moves the index past the end, so the loop in DownloadVideo cannot start another row.
            this.iDownloadIndex = this.listViewDownload.Items.Count;
        }

        /// <summary>
        /// Starts the next checked video from iDownloadIndex on. Its completion comes back through
        /// webLoad_FileCompletedCallback, which moves the index on and calls this again. Past the
        /// last item, or after a cancel, the run ends and the list is given back.
        /// </summary>
        private void DownloadVideo()
        {
            // This is the same collection the callbacks index with iDownloadIndex.
            ObservableCollection<DownloadData.FlashVideo> videoList = (ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource;

            // The index is a field, not a local, so each call continues where the previous
            // transfer left off.
            for (; this.iDownloadIndex < videoList.Count && !bDownloadCanceled; this.iDownloadIndex++)
            {
                DownloadData.FlashVideo video = videoList[this.iDownloadIndex];

                //Skip unchecked videos
                if (!video.IsSelected) continue;

                // Marks the row while its transfer runs. The completion callback clears it, or the
                // line below does if the link could not be started.
                video.IsDownloading = true;
                // The title was made file-name safe when the video was added.
                sCurDownloadPath = this.txtOutputPath.Text + video.FileName + video.FileExt;

                try
                {
                    // rtmp links go to the rtmp loader, and http, https and file links go to the
                    // web client. Other schemes fall through and the row is skipped.
                    if (video.FileLink.StartsWith("rtmp"))
                    {
                        //Stream is saved by the rtmp loader, which has no progress
                        rtmpLib = new RtmpCom();
                        // Uses the same completion handler as the web client, so both paths
                        // advance the run the same way.
                        rtmpLib.DownloadCompleted += new AsyncCompletedEventHandler(webLoad_FileCompletedCallback);
                        rtmpLib.DownloadAsync(video.FileLink, sCurDownloadPath);
                        // Returning inside the loop skips its iDownloadIndex++, so the index keeps
                        // pointing at the row in flight until the completion callback moves it.
                        return;
                    }
                    if (video.FileLink.StartsWith("http") || video.FileLink.StartsWith("file"))
                    {
                        // "http" covers "https" as well. The item's cookie goes with the request.
                        VideoDownloadClient = new CookieAwareWebClient(video.Cookie);
                        // Progress updates come only from the web client; rtmp rows keep progress
                        // 0 until completion.
                        VideoDownloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webLoad_ProgressCallback);
                        VideoDownloadClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webLoad_FileCompletedCallback);
                        // A malformed link throws in the Uri constructor and is caught below,
                        // which skips the row.
                        VideoDownloadClient.DownloadFileAsync(new Uri(video.FileLink), sCurDownloadPath);
                        return;
                    }
                }
                catch
                {
                }

                // Other links, or a download that would not start, leave the video checked and
                // the next one is tried.
                video.IsDownloading = false;
            }

            //End of the run (all done or canceled)
            this.bDownloading = false;
            // Cleared here so the next Start click is not treated as canceled.
            this.bDownloadCanceled = false;
            mainWindow.g_bDownloadVideo = false;
            // Re-enabled only at the end of the run, matching the disable in
            // BtnStartDownload_Click.
            this.listViewDownload.IsEnabled = true;

            BtnStartDownload.Visibility = System.Windows.Visibility.Visible;
            BtnCancelDownload.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Video download progress
        /// </summary>
        private void webLoad_ProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Ignores updates after Cancel, when iDownloadIndex has already been moved past the
            // end and would be out of range.
            if (!bDownloadCanceled)
            {
                // iDownloadIndex still points at the row in flight, since DownloadVideo returned
                // before advancing it.
                DownloadData.FlashVideo video = ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[this.iDownloadIndex];

                video.ProgressValue = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Video download finished
        /// </summary>
        void webLoad_FileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {            
            //Go to next file
            if (!bDownloadCanceled)
            {
                // Skipped after Cancel, because iDownloadIndex then equals the item count and
                // would index past the end.
                DownloadData.FlashVideo video = ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[this.iDownloadIndex];
                try
                {
                    // A failed download shows the failure instead.
                    XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(e.Error == null ? @"/MyTube/Messages/@TXT_STATUS_DONE" : @"/MyTube/Download/@TXT_INFO_FAILED");
                    video.Status = node.Value;
                }
                catch
                { }
                // Success shows 100 percent, and failure resets progress to 0.
                video.ProgressValue = (e.Error == null) ? 100 : 0;

                // Clearing the check means a later Download click no longer counts this item as
                // checked. A failed download stays checked.
                video.IsSelected = (e.Error != null);
                // The row is no longer marked as downloading, whether the download succeeded or
                // failed.
                video.IsDownloading = false;

                //Add file to queue etc, not a failed download
                if (e.Error == null && checkBoxAddConvert.IsChecked == true)
                {
                    // Only successful files are passed on, to the convert list and to the
                    // playlist, each only if its option is checked. The path is the one set when
                    // the transfer started.
                    mainWindow.ctrlConvertList.AddFromDownload(sCurDownloadPath);
                }
                if (e.Error == null && checkBoxAddPlaylist.IsChecked == true)
                {
                    mainWindow.ctrlPlayList.AddFromDownload(sCurDownloadPath);
                }
            }

            // Advances past the finished row. After Cancel the index is already past the end, so
            // this only ends the run in DownloadVideo.
            this.iDownloadIndex++;
            DownloadVideo();
        }

        /// <summary>
        /// Unenable menus when not appropriate
        /// </summary>
        private void listViewDownload_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Open, Delete and Delete all need a selected row to be enabled, although Delete all
            // then acts on the whole list.
            if (this.listViewDownload.SelectedItems.Count == 0)
            {
                this.menuOpenBrowser.IsEnabled = false;
                this.menuDelete.IsEnabled = false;
                this.menuDeleteAll.IsEnabled = false;
                return;
            }
            this.menuOpenBrowser.IsEnabled = true;
            this.menuDelete.IsEnabled = true;
            this.menuDeleteAll.IsEnabled = true;
        }

        private void listViewDownload_KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts call the menu handlers directly with null arguments, which those handlers
            // do not use, so the shortcuts work whether or not the menu items are enabled.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.O)
            {
                menuOpenBrowser_Click(null, null);
            }
            if (e.Key == Key.Delete)
            {
                menuDelete_Click(null, null);
            }

            // Ctrl+Delete also matches the plain Delete test above, so the selected rows are
            // removed first and then the rest of the list is cleared.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Delete)
            {
                menuDeleteAll_Click(null, null);
            }
        }


        /// <summary>
        /// Opens the page URL of the first selected row, not its stream link; any failure to start
        /// is ignored.
        /// </summary>
        private void menuOpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            if (this.listViewDownload.SelectedItems.Count <= 0) return;

            try
            {
                DownloadData.FlashVideo video = (DownloadData.FlashVideo)this.listViewDownload.SelectedItem;
                string sUrl = video.InputUrl;

                // Starting a process whose file name is the page URL lets the system open it with
                // the associated program.
                Process psInfo = new Process();
                psInfo.StartInfo.FileName = sUrl;
                psInfo.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes every selected row, then recomputes the header checkbox.
        /// </summary>
        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.listViewDownload.SelectedItems.Count <= 0) return;

            //Cannot delete ObservableCollection<T> while foreach
            ArrayList removeablesList = new ArrayList();
            // SelectedItems changes as rows are removed, so the rows are first copied to a
            // separate list.
            foreach (DownloadData.FlashVideo curVideo in this.listViewDownload.SelectedItems)
            {
                removeablesList.Add(curVideo);
            }
            for (int i = 0; i < removeablesList.Count; i++)
            {
                ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource).Remove((DownloadData.FlashVideo)removeablesList[i]);
                //Refresh playlist list
                ICollectionView iv = CollectionViewSource.GetDefaultView(this.listViewDownload.ItemsSource);
                // Refreshes the default view after each removal.
                iv.Refresh();
            }

            //UPdate IsCheckBoxChecked
            CheckListSelection();
        }

        /// <summary>
        /// Clears the whole collection regardless of selection; CheckListSelection then sets the
        /// header checkbox to false.
        /// </summary>
        private void menuDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource).Clear();

            //UPdate IsCheckBoxChecked
            CheckListSelection();
        }

        /// <summary>
        /// Each row checkbox toggles its IsSelected, and the header box is recomputed from all
        /// rows.
        /// </summary>
        private void itemCheckbox_Click(object sender, RoutedEventArgs e)
        {
            //Event for item check box clicked
            // Updates isCheck checkbox

            CheckListSelection();
        }

        /// <summary>
        /// Handles a click on the header checkbox, acting on the value IsCheckBoxChecked holds when
        /// the handler runs. True checks every row, false clears every row, and null (some checked)
        /// is turned into false and clears every row.
        /// </summary>
        private void listSelector_Click(object sender, RoutedEventArgs e)
        {
            // Check all or clear all

            if (this.listViewDownload.Items.Count <= 0)
            {
                // An empty list always shows the header box unchecked.
                this.IsCheckBoxChecked = false;
                return;
            }

            int max;

            if (this.IsCheckBoxChecked == true)
            {
                max = this.listViewDownload.Items.Count;
                for (int i = 0; i < max; i++)
                {
                    ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[i].IsSelected = true;
                }
            }
            else if (this.IsCheckBoxChecked == false)
            {
                max = this.listViewDownload.Items.Count;
                for (int i = 0; i < max; i++)
                {
                    ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[i].IsSelected = false;
                }
            }
            else
            {
                //Current toogle state was partially
                this.IsCheckBoxChecked = false;
                max = this.listViewDownload.Items.Count;
                for (int i = 0; i < max; i++)
                {
                    ((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[i].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// See if all/some/none are checked and update checkbox
        /// </summary>
        private void CheckListSelection()
        {
            // Counts the checked rows and sets IsCheckBoxChecked to false for none, true for all,
            // or null for some. Example: 2 of 5 checked leaves null, shown as the indeterminate
            // state.
            int totalCount = this.listViewDownload.Items.Count;
            int selectedCount = 0;

            for (int i = 0; i < totalCount; i++)
            {
                if (((ObservableCollection<DownloadData.FlashVideo>)this.listViewDownload.ItemsSource)[i].IsSelected)
                {
                    selectedCount++;
                }
            }

            // Null is the default result, and the two checks below replace it for the none and all
            // cases. With an empty list both counts are 0, so the first check gives false.
            this.IsCheckBoxChecked = null;

            if (selectedCount == 0)
            {
                this.IsCheckBoxChecked = false;
                return;
            }
            if (selectedCount == totalCount)
            {
                this.IsCheckBoxChecked = true;
                return;
            }
        }

        /// <summary>
        /// Wraps the dependency property so the header checkbox in XAML can bind to it.
        /// </summary>
        public bool? IsCheckBoxChecked
        {
            get { return (bool?)GetValue(IsCheckBoxCheckedProperty); }
            set { SetValue(IsCheckBoxCheckedProperty, value); }
        }
        #endregion

        #region Outputpath

        /// <summary>
        /// Opens a folder picker at the current output folder if that exists; cancelling leaves the
        /// path as it was. The chosen path always gets a trailing backslash, so DownloadVideo can
        /// append file names directly.
        /// </summary>
        private void btnOutputPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();            

            DirectoryInfo curFolder;
            try
            {
                // An invalid path string makes DirectoryInfo throw, and the catch then opens the
                // dialog at its default folder.
                curFolder = new DirectoryInfo(this.txtOutputPath.Text);
                if (curFolder.Exists)
                {
                    folderDlg.SelectedPath = this.txtOutputPath.Text;                    
                }
            }
            catch
            {
            }

            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK) return;

            String sOutPath = folderDlg.SelectedPath;
            // Uses the same last-character test as InitControl: "D:\Videos" becomes "D:\Videos\",
            // while a drive root "D:\" already ends with a backslash and is kept.
            String sLastChar = sOutPath.Remove(0, sOutPath.Length - 1);
            if (sLastChar != "\\")
            {
                sOutPath += "\\";    //Personal folder does not use \
            }

            this.txtOutputPath.Text = sOutPath;
            
        }
        #endregion

        #region UserControl

        /// <summary>
        /// Gives the Name column whatever width the other four columns leave. Example: a 900-pixel
        /// list with the other columns at 30, 90, 120 and 150 gives Name 510 pixels.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double fullWidth = this.listViewDownload.ActualWidth;
            lvHeaderName.Width = fullWidth - lvHeaderCheck.ActualWidth - lvHeaderPortal.ActualWidth - lvHeaderStatus.ActualWidth - lvHeaderProgress.ActualWidth;
        }
        #endregion
    }
}
