/*
 * Builds lists of video and audio conversion profiles from XML files in the user's
 * application-data folder, loads the checked profile's values into combo boxes and sliders, and
 * writes edited values back into the same XML file when saved. InitControl must run first: it sets
 * the profile folder that the fill methods read, fills both panels, then restores checkbox states,
 * the encrypted login fields and the last chosen profile positions from a per-user registry key,
 * which CloseControl writes back. Each profile button carries its XML file path in Tag, and that
 * Tag links the lists to the Load, Save and channel-change methods. While gridSettingsOverlay is
 * visible, clicks select the first profile button rather than the clicked one, and SetFreeProfiles
 * forces an audio profile whose name contains "mp3". The chosen profile name, with a "|Video" or
 * "|Audio" suffix, is also written into the main window's convert list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Win32;

namespace MyTube6
{
    public partial class ucSettings : UserControl
    {
        /// <summary>
        /// Key handed to Encryption both when CloseControl encrypts the login fields and when
        /// InitControl decrypts them, so both sides must use the same value or the stored fields
        /// can no longer be read back.
        /// </summary>
        private const string c_sCryptKey = "CRYPT_KEY_PLACEHOLDER";

        /// <summary>
        /// Taken once in the constructor and used to reach the convert list, the language XML and
        /// the register control; if the application's main window is not a MainWindow, the as cast
        /// leaves this null and those uses throw.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Null until InitControl sets it to a folder path ending in "Profiles\\"; the fill methods
        /// append "Video\\" or "Audio\\" to it.
        /// </summary>
        private string stdProfilePath;

        /// <summary>
        /// Display text of the checked video button, read from the TextBlock inside it, and the
        /// text later placed in the convert list.
        /// </summary>
        public string g_sVideoProfileName;
        public string g_sAudioProfileName;
        /// <summary>
        /// Path of the profile last chosen by a click handler; it keeps its value between clicks,
        /// so a click that selects nothing new reloads the previous path.
        /// </summary>
        private string sVideoProfilePath = null;
        private string sAudioProfilePath = null;
        private bool bProfileLoaded = false;

        public ucSettings()
        {
            InitializeComponent();
            mainWindow = Application.Current.MainWindow as MainWindow;
        }

        #region Init Control
        public void InitControl()
        {
            // ApplicationData is the roaming per-user folder, so each Windows user has a separate
            // profile folder.
            stdProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // The assembly title names both the profile folder and the registry key, so changing
            // the title moves both stores at once.
            AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            string sAssemblyTitle = assemblyTitle.Title;

            stdProfilePath += "\\Ralbevel Media\\" + sAssemblyTitle + "\\Profiles\\";

            DirectoryInfo profileDir = new DirectoryInfo(stdProfilePath);
            // With no folder, the method shows a message and returns before the lists are filled
            // and before any registry value is read, so the control stays empty.
            if (!profileDir.Exists)
            {
                MessageBox.Show("ERROR: Profiles not found");
                return;
            }

            // Both panels must be filled before the stored profile positions are restored below,
            // because those positions are indices into the panels' children.
            FillVideoProfileList();
            FillAudioProfileList();

            string sRegKey = "Software\\Ralbevel Media\\" + assemblyTitle.Title + "\\Settings";
            // OpenSubKey returns null when the key does not exist yet, as on first run; each
            // GetValue below then throws, the empty catches swallow it and the profile sections
            // fall back to the first button.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(sRegKey);

            try
            {
                // GetValue returns an object that unboxes to int for the DWord values CloseControl
                // writes; a missing value is null, the cast throws, and both checkboxes keep their
                // defaults because the second line is never reached.
                checkBoxAutoUpdate.IsChecked = IntToBool((int)rk.GetValue("cbAutoUpdate"));
                checkBoxProfileSearch.IsChecked = IntToBool((int)rk.GetValue("cbProfileSearch"));
            }
            catch (Exception) { }

            try
            {
                // Both values are read and decrypted before either box is set, so a failure on
                // either one leaves both fields as they were.
                string sEncNicoUsername = (string)rk.GetValue("NicoUsername");
                string sEncNicoPassword = (string)rk.GetValue("NicoPassword");
                string sNicoUsername = Encryption.DecryptString(sEncNicoUsername, c_sCryptKey);
                string sNicoPassword = Encryption.DecryptString(sEncNicoPassword, c_sCryptKey);

                txtBox_NicoEmailAddress.Text = sNicoUsername;
                pwd_NicoPassword.Password = sNicoPassword;
            }
            catch (Exception) { }

            #region Set Profiles
            try
            {
                // The stored index counts every child of the panel, letter headers and separators
                // included, matching how CloseControl counts; if it points at a header or past the
                // end, the cast throws and the fallback below runs.
                int i = (int)rk.GetValue("iVideoProfile");
                ((ToggleButton)panelVideoProfiles.Children[i]).IsChecked = true;
                g_sVideoProfileName = ((TextBlock)((ToggleButton)panelVideoProfiles.Children[i]).Content).Text;
                LoadVideoProfile((string)((ToggleButton)panelVideoProfiles.Children[i]).Tag);
            }
            catch (Exception) {
                // Fallback walk: header TextBlocks and separator Rectangles fail the ToggleButton
                // cast and are skipped, so the first real button is checked and loaded. Example:
                // children [TextBlock "A", ToggleButton, ...] fails at 0 and selects the button at
                // 1.
                for (int i = 0; i < panelVideoProfiles.Children.Count; i++)
                {
                    try
                    {
                        ((ToggleButton)panelVideoProfiles.Children[i]).IsChecked = true;
                        g_sVideoProfileName = ((TextBlock)((ToggleButton)panelVideoProfiles.Children[i]).Content).Text;
                        LoadVideoProfile((string)((ToggleButton)panelVideoProfiles.Children[i]).Tag);
                        break;
                    }
                    catch (Exception) { }
                }
            }
            
            // Same restore and fallback as the video block, applied to the audio panel with the
            // iAudioProfile value.
            try
            {
                int i = (int)rk.GetValue("iAudioProfile");
                ((ToggleButton)panelAudioProfiles.Children[i]).IsChecked = true;
                g_sAudioProfileName = ((TextBlock)((ToggleButton)panelAudioProfiles.Children[i]).Content).Text;
                LoadAudioProfile((string)((ToggleButton)panelAudioProfiles.Children[i]).Tag);
            }
            catch (Exception) {
                for (int i = 0; i < panelAudioProfiles.Children.Count; i++)
                {
                    try
                    {
                        ((ToggleButton)panelAudioProfiles.Children[i]).IsChecked = true;
                        g_sAudioProfileName = ((TextBlock)((ToggleButton)panelAudioProfiles.Children[i]).Content).Text;
                        LoadAudioProfile((string)((ToggleButton)panelAudioProfiles.Children[i]).Tag);
                        break;
                    }
                    catch (Exception) { }
                }
            }
            #endregion

            // The key is closed only when OpenSubKey found it; a null key was never opened.
            if (rk != null) rk.Close();
        }
        #endregion

        #region Close Control
        /// <summary>
        /// Counterpart of InitControl: writes the same value names under the same key so the next
        /// InitControl can restore them.
        /// </summary>
        public void CloseControl()
        {
            AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));

            string sRegKey = "Software\\Ralbevel Media\\" + assemblyTitle.Title + "\\Settings";
            // CreateSubKey opens the key or creates it, so writing also works on first run when
            // InitControl found no key.
            RegistryKey rkUser = Registry.CurrentUser.CreateSubKey(sRegKey);

            try
            {
                // Casting the nullable IsChecked to bool throws if a checkbox is in its
                // indeterminate state; the catch then skips both checkbox values.
                rkUser.SetValue("cbAutoUpdate", BoolToInt((bool)checkBoxAutoUpdate.IsChecked), RegistryValueKind.DWord);
                rkUser.SetValue("cbProfileSearch", BoolToInt((bool)checkBoxProfileSearch.IsChecked), RegistryValueKind.DWord);
            }
            catch (Exception) { }

            try
            {
                string sNicoUsername = txtBox_NicoEmailAddress.Text;
                string sNicoPassword = pwd_NicoPassword.Password;

                // Both fields are encrypted before anything is written, so a failure during
                // encryption stores neither of them.
                string sEncNicoUsername = Encryption.EncryptString(sNicoUsername, c_sCryptKey);
                string sEncNicoPassword = Encryption.EncryptString(sNicoPassword, c_sCryptKey);

                rkUser.SetValue("NicoUsername", sEncNicoUsername);
                rkUser.SetValue("NicoPassword", sEncNicoPassword);
            }
            catch (Exception) { }

            try
            {
                // Counts all children before the first checked ToggleButton, headers and
                // separators included, so the stored number matches the positions InitControl
                // reads. Example: [TextBlock, ToggleButton, ToggleButton checked] stores 2. With
                // none checked, i ends at Children.Count, which InitControl finds out of range and
                // replaces with the first button.
                int i = 0;
                foreach (var item in panelVideoProfiles.Children)
                {
                    if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                        break;
                    i++;
                }
                rkUser.SetValue("iVideoProfile", i, RegistryValueKind.DWord);
            }
            catch (Exception) { }

            try
            {
                int i = 0;
                foreach (var item in panelAudioProfiles.Children)
                {
                    if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                        break;
                    i++;
                }
                rkUser.SetValue("iAudioProfile", i, RegistryValueKind.DWord);
            }
            catch (Exception) { }
            rkUser.Close();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Zero maps to false and every other value to true, matching the 0 or 1 that BoolToInt
        /// writes.
        /// </summary>
        private bool IntToBool(int i)
        {
            if (i == 0)
                return false;
            return true;
        }

        private int BoolToInt(bool b)
        {
            if (b == false)
                return 0;
            return 1;
        }

        /// <summary>
        /// Acts only while the overlay is visible: unchecks every audio button, then checks the
        /// first one whose name contains "mp3" in any letter case, sends it to the convert list and
        /// loads it. If no name matches, every audio button stays unchecked. Headers fail the cast
        /// and are skipped.
        /// </summary>
        public void SetFreeProfiles()
        {
            if (gridSettingsOverlay.Visibility == System.Windows.Visibility.Visible)
            {
                foreach (var item in panelAudioProfiles.Children)
                {
                    if (item.GetType() == typeof(ToggleButton))
                        ((ToggleButton)item).IsChecked = false;
                }
                for (int i = 0; i < panelAudioProfiles.Children.Count; i++)
                {
                    try
                    {
                        string sProfileName = ((TextBlock)((ToggleButton)panelAudioProfiles.Children[i]).Content).Text;
                        if (sProfileName.ToLower().Contains("mp3"))
                        {
                            ((ToggleButton)panelAudioProfiles.Children[i]).IsChecked = true;
                            g_sAudioProfileName = ((TextBlock)((ToggleButton)panelAudioProfiles.Children[i]).Content).Text;
                            mainWindow.ctrlConvertList.txtConvertFormat.Text = g_sAudioProfileName + "|Audio";
                            LoadAudioProfile((string)((ToggleButton)panelAudioProfiles.Children[i]).Tag);
                            break;
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        #endregion

        #region Profile Lists
        /// <summary>
        /// For each XML file, the root's sName attribute becomes the button text and the full path
        /// becomes its Tag. Files are grouped by the uppercase first letter of the file name, in
        /// the order GetFiles returns them: when the letter changes, a separator (except before the
        /// first group) and a letter header are added. Example: "avi.xml", "Avi2.xml", "mp4.xml"
        /// give header A, two buttons, a separator, header M, one button.
        /// </summary>
        private void FillVideoProfileList()
        {
            // Starts as "?", which Windows file names cannot begin with, so the first file always
            // opens a new group.
            string sIndex = "?";
            try
            {
                string sDirectory = stdProfilePath + "Video\\";
                DirectoryInfo directory = new DirectoryInfo(sDirectory);
                FileInfo[] fileInfo = directory.GetFiles("*.xml");
                int iCount = 0;

                foreach (FileInfo file in fileInfo)
                {
                    string xmlFilePath = sDirectory + file.Name;

                    #region Load Profile
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, Load does not fetch external resources such as DTDs named
                    // in the file.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(xmlFilePath);

                    XmlElement xmlRoot = xmlDoc.DocumentElement;
                    XmlNode xmlValue = xmlRoot.SelectSingleNode("@sName");
                    // A file without an sName attribute makes Value throw; the outer catch then
                    // ends the whole fill, keeping only the buttons added so far.
                    string sProfileName = xmlValue.Value;
                    #endregion

                    if (!file.Name.ToUpper().StartsWith(sIndex))
                    {
                        if (iCount != 0)
                        {
                            Rectangle separator = new Rectangle();
                            separator.Fill = Brushes.DarkGray;
                            separator.Width = 160;
                            separator.Height = 1;
                            separator.Margin = new Thickness(8, 0, 8, 0);
                            panelVideoProfiles.Children.Add(separator);
                        }

                        // Remove(1) keeps only the first character, which becomes both the group
                        // key and the header text.
                        sIndex = file.Name.ToUpper().Remove(1);
                        TextBlock indexBlock = new TextBlock();
                        indexBlock.Text = sIndex;
                        indexBlock.Width = 160;
                        indexBlock.Height = 31;
                        indexBlock.FontSize = 18;
                        indexBlock.FontWeight = FontWeights.Medium;
                        indexBlock.Margin = new Thickness(8, 4, 4, 0);

                        if (iCount == 0)
                            indexBlock.Margin = new Thickness(8, 5, 4, 0);
                        
                        panelVideoProfiles.Children.Add(indexBlock);
                    }

                    ToggleButton itemButton = new ToggleButton();
                    // The handler reads Tag to find which file to load, so Tag must stay the full
                    // file path.
                    itemButton.Click += new RoutedEventHandler(VideoProfileItem_Click);
                    itemButton.Width = 160;
                    itemButton.Height = 32;
                    itemButton.HorizontalContentAlignment = HorizontalAlignment.Left;
                    itemButton.Margin = new Thickness(4, 2, 4, 2);


                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = sProfileName;
                    textBlock.Margin = new Thickness(4, 0, 0, 0);
                    textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    itemButton.Content = textBlock;
                    itemButton.Tag = xmlFilePath;

                    // FindResource throws when the style is missing, and the outer catch then
                    // stops the fill at that file.
                    itemButton.Style = (Style)this.FindResource("PortalButtonStyle");
                    panelVideoProfiles.Children.Add(itemButton);
                    iCount++;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same grouping and button building as the video list, reading the Audio folder and wiring
        /// AudioProfileItem_Click.
        /// </summary>
        private void FillAudioProfileList()
        {
            string sIndex = "?";
            try
            {
                string sDirectory = stdProfilePath + "Audio\\";
                DirectoryInfo directory = new DirectoryInfo(sDirectory);
                FileInfo[] fileInfo = directory.GetFiles("*.xml");
                int iCount = 0;

                foreach (FileInfo file in fileInfo)
                {
                    string xmlFilePath = sDirectory + file.Name;

                    #region Load Profile
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(xmlFilePath);

                    XmlElement xmlRoot = xmlDoc.DocumentElement;
                    XmlNode xmlValue = xmlRoot.SelectSingleNode("@sName");
                    string sProfileName = xmlValue.Value;
                    #endregion

                    if (!file.Name.ToUpper().StartsWith(sIndex))
                    {
                        if (iCount != 0)
                        {
                            Rectangle separator = new Rectangle();
                            separator.Fill = Brushes.DarkGray;
                            separator.Width = 160;
                            separator.Height = 1;
                            separator.Margin = new Thickness(8, 0, 8, 0);
                            panelAudioProfiles.Children.Add(separator);
                        }

                        sIndex = file.Name.ToUpper().Remove(1);
                        TextBlock indexBlock = new TextBlock();
                        indexBlock.Text = sIndex;
                        indexBlock.Width = 160;
                        indexBlock.Height = 31;
                        indexBlock.FontSize = 18;
                        indexBlock.FontWeight = FontWeights.Medium;
                        indexBlock.Margin = new Thickness(8, 4, 4, 0);

                        if (iCount == 0)
                            indexBlock.Margin = new Thickness(8, 5, 4, 0);
                        
                        panelAudioProfiles.Children.Add(indexBlock);
                    }

                    ToggleButton itemButton = new ToggleButton();
                    itemButton.Click += new RoutedEventHandler(AudioProfileItem_Click);
                    itemButton.Width = 160;
                    itemButton.Height = 32;
                    itemButton.HorizontalContentAlignment = HorizontalAlignment.Left;
                    itemButton.Margin = new Thickness(4, 2, 4, 2);


                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = sProfileName;
                    textBlock.Margin = new Thickness(4, 0, 0, 0);
                    textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                    itemButton.Content = textBlock;
                    itemButton.Tag = xmlFilePath;

                    itemButton.Style = (Style)this.FindResource("PortalButtonStyle");
                    panelAudioProfiles.Children.Add(itemButton);
                    iCount++;
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Video Click-Event Handlers
        /// <summary>
        /// All buttons are unchecked first because separate ToggleButtons in a panel do not act as
        /// a group, and a click has already toggled the sender. With the overlay visible, the first
        /// ToggleButton in the panel is selected instead of the sender; otherwise the sender is
        /// checked. The convert list text changes only while that list is in video mode, and the
        /// chosen path is then loaded.
        /// </summary>
        private void VideoProfileItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement item in panelVideoProfiles.Children)
            {
                if (item.GetType() == typeof(ToggleButton))
                    ((ToggleButton)item).IsChecked = false;
            }

            if (gridSettingsOverlay.Visibility == System.Windows.Visibility.Visible)
            {
                for (int i = 0; i < panelVideoProfiles.Children.Count; i++)
                {
                    try
                    {
                        ((ToggleButton)panelVideoProfiles.Children[i]).IsChecked = true;
                        g_sVideoProfileName = ((TextBlock)((ToggleButton)panelVideoProfiles.Children[i]).Content).Text;
                        if (mainWindow.ctrlConvertList.BtnConvertVideo.IsChecked == true)
                            mainWindow.ctrlConvertList.txtConvertFormat.Text = g_sVideoProfileName + "|Video";
                        sVideoProfilePath = (string)((ToggleButton)panelVideoProfiles.Children[i]).Tag;
                    }
                    catch (Exception) { continue; }
                    break;
                }
            }
            else
            {
                if (sender.GetType() == typeof(ToggleButton))
                {
                    ((ToggleButton)sender).IsChecked = true;
                    g_sVideoProfileName = ((TextBlock)((ToggleButton)sender).Content).Text;
                    if (mainWindow.ctrlConvertList.BtnConvertVideo.IsChecked == true)
                        mainWindow.ctrlConvertList.txtConvertFormat.Text = g_sVideoProfileName + "|Video";
                    sVideoProfilePath = (string)((ToggleButton)sender).Tag;
                }
            }

            // When no path was ever set, LoadVideoProfile returns at its null check and the
            // controls keep their values.
            LoadVideoProfile(sVideoProfilePath);
        }
        #endregion

        #region Audio Click-Event Handlers
        /// <summary>
        /// Mirror of the video handler for the audio panel; the convert list text changes only
        /// while that list is in audio mode.
        /// </summary>
        private void AudioProfileItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement item in panelAudioProfiles.Children)
            {
                if (item.GetType() == typeof(ToggleButton))
                    ((ToggleButton)item).IsChecked = false;
            }

            if (gridSettingsOverlay.Visibility == System.Windows.Visibility.Visible)
            {
                for (int i = 0; i < panelAudioProfiles.Children.Count; i++)
                {
                    try
                    {
                        ((ToggleButton)panelAudioProfiles.Children[i]).IsChecked = true;
                        g_sAudioProfileName = ((TextBlock)((ToggleButton)panelAudioProfiles.Children[i]).Content).Text;
                        if (mainWindow.ctrlConvertList.BtnConvertAudio.IsChecked == true)
                            mainWindow.ctrlConvertList.txtConvertFormat.Text = g_sAudioProfileName + "|Audio";
                        sAudioProfilePath = (string)((ToggleButton)panelAudioProfiles.Children[i]).Tag;
                    }
                    catch (Exception) { continue; }
                    break;
                }
            }
            else
            {
                if (sender.GetType() == typeof(ToggleButton))
                {
                    ((ToggleButton)sender).IsChecked = true;
                    g_sAudioProfileName = ((TextBlock)((ToggleButton)sender).Content).Text;
                    if (mainWindow.ctrlConvertList.BtnConvertAudio.IsChecked == true)
                        mainWindow.ctrlConvertList.txtConvertFormat.Text = g_sAudioProfileName + "|Audio";
                    sAudioProfilePath = (string)((ToggleButton)sender).Tag;
                }
            }
            
            LoadAudioProfile(sAudioProfilePath);
        }
        #endregion

        #region Swap Button Click-Event Handlers
        /// <summary>
        /// Shows the video list and video settings stack and hides the audio ones; btnSave_Click
        /// decides what to save from which stack is visible, so this switch also picks the save
        /// target.
        /// </summary>
        public void BtnConvertVideo_Click(object sender, RoutedEventArgs e)
		{
            BtnConvertAudio.IsChecked = false;
            BtnConvertVideo.IsChecked = true;
            
            scrollAudioProfiles.Visibility = Visibility.Collapsed;
            scrollVideoProfiles.Visibility = Visibility.Visible;

            stackAudioSettings.Visibility = Visibility.Collapsed;
            stackVideoSettings.Visibility = Visibility.Visible;
		}

        /// <summary>
        /// Audio counterpart of BtnConvertVideo_Click, making the audio stack the one btnSave_Click
        /// saves.
        /// </summary>
        public void BtnConvertAudio_Click(object sender, RoutedEventArgs e)
		{
            BtnConvertAudio.IsChecked = true;
			BtnConvertVideo.IsChecked = false;

            scrollAudioProfiles.Visibility = Visibility.Visible;
            scrollVideoProfiles.Visibility = Visibility.Collapsed;

            stackAudioSettings.Visibility = Visibility.Visible;
            stackVideoSettings.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region Profile Load/Save

        /// <summary>
        /// Fills the video tab, including its audio part, from one profile file. The reads before
        /// the audio section are not guarded, so a missing required node throws to the caller; the
        /// audio reads fall back to fixed defaults.
        /// </summary>
        private void LoadVideoProfile(string path)
        {
            string xmlFilePath = path;
            if(xmlFilePath == null)
                return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFilePath);

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            XmlNode xmlNode = null;

            #region Deinterlacing
            string sInterlaceFilter = xmlRoot.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice").Value;
            int iInterlaceFilter = Convert.ToInt32(sInterlaceFilter, 10);

            // Each child of vDeviceScreenSizes is a size entry whose sName text becomes a combo
            // item; SaveVideoProfile later splits that text at its first and last space to get
            // width and height.
            xmlNode = xmlRoot.SelectSingleNode("m_CmDevice/vDeviceScreenSizes");
            // Screensize
            int iCountResizes = xmlNode.ChildNodes.Count;

            try
            {
                comboScreensize.Items.Clear();
            }
            catch { }

            for (int i = 0; i < iCountResizes; i++)
            {
                XmlNode xmlResize = xmlNode.ChildNodes[i];
                string strResize = xmlResize.SelectSingleNode("@sName").Value;
                comboScreensize.Items.Add(strResize);
            }
            // The last item is preselected first, then replaced by the stored m_lChoice index on
            // the next lines.
            comboScreensize.SelectedIndex = iCountResizes - 1;
            #endregion

            string sSourceSize = xmlRoot.SelectSingleNode("m_CmDevice/vDeviceScreenSizes/@m_lChoice").Value;
            int iSourceSize = Convert.ToInt32(sSourceSize, 10);
            comboScreensize.SelectedIndex = iSourceSize;

            string sChangeFramerate = xmlRoot.SelectSingleNode("m_CmFile/bChangeFrameRate/@value").Value;
            int iChangeFramerate = Convert.ToInt32(sChangeFramerate, 10);

            string values = xmlRoot.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@vlValues").Value;
            // Each match is one word character followed by everything up to the next semicolon, so
            // "25000;29970;" yields "25000" and "29970".
            MatchCollection vlValues = Regex.Matches(values, @"(\w)([^;]*)");

            try
            {
                comboFramerate.Items.Clear();
            }
            catch { }

            // Framerates
            for (int i = 0; i < vlValues.Count; i++)
            {
                string sValue = vlValues[i].Value;
                double result = Convert.ToInt32(sValue, 10);
                // Rates are stored in thousandths; the int is held in a double before dividing, so
                // 29970 becomes 29.97 rather than 29.
                result = result / 1000;

                comboFramerate.Items.Add(result);
            }
            // Preselects the last rate, then lUserChoice replaces it as an index into the same
            // list.
            comboFramerate.SelectedIndex = vlValues.Count - 1;

            string sFramerate = xmlRoot.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@lUserChoice").Value;
            int iFramerate = Convert.ToInt32(sFramerate, 10);
            comboFramerate.SelectedIndex = iFramerate;

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            // Get first Video Encoder
            xmlNode = xmlNode.FirstChild;

            // Bitrate
            string sMaxBitrate = xmlNode.SelectSingleNode("iBitrate/@maxValue").Value;
            int iMaxBitrate = Convert.ToInt32(sMaxBitrate, 10);

            string sMinBitrate = xmlNode.SelectSingleNode("iBitrate/@minValue").Value;
            int iMinBitrate = Convert.ToInt32(sMinBitrate, 10);

            string sBitrate = xmlNode.SelectSingleNode("iBitrate/@value").Value;
            int iBitrate = Convert.ToInt32(sBitrate, 10);

            // Range is set before Value so the Slider coerces the profile bitrate against the new
            // limits, not the previous profile's.
            sliderVideoBitrate.Minimum = iMinBitrate;
            sliderVideoBitrate.Maximum = iMaxBitrate;
            sliderVideoBitrate.Value = iBitrate;

            #region Audio
            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;

            // Stays null when the encoder has no vBitrate list; the else branch then pins the
            // slider to a single fixed value.
            string listBitrate = null;
            try
            {
                listBitrate = xmlNode.SelectSingleNode("vBitrate/@vlValues").Value;
            }
            catch (Exception) { }

            try
            {
                sliderAudioBitrate.Ticks.Clear();
            }
            catch { }

            if (listBitrate != null)
            {
                // Every listed bitrate becomes a tick; the first sets Minimum, the last sets
                // Maximum, and Value ends on the last one. lUserChoice then indexes into Ticks:
                // "64;128;192;" with choice "1" gives 128.
                MatchCollection vlListBitrate = Regex.Matches(listBitrate, @"(\w)([^;]*)");
                for (int i = 0; i < vlListBitrate.Count; i++)
                {
                    string sListBitrate = vlListBitrate[i].Value;
                    int iListBitrate = Convert.ToInt32(sListBitrate, 10);

                    sliderAudioBitrate.Ticks.Add(iListBitrate);

                    if (i == 0)
                        sliderAudioBitrate.Minimum = iListBitrate;
                    if (i == (vlListBitrate.Count - 1))
                        sliderAudioBitrate.Maximum = iListBitrate;

                    sliderAudioBitrate.Value = iListBitrate;
                }
            }
            else
            {
                sliderAudioBitrate.Minimum = 1411;
                sliderAudioBitrate.Maximum = 1411;
                sliderAudioBitrate.Value = 1411;
            }
            

            try
            {
                string sCurBitrate = xmlNode.SelectSingleNode("vBitrate/@lUserChoice").Value;

                int iCurBitrate = Convert.ToInt32(sCurBitrate, 10);
                // An absent choice or an index past the ticks throws, and the catch leaves Value
                // on the last tick.
                sliderAudioBitrate.Value = sliderAudioBitrate.Ticks[iCurBitrate];
            }
            catch { }


            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlNode = xmlNode.FirstChild;

            // Defaults to index 0; a stored "3" keeps index 0 and any other stored value selects
            // index 1.
            comboChannels.SelectedIndex = 0;
            try
            {
                string sChannels = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
                if (sChannels != "3")
                    comboChannels.SelectedIndex = 1;
                else
                    comboChannels.SelectedIndex = 0;
            }
            catch (Exception) { }


            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlNode = xmlNode.FirstChild;

            // When the encoder has no vSampletrate list, this default gives the combo one entry,
            // "8000".
            string values_samplerate = "8000;";
            try
            {
                values_samplerate = xmlNode.SelectSingleNode("vSampletrate/@vlValues").Value;
            }
            catch { }

            MatchCollection vlValues_samplerate = Regex.Matches(values_samplerate, @"(\w)([^;]*)");
            // Samplerate
            comboSamplerate.Items.Clear();
            for (int i = 0; i < vlValues_samplerate.Count; i++)
            {
                string sValue = vlValues_samplerate[i].Value;

                comboSamplerate.Items.Add(sValue);
                // Selection moves along as items are added and ends on the last one, until the
                // stored lUserChoice index replaces it.
                comboSamplerate.SelectedIndex = i;
            }

            try
            {
                string sCurSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice").Value;

                int iCurSamplerate = Convert.ToInt32(sCurSamplerate, 10);
                comboSamplerate.SelectedIndex = iCurSamplerate;
            }
            catch { }
            #endregion
        }

        /// <summary>
        /// Reloads the file from disk and replaces only chosen attributes with values from the
        /// video tab, then saves over the same path, leaving all other XML content as it was. path
        /// must name an existing profile file, since Load throws on null or a missing file.
        /// </summary>
        private void SaveVideoProfile(string path)
        {
            #region Init XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            string xmlFilePath = path;
            xmlDoc.Load(xmlFilePath);

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            XmlNode xmlNode;
            #endregion

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders");
            // Get first Video Encoder
            xmlNode = xmlNode.FirstChild;

            // When present, this attribute is always set to 2, whatever the controls show.
            XmlNode xmlInterlaceFilter = xmlRoot.SelectSingleNode("m_CmFile/eResizeMode/@dwUserChoice");
            if (xmlInterlaceFilter != null)
            {
                int iDeintFilter = 2;
                xmlInterlaceFilter.Value = iDeintFilter.ToString();
            }

            #region Resize
            // Both the combo index and the width and height parsed from its text are stored, so
            // the next load selects the same entry.
            xmlRoot.SelectSingleNode("m_CmDevice/vDeviceScreenSizes/@m_lChoice").Value = comboScreensize.SelectedIndex.ToString();

            // Example: "1280 x 720" gives IndexOf(" ") 4, so Remove(4) leaves "1280";
            // LastIndexOf(" ") is 6, so Remove(0, 7) leaves "720". Text without a space makes
            // IndexOf return -1 and Remove throw.
            string val = comboScreensize.Text;
            string stemp = val.Remove(val.IndexOf(" "));
            int width = Convert.ToInt32(stemp, 10);
            stemp = val.Remove(0, val.LastIndexOf(" ") + 1);
            int height = Convert.ToInt32(stemp, 10);
            // Width and height go into the first video encoder node, still held in xmlNode from
            // the lookup above.
            xmlNode.SelectSingleNode("iResize_height/@value").Value = height.ToString();
            xmlNode.SelectSingleNode("iResize_width/@value").Value = width.ToString();
            #endregion

            #region Framerate
            xmlRoot.SelectSingleNode("m_CmDevice/vDeviceFrameRate/@lUserChoice").Value = comboFramerate.SelectedIndex.ToString();

            XmlNode xmlFramerate = xmlRoot.SelectSingleNode("m_CmFile/dFrameRate/@value");

            // The combo text is the double formatted in the current culture, so a culture with a
            // decimal comma gives "29,97"; replacing the comma keeps "29.97" in the XML.
            string val_framerate = comboFramerate.Text;
            xmlFramerate.Value = val_framerate.Replace(",", ".");
            #endregion

            // The slider value is cut to a whole number before it is stored.
            xmlNode.SelectSingleNode("iBitrate/@value").Value = ((int)sliderVideoBitrate.Value).ToString();

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;
            XmlNode xmlChannels = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice");
            XmlNode xmlSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice");
            try
            {
                // Mono is written as "3" and stereo as "0", as in SaveAudioProfile.
                if (comboChannels.SelectedIndex == 0)
                    xmlChannels.Value = "3";
                else
                    xmlChannels.Value = "0";
            }
            catch { }
            if (xmlSamplerate != null)
                xmlSamplerate.Value = comboSamplerate.SelectedIndex.ToString();

            // Finds the tick equal to the slider value. Example: ticks [64, 128, 192] with value
            // 128 give 1. With no match the loop ends on the last index, and with no ticks
            // newValue stays 0.
            int newValue = 0;
            for (int i = 0; i < sliderAudioBitrate.Ticks.Count; i++)
            {
                newValue = i;
                if (sliderAudioBitrate.Ticks[i] == sliderAudioBitrate.Value)
                    break;
            }

            XmlNode xmlBitrate = xmlNode.SelectSingleNode("vBitrate/@lUserChoice");
            if (xmlBitrate != null)
            {
                xmlBitrate.Value = newValue.ToString();
            }

            // ext.Value is read before Save, so the file is saved only when sFileExt/@defValue
            // exists.
            XmlNode ext = xmlRoot.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            string sExtension = ext.Value;

            xmlDoc.Save(path);
        }

        /// <summary>
        /// Fills the audio-only tab. The channel combo is set first because the six-tick trimming
        /// below depends on its index.
        /// </summary>
        private void LoadAudioProfile(string path)
        {
            string xmlFilePath = path;
            if (xmlFilePath == null)
                return;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(xmlFilePath);

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            XmlNode xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;

            try
            {
                string sChannels = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice").Value;
                if (sChannels != "3")
                    comboChannelsAudioOnly.SelectedIndex = 1;
                else
                    comboChannelsAudioOnly.SelectedIndex = 0;
            }
            catch { }

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;

            // Stays null when no vBitrate list exists, which pins the slider to the fixed value in
            // the else branch.
            string listBitrate = null;
            try
            {
                listBitrate = xmlNode.SelectSingleNode("vBitrate/@vlValues").Value;
            }
            catch (Exception) { }

            try
            {
                sliderBitrateAudioOnly.Ticks.Clear();
            }
            catch { }

            if (listBitrate != null)
            {
                MatchCollection vlListBitrate = Regex.Matches(listBitrate, @"(\w)([^;]*)");
                for (int i = 0; i < vlListBitrate.Count; i++)
                {
                    string sListBitrate = vlListBitrate[i].Value;
                    int iListBitrate = Convert.ToInt32(sListBitrate, 10);

                    sliderBitrateAudioOnly.Ticks.Add(iListBitrate);

                    if (i == 0)
                        sliderBitrateAudioOnly.Minimum = iListBitrate;
                    if (i == (vlListBitrate.Count - 1))
                        sliderBitrateAudioOnly.Maximum = iListBitrate;

                    sliderBitrateAudioOnly.Value = iListBitrate;
                }
            }
            else
            {
                sliderBitrateAudioOnly.Minimum = 1411;
                sliderBitrateAudioOnly.Maximum = 1411;
                sliderBitrateAudioOnly.Value = 1411;
            }


            try
            {
                string sCurBitrate = xmlNode.SelectSingleNode("vBitrate/@lUserChoice").Value;

                int iCurBitrate = Convert.ToInt32(sCurBitrate, 10);
                // Applies the stored choice as an index into the full tick list, before any
                // trimming.
                sliderBitrateAudioOnly.Value = sliderBitrateAudioOnly.Ticks[iCurBitrate];
            }
            catch { }

            // A list of exactly six ticks is split in halves: index 1 keeps the last three, any
            // other index keeps the first three. Example: [32, 48, 64, 96, 128, 192] becomes [96,
            // 128, 192] or [32, 48, 64]. Value was set before trimming, so the Slider coerces it
            // into the new range. Other lengths are kept whole.
            if (sliderBitrateAudioOnly.Ticks.Count == 6)
            {
                if (comboChannelsAudioOnly.SelectedIndex == 1)
                {
                    // Stereo
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);

                    sliderBitrateAudioOnly.Minimum = sliderBitrateAudioOnly.Ticks[0];
                    sliderBitrateAudioOnly.Maximum = sliderBitrateAudioOnly.Ticks[2];
                }
                else
                {
                    // Mono
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);

                    sliderBitrateAudioOnly.Minimum = sliderBitrateAudioOnly.Ticks[0];
                    sliderBitrateAudioOnly.Maximum = sliderBitrateAudioOnly.Ticks[2];
                }
            }

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            xmlNode = xmlNode.FirstChild;

            // Same single-entry default as in the video tab when the encoder has no vSampletrate
            // list.
            string values_samplerate = "8000;";
            try
            {
                values_samplerate = xmlNode.SelectSingleNode("vSampletrate/@vlValues").Value;
            }
            catch { }

            MatchCollection vlValues_samplerate = Regex.Matches(values_samplerate, @"(\w)([^;]*)");
            // Samplerate
            try
            {
                comboSamplerateAudioOnly.Items.Clear();
            }
            catch { }

            for (int i = 0; i < vlValues_samplerate.Count; i++)
            {
                string sValue = vlValues_samplerate[i].Value;

                comboSamplerateAudioOnly.Items.Add(sValue);
                comboSamplerateAudioOnly.SelectedIndex = i;
            }

            try
            {
                string sCurSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice").Value;

                int iCurSamplerate = Convert.ToInt32(sCurSamplerate, 10);
                comboSamplerateAudioOnly.SelectedIndex = iCurSamplerate;
            }
            catch { }
        }

        /// <summary>
        /// Reloads the file and writes the channel code, samplerate index and bitrate index from
        /// the audio-only tab, leaving other content as it was. path must name an existing file.
        /// </summary>
        private void SaveAudioProfile(string path)
        {
            #region Init XML
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            string xmlFilePath = path;
            xmlDoc.Load(xmlFilePath);

            XmlElement xmlRoot = xmlDoc.DocumentElement;
            XmlNode xmlNode;
            #endregion

            xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;

            XmlNode xmlChannels = xmlNode.SelectSingleNode("eStereoMode/@dwUserChoice");
            try
            {
                if (comboChannelsAudioOnly.SelectedIndex == 0)
                    xmlChannels.Value = "3";
                else
                    xmlChannels.Value = "0";
            }
            catch { }

            // The samplerate is stored only when the attribute already exists in the file; no node
            // is created.
            XmlNode xmlSamplerate = xmlNode.SelectSingleNode("vSampletrate/@lUserChoice");
            if (xmlSamplerate != null)
                xmlSamplerate.Value = comboSamplerateAudioOnly.SelectedIndex.ToString();


            // The index is taken from the slider's ticks, which may be the trimmed three; for
            // index 0 of the channel combo the first half matches the full list directly.
            int newValue = 0;
            for (int i = 0; i < sliderBitrateAudioOnly.Ticks.Count; i++)
            {
                newValue = i;
                if (sliderBitrateAudioOnly.Ticks[i] == sliderBitrateAudioOnly.Value)
                    break;
            }

            XmlNode xmlBitrate = xmlNode.SelectSingleNode("vBitrate/@lUserChoice");
            if (xmlBitrate != null)
            {
                xmlBitrate.Value = newValue.ToString();
            }
            // In stereo a six-entry list was trimmed to start at entry 3 of the full list, so 3 is
            // added back. Example: the second remaining tick gives newValue 1, which is stored as 4.
            XmlNode xmlBitrateList = xmlNode.SelectSingleNode("vBitrate/@vlValues");
            // The six-entry test reads the list stored in the file, because the slider itself now
            // holds only three ticks.
            if (comboChannelsAudioOnly.SelectedIndex == 1 && xmlBitrateList != null
                && Regex.Matches(xmlBitrateList.Value, @"(\w)([^;]*)").Count == 6)
            {
                int diff = newValue + 3;
                if (xmlBitrate != null)
                    xmlBitrate.Value = diff.ToString();
            }

            XmlNode ext = xmlRoot.SelectSingleNode("m_CmFile/sFileExt/@defValue");
            string sExtension = ext.Value;

            xmlDoc.Save(path);
        }
        #endregion

        private void comboChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Rebuilds the audio-only bitrate ticks from the checked audio button's file and trims
        /// them for the new channel index. With no button checked, Load fails and the handler
        /// returns without change. Unlike LoadAudioProfile, it does not reapply lUserChoice, so the
        /// slider keeps the last value of the full list, coerced into the trimmed range.
        /// </summary>
        private void comboChannelsAudioOnly_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string xmlFilePath = null;
            foreach (UIElement item in panelAudioProfiles.Children)
            {
                if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                {
                    // With several buttons checked, the loop keeps the path of the last one.
                    xmlFilePath = (string)((ToggleButton)item).Tag;
                }
            }

            #region Init XML
            XmlDocument xmlDoc = null;
            XmlElement xmlRoot = null;
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlFilePath);
                xmlRoot = xmlDoc.DocumentElement;
            }
            catch (Exception) { return; }
            #endregion

            XmlNode xmlNode = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders");
            // Get first Audio Encoder
            xmlNode = xmlNode.FirstChild;

            string listBitrate = null;
            try
            {
                listBitrate = xmlNode.SelectSingleNode("vBitrate/@vlValues").Value;
            }
            catch (Exception) { }

            try
            {
                sliderBitrateAudioOnly.Ticks.Clear();
            }
            catch { }

            if (listBitrate != null)
            {
                MatchCollection vlListBitrate = Regex.Matches(listBitrate, @"(\w)([^;]*)");
                for (int i = 0; i < vlListBitrate.Count; i++)
                {
                    string sListBitrate = vlListBitrate[i].Value;
                    int iListBitrate = Convert.ToInt32(sListBitrate, 10);

                    sliderBitrateAudioOnly.Ticks.Add(iListBitrate);

                    if (i == 0)
                        sliderBitrateAudioOnly.Minimum = iListBitrate;
                    if (i == (vlListBitrate.Count - 1))
                        sliderBitrateAudioOnly.Maximum = iListBitrate;

                    sliderBitrateAudioOnly.Value = iListBitrate;
                }
            }
            else
            {
                sliderBitrateAudioOnly.Minimum = 1411;
                sliderBitrateAudioOnly.Maximum = 1411;
                sliderBitrateAudioOnly.Value = 1411;
            }

            if (sliderBitrateAudioOnly.Ticks.Count == 6)
            {
                if (comboChannelsAudioOnly.SelectedIndex == 1)
                {
                    // Stereo
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(0);

                    sliderBitrateAudioOnly.Minimum = sliderBitrateAudioOnly.Ticks[0];
                    sliderBitrateAudioOnly.Maximum = sliderBitrateAudioOnly.Ticks[2];
                }
                else
                {
                    // Mono
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);
                    sliderBitrateAudioOnly.Ticks.RemoveAt(3);

                    sliderBitrateAudioOnly.Minimum = sliderBitrateAudioOnly.Ticks[0];
                    sliderBitrateAudioOnly.Maximum = sliderBitrateAudioOnly.Ticks[2];
                }
            }
        }

        /// <summary>
        /// Which file is saved depends on the visible settings stack; the path comes from the Tag
        /// of the checked button in that stack's panel. The message window is shown only when
        /// saving returns, and ShowDialog blocks until it is closed.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (stackVideoSettings.Visibility == System.Windows.Visibility.Visible)
            {
                string xmlFilePath = null;
                foreach (UIElement item in panelVideoProfiles.Children)
                {
                    if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                    {
                        xmlFilePath = (string)((ToggleButton)item).Tag;
                    }
                }

                SaveVideoProfile(xmlFilePath);
                
            }
            else if (stackAudioSettings.Visibility == System.Windows.Visibility.Visible)
            {
                string xmlFilePath = null;
                foreach (UIElement item in panelAudioProfiles.Children)
                {
                    if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                    {
                        xmlFilePath = (string)((ToggleButton)item).Tag;
                    }
                }

                SaveAudioProfile(xmlFilePath);
            }

            wndMessage messageWindow = new wndMessage();
            try
            {
                // When the lookup fails, the catch leaves the message window with its own default
                // text.
                XmlNode xmlNode = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_SAVE_SETTINGS");
                messageWindow.SetText(xmlNode.Value);
            }
            catch { }
            messageWindow.ShowDialog();
        }

        #region Nico-Login TextChanged
        /// <summary>
        /// The hint text txtUsername shows only while the box is empty; GetLineLength(0) counts the
        /// first line only.
        /// </summary>
        private void txtBox_NicoEmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBox_NicoEmailAddress.Text == null || txtBox_NicoEmailAddress.GetLineLength(0) == 0)
                txtUsername.Visibility = System.Windows.Visibility.Visible;
            else
                txtUsername.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Same hint logic for the password box, using the length of the password.
        /// </summary>
        private void pwd_NicoPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (pwd_NicoPassword.Password == null || pwd_NicoPassword.Password.Length == 0)
                txtPassword.Visibility = System.Windows.Visibility.Visible;
            else
                txtPassword.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Activation Screen
        private void btnOverlay_Click(object sender, RoutedEventArgs e)
        {
            // Passes null for sender and arguments, so the register handler must not rely on
            // either.
            mainWindow.ctrlRegister.btnBuyNow_Click(null, null);
        }
        #endregion
    }
}
