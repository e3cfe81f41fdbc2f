/*
 * Holds the display data for one detected media item, and each property raises a change
 * notification for bindings. Caption is derived: it is Title when Title is non-empty, otherwise
 * Url. ToString returns Caption, so list controls show the same text.
 */
using System;
using VD.Core.Common;

namespace PelsaRex.ViewModel
{
    public class DetectedItemViewModel : Notifier
    {
        #region Properties and Private Members

        public override string ToString()
        {
            return Caption;
        }
        /// <summary>
        /// Example: with Title null and Url "a", Caption is "a"; once Title is "b", Caption is "b".
        /// Caption has no backing field, so the Title and Url setters raise its notification.
        /// </summary>
        public string Caption { get { return !string.IsNullOrEmpty(Title) ? Title : Url; } }

        private string _author;
        public string Author
        {
            get { return _author; }
            set
            {
                // Setters in this class notify on every assignment, even when the value is
                // unchanged.
                _author = value;
                NotifyPropertyChanged("Author");
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                NotifyPropertyChanged("Description");
            }
        }

        private string _duration;
        public string Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                NotifyPropertyChanged("Duration");
            }
        }

        private string _site;
        public string Site
        {
            get { return _site; }
            set
            {
                _site = value;
                NotifyPropertyChanged("Site");
            }
        }

        private string _thumbnail;
        public string Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                NotifyPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Null means no upload date is known.
        /// </summary>
        private DateTime? _uploadDate;
        public DateTime? UploadDate
        {
            get { return _uploadDate; }
            set
            {
                _uploadDate = value;
                NotifyPropertyChanged("UploadDate");
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
                NotifyPropertyChanged("Caption");
            }
        }
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                NotifyPropertyChanged("Url");
                NotifyPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Unlike the other properties, PlaylistUrl raises no change notification, so bindings do
        /// not see later changes to it.
        /// </summary>
        public string PlaylistUrl
        {
            get;
            set;
        }
        #endregion

    }
}
