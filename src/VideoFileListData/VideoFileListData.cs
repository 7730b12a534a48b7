/*
 * Represents one media file entry as a bindable item: name, path, duration, format, status,
 * technical details, a cut range, tag metadata, a cover location and progress. It also defines an
 * observable list of such items. Most setters store the value and raise PropertyChanged with the
 * property's own name, so bound views update. The bitrate, screen size, frame rate, IsConverted
 * and both cut positions only store their value and notify nobody. CutString starts as a single
 * hyphen, while every other text field starts as null.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace VideoFileListData
{
    /// <summary>
    /// Each item is independent. Its fields stay null, false or zero until the three-argument
    /// constructor or a setter fills them.
    /// </summary>
    public class VideoFileListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backs FileName and ToString. ToString calls a method on it, so a null name makes
        /// ToString throw.
        /// </summary>
        String filename;
        String filelink;
        String fileduration;
        String fileformat;
        String filestatus;
        /// <summary>
        /// Bitrate, screen size and frame rate are kept as text, so no parsing or validation
        /// happens here.
        /// </summary>
        String bitrate;
        String screensize;
        String framerate; 
        
        Boolean isselected;
        Boolean isconverted;
        
        /// <summary>
        /// Starts as a hyphen rather than null, so a view bound to CutString has text to show
        /// before any cut range is set.
        /// </summary>
        String cutstring = "-";
        /// <summary>
        /// The cut start and stop are separate doubles. Nothing here checks that start comes before
        /// stop or that either lies within the duration.
        /// </summary>
        double cutStartPosition;
        double cutStopPosition;

        double progressvalue;

		String coverlink; // the cover image location

        String title;
        String artist;
        String album;
        String comment;
        /// <summary>
        /// Track and year are strings, so any text is accepted and stored exactly as given.
        /// </summary>
        String track;
        String year;

        #region Konstruktoren
        public VideoFileListItem() { }
        /// <summary>
        /// Stores name, path and duration without notifying. The duration stays text, so callers
        /// must parse it themselves if they need a number.
        /// </summary>
        public VideoFileListItem(String name, String path, String duration)
        {
            filename = name;
            filelink = path;
            fileduration = duration;
        }
        #endregion        

        /// <summary>
        /// Returns the file name as the default display text. It throws while FileName is null, for
        /// example right after the parameterless constructor.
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

        public String FileDuration
        {
            get { return fileduration; }
            set
            {
                fileduration = value;
                OnPropertyChanged("FileDuration");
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

        public String FileStatus
        {
            get { return filestatus; }
            set
            {
                filestatus = value;
                OnPropertyChanged("FileStatus");
            }
        }

        /// <summary>
        /// This setter, like those for screen size and frame rate, raises no PropertyChanged, so a
        /// binding is not told when the value changes.
        /// </summary>
        public String FileBitrate
        {
            get { return bitrate; }
            set
            {
                bitrate = value;
            }
        }

        public String FileScreensize
        {
            get { return screensize; }
            set
            {
                screensize = value;
            }
        }

        public String FileFramerate
        {
            get { return framerate; }
            set
            {
                framerate = value;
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

        /// <summary>
        /// Stores the flag silently. A view showing IsConverted sees a new value only when it reads
        /// the property again.
        /// </summary>
        public Boolean IsConverted
        {
            get { return isconverted; }
            set
            {
                isconverted = value;
            }
        }

        /// <summary>
        /// Changing a cut position does not change CutString, and it raises no event, so a view
        /// that shows the range through CutString keeps its old text.
        /// </summary>
        public double dCutStartPosition
        {
            get { return cutStartPosition; }
            set
            {
                cutStartPosition = value;
            }
        }

        public double dCutStopPosition
        {
            get { return cutStopPosition; }
            set
            {
                cutStopPosition = value;
            }
        }

        /// <summary>
        /// CutString is the only cut-related property that notifies, so bound views follow this
        /// text rather than the two positions.
        /// </summary>
        public String CutString
        {
            get { return cutstring; }
            set
            {
                cutstring = value;
                OnPropertyChanged("CutString");
            }
        }

        public String MetaTitle
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("MetaTitle");
            }
        }

        public String MetaArtist
        {
            get { return artist; }
            set
            {
                artist = value;
                OnPropertyChanged("MetaArtist");
            }
        }

        public String MetaAlbum
        {
            get { return album; }
            set
            {
                album = value;
                OnPropertyChanged("MetaAlbum");
            }
        }

        public String MetaComment
        {
            get { return comment; }
            set
            {
                comment = value;
                OnPropertyChanged("MetaComment");
            }
        }

        public String MetaTrack
        {
            get { return track; }
            set
            {
                track = value;
                OnPropertyChanged("MetaTrack");
            }
        }

        public String MetaYear
        {
            get { return year; }
            set
            {
                year = value;
                OnPropertyChanged("MetaYear");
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

        public String CoverLink
        {
            get { return coverlink; }
            set
            {
                coverlink = value;
                OnPropertyChanged("CoverLink");
            }
        }

        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raises PropertyChanged with the given name. That name must match the property's name
        /// exactly for a binding to update, and with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            // The null check avoids invoking a delegate that has no handlers, which would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

    }

    //Die eigentliche Datenquelle
    public class VideoFileList : ObservableCollection<VideoFileListItem>
    {
        /// <summary>
        /// Starts empty. ObservableCollection raises CollectionChanged for each add, remove or
        /// reset, which keeps a bound list in step.
        /// </summary>
        public VideoFileList()
        {
            
        }
    }
}
