/*
 * Holds one downloadable video entry as a bindable object: its links and extensions, its portal
 * details, a cookie container, selection and download flags, progress and a status text. It also
 * defines a collection type that lists such entries. Most setters store the value and then raise
 * PropertyChanged with the property's own name, so bound views refresh. IsDownloading and
 * IsDownloaded only store the value, so nothing bound to them is told when they change. The
 * collection adds nothing to ObservableCollection, which already reports adds and removes; edits
 * to one entry reach the UI through that entry's own event.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Net;

namespace DownloadData
{
    /// <summary>
    /// Each instance is one entry. Its fields start as null, false or zero until a setter or the
    /// two-argument constructor fills them.
    /// </summary>
    public class FlashVideo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backs FileName and ToString. ToString calls a method on it, so it must be non-null
        /// before the entry is displayed as text.
        /// </summary>
        String filename;
        String filelink;
        String filelinkhq;
        String inputurl;
        String fileextension;
        String fileextensionhq;
        String fileformat;

        String detailportal;
        String detailduration;
        String detailviews;
        String detailrating;

        String portallogo;

        /// <summary>
        /// Holds cookies for this entry. The setter stores the given container reference as it is,
        /// so later changes to that container are seen here too.
        /// </summary>
        CookieContainer cookie;

        Boolean addtovideo;
        Boolean addtoaudio;
        Boolean isselected;
        Boolean isdownloaded;
        Boolean isdownloading;

        /// <summary>
        /// Progress is a plain double with no range check here, so the code that sets it and any
        /// bound progress bar decide the scale.
        /// </summary>
        double progressvalue;
        String status;

        #region Konstruktoren
        public FlashVideo() { }
        /// <summary>
        /// Fills only the name and the link, and raises no PropertyChanged, because no handler can
        /// be attached during construction.
        /// </summary>
        public FlashVideo(String name, String url)
        {
            filename = name;
            filelink = url;
        }
        #endregion


        /// <summary>
        /// Returns the file name as the text a list shows when it has no template. It throws if
        /// FileName is still null, as it is after the parameterless constructor.
        /// </summary>
        public override string ToString()
        {
            return filename.ToString();
        }

        #region Getter und Setter
        public String FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                OnPropertyChanged("FileName");
            }
        }

        public String FileLink
        {
            get { return filelink; }
            set
            {
                filelink = value;
                OnPropertyChanged("FileLink");
            }
        }

        public String FileLinkHQ
        {
            get { return filelinkhq; }
            set
            {
                filelinkhq = value;
                OnPropertyChanged("FileLinkHQ");
            }
        }

        public String FileExt
        {
            get { return fileextension; }
            set
            {
                fileextension = value;
                OnPropertyChanged("FileExt");
            }
        }

        public String FileExtHQ
        {
            get { return fileextensionhq; }
            set
            {
                fileextensionhq = value;
                OnPropertyChanged("FileExtHQ");
            }
        }

        public String FileFormat
        {
            get { return fileformat; }
            set
            {
                fileformat = value;
                OnPropertyChanged("FileFormat");
            }
        }

        public String InputUrl
        {
            get { return inputurl; }
            set
            {
                inputurl = value;
                OnPropertyChanged("InputUrl");
            }
        }

        public String PortalLogo
        {
            get { return portallogo; }
            set
            {
                portallogo = value;
                OnPropertyChanged("PortalLogo");
            }
        }

        public CookieContainer Cookie
        {
            get { return cookie; }
            set
            {
                cookie = value;
                OnPropertyChanged("Cookie");
            }
        }

        public String DetailPortal
        {
            get { return detailportal; }
            set
            {
                detailportal = value;
                OnPropertyChanged("DetailPortal");
            }
        }

        public String DetailDuration
        {
            get { return detailduration; }
            set
            {
                detailduration = value;
                OnPropertyChanged("DetailDuration");
            }
        }

        public String DetailViews
        {
            get { return detailviews; }
            set
            {
                detailviews = value;
                OnPropertyChanged("DetailViews");
            }
        }

        public String DetailRating
        {
            get { return detailrating; }
            set
            {
                detailrating = value;
                OnPropertyChanged("DetailRating");
            }
        }

        public Boolean IsSelected
        {
            get { return isselected; }
            set
            {
                isselected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public Boolean AddToVideo
        {
            get { return addtovideo; }
            set
            {
                addtovideo = value;
                OnPropertyChanged("AddToVideo");
            }
        }

        public Boolean AddToAudio
        {
            get { return addtoaudio; }
            set
            {
                addtoaudio = value;
                OnPropertyChanged("AddToAudio");
            }
        }


        /// <summary>
        /// Unlike most setters here, this one raises no PropertyChanged, so a binding to
        /// IsDownloading is not refreshed when the value changes.
        /// </summary>
        public Boolean IsDownloading
        {
            get { return isdownloading; }
            set
            {
                isdownloading = value;
            }
        }

        /// <summary>
        /// Also stores the value silently, so a view has to re-read IsDownloaded to see a new
        /// value.
        /// </summary>
        public Boolean IsDownloaded
        {
            get { return isdownloaded; }
            set
            {
                isdownloaded = value;
            }
        }

        public double ProgressValue
        {
            get { return progressvalue; }
            set
            {
                progressvalue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public String Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }

        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raises PropertyChanged with the given name. The name must match the property's name
        /// exactly for a binding to react, and with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // Skips the call when no handler is attached, because invoking a null delegate throws.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

    }

    //Die eigentliche Datenquelle
    public class FlashVideoData : ObservableCollection<FlashVideo>
    {
        /// <summary>
        /// Starts empty. Each add, remove or reset raises CollectionChanged, which lets a bound
        /// list follow the collection.
        /// </summary>
        public FlashVideoData()
        {
            
        }
    }
}
