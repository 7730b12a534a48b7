/*
 * Provides a control with two playlists. The web list holds entries resolved in the background
 * from page URLs and plays them in an embedded browser frame. The local list holds video files
 * played by a native player that draws into a hosted WinForms picture box. ParseUrl queues each
 * URL with a logo path on the UI thread, DoWork resolves one URL per run and leaves its outcome in
 * shared fields, and RunWorkerCompleted reads those fields to add an entry, show a message and
 * restart the worker while URLs are waiting. Web lists round-trip through .mtpl XML files. Player
 * calls sit in catches that swallow every exception, so a player that failed to load raises no
 * error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

using HDX4MediaPlayer2;
using HDX4MediaConverter2;
using HDX4VideoSites.VideoSites2;
using Microsoft.Win32;

namespace MyTube6
{
    public partial class ucPlayList : UserControl
    {

        /// <summary>
        /// Taken from Application.Current.MainWindow in the constructor; the as-cast gives null
        /// when that window is not a MainWindow. The menu, message and full-screen code need it to
        /// be non-null.
        /// </summary>
        private MainWindow mainWindow;

        /// <summary>
        /// Serves twice: as the WinForms dialog filter, made of two description|pattern pairs, and
        /// in listLocalPlayer_Drop as the text that a dropped file's lowercase extension must occur
        /// in.
        /// </summary>
        private string stdFileFilter = "*.mp4, *.flv|*.mp4;*.flv|*.*|*.*";

        // Url Parser Worker
        private VideoSites2Core vsites2CoreDownload;
        /// <summary>
        /// Last resolved video item. DoWork writes it on the worker thread, and RunWorkerCompleted
        /// and AddVideoToWebPlayer read it on the UI thread after the run has ended.
        /// </summary>
        private VideoItem2 vsites2ResultItem;
        /// <summary>
        /// Page URL of the current lookup, copied into the new web entry's InputUrl so the entry
        /// can be sent to the download list later.
        /// </summary>
        private string sCurInputUrl;
        private string sCurInputPortal;
        /// <summary>
        /// URL of the first video of the resolved item. DoWork classifies the result by its scheme
        /// prefix and length, while AddVideoToWebPlayer picks its own link by resolution.
        /// </summary>
        private string vsites2ResultUrl;
        /// <summary>
        /// In the shown code the worker sets only LinkFound, RtmpStream and OtherError;
        /// RunWorkerCompleted groups the other values into the added, failed or silent cases.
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
        };
        /// <summary>
        /// Reset to LinkFound at the start of each DoWork run, so a value left from an earlier URL
        /// never decides the next message.
        /// </summary>
        private MyTubeQueryResult queryResult;

        /// <summary>
        /// Handles one lookup at a time. The IsBusy test in ParseUrl and the Count test in
        /// RunWorkerCompleted together keep exactly one run going while URLs are waiting.
        /// </summary>
        private BackgroundWorker WorkerUrlParser;

        /// <summary>
        /// Written by ParseUrl on the UI thread and copied into the queue entry, so a later
        /// ParseUrl call cannot change the logo of a URL that is already queued.
        /// </summary>
        private string sCurPortal;

        /// <summary>
        /// Filled on the UI thread in ParseUrl, a URL with its portal logo, and emptied one URL
        /// per DoWork run.
        /// </summary>
        private Queue linkQueue;

        // Player
        private HDX4MediaPlayer2Impl oPlayer;
        /// <summary>
        /// True from a left press on the position slider until its release, when the new position
        /// is sent to the player.
        /// </summary>
        private bool bPositionChanged;

        private System.Windows.Forms.Integration.WindowsFormsHost host;
        private System.Windows.Forms.PictureBox picBox;
        /// <summary>
        /// Native window handle of the picture box. The player and the double-click monitor both
        /// take it, the player as a 32-bit int.
        /// </summary>
        private IntPtr picBoxHwnd;

        /// <summary>
        /// Folder of the last file picked in the add dialog, reused as the dialog's start folder.
        /// It is null until the first pick, so the dialog first opens at its own default.
        /// </summary>
        private string sLastFilesDir;
        private string sLastPlaylistPath;

        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
        private interface IClassFactory2
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstance([In, MarshalAs(UnmanagedType.Interface)] object unused, [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid);
            void LockServer(int fLock);
            IntPtr GetLicInfo();
            [return: MarshalAs(UnmanagedType.BStr)]
            string RequestLicKey([In, MarshalAs(UnmanagedType.U4)] int reserved);
            [return: MarshalAs(UnmanagedType.Interface)]
            object CreateInstanceLic
            (
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkOuter,
                [In, MarshalAs(UnmanagedType.Interface)] object pUnkReserved,
                [In, MarshalAs(UnmanagedType.LPStruct)] Guid iid,
                [In, MarshalAs(UnmanagedType.BStr)] string bstrKey
            );
        }
        [Flags]
        private enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1,
            CLSCTX_INPROC_HANDLER = 0x2,
            CLSCTX_LOCAL_SERVER = 0x4,
            CLSCTX_INPROC_SERVER16 = 0x8,
            CLSCTX_REMOTE_SERVER = 0x10,
            CLSCTX_INPROC_HANDLER16 = 0x20,
            CLSCTX_RESERVED1 = 0x40,
            CLSCTX_RESERVED2 = 0x80,
            CLSCTX_RESERVED3 = 0x100,
            CLSCTX_RESERVED4 = 0x200,
            CLSCTX_NO_CODE_DOWNLOAD = 0x400,
            CLSCTX_RESERVED5 = 0x800,
            CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
            CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
            CLSCTX_NO_FAILURE_LOG = 0x4000,
            CLSCTX_DISABLE_AAA = 0x8000,
            CLSCTX_ENABLE_AAA = 0x10000,
            CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
            CLSCTX_INPROC = 0x00000003,
            CLSCTX_SERVER = 0x00000015,
            CLSCTX_ALL = 0x00000017,
        }

        // full screen
        private WindowMonitor.DeviceVolumeMonitor fFullscreen;
        [DllImport("ole32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoGetClassObject(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            CLSCTX dwClsContext,
            IntPtr pServerInfo,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);

        // Player state
        private bool IsFullScreen;
        /// <summary>
        /// Set by the pause button and cleared when playback resumes. While it is true, Play
        /// resumes the open file instead of opening the selection; Stop does not clear it.
        /// </summary>
        private bool IsPause;


        /// <summary>
        /// Only localizes the four column headers from MyTube.xml beside the executable. One try
        /// covers every lookup, so a missing file or the first missing attribute leaves that header
        /// and all later ones at their XAML values. The local name column reuses the web name key.
        /// </summary>
        public ucPlayList()
        {
            InitializeComponent();

            this.mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

            // XML-Datei einlesen
            try
            {
                string sAppRootPath = System.AppDomain.CurrentDomain.BaseDirectory;
                sAppRootPath += "MyTube.xml";
                XmlDocument xmlConfig = new XmlDocument();
                xmlConfig.Load(sAppRootPath);
                XmlElement root = xmlConfig.DocumentElement;
                // The XPath starts with a slash, so it is absolute and root only serves as the
                // context node.
                XmlNode xNode = root.SelectSingleNode("/MyTube/Playlist/@LIST_HEADER_PORTAL");
                lvHeaderWebPortal.Header = xNode.Value;
                xNode = root.SelectSingleNode("/MyTube/V6/@TXT_LIST_NAME");
                lvHeaderWebName.Header = xNode.Value;
                xNode = root.SelectSingleNode("/MyTube/V4/@LIST_FORMAT");
                lvHeaderLocFormat.Header = xNode.Value;
                xNode = root.SelectSingleNode("/MyTube/V6/@TXT_LIST_NAME");
                lvHeaderLocName.Header = xNode.Value;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Must run before ParseUrl and before the local player is used: the parser core, the
        /// worker, the queue and the player are created here.
        /// </summary>
        public void InitControl()
        {
            // Url Parser Worker
            vsites2CoreDownload = new VideoSites2Core(false);
            // Init runs here on the UI thread, before any worker run can call the core.
            vsites2CoreDownload.Init();

            WorkerUrlParser = new BackgroundWorker();
            WorkerUrlParser.DoWork += new DoWorkEventHandler(WorkerUrlParser_DoWork);
            WorkerUrlParser.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerUrlParser_RunWorkerCompleted);

            // Queue.Synchronized adds a lock around the queue because ParseUrl enqueues on the UI
            // thread while DoWork dequeues on the worker thread.
            linkQueue = Queue.Synchronized(new Queue());

            // Player: draws into a WinForms PictureBox hosted in borderLocalPlayer
            host = new System.Windows.Forms.Integration.WindowsFormsHost();
            picBox = new System.Windows.Forms.PictureBox();
            host.Child = picBox;
            borderLocalPlayer.Child = host;
            // Reading Handle makes the WinForms control create its native window now, so the
            // player and the monitor below get a valid handle.
            picBoxHwnd = picBox.Handle;

            try
            {
                // When the native player cannot be created, the exception is swallowed and oPlayer
                // stays null. ResizePlayerWindow and wndMouseDoubleClick test for that, and the
                // other player calls end in their own catches.
                oPlayer = new HDX4MediaPlayer2Impl(picBoxHwnd.ToInt32());
            }
            catch (Exception)
            {
            }

            // full screen: a double click on the picture toggles it
            fFullscreen = new WindowMonitor.DeviceVolumeMonitor(picBoxHwnd);
            // Double clicks on the picture box window reach wndMouseDoubleClick, which toggles the
            // same full-screen state as the full-screen button.
            fFullscreen.MouseDoubleClick += new WindowMonitor.MouseDoubleClickHandler(wndMouseDoubleClick);
        }

        public void CloseControl()
        {

        }

        /// <summary>
        /// Switches to web mode: the web list and frame are shown, the local list and player are
        /// hidden, the local transport controls are disabled and the position slider is hidden. The
        /// local player is stopped, and the catch also absorbs a null oPlayer.
        /// </summary>
        private void BtnWebPlayer_Click(object sender, RoutedEventArgs e)
        {
            BtnWebPlayer.IsChecked = true;
            BtnLocalPlayer.IsChecked = false;
            listWebPlayer.Visibility = Visibility.Visible;
            listLocalPlayer.Visibility = Visibility.Hidden;
            borderLocalPlayer.Visibility = Visibility.Hidden;
            borderWebPlayer.Visibility = Visibility.Visible;
            gridControls.IsEnabled = false;
            playerPosSlider.Visibility = System.Windows.Visibility.Hidden;
            rectBtnOverlay.Visibility = System.Windows.Visibility.Visible;
            stackBtnWeb.Visibility = System.Windows.Visibility.Visible;
            stackBtnLoc.Visibility = System.Windows.Visibility.Hidden;
            // Player anhalten falls laeuft
            try
            {
                oPlayer.Stop();
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Mirror of BtnWebPlayer_Click for local mode. Setting the frame's Source to null unloads
        /// the page, which stops any web playback.
        /// </summary>
        private void BtnLocalPlayer_Click(object sender, RoutedEventArgs e)
        {
            BtnWebPlayer.IsChecked = false;
            BtnLocalPlayer.IsChecked = true;
            listLocalPlayer.Visibility = Visibility.Visible;
            listWebPlayer.Visibility = Visibility.Hidden;
            borderLocalPlayer.Visibility = Visibility.Visible;
            borderWebPlayer.Visibility = Visibility.Hidden;
            gridControls.IsEnabled = true;
            playerPosSlider.Visibility = System.Windows.Visibility.Visible;
            rectBtnOverlay.Visibility = System.Windows.Visibility.Hidden;
            stackBtnWeb.Visibility = System.Windows.Visibility.Hidden;
            stackBtnLoc.Visibility = System.Windows.Visibility.Visible;
            // Web-Player anhalten, falls er laeuft
            try
            {
                frameWebPlayer.Source = null;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Lets the user pick several files and appends one entry per file in the dialog's order.
        /// It then selects the first row of the whole list, not the first file that was added.
        /// </summary>
        private void BtnAddFile_Click(object sender, RoutedEventArgs e)
        {
            // mehrere Videodateien hinzufuegen

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();

            openFileDialog.Multiselect = true;

            if (sLastFilesDir != null)
                openFileDialog.InitialDirectory = sLastFilesDir;

            openFileDialog.Filter = stdFileFilter;

            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // Wird der entsprechende Ordner im LocalPlayer gespeichert
            sLastFilesDir = new System.IO.DirectoryInfo(openFileDialog.FileName).Parent.FullName;

            for (int i = 0; i < openFileDialog.FileNames.Length; i++)
            {
                string sPath = openFileDialog.FileNames[i];

                VideoFileListData.VideoFileListItem newFile = addVideoFile(sPath);

                (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newFile);
            }

            // Ersten Eintrag selektieren
            listLocalPlayer.SelectedIndex = 0;
        }

        /// <summary>
        /// Removes the selected local entries the same way menuLocDelete_Click does.
        /// </summary>
        private void BtnDelFile_Click(object sender, RoutedEventArgs e)
        {
            if (listLocalPlayer.SelectedItems.Count > 0)
            {
                // The selection is copied first because removing items from the collection changes
                // SelectedItems, and changing a collection while a foreach walks it throws.
                ArrayList removeList = new ArrayList();

                foreach (VideoFileListData.VideoFileListItem item in listLocalPlayer.SelectedItems)
                {
                    removeList.Add(item);
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Remove(
                        (VideoFileListData.VideoFileListItem)removeList[i]);

                    ICollectionView view = CollectionViewSource.GetDefaultView(listLocalPlayer.ItemsSource);
                    view.Refresh();

                }

            }
        }

        /// <summary>
        /// Builds an entry from the path text alone, without touching the disk. FileName is the
        /// part after the last backslash with its last extension removed, FileFormat is the text
        /// after the last dot in upper case, and FileLink is the path as given. Example:
        /// C:\v\clip.a.mp4 gives "clip.a" and "MP4".
        /// </summary>
        internal VideoFileListData.VideoFileListItem addVideoFile(string sInputFile)
        {
            VideoFileListData.VideoFileListItem videoFile = new VideoFileListData.VideoFileListItem();

            // Dateiname-String 
            string sTitle = sInputFile.Remove(0, sInputFile.LastIndexOf("\\") + 1);
            int iExtPos = sTitle.LastIndexOf(".");
            if (iExtPos >= 0)
                sTitle = sTitle.Remove(iExtPos);
            videoFile.FileName = sTitle;

            // With no dot in the path, LastIndexOf gives -1 and Remove(0, 0) removes nothing, so
            // the whole path becomes the format.
            string sFormat = sInputFile.Remove(0, sInputFile.LastIndexOf(".") + 1);
            videoFile.FileFormat = sFormat.ToUpper();

            // Dateipfad
            videoFile.FileLink = sInputFile;

            return videoFile;
        }

        /// <summary>
        /// Appends one file to the local list without changing the selection, for callers outside
        /// this control.
        /// </summary>
        public void AddFromDownload(string sInputFile)
        {
            VideoFileListData.VideoFileListItem newFile = addVideoFile(sInputFile);

            (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newFile);
        }

        /// <summary>
        /// Handles only file drops. Each dropped path is filtered by its extension and added in
        /// drop order; the selection does not change.
        /// </summary>
        private void listLocalPlayer_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);

                foreach (string sInputFile in files)
                {
                    // Alle notwendigen Filterbedingungen abfragen
                    string sFormat = sInputFile;
                    int i = sFormat.LastIndexOf(".");
                    sFormat = sFormat.Remove(0, i + 1);
                    // The test is a substring search in stdFileFilter, so "mp4" and "flv" pass
                    // while, for example, "avi" is skipped. A name with no dot is tested as its
                    // whole lowercase path.
                    if (!stdFileFilter.Contains(sFormat.ToLower()))
                        continue;

                    VideoFileListData.VideoFileListItem newFile = addVideoFile(sInputFile);

                    (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Add(newFile);
                }
            }
        }

        /// <summary>
        /// While Alt is held, WPF reports the key as Key.System and puts the real key in SystemKey,
        /// so Alt+C is tested through that property.
        /// </summary>
        private void listLocalPlayer_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt + C
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.C)
            {
                menuLocAddConvert_Click(null, null);
            }
            if (e.Key == Key.Delete)
            {
                menuLocDelete_Click(null, null);
            }
            // Ctrl+Delete also meets the plain Delete test above, so the selection is removed
            // first and then the whole list is cleared.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Delete)
            {
                menuLocDeleteAll_Click(null, null);
            }

        }

        /// <summary>
        /// Sends only the first selected file, SelectedItem, to the convert list and then shows a
        /// modal message. If the text lookup fails, the dialog is still shown, just without that
        /// text.
        /// </summary>
        private void menuLocAddConvert_Click(object sender, RoutedEventArgs e)
        {
            if (listLocalPlayer.SelectedItems.Count <= 0)
                return;

            // Selektierten Item durchlaufen
            VideoFileListData.VideoFileListItem selectedItem = (VideoFileListData.VideoFileListItem)listLocalPlayer.SelectedItem;
            mainWindow.ctrlConvertList.AddFromDownload(selectedItem.FileLink);

            // Statusmeldung
            wndMessage msgbox = new wndMessage();
            try
            {
                XmlNode xNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/V6/@MSG_CONVERT_ADDED");
                msgbox.SetText(xNode.Value);
            }
            catch
            {

            }
            msgbox.ShowDialog();
        }

        private void menuLocDelete_Click(object sender, RoutedEventArgs e)
        {
            if (listLocalPlayer.SelectedItems.Count > 0)
            {
                ArrayList removeList = new ArrayList();

                foreach (VideoFileListData.VideoFileListItem item in listLocalPlayer.SelectedItems)
                {
                    removeList.Add(item);
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Remove(
                        (VideoFileListData.VideoFileListItem)removeList[i]);

                    ICollectionView view = CollectionViewSource.GetDefaultView(listLocalPlayer.ItemsSource);
                    view.Refresh();

                }

            }
        }

        /// <summary>
        /// Empties the whole bound collection, whatever is selected.
        /// </summary>
        private void menuLocDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            (listLocalPlayer.ItemsSource as ObservableCollection<VideoFileListData.VideoFileListItem>).Clear();
        }

        /// <summary>
        /// All three entries, Delete all included, are enabled only while at least one row is
        /// selected.
        /// </summary>
        private void listLocalPlayer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (listLocalPlayer.SelectedItems.Count == 0)
            {
                menuLocAddConvert.IsEnabled = false;
                menuLocDelete.IsEnabled = false;
                menuLocDeleteAll.IsEnabled = false;
            }
            else
            {
                menuLocAddConvert.IsEnabled = true;
                menuLocDelete.IsEnabled = true;
                menuLocDeleteAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes every web entry to an .mtpl XML file: a MyTubePlaylist root with one ListItem per
        /// entry, carrying Title, InputUrl, FlvLink, Portal and Duration attributes.
        /// BtnLoadList_Click reads back the same names. Cookie, extension and format are not
        /// written, so loaded entries lack them.
        /// </summary>
        private void BtnSaveList_Click(object sender, RoutedEventArgs e)
        {

            // Playlist muss mehr als 0 Eintraege haben
            int iCount = listWebPlayer.Items.Count;
            if (iCount == 0)
                return;

            // Save-Dialog zum Speichern in der Playlist
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            // DefaultExt adds .mtpl when the user types a name without an extension.
            dlg.DefaultExt = "mtpl";
            dlg.Filter = "(*.mtpl)|*.mtpl";

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            string sFile = dlg.FileName;
            // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding attribute
            // out of the XML declaration.
            XmlTextWriter filewriter = new XmlTextWriter(sFile, null);

            filewriter.WriteStartDocument();
            filewriter.WriteStartElement("MyTubePlaylist");

            for (int i = 0; i < listWebPlayer.Items.Count; i++)
            {
                DownloadData.FlashVideo item = (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>)[i];

                filewriter.WriteStartElement("ListItem");
                filewriter.WriteStartAttribute("Title");
                filewriter.WriteValue(item.FileName);
                filewriter.WriteEndAttribute();
                filewriter.WriteStartAttribute("InputUrl");
                filewriter.WriteValue(item.InputUrl);
                filewriter.WriteEndAttribute();
                filewriter.WriteStartAttribute("FlvLink");
                filewriter.WriteValue(item.FileLink);
                filewriter.WriteEndAttribute();
                filewriter.WriteStartAttribute("Portal");
                filewriter.WriteValue(item.PortalLogo);
                filewriter.WriteEndAttribute();
                filewriter.WriteStartAttribute("Duration");
                filewriter.WriteValue(item.DetailDuration);
                filewriter.WriteEndAttribute();
                filewriter.WriteEndElement();
            }

            filewriter.WriteEndElement();
            filewriter.WriteEndDocument();

            filewriter.Close();
        }

        /// <summary>
        /// Replaces the web list with the entries of a chosen .mtpl file. The list is cleared and
        /// the frame reset before the file is read, so a file that fails partway leaves the entries
        /// read before the error.
        /// </summary>
        private void BtnLoadList_Click(object sender, RoutedEventArgs e)
        {

            // Open-Dialog zum Laden einer Playlist
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

            dlg.Multiselect = false;
            dlg.Filter = "(*.mtpl)|*.mtpl"; ;

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // Eintraege leeren
            try
            {
                (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Clear();
            }
            catch
            {

            }
            string sPlayerBaseUrl = "http://player.videoplayer.example/fp.php?width=520&height=320&autoplay=true&controls=true&logo=false&playlist=false&url=";
            try
            {
                // Points the frame at the player page with an empty url parameter, which replaces
                // any page that was playing.
                frameWebPlayer.Source = new Uri(sPlayerBaseUrl);
            }
            catch
            {
                ;
            }

            XmlTextReader reader = null;
            try
            {
                // Mtpl-Datei einlesen
                FileInfo fi = new FileInfo(dlg.FileName);
                if (fi.Exists)
                {
                    reader = new XmlTextReader(dlg.FileName);
                    // With no resolver, external references in the file are not fetched.
                    reader.XmlResolver = null;
                    string sTitle = "";
                    string sInputUrl = "";
                    string sFile = "";
                    string sPortal = "";
                    string sDuration = "";

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Only ListItem elements become entries; the root and any other
                            // elements are passed over.
                            if (reader.Name != "ListItem")
                                continue;

                            // X = Y
                            reader.MoveToAttribute("Title");
                            // MoveToAttribute places the reader on the attribute, so
                            // ReadContentAsString returns that attribute's value.
                            sTitle = reader.ReadContentAsString();

                            reader.MoveToAttribute("InputUrl");
                            sInputUrl = reader.ReadContentAsString();

                            reader.MoveToAttribute("FlvLink");
                            sFile = reader.ReadContentAsString();

                            reader.MoveToAttribute("Portal");
                            sPortal = reader.ReadContentAsString();

                            reader.MoveToAttribute("Duration");
                            sDuration = reader.ReadContentAsString();

                            DownloadData.FlashVideo videoItem = new DownloadData.FlashVideo();
                            videoItem.FileName = sTitle;
                            videoItem.InputUrl = sInputUrl;
                            videoItem.FileLink = sFile;
                            videoItem.PortalLogo = sPortal;
                            videoItem.DetailDuration = sDuration;
                            // Loaded entries start selected, like the entries that
                            // AddVideoToWebPlayer adds.
                            videoItem.IsSelected = true;
                            (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Add(videoItem);

                        }
                    }
                    reader.Close();

                }
            }
            catch
            {
                // The file is released after a read error too.
                if (reader != null)
                    reader.Close();
            }

        }

        private void OpenPlaylist(string path)
        {

        }

        // Menu Web-player
        private void listWebPlayer_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt + D
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.D)
            {
                // Alt+D sends the selected entry to the download list. The Delete keys work as in
                // listLocalPlayer_KeyDown: Ctrl+Delete first removes the selection and then clears
                // the list.
                menuWebAddDownload_Click(null, null);
            }
            if (e.Key == Key.Delete)
            {
                menuWebDelete_Click(null, null);
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Delete)
            {
                menuWebDeleteAll_Click(null, null);
            }

        }

        /// <summary>
        /// Passes the page URL the entry came from, not its resolved FileLink, to the download
        /// list's ParseUrl, and then shows a modal message.
        /// </summary>
        private void menuWebAddDownload_Click(object sender, RoutedEventArgs e)
        {
            if (listWebPlayer.SelectedItems.Count <= 0)
                return;

            // Selektierten Item durchlaufen
            DownloadData.FlashVideo selectedItem = (DownloadData.FlashVideo)listWebPlayer.SelectedItem;

            mainWindow.ctrlDownloadList.ParseUrl(selectedItem.InputUrl);

            // Statusmeldung
            wndMessage msgbox = new wndMessage();
            try
            {
                XmlNode xNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_URL_ADDED");
                msgbox.SetText(xNode.Value);
            }
            catch
            {

            }
            msgbox.ShowDialog();
        }

        /// <summary>
        /// Uses the same copy-then-remove steps as menuLocDelete_Click, on the web list.
        /// </summary>
        private void menuWebDelete_Click(object sender, RoutedEventArgs e)
        {
            if (listWebPlayer.SelectedItems.Count > 0)
            {
                ArrayList removeList = new ArrayList();

                foreach (DownloadData.FlashVideo item in listWebPlayer.SelectedItems)
                {
                    removeList.Add(item);
                }

                for (int i = 0; i < removeList.Count; i++)
                {
                    (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Remove(
                        (DownloadData.FlashVideo)removeList[i]);

                    ICollectionView view = CollectionViewSource.GetDefaultView(listWebPlayer.ItemsSource);
                    view.Refresh();

                }

            }
        }

        private void menuWebDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Clear();
        }

        /// <summary>
        /// Uses the same enabling rule as the local menu: every entry is enabled only while
        /// something is selected.
        /// </summary>
        private void listWebPlayer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (listWebPlayer.SelectedItems.Count == 0)
            {
                menuWebAddDownload.IsEnabled = false;
                menuWebDelete.IsEnabled = false;
                menuWebDeleteAll.IsEnabled = false;
            }
            else
            {
                menuWebAddDownload.IsEnabled = true;
                menuWebDelete.IsEnabled = true;
                menuWebDeleteAll.IsEnabled = true;
            }
        }

        /// <summary>
        /// In web mode a double click does nothing; in local mode it acts like the play button.
        /// </summary>
        private void listItem_DoubleClick(object sender, RoutedEventArgs e)
        {
            // Local -> Wiedergabe starten
            if (listWebPlayer.Visibility == Visibility.Visible)
                return;

            BtnPlayerPlay_Click(null, null);
        }

        // Einzelne Items anklicken und abspielen
        private void listItem_Click(object sender, RoutedEventArgs e)
        {
            // Web -> Auto-Play auf Flash-Link
            if (listWebPlayer.Visibility == Visibility.Visible)
            {
                // Selecting a row in web mode loads the player page for that row's FileLink.
                if (listWebPlayer.Items.Count <= 0)
                    return;

                DownloadData.FlashVideo tempItem = (DownloadData.FlashVideo)listWebPlayer.SelectedItem;

                string sPlayerBaseUrl = "http://player.videoplayer.example/fp.php?width=520&height=320&autoplay=true&controls=true&logo=false&playlist=false&url=";

                string sFlashUrl = tempItem.FileLink;
                // The link is URL-encoded so that its own ?, & and = stay inside the url parameter
                // instead of splitting the outer query. Example: a&b=c becomes a%26b%3dc.
                sFlashUrl = System.Web.HttpUtility.UrlEncode(sFlashUrl, System.Text.Encoding.ASCII);
                string sPlayerUrl = sPlayerBaseUrl + sFlashUrl;

                try
                {
                    // An invalid combined URL throws from the Uri constructor and is ignored,
                    // which leaves the previous page in place.
                    frameWebPlayer.Source = new Uri(sPlayerUrl);
                }
                catch
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Works only with a valid selection. It resumes a paused file; otherwise it opens the
        /// first selected file in windowed mode, applies the slider volume, starts playback and
        /// shows the length. An exception before playback starts leaves the buttons as they were.
        /// </summary>
        private void BtnPlayerPlay_Click(object sender, RoutedEventArgs e)
        {
            // Local -> Abspielen -> Play
            if (listLocalPlayer.Items.Count <= 0)
                return;

            if (listLocalPlayer.SelectedIndex < 0 || listLocalPlayer.SelectedIndex >= listLocalPlayer.Items.Count)
                return;

            //// Player zurueck setzen
            ResizePlayerWindow();

            // falls vorher pausiert
            if (IsPause)
            {
                // While IsPause is set, the open file resumes and the current selection is
                // ignored.
                try
                {
                    oPlayer.Play();
                }
                catch (Exception)
                {
                }
                IsPause = false;
                BtnPlayerPlay.Visibility = Visibility.Hidden;
                BtnPlayerPause.Visibility = Visibility.Visible;
                return;
            }

            // SelectedItems[0] is the first item of the selection, and IndexOf finds its row in
            // the list.
            int id = listLocalPlayer.Items.IndexOf(listLocalPlayer.SelectedItems[0]);

            VideoFileListData.VideoFileListItem tempVideoListItem = listLocalPlayer.Items[id] as VideoFileListData.VideoFileListItem;

            try
            {
                oPlayer.Open(tempVideoListItem.FileLink);

                IntPtr hwnd = new WindowInteropHelper(mainWindow).Handle;
                // Mode 0 with the main window's handle puts the player in windowed mode for each
                // new file, so IsFullScreen is reset to match.
                oPlayer.SwitchIntoFullScreen(0, hwnd.ToInt32());
                IsFullScreen = false;

                // The volume is applied before Play so the new file starts at the slider's level.
                PlayerSetVolume();
                oPlayer.Play();

                BtnPlayerPlay.Visibility = Visibility.Hidden;
                BtnPlayerPause.Visibility = Visibility.Visible;

                // Spieldauer zu Anzeige bringen
                double dPlayDuration = 0.0;
                oPlayer.GetPlayDuration(out dPlayDuration);

                // A length of zero or less leaves the previous text in txtDuration.
                if (dPlayDuration > 0.0)
                {
                    /* Duration */
                    int iSeconds = (int)dPlayDuration;
                    // The duration is in seconds. The first division yields whole minutes and the
                    // remainder yields seconds. The second yields hours and the remainder yields
                    // minutes. Example: 3725 s → 62 min, 5 s → 1 h, 2 min → "01:02:05". Hours are
                    // not wrapped at 24.
                    int iMinutes = iSeconds / 60; 	//Minuten rechnen
                    iSeconds %= 60;				//Sekunden rest
                    int iHours = (iMinutes / 60); 		//Stunden rechnen (von Minuten ausgehend!)
                    iMinutes %= 60;					//Minuten rest

                    string strHours, strTotalMinutes, strTotalSeconds;
                    strHours = string.Format("{0:D2}", iHours);
                    strTotalMinutes = string.Format("{0:D2}", iMinutes);
                    strTotalSeconds = string.Format("{0:D2}", iSeconds);

                    string sDuration = strHours + ":" + strTotalMinutes + ":" + strTotalSeconds;
                    this.txtDuration.Text = sDuration;
                }

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// IsPause and the buttons change even if Pause throws.
        /// </summary>
        private void BtnPlayerPause_Click(object sender, RoutedEventArgs e)
        {
            // Local Player -> Pausieren
            try
            {
                oPlayer.Pause();
            }
            catch (Exception)
            {
            }
            IsPause = true;
            BtnPlayerPlay.Visibility = Visibility.Visible;
            BtnPlayerPause.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Stop leaves IsPause and the play and pause buttons as they are.
        /// </summary>
        private void BtnPlayerStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oPlayer.Stop();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles between full screen (mode 1) and windowed (mode 0) over the main window's
        /// handle. IsFullScreen changes only after the call returns, so a failed switch keeps the
        /// old state.
        /// </summary>
        private void BtnPlayerFullscreen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(mainWindow).Handle;

                if (IsFullScreen)
                {
                    oPlayer.SwitchIntoFullScreen(0, hwnd.ToInt32());
                    IsFullScreen = false;
                }
                else
                {
                    oPlayer.SwitchIntoFullScreen(1, hwnd.ToInt32());
                    IsFullScreen = true;
                }
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// Sizes the player's output to the border's current size; the int casts drop fractional
        /// pixels. A null player is skipped.
        /// </summary>
        public void ResizePlayerWindow()
        {
            if (oPlayer == null)
                return;

            oPlayer.SetWindowSize((int)(borderLocalPlayer.ActualWidth), (int)(borderLocalPlayer.ActualHeight));
        }

        public void PlayerSetVolume()
        {
            int iDegree = (int)(sliderVolume.Value);
            // The slider value is taken as a percentage and turned into a logarithmic level:
            // 10·ln(value/100), clamped at -100, then multiplied by 100 and truncated. Examples:
            // 100 gives 0; 50 gives about -6.93 and so -693; 10 gives about -23.03 and so -2302. A
            // value of 0 gives ln(0) = -Infinity, which the clamp turns into -100 and so -10000.
            double dScale = 10.0 * Math.Log(iDegree / 100.0);
            if (dScale < -100.0)
                dScale = -100.0;
            try
            {
                oPlayer.SetVolume((int)(dScale * 100.0));
            }
            catch (Exception)
            {
            }
        }

        private void playerPosSlider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bPositionChanged = true;
        }

        /// <summary>
        /// The seek is sent once, on release, using the slider's value at that moment. A failed
        /// seek is ignored, but the flag is still cleared.
        /// </summary>
        private void playerPosSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                oPlayer.SetPlayPosition(playerPosSlider.Value);
            }
            catch (Exception)
            {
            }
            bPositionChanged = false;
        }

        /// <summary>
        /// Volume changes apply at once. This can fire before InitControl, while oPlayer is still
        /// null, and the catch in PlayerSetVolume absorbs that.
        /// </summary>
        private void sliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PlayerSetVolume();
        }

        // Wnd-Methods

        private void wndMouseDoubleClick(int aMask)
        {
            // Does the same toggle as BtnPlayerFullscreen_Click, started by the double-click
            // monitor, and returns early when the player was never created.
            if (oPlayer == null)
                return;

            try
            {
                IntPtr hwnd = new WindowInteropHelper(mainWindow).Handle;

                if (IsFullScreen)
                {
                    oPlayer.SwitchIntoFullScreen(0, hwnd.ToInt32());
                    IsFullScreen = false;
                }
                else
                {
                    oPlayer.SwitchIntoFullScreen(1, hwnd.ToInt32());
                    IsFullScreen = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Entry point for adding a web URL. While a previous lookup is still running, it is
        /// queued for the next run. The portal logo is chosen by substring, and the first match in
        /// the chain below wins, so the order matters when a URL contains more than one name. The
        /// logo is queued with the URL and kept in sCurInputPortal until AddVideoToWebPlayer reads
        /// it. A missing MyTube.xml throws out of this method.
        /// </summary>
        public void ParseUrl(string inputurl)
        {
            // XML-Datei einlesen
            string sAppRootPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sAppRootPath += "MyTube.xml";
            XmlDocument xmlConfig = new XmlDocument();
            xmlConfig.Load(sAppRootPath);
            XmlElement root = xmlConfig.DocumentElement;

            // Portallogos
            if (inputurl.Contains("blip"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoBlipTv.png";
            else if (inputurl.Contains("clipfish"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoClipfish.png";
            else if (inputurl.Contains("dailymotion"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoDailyMotion.png";
            else if (inputurl.Contains("google"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoGoogleVideo.png";
            else if (inputurl.Contains("ifilm"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoSpike.png";
            else if (inputurl.Contains("metacafe"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoMetacafe.png";
            else if (inputurl.Contains("vimeo"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoVimeo.png";
            else if (inputurl.Contains("myvideo"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoMyVideo.png";
            else if (inputurl.Contains("sevenload"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoSevenLoad.png";
            else if (inputurl.Contains("yahoo"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoYahoo.png";
            else if (inputurl.Contains("youtube"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoYouTube.png";
            // Exotische Streamquellen
            else if (inputurl.Contains("nicovideo"))
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoNico.png";
            // Exotische Downloadseiten
            else
                this.sCurPortal = "pack://application:,,,/Images/Logos/LogoMediathek.png";

            // A running lookup takes the queued URL when it is done.
            this.linkQueue.Enqueue(new string[] { inputurl, sCurPortal });
            // RunWorkerAsync throws on a busy worker, so it is started only when idle. ParseUrl
            // and RunWorkerCompleted both run on the UI thread, so a URL queued while the worker
            // is busy is picked up by the Count test there.
            if (!(WorkerUrlParser.IsBusy))
                WorkerUrlParser.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread. It hands its outcome to RunWorkerCompleted only through the
        /// fields queryResult, sCurInputUrl, sCurInputPortal, vsites2ResultItem and
        /// vsites2ResultUrl. It takes exactly one URL from the queue per run.
        /// </summary>
        private void WorkerUrlParser_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each entry is a pair of page URL and logo path. Every start follows an Enqueue or a
            // Count check, so an entry is waiting when this runs.
            string[] link = (string[])(this.linkQueue.Dequeue());
            string sInputUrl = link[0];
            
            sCurInputUrl = sInputUrl;
            sCurInputPortal = link[1];
            queryResult = MyTubeQueryResult.LinkFound;

            // Vsites2 Url parsen
            QueryStringTypeInformation analyseResult = this.vsites2CoreDownload.AnalyzeQueryString(sInputUrl);
            // A URL the core does not recognise gives null and counts as OtherError.
            if (analyseResult == null)
            {
                queryResult = MyTubeQueryResult.OtherError;
                return;
            }
            // Only single videos are looked up; news groups and playlists are failures.
            if (analyseResult.Type != QueryStringType2.Video)
            {
                queryResult = MyTubeQueryResult.OtherError;
                return;
            }

            if (analyseResult.Type == QueryStringType2.Video)
            {
                try
                {
                    VideoItem2Result res = this.vsites2CoreDownload.GetVideoItemResult(sInputUrl);
                    this.vsites2ResultItem = res.VideoItem;
                    // Only Videos[0] is classified here; an empty list throws and ends in the
                    // catch.
                    this.vsites2ResultUrl = this.vsites2ResultItem.Videos[0].Url;

                    if (vsites2ResultUrl.StartsWith("mms"))
                        queryResult = MyTubeQueryResult.OtherError;
                    if (vsites2ResultUrl.StartsWith("rtmp"))
                        queryResult = MyTubeQueryResult.RtmpStream;

                    if (vsites2ResultUrl == null || vsites2ResultUrl.Length <= 4)
                        queryResult = MyTubeQueryResult.OtherError;
                }
                catch
                {
                    queryResult = MyTubeQueryResult.OtherError;
                }

            }


        }


        // queryResult
        private void WorkerUrlParser_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // XML-Datei einlesen
            string sAppRootPath = System.AppDomain.CurrentDomain.BaseDirectory;
            sAppRootPath += "MyTube.xml";
            XmlDocument xmlConfig = new XmlDocument();
            xmlConfig.Load(sAppRootPath);
            XmlElement root = xmlConfig.DocumentElement;

            XmlNode xNode;
            // Runs on the UI thread after DoWork returns, so the fields DoWork wrote can be read
            // here. LinkFound, ProtectedContent and RtmpStream all add an entry and show the same
            // message; MultipleLinksFound has no case and shows nothing.
            switch (queryResult)
            {
                case MyTubeQueryResult.LinkFound:
                    // Item der Playliste hinzufuegen
                    AddVideoToWebPlayer();
                    xNode = root.SelectSingleNode("/MyTube/Messages/@MSG_PLAYLIST_ADDED");
                    string sTitle1 = vsites2ResultItem.Title;
                    // Titles over 40 characters are cut to 40 and get "..." appended, so a
                    // 50-character title shows as 43 characters. The message uses the raw resolved
                    // title, while the list entry gets the cleaned title from AddVideoToWebPlayer.
                    if (sTitle1 != null && sTitle1.Length > 40)
                    {
                        sTitle1 = sTitle1.Remove(40);
                        sTitle1 += "...";
                    }
                    this.mainWindow.ctrlSearchList.ShowMessage(sTitle1 + " :   " + xNode.Value);
                    break;
                case MyTubeQueryResult.ProtectedContent:
                case MyTubeQueryResult.RtmpStream:
                    // Item der Playliste hinzufuegen
                    AddVideoToWebPlayer();
                    xNode = root.SelectSingleNode("/MyTube/Messages/@MSG_PLAYLIST_ADDED");
                    string sTitle2 = vsites2ResultItem.Title;
                    if (sTitle2 != null && sTitle2.Length > 40)
                    {
                        sTitle2 = sTitle2.Remove(40);
                        sTitle2 += "...";
                    }
                    this.mainWindow.ctrlSearchList.ShowMessage(sTitle2 + " :   " + xNode.Value);
                    break;
                case MyTubeQueryResult.ExternalVideo:
                case MyTubeQueryResult.ErrorParsingWebPage:
                case MyTubeQueryResult.OtherError:
                case MyTubeQueryResult.VideoRemoved:
                    // kein Treffer
                    xNode = root.SelectSingleNode("/MyTube/Download/@TXT_INFO_FAILED");
                    // Every failure kind shares one message, which does not name the URL.
                    this.mainWindow.ctrlSearchList.ShowMessage(xNode.Value);
                    break;
                case MyTubeQueryResult.PlaylistEntriesFound:
                    // do nothing
                    break;
            }

            // Noch Links in der Queue?
            if (linkQueue.Count > 0)
                WorkerUrlParser.RunWorkerAsync();
        }

        /// <summary>
        /// Builds a web entry from the last resolved item, the page URL and the queued logo path,
        /// and appends it to the web list. It runs from RunWorkerCompleted on the UI thread, where
        /// the bound collection may be changed.
        /// </summary>
        private void AddVideoToWebPlayer()
        {
            string sTitle = vsites2ResultItem.Title;
            // An empty or null title falls back to the description.
            if (sTitle == null || sTitle.Length <= 0)
                sTitle = vsites2ResultItem.Description;
            // Characters that are not allowed in Windows file names, plus newlines and tabs,
            // become spaces. Example: "Tom &amp; Jerry: Part 1/2" becomes "Tom & Jerry  Part 1 2".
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
            sTitle = sTitle.Replace("&auml;", "ae");
            sTitle = sTitle.Replace("&Auml;", "Ae");
            sTitle = sTitle.Replace("&ouml;", "oe");
            sTitle = sTitle.Replace("&Ouml;", "Oe");
            sTitle = sTitle.Replace("&uuml;", "ue");
            sTitle = sTitle.Replace("&Uuml;", "Ue");
            sTitle = sTitle.Replace("&szlig;", "ss");
            // Each entity is replaced in a single pass in this order, so "&amp;" is decoded after
            // the umlaut entries. "&amp;auml;" therefore ends up as "&auml;", not "ae".
            sTitle = sTitle.Replace("&amp;", "&");
            sTitle = sTitle.Replace("&#039;", "'");
            sTitle = sTitle.Replace("&#39;", "'");

            DownloadData.FlashVideo newFlashVideo = new DownloadData.FlashVideo();
            newFlashVideo.FileName = sTitle;
            newFlashVideo.InputUrl = sCurInputUrl;
            
            // Search for QHD, ..., SD, clear other video links
            int iResArea = 0;
            // The video with the largest pixel area X·Y wins, and ties keep the earlier index.
            // Example: 640×360 = 230400 and 1280×720 = 921600, so the second is picked. If no area
            // is above zero, index 0 is used.
            int iResIndex = 0;
            for (int i = 0; i < vsites2ResultItem.Videos.Count; i++)
            {
                Resolution2 res = vsites2ResultItem.Videos[i].Resolution;
                int iResTemp = res.X * res.Y;
                if (iResTemp > iResArea)
                {
                    iResArea = iResTemp;
                    iResIndex = i;
                }
            }
            try
            {
                // An empty Videos list makes this index throw, and the method returns without
                // adding an entry.
                newFlashVideo.FileLink = vsites2ResultItem.Videos[iResIndex].Url;
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                // The cookie is copied in its own try so that a failure here does not drop the
                // entry.
                newFlashVideo.Cookie = vsites2ResultItem.Videos[iResIndex].Cookie;
            }
            catch
            {
                ;
            }
            newFlashVideo.FileExt = vsites2ResultItem.Videos[iResIndex].Extension;
            string sFormat = newFlashVideo.FileExt.ToUpper();
            // Example: an extension ".mp4" gives FileExt ".mp4" and FileFormat "MP4".
            newFlashVideo.FileFormat = sFormat.Replace(".", "");
            newFlashVideo.PortalLogo = this.sCurInputPortal;
            newFlashVideo.IsSelected = true;
            newFlashVideo.ProgressValue = 0.0;
            newFlashVideo.Status = "-";

            // Neue Listview-Element zum LV der Ergebnisse hinzufuegen

            (listWebPlayer.ItemsSource as ObservableCollection<DownloadData.FlashVideo>).Add(newFlashVideo);
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the player's output matching the border after every resize.
            ResizePlayerWindow();

            //  die ListView.ActualWidth vom Columnheader abziehen!!!
            try
            {
                // Each name column is sized to the list width left after its companion column. The
                // second block repeats this with the local list's width, and its values are the
                // ones kept.
                double dWidthWeb = listWebPlayer.ActualWidth;
                lvHeaderWebName.Width = dWidthWeb - lvHeaderWebPortal.ActualWidth;
                lvHeaderLocName.Width = dWidthWeb - lvHeaderLocFormat.ActualWidth;
            }
            catch (Exception)
            {
            }
            try
            {
                double dWidthLoc = listLocalPlayer.ActualWidth;
                lvHeaderLocName.Width = dWidthLoc - lvHeaderLocFormat.ActualWidth;
                lvHeaderWebName.Width = dWidthLoc - lvHeaderWebPortal.ActualWidth;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fires both when the control is shown and when it is hidden. Either way the web frame is
        /// emptied and the local player stopped, so nothing keeps playing while the control is out
        /// of view.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Player anhalten falls laeuft
            try
            {
                frameWebPlayer.Source = null;
            }
            catch
            {
                ;
            }
            try
            {
                oPlayer.Stop();
            }
            catch
            {
                ;
            }
        }
    }

}
