/*
 * Shows a draggable license dialog, owned by the main window, that reads the licensing state held
 * elsewhere. The remaining update days come from MainWindow.iUpdateDays, and the stored serial
 * comes from a per-user registry key built from the assembly title. Whether a buy option exists
 * comes from mainWindow.ctrlRegister.g_sBuyKey. The dialog checks no key itself: Buy Now and Check
 * Key are forwarded to mainWindow.ctrlRegister, and for Check Key the typed key is first copied
 * into that control's TextBox_Key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MyTube6
{
    //************************************************************************************************************************************
    /// <summary>
    /// Interaction logic for wndLicenseManager.xaml
    /// </summary>
    public partial class wndLicenseManager : Window
    {
        //-------------------------------------------------------------------------------------------------------------------------------
        MainWindow mainWindow;
        //********************************************************************************************************************

        /// <summary>
        /// base constuctor
        /// </summary>
        public wndLicenseManager()
        {
            // InitializeComponent must run first, because the named controls used below (btnOK,
            // txtRemainingDays, btnBuyNow and the rest) only exist after it.
            InitializeComponent();
            // casting mainWindow
            mainWindow = Application.Current.MainWindow as MainWindow;
            // The "as" cast yields null if the application's main window is another type. Making
            // it the Owner keeps this dialog above it and closes the dialog with it.
            this.Owner = mainWindow;

            // Hide okay-button by default
            btnOK.Visibility = System.Windows.Visibility.Collapsed;

            // Display remaining days or hide if a license is active
            if (mainWindow.iUpdateDays < 0)
            {
                // A negative day count collapses the whole remaining-days panel. For example, -1
                // hides it, while 0 is still shown as "0".
                stackRemainingDays.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                txtRemainingDays.Text = mainWindow.iUpdateDays.ToString();
            }

            // get local key
            System.Reflection.AssemblyTitleAttribute assemblyAttr = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute));
            string sName = assemblyAttr.Title;
            // The key path is HKCU\Software\ followed by a fixed vendor folder and the assembly
            // title, so it depends on the title set in the assembly attributes.
            string sRegisterKey = "Software\\Ralbevel Media\\" + sName;
            // CreateSubKey opens the key, or creates it when it is absent, so a key object is
            // available even on a first run.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sRegisterKey);
            try
            {
                // GetValue returns null when no LicenseKey value exists, which leaves the box
                // empty. The empty catch covers a stored value that is not a string and fails the
                // cast.
                txtCurrentSerial.Text = (string)key.GetValue("LicenseKey");
            }
            catch (Exception)
            {
            }

            // get buy now link
            if (mainWindow.ctrlRegister.g_sBuyKey != null)
            {
                // The buy button is offered only when the register control holds a buy key.
                btnBuyNow.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnBuyNow.Visibility = System.Windows.Visibility.Collapsed ;
            }
        }
        //******************************************************************************************************************
        private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is no longer pressed when it runs; that
                // case is swallowed so a quick click does nothing.
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }//*******************************************************************************************************************************
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The close, OK and Cancel buttons all just close the window; nothing is stored from
            // this dialog.
            this.Close();
        }//*******************************************************************************************************************************
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }//*******************************************************************************************************************************
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }//*******************************************************************************************************************************
        private void btnBuyNow_Click(object sender, RoutedEventArgs e)
        {
            // The register control's handler is called directly with a null sender and null event
            // args.
            mainWindow.ctrlRegister.btnBuyNow_Click(null, null);
        }//*******************************************************************************************************************************
        private void btnCheckKey_Click(object sender, RoutedEventArgs e)
        {
            // The key typed here reaches the register control only through its TextBox_Key. It is
            // set before that control's check handler is invoked with null arguments.
            mainWindow.ctrlRegister.TextBox_Key.Text = TextBox_Key.Text;
            mainWindow.ctrlRegister.btnCheckKey_Click(null, null);
            // The dialog closes as soon as the check call returns, whatever its outcome.
            this.Close();
        }//*******************************************************************************************************************************

    }//***********************************************************************************************************************************
}//**************************************************************************************************************************************
