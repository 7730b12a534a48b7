/*
 * Shows, as a dialog owned by the main window, whether the main window's video-sites updater found
 * a new version, and turns that flag into the dialog result. The constructor reads the flag and
 * picks the localized text; the buttons only close the window with a result. Any failure while
 * reading leaves the text as the XAML sets it.
 */
using System;
using System.Windows;
using System.Xml;

namespace MyTube6
{
    //***********************************************************************************************************************************
    /// <summary>
    /// This window shows the result of the video sites update check
    /// </summary>
    public partial class wndPortalParser : Window
    {
        //-------------------------------------------------------------------------------------------------------------------------------
        MainWindow mainWindow;
        /// <summary>
        /// true when the update check found a new version
        /// </summary>
        private bool bNewVersion;

        /// <summary>
        /// base constructor
        /// </summary>
        public wndPortalParser()
        {
            InitializeComponent();

            // casting mainWindow
            mainWindow = Application.Current.MainWindow as MainWindow;
            // Ties the dialog to the main window so it stays in front of it and is closed along
            // with it.
            this.Owner = mainWindow;

            // language strings
            try
            {
                // Read before the language lookups, so a missing text node still leaves the flag
                // set, while a missing updater leaves it false and makes OK return false.
                bNewVersion = mainWindow.videoSitesUpdater.bNewVersion;
                if (bNewVersion)
                {
                    XmlNode oTxtNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Globals/@UPDATE_TXT_NEWUPDATE");
                    // The new version number follows the localized text after a space.
                    txtUpdateInfo.Text = oTxtNode.Value + " " + mainWindow.videoSitesUpdater.sNewVersion;
                }
                else
                {
                    XmlNode oTxtNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Globals/@UPDATE_TXT_NOUPDATE");
                    txtUpdateInfo.Text = oTxtNode.Value;
                }
            }
            catch { }
        }

        //*******************************************************************************************************************************
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is no longer
                // pressed, which the empty catch absorbs.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }//*******************************************************************************************************************************
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return this value; it
            // throws if the window was opened with Show instead of ShowDialog.
            DialogResult = false;
        }//*******************************************************************************************************************************
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // only a new version restarts the application
            DialogResult = bNewVersion;
        }//*******************************************************************************************************************************
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }//*******************************************************************************************************************************
    }
}
