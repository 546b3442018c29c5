/*
 * Holds a discovered network device's name and address, raising PropertyChanged when either is set
 * through its property so bound views refresh. It also carries public layout fields (grid cell,
 * offsets, neighbour links) and a play list. isEqual matches devices by address alone, while
 * Equals needs both name and address to match.
 */
using System.ComponentModel;
using System.Windows;

namespace CALVATO.lib {
    public class SsdpDevice : INotifyPropertyChanged {
        /// <summary>
        /// Writing _name or _ip directly skips the change notice; only the name and ip properties
        /// raise it.
        /// </summary>
        public string _name = "";
        public string _ip;
        public int positionX;
        public int positionY;
        public int row;
        public int column;
        public bool isTop;
        public string other;
        public int command;
        public bool isSupportTcpSearch=false;
        public event PropertyChangedEventHandler PropertyChanged;
        public double moveX = 0;
        public double moveY = 0;
        public System.Collections.ObjectModel.ObservableCollection<mode.PlayListItem> videoList;
        public SsdpDevice leftDevice;
        public SsdpDevice rightDevice;
        public SsdpDevice topDevice;
        public SsdpDevice bottomDevice;
        public SsdpDevice(string name, string ip) {
            this.name = name;
            this.ip = ip;
        }

        /// <summary>
        /// A null device gives false; ip itself must be non-null, since its Equals is called.
        /// </summary>
        public bool isEqual(SsdpDevice device) {
            if (device == null) return false;
            if (ip.Equals(device.ip)) return true;
            return false;
        }

        public void NotifyPropertyChanged(string propertyName) {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string name {
            get {
                return this._name;
            }
            set {
                this._name = value;
                NotifyPropertyChanged("name");
            }
        }


        public string ip {
            get {
                return this._ip;
            }
            set {
                this._ip = value;
                NotifyPropertyChanged("ip");
            }
        }

        /// <summary>
        /// Only name and ip are copied; layout fields, neighbours and videoList start at defaults.
        /// </summary>
        public SsdpDevice clone() {
            SsdpDevice device = new SsdpDevice(this.name,this.ip);
            return device;
        }

        /// <summary>
        /// Uses ==, so two null names compare equal; other is dereferenced and must be non-null.
        /// </summary>
        public bool Equals(SsdpDevice other) {
            if(this.name == other.name && this.ip == other.ip) {
                return true;
            }
            return false;
        }
    }
}
