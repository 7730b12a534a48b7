/*
 * Hosts the main window of a video-site application. At construction it shows a splash, prepares
 * the per-user profile and cover folders and reads the profile-server settings. On load it reads
 * the language XML, initializes licensing, decides from the registration state whether to load
 * banner pages, and starts background checks for video-site definitions, program updates and new
 * profiles on an FTP server. Seven user controls share the content area, and MakeVisible switches
 * between them together with a matching set of sidebar toggle buttons. Two BackgroundWorkers do
 * the network work off the UI thread and pass results through fields (g_sUpdateUrl,
 * sProfileFileList) that their completion handlers read on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;

using Microsoft.Win32;

using System.Net;
using System.Reflection;

namespace MyTube6
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Bit flags tested against the integer part of the registration's FeatureFlags in
        /// Window_Loaded; only ff_PromoAdsVersion is tested in this file.
        /// </summary>
        const int ff_FullVersion = 1;
        const int ff_PromoNoAdsVersion = 2;
        const int ff_PromoAdsVersion = 4;

        /// <summary>
        /// Key handed to Encryption.DecryptString for the three profile-server values read from the
        /// registry in InitProfileSearch.
        /// </summary>
        const string c_sCryptKey = "CRYPT_KEY_PLACEHOLDER";

        /// <summary>
        /// Created in Window_Initialized; it supplies the title, the registry key path, help and
        /// profile copying used throughout this class.
        /// </summary>
        public MyGuiTools.MyAppHelper appHelper;
        /// <summary>
        /// Root of the language XML loaded in Window_Loaded; it stays null when loading fails, and
        /// lookups such as the close confirmation then throw and are caught.
        /// </summary>
        public System.Xml.XmlElement g_xmlLangRoot;
        public HDX4VideoSitesWrapper.VideoSitesUpdater videoSitesUpdater;
        /// <summary>
        /// When true, the video-sites update event opens the portal dialog even if no new version
        /// was reported.
        /// </summary>
        public bool bManualVideoSitesUpdate;
        /// <summary>
        /// Registration state read in Window_Loaded; bgUpdater_DoWork builds its own local instance
        /// instead of using this one.
        /// </summary>
        Ralbevel.Registration.RegSys mainRegSys;
        public int g_iMaxDemoDays;
        public int g_iMaxTrialDays;
        
        /// <summary>
        /// Started automatically from Window_Loaded or on request through RunUpdateCheck; it writes
        /// g_sUpdateUrl on the worker thread for the completion handler.
        /// </summary>
        BackgroundWorker bgUpdater;

        /// <summary>
        /// Set by RunUpdateCheck and cleared at the end of every completion, so a manual check
        /// always shows the update window while an automatic one does so only for an http or ftp
        /// URL.
        /// </summary>
        bool m_bManualUpdate;
        string g_sUpdateUrl;
        /// <summary>
        /// Program started by RunUpdate just before the window closes.
        /// </summary>
        public string g_sUpdateInstaller;

        BackgroundWorker profileWorker;

        /// <summary>
        /// Hold the registry values, replaced by their decrypted forms in InitProfileSearch when
        /// all three decrypt; an empty URL stops any profile listing.
        /// </summary>
        public string m_sProfileUrl = "";
        public string m_sProfileUser = "";
        public string m_sProfilePw = "";

        /// <summary>
        /// Stays -1 unless the registration is REGISTERED, in which case it holds
        /// RemainingUpdateDays; a value of exactly 0 suppresses the video-site check, the automatic
        /// update and the automatic profile search.
        /// </summary>
        public int iUpdateDays = -1;

        System.Net.NetworkCredential m_ProfileCredential;
        System.Net.WebClient m_ProfileClient;

        /// <summary>
        /// Raw directory listing written by ProfileWorker_DoWork and parsed by its completion
        /// handler; null when the listing failed.
        /// </summary>
        string sProfileFileList;

        /// <summary>
        /// Full URLs of the .xml files found on the profile server; keeps its earlier value when a
        /// new listing is null or empty.
        /// </summary>
        public string[] g_sProfileArray;

        /// <summary>
        /// True only for the search started automatically at load; it lets the completion handler
        /// stay silent when nothing new was found, and it is false again after every completion.
        /// </summary>
        public bool bAutoProfileSearch;

        /// <summary>
        /// Per-user cover folder, created at startup and deleted with its contents on close; null
        /// when it could not be created.
        /// </summary>
        public string g_sCoverPath;

        /// <summary>
        /// When either flag is true, closing the window first asks the user to confirm.
        /// </summary>
        public bool g_bDownloadVideo = false;
        public bool g_bConvertVideo = false;

        /* 
         * Constructor 
         */
        public MainWindow()
        {
            // Loading the XAML raises Initialized, whose handler creates appHelper, so the title
            // and folder paths below can already use it.
            InitializeComponent();
            
            //Set the Apptitle for the Main Wndw
            this.Title = this.appHelper.GetAppTitle();
            // Blocks the constructor for two seconds while the splash window is open.
            this.ShowSplash();
            
            //Disable controls
            this.ctrlSearchList.gridPortalOverlay.Visibility = System.Windows.Visibility.Visible;
            this.ctrlSettings.gridSettingsOverlay.Visibility = System.Windows.Visibility.Visible;

            //Profil Download
            string sProfilPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Per-user profile folder under the application-data folder; when it does not exist,
            // appHelper.CopyProfiles is asked to fill it, and any failure is ignored.
            sProfilPath = sProfilPath + "\\Ralbevel Media\\" + appHelper.GetAppTitle() + "\\Profiles\\";
            System.IO.DirectoryInfo di = new DirectoryInfo(sProfilPath);

            try
            {
                if (!di.Exists)
                {
                    appHelper.CopyProfiles();
                }
            }
            catch
            {
            }

            // Create Cover path
            this.g_sCoverPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The cover folder sits next to the profile folder under the same application-data
            // path.
            this.g_sCoverPath = this.g_sCoverPath + "\\Ralbevel Media\\" + appHelper.GetAppTitle() + "\\Cover\\";
            System.IO.DirectoryInfo diCover = new DirectoryInfo(this.g_sCoverPath);
            try
            {
                if (!diCover.Exists)
                {
                    diCover.Create();
                }
            }
            catch
            {
                // Null tells Window_Closing there is nothing to delete; the DirectoryInfo built
                // there from null throws and the exception is caught.
                this.g_sCoverPath = null;
            }
            // End Create Cover path

            // PROFILE SEARCH
            this.InitProfileSearch();
            // PROFILE SEARCH
        }

        /// <summary>
        /// Handles the updater's result after RunUpdateCheck; a dialog result of true restarts the
        /// application through RestartApp, any other result keeps it running.
        /// </summary>
        void videoSitesUpdater_UpdateEvent(object sender, EventArgs e)
        {
            bool bUpdateAvailable = videoSitesUpdater.bNewVersion;
            if (bUpdateAvailable == true || bManualVideoSitesUpdate == true)
            {
		        bool? bRetVal;
                wndPortalParser wndPortal = new wndPortalParser();
                bRetVal = wndPortal.ShowDialog();
                if (bRetVal == true)
                {
                    RestartApp();
                }
            }
        }

        /// <summary>
        /// Sleeps on the calling thread, so the main window cannot appear or respond during these
        /// two seconds.
        /// </summary>
        private void ShowSplash()
        {
            wndSplash wnd = new wndSplash();
            wnd.Show();
            System.Threading.Thread.Sleep(2000);
            wnd.Close();
        }
        
        /// <summary>
        /// Runs during InitializeComponent, before the constructor body continues, so appHelper
        /// exists before anything else in the constructor needs it.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            this.appHelper = new MyGuiTools.MyAppHelper();
            this.LoadSizePosition();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //Setup Language
            try
            {
                // The language file is read from the executable's own folder; on failure only a
                // message is shown and g_xmlLangRoot stays null.
                string sExePath = AppDomain.CurrentDomain.BaseDirectory;
                sExePath += "MyTube.xml";
                System.Xml.XmlDocument xmlLang = new System.Xml.XmlDocument();

                xmlLang.Load(sExePath);
                this.g_xmlLangRoot = xmlLang.DocumentElement;
            }
            catch (Exception)
            {
                MessageBox.Show("ERROR: loading Language-XML");
            }

            //Init Webservice
            try
            {
                // The shared service manager is initialized with the demo and trial limits before
                // the upgrade check runs.
                Ralbevel.WebServices.ServiceManager.Instance.Init(this.g_iMaxDemoDays, this.g_iMaxTrialDays);
                Ralbevel.WebServices.ServiceManager.Instance.CheckForUpgrade();
            }
            catch (Exception)
            {
                MessageBox.Show("ERROR: initializing ServiceManager");
            }

            //Init Set Side Control
            BtnSidebarRegister_Click(null, null);
            // Starts on the registration panel with the right border disabled; the catch below
            // restores the same state if registration setup throws.
            borderRight.IsEnabled = false;

            // Init Registration
            try
            {
                // Any exception from here to the end of the flag checks lands in the catch below
                // and leaves banners unloaded.
                mainRegSys = new Ralbevel.Registration.RegSys(g_iMaxDemoDays, g_iMaxTrialDays);

                if (mainRegSys.RegState == Ralbevel.Registration.RegSys.RegStates.REGISTERED)
                {
                    //Check Update-Ablaufdatum
                    this.iUpdateDays = mainRegSys.RemainingUpdateDays;
                    // From 0 to 30 remaining days inclusive, the license notifier is shown without
                    // blocking; unregistered copies keep -1 and never reach this check.
                    if (this.iUpdateDays <= 30 && this.iUpdateDays >= 0)
                    {
                        wndLicenseNotifier wndUpdExpire = new wndLicenseNotifier();
                        wndUpdExpire.Show();
                    }

                    //Check Flags
                    if ((int)mainRegSys.FeatureFlags == 0)
                    {
                        // When FeatureFlags truncates to 0, banners are loaded.
                        GetBannerUrls();
                    }
                    else
                    {
                        int iCryptoFF = 0;
                        double dCryptoFF;
                        DateTime dtNow;

                        dCryptoFF = mainRegSys.FeatureFlags;
                        dtNow = DateTime.Now;

                        // Flags are honored only when the fraction of FeatureFlags, scaled by
                        // 10000 and truncated to four digits, minus 456 equals the current year;
                        // otherwise no banner is loaded. The integer part then holds the bit
                        // flags: an integer part of 5 (1|4) loads banners, 3 (1|2) does not.
                        if((int)((dCryptoFF % 1) * 10000) % 10000 - 456 == dtNow.Year)
                        {
                            iCryptoFF = (int)dCryptoFF;
                            if ((iCryptoFF & ff_PromoAdsVersion) != 0)
                            {
                                GetBannerUrls();
                            }
                        }
                    }
                }
                else
                {
                    // Every registration state other than REGISTERED loads banners.
                    GetBannerUrls();
                }
            }
            catch (Exception)
            {
                // Falls back to the same registration panel and disabled right border as at the
                // start of this method.
                BtnSidebarRegister_Click(null, null);
                borderRight.IsEnabled = false;
                MessageBox.Show("ERROR: initializing Registration");
            }
            
            //Check Video-Sites Update
            videoSitesUpdater = new HDX4VideoSitesWrapper.VideoSitesUpdater();
            // The handler is attached before RunUpdateCheck so the result of the check reaches
            // videoSitesUpdater_UpdateEvent.
            videoSitesUpdater.UpdateEvent += new HDX4VideoSitesWrapper.OnUpdateHandler(videoSitesUpdater_UpdateEvent);
            
            if (this.iUpdateDays != 0)
            {
                // Skipped only when iUpdateDays is exactly 0; unregistered copies (-1) always run
                // the check.
                videoSitesUpdater.RunUpdateCheck();
            }

            //Init Controlls
            this.ctrlRegister.InitControl();
            // These controls are initialized before checkBoxAutoUpdate and checkBoxProfileSearch
            // are read below.
            this.ctrlSettings.InitControl();
            this.ctrlAbout.InitControl();
            this.ctrlSearchList.InitControl();
            this.ctrlPlayList.InitControl();
            this.ctrlDownloadList.InitControl();
            this.ctrlConvertList.InitControl();

            //UPDATE
            bgUpdater = new BackgroundWorker();
            // The worker is always created here so RunUpdateCheck can start it later, even when
            // the automatic run is skipped.
            bgUpdater.DoWork += new DoWorkEventHandler(bgUpdater_DoWork);
            bgUpdater.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgUpdater_RunWorkerCompleted);

            // The automatic update runs only when the settings checkbox is checked and the update
            // period is not at exactly 0 days.
            if (this.ctrlSettings.checkBoxAutoUpdate.IsChecked == true)
            {
                if (this.iUpdateDays != 0)
                {
                    bgUpdater.RunWorkerAsync();
                }
            }

            // PROFILE SEARCH
            profileWorker = new BackgroundWorker();
            // Created here in every case so RunProfileCheck has a worker to start later.
            profileWorker.DoWork += new DoWorkEventHandler(ProfileWorker_DoWork);
            profileWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProfileWorker_RunWorkerCompleted);

            if (this.ctrlSettings.checkBoxProfileSearch.IsChecked == true)
            {
                if (this.iUpdateDays != 0)
                {
                    // Set before the URL check, so it is true here even when no profile URL is
                    // configured and the worker is not started.
                    this.bAutoProfileSearch = true;

                    if (this.m_sProfileUrl != null &&  this.m_sProfileUrl.Length > 0)
                    {
                        profileWorker.RunWorkerAsync();
                    }
                }
            }
            // PROFILE SEARCH
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A confirmation is asked only while a download or conversion is marked as running.
            if (this.g_bDownloadVideo == true || this.g_bConvertVideo == true)
            {
                // MessageBox
                wndMessage wnd = new wndMessage();

                try
                {
                    System.Xml.XmlNode xml = this.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_CLOSE_APP");
                    // If the language root or the MSG_CLOSE_APP attribute is missing, the
                    // exception is swallowed and the dialog opens without this text and button
                    // setup.
                    wnd.SetText(xml.Value);
                    wnd.ShowButtons(true, true);
                }
                catch (Exception)
                {

                }
                bool? bRetVal = wnd.ShowDialog();
                // Anything but an explicit true, including closing the dialog, cancels the close
                // and skips all cleanup below.
                if (bRetVal != true)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // Window-Size
            this.SaveSizePosition();
            
            // Remove Cover
            try
            {
                // Deletes the cover folder and every file in it; failures, including a null path,
                // are ignored.
                System.IO.DirectoryInfo di = new DirectoryInfo(this.g_sCoverPath);
                if (di.Exists)
                {
                    di.Delete(true);
                }
            }
            catch
            {
            }

            // Close UserControl
            this.ctrlRegister.CloseControl();
            this.ctrlAbout.CloseControl();
            this.ctrlSearchList.CloseControl();
            this.ctrlPlayList.CloseControl();
            this.ctrlDownloadList.CloseControl();
            this.ctrlConvertList.CloseControl();

            // Settings is closed after all the other controls.
            this.ctrlSettings.CloseControl();
        }

        /// <summary>
        /// Restores the maximized state first, then size and position only when the saved monitor
        /// size matches the current screen; a window saved on a 1920x1080 screen gets its old place
        /// only if it opens on a 1920x1080 screen, otherwise default placement is kept.
        /// </summary>
        private void LoadSizePosition()
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            IntPtr hWnd = helper.Handle;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hWnd);

            // OpenSubKey returns null when the key is missing; each GetValue below then throws and
            // is caught, so nothing is restored.
            RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.appHelper.GetAppRegKey());
            
            // Window State
            try
            {
                // The (int) unboxing needs a DWORD value; any other type throws and leaves the
                // window state unchanged.
                int iWindowState = (int)key.GetValue("IsMaximized");

                if (iWindowState == 1)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch
            {
            }

            // Position & Size
            bool bValuesOk = false;
            try
            {
                int iWidth = (int)key.GetValue("LastMonitorWidth");
                int iHeight = (int)key.GetValue("LastMonitorHeight");
                if (iWidth == screen.Bounds.Width && iHeight == screen.Bounds.Height)

                {
                    bValuesOk = true;
                }
            }
            catch
            {
                // A missing monitor size ends restoring here, keeping the default size and startup
                // location.
                return;
            }

            if (!bValuesOk)
            {
                return;
            }

            // Manual placement makes the Left and Top set below take effect instead of the default
            // startup location.
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            
            try
            {
                int iWidth = (int)key.GetValue("LastWidth");
                int iHeight = (int)key.GetValue("LastHeight");
                this.Width = iWidth;
                this.Height = iHeight;
            }
            catch
            {
            }

            try
            {
                int ix = (int)key.GetValue("LastX");
                int iy = (int)key.GetValue("LastY");
                this.Left = ix;
                this.Top = iy;
            }
            catch
            {
            }

        }

        private void SaveSizePosition()
        {
            // Skipped when the window has no size yet, and below when it is minimized, so the
            // previous registry values stay.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
                IntPtr hWnd = helper.Handle;
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(hWnd);

                try
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        return;
                    }

                    // CreateSubKey opens the key or creates it when missing, so the first save
                    // also works.
                    RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(this.appHelper.GetAppRegKey());

                    // The maximized flag is written first, and the window is switched to Normal
                    // before the size and position are read below.
                    if (this.WindowState == WindowState.Maximized)
                    {
                        key.SetValue("IsMaximized", "1", RegistryValueKind.DWord);
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        key.SetValue("IsMaximized", "0", RegistryValueKind.DWord);
                    }

                    key.SetValue("LastMonitorWidth", screen.Bounds.Width, RegistryValueKind.DWord);
                    key.SetValue("LastMonitorHeight", screen.Bounds.Height, RegistryValueKind.DWord);

                    key.SetValue("LastWidth", this.ActualWidth, RegistryValueKind.DWord);
                    key.SetValue("LastHeight", this.ActualHeight, RegistryValueKind.DWord);

                    Point pWindow = this.PointToScreen(new Point(0, 0));
                    // PointToScreen gives the client origin in screen coordinates; subtracting the
                    // resize-border sizes moves the stored point toward the outer frame corner
                    // that LoadSizePosition sets as Left and Top.
                    double dWindowLastX = pWindow.X - SystemParameters.ResizeFrameVerticalBorderWidth;
                    double dWindowLastY = pWindow.Y - SystemParameters.ResizeFrameHorizontalBorderHeight + 1;

                    key.SetValue("LastX", dWindowLastX, RegistryValueKind.DWord);
                    key.SetValue("LastY", dWindowLastY, RegistryValueKind.DWord);
                    key.Close();

                }
                catch
                {
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // F1 opens help from anywhere in the window; errors from opening it are ignored.
                if (e.Key == Key.F1)
                {
                    this.appHelper.OpenHelp();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// A double-click toggles between maximized and normal and swaps the max-button image; a
        /// single press drags the window, and exceptions from DragMove are ignored.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ClickCount == 2)
                {
                    if (this.WindowState == System.Windows.WindowState.Normal)
                    {
                        WindowState = System.Windows.WindowState.Maximized;
                        imgBtnMax.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/win_max.png"));

                    }
                    else if (WindowState == System.Windows.WindowState.Maximized)
                    {
                        WindowState = System.Windows.WindowState.Normal;
                        imgBtnMax.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/win_norm.png"));
                    }

                }
                else
                {
                    this.DragMove();

                }
            }
            catch (Exception)
            {
                
            }
        }

        private void BtnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Same toggle and image swap as a double-click on the title border.
        /// </summary>
        private void BtnMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                WindowState = System.Windows.WindowState.Maximized;
                imgBtnMax.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/win_max.png"));

            }
            else if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                WindowState = System.Windows.WindowState.Normal;
                imgBtnMax.Source = new BitmapImage(new Uri("pack://application:,,,/Images/Main/win_norm.png"));
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSidebarRegister_Click(object sender, RoutedEventArgs e)
        {
            // Clears the key text box each time the registration panel is shown.
            this.ctrlRegister.TextBox_Key.Text = null;
            this.MakeVisible(this.ctrlRegister, this.BtnSidebarRegister);
        }
                      
        private void BtnSidebarAbout_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlAbout, this.BtnSidebarAbout);   
        }

        public void BtnSidebarSearch_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlSearchList, this.BtnSidebarSearch);
        }

        private void BtnSidebarPlaylist_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlPlayList, this.BtnSidebarPlaylist);
        }

        private void BtnSidebarDownload_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlDownloadList, this.BtnSidebarDownload);
        }

        private void BtnSidebarConvert_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlConvertList, this.BtnSidebarConvert);
        }

        public void BtnSidebarSettings_Click(object sender, RoutedEventArgs e)
        {
            this.MakeVisible(this.ctrlSettings, this.BtnSidebarSettings);
        }

        /// <summary>
        /// Hides all seven panels and unchecks all seven sidebar buttons before showing one pair,
        /// so when the arguments are among them exactly one panel and its button are active.
        /// </summary>
        public void MakeVisible(UserControl uControl, System.Windows.Controls.Primitives.ToggleButton uButton)
        {
            this.ctrlSearchList.Visibility         = System.Windows.Visibility.Hidden;
            this.ctrlPlayList.Visibility           = System.Windows.Visibility.Hidden;
            this.ctrlDownloadList.Visibility       = System.Windows.Visibility.Hidden;
            this.ctrlConvertList.Visibility        = System.Windows.Visibility.Hidden;
            this.ctrlSettings.Visibility           = System.Windows.Visibility.Hidden;
            this.ctrlAbout.Visibility              = System.Windows.Visibility.Hidden;
            this.ctrlRegister.Visibility           = System.Windows.Visibility.Hidden;
            
            this.BtnSidebarSearch.IsChecked         = false;
            this.BtnSidebarPlaylist.IsChecked       = false;
            this.BtnSidebarDownload.IsChecked       = false;
            this.BtnSidebarConvert.IsChecked        = false;
            this.BtnSidebarSettings.IsChecked       = false;
            this.BtnSidebarAbout.IsChecked          = false;
            this.BtnSidebarRegister.IsChecked       = false;

            uControl.Visibility     = System.Windows.Visibility.Visible;
            uButton.IsChecked       = true;
        }

        private void BtnSidebarHelp_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so no other handler reacts to the help button.
            e.Handled = true;
        }

        /// <summary>
        /// Handling the preview events keeps the toggle button from processing the press itself; it
        /// is shown checked while pressed and unchecked after help opens on release.
        /// </summary>
        private void BtnSidebarHelp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.BtnSidebarHelp.IsChecked = true;
            e.Handled = true;
        }

        private void BtnSidebarHelp_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.appHelper.OpenHelp();

            this.BtnSidebarHelp.IsChecked = false;
            e.Handled = true;
        }

        /// <summary>
        /// Starts a new instance through Windows Forms and then shuts down the WPF application.
        /// </summary>
        private void RestartApp()
        {
            System.Windows.Forms.Application.Restart();
            System.Windows.Application.Current.Shutdown();
        }
               

        // **************************************************************************** //
        // ********************************* UPDATE *********************************** //
        // **************************************************************************** //
        #region UPDATE
        
        public void RunUpdateCheck()
        {
            // bgUpdater is created in Window_Loaded, and RunWorkerAsync throws while the worker is
            // busy, so this must be called after load and not during a running check.
            this.m_bManualUpdate = true;

            bgUpdater.RunWorkerAsync();
        }

        private void bgUpdater_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A separate RegSys is built on the worker thread; any failure leaves g_sUpdateUrl
                // at its previous value, null at first.
                Ralbevel.Registration.RegSys mainRegSys = new Ralbevel.Registration.RegSys(g_iMaxDemoDays, g_iMaxTrialDays);
                this.g_sUpdateUrl = mainRegSys.UpdateUrl;
            }
            catch
            {

            }
        }

        private void bgUpdater_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A manual check opens the update window even when no URL was found.
            if (this.m_bManualUpdate == true)
            {
                wndUpdate wnd = new wndUpdate(this.g_sUpdateUrl);
                bool? bRetVal = wnd.ShowDialog();
                if (bRetVal == true)
                {
                    // The installer is launched and then the window closes, which passes through
                    // Window_Closing and can still be cancelled there.
                    this.RunUpdate();
                    this.Close();
                }
            }
            else if (this.g_sUpdateUrl != null)
            {
                // An automatic check opens the window only for a URL starting with http or ftp;
                // anything else is ignored silently.
                if (this.g_sUpdateUrl.StartsWith("http") == true || this.g_sUpdateUrl.StartsWith("ftp") == true)
                {
                    wndUpdate wnd = new wndUpdate(this.g_sUpdateUrl);
                    bool? bRetVal = wnd.ShowDialog();
                    if (bRetVal == true)
                    {
                        this.RunUpdate();
                        this.Close();
                    }
                }
            }

            this.m_bManualUpdate = false;
        }

        /// <summary>
        /// Starts g_sUpdateInstaller as a separate process; a missing or invalid path throws and is
        /// ignored.
        /// </summary>
        private void RunUpdate()
        {
            System.Diagnostics.Process procInstaller = new System.Diagnostics.Process();
            procInstaller.StartInfo.FileName = this.g_sUpdateInstaller;
            try
            {
                procInstaller.Start();
            }
            catch
            {
            }
        }
        #endregion
        // **************************************************************************** //
        // ********************************* UPDATE *********************************** //
        // **************************************************************************** //


        // **************************************************************************** //
        // ********************************* PROFILE SEARCH *************************** //
        // **************************************************************************** //
        #region SEARCH
        private void InitProfileSearch()
        {
            // Reads the three profile values from the current-user key and falls back to the
            // local-machine key when that read fails, since a missing key or value makes ToString
            // throw.
            bool bInn = false;

            try
            {
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.appHelper.GetAppRegKey());

                this.m_sProfileUrl = key.GetValue("ProfileURL").ToString();
                this.m_sProfileUser = key.GetValue("ProfileUSER").ToString();
                this.m_sProfilePw = key.GetValue("ProfilePW").ToString();
                // Set only after all three reads succeed; a partial read keeps the values already
                // copied and still triggers the fallback.
                bInn = true;
            }
            catch
            {
            }

            if (bInn == false)
            {
                try
                {
                    RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(appHelper.GetAppRegKey());

                    this.m_sProfileUrl = key.GetValue("ProfileURL").ToString();
                    this.m_sProfileUser = key.GetValue("ProfileUSER").ToString();
                    this.m_sProfilePw = key.GetValue("ProfilePW").ToString();
                }
                catch
                {

                }
            }

            try
            {
                // All three are decrypted before any field is replaced, so either all become
                // plaintext or all keep their registry form.
                string sURL     = Encryption.DecryptString(this.m_sProfileUrl, c_sCryptKey);
                string sUser    = Encryption.DecryptString(this.m_sProfileUser, c_sCryptKey);
                string sPw      = Encryption.DecryptString(this.m_sProfilePw, c_sCryptKey);

                this.m_sProfileUrl  = sURL;
                this.m_sProfileUser = sUser;
                this.m_sProfilePw   = sPw;
            }
            catch
            {
            }

            try
            {
                // The credential is built from whatever user and password values remain, decrypted
                // or not.
                this.m_ProfileCredential = new System.Net.NetworkCredential(this.m_sProfileUser, this.m_sProfilePw);
                this.m_ProfileClient = null;
            }
            catch
            {

            }

        }

        /// <summary>
        /// Same busy-worker restriction as RunUpdateCheck; the worker is created in Window_Loaded.
        /// </summary>
        public void RunProfileCheck()
        {
            profileWorker.RunWorkerAsync();
        }

        private void ProfileWorker_DoWork(object sender, DoWorkEventArgs e)
        {          
            // Returns without touching sProfileFileList, so the completion handler sees the list
            // from any earlier run.
            if (this.m_sProfileUrl == null || this.m_sProfileUrl.Length <= 0)
            {
                return;
            }
            
            string sURL     = this.m_sProfileUrl;
            string sNLST    = null;

            // Trailing slashes are removed, so 'dir//' becomes 'dir' and the request names the
            // folder itself.
            while (sURL.EndsWith("/"))
            {
                sURL = sURL.Remove(sURL.LastIndexOf("/"));
            }

            // FtpWebRequest zum NLST von FTP Ordner   
            // -------------------------------------
            try
            {
                // WebRequest.Create returns an FtpWebRequest only for ftp URLs; any other scheme
                // makes the cast throw and leaves the list null.
                System.Net.FtpWebRequest ftpRequest = (System.Net.FtpWebRequest)WebRequest.Create(sURL);
                ftpRequest.Credentials = new System.Net.NetworkCredential(this.m_sProfileUser, this.m_sProfilePw);
                // ListDirectory asks for names only, one per line, which the completion handler
                // splits on CRLF.
                ftpRequest.Method = System.Net.WebRequestMethods.Ftp.ListDirectory;

                System.Net.FtpWebResponse response = null;
                response = (System.Net.FtpWebResponse)ftpRequest.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream());
                sNLST = sr.ReadToEnd();
                sr.Close();
                response.Close();
            }
            catch
            {
            }
            
            // Written last so the completion handler sees either the full listing or null.
            this.sProfileFileList = sNLST;
        }

        /// <summary>
        /// Turns the listing into full URLs, counts the profiles not yet stored locally, then
        /// decides whether to open the profile-search window.
        /// </summary>
        private void ProfileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this.sProfileFileList != null && this.sProfileFileList.Length >= 1)
            {
                // Remove ENTER & RETURN at the beginning
                if (this.sProfileFileList.StartsWith("\r\n"))
                {
                    // A leading CRLF is removed so the split below yields no empty first entry.
                    this.sProfileFileList = this.sProfileFileList.Remove(0, 2);
                }

                // Remove ENTER & RETURN at the end
                if (this.sProfileFileList.EndsWith("\r\n"))
                {
                    // Only the last CRLF is removed; the other line breaks become separators
                    // below.
                    this.sProfileFileList = this.sProfileFileList.Remove(this.sProfileFileList.LastIndexOf("\r\n"), 2);
                }

                // Create File-Path
                string sFTP = this.m_sProfileUrl;
                
                if (!this.m_sProfileUrl.EndsWith("/"))
                {
                    sFTP = this.m_sProfileUrl + "/";
                }

                // Each line break becomes '|' plus the base URL and the base URL is put in front,
                // so 'a.xml\r\nb.txt' with base 'base/' becomes 'base/a.xml|base/b.txt'.
                string sReplaceFTP = "|" + sFTP;
                this.sProfileFileList = sFTP + this.sProfileFileList;

                // Replace ENTER & RETURN with "|"
                string sFileList;
                sFileList = this.sProfileFileList.Replace("\r\n", sReplaceFTP);
            
                // Split Filelist-String to Array
                try
                {
                    string[] sFiles = sFileList.Split('|');
                    System.Collections.ArrayList alFilterdFiles = new System.Collections.ArrayList();
                    int iCountFilterdFiles;

                    // Filter NonXML Files from Array
                    for (iCountFilterdFiles = 0; iCountFilterdFiles < sFiles.Length; iCountFilterdFiles++)
                    {
                        // Only names ending in .xml in any letter case are kept; in the example
                        // only 'base/a.xml' remains.
                        if (sFiles[iCountFilterdFiles].ToLower().EndsWith(".xml"))
                        {
                            alFilterdFiles.Add(sFiles[iCountFilterdFiles]);
                        }
                    }
                
                    // Convert ArrayList to Array
                    this.g_sProfileArray = (string[])alFilterdFiles.ToArray(typeof(string));
                }
                catch
                {
                    this.g_sProfileArray = null;
                }
            }

            int iProfileCount = 0;
            int iProfilePos;
            string sProfileFile;
            string sFilename;
            string sProfilePath;

            if (this.g_sProfileArray != null)
            {
                for (iProfilePos = 0; iProfilePos < this.g_sProfileArray.Length; iProfilePos++)
                {
                    // Name
                    sProfileFile = this.g_sProfileArray[iProfilePos];
                    // Takes the file name after the last slash, so 'base/a.xml' gives 'a.xml'.
                    sFilename = sProfileFile.Remove(0, sProfileFile.LastIndexOf("/") + 1);

                    // Path
                    sProfilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    // This folder name comes from the assembly title, while the constructor builds
                    // its profile path from appHelper's title.
                    AssemblyTitleAttribute title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                    string sApp = title.Title;
                    sProfilePath = sProfilePath + "\\Ralbevel Media\\" + sApp + "\\Profiles\\Video\\";

                    // Exist ?
                    System.IO.FileInfo fi = new FileInfo(sProfilePath + sFilename);
                    // Only profiles not yet present in the local video-profile folder count as
                    // new.
                    if (!fi.Exists)
                    {
                        iProfileCount++;
                    }
                }
            }

            // No FeedURL's -> Stop !
            if (g_sProfileArray == null)
            {
                // An automatic search stops silently when there is no list or nothing new; a
                // manual search always opens the profile-search window.
                if (bAutoProfileSearch == true)
                {
                    bAutoProfileSearch = false;
                    return;
                }
            }

            // No news  -> Stop !
            if (iProfileCount == 0)
            {
                if (bAutoProfileSearch == true)
                {
                    bAutoProfileSearch = false;
                    return;
                }
            }

            wndProfileSearch wnd = new wndProfileSearch();
            // Cleared before the modal dialog opens, so the flag is false while the window is
            // shown.
            bAutoProfileSearch = false;
            wnd.ShowDialog();
        }
