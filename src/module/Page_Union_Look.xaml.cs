/*
 * Shows a group of networked display units laid out as a row-by-column grid and runs group-wide
 * operations on them over sockets. Units are stored row-major in unionData.devices, so 1-based
 * cell (i, j) is at (i - 1) * column + (j - 1). Every operation creates SocketWorker objects and
 * sends commands. Their completion events mostly land in socketWorkerCallBack, which branches on
 * the reply's command, chains the next request and updates progress bars keyed by unit name plus
 * normalBarName. The flags isOneKeyReset, isDelCorrectPic, uploadCorrectPicPlayListChanged and
 * pageLoaded decide how those shared handlers react, so each must be set before the sends whose
 * replies depend on it.
 */
using Newtonsoft.Json;
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using CALVATO.view;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALVATO.module
{
    public partial class Page_Union_Look : Page
    {
        /// <summary>
        /// Static, so every instance shares it. On_Page_Load reads group data only while this is
        /// true and then clears it, so later loads keep the data already shown until something sets
        /// it true again.
        /// </summary>
        public static Boolean isNew = true;
        /// <summary>
        /// The group on display. Every loop here assumes devices holds at least row * column
        /// entries in row-major order.
        /// </summary>
        private UnionData unionData;
        /// <summary>
        /// Key of the one progress bar used for transcoding, shared by the cut, same-video and
        /// calibration-picture uploads.
        /// </summary>
        private String transCodeBarName = "transCodeProgressBar";
        private String uploadCorrectPicBarName = "uploadCorrectPicBarName";
        /// <summary>
        /// Suffix added to a unit name to build that unit's progress bar key. Socket replies carry
        /// only deviceName, so the callbacks rebuild the key from it.
        /// </summary>
        private String normalBarName = "workerProsBar";
        /// <summary>
        /// Last play list read from each unit, keyed by unit name and filled by
        /// readPlayListComplete. sendPlayListComplete indexes it directly, so an entry for the unit
        /// must exist by then.
        /// </summary>
        private Dictionary<String, ObservableCollection<PlayListItem>> playListDic = new Dictionary<String, ObservableCollection<PlayListItem>>();
        /// <summary>
        /// Static hand-off to the config and play pages: set just before navigating so the next
        /// page knows which unit to show.
        /// </summary>
        public static SsdpDevice selectedDevice;

        /// <summary>
        /// Prefix that gives the mask-setting sequence its own single progress bar, separate from
        /// the per-unit bars.
        /// </summary>
        private String setMaskPrefix = "SetMask";
        private SocketManage socketManage = new SocketManage();

        /// <summary>
        /// Starts as the group's master but hasMaster can replace it with a picked unit without
        /// touching unionData.masterDevice. Wi-Fi sync and refresh use this field; start/stop and
        /// one-key reset use unionData.masterDevice.
        /// </summary>
        private SsdpDevice masterDevice;
        /// <summary>
        /// True while no IP check is running or after the user closes it. searchDevicesEnd then
        /// skips all updates and reports failure.
        /// </summary>
        private bool stopCheck = true;
        /// <summary>
        /// Gates WhiteBg_SelectionChanged so that setting whiteBg from code does not send white or
        /// not-white commands to every unit.
        /// </summary>
        private bool pageLoaded;

        /// <summary>
        /// Position in devices of the unit whose mask config is being read. After the reads it
        /// keeps counting configMasks replies, which drives the mask progress bar.
        /// </summary>
        private int setDeviceMaskIndex;
        /// <summary>
        /// Counts the replies handled during one-key reset; once it reaches row * column the master
        /// is started again.
        /// </summary>
        private int oneKeyResetProgressIndex;
        /// <summary>
        /// Chooses which branch of socketWorkerCallBack handles stop, start and configMasks
        /// replies. one_key_reset_Click sets it and btn_set_mask_Click clears it.
        /// </summary>
        private bool isOneKeyReset;
        /// <summary>
        /// While true, a successful sendPlayList reply does not start playback of the calibration
        /// entry.
        /// </summary>
        private bool isDelCorrectPic;
        /// <summary>
        /// Base name of the calibration picture. The upload reads this name plus ".jpg" from the
        /// application folder, and play-list entries are matched against this name plus ".mp4".
        /// </summary>
        private String correctPicName = "校准图";

        /// <summary>
        /// Created on the first IP check and reused, so its event handlers are attached only once.
        /// </summary>
        private SSDPDiscover ssdpDiscover;
        /// <summary>
        /// Names already matched in the current IP check. A unit found in several search results is
        /// updated and counted only once.
        /// </summary>
        private HashSet<String> checkedDevice;
        /// <summary>
        /// Set when any unit's IP differed from the search result; it triggers a redraw and a save
        /// back to Page_Union.
        /// </summary>
        private bool hasChange;
        /// <summary>
        /// Set on every calibration upload progress event and cleared by PlayListChanged and by
        /// delete replies. While true, readPlayListComplete edits the calibration entry and pushes
        /// the list back to the unit.
        /// </summary>
        private bool uploadCorrectPicPlayListChanged;

        public Page_Union_Look()
        {
            // The Wi-Fi sync buttons stay disabled until a refresh reports that the master
            // supports sync, and the stop-check panel stays hidden until an IP check starts.
            InitializeComponent();
            btn_openWifiSync.IsEnabled = false;
            btn_closeWifiSync.IsEnabled = false;
            closeCheckPanel.Visibility = Visibility.Hidden;
        }

        /*页面加载*/
        public void On_Page_Load(object sender, RoutedEventArgs e)
        {
            // Runs only on the first load after isNew was set. Later Loaded events, such as
            // returning from a sub-page, keep the drawn grid and the current state.
            if (isNew)
            {
                isNew = false;
                // Takes the group the list page has marked as current. Everything below reads from
                // this copy.
                unionData = Page_Union.page_union.getCurrentUnionData();
                unionNameTextBox.Text = unionData.name;
                this.masterDevice = unionData.masterDevice;
                btn_openWifiSync.IsEnabled = false;
                btn_closeWifiSync.IsEnabled = false;
                btn_deleteCorrectPic.IsEnabled = false;
                // The grid is drawn before the config read so the page is usable while the
                // master's reply is still pending.
                drawUnion();
                ReadDeviceConfig();
                // Set after the read is started. The read's callback also leaves pageLoaded true
                // when it finishes.
                this.pageLoaded = true;
            }
        }

        /// <summary>
        /// Reads the master's config once and sets the start/stop button from its status: 0 calls
        /// changed(true, false), any other value calls changed(true, true). With no master nothing
        /// is read and the button keeps its default.
        /// </summary>
        private void ReadDeviceConfig()
        {
            if (unionData.masterDevice != null)
            {
                SocketWorker socketWorker = new SocketWorker();

                // Replies may arrive off the UI thread, so the handler marshals control updates
                // through Dispatcher.Invoke. Failed or non-rConfig replies are ignored.
                socketWorker.socket_Complete += (backObj) =>
                {
                    if (backObj.command == Commands.rConfig && backObj.result)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            if (((Configs)backObj.others).status == 0)
                            {
                                btn_StartStop.changed(true, false);
                            }
                            else
                            {
                                btn_StartStop.changed(true, true);
                            }
                            // The background box is set to Normal after the page has loaded;
                            // pageLoaded is cleared meanwhile, so no command goes to the units.
                            pageLoaded = false;
                            whiteBg.SelectedIndex = 1;
                            pageLoaded = true;
                        });
                    }
                };
                socketWorker.readConfig(unionData.masterDevice);
            }
        }

        /// <summary>
        /// Same status-to-button mapping as ReadDeviceConfig, but without the pageLoaded guard.
        /// When pageLoaded is true, setting whiteBg here raises WhiteBg_SelectionChanged and sends
        /// not-white to every unit.
        /// </summary>
        private void socketDeviceCallBack(BackObj backObj)
        {
            if (backObj.result && backObj.command == Commands.rConfig)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (((Configs)backObj.others).status == 0)
                    {
                        btn_StartStop.changed(true, false);
                    }
                    else
                    {
                        btn_StartStop.changed(true, true);
                    }
                    whiteBg.SelectedIndex = 1;
                });
            }
        }

        /// <summary>
        /// Draws the grid of units in row order; with defaultColor false each name is colored by its
        /// Wi-Fi sync status from slaves.
        /// </summary>
        private void drawUnion(List<Slave> slaves = null, bool defaultColor = true)
        {
            if (unionWrap == null)
            {
                return;
            }
            unionWrap.Children.Clear();
            // Each cell is 100 wide with a -10 left margin, so it takes 90 pixels and neighbours
            // overlap by 10. For example, 3 columns give a 270-wide wrap panel.
            unionWrap.Width = unionData.column * 90;
            // 一行一行渲染格子
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    Border border = new Border();
                    border.Width = 100;
                    border.Height = 100;
                    border.Margin = new Thickness(-10, -10, 0, 0);
                    border.CornerRadius = new CornerRadius(50);
                    // Checkerboard by parity: cells where row and column parity match are dark and
                    // sit underneath unless isTop is 1, which swaps the pattern. With isTop 0,
                    // cell 1-1 is dark at z 0 and cell 1-2 is light at z 1, drawn over its
                    // neighbours.
                    if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                    {
                        border.Background = new SolidColorBrush(Color.FromRgb(56, 62, 81));
                        border.SetValue(Panel.ZIndexProperty, 0);
                    }
                    else
                    {
                        border.Background = new SolidColorBrush(Color.FromRgb(70, 81, 117));
                        border.SetValue(Panel.ZIndexProperty, 1);
                    }
                    Grid grid = new Grid();
                    grid.Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));

                    TextBox deviceName = new TextBox();
                    deviceName.HorizontalContentAlignment = HorizontalAlignment.Center;
                    deviceName.VerticalAlignment = VerticalAlignment.Center;
                    deviceName.TextWrapping = TextWrapping.Wrap;
                    deviceName.Background = new SolidColorBrush(Color.FromArgb(0, 70, 81, 117));
                    deviceName.Padding = new Thickness(10, 0, 10, 0);
                    deviceName.BorderThickness = new Thickness(0);
                    deviceName.IsReadOnly = true;
                    deviceName.Cursor = Cursors.Hand;
                    deviceName.Margin = new Thickness(0, -10, 0, 0);
                    // Row-major position in devices. For example, with 3 columns cell 2-1 is index
                    // 3 and cell 2-3 is index 5.
                    int index = (i - 1) * unionData.column + (j - 1);
                    if (defaultColor)
                    {
                        deviceName.Foreground = new SolidColorBrush(Color.FromRgb(116, 167, 129));
                    }
                    else
                    {
                        // Green for status 1 and grey otherwise. getServerSocketStatus removes
                        // each matched slave from the list it is given, so the caller's list
                        // shrinks as cells are drawn.
                        if (getServerSocketStatus(slaves, unionData.devices[index].name) == 1)
                        {
                            deviceName.Foreground = new SolidColorBrush(Color.FromRgb(25, 251, 36));
                        }
                        else
                        {
                            deviceName.Foreground = new SolidColorBrush(Color.FromRgb(216, 216, 216));
                        }
                    }

                    deviceName.Text = unionData.devices[index].name;
                    deviceName.ToolTip = i + "-" + j + " " + unionData.devices[index].ip;
                    // The unit object is stored in Tag so the click handlers can recover it
                    // without searching by position.
                    deviceName.PreviewMouseLeftButtonDown += goToPlayPage;
                    deviceName.Tag = unionData.devices[index];
                    Label masterLabel = null;
                    // Matched by name, and the unit's current IP is copied into the master, so the
                    // master's address follows IP checks and edits of the grid.
                    if (unionData.masterDevice != null && unionData.masterDevice.name.Equals(unionData.devices[index].name))
                    {
                        unionData.masterDevice.ip = unionData.devices[index].ip;
                        masterLabel = new Label();
                        masterLabel.Foreground = new SolidColorBrush(Color.FromRgb(0, 129, 253));
                        masterLabel.Content = this.FindResource("dl_master").ToString();
                        masterLabel.VerticalAlignment = VerticalAlignment.Top;
                        masterLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        masterLabel.Margin = new Thickness(0, 4, 0, 0);
                        grid.Children.Add(masterLabel);
                    }
                    grid.Children.Add(deviceName);
                    // The settings icon appears only for units with an IP, the same condition
                    // gogoToConfigPage checks again.
                    if (!String.IsNullOrEmpty(unionData.devices[index].ip))
                    {
                        Image setting = new Image();
                        setting.Cursor = Cursors.Hand;
                        setting.Width = 20;
                        setting.Height = 20;
                        setting.VerticalAlignment = VerticalAlignment.Bottom;
                        setting.Margin = new Thickness(0, 0, 0, 10);
                        setting.Source = this.FindResource("btn_setting.png.BitmapImage") as BitmapImage;
                        setting.PreviewMouseLeftButtonDown += goToConfigPage;
                        setting.Tag = unionData.devices[index];
                        grid.Children.Add(setting);
                    }

                    border.Child = grid;
                    unionWrap.Children.Add(border);
                }
            }
        }

        private void goToConfigPage(object sender, RoutedEventArgs e)
        {
            // Units without an IP cannot be configured, so the click is ignored for them.
            SsdpDevice device = (sender as Image).Tag as SsdpDevice;
            if (device == null || String.IsNullOrEmpty(device.ip))
            {
                return;
            }
            selectedDevice = device;
            PageFactory.getInstance().toConfig(false);
        }

        private void goToPlayPage(object sender, RoutedEventArgs e)
        {
            // Same rule as goToConfigPage: the unit must have an IP to open its play page.
            SsdpDevice device = (sender as TextBox).Tag as SsdpDevice;
            if (device == null || String.IsNullOrEmpty(device.ip))
            {
                return;
            }
            selectedDevice = device;
            // Subscribes PlayListChanged so that edits made on the play page make this page
            // re-read that unit's list. Each click adds another subscription to the page that
            // toPlay returns.
            PageFactory.getInstance().toPlay(false).playListChangedCallback += PlayListChanged;
        }

        /*返回*/
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toUnion();
        }

        /*编辑*/
        private void btn_unionEdit_Click(object sender, RoutedEventArgs e)
        {
            Page_Union_Edit.isEdit = true;
            PageFactory.getInstance().toUnionEdit();
        }

        /*设阵*/
        private void btn_set_mask_Click(object sender, RoutedEventArgs e)
        {
            // Starts a sequential chain. The mask config of unit 0 is read, each rMask reply goes
            // to readMaskConfigComplete, which reads the next unit, and after the last read every
            // unit gets setUnionMask. The bar counts both phases, 2 * row * column steps in all.
            maskPop.IsOpen = false;
            ProgressBarUtil.ClearAllProgress(progressPanel);
            setDeviceMaskIndex = 0;
            // Cleared so that the configMasks replies from this chain go to the mask-bar branch
            // instead of the one-key reset counter.
            isOneKeyReset = false;
            ProgressBarUtil.DrawProgressBar(progressPanel, setMaskPrefix + normalBarName, this.FindResource("dl_default_mask").ToString() + "...");
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += socketWorkerCallBack;
            // The chain starts at index 0 whether or not that unit has an IP. Any read failure
            // turns the mask bar red and stops the chain.
            socketWorker.readMaskConfig(unionData.devices[setDeviceMaskIndex]);
        }

        /// <summary>
        /// Handles one rMask reply. It stores moveX and moveY on the unit with that name, then
        /// either reads the next unit or, after the last one, links neighbours and sends
        /// setUnionMask to every unit. A null config marks the mask bar red and ends the chain.
        /// </summary>
        private void readMaskConfigComplete(String deviceName, Configs result)
        {
            if (result == null)
            {
                String progressbarKey = setMaskPrefix + normalBarName;
                ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                return;
            }
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    int index = (i - 1) * unionData.column + (j - 1);
                    SsdpDevice device = unionData.devices[index];
                    if (device.name.Equals(deviceName))
                    {
                        device.moveX = result.moveX;
                        device.moveY = result.moveY;
                        break;
                    }
                }
            }
            // Continues while reads remain. A 2x2 group reads indices 0 to 3, then falls through
            // to the send phase.
            if (setDeviceMaskIndex < (unionData.row * unionData.column) - 1)
            {
                setDeviceMaskIndex++;
                SocketWorker socketWorker = new SocketWorker();
                socketWorker.socket_Complete += socketWorkerCallBack;
                socketWorker.readMaskConfig(unionData.devices[setDeviceMaskIndex]);
            }
            else
            {
                // Links each unit to its grid neighbours: left when j > 1, right when j < column,
                // top when i > 1, bottom when i < row. In a 2x3 group, index 4 (cell 2-2) gets
                // left 3, right 5 and top 1, and no bottom.
                for (int i = 1; i <= unionData.row; i++)
                {
                    for (int j = 1; j <= unionData.column; j++)
                    {
                        int index = (i - 1) * unionData.column + (j - 1);
                        SsdpDevice device = unionData.devices[index];
                        if (j > 1 && j <= unionData.column)
                        {
                            device.leftDevice = unionData.devices[index - 1];
                        }
                        if (j < unionData.column)
                        {
                            device.rightDevice = unionData.devices[index + 1];
                        }
                        if (i < unionData.row)
                        {
                            device.bottomDevice = unionData.devices[index + unionData.column];
                        }
                        if (i > 1 && i <= unionData.row)
                        {
                            device.topDevice = unionData.devices[index - unionData.column];
                        }
                    }
                }
                for (int i = 1; i <= unionData.row; i++)
                {
                    for (int j = 1; j <= unionData.column; j++)
                    {
                        int index = (i - 1) * unionData.column + (j - 1);
                        SsdpDevice device = unionData.devices[index];
                        device.positionX = i;
                        device.positionY = j;
                        device.row = unionData.row;
                        device.column = unionData.column;
                        // Same parity rule as drawUnion: units in the dark cells get isTop false
                        // and the rest get true.
                        if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                        {
                            device.isTop = false;
                        }
                        else
                        {
                            device.isTop = true;
                        }
                        // One worker per unit, sent together. Each configMasks reply then advances
                        // the mask bar in socketWorkerCallBack.
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        socketWorker.setUnionMask(device);
                    }
                }
            }
        }

        private void btn_open_mask_Click(object sender, RoutedEventArgs e)
        {
            maskPop.IsOpen = false;
            normalCommand(Operation.openMask, null, false);
        }

        /*重置*/
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            maskPop.IsOpen = false;
            normalCommand(Operation.reset, null, false);
        }

        /*清空*/
        private void btn_clear_Click(object sender, RoutedEventArgs e)
        {
            normalCommand(Operation.clear);
        }

        /*删除*/
        private void btn_delete_video_Click(object sender, RoutedEventArgs e)
        {
            String content = MessageBoxX.Prompt(this.FindResource("dl_ask_delete_index").ToString());
            if (!String.IsNullOrEmpty(content))
            {
                int index;
                try
                {
                    // Convert.ToInt16 throws on text that is not a whole number or lies outside
                    // the short range, and that is reported as a numbers-only message.
                    index = Convert.ToInt16(content);
                }
                catch
                {
                    MessageBoxX.Message(this.FindResource("dl_only_num") as String);
                    return;
                }
                // The prompt takes a 1-based position; typing 3 deletes index 2. Zero or negative
                // input sends nothing.
                index--;
                if (index >= 0)
                {
                    normalCommand(Operation.delete, index, true);
                }
            }
        }

        /*通用命令*/
        private void normalCommand(Operation method, object data = null, bool showSureDialog = true)
        {
            // Confirmation is asked only when no data is passed and showSureDialog is true. Delete
            // passes an index, so it never asks here; its prompt in btn_delete_video_Click serves
            // instead.
            if (data == null && showSureDialog && !MessageBoxX.Confirm(this.FindResource("dl_confirm_operate").ToString()))
            {
                return;
            }
            ProgressBarUtil.ClearAllProgress(progressPanel);
            bool operate = false;
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[((i - 1) * unionData.column) + (j - 1)];
                    // Units without an IP are skipped and get no progress bar. If none has an IP,
                    // nothing is sent and the buttons stay enabled.
                    if (!String.IsNullOrEmpty(device.ip))
                    {
                        operate = true;
                        // newSocketWorker routes both progress and completion into the shared
                        // handlers, so each unit's bar is found by name.
                        SocketWorker worker = newSocketWorker();
                        switch (method)
                        {
                            // Sets the same position, size and isTop fields as the last step of
                            // the mask chain, in one pass without reading configs first.
                            case Operation.mask:
                                device.positionX = i;
                                device.positionY = j;
                                device.row = unionData.row;
                                device.column = unionData.column;
                                if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                                {
                                    device.isTop = false;
                                }
                                else
                                {
                                    device.isTop = true;
                                }
                                worker.setUnionMask(device);
                                break;
                            case Operation.openMask:
                                // isTop defaults to true and is cleared only for the dark cells,
                                // giving the same result as the mask case.
                                device.isTop = true;
                                if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                                {
                                    device.isTop = false;
                                }
                                worker.openUnionMask(device);
                                break;
                            case Operation.clear:
                                worker.clearAll(device);
                                break;
                            case Operation.white:
                                worker.setWhite(device);
                                break;
                            case Operation.notWhite:
                                worker.setNotWhite(device);
                                break;
                            case Operation.reset:
                                worker.reset(device);
                                break;
                            case Operation.delete:
                                // The 0-based index of the video to delete travels in positionX.
                                device.positionX = (int)data;
                                worker.deleteVideo(device);
                                break;
                        }
                        // One bar per unit, labelled with its grid position, for example "2-3"
                        // followed by the unit name.
                        ProgressBarUtil.DrawProgressBar(progressPanel, device.name + normalBarName, i + "-" + j + " " + device.name);
                    }
                }
            }
            // Buttons are disabled only when something was sent. socketWorkerCallBack calls
            // enableOther at the end of each reply it handles.
            if (operate)
            {
                disableOther();
                ProgressBarUtil.DrawClearBtn(progressPanel);
            }
        }


        /*添加视频*/
        private void btn_add_video_Click(object sender, RoutedEventArgs e)
        {
            String path = new UploadManage().chooseOneFile();
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            ProgressBarUtil.ClearAllProgress(progressPanel);
            disableOther();
            // 720 is used only when no unit has a name. Otherwise the diameter comes from the
            // first named unit, so all units are assumed to share one model.
            int diameter = 720;
            for (int i = 0; i < unionData.devices.Count; i++)
            {
                if (!String.IsNullOrEmpty(unionData.devices[i].name))
                {
                    diameter = DeviceInfo.getDeviceInfo(unionData.devices[i].name).diameter;
                    break;
                }
            }
            TranscodeManage transcodeManage = new TranscodeManage();
            transcodeManage.complete_Transcode += transCodeCallBack;
            transcodeManage.progress_Transcode += transCodeProgress;
            // Cuts the source into one clip per cell. The result goes to transCodeCallBack, which
            // hands the returned path root to sendFile.
            transcodeManage.startUnionCut(new CutObj(unionData.row, unionData.column, diameter, path, "1M"));

            ProgressBarUtil.DrawProgressBar(progressPanel, transCodeBarName, this.FindResource("dl_cut_transcode").ToString());
        }

        private void transCodeProgress(int progress)
        {
            // Zero or negative reports are ignored, so the bar never moves back to empty.
            if (progress > 0)
            {
                ProgressBarUtil.SetProgressBar(progressPanel, transCodeBarName, progress);
            }
        }

        /// <summary>
        /// On success the string is the path root of the cut clips. On failure the same string is
        /// shown as the red bar's text and the buttons are enabled again.
        /// </summary>
        private void transCodeCallBack(String filePathRoot, bool result)
        {
            if (result)
            {
                sendFile(filePathRoot);
            }
            else
            {
                ProgressBarUtil.SetRedProgressBar(progressPanel, transCodeBarName, filePathRoot);
                enableOther();
            }
        }


        /*添加素材*/
        private void btn_only_add_video_Click(object sender, RoutedEventArgs e)
        {
            String folderPath = new UploadManage().chooseFolder();
            if (folderPath == null)
            {
                return;
            }
            ProgressBarUtil.ClearAllProgress(progressPanel);
            // Builds the path root from the folder's last segment with any "_<digits>x<digits>"
            // part removed. The separator is kept, so the root points inside the folder. For
            // example, folder C:\out\clip_1920x1080 gives root C:\out\clip_1920x1080\clip, and
            // sendFile then looks for C:\out\clip_1920x1080\clip_result_1_1.mp4.
            String fileName = Regex.Replace(folderPath.Substring(folderPath.LastIndexOf(Path.DirectorySeparatorChar)), @"_\d+x\d+", "");
            String filePathRoot = folderPath + fileName;
            sendFile(filePathRoot);
        }

        private void btn_same_add_video_Click(object sender, RoutedEventArgs e)
        {
            // Sends one video to every unit. It is transcoded once with the bitrate and resolution
            // of the first named unit; if no unit has a name nothing happens.
            String path = new UploadManage().chooseOneFile();
            if (String.IsNullOrEmpty(path))
            {
                return;
            }
            for (int i = 0; i < unionData.devices.Count; i++)
            {
                if (!String.IsNullOrEmpty(unionData.devices[i].name))
                {
                    ProgressBarUtil.ClearAllProgress(progressPanel);
                    disableOther();
                    DeviceInfo deviceConfig = DeviceInfo.getDeviceInfo(unionData.devices[i].name);

                    TranscodeManage transcodeManage = new TranscodeManage();
                    transcodeManage.complete_Transcode += transCodeCallBack2;
                    transcodeManage.transCode(new TransObj(path, deviceConfig.bitRate, deviceConfig.resolution));

                    ProgressBarUtil.DrawProgressBar(progressPanel, transCodeBarName, this.FindResource("dl_transcode").ToString() + " " + Path.GetFileName(path));
                    // Starts the bar at 5 because this transcode reports no progress; it jumps to
                    // 100 when done.
                    ProgressBarUtil.SetProgressBar(progressPanel, transCodeBarName, 5);
                    break;
                }
            }
        }

        /// <summary>
        /// On success the single transcoded file is sent unchanged to every unit with an IP. The
        /// buttons stay disabled from the click until the replies enable them.
        /// </summary>
        private void transCodeCallBack2(String filePath, bool result)
        {
            if (result)
            {
                ProgressBarUtil.SetProgressBar(progressPanel, transCodeBarName, 100);
                if (unionData == null)
                {
                    return;
                }
                for (int i = 1; i <= unionData.row; i++)
                {
                    for (int j = 1; j <= unionData.column; j++)
                    {
                        SsdpDevice device = unionData.devices[((i - 1) * unionData.column) + (j - 1)];
                        if (!String.IsNullOrEmpty(device.ip))
                        {
                            SocketWorker socketWorker = newSocketWorker();
                            UploadObject uploadObject = new UploadObject(new String[] { filePath }, Commands.sendVideo);
                            socketWorker.sendFile(uploadObject, device);
                            ProgressBarUtil.DrawProgressBar(progressPanel, device.name + normalBarName, Path.GetFileName(filePath) + " " + device.name);
                        }
                    }
                }
                ProgressBarUtil.DrawClearBtn(progressPanel);
            }
            else
            {
                ProgressBarUtil.SetRedProgressBar(progressPanel, transCodeBarName, filePath);
                enableOther();
            }
        }

        /// <summary>
        /// Expects one file per cell named root + "_result_" + row + "_" + column + ".mp4"; for
        /// example, root C:\out\clip and cell 2-3 give C:\out\clip_result_2_3.mp4. A missing file
        /// shows a message and an unsent bar and does not stop the other units.
        /// </summary>
        private void sendFile(String filePathRoot)
        {
            if (unionData == null)
            {
                return;
            }
            bool operate = false;
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[((i - 1) * unionData.column) + (j - 1)];
                    if (!String.IsNullOrEmpty(device.ip))
                    {
                        String filePath = filePathRoot + "_result_" + i + "_" + j + ".mp4";
                        if (!File.Exists(filePath))
                        {
                            MessageBoxX.Message(this.FindResource("dl_file_not_exist").ToString() + " " + filePath);
                            ProgressBarUtil.DrawProgressBar(progressPanel, device.name + normalBarName, Path.GetFileName(filePath) + " " + this.FindResource("dl_file_not_exist").ToString());
                            continue;
                        }
                        operate = true;
                        SocketWorker socketWorker = newSocketWorker();
                        UploadObject uploadObject = new UploadObject(new String[] { filePath }, Commands.sendVideo);
                        socketWorker.sendFile(uploadObject, device);
                        ProgressBarUtil.DrawProgressBar(progressPanel, device.name + normalBarName, Path.GetFileName(filePath) + " " + device.name);
                    }
                }
            }
            // If every file was missing nothing is in flight, so the buttons are enabled again
            // right away.
            if (operate)
            {
                disableOther();
            }
            else
            {
                enableOther();
            }
            ProgressBarUtil.DrawClearBtn(progressPanel);
        }

        /// <summary>
        /// Worker for all group operations whose replies should reach socketWorkerCallBack and
        /// whose upload progress should move per-unit bars.
        /// </summary>
        private SocketWorker newSocketWorker()
        {
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += socketWorkerCallBack;
            socketWorker.progress_Change += socketWorkerProgress;
            return socketWorker;
        }

        /// <summary>
        /// Moves the bar of the unit named in the reply; non-positive progress is ignored.
        /// </summary>
        private void socketWorkerProgress(BackObj backObj)
        {
            if (backObj.progress > 0)
            {
                String progressbarKey = backObj.deviceName + normalBarName;
                ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, backObj.progress);
            }
        }

        /// <summary>
        /// Central reply handler. It branches on the command, updates the unit's bar (or the mask
        /// bar) and starts the next step of the chains. Failures mark the bar red with no text.
        /// Every path ends in enableOther.
        /// </summary>
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.command == Commands.stop)
            {
                // Stop replies matter only during one-key reset, and only the master's, since only
                // the master receives stop in that flow.
                if (isOneKeyReset)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    if (unionData.masterDevice.name.Equals(backObj.deviceName))
                    {
                        //停止主播放设备成功
                        if (backObj.result)
                        {
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 30);
                            // Once the master has stopped, every unit gets its reversible mask.
                            // Each bar is drawn at 50 and reaches 100 when that unit's configMasks
                            // reply succeeds; the master's bar is not moved there.
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // The panel is cleared once, before the loop, so every unit's bar
                                // stays drawn.
                                ProgressBarUtil.ClearAllProgress(progressPanel);
                                for (int i = 1; i <= unionData.row; i++)
                                {
                                    for (int j = 1; j <= unionData.column; j++)
                                    {
                                        SsdpDevice device = unionData.devices[((i - 1) * unionData.column) + (j - 1)];
                                        OpenReversibleMask(device.name);
                                        String deviceBarKey = device.name + normalBarName;
                                        String operateName = this.FindResource("onekey_reset").ToString() + "_" + device.name;
                                        ProgressBarUtil.RetryCallback retryOperate = new ProgressBarUtil.RetryCallback(() =>
                                        {
                                            // Lowers the count before resending, so the repeated
                                            // reply for the same unit is not counted twice toward
                                            // row * column.
                                            oneKeyResetProgressIndex--;
                                            OpenReversibleMask(device.name);
                                            ProgressBarUtil.SetProgressBar(progressPanel, deviceBarKey, 50);
                                        });
                                        ProgressBarUtil.DrawProgressBar(progressPanel, deviceBarKey, operateName, retryOperate);
                                        ProgressBarUtil.SetProgressBar(progressPanel, deviceBarKey, 50);
                                    }
                                }
                            }));
                        }
                        else
                        {
                            ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                        }
                    }
                }
            }
            else if (backObj.command == Commands.start)
            {
                // During one-key reset, the master's start reply ends the reset: 100 on success,
                // red otherwise.
                if (isOneKeyReset)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    //开始
                    if (unionData.masterDevice.name.Equals(backObj.deviceName))
                    {
                        //成功
                        if (backObj.result)
                        {
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                        }
                        else
                        {
                            ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                        }
                    }
                }
            }
            else if (backObj.command == Commands.configMasks)
            {
                if (isOneKeyReset)
                {
                    // Counted before the result is checked, so failed replies also count. For
                    // example, in a 2x2 group the fourth reply calls ChangeDeviceRun(false), which
                    // sends start to the master.
                    oneKeyResetProgressIndex++;
                    String progressbarKey = backObj.deviceName + normalBarName;

                    if (backObj.result)
                    {
                        if (oneKeyResetProgressIndex >= (unionData.row * unionData.column))
                        {
                            ChangeDeviceRun(false);
                        }

                        if (!unionData.masterDevice.name.Equals(backObj.deviceName))
                        {
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                        }
                    }
                    else
                    {
                        ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                    }
                }
                else
                {
                    // Second phase of the mask chain. setDeviceMaskIndex keeps rising past the
                    // read phase, so progress is (index + 1) / (2 * cells). In a 2x2 group the
                    // reads show 12, 25, 37 and 50, and the four configMasks replies show 62, 75,
                    // 87 and 100.
                    if (backObj.result)
                    {
                        setDeviceMaskIndex++;
                        String progressbarKey = setMaskPrefix + normalBarName;
                        int progress = (int)(((setDeviceMaskIndex + 1) * 1f / (unionData.row * unionData.column * 2)) * 100);
                        ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, progress);
                    }
                    else
                    {
                        String progressbarKey = setMaskPrefix + normalBarName;
                        ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                    }
                }
            }
            else if (backObj.command == Commands.rIndex)
            {
                // On success the unit's cached videoList is written with the returned text into a
                // list file under DevicePlayList/<name>/ in the application folder. That file is
                // sent back as sendPlayList and its reply is handled below.
                String progressbarKey = backObj.deviceName + normalBarName;
                if (backObj.result)
                {
                    for (int i = 1; i <= unionData.row; i++)
                    {
                        for (int j = 1; j <= unionData.column; j++)
                        {
                            SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                            if (device.name.Equals(backObj.deviceName))
                            {
                                String fileName = new UploadManage().writeToListFile(
                                    device.videoList, (String)backObj.others,
                                    AppDomain.CurrentDomain.BaseDirectory + "/DevicePlayList/" + device.name + "/");

                                SocketWorker listWorker = new SocketWorker();
                                listWorker.socket_Complete += socketWorkerCallBack;

                                UploadObject uploadListObj = new UploadObject(new String[] { fileName }, Commands.sendPlayList);

                                listWorker.sendFile(uploadListObj, device);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.rList)
            {
                // The fetched list is cached. While the calibration upload flag is set, the bar is
                // left for the later sendPlayList step to finish.
                String progressbarKey = backObj.deviceName + normalBarName;
                if (backObj.result)
                {
                    readPlayListComplete(backObj.deviceName, backObj.others);
                    if (!uploadCorrectPicPlayListChanged)
                    {
                        ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                    }
                }
                else
                {
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.sendPlayList)
            {
                String progressbarKey = backObj.deviceName + normalBarName;
                if (backObj.result)
                {
                    // After an upload the calibration entry is played; after a delete, playback is
                    // skipped and only the bar completes.
                    if (!isDelCorrectPic)
                    {
                        sendPlayListComplete(backObj.deviceName);
                    }
                    ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                }
                else
                {
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.delete)
            {
                if (backObj.result)
                {
                    // The flag is cleared before the re-read, so readPlayListComplete only caches
                    // the list after a video delete and does not push it back.
                    uploadCorrectPicPlayListChanged = false;
                    for (int i = 1; i <= unionData.row; i++)
                    {
                        for (int j = 1; j <= unionData.column; j++)
                        {
                            SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                            if (device.name.Equals(backObj.deviceName))
                            {
                                SocketWorker worker = new SocketWorker();
                                worker.socket_Complete += socketWorkerCallBack;
                                worker.readList(device);
                            }
                        }
                    }
                }
                else
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.angle)
            {
                // Part of a per-unit reset chain: the angle reply sets 30 and sends moveX, the
                // moveX reply sets 70 and sends moveY, and the moveY reply sets 80 and calls
                // resetYComplete.
                if (backObj.result)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 30);
                    resetAngleComplete(backObj.deviceName);
                }
                else
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.moveX)
            {
                if (backObj.result)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 70);
                    resetXComplete(backObj.deviceName);
                }
                else
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.moveY)
            {
                if (backObj.result)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 80);
                    resetYComplete(backObj.deviceName);
                }
                else
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else if (backObj.command == Commands.rMask)
            {
                // The bar is set from the index before readMaskConfigComplete moves on, so the
                // reply for index 0 of 2x2 shows 12.
                if (backObj.result)
                {
                    String progressbarKey = setMaskPrefix + normalBarName;
                    int progress = (int)(((setDeviceMaskIndex + 1) * 1f / (unionData.row * unionData.column * 2)) * 100);
                    ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, progress);
                    readMaskConfigComplete(backObj.deviceName, (Configs)backObj.others);
                }
                else
                {
                    String progressbarKey = setMaskPrefix + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            else
            {
                // Any other command only reports failure; success leaves its bar as the progress
                // events last set it.
                if (!backObj.result)
                {
                    String progressbarKey = backObj.deviceName + normalBarName;
                    ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
                }
            }
            enableOther();
        }



        /// <summary>
        /// Uses BeginInvoke so it can be called from worker-thread callbacks. It does not touch the
        /// Wi-Fi and refresh buttons, which have their own handling.
        /// </summary>
        private void enableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn_unionEdit.IsEnabled = true;
                btn_unionDownload.IsEnabled = true;
                btn_unionOnlyDownload.IsEnabled = true;
                btn_unionMask.IsEnabled = true;
                btn_unionClear.IsEnabled = true;
                btn_unionReset.IsEnabled = true;
                btn_unionDeleteVideo.IsEnabled = true;
                btnAddVideo.IsEnabled = true;
                btnScreenCorrect.IsEnabled = true;
                btnMask.IsEnabled = true;
            }));
        }

        /// <summary>
        /// Queued on the UI thread like enableOther, so the buttons change after the current
        /// handler returns.
        /// </summary>
        private void disableOther()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn_unionEdit.IsEnabled = false;
                btn_unionDownload.IsEnabled = false;
                btn_unionOnlyDownload.IsEnabled = false;
                btn_unionMask.IsEnabled = false;
                btn_unionClear.IsEnabled = false;
                btn_unionReset.IsEnabled = false;
                btn_unionDeleteVideo.IsEnabled = false;
                btnAddVideo.IsEnabled = false;
                btnScreenCorrect.IsEnabled = false;
                btnMask.IsEnabled = false;
            }));

        }

        private void open_wifi_sync_Click(object sender, RoutedEventArgs e)
        {
            // Continues only after confirmation when a master is known. Otherwise the user picks
            // one, which becomes masterDevice for this page.
            if (!hasMaster()) return;
            // The JSON is built by hand:
            // {"type":<openWifiSync>,"slaveList":[{"sn":...,"ip":...,"psd":...},...]}, with one
            // object for each unit that has an IP different from the master's.
            StringBuilder sb = new StringBuilder()
                .Append("{\"type\":").Append(Commands.openWifiSync).Append(",")
                .Append("\"slaveList\":[");
            int len = unionData.devices.Count;
            for (int i = 0; i < len; i++)
            {
                if (!masterDevice.ip.Equals(unionData.devices[i].ip) && !String.IsNullOrEmpty(unionData.devices[i].ip))
                {
                    String psd = socketManage.getPassword(unionData.devices[i].name, unionData.devices[i].ip);
                    if (String.IsNullOrEmpty(psd))
                    {
                        // One unit without a password cancels the whole request, and nothing is
                        // sent.
                        return;
                    }
                    sb.Append("{\"sn\":\"").Append(unionData.devices[i].name).Append("\",")
                    .Append("\"ip\":\"").Append(unionData.devices[i].ip).Append("\",\"psd\":\"").Append(psd).Append("\"},");
                }
            }
            // Removes the trailing comma after the last slave. With no slaves the text ends in
            // "[", nothing is removed, and the list closes as empty.
            if (sb[sb.Length - 1] == ',')
            {
                sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("]}");
            SocketWorker socketJson = new SocketWorker();
            socketJson.socket_Complete += socketJsonWorkerCallBack;
            masterDevice.command = Commands.openWifiSync;
            socketJson.sendJson(masterDevice, sb.ToString());
        }

        private void close_wifi_sync_Click(object sender, RoutedEventArgs e)
        {
            if (!hasMaster()) return;
            // Only the type is sent; the master itself ends sync for its slaves.
            StringBuilder sb = new StringBuilder()
                .Append("{\"type\":").Append(Commands.closeWifiSync).Append("}");
            SocketWorker socketJson = new SocketWorker();
            socketJson.socket_Complete += socketJsonWorkerCallBack;
            masterDevice.command = Commands.closeWifiSync;
            socketJson.sendJson(masterDevice, sb.ToString());
        }


        private void btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (this.masterDevice == null)
            {
                return;
            }

            // Asks the master for its slave list; the reply is handled in the rConfig branch of
            // socketJsonWorkerCallBack.
            StringBuilder sb = new StringBuilder()
                .Append("{\"type\":").Append(Commands.rConfig).Append(",")
                .Append("\"source\":[{\"name\":\"slaveList\"}]}");
            SocketWorker socketJson = new SocketWorker();
            socketJson.socket_Complete += socketJsonWorkerCallBack;
            masterDevice.command = Commands.rConfig;
            socketJson.readJson(masterDevice, sb.ToString());
            // Refresh stays disabled until the reply arrives; both the success and the failure
            // paths enable it again.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn_Refresh.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Returns the user's confirmation when a master exists. Otherwise a picked unit becomes
        /// masterDevice and counts as confirmed, and cancelling the pick returns false.
        /// </summary>
        private bool hasMaster()
        {
            if (masterDevice != null)
            {
                return MessageBoxX.Confirm(this.FindResource("dl_confirm_operate").ToString());
            }
            SsdpDevice device = ChooseDeviceBox.Prompt(unionData.devices, null);
            if (device == null)
            {
                return false;
            }
            masterDevice = device;
            return true;
        }

        private void socketJsonWorkerCallBack(BackObj backObj)
        {
            // Runs entirely on the UI thread. Text that cannot be parsed leaves the empty
            // JsonRoot, so its status and slaveList keep their defaults.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (backObj.result)
                {
                    JsonRoot jsonRoot = new JsonRoot();
                    if (backObj.others != null)
                    {
                        try
                        {
                            jsonRoot = JsonConvert.DeserializeObject<JsonRoot>(backObj.others.ToString());
                        }
                        catch (Exception) { }
                    }

                    if (backObj.command == Commands.useJson)
                    {
                        // Status 1 triggers a refresh so the grid colours show the new sync state.
                        if (jsonRoot.status == 1)
                        {
                            btn_Refresh_Click(null, null);
                        }
                        else
                        {
                            MessageBoxX.Message(this.FindResource("dl_fail")?.ToString() + ", " + this.FindResource("dl_connecting")?.ToString());
                        }
                    }
                    else if (backObj.command == Commands.closeWifiSync)
                    {
                        if (jsonRoot.status == 1)
                        {
                            // Redrawn with default colours once sync is off, since no slave status
                            // applies any more.
                            drawUnion();
                        }
                        else
                        {
                            MessageBoxX.Message(this.FindResource("dl_fail")?.ToString() + ", " + this.FindResource("dl_connecting")?.ToString());
                        }
                    }
                    else if (backObj.command == Commands.rConfig)
                    {
                        btn_Refresh.IsEnabled = true;
                        // The master's wifi string is split on underscores, and the second and
                        // third parts are compared with fixed markers. A third part shorter than 5
                        // characters makes Substring throw.
                        String[] wifiSplit = DeviceInfo.getDeviceInfo(masterDevice.name).wifi.Split('_');
                        bool isUnSupportSync = (wifiSplit.Length >= 3 && wifiSplit[1].Contains("65X") && wifiSplit[2].Substring(0, 5).Contains("5002"));
                        bool isUnSupportModel = (wifiSplit.Length >= 3 && wifiSplit[1].Contains("65Q"));

                        if (backObj.others != null && !isUnSupportSync && !isUnSupportModel)
                        {
                            btn_openWifiSync.IsEnabled = true;
                            btn_closeWifiSync.IsEnabled = true;
                            if (jsonRoot.slaveList != null)
                            {
                                // Colours each unit by its slave status. The list is consumed by
                                // getServerSocketStatus while drawing.
                                drawUnion(jsonRoot.slaveList, false);
                            }
                        }
                        else
                        {
                            //设备不支持
                            MessageBoxX.Message(this.FindResource("dl_refresh_wifi_sync")?.ToString() + ", " + this.FindResource("dl_unsupport_tip")?.ToString() + ": " + masterDevice.name);
                        }
                    }
                }
                else
                {
                    if (backObj.command == Commands.rConfig)
                    {
                        btn_Refresh.IsEnabled = true;
                    }
                    App.ShowError(this.FindResource("dl_conn_fail_tip").ToString());
                }
            }));
        }

        /// <summary>
        /// Returns 0 for every unit when no list was read, and 1 for the master by name. Otherwise
        /// it returns the status of the first slave with that sn and removes that slave, so a
        /// repeated name is matched by a later entry; units not listed get 0.
        /// </summary>
        private int getServerSocketStatus(List<Slave> devices, String name)
        {
            if (devices == null)
            {
                return 0;
            }
            if (masterDevice != null && name.Equals(masterDevice.name))
            {
                return 1;
            }
            foreach (Slave slave in devices)
            {
                if (name.Equals(slave.sn))
                {
                    devices.Remove(slave);
                    return slave.status;
                }
            }
            return 0;
        }

        /*检测IP*/
        private void btn_CheckIP_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stop flag and the change marker for a new run before the search starts.
            this.stopCheck = false;
            hasChange = false;
            btn_CheckIP.Visibility = Visibility.Hidden;
            closeCheckPanel.Visibility = Visibility.Visible;
            btn_CloseCheck.IsEnabled = true;
            checkProcessLabel.Content = "0%";
            if (this.ssdpDiscover == null)
            {
                this.ssdpDiscover = new SSDPDiscover();
                this.ssdpDiscover.delegateDeviceFindOver += searchDevicesEnd;
                this.ssdpDiscover.delegateDeviceFindProgress += deviceFindProgress;
            }
            // The search runs in the background. searchDevicesEnd is queued on the UI thread, so
            // the Clear below always runs before the results are compared.
            this.ssdpDiscover.startDeviceSearch();
            if (this.checkedDevice == null)
            {
                this.checkedDevice = new HashSet<String>();
            }
            checkedDevice.Clear();
        }

        private void deviceFindProgress(int progress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.checkProcessLabel.Content = progress + "%";
            }));
        }

        /// <summary>
        /// Copies each found IP onto the unit with the same name, counting each name once. Success
        /// needs a match for as many names as the group has units. Changed IPs are redrawn and
        /// saved even when the check fails. For example, with 4 units and 3 found, the fail message
        /// shows and the 3 IPs are still updated.
        /// </summary>
        private void searchDevicesEnd()
        {
            bool updateSuccess = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A stopped check skips the matching entirely, so hasChange stays false and
                // nothing is saved.
                if (!stopCheck)
                {
                    foreach (SsdpDevice resultDevice in this.ssdpDiscover.resultDeviceList)
                    {
                        for (int i = 0; i < unionData.devices.Count; i++)
                        {
                            if (resultDevice.name.Equals(unionData.devices[i].name))
                            {
                                if (checkedDevice.Contains(resultDevice.name))
                                {
                                    break;
                                }
                                else
                                {
                                    if (!resultDevice.ip.Equals(unionData.devices[i].ip))
                                    {
                                        hasChange = true;
                                        unionData.devices[i].ip = resultDevice.ip;
                                    }
                                    checkedDevice.Add(resultDevice.name);
                                    break;
                                }
                            }
                        }
                    }
                    if (!stopCheck && checkedDevice.Count != unionData.devices.Count)
                    {
                        updateSuccess = false;
                    }
                    else
                    {
                        updateSuccess = true;
                    }
                }
                if (!stopCheck && updateSuccess)
                {
                    MessageBoxX.Message(this.FindResource("dl_update_success2").ToString());
                }
                else
                {
                    MessageBoxX.Message(this.FindResource("dl_set_fail").ToString());
                }
                closeCheckPanel.Visibility = Visibility.Hidden;
                btn_CheckIP.Visibility = Visibility.Visible;
                if (hasChange)
                {
                    drawUnion();
                    Page_Union.page_union.updateData(unionData);
                }
            }));
        }

        private void btn_CloseCheck_Click(object sender, RoutedEventArgs e)
        {
            // The search itself keeps running; its result is ignored and reported as failure when
            // it ends.
            this.stopCheck = true;
            btn_CloseCheck.IsEnabled = false;
        }

        private void WhiteBg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!pageLoaded)
            {
                return;
            }
            // Index 0 sends white to every unit with an IP and any other index sends not-white,
            // both without confirmation.
            int value = whiteBg.SelectedIndex;
            if (value == 0)
            {
                normalCommand(Operation.white, null, false);
            }
            else
            {
                normalCommand(Operation.notWhite, null, false);
            }
            Console.WriteLine(value);
        }


        private void btn_ChangeRun(object sender, RoutedEventArgs e)
        {
            if (unionData.masterDevice != null)
            {
                // IsRunning is read after changed(false, false): start is sent when it is true and
                // stop otherwise. No completion handler is attached, so the reply is not processed
                // on this page.
                btn_StartStop.changed(false, false);
                bool start = btn_StartStop.IsRunning;
                SocketWorker socketWorker = new SocketWorker();
                if (start)
                {
                    socketWorker.start(unionData.masterDevice);
                }
                else
                {
                    socketWorker.stop(unionData.masterDevice);
                }
            }
        }

        private void ChangeDeviceRun(bool stop)
        {
            // Queued on the UI thread. stop true always sends stop and false always sends start.
            // The running state only decides whether changed(false, false) is called first: when
            // stopping a running master or starting a stopped one. Replies go to
            // socketWorkerCallBack.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (btn_StartStop.IsRunning)
                {
                    //开机状态
                    if (stop)
                    {
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        btn_StartStop.changed(false, false);
                        socketWorker.stop(unionData.masterDevice);
                    }
                    else
                    {
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        socketWorker.start(unionData.masterDevice);
                    }
                }
                else
                {
                    //关机状态
                    if (stop)
                    {
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        socketWorker.stop(unionData.masterDevice);
                    }
                    else
                    {
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        btn_StartStop.changed(false, false);
                        socketWorker.start(unionData.masterDevice);
                    }
                }
            }));
        }

        private void btn_add_video_pop_Click(object sender, RoutedEventArgs e)
        {
            videoPop.IsOpen = true;
        }
        private void btn_mask_pop_Click(object sender, RoutedEventArgs e)
        {
            maskPop.IsOpen = true;
        }
        private void btn_wifi_pop_Click(object sender, RoutedEventArgs e)
        {
            wifiPop.IsOpen = true;
        }
        private void btn_screen_correct_pop_Click(object sender, RoutedEventArgs e)
        {
            screenCorrectPop.IsOpen = true;
        }
        /// <summary>
        /// One-key reset: stop the master, then, on the stop reply, open the reversible mask on
        /// every unit, count the replies, and start the master after row * column of them.
        /// </summary>
        private void one_key_reset_Click(object sender, RoutedEventArgs e)
        {
            // A group without a master has no unit to stop, so nothing is reset.
            if (unionData.masterDevice == null)
            {
                return;
            }
            // Set before anything is sent because the stop reply branch checks it. ChangeDeviceRun
            // is queued, so the counter reset and panel clear below still run before the stop goes
            // out.
            isOneKeyReset = true;
            ChangeDeviceRun(true);
            oneKeyResetProgressIndex = 0;
            screenCorrectPop.IsOpen = false;
            ProgressBarUtil.ClearAllProgress(progressPanel);

            SsdpDevice device = unionData.masterDevice;
            String progressbarKey = device.name + normalBarName;
            String operateName = this.FindResource("onekey_reset").ToString() + "_" + device.name;
            // Retry resends stop to the master and puts its bar back at 20.
            ProgressBarUtil.RetryCallback retryOperate = new ProgressBarUtil.RetryCallback(() =>
            {
                ChangeDeviceRun(true);
                ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 20);
            });
            ProgressBarUtil.DrawProgressBar(progressPanel, progressbarKey, operateName, retryOperate);
            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 20);
        }

        /// <summary>
        /// Sends moveX with value 128 to every unit with that name, continuing the angle, moveX and
        /// moveY chain.
        /// </summary>
        private void resetAngleComplete(String deviceName)
        {
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                    if (device.name.Equals(deviceName))
                    {
                        SocketWorker moveXSocketWorker = new SocketWorker();
                        moveXSocketWorker.socket_Complete += socketWorkerCallBack;
                        moveXSocketWorker.normalSet(device, Commands.moveX, Convert.ToUInt16(128));
                    }
                }
            }
        }

        /// <summary>
        /// Next step of the chain: sends moveY with value 128 to every unit with that name.
        /// </summary>
        private void resetXComplete(String deviceName)
        {
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                    if (device.name.Equals(deviceName))
                    {
                        SocketWorker moveYSocketWorker = new SocketWorker();
                        moveYSocketWorker.socket_Complete += socketWorkerCallBack;
                        moveYSocketWorker.normalSet(device, Commands.moveY, Convert.ToUInt16(128));
                    }
                }
            }
        }

        /// <summary>
        /// Last step of the chain. It counts toward the one-key reset total, then sets the same
        /// grid fields as the mask setup and sends openReversible. The bar is set to 100 when the
        /// request is sent, not when it is answered.
        /// </summary>
        private void resetYComplete(String deviceName)
        {
            oneKeyResetProgressIndex++;
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    int index = (i - 1) * unionData.column + (j - 1);
                    SsdpDevice device = unionData.devices[index];
                    if (device.name.Equals(deviceName))
                    {
                        device.positionX = i;
                        device.positionY = j;
                        device.row = unionData.row;
                        device.column = unionData.column;
                        if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                        {
                            device.isTop = false;
                        }
                        else
                        {
                            device.isTop = true;
                        }
                        SocketWorker openReversibleSocket = new SocketWorker();
                        openReversibleSocket.socket_Complete += socketWorkerCallBack;
                        openReversibleSocket.openReversible(device);
                        String progressbarKey = device.name + normalBarName;
                        ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Same as resetYComplete without counting. It is used for each unit after the master stops
        /// and again by its retry.
        /// </summary>
        private void OpenReversibleMask(String deviceName)
        {
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    int index = (i - 1) * unionData.column + (j - 1);
                    SsdpDevice device = unionData.devices[index];
                    if (device.name.Equals(deviceName))
                    {
                        device.positionX = i;
                        device.positionY = j;
                        device.row = unionData.row;
                        device.column = unionData.column;
                        if ((i % 2 == j % 2 && unionData.isTop != 1) || (i % 2 != j % 2 && unionData.isTop == 1))
                        {
                            device.isTop = false;
                        }
                        else
                        {
                            device.isTop = true;
                        }
                        SocketWorker openReversibleSocket = new SocketWorker();
                        openReversibleSocket.socket_Complete += socketWorkerCallBack;
                        openReversibleSocket.openReversible(device);
                        String progressbarKey = device.name + normalBarName;
                        ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens if the picture file is missing from the application folder. Otherwise it
        /// is transcoded once with the first named unit's settings, with a retry that starts the
        /// transcode again.
        /// </summary>
        private void upload_correct_pic_Click(object sender, RoutedEventArgs e)
        {
            screenCorrectPop.IsOpen = false;
            isDelCorrectPic = false;
            String filePath = AppDomain.CurrentDomain.BaseDirectory + correctPicName + ".jpg";

            if (File.Exists(filePath))
            {
                for (int i = 0; i < unionData.devices.Count; i++)
                {
                    if (!String.IsNullOrEmpty(unionData.devices[i].name))
                    {
                        ProgressBarUtil.ClearAllProgress(progressPanel);
                        disableOther();
                        DeviceInfo deviceConfig = DeviceInfo.getDeviceInfo(unionData.devices[i].name);

                        TranscodeManage transcodeManage = new TranscodeManage();
                        transcodeManage.complete_Transcode += uploadCorrectPicTransCodeCallBack;
                        transcodeManage.transCode(new TransObj(filePath, deviceConfig.bitRate, deviceConfig.resolution));
                        String progressbarKey = transCodeBarName;
                        String operateName = this.FindResource("dl_transcode").ToString() + " " + Path.GetFileName(filePath);
                        ProgressBarUtil.RetryCallback retryOperate = new ProgressBarUtil.RetryCallback(() =>
                        {
                            TranscodeManage retryManage = new TranscodeManage();
                            retryManage.complete_Transcode += uploadCorrectPicTransCodeCallBack;
                            retryManage.transCode(new TransObj(filePath, deviceConfig.bitRate, deviceConfig.resolution));
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 5);
                        });
                        ProgressBarUtil.DrawProgressBar(progressPanel, progressbarKey, operateName, retryOperate);
                        ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 5);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Sends the transcoded picture to every unit with an IP through the calibration workers.
        /// Each bar starts at 10 and has a retry that resends to that unit only.
        /// </summary>
        private void uploadCorrectPicTransCodeCallBack(String filePath, bool result)
        {
            if (result)
            {
                ProgressBarUtil.SetProgressBar(progressPanel, transCodeBarName, 100);
                if (unionData == null)
                {
                    return;
                }
                for (int i = 1; i <= unionData.row; i++)
                {
                    for (int j = 1; j <= unionData.column; j++)
                    {
                        SsdpDevice device = unionData.devices[((i - 1) * unionData.column) + (j - 1)];
                        if (!String.IsNullOrEmpty(device.ip))
                        {
                            SocketWorker socketWorker = uploadCorrectPicSocketWorker();
                            UploadObject uploadObject = new UploadObject(new String[] { filePath }, Commands.sendVideo);
                            socketWorker.sendFile(uploadObject, device);
                            String progressbarKey = device.name + normalBarName;
                            String operateName = Path.GetFileName(filePath) + " " + device.name;
                            ProgressBarUtil.RetryCallback retryOperate = new ProgressBarUtil.RetryCallback(() =>
                            {
                                SocketWorker retryWorker = uploadCorrectPicSocketWorker();
                                UploadObject uploadObj = new UploadObject(new String[] { filePath }, Commands.sendVideo);
                                retryWorker.sendFile(uploadObj, device);
                                ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 10);
                            });
                            ProgressBarUtil.DrawProgressBar(progressPanel, progressbarKey, operateName, retryOperate);
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 10);
                        }
                    }
                }
                ProgressBarUtil.DrawClearBtn(progressPanel);
            }
            else
            {
                ProgressBarUtil.SetRedProgressBar(progressPanel, transCodeBarName, filePath);
                enableOther();
            }
        }
        /// <summary>
        /// Separate from newSocketWorker so upload replies and progress skip socketWorkerCallBack
        /// and use the offset bar and play-list chain below.
        /// </summary>
        private SocketWorker uploadCorrectPicSocketWorker()
        {
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += uploadCorrectPicSocketWorkerCallBack;
            socketWorker.progress_Change += uploadCorrectPicSocketWorkerProgress;
            return socketWorker;
        }

        /// <summary>
        /// Only failures change the bar; success is finished by the play-list steps started in the
        /// progress handler.
        /// </summary>
        private void uploadCorrectPicSocketWorkerCallBack(BackObj backObj)
        {
            if (!backObj.result)
            {
                String progressbarKey = backObj.deviceName + normalBarName;
                ProgressBarUtil.SetRedProgressBar(progressPanel, progressbarKey, "");
            }
            enableOther();
        }

        private void uploadCorrectPicSocketWorkerProgress(BackObj backObj)
        {
            if (backObj.progress > 0)
            {
                String progressbarKey = backObj.deviceName + normalBarName;
                // Shows the upload 20 points low, so a finished upload reads 80 and the play-list
                // steps bring it to 100. For example, 60 shown as 40.
                ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, backObj.progress - 20);
            }

            // Set on every progress event, so the rList reply that follows knows it belongs to a
            // calibration upload.
            uploadCorrectPicPlayListChanged = true;

            // Once the upload is complete, that unit's play list is read; its rList reply
            // continues in readPlayListComplete.
            if (backObj.progress >= 100)
            {
                for (int i = 1; i <= unionData.row; i++)
                {
                    for (int j = 1; j <= unionData.column; j++)
                    {
                        SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                        if (device.name.Equals(backObj.deviceName))
                        {
                            SocketWorker socketWorker = new SocketWorker();
                            socketWorker.socket_Complete += socketWorkerCallBack;
                            socketWorker.readList(device);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the calibration flag so the re-read only refreshes the cache and does not push
        /// the list back.
        /// </summary>
        private void PlayListChanged(String deviceName)
        {
            uploadCorrectPicPlayListChanged = false;
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                    if (device.name.Equals(deviceName))
                    {
                        SocketWorker socketWorker = new SocketWorker();
                        socketWorker.socket_Complete += socketWorkerCallBack;
                        socketWorker.readList(device);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new collection for each reply and numbers the entries from 0, then replaces the
        /// cached list for that unit. A null deviceName or null data changes nothing.
        /// </summary>
        private void readPlayListComplete(String deviceName, object data)
        {
            if (deviceName != null)
            {
                ObservableCollection<PlayListItem> videoList = new ObservableCollection<PlayListItem>();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (data != null)
                    {
                        videoList.Clear();
                        // data is taken to be a List of PlayListItem; any other type makes
                        // list null and the loop throws.
                        List<PlayListItem> list = data as List<PlayListItem>;
                        for (int i = 0; i < list.Count; i++)
                        {
                            list[i].index = i;
                            videoList.Add(list[i]);
                        }
                        playListDic[deviceName] = videoList;
                        // After a calibration upload, every entry with the calibration name gets
                        // times 0. The list is stored on the unit and readUsingListName is sent,
                        // whose reply leads to the list file being written and sent back.
                        if (uploadCorrectPicPlayListChanged)
                        {
                            if (videoList.Count > 0)
                            {
                                for (int i = 0; i < videoList.Count; i++)
                                {
                                    if (videoList[i].name.Equals(correctPicName + ".mp4"))
                                    {
                                        videoList[i].times = 0;
                                    }
                                }
                                for (int i = 1; i <= unionData.row; i++)
                                {
                                    for (int j = 1; j <= unionData.column; j++)
                                    {
                                        SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                                        if (device.name.Equals(deviceName))
                                        {
                                            device.videoList = videoList;
                                            SocketWorker socketWorker = new SocketWorker();
                                            socketWorker.socket_Complete += socketWorkerCallBack;
                                            socketWorker.readUsingListName(device);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Enables deleting once a calibration list reached a unit. It then plays the entry at
        /// Count - 1, the last item in the cached list, with a worker that has no reply handler.
        /// </summary>
        private void sendPlayListComplete(String deviceName)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btn_deleteCorrectPic.IsEnabled = true;
            }));
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                    if (device.name.Equals(deviceName))
                    {
                        Console.WriteLine(deviceName + "播放校准图");
                        SocketWorker worker = new SocketWorker();

                        ObservableCollection<PlayListItem> videoList = playListDic[device.name];
                        device.positionX = videoList.Count - 1;
                        worker.playIndex(device);
                    }
                }
            }
        }

        /// <summary>
        /// For each unit with a cached list that contains the calibration entry, the first such
        /// entry is removed from the cache. Its former position goes in positionX and the edited
        /// list is pushed through readUsingListName. Units without a cache or without the entry are
        /// skipped and get no bar.
        /// </summary>
        private void delete_correct_pic_Click(object sender, RoutedEventArgs e)
        {
            screenCorrectPop.IsOpen = false;
            ProgressBarUtil.ClearAllProgress(progressPanel);
            // Set before sending so the sendPlayList reply completes the bar without playing
            // anything.
            isDelCorrectPic = true;
            for (int i = 1; i <= unionData.row; i++)
            {
                for (int j = 1; j <= unionData.column; j++)
                {
                    SsdpDevice device = unionData.devices[(i - 1) * unionData.column + (j - 1)];
                    if (playListDic.Count <= 0 || !playListDic.ContainsKey(device.name))
                    {
                        continue;
                    }
                    ObservableCollection<PlayListItem> videoList = playListDic[device.name];
                    if (videoList.Count <= 0)
                    {
                        continue;
                    }
                    for (int m = 0; m < videoList.Count; m++)
                    {
                        if (videoList[m].name.Equals(correctPicName + ".mp4"))
                        {
                            device.positionX = m;
                            videoList.RemoveAt(m);
                            device.videoList = videoList;
                            String progressbarKey = device.name + normalBarName;
                            SocketWorker worker = new SocketWorker();
                            worker.socket_Complete += socketWorkerCallBack;
                            worker.readUsingListName(device);
                            ProgressBarUtil.RetryCallback retryOperate = new ProgressBarUtil.RetryCallback(() =>
                            {
                                SocketWorker retryWorker = new SocketWorker();
                                retryWorker.socket_Complete += socketWorkerCallBack;
                                retryWorker.readUsingListName(device);
                                ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 10);
                            });
                            ProgressBarUtil.DrawProgressBar(progressPanel, progressbarKey, this.FindResource("deleter_correct_pic").ToString() + "_" + device.name, retryOperate);
                            ProgressBarUtil.SetProgressBar(progressPanel, progressbarKey, 10);
                            break;
                        }
                    }
                }
            }
        }


        private void btn_PlayList_Click(object sender, RoutedEventArgs e)
        {
            PageFactory.getInstance().toUnionPlayList();
        }
    }
}
