using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;
using HDX4MediaConverter2;

namespace MyTube6
{
    public partial class ucConvertList : UserControl
    {
        private MainWindow mainWindow;

        #region "Convert list"
        HDX4MediaConverter2Impl oConverter;

        bool bConverting;
        /// <summary>
        /// Position in the list's collection of the item currently being converted.
        /// </summary>
        int iConvertIndex;
        /// <summary>
        /// Extension of the target files with its dot, for example ".mp4", read from the checked
        /// profile when the run starts.
        /// </summary>
        String sTargetExt;
        /// <summary>
        /// The checked profile file, handed to the converter with each conversion.
        /// </summary>
        String sProfileFile;

        public ucConvertList()
        {
            InitializeComponent();
            this.mainWindow = Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Must run after ucSettings.InitControl, because the format text is built from the
        /// profile names set there.
        /// </summary>
        public void InitControl()
        {
            oConverter = new HDX4MediaConverter2Impl();
            oConverter.ConvertCompleted += new AsyncCompletedEventHandler(oConverter_ConvertCompleted);

            BtnConvertVideo_Click(null, null);
        }

        public void CloseControl()
        {
            if (bConverting)
            {
                BtnCancelConvert_Click(null, null);
            }
        }

        /// <summary>
        /// Adds a file, checked and pending, built as the local playlist builds its items.
        /// </summary>
        public void AddFromDownload(string sInputFile)
        {
            VideoFileListData.VideoFileListItem videoFile = mainWindow.ctrlPlayList.addVideoFile(sInputFile);

            videoFile.IsSelected = true;
            videoFile.ProgressValue = 0;

            //Default status pending
            try
            {
                XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@TXT_STATUS_PENDING");
                videoFile.FileStatus = node.Value;
            }
            catch (System.Exception)
            {
            }

            ((ObservableCollection<VideoFileListData.VideoFileListItem>)this.listViewConvert.ItemsSource).Add(videoFile);
        }

        /// <summary>
        /// Start the conversion
        /// </summary>
        private void BtnStartConvert_Click(object sender, RoutedEventArgs e)
        {
            if (bConverting) return;

            ObservableCollection<VideoFileListData.VideoFileListItem> list = (ObservableCollection<VideoFileListData.VideoFileListItem>)this.listViewConvert.ItemsSource;

            //Check if one or more videos are checked
            int numberVidsChecked = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsSelected)
                {
                    numberVidsChecked++;
                }
            }
            if (numberVidsChecked <= 0) return;

            // The profile is the checked button of the list that matches the toggle pair, the
            // same way ucSettings.btnSave_Click finds it.
            Panel panelProfiles = mainWindow.ctrlSettings.panelVideoProfiles;
            if (BtnConvertAudio.IsChecked == true)
            {
                panelProfiles = mainWindow.ctrlSettings.panelAudioProfiles;
            }

            string xmlFilePath = null;
            foreach (UIElement item in panelProfiles.Children)
            {
                if (item.GetType() == typeof(ToggleButton) && ((ToggleButton)item).IsChecked == true)
                {
                    xmlFilePath = (string)((ToggleButton)item).Tag;
                }
            }
            if (xmlFilePath == null) return;

            // An unreadable profile or a missing extension node ends here as well.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFilePath);
                XmlNode ext = xmlDoc.DocumentElement.SelectSingleNode("m_CmFile/sFileExt/@defValue");
                sTargetExt = ext.Value;
                sProfileFile = xmlFilePath;
            }
            catch (System.Exception)
            {
                return;
            }

            this.bConverting = true;
            mainWindow.g_bConvertVideo = true;
            // The list is disabled during the run because iConvertIndex addresses items by
            // position. Items added by AddFromDownload go to the end and are still reached.
            this.listViewConvert.IsEnabled = false;

            BtnStartConvert.Visibility = System.Windows.Visibility.Hidden;
            BtnCancelConvert.Visibility = System.Windows.Visibility.Visible;

