/*
 * Drives the registration panel. It finds trial and buy web addresses in the registry, creates the
 * registration-system object with the demo and trial lengths, and reshapes the main window
 * according to the licence state and its feature bits. InitControl must run first, because the key
 * check and the refresh use the object it creates without checking for null. Entering a key asks
 * the registration system, shows a localized result dialog, saves a full key under the current
 * user's registry key, and then refreshes the panel. The other buttons open the stored addresses,
 * let a running demo continue, or copy a key-shaped text from the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Xml;

namespace MyTube6
{
    public partial class ucRegister : UserControl
    {

        /// <summary>
        /// These bits are tested against the integer part of the feature value in
        /// refreshRegistrationDialog. Whatever the names say, bit 1 drives the video layout, bit 4
        /// the audio layout and bit 2 the portal layout.
        /// </summary>
        private const int ff_FullVersion = 1;
        private const int ff_PromoNoAdsVersion = 2;
        private const int ff_PromoAdsVersion = 4;

        MainWindow mainWindow;
        /// <summary>
        /// Null until InitControl creates it. The key check, the refresh and the continue button
        /// all read it, so InitControl has to run before they are used.
        /// </summary>
        Ralbevel.Registration.RegSys oRegSys = null;
        int g_iMaxDemoDays;
		int g_iMaxTrialDays;
        /// <summary>
        /// Filled by InitRegistrationButtons. Null means no trial address was found, and the trial
        /// button is then collapsed.
        /// </summary>
        public string g_sTrialKey = null; // keep this value for later usage
        public string g_sBuyKey = null; // keep this value for later usage

        #region  constructor stuff
        public ucRegister()
        {
            InitializeComponent();

            // Stays null if the application's main window is not a MainWindow, and almost every
            // method here dereferences it.
            mainWindow = Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Reads the registry addresses first, then builds the registration object and applies its
        /// state once. The refresh reads the addresses a second time on its own.
        /// </summary>
        public void InitControl()
        {
            InitRegistrationButtons();
            try
            {
                // Any exception here, whether from the constructor or from the first refresh, ends
                // in the same error box. In that case oRegSys may stay null.
                oRegSys = new Ralbevel.Registration.RegSys(g_iMaxDemoDays, g_iMaxTrialDays); // length of demo- and trial-period

                refreshRegistrationDialog(oRegSys.RegState);    // check the state once to hide some controls 4 ever

            }
            catch (Exception)
            {
                MessageBox.Show("ERROR: EMRegSys not found");
            }

        }


        public void CloseControl()
        {

        }
        #endregion

        /// <summary>
        /// Looks up each address under the current user's key first. OpenSubKey returns null for a
        /// missing key, and a missing value makes ToString throw, so each empty catch simply leaves
        /// the field null.
        /// </summary>
        private void InitRegistrationButtons()
        {
            // check the CU registry subtree
            RegistryKey softKey = Registry.CurrentUser.OpenSubKey(mainWindow.appHelper.GetAppRegKey());
            try
            {
                g_sTrialKey = softKey.GetValue("TrialURL").ToString();// trial-URL found
            }
            catch
            {
                // in CU no trial-URL found!
            }
            try
            {
                g_sBuyKey = softKey.GetValue("BuyURL").ToString(); // buy-URL found
            }
            catch
            {
                // in CU no buy-URL found!
            }
            // check the other one, if there are URLs             
            softKey = Registry.LocalMachine.OpenSubKey(mainWindow.appHelper.GetAppRegKey());

            // Reads only what the current-user pass left null, so a current-user value wins over a
            // local-machine one.
            if (g_sTrialKey == null)
            {
                try
                {
                    g_sTrialKey = softKey.GetValue("TrialURL").ToString();// trial-URL found
                }
                catch
                {
                    // in LM no trial-URL found!
                }
            }
            if (g_sBuyKey == null)
            {
                try
                {
                    g_sBuyKey = softKey.GetValue("BuyURL").ToString(); // buy-URL found
                }
                catch
                {
                    // in LM no buy-URL found!
                }
            }

            // The buttons are only ever collapsed here, never shown again, so a button hidden by
            // an earlier call stays hidden even if a later call finds its address.
            if (g_sTrialKey == null)
            {
                // so switch button off, because we haven't got a key to use
                btnTrialKey.Visibility = Visibility.Collapsed;
            }
            // As a last source for the buy address, reads a store registry path built from the app
            // title and ending in a subkey named 0.
            if (g_sBuyKey == null)
            {
                // so switch button off, because we haven't got a key to use
                // check the ByNow Key in SysPassport
                String strRegPath = "Software\\Digital River\\SoftwarePassport\\Ralbevel Media GmbH\\" + mainWindow.appHelper.GetAppTitle() + "\\0";
                RegistryKey lmKey = Registry.LocalMachine.OpenSubKey(strRegPath);
                RegistryKey cuKey = Registry.CurrentUser.OpenSubKey(strRegPath);
                //LM first
                String strArg = null;
                // The nested try gives the local-machine value priority. The current-user value is
                // read only when the first read throws.
                try
                {
                    strArg = lmKey.GetValue("BuyURL").ToString();
                }
                catch
                {
                    try
                    {
                        strArg = cuKey.GetValue("BuyURL").ToString();
                    }
                    catch { }
                }
                // When both reads fail, g_sBuyKey stays null, so the next call repeats the whole
                // lookup.
                if (strArg != null)
                    g_sBuyKey = strArg; // found in SysPassport
                else
                {
                    // also not here, so I will hide this button
                    btnBuyNow.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Applies a registration state to the window. Every state updates the demo-day gauge, but
        /// only REGISTERED changes the layout; the four demo states leave it as it is.
        /// </summary>
        private void refreshRegistrationDialog(Ralbevel.Registration.RegSys.RegStates regState)
        {
            // Re-reads the addresses on every refresh, so a button whose address is no longer
            // found gets collapsed here as well.
            InitRegistrationButtons();	// just to be sure...

            //Open the xml file
            String exedir = AppDomain.CurrentDomain.BaseDirectory;
            exedir += "MyTube.xml";

            XmlDocument LanguageDocument = new XmlDocument();
            LanguageDocument.Load(exedir);

            XmlNode MyTubeRoot = LanguageDocument.DocumentElement;

            // The gauge runs from 0 to the total demo days and shows the days left. For example,
            // 30 total days with 12 left fills it to 40 percent.
            progDemoDays.Minimum = 0;
            progDemoDays.Maximum = oRegSys.OverallDemoDays;
            progDemoDays.Value = oRegSys.RemainingDemoDays;

            txtRemainingDays.Text = oRegSys.RemainingDemoDays.ToString();
            Boolean foundVideoFlag = false;
            Boolean foundAudioFlag = false;
            Boolean foundPortalFlag = false;

            switch (regState)
            {
                case Ralbevel.Registration.RegSys.RegStates.REGISTERED: //the user has a valid license_key and all features are available for him
                    // A feature value of zero selects the free layout. The right panel is enabled,
                    // the portal and settings overlays are shown, platform choice is locked, the
                    // trial button is hidden, search and audio conversion are opened, and the free
                    // profiles are applied.
                    if ((int)oRegSys.FeatureFlags == 0)
                    {
                        // no feature flags: free version
                        mainWindow.borderRight.IsEnabled = true;
                        mainWindow.ctrlSearchList.gridPortalOverlay.Visibility = Visibility.Visible;
                        mainWindow.ctrlSettings.gridSettingsOverlay.Visibility = Visibility.Visible;
                        mainWindow.ctrlSearchList.checkBoxPlatforms.IsEnabled = false;
                        btnTrialKey.Visibility = Visibility.Collapsed;
                        mainWindow.BtnSidebarSearch_Click(null, null);
                        mainWindow.ctrlConvertList.BtnConvertAudio_Click(null, null);
                        
                        mainWindow.ctrlSettings.SetFreeProfiles();
                    }
                    else
                    {
                        int iFeatures = 0;
                        double features = oRegSys.FeatureFlags;
                        // The fractional part acts as a check value: scaled by 10000 and
                        // truncated, it must exceed the current year by exactly 456. If it does
                        // not, no flag is set and the layout stays as it was. If it does and the
                        // integer part is 5 (bits 1 and 4), the video and audio blocks both run.
                        int feature2 = (int)((features % 1) * 10000) % 10000;
                        if (feature2 - DateTime.Now.Year == 456)
                        {
                            // The cast drops the fraction, leaving the integer part as the bitmask
                            // that is tested below.
                            iFeatures = (int)features;
                            if ((iFeatures & ff_FullVersion) != 0)
                            {
                                foundVideoFlag = true;
                            }
                            if ((iFeatures & ff_PromoAdsVersion) != 0)
                            {
                                foundAudioFlag = true;
                            }
                            if ((iFeatures & ff_PromoNoAdsVersion) != 0)
                            {
                                foundPortalFlag = true;
                            }
                        }
                    }

                    //Show FEATURE: VIDEODOWNLOAD
                    if (foundVideoFlag == true)
                    {
                        // When several flags are set, the three blocks all run in order video,
                        // audio, portal, so later blocks override shared settings. For example,
                        // video plus portal ends with the portal overlay visible and platform
                        // choice locked.
                        mainWindow.borderLeft.Visibility = Visibility.Collapsed;
                        mainWindow.borderBottom.Visibility = Visibility.Collapsed;
                        mainWindow.BtnSidebarRegister.Visibility = Visibility.Collapsed;
                        mainWindow.borderRight.IsEnabled = true;
                        // Sets only a right margin of 160; the left, top and bottom margins become
                        // 0.
                        mainWindow.borderMain.Margin = new Thickness(0, 0, 160, 0);
                        mainWindow.imgLogoTop.Visibility = Visibility.Collapsed;
                        mainWindow.imgLogoSidebar.Visibility = Visibility.Visible;
                        mainWindow.ctrlRegister.Visibility = Visibility.Collapsed;
                        mainWindow.BtnSidebarSearch_Click(null, null);
                        mainWindow.ctrlSearchList.gridPortalOverlay.Visibility = Visibility.Collapsed;
                        mainWindow.ctrlSettings.gridSettingsOverlay.Visibility = Visibility.Collapsed;
                        mainWindow.ctrlSearchList.checkBoxPlatforms.IsEnabled = true;
                    }
                    //Show FEATURE: AUDIODOWNLOAD
                    if (foundAudioFlag == true)
                    {
                        // Unlike the video and portal blocks, audio keeps the left and bottom
                        // borders and the top logo. It only hides this panel and opens search with
                        // the portal overlay shown.
                        mainWindow.borderRight.IsEnabled = true;
                        mainWindow.ctrlRegister.Visibility = Visibility.Collapsed;
                        mainWindow.BtnSidebarSearch_Click(null, null);
                        mainWindow.ctrlSearchList.gridPortalOverlay.Visibility = Visibility.Visible;
                        mainWindow.ctrlSettings.gridSettingsOverlay.Visibility = Visibility.Collapsed;
                        mainWindow.ctrlSearchList.checkBoxPlatforms.IsEnabled = false;
                    }
                    //Show FEATURE: PORTALSEARCH
                    if (foundPortalFlag == true)
                    {
                        mainWindow.borderLeft.Visibility = Visibility.Collapsed;
                        mainWindow.borderBottom.Visibility = Visibility.Collapsed;
                        mainWindow.borderRight.IsEnabled = true;
                        mainWindow.borderMain.Margin = new Thickness(0, 0, 160, 0);
                        mainWindow.imgLogoTop.Visibility = Visibility.Collapsed;
                        mainWindow.imgLogoSidebar.Visibility = Visibility.Visible;
                        mainWindow.ctrlRegister.Visibility = Visibility.Collapsed;
                        mainWindow.BtnSidebarSearch_Click(null, null);
                        mainWindow.ctrlSearchList.gridPortalOverlay.Visibility = Visibility.Visible;
                        mainWindow.ctrlSettings.gridSettingsOverlay.Visibility = Visibility.Collapsed;
                        mainWindow.ctrlSearchList.checkBoxPlatforms.IsEnabled = false;
                    }
                    break;
                // Running and expired demos alike keep the current layout. btnContinueDemo_Click
                // decides whether a demo may go on to the views.
                case Ralbevel.Registration.RegSys.RegStates.REGISTEREDDEMO:
                case Ralbevel.Registration.RegSys.RegStates.FREEDEMO:
                case Ralbevel.Registration.RegSys.RegStates.FREEDEMO_EXPIRED:
                case Ralbevel.Registration.RegSys.RegStates.REGISTEREDDEMO_EXPIRED:
                    break;
            }

        }


        /// <summary>
        /// Registers the typed key, reports the result, and refreshes the layout afterwards, so an
        /// accepted key takes effect at once.
        /// </summary>
        public void btnCheckKey_Click(Object sender, RoutedEventArgs e)
        {
            String textBoxKey = TextBox_Key.Text;
            // Only FULLKEY counts as success; a demo key gets the same message as an invalid one.
            switch (oRegSys.registerSerial(textBoxKey))
            {

                case Ralbevel.Registration.RegSys.KeyType.FULLKEY:
                    { // user entered his FULLKEY license key

                        wndMessage messageShow = new wndMessage();
                        try
                        {
                            // If the language node is missing, reading Value throws. The throw is
                            // caught here, so the dialog still opens, just without the localized
                            // text.
                            XmlNode messageSuccess = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_VALID_KEY");
                            messageShow.SetText(messageSuccess.Value);
                        }
                        catch { }
                        messageShow.ShowDialog();

                        //Save the license key in the registry
                        AssemblyTitleAttribute appTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(
                            Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                        // The key goes under the current user's vendor path plus the assembly
                        // title. CreateSubKey opens that key if it already exists.
                        String regpath = @"Software\Ralbevel Media\" + appTitle.Title;
                        RegistryKey key = Registry.CurrentUser.CreateSubKey(regpath);

                        try
                        {
                            // Stores the key exactly as typed. A failed write is swallowed, so the
                            // rest of the registration still runs.
                            key.SetValue("LicenseKey", textBoxKey);
                        }
                        catch (Exception)
                        { }

                        try
                        {
                            // Copies the remaining update days to the main window. On an exception
                            // the window keeps its previous value.
                            mainWindow.iUpdateDays = oRegSys.RemainingUpdateDays;
                        }
                        catch (Exception)
                        { }

                        break;
                    }
                case Ralbevel.Registration.RegSys.KeyType.DEMOKEY:
                case Ralbevel.Registration.RegSys.KeyType.INVALID:
                    { // no valid FULLKEY license key
                        wndMessage messageShow = new wndMessage();
                        try
                        {
                            XmlNode messageInvalid = mainWindow.g_xmlLangRoot.SelectSingleNode("/MyTube/Messages/@MSG_INVALID_KEY");
                            messageShow.SetText(messageInvalid.Value);
                        }
                        catch { }
                        messageShow.ShowDialog();
                        break;
                    }
            }
            // Runs for every key type, so the layout always matches the state the registration
            // system now reports.
            refreshRegistrationDialog(oRegSys.RegState);

        }

        // Trial Key Button is clicked
        private void btnTrialKey_Click(object sender, RoutedEventArgs e)
        {
            // With a null address, starting the process throws, and the empty catch in GoToWebPage
            // turns the click into a no-op.
            GoToWebPage(g_sTrialKey);
        }

        // Buy Now Button is clicked		 
        public void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            GoToWebPage(g_sBuyKey);
        }

        private void btnContinueDemo_Click(object sender, RoutedEventArgs e)
        {
            // only a running demo goes on to the views; an expired one stays locked
            try
            {
                // A swallowed exception, for example when oRegSys was never created, leaves the
                // views unchanged.
                if (oRegSys.RegState == Ralbevel.Registration.RegSys.RegStates.FREEDEMO ||
                    oRegSys.RegState == Ralbevel.Registration.RegSys.RegStates.REGISTEREDDEMO)
                {
                    mainWindow.borderRight.IsEnabled = true;
                    mainWindow.BtnSidebarSearch_Click(null, null);
                }
            }
            catch { }
        }

        // Copy Clipboard Button is clicked
        private void btnCopyClipboard_Click(object sender, RoutedEventArgs e)
        {
            // check if there is text inside the clipboard
            if (!Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
                return;
            // GetData returns an object, and ToString turns it into the text searched below.
            string textInClipboard = Clipboard.GetDataObject().GetData(DataFormats.Text).ToString();
            // search for a license key in the clipboard text
            string mytubeKey = Regex.Match(textInClipboard, @"[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}-[0-9A-Z]{6}", RegexOptions.IgnoreCase).Value.ToUpper();
            // The pattern is five groups of six letters or digits joined by hyphens, matched
            // case-insensitively, and only the first match is taken and upper-cased. For example,
            // "code ab12cd-ef34gh-ij56kl-mn78op-qr90st here" gives
            // "AB12CD-EF34GH-IJ56KL-MN78OP-QR90ST". With no match, Value is empty and the textbox
            // is left as it was.
            if (String.IsNullOrEmpty(mytubeKey))
                return;
            // set the textbox text
            TextBox_Key.Text = mytubeKey;
        }

        /// <summary>
        /// Passes the address to a new process, so the system opens it with its default handler.
        /// Any failure to start is ignored without a message.
        /// </summary>
        private void GoToWebPage(String WebUrl)
        {
            Process url = new Process();
            url.StartInfo.FileName = WebUrl;
            try
            {
                url.Start();
            }
            catch { }
        }
    }
}
