/*
 * Modal message dialog owned by the main window. Callers set the text with SetText, pick the
 * visible buttons with ShowButtons, then show it; OK sets DialogResult to true, and Cancel or
 * Close set it to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MyTube6
{
    /// <summary>
    /// Interaction logic for wndMessage.xaml
    /// </summary>
    public partial class wndMessage : Window
    {
        #region "Variables"

        MainWindow mainWindow;

        #endregion
        #region "Events"

        public wndMessage()
        {
            InitializeComponent();

            mainWindow = Application.Current.MainWindow as MainWindow;
            // Owner keeps the dialog above the main window; it is null when the main window is not
            // a MainWindow.
            Owner = mainWindow;

        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and the catch ignores
                // that.
                this.DragMove();
            }
            catch
            {
            }
        }
        #endregion








        public void SetText(string msgtext)
        {


            txtMessage.Text = msgtext;


        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden button takes no layout space.
        /// </summary>
        public void ShowButtons(bool bYes, bool bNo)
        {

            if (bYes)
            {
                btnOK.Visibility = Visibility.Visible;
            }
            else
            {
                btnOK.Visibility = Visibility.Collapsed;
            }

            if (bNo)
            {
                btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                btnCancel.Visibility = Visibility.Collapsed;
            }






        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was shown with ShowDialog.
            DialogResult = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            DialogResult = false;
        }


    }
}
