/*
 * Lets the user choose which offered video profiles to download. The constructor walks the profile
 * links in MainWindow.g_sProfileArray and derives a display name and a file name from each. Only
 * links whose file is not yet in the per-user Profiles\Video folder under application data are
 * listed, as pre-checked check boxes. The info text comes from an XML file beside the executable,
 * using a different attribute, and with OK disabled, when nothing new is found. On OK, each
 * checked box's link, kept in its Tag, is downloaded into that same folder with the profile
 * credentials held by the main window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;

namespace MyTube6
{
    //*********************************************************************************************************************************************************************
    /// <summary>
    /// Search for new profiles
    /// </summary>
    public partial class wndProfileSearch : Window
    {
        //-------------------------------------------------------------------------------------------------------------------------------
        MainWindow mainWindow;

        //******************************************************************************************************************
        /// <summary>
        /// base constructor
        /// </summary>
        public wndProfileSearch()
        {
            InitializeComponent();
            // casting mainWindow
            mainWindow = Application.Current.MainWindow as MainWindow;
            this.Owner = mainWindow;

            // cleanup Listbox
            listboxProfileEntries.Items.Clear();
            // A null array leaves the list empty, which leads to the no-new-profiles branch below.
            if (mainWindow.g_sProfileArray != null)
            {
                for (int i = 0; i < mainWindow.g_sProfileArray.Length; i++)
                {
                    CheckBox cbItem = new CheckBox();
                    //check if this isn't alread on the target (= downloaded before = next search = not new)
                    string file = mainWindow.g_sProfileArray[i];
                    // This keeps everything after the last slash, so ".../Sports_Clips.xml"
                    // becomes "Sports_Clips.xml". With no slash, LastIndexOf gives -1, plus 1 is
                    // 0, so nothing is removed and the whole string is kept.
                    string searchFileName = file.Remove(0, file.LastIndexOf("/") + 1);

                    //refine name
                    try
                    {
                        // The display name is derived from the same tail, so "Sports_Clips.xml"
                        // shows as "Sports Clips". Replace removes every ".xml" occurrence, not
                        // only a trailing one.
                        file = file.Remove(0, file.LastIndexOf("/") + 1);
                        file = file.Replace(".xml", "");
                        file = file.Replace("_", " ");
                    }
                    catch
                    {
                    }
                    cbItem.Content = file; // showable name
                    // The full link is kept in Tag so btnOK_Click can read it back and pass it to
                    // downloadFileFromFtp.
                    cbItem.Tag = mainWindow.g_sProfileArray[i]; // profile link
                    // Every new profile starts selected, so pressing OK without changes downloads
                    // all of them.
                    cbItem.IsChecked = true; //select
                    cbItem.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 51, 51, 51));
                    cbItem.Padding = new Thickness(4, 0, 0, 0);

                    // path for profile download/check
                    string targetFileDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData); // GeneralDir
                    System.Reflection.AssemblyTitleAttribute assemblyAttr = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
                    string sName = assemblyAttr.Title;
                    // This folder must match the one downloadFileFromFtp writes to. Otherwise,
                    // profiles already downloaded would be offered again as new.
                    targetFileDir = targetFileDir + "\\Ralbevel Media\\" + sName + "\\Profiles\\Video\\";
                    //check for existance
                    System.IO.FileInfo checkFile = new System.IO.FileInfo(targetFileDir + searchFileName);                        
                    // Existing files are skipped, so after a download a new search lists only the
                    // profiles still missing.
                    if (!checkFile.Exists)
                    {
                        //only add non existing (=not downloaded=new)
                        listboxProfileEntries.Items.Add(cbItem);
                    }
                }
            }

            // An item count is never negative, so this branch means the list is empty.
            if (listboxProfileEntries.Items.Count <= 0) //handle zero request differend
            {//bye
                // With nothing listed, OK is disabled and only close or cancel remain.
                btnOK.IsEnabled = false;

                try
                {
                    string sXmlSource = AppDomain.CurrentDomain.BaseDirectory;
                    sXmlSource = sXmlSource + "MyTube.xml";
                    // Load default MyTube.xml and get language section
                    XmlDocument mytubeXmlDoc = new XmlDocument();
                    // XmlDocument.Load throws when the file is missing or malformed. The catch
                    // then leaves txtInfo with the text it already had.
                    mytubeXmlDoc.Load(sXmlSource);
                    XmlElement oRootMyTube = mytubeXmlDoc.DocumentElement;

                    // language strings
                    XmlNode oTxtNode = oRootMyTube.SelectSingleNode("/MyTube/V6/@TXT_NO_NEW_PROFILES");
                    // SelectSingleNode returns null for a missing attribute, so reading Value
                    // throws and the same catch applies.
                    txtInfo.Text = oTxtNode.Value;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // At least one new profile is listed, so OK is enabled to start the downloads.
                btnOK.IsEnabled = true;

                try
                {
                    string sXmlSource = AppDomain.CurrentDomain.BaseDirectory;
                    sXmlSource = sXmlSource + "MyTube.xml";
                    // Load default MyTube.xml and get language section
                    XmlDocument mytubeXmlDoc = new XmlDocument();
                    mytubeXmlDoc.Load(sXmlSource);
                    XmlElement oRootMyTube = mytubeXmlDoc.DocumentElement;

                    // language strings
                    XmlNode oTxtNode = oRootMyTube.SelectSingleNode("/MyTube/V6/@TXT_NEW_PROFILES");
                    // The "new profiles" text is read the same way as the empty-list text, with
                    // the same fallback on any failure.
                    txtInfo.Text = oTxtNode.Value;
                }
                catch (Exception)
                {
                }
            }

        }
        //******************************************************************************************************************
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is not pressed at the moment of the call;
                // that case is swallowed.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }//******************************************************************************************************************
        private void FindNotifierPosition()
        {
        }//************************************************************************************************************************************************************************************
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes a window shown with ShowDialog and makes that
            // call return false.
            this.DialogResult = false;
        }//*******************************************************************************************************************************
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {//download all checked entries
            // Downloads run one after another on the UI thread, so the window stays unresponsive
            // until every checked profile has been attempted.
            for (int i = 0; i < listboxProfileEntries.Items.Count; i++)
            {
                string checkLink = (String)((CheckBox)listboxProfileEntries.Items[i]).Tag;
                // IsChecked is a nullable bool, so the comparison with true treats the
                // indeterminate state as unchecked.
                if (((CheckBox)listboxProfileEntries.Items[i]).IsChecked == true)
                {
                    downloadFileFromFtp(checkLink);
                }
            }

            try
            {
                // DialogResult can only be set on a window opened with ShowDialog; otherwise it
                // throws InvalidOperationException, and the catch falls back to Close.
                this.DialogResult = true;
            }
            catch
            {//no modal dialog -> no close -> fly home
                this.Close(); 
            }
            

        }//************************************************************************************************************************************************************************************
        void downloadFileFromFtp(string input)
        {
            // A new WebClient is created per profile and given the main window's m_sProfileUser
            // and m_sProfilePw. It serves FTP and HTTP links alike.
            System.Net.WebClient request = new System.Net.WebClient();
            request.Credentials = new System.Net.NetworkCredential(mainWindow.m_sProfileUser, mainWindow.m_sProfilePw);
            try
            {
                string targetFileDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData); // GeneralDir
                System.Reflection.AssemblyTitleAttribute assemblyAttr = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
                string sName = assemblyAttr.Title;
                targetFileDir = targetFileDir + "\\Ralbevel Media\\" + sName + "\\Profiles\\Video\\";
                // The target file name is the link's tail after the last slash. This is the same
                // derivation as searchFileName in the constructor, so the existence check there
                // matches what lands here.
                string sTargetFilePath = targetFileDir + input.Remove(0, input.LastIndexOf("/") + 1);
                // DownloadFile is synchronous and overwrites an existing file. A network,
                // credential or missing-folder error is swallowed, so one failed profile does not
                // stop the others.
                request.DownloadFile(new Uri(input), sTargetFilePath);
            }
            catch
            {
            }
        }//************************************************************************************************************************************************************************************
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the dialog with a false result, like the close button, and downloads
            // nothing.
            this.DialogResult = false;
        }//************************************************************************************************************************************************************************************
    }//*********************************************************************************************************************************************************************
}//*************************************************************************************************************************************************************************
