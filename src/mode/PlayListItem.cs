/*
 * A bindable entry for a video or play list. Every property except id raises PropertyChanged when
 * set. Page_Video uses index as a stable key for each row and isShowing as the row's checkbox
 * state. clone makes a detached copy.
 */
using System.ComponentModel;

namespace CALVATO.mode
{
    public class PlayListItem : INotifyPropertyChanged
    {
        private int _index;

        private string _name;

        private string _size;

        /// <summary>
        /// A play count that starts at 1, not 0.
        /// </summary>
        private int _times = 1;

        /// <summary>
        /// The id starts at -2 until it is assigned.
        /// </summary>
        private int _id = -2;

        /// <summary>
        /// In Page_Video this is the checked flag. getCheckedItems and the check-all handlers read
        /// and write it.
        /// </summary>
        private bool _isShowing;

        private bool _exist;

        private int _progress;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Page_Video rewrites index to 0..n-1 on each refresh, and its buttons carry this value in
        /// Tag.
        /// </summary>
        public int index
        {
            get { return _index; }
            set
            {
                _index = value;
                NotifyPropertyChanged("index");
            }
        }

        public string name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("name");
            }
        }

        public string size
        {
            get { return _size; }
            set
            {
                _size = value;
                NotifyPropertyChanged("size");
            }
        }

        public int times
        {
            get { return _times; }
            set
            {
                _times = value;
                NotifyPropertyChanged("times");
            }
        }

        /// <summary>
        /// Setting id raises no PropertyChanged, so bindings to id will not see the change.
        /// </summary>
        public int id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        public bool isShowing
        {
            get { return _isShowing; }
            set
            {
                _isShowing = value;
                NotifyPropertyChanged("isShowing");
            }
        }

        public bool exist
        {
            get { return _exist; }
            set
            {
                _exist = value;
                NotifyPropertyChanged("exist");
            }
        }

        public int progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                NotifyPropertyChanged("progress");
            }
        }

        /// <summary>
        /// Everything but progress is copied, so the clone's progress starts at 0. PropertyChanged
        /// subscribers are not carried over.
        /// </summary>
        public PlayListItem clone()
        {
            return new PlayListItem
            {
                index = this.index,
                name = this.name,
                size = this.size,
                times = this.times,
                isShowing = this.isShowing,
                exist = this.exist,
                id = this.id
            };
        }
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