            this.iConvertIndex = 0;
            ConvertVideo();
        }

        /// <summary>
        /// Cancel pressed
        /// </summary>
        private void BtnCancelConvert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                oConverter.Cancel();
            }
            catch
            {
            }

            // The item being converted keeps its pending status and its check.
            EndConvert();
        }

        /// <summary>
        /// Converts the next checked item from iConvertIndex on, or ends the run after the last.
        /// </summary>
        private void ConvertVideo()
        {
            ObservableCollection<VideoFileListData.VideoFileListItem> list = (ObservableCollection<VideoFileListData.VideoFileListItem>)this.listViewConvert.ItemsSource;

            while (this.iConvertIndex < list.Count && !list[this.iConvertIndex].IsSelected)
            {
                this.iConvertIndex++;
            }
            if (this.iConvertIndex >= list.Count)
            {
                EndConvert();
                return;
            }

            VideoFileListData.VideoFileListItem video = list[this.iConvertIndex];
            video.ProgressValue = 0;

            // txtOutputPath ends with a backslash, as the download list builds its paths.
            String sTargetFile = mainWindow.ctrlDownloadList.txtOutputPath.Text + video.FileName + sTargetExt;
            // A file that is already in the output folder with the target extension would be
            // overwritten by its own conversion, so the target gets another name.
            if (String.Compare(sTargetFile, video.FileLink, true) == 0)
            {
                sTargetFile = mainWindow.ctrlDownloadList.txtOutputPath.Text + video.FileName + " (1)" + sTargetExt;
            }

            // A converter that can't start reports it through ConvertCompleted.
            oConverter.ConvertAsync(video.FileLink, sTargetFile, sProfileFile);
        }

        /// <summary>
        /// Conversion of one item finished. Raised on the UI thread.
        /// </summary>
        void oConverter_ConvertCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancelled conversion was already ended by the cancel button, maybe before this
            // event arrived, so it is ignored here.
            if (!bConverting || e.Cancelled) return;

            VideoFileListData.VideoFileListItem video = ((ObservableCollection<VideoFileListData.VideoFileListItem>)this.listViewConvert.ItemsSource)[this.iConvertIndex];
            if (e.Error != null)
            {
                SetFailed(video);
            }
            else
            {
                try
                {
                    XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Messages/@TXT_STATUS_DONE");
                    video.FileStatus = node.Value;
                }
                catch
                { }
                video.ProgressValue = 100;

                // Unchecked, so a later Convert click does not convert it again.
                video.IsSelected = false;
                video.IsConverted = true;
            }

            //Go to next file
            this.iConvertIndex++;
            ConvertVideo();
        }

        /// <summary>
        /// A failed item stays checked, so the next Convert click tries it again.
        /// </summary>
        private void SetFailed(VideoFileListData.VideoFileListItem video)
        {
            try
            {
                XmlNode node = mainWindow.g_xmlLangRoot.SelectSingleNode(@"/MyTube/Download/@TXT_INFO_FAILED");
                video.FileStatus = node.Value;
            }
            catch
            { }
            video.ProgressValue = 0;
        }

        private void EndConvert()
        {
            this.bConverting = false;
            mainWindow.g_bConvertVideo = false;
            this.listViewConvert.IsEnabled = true;

            BtnStartConvert.Visibility = System.Windows.Visibility.Visible;
            BtnCancelConvert.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Swap Button Click-Event Handlers
        /// <summary>
        /// Both toggles are set explicitly so they behave as a pair. The "|Video" and "|Audio"
        /// suffixes match the texts ucSettings writes when a profile is picked.
        /// </summary>
        public void BtnConvertVideo_Click(object sender, RoutedEventArgs e)
        {
            BtnConvertAudio.IsChecked = false;
            BtnConvertVideo.IsChecked = true;

            txtConvertFormat.Text = mainWindow.ctrlSettings.g_sVideoProfileName + "|Video";
        }

        public void BtnConvertAudio_Click(object sender, RoutedEventArgs e)
        {
            BtnConvertAudio.IsChecked = true;
            BtnConvertVideo.IsChecked = false;

            txtConvertFormat.Text = mainWindow.ctrlSettings.g_sAudioProfileName + "|Audio";
        }
        #endregion
    }
}
