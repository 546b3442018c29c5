/*
 * A bindable row for a list of lists. Each property setter raises PropertyChanged with the
 * property's own name so that WPF bindings refresh. The two constructors fill either size or
 * isUsing and leave the other at its default.
 */
using System.ComponentModel;

namespace CALVATO.mode
{
    public class ListsItem : INotifyPropertyChanged
    {
        private int _index;

        private string _name;

        private string _size;

        private bool _isUsing;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// isUsing stays false with this constructor.
        /// </summary>
        public ListsItem(int index, string name, string size)
        {
            this.index = index;
            this.name = name;
            this.size = size;
        }

        /// <summary>
        /// size stays null with this constructor.
        /// </summary>
        public ListsItem(int index, string name, bool isUsing)
        {
            this.index = index;
            this.name = name;
            this.isUsing = isUsing;
        }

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

        public bool isUsing
        {
            get { return _isUsing; }
            set
            {
                _isUsing = value;
                NotifyPropertyChanged("isUsing");
            }
        }

        /// <summary>
        /// The null check skips raising the event when nothing is subscribed. This is the case
        /// while the constructors run their setters.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
