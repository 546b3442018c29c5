/*
 * A modal dialog that lets the user pick one device from a list of devices. Prompt builds the
 * window inside a blocking Dispatcher.Invoke and shows it only when at least one device has a
 * non-empty ip. The constructor and the OK and Cancel handlers write the outcome into static
 * fields, and Prompt reads those fields after the dialog closes. Because that state is static,
 * every prompt shares one set of fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Media;

namespace CALVATO.lib
{
    /// <summary>
    /// ChooseDeviceBox.xaml
    /// </summary>
    public partial class ChooseDeviceBox : Window
    {
        /// <summary>
        /// Static outcome fields. The constructor resets them and the buttons set them, and Prompt
        /// reads them once the Invoke call returns.
        /// </summary>
        private static bool Result = false;
        private static SsdpDevice masterDevice = null;
        private static bool hasDevice = false;

        private ChooseDeviceBox(List<SsdpDevice> devices, SsdpDevice selected)
        {
            InitializeComponent();
            Result = false;
            hasDevice = false;
            masterDevice = selected;
            this.devicesComboBox.Items.Clear();
            foreach (SsdpDevice dev in devices)
            {
                if (!String.IsNullOrEmpty(dev.ip))
                {
                    hasDevice = true;
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = dev.name;
                    item.ToolTip = dev.ip;
                    item.Height = 25;
                    item.Padding = new Thickness(10, 0, 0, 0);
                    item.VerticalContentAlignment = VerticalAlignment.Center;
                    item.BorderThickness = new Thickness(1);
                    this.devicesComboBox.Items.Add(item);
                    // The entry whose ip matches the passed-in device is preselected, so the
                    // current choice shows when the dialog opens.
                    if (masterDevice != null && dev.ip == masterDevice.ip)
                    {
                        this.devicesComboBox.SelectedItem = item;
                    }
                }
            }
        }

        public static SsdpDevice Prompt(List<SsdpDevice> devices, SsdpDevice selected, Window owner = null)
        {
            if (owner == null)
            {
                owner = MainWindow.mainWindow;
            }
            // Invoke blocks until the delegate finishes, and ShowDialog blocks until the window
            // closes, so Result and masterDevice already hold the user's answer on the next line.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ChooseDeviceBox window = new ChooseDeviceBox(devices, selected);
                // If no device has an ip, the dialog is never shown, Result stays false, and
                // Prompt returns null.
                if (hasDevice)
                {
                    window.Owner = owner;
                    window.ShowDialog();
                }
            }));
            if (!Result)
            {
                return null;
            }
            else if (masterDevice != null)
            {
                // If OK was pressed with nothing selected, this is still the device passed in as
                // selected.
                return masterDevice;
            }
            return null;
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)this.devicesComboBox.SelectedItem;
            if (item != null)
            {
                // This builds a new SsdpDevice from the name in Content and the ip in ToolTip
                // instead of returning an object from the input list.
                masterDevice = new SsdpDevice(item.Content.ToString(), item.ToolTip.ToString());
            }
            Result = true;
            this.Close();
            e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
            e.Handled = true;
        }

        private void win_mouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging with the left button anywhere that raises this event moves the window.
            this.DragMove();
        }
    }
}
