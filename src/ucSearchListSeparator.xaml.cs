/*
 * Code-behind for a separator item in a search list. The constructor loads the XAML and caches the
 * application's main window, which is null if that window is not a MainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MyTube6
{
    /// <summary>
    /// Interaction logic for ucSearchListSeparator.xaml
    /// </summary>
    public partial class ucSearchListSeparator : UserControl
    {
        #region "Variables"

        MainWindow mainWindow;

        public string PortalName = "";


        #endregion

        #region "Events"

        public ucSearchListSeparator()
        {
            InitializeComponent();

            mainWindow = Application.Current.MainWindow as MainWindow;
        }


        #endregion
    }
}
