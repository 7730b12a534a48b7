using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Xml;

using Forms = System.Windows.Forms;

using HDX4VideoSites.VideoSites2;


namespace MyTube6
{
    public partial class ucAbout : UserControl
    {
        private MainWindow mainWindow;

        public ucAbout()
        {
            InitializeComponent();
            
            // The cast yields null if the application's main window is not a MainWindow, and every
            // later member access through this field depends on it.
            mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        }

        public void InitControl()
        {
            // The trademark text shown here is also what the txtLink click handler later hands to
            // Process.Start as a file name.
            System.Reflection.AssemblyTrademarkAttribute trademarkAttribute = (System.Reflection.AssemblyTrademarkAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTrademarkAttribute));
            txtLink.Text = trademarkAttribute.Trademark;

            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            txtProduct.Text = titleAttribute.Title;

            // The assembly version is only a fallback: when GetInstallVersion returns a non-null
            // string, that string replaces it in the same text box.
            txtVersionNr.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (mainWindow.appHelper.GetInstallVersion() != null)
            {
                txtVersionNr.Text = mainWindow.appHelper.GetInstallVersion();
            }

            // The core is constructed with false only so its AssemblyVersion can be read for
            // display.
            VideoSites2Core vs2 = new VideoSites2Core(false);
            txtVideoSitesVersionNr.Text = vs2.AssemblyVersion;

            System.Reflection.AssemblyCopyrightAttribute copyrightAttribute = (System.Reflection.AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
            txtCopyright.Text = copyrightAttribute.Copyright;
        }


        public void CloseControl()
        {
        }

        private void btnVideoSitesUpdate_Click(object sender, RoutedEventArgs e)
        {

            // A zero day count blocks the action; the message is the language entry at
            // /MyTube/Registration/@INFO_UPDATE_DAYS, with the count substituted for its {0}
            // placeholder.
            if (mainWindow.iUpdateDays == 0)
            {
                wndMessage msg = new wndMessage();
                // If the language node is missing or the format fails, the exception is swallowed
                // and the dialog still opens without that text.
                try
                {
                    XmlNode xnLangMsg = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Registration/@INFO_UPDATE_DAYS");
                    msg.SetText(string.Format(xnLangMsg.Value, mainWindow.iUpdateDays));
                }
                catch { }
                msg.ShowDialog();
                return;
            }

            // The manual flag is set to true before the check starts; the other update button sets
            // no such flag.
            mainWindow.bManualVideoSitesUpdate = true;
            mainWindow.videoSitesUpdater.RunUpdateCheck();
        }

        private void btnMyTubeUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same zero-day gate and message as the video-sites button; otherwise the
            // main window's own update check runs.
            if (mainWindow.iUpdateDays == 0)
            {
                wndMessage msg = new wndMessage();
                try
                {
                    XmlNode xnLangMsg = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Registration/@INFO_UPDATE_DAYS");
                    msg.SetText(string.Format(xnLangMsg.Value, mainWindow.iUpdateDays));
                }
                catch { }
                msg.ShowDialog();
                return;
            }
            mainWindow.RunUpdateCheck();
        }

        private void btnSearchProfiles_Click(object sender, RoutedEventArgs e)
        {
            if (mainWindow.iUpdateDays == 0)
            {
                wndMessage msg = new wndMessage();
                try
                {
                    XmlNode xnLangMsg = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Registration/@INFO_UPDATE_DAYS");
                    msg.SetText(string.Format(xnLangMsg.Value, mainWindow.iUpdateDays));
                }
                catch { }
                msg.ShowDialog();
                return;
            }

            // The automatic-search flag is cleared first, so RunProfileCheck starts with
            // bAutoProfileSearch false.
            mainWindow.bAutoProfileSearch = false;
            mainWindow.RunProfileCheck();
        }

        private void txtLink_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Launches whatever the trademark text holds; any failure, such as text that is not a
            // launchable target, is ignored silently.
            try
            {
                System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
                myProcess.StartInfo.FileName = txtLink.Text;
                myProcess.Start();
            }
            catch { }
        }

        private void txtLinkSAD_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens a fixed address, and start errors are ignored.
                System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
                myProcess.StartInfo.FileName = "http://www.partner-product.example/";
                myProcess.Start();
            }
            catch { }
        }

        private void btnLicenseManager_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog is modal, so this handler returns only after the license window closes.
            wndLicenseManager LicenseManager = new wndLicenseManager();
            LicenseManager.ShowDialog();
        }
    }
}