#endregion
        // **************************************************************************** //
        // ********************************* PROFILE SEARCH *************************** //
        // **************************************************************************** //
       

        // **************************************************************************** //
        // ********************************* BANNER *********************************** //
        // **************************************************************************** //
        #region BANNER

        private void GetBannerUrls()
        {
            // No banner is loaded when the connectivity check fails or throws.
            try
            {
                if (this.InternetConnection() == false)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            string sSideBannerUrl = null;
            string sBottomBannerUrl = null;

            // INN Profil URL
            RegistryKey key = Registry.CurrentUser.OpenSubKey(appHelper.GetAppRegKey());
            
            try
            {
                // Each value is read separately; a null key or a missing value throws and leaves
                // that URL null.
                sSideBannerUrl = key.GetValue("SideBannerURL").ToString();
            }
            catch
            {
            }

            try
            {
                sBottomBannerUrl = key.GetValue("BottomBannerURL").ToString();
            }
            catch
            {
            }

            // LOM Profil URL
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(appHelper.GetAppRegKey());


            // A local-machine value is used only for a URL the current-user key did not supply.
            if (sSideBannerUrl == null)
            {
                try
                {
                    sSideBannerUrl = key.GetValue("SideBannerURL").ToString();
                }
                catch
                {
                }
            }

            if (sBottomBannerUrl == null)
            {
                try
                {
                    sBottomBannerUrl = key.GetValue("BottomBannerURL").ToString();
                }
                catch
                {
                }
            }

            try
            {
                if (sSideBannerUrl != null)
                {
                    // An invalid URI string throws in the Uri constructor and is ignored, leaving
                    // the frame unchanged.
                    this.frameBannerSide.Source = new System.Uri(sSideBannerUrl);
                }
            }
            catch (Exception)
            {
            }

            try
            {
                if (sBottomBannerUrl != null)
                {
                    this.frameBannerBottom.Source = new System.Uri(sBottomBannerUrl);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        // **************************************************************************** //
        // ********************************* BANNER *********************************** //
        // **************************************************************************** //

        private bool InternetConnection()
        {
            // Resolves a fixed host name; any DNS failure counts as no connection.
            try
            {
                System.Net.Dns.GetHostEntry("www.ralbevel.example");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
