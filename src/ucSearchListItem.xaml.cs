/*
 * Shows one search-result row. Its four icon images switch to a light variant on hover and back on
 * leave, and its clicks send the row's FileLink to the main window's playlist, to its download
 * list or to the browser. Playing, from the play icon or a left double-click on the thumbnail,
 * calls the search list's PlayerPlay without passing this row's link. Callers must set FileLink
 * before a click for the link-based actions to get a value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace MyTube6
{
    public partial class ucSearchListItem : UserControl
    {
        /// <summary>
        /// Both links default to empty strings, not null, so a row whose links were never set
        /// passes an empty string to its handlers.
        /// </summary>
        public string EmbeddedLink = "";
        public string FileLink = "";

        private MainWindow mainWindow;

        public ucSearchListItem()
        {
            InitializeComponent();

            // This is null if the application's main window is of another type, and every click
            // handler dereferences it.
            mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
        }


        #region Images

        private void imgPlay_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Pack URIs load images compiled into the application; if loading throws, the
                // image keeps its current source. Each Enter/Leave pair swaps between the _light
                // file and the plain file of the same button.
                imgPlay.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_play_light.png"));
            }
            catch { }
        }

        private void imgPlay_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                imgPlay.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_play.png"));
            }
            catch { }
        }

        private void imgPlaylist_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                imgPlaylist.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_playlist_light.png"));
            }
            catch { }
        }

        private void imgPlaylist_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                imgPlaylist.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_playlist.png"));
            }
            catch { }
        }

        private void imgDownload_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                imgDownload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_download_light.png"));
            }
            catch { }
        }

        private void imgDownload_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                imgDownload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_download.png"));
            }
            catch { }
        }

        private void imgBrowse_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                imgBrowse.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_browse_light.png"));
            }
            catch { }
        }

        private void imgBrowse_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                imgBrowse.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Images/Buttons/searchItem_browse.png"));
            }
            catch { }
        }
        #endregion


        #region click events
        private void imgPlay_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Playback goes through the search list, which decides what plays; this row's FileLink
            // is not passed.
            mainWindow.ctrlSearchList.PlayerPlay();
        }

        private void imgPlaylist_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // FileLink is passed unchecked, so an unset link reaches ParseUrl as an empty string;
            // the download handler works the same way.
            mainWindow.ctrlPlayList.ParseUrl(FileLink);
        }

        private void imgDownload_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mainWindow.ctrlDownloadList.ParseUrl(FileLink);
        }

        private void imgBrowse_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoToWebPage(FileLink);
        }

        private void MovieThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double-click; single clicks and other
            // buttons do nothing.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                mainWindow.ctrlSearchList.PlayerPlay();
            }
        }

        private void GoToWebPage(string WebUrl)
        {
            Uri webUri;
            if (!Uri.TryCreate(WebUrl, UriKind.Absolute, out webUri) || (webUri.Scheme != Uri.UriSchemeHttp && webUri.Scheme != Uri.UriSchemeHttps))
            {
                return;
            }

            System.Diagnostics.Process myProcess = new System.Diagnostics.Process();
            // AbsoluteUri is the parsed, normalized form, so the shell receives that rather than
            // the raw FileLink string.
            myProcess.StartInfo.FileName = webUri.AbsoluteUri;
            try
            {
                // Start errors, such as no handler being registered for the address, are ignored.
                myProcess.Start();
            }
            catch (Exception)
            { }
            // Dispose runs whether or not Start succeeded and releases only this Process object; a
            // browser it launched keeps running.
            myProcess.Dispose();
        }

        #endregion



    }
}
