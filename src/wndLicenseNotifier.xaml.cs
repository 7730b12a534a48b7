/*
 * Shows a notifier window, titled like the main window, whose body is a web page chosen by the
 * remaining update days and the user's language. The days in MainWindow.iUpdateDays are bucketed
 * into "30", "14", "1" or an empty string. The language is the LanguageId registry value under the
 * current user, then under the local machine, and otherwise "en". Both values go into the page's
 * query string, but the page is loaded only after a DNS lookup of a fixed host succeeds. Closing
 * the window clears the frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MyTube6
{
    //************************************************************************************************************************************
    /// <summary>
    /// Interaction logic for wndLicenseNotifier.xaml
    /// </summary>
    public partial class wndLicenseNotifier : Window
    {
        //-------------------------------------------------------------------------------------------------------------------------------
        MainWindow mainWindow;
        
        //********************************************************************************************************************
        /// <summary>
        /// base constructor
        /// </summary>
        public wndLicenseNotifier()
        {
            InitializeComponent();
            // casting mainWindow
            mainWindow = Application.Current.MainWindow as MainWindow;

            //set title
            try
            {
                // The try covers mainWindow being null when the main window is not a MainWindow.
                this.Title = mainWindow.Title;
            }
            catch (Exception)
            {
            }

            //selec mode to display
            string sUpdateText = "";
            int iRemainingDays = mainWindow.iUpdateDays;
            // Buckets are 15 to 30 days gives "30", 2 to 14 gives "14", and 0 to 1 gives "1". For
            // example, 20 gives "30" and 1 gives "1". Values above 30 or below 0 leave the text
            // empty, so the update parameter is sent with no value.
            if (iRemainingDays <= 30 && iRemainingDays > 14)
            {// in month
                sUpdateText = "30";
            }
            else
            if (iRemainingDays <= 14 && iRemainingDays > 1)
            {// in 14days
                sUpdateText = "14";
            }
            else
            if (iRemainingDays <= 1 && iRemainingDays >= 0)
            {// end
                sUpdateText = "1";
            }

            // register
            string currentLanguage = null;
            System.Reflection.AssemblyTitleAttribute assemblyAttr = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            string sName = assemblyAttr.Title;
            string sRegisterKey = "Software\\Ralbevel Media\\" + sName;
            // try user is configured
            Microsoft.Win32.RegistryKey key;
            try
            {
                // OpenSubKey returns null for a missing key, and GetValue returns null for a
                // missing value. Either way the next member access throws, and the catch turns
                // that into null, which triggers the machine-wide lookup.
                key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRegisterKey);
                currentLanguage = key.GetValue("LanguageId").ToString();
            }
            catch
            {
                currentLanguage = null;
            }

            if (currentLanguage == null)
            {//try systemwide settings
                try
                {
                    // This is the same lookup under HKLM, read-only, used only when the per-user
                    // one produced nothing.
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sRegisterKey);
                    currentLanguage = key.GetValue("LanguageId").ToString();
                }
                catch
                {
                    currentLanguage = null;
                }
            }

            if (currentLanguage == null)
            {//set default
                // "en" is the final fallback, so the query always carries a language.
                currentLanguage = "en";
            }

            // get info from notifier server
            bool b_HostNameExist = false;
            try
            {
                // The DNS lookup serves only as a connectivity probe, and its result is discarded.
                // It blocks the constructor until resolution succeeds or fails.
                System.Net.Dns.GetHostEntry("www.vendor.example");
                b_HostNameExist = true;
            }
            catch
            {
                b_HostNameExist = false;
            }

            if (b_HostNameExist)
            {
                try
                {
                    // the server link for the notifier page
                    string sUrlPath = "http://notifier.example/mytubenotifier/notifier.php?language=" + currentLanguage + "&update=" + sUpdateText;            
                    
                    // Setting Source starts navigation in the frame. Any failure building the URI
                    // or navigating is swallowed, leaving the frame empty.
                    WebFrame.Source = new Uri(sUrlPath);
                    WebFrame.Refresh();
                }
                catch
                {
                }
            }
        }

        //******************************************************************************************************************
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Source and Content are cleared and the frame refreshed while closing, so the loaded
            // page is dropped along with the window.
            WebFrame.Source = null;
            WebFrame.Content = null;
            try
            {
                WebFrame.Refresh();
            }
            catch
            {
            }
        }   
    }//***********************************************************************************************************************************
}//**************************************************************************************************************************************
