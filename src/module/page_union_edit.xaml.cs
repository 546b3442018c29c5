/*
 * Lets the user build or edit a named grid of devices, sized rows by columns, with one master
 * device. Devices come from an SSDP search, and the sorted result replaces the bound list and is
 * cached through SSDPDbs, which also fills the list on load. drawUnion rebuilds the grid from
 * unionDevice, a row-major list with one entry per cell, and collectUnion reads the cells' Tags
 * back into that list. So every change of shape or layout collects first and then redraws. Left
 * clicks place a device in a cell, right clicks lift one out to be placed again, and saving hands
 * the list to Page_Union.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CALVATO.lib;
using CALVATO.mode;

namespace CALVATO.module
{
    /// <summary>
    /// Page_union_edit.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Union_Edit : Page
    {
        /// <summary>
        /// 默认两行三列
        /// </summary>
        private int row = 2;
        /// <summary>
        /// The grid starts at two rows by three columns, and On_Page_Load sets this again for a new
        /// group.
        /// </summary>
        private int column = 3;
        /// <summary>
        /// Sets which colour and stacking layer the first cell gets in drawUnion; it is stored as
        /// isTop 1 or 0.
        /// </summary>
        private Boolean firstIsTop = false;
        /// <summary>
        /// Static and set from outside this page: true loads the current group for editing, false
        /// starts a new one, and it also decides where save and back navigate.
        /// </summary>
        public static Boolean isEdit = false;
        SSDPDiscover ssdpDiscover = null;
        private ObservableCollection<SsdpDevice> sourceDevice = new ObservableCollection<SsdpDevice>();
        /// <summary>
        /// The device waiting to be placed by the next left click on a cell. It comes either from
        /// the list selection or from a cell emptied by a right click.
        /// </summary>
        private SsdpDevice selectedDevice = null;
        /// <summary>
        /// Comes only from the edited group's data and is passed to the master prompt as its
        /// starting choice.
        /// </summary>
        private SsdpDevice masterDevice = null;
        /// <summary>
        /// Holds one entry per cell in row-major order. Empty cells hold a device with an empty
        /// name and IP.
        /// </summary>
        private List<SsdpDevice> unionDevice = null;
        /// <summary>
        /// While false, drawUnion does nothing and the text handlers skip collectUnion. This lets
        /// On_Page_Load set the text boxes without their TextChanged handlers rebuilding the grid
        /// from half-loaded state.
        /// </summary>
        private Boolean canDrawUnion = true;

        private SSDPDbs ssdpDbs = null;

        public Page_Union_Edit()
        {
            InitializeComponent();
            wifiSearch.Visibility = Visibility.Visible;
            waitCircle.Visibility = Visibility.Hidden;
            searchProgress.Visibility = Visibility.Hidden;

            ssdpDiscover = new SSDPDiscover();
            ssdpDiscover.delegateDeviceFindOver += new Delegate_DeviceFindOver(searchDevicesEnd);
            ssdpDiscover.delegateDeviceFindProgress += new Delegate_DeviceFindProgress(deviceFindProgress);
            devicelistBox.ItemsSource = this.sourceDevice;
        }

        private void On_Page_Load(object sender, RoutedEventArgs e)
        {
            if(ssdpDbs == null)
            {
                ssdpDbs = new SSDPDbs();
            }
            if(sourceDevice.Count <= 0)
            {
                // The cache is read only when the list is empty, so a later load keeps the devices
                // that are already shown.
                foreach (SsdpDevice device in ssdpDbs.read())
                {
                    sourceDevice.Add(device);
                }
            }
            // Setting rowTextBox and columnTextBox below raises their change handlers. With
            // drawing off, those handlers cannot collect the old grid over the loaded unionDevice,
            // and the grid is drawn once at the end.
            canDrawUnion = false;
            if (isEdit)
            {
                UnionData unionData = Page_Union.page_union.getCurrentUnionData();
                if(unionData != null)
                {
                    row = unionData.row;
                    column = unionData.column;
                    firstIsTop = unionData.isTop == 1;
                    unionDevice = unionData.devices;
                    unionName.Text = unionData.name;
                    rowTextBox.Text = row.ToString();
                    columnTextBox.Text = column.ToString();
                    isTopCheckBox.IsChecked = firstIsTop;
                    masterDevice = unionData.masterDevice;
                }
            }
            else
            {
                row = 2;
                column = 3;
                firstIsTop = false;
                unionDevice = new List<SsdpDevice>();
                unionName.Text = "demo";
                rowTextBox.Text = row.ToString();
                columnTextBox.Text = column.ToString();
                isTopCheckBox.IsChecked = firstIsTop;
            }
            canDrawUnion = true;
            drawUnion();
        }

        /// <summary>
        /// 设备搜索进度改变时调用
        /// </summary>
        /// <param name="progress"></param>
        private void deviceFindProgress(int progress) 
        {
            // Discovery reports progress through a delegate, so the label update is sent to the UI
            // thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                searchProgress.Content = progress.ToString() + "%";
            }));
        }

        /// <summary>
        /// 搜索结束后
        /// </summary>
        public void searchDevicesEnd()
        {
            // Runs on the UI thread because it changes the bound ObservableCollection and the
            // controls.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ssdpDiscover.resultDeviceList.Count >= 0)
                {
                    sourceDevice.Clear();
                    // The result is sorted by name before it is both shown and written to the
                    // cache, so the next load reads it back in the same order.
                    ssdpDiscover.resultDeviceList.Sort((a, b) => { return a.name.CompareTo(b.name); });
                    foreach (SsdpDevice device in ssdpDiscover.resultDeviceList)
                    {
                        sourceDevice.Add(device);
                    }
                    ssdpDbs.write(ssdpDiscover.resultDeviceList);
                }
                wifiSearch.Visibility = Visibility.Visible;
                waitCircle.Visibility = Visibility.Hidden;
                searchProgress.Visibility = Visibility.Hidden;
            }));
        }

        /// <summary>
        /// 触发搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wifiSearch_Click(object sender, RoutedEventArgs e)
        {
            // The search button is hidden until searchDevicesEnd restores it, so a second search
            // cannot be started while one is running.
            wifiSearch.Visibility = Visibility.Hidden;
            waitCircle.Visibility = Visibility.Visible;
            searchProgress.Visibility = Visibility.Visible;
            ssdpDiscover.startDeviceSearch();
            searchProgress.Content = "0%";
            
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            // When editing, the page returns to the group view and sets its isNew flag; otherwise
            // it returns to the group list.
            if(Page_Union_Edit.isEdit)
            {
                Page_Union_Look.isNew = true;
                PageFactory.getInstance().toUnionLook();
            }
            else
            {
                PageFactory.getInstance().toUnion();
            }
        }

        private void btn_unionSave_Click(object sender, RoutedEventArgs e)
        {
            // Commas in the name become underscores, and the result is trimmed before the empty
            // check.
            String name = unionName.Text.Replace(',', '_').Trim();
            int isTop = firstIsTop ? 1 : 0;
            collectUnion();
            // collectUnion stores one entry per cell, empty cells as placeholders with no name, so
            // only the named entries count as placed devices; a group needs at least two.
            if (string.IsNullOrEmpty(name) || row < 1 || column < 1 || unionDevice.FindAll(d => !string.IsNullOrEmpty(d.name)).Count <= 1)
            {
                MessageBoxX.Message(this.FindResource("dl_data_notfull").ToString(), null);
                return;
            }
            // The add button stays disabled while the master prompt is open and until the data has
            // been handed over.
            btn_unionAdd.IsEnabled = false;
            // The prompt gets every cell entry, placeholders included, with the current master as
            // its starting choice.
            SsdpDevice master = ChooseDeviceBox.Prompt(unionDevice, masterDevice, null);
            if (isEdit)
            {
                Page_Union.page_union.updateData(new UnionData(name, row, column, isTop, unionDevice, master));
            }
            else
            {
                Page_Union.page_union.addData(new UnionData(name, row, column, isTop, unionDevice, master));
            }
            btn_unionAdd.IsEnabled = true;
            // After saving, this reuses the back handler so the navigation follows isEdit.
            btn_back_Click(null, null);
        }
        /// <summary>
        /// 模拟用多个border组合成“回字”
        /// z-index的作用是定位元素的层级，z-index越小优先级越低,就越容易被别人覆盖
        /// </summary>
        private void drawUnion()
        {
            if ((unionWrap == null)||!canDrawUnion)
            {
                return;
            }
            unionWrap.Children.Clear();
            // Each circle is 100 wide with a -10 left margin, so it takes 90 in layout. For
            // example, 3 columns give a width of 270, which makes the WrapPanel break after
            // exactly one row of cells.
            unionWrap.Width = column * 90;

            for (int m = 1; m <= row; m++)
            {
                for (int n = 1; n <= column; n++)
                {
                    Border outWrap = new Border();//外围
                    outWrap.Width = 100;
                    outWrap.Height = 100;
                    outWrap.Margin = new Thickness(-10, -10, 0, 0);
                    outWrap.CornerRadius = new CornerRadius(50);
                    // This gives a checkerboard pattern. With firstIsTop false, cell 1-1 is dark
                    // at z-index 0 and 1-2 is light at 1. Each raised circle covers the -10
                    // overlap of its lower neighbours, and checking the box swaps which cells are
                    // raised.
                    if (((m % 2 == n % 2) && !firstIsTop) || ((m % 2 != n % 2) && firstIsTop))
                    {
                        outWrap.Background = new SolidColorBrush(Color.FromRgb(56, 62, 81));
                        outWrap.SetValue(Panel.ZIndexProperty, 0);
                    }
                    else
                    {
                        outWrap.Background = new SolidColorBrush(Color.FromRgb(70, 81, 117));
                        outWrap.SetValue(Panel.ZIndexProperty, 1);
                    }
                    TextBox text = new TextBox();
                    text.HorizontalContentAlignment = HorizontalAlignment.Center;
                    text.VerticalContentAlignment = VerticalAlignment.Center;
                    text.TextWrapping = TextWrapping.Wrap;
                    text.Foreground = new SolidColorBrush(Color.FromRgb(116, 167, 129));
                    text.Background = new SolidColorBrush(Color.FromArgb(0, 70, 81, 117));
                    text.Padding = new Thickness(10, 0, 10, 0);
                    text.BorderThickness = new Thickness(0);
                    text.IsReadOnly = true;
                    text.Cursor = Cursors.Pen;
                    text.PreviewMouseRightButtonDown += OnMouseRightClick;
                    text.PreviewMouseLeftButtonDown += OnMouseLeftClick;

                    // This maps the cell to its row-major slot; in a 2x3 grid, cell 2-1 maps to
                    // index 3. A shape change therefore reflows the same list into new positions.
                    int index = (m - 1) * column + n - 1;
                    if (index < unionDevice.Count)
                    {
                        text.Text = unionDevice[index].name;
                        text.Tag = unionDevice[index];
                        text.ToolTip = m + "-" + n + " " + unionDevice[index].ip;
                    }
                    else
                    {
                        text.Text = "";
                        text.Tag = new SsdpDevice("", "");
                        text.ToolTip = m + "-" + n;
                    }
                    
                    //1.依次将小的内圈添加到大的外圈去
                    outWrap.Child = text;
                    //2.将外圈添加到路口区（WrapPanel）去，至此添加完毕。
                    unionWrap.Children.Add(outWrap);
                }
            }

        }

        private void devicelistBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(((ListBox)e.Source).SelectedIndex >= 0)
            {
                // Choosing in the list replaces any device held from a right click, and the held
                // device uses the clone() result rather than the list item itself.
                selectedDevice = ((SsdpDevice)devicelistBox.SelectedItem).clone();
            }
        }

        /// <summary>
        /// 右键改变item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseRightClick(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)e.Source;
            // A right click on an empty cell is ignored.
            if (string.IsNullOrEmpty(textBox.Text))
            {
                return;
            }
            // The list selection is cleared so that the lifted device is the one the next left
            // click places, which moves it to another cell.
            devicelistBox.SelectedIndex = -1;
            SsdpDevice device = (SsdpDevice)textBox.Tag;
            selectedDevice = device.clone();
            textBox.Text = "";
            textBox.Tag = new SsdpDevice("", "");
        }

        /// <summary>
        /// 左键改变item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftClick(object sender, RoutedEventArgs e)
        {
            // Nothing is placed if no device is held and nothing is selected in the list.
            if (devicelistBox.SelectedIndex < 0 && selectedDevice == null)
            {
                return;
            }
            if(selectedDevice == null)
            {
                selectedDevice = ((SsdpDevice)devicelistBox.SelectedItem).clone();
            }
            ((TextBox)e.Source).Text = selectedDevice.name;
            ((TextBox)e.Source).Tag = selectedDevice;
            string index = "";
            // The tooltip has the form "row-column ip", and only the "row-column" part is kept
            // before the new IP is added.
            string[] split = ((TextBox)e.Source).ToolTip.ToString().Split(' ');
            if (split.Length > 0)
            {
                index = split[0];
            }
            ((TextBox)e.Source).ToolTip = index + " " + selectedDevice.ip;
            selectedDevice = null;
            devicelistBox.SelectedIndex = -1;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Only the colours and layers change. Placements are collected before redrawing, so
            // they stay in their cells.
            Boolean isChecked = ((CheckBox)e.Source).IsChecked.Value;
            firstIsTop = isChecked;
            collectUnion();
            drawUnion();
        }

        private void union_row_changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                //也可能是赋空值，会抛出异常
                row = Convert.ToInt32(rowTextBox.Text);
            }
            catch
            {
                // If the text cannot be parsed, row keeps its old value and the grid is left as it
                // is. A value of 0 does parse and draws no cells, and save rejects it.
                return;
            }
            // The cells are collected first, so placements made since the last collect survive
            // and reflow in row-major order into the new shape.
            if (canDrawUnion && unionWrap != null)
            {
                collectUnion();
            }
            drawUnion();

        }

        private void union_column_changed(object sender, TextChangedEventArgs e)
        {
            try
            {
                column = Convert.ToInt32(columnTextBox.Text);
            }
            catch
            {
                // A column value that cannot be parsed is ignored in the same way as in
                // union_row_changed.
                return;
            }
            if (canDrawUnion && unionWrap != null)
            {
                collectUnion();
            }
            drawUnion();
        }

        /// <summary>
        /// 把当前布局中的所有设备加入到unionDevice
        /// </summary>
        private void collectUnion()
        {
            // The list is replaced, not appended to. It ends with row times column entries in the
            // order drawUnion added the cells, placeholders included.
            unionDevice.Clear();
            IEnumerator enumerator = unionWrap.Children.GetEnumerator();
            while (enumerator.MoveNext())
            {
                unionDevice.Add((((enumerator.Current as Border).Child as TextBox).Tag) as SsdpDevice);
            }
        }
    }
}
