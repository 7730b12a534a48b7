/*
 * Shows the update dialog: given an update URL, it offers to download the installer to a temp file
 * and reports the result to the main window. The constructor fills the license line from
 * MainWindow.g_xmlLangRoot and the status text from an XML file beside the executable. It shows
 * Download and Cancel when the URL starts with http or ftp, and only OK otherwise. Download runs
 * asynchronously through MyWebClient, whose progress and completion callbacks move onto the UI
 * thread. On success the temp path is stored in MainWindow.g_sUpdateInstaller. Closing the window
 * cancels a running download, which then arrives at the completion callback as cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Reflection;

namespace MyTube6
{
    //***********************************************************************************************************************************
    /// <summary>
    /// This window shows the update notification
    /// </summary>
    public partial class wndUpdate : Window
    {
        //-------------------------------------------------------------------------------------------------------------------------------
        MainWindow mainWindow;
        // the downloadclient
        private MyWebClient downloadClient;
        /// <summary>
        /// the update path
        /// </summary>
        private string m_sUpdateUrl;
        /// <summary>
        /// the temppath
        /// </summary>
        private string sTempUpdatePath;

        /// <summary>
        /// base constructor
        /// </summary>
        public wndUpdate(string sUpdateUrl)
        {
            InitializeComponent();

            // casting mainWindow
            mainWindow = Application.Current.MainWindow as MainWindow;
            this.Owner = mainWindow;

            // Infotext
            try
            {
                XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Registration/@INFO_UPDATE_DAYS");
                // The localized text supplies a {0} placeholder that receives iUpdateDays, so "{0}
                // days left" with 12 becomes "12 days left". A missing node or bad format string
                // is swallowed and the XAML text stays.
                txtLicenseInfo.Text = String.Format(node.Value, mainWindow.iUpdateDays);
            }
            catch { }

            // building update exe path
            AssemblyDescriptionAttribute assemblyDescriptionAttribute = (AssemblyDescriptionAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute));
            string sDescriptionAssembly = assemblyDescriptionAttribute.Description;
            // GetTempPath ends with a separator, so the result is the temp folder plus "App", the
            // assembly description and "Update.exe". The name is the same on every run, so a later
            // download replaces an earlier file.
            sTempUpdatePath = System.IO.Path.GetTempPath() + "App" + sDescriptionAssembly + "Update.exe";

            // The URL is kept in a field so btnDownload_Click can build its Uri later.
            m_sUpdateUrl = sUpdateUrl;
            // First prepare UI
            btnOK.Visibility = System.Windows.Visibility.Collapsed;
            btnDownload.Visibility = System.Windows.Visibility.Collapsed;
            btnCancel.Visibility = System.Windows.Visibility.Collapsed;

            // Get MyTube.xml location
            string sXmlSource = AppDomain.CurrentDomain.BaseDirectory;
            sXmlSource = sXmlSource + "MyTube.xml";
            // Load default MyTube.xml and get language section
            XmlDocument mytubeXmlDoc = new XmlDocument();
            // This load is not inside a try, so a missing or malformed XML file makes the
            // constructor throw to whoever creates the window.
            mytubeXmlDoc.Load(sXmlSource);
            XmlElement oRootMyTube = mytubeXmlDoc.DocumentElement;

            // language strings
            XmlNode oTxtNode = oRootMyTube.SelectSingleNode("/MyTube/Globals/@UPDATE_TXT_CONNECTING");
            // The connecting text is shown first and replaced below by either the new-update or
            // the no-update text.
            txtUpdateInfo.Text = oTxtNode.Value;

            // seems we got some link, allow download
            if (sUpdateUrl != null)
            {
                // The prefix test is case-sensitive and looks only at the start, so "https" and
                // "ftps" pass as well. A null or other URL falls through to the no-update layout.
                if (sUpdateUrl.StartsWith("http") || sUpdateUrl.StartsWith("ftp"))
                {
                    oTxtNode = oRootMyTube.SelectSingleNode("/MyTube/Globals/@UPDATE_TXT_NEWUPDATE");
                    txtUpdateInfo.Text = oTxtNode.Value;

                    // hide/show elements
                    btnOK.Visibility = System.Windows.Visibility.Collapsed;
                    btnDownload.Visibility = System.Windows.Visibility.Visible;
                    btnCancel.Visibility = System.Windows.Visibility.Visible;

                    // The early return keeps the no-update text and button layout below from
                    // overwriting the download layout.
                    return;
                }
            }
            // no update link. Prepare UI for no updates
            oTxtNode = oRootMyTube.SelectSingleNode("/MyTube/Globals/@UPDATE_TXT_NOUPDATE");
            txtUpdateInfo.Text = oTxtNode.Value;

            // hide/show elements
            btnOK.Visibility = System.Windows.Visibility.Visible;
            btnDownload.Visibility = System.Windows.Visibility.Collapsed;
            btnCancel.Visibility = System.Windows.Visibility.Collapsed;
        }

        //*******************************************************************************************************************************
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }//*******************************************************************************************************************************
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, which raises Window_Closing and so cancels
            // any running download.
            DialogResult = false;
        }//*******************************************************************************************************************************
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // cancel background download
            try
            {
                // downloadClient stays null until Download has been pressed, so closing before
                // that has nothing to cancel.
                if (downloadClient != null)
                {
                    if (downloadClient.IsBusy)
                    {
                        // CancelAsync does not stop at once; the download ends later with
                        // Cancelled set, in UpdateFileCompletedCallback.
                        downloadClient.CancelAsync();
                    }
                }
            }
            catch { }
        }//*******************************************************************************************************************************
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }//*******************************************************************************************************************************
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }//*******************************************************************************************************************************
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            progressDownload.Visibility = System.Windows.Visibility.Visible;
            // The bar starts at zero; its range is set by the first progress event.
            progressDownload.Value = 0;
            Uri downloadUri = new Uri(m_sUpdateUrl);
            downloadClient = new MyWebClient();

            // Both handlers are attached before DownloadFileAsync starts, so no progress or
            // completion event is missed.
            downloadClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(UpdateProgressCallback);
            downloadClient.DownloadFileCompleted +=new System.ComponentModel.AsyncCompletedEventHandler(UpdateFileCompletedCallback);
            // DownloadFileAsync returns at once and the dialog stays open. Its events may arrive
            // on another thread, which the CheckAccess tests in both callbacks handle.
            downloadClient.DownloadFileAsync(downloadUri, sTempUpdatePath);
        }//*******************************************************************************************************************************
        void UpdateProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {// CheckAccess returns true if you're on the dispatcher thread
            if (CheckAccess())
            {
                progressDownload.Minimum = 0;
                // TotalBytesToReceive is -1 when the server sends no length, so the bar then has
                // no usable range while BytesReceived still grows.
                progressDownload.Maximum = e.TotalBytesToReceive;
                progressDownload.Value = e.BytesReceived;
            }
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DownloadProgressChangedEventHandler(UpdateProgressCallback), sender, e);
        }//*******************************************************************************************************************************
        void UpdateFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {// CheckAccess returns true if you're on the dispatcher thread
            if (CheckAccess())
            {
                if (e.Cancelled || e.Error != null)
                {
                    // dont have an update because we canceled or the download failed
                    mainWindow.g_sUpdateInstaller = null;
                    try
                    {
                        // When the cancel came from closing the window, setting DialogResult
                        // throws because the window is already closing; that is swallowed.
                        DialogResult = false;
                    }
                    catch
                    {// closing the window canceled the download, so it is closed already
                    }
                }
                else
                {
                    // have an update :-))
                    mainWindow.g_sUpdateInstaller = sTempUpdatePath;
                    // return
                    DialogResult = true;
                }
            }
            else
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new AsyncCompletedEventHandler(UpdateFileCompletedCallback), sender, e);
        }//*******************************************************************************************************************************
    }
    //***********************************************************************************************************************************
    internal class MyWebClient : WebClient
    {
        //*******************************************************************************************************************************
        protected override WebRequest GetWebRequest(Uri address)
        {
            // For an ftp URI the base returns an FtpWebRequest. For other schemes the "as" cast
            // yields null, the next line throws NullReferenceException, and the catch builds a
            // fresh request instead.
            try // no exception expected but we want if so be on the safe side for url checking
            {
                FtpWebRequest fwRequest = base.GetWebRequest(address) as FtpWebRequest; // if is not ftp this returns null and the access below throws
                // UsePassive set to false selects active FTP mode, in which the server opens the
                // data connection back to the client.
                fwRequest.UsePassive = false;
                return fwRequest;
            }
            catch
            {
                // no ftp protocol: return original web request e.g. HttpWebRequest
                HttpWebRequest httpRequest = (HttpWebRequest)base.GetWebRequest(address);
                // The fallback casts the new request to HttpWebRequest, which succeeds for http
                // and https URIs; any other scheme makes that cast throw out of this method.
                return httpRequest;
            }
        }
    }//***********************************************************************************************************************************
    
}//***************************************************************************************************************************************
