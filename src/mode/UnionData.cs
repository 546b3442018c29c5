/*
 * A group of devices laid out as row by column, with the devices stored row-major in one flat
 * list. Changes to name, row, column, isTop and devices raise PropertyChanged, but assigning
 * masterDevice does not. getDeviceStr turns each grid row into one string of name,ip pairs joined
 * by '#'.
 */
using CALVATO.lib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace CALVATO.mode
{
    /// <summary>
    /// A named row-by-column grid of devices with one device marked as masterDevice.
    /// </summary>
    public class UnionData : INotifyPropertyChanged
    {
        private string _name;
        private int _row;
        private int _column;
        private int _isTop;
        private SsdpDevice _masterDevice;
        private List<SsdpDevice> _devices;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This leaves devices and masterDevice null and the numbers at 0 until the properties are
        /// set.
        /// </summary>
        public UnionData() { }

        public UnionData(string name, int row, int column, int isTop, List<SsdpDevice> devices, SsdpDevice masterDevice)
        {
            this.name = name;
            this.row = row;
            this.column = column;
            this.isTop = isTop;
            this.devices = devices;
            this.masterDevice = masterDevice;
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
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

        public int row
        {
            get { return _row; }
            set
            {
                _row = value;
                NotifyPropertyChanged("row");
            }
        }

        public int column
        {
            get { return _column; }
            set
            {
                _column = value;
                NotifyPropertyChanged("column");
            }
        }

        public int isTop
        {
            get { return _isTop; }
            set
            {
                _isTop = value;
                NotifyPropertyChanged("isTop");
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the list is replaced. Adding to or removing
        /// from the list raises nothing.
        /// </summary>
        public List<SsdpDevice> devices
        {
            get
            {
                return _devices;
            }
            set
            {
                _devices = value;
                NotifyPropertyChanged("devices");
            }
        }

        /// <summary>
        /// No change notification here, unlike the other properties.
        /// </summary>
        public SsdpDevice masterDevice
        {
            get { return _masterDevice; }
            set { _masterDevice = value; }
        }

        /// <summary>
        /// Row i and column j map to devices[i * column + j]. For example, with row 2 and column 2
        /// the result is ["a,ip0#b,ip1", "c,ip2#d,ip3"]. The list must hold at least row * column
        /// devices or indexing throws. A column of 0 leaves the builder empty, and Substring(1)
        /// then throws.
        /// </summary>
        public List<string> getDeviceStr()
        {
            StringBuilder devs = new StringBuilder();
            List<string> devList = new List<string>();
            for (int i = 0; i < row; i++)
            {
                for (int j = 0; j < column; j++)
                {
                    devs.Append("#")
                        .Append(devices[i * column + j].name)
                        .Append(",")
                        .Append(devices[i * column + j].ip);
                }
                // Substring(1) drops the '#' that the first device in the row added at the front.
                devList.Add(devs.ToString().Substring(1));
                devs.Clear();
            }
            return devList;
        }
    }
}
