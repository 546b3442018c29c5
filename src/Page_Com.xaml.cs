/*
 * Drives an external device over a serial port and keeps a local media playlist in step with it.
 * Each device command has two encodings: a four-byte frame starting with 0xB6, or a single byte
 * for device model index 1, and isNewComVersion picks between them for every send. Playlist
 * entries map a local file to a device clip number (ToIndex). Navigation pauses the local player,
 * sends the clip-select command, waits the chosen delay, then calls the continue handler to resume
 * both sides. The controls stay hidden until a password check passes, and a 30-second timer can
 * send start and stop commands at set minutes.
 */
using CALVATO.lib;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CALVATO
{
    /// <summary>
    /// Page_Com.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Com : Page
    {
        #region 变量
        /// <summary>
        /// Used only when canOpenPort builds a new SerialPort, so choosing another port has no
        /// effect while the current one is still open.
        /// </summary>
        private string portName = "COM1";
        /// <summary>
        /// Created lazily by canOpenPort and kept open between sends; every command goes through
        /// this one instance.
        /// </summary>
        private SerialPort serialPort;
        /// <summary>
        /// Selected index of the device type box; only index 1 selects the single-byte command set.
        /// </summary>
        private int deviceModel = 0;
        /// <summary>
        /// Held in the same encrypted form that showLivePage receives, so stored and typed
        /// passwords are compared as encrypted strings.
        /// </summary>
        private string RIGHT_PSSWORD = lib.Util.EncryptPassword("<LIVE_PASSWORD>");
        #endregion

        #region 页面初始化
        public Page_Com()
        {
            InitializeComponent();
            // Both panels stay hidden until a playlist is loaded or the timer is switched on.
            musicPanel.Visibility = Visibility.Collapsed;
            timePanel.Visibility = Visibility.Collapsed;
            // MediaEnded drives the automatic repeat and advance through the playlist.
            mediaPlayer.MediaEnded += new RoutedEventHandler(this.media_MediaEnded);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings value is already encrypted, so it is passed on without encrypting
            // again; an earlier accepted password skips the prompt, and an empty one shows it.
            String pass = MainWindow.settings.password2;
            showLivePage(pass);

        }




        /// <summary>
        /// 发送串口数据
        /// </summary>
        private void sendComData(byte[] order)
        {
            // If the port cannot be opened, canOpenPort has already shown a message, and the
            // command is dropped without retry.
            if (!canOpenPort())
            {
                return;
            }
            serialPort.Write(order, 0, order.Length);
        }

        #endregion

        #region 工作按钮
        private void btn_comStart_Click(object sender, RoutedEventArgs e)
        {
            byte[] order;
            // Start and the other command buttons all choose between the four-byte frame and the
            // single-byte code by the selected device model.
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x01, 0x01, 0x00 };
            }
            else
            {
                order = new byte[] { 0x21 };
            }
            sendComData(order);
        }

        private void btn_comStop_Click(object sender, RoutedEventArgs e)
        {
            byte[] order;
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x01, 0x02, 0x00 };
            }
            else
            {
                order = new byte[] { 0x12 };
            }
            sendComData(order);
            // The device command is already sent, so a failure of the local player is swallowed
            // and does not undo it.
            try
            {


                // The local player is touched only when a playlist exists; without one, only the
                // device is commanded.
                if (musicList.Count != 0) { mediaPlayer.Stop(); }
            }
            catch
            {

            }
        }


        private void btn_comPause_Click(object sender, RoutedEventArgs e)
        {
            byte[] order;
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x05, 0x03, 0x00 };
            }
            else
            {
                order = new byte[] { 0x05 };
            }
            sendComData(order);
            try
            {
                if (musicList.Count != 0) { mediaPlayer.Pause(); }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Continue is the common last step of every navigation path: it resumes the device and,
        /// with a playlist, the local player too.
        /// </summary>
        private void btn_comContinue_Click(object sender, RoutedEventArgs e)
        {
            byte[] order;
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x05, 0x04, 0x00 };
            }
            else
            {
                order = new byte[] { 0x0A };
            }

            sendComData(order);
            try
            {
                if (musicList.Count != 0) { mediaPlayer.Play(); }
            }
            catch
            {

            }
        }
        private void btn_comPrevious_Click(object sender, RoutedEventArgs e)
        {
            // With a playlist, the device is told to jump to a clip number directly rather than
            // sent its own previous command.
            if (musicList.Count != 0)
            {
                int n = currentMusic;
                if (musicList.Count != 0)
                {
                    // Steps back one entry and wraps: with 3 entries and current 0, the new
                    // current is 2.
                    currentMusic = (currentMusic - 1) < 0 ? musicList.Count - 1 : currentMusic - 1;
                    setMusic();
                    mediaPlayer.Pause();
                    n = musicList[currentMusic].ToIndex;
                }
                sendPrepareN(n);
                // The delay from the dropdown gives the device time to switch clips before
                // continue is sent.
                Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
                btn_comContinue_Click(null, null);
                return;
            }


            byte[] order;
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x05, 0x02, 0x00 };
            }
            else
            {
                order = new byte[] { 0x03 };
            }

            sendComData(order);
            Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
            btn_comContinue_Click(null, null);
        }

        private void btn_comNext_Click(object sender, RoutedEventArgs e)
        {
            if (musicList.Count != 0)
            {
                // Passing true forces an advance even when the current entry has plays left or has
                // Loop off.
                media_PrepareNext(true);
                Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
                btn_comContinue_Click(null, null);
                return;
            }

            byte[] order;
            if (isNewComVersion())
            {
                order = new byte[] { 0xB6, 0x05, 0x01, 0x00 };
            }
            else
            {
                order = new byte[] { 0x0C };
            }

            sendComData(order);
            Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
            btn_comContinue_Click(null, null);
        }

        private void btn_comHead_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse as a number leaves n at 1.
            int n = 1;
            string str = videoIndex.Text;
            try
            {
                n = Convert.ToInt32(str);
            }
            catch
            {

            }
            if (musicList.Count != 0)
            {
                //information longer than N
                if (n > musicList.Count || n < 1)
                {
                    n = 1;
                    videoIndex.Text = "1";
                }
                // The number typed is a playlist position, not a clip number; the clip sent to the
                // device is that entry's ToIndex. A position past the end or below 1 falls back to
                // the first entry.
                currentMusic = (n - 1) % musicList.Count;
                setMusic();
                mediaPlayer.Pause();
                n = musicList[currentMusic].ToIndex;
            }

            // Without a playlist, n is the raw clip number typed, which sendPrepareN clamps.
            sendPrepareN(n);
            Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
            btn_comContinue_Click(null, null);

        }

        /// <summary>
        /// Clamps n into the range of the current command set, writes any clamped value back into
        /// the index box, and sends it zero-based. Example: n = 10 gives B6 05 06 09 in the new set
        /// and 0x40 + 9 = 0x49 in the old; n = 300 in the new set becomes 256 and is sent as byte
        /// 255.
        /// </summary>
        private void sendPrepareN(int n)
        {
            byte[] order;
            if (isNewComVersion())
            {
                //information longer than N
                if (n <= 1)
                {
                    n = 1;
                    videoIndex.Text = "1";
                }

                if (n > 256)
                {
                    n = 256;
                    videoIndex.Text = "256";
                }
                // The device counts clips from zero, so clip 1 is sent as 0.
                n--;
                order = new byte[] { 0xB6, 0x05, 0x06, (byte)n };
            }
            else
            {
                //information longer than N
                if (n <= 1)
                {
                    n = 1;
                    videoIndex.Text = "1";
                }
                if (n > 64)
                {
                    n = 64;
                    videoIndex.Text = "64";
                }
                n--;
                order = new byte[] { (byte)(0x40 + n) };
            }

            sendComData(order);
        }

        #endregion

        #region 串口选择

        private void comNames_DropDownOpened(object sender, EventArgs e)
        {
            // The list is rebuilt on every open, so ports attached after the page loaded also
            // appear.
            comNames.Items.Clear();
            foreach (var item in SerialPort.GetPortNames())
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = item;
                cbi.Height = 25;
                cbi.Padding = new Thickness(3, 0, 0, 0);
                cbi.VerticalContentAlignment = VerticalAlignment.Center;
                cbi.BorderThickness = new Thickness(1);
                comNames.Items.Add(cbi);
            }
        }

        private void comNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbi = (ComboBoxItem)comNames.SelectedItem;
            // With no selection, the port name falls back to COM1.
            portName = cbi == null ? "COM1" : cbi.Content.ToString();
        }
        /// <summary>
        /// Opens the port as 9600 baud, 8 data bits, no parity, one stop bit. A closed port is
        /// replaced by a new SerialPort object instead of being reopened. On failure, the message
        /// is shown and false is returned.
        /// </summary>
        private bool canOpenPort()
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                serialPort = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
                try
                {
                    serialPort.Open();
                }
                catch
                {
                    MessageBoxX.Message(FindResource("dl_conn_com_fail").ToString());
                    return false;
                }
            }
            return true;
        }


        #endregion

        #region 密码验证
        private void passwordChanged(object sender, RoutedEventArgs e)
        {
            // The error label is hidden again as soon as the user edits the password.
            pswErrorLabel.Visibility = Visibility.Hidden;
        }

        private void confirmPassword(object sender, RoutedEventArgs e)
        {
            String pass = password.Password;
            // The typed password is encrypted first, so it can be compared with the stored form.
            showLivePage(Util.EncryptPassword(pass));
        }

        /// <summary>
        /// Decides among three outcomes. An empty value shows the prompt without an error. A match
        /// is stored in settings so later page loads open directly, shows the controls and sets the
        /// range tip. Anything else shows the error with the prompt.
        /// </summary>
        private void showLivePage(string pass)
        {
            if ("".Equals(pass))
            {
                passwordGrid.Visibility = Visibility.Visible;
                comGrid.Visibility = Visibility.Collapsed;

            }
            else if (RIGHT_PSSWORD.Equals(pass))
            {
                MainWindow.settings.password2 = pass;
                passwordGrid.Visibility = Visibility.Collapsed;
                comGrid.Visibility = Visibility.Visible;
                initNumTip();
            }
            else
            {
                pswErrorLabel.Visibility = Visibility.Visible;
                passwordGrid.Visibility = Visibility.Visible;
                comGrid.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 设备选择
        private void deviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            deviceModel = deviceType.SelectedIndex;
            // The range tip follows the model, since the two command sets accept different clip
            // counts.
            initNumTip();
        }

        private void initNumTip()
        {
            // Guards calls made before the tip control exists.
            if (numTip == null) return;
            if (isNewComVersion())
            {
                numTip.Content = "1~256";
            }
            else
            {
                numTip.Content = "1~64";
            }
        }

        /// <summary>
        /// Every model index other than 1, including -1 for no selection, uses the four-byte
        /// command set.
        /// </summary>
        private bool isNewComVersion() {
            if (deviceModel == 1) {
                return false;
            }
            return true;
        }

        #endregion

        #region 播放音乐器
        private void btn_disMusic_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the list makes the play buttons fall back to the device's own commands.
            musicList.Clear();
            musicPanel.Visibility = Visibility.Collapsed;
            try
            {
                mediaPlayer.Stop();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Replaces the whole playlist. Each chosen file gets position and clip number equal to its
        /// 1-based order, one play and Loop on. parseMusic then binds the list and prepares the
        /// device on the first clip.
        /// </summary>
        private void btn_select_music_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "所有-All(*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.Title = FindResource("dl_add_file").ToString();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                try
                {
                    mediaPlayer.Stop();
                }
                catch
                {

                }
                musicList.Clear();
                for (int i = 0; i < ofd.FileNames.Length; i++)
                {
                    musicList.Add(new Music(i + 1, ofd.FileNames[i], i + 1, 1, true));
                }
                parseMusic();
            }
        }
        /// <summary>
        /// Appends to the playlist. Clip numbers restart at 1 for each dialog, so adding 2 files to
        /// a list of 3 gives positions 4 and 5 after refreshList but clip numbers 1 and 2.
        /// </summary>
        private void btn_add_music_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "所有-All(*.*)|*.*";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.Title = FindResource("dl_add_file").ToString();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                for (int i = 0; i < ofd.FileNames.Length; i++)
                {
                    musicList.Add(new Music(i + 1, ofd.FileNames[i], i + 1, 1, true));
                }
                refreshList();
            }
        }
        /// <summary>
        /// Bound as the list box source; a List raises no change events, so every edit is followed
        /// by refreshList or Items.Refresh.
        /// </summary>
        private List<Music> musicList = new List<Music>();
        /// <summary>
        /// Persists the playlist and the timer settings through read, write and setTime.
        /// </summary>
        private MusicList savedMusicList = new MusicList();
        /// <summary>
        /// Rebinds the source, which is needed when read replaces musicList with a new list. Then
        /// it resets to the first entry and prepares the device on that entry's clip without
        /// starting playback.
        /// </summary>
        private void parseMusic()
        {
            MusiclistBox.ItemsSource = musicList;
            refreshList();
            currentMusic = 0;
            MusiclistBox.SelectedIndex = 0;
            if (musicList.Count > 0)
            {
                musicPanel.Visibility = Visibility.Visible;
                setMusic();
                sendPrepareN(musicList[currentMusic].ToIndex);
            }

        }
        /// <summary>
        /// Loads the current entry into the player and the edit boxes and resets the repeat counter
        /// to its Times. If the file is missing, a message is shown and the previous source and
        /// counter stay.
        /// </summary>
        private void setMusic()
        {
            try
            {
                string path = musicList[currentMusic].Path;
                if (!File.Exists(path))
                {
                    MessageBoxX.Message(FindResource("dl_music_gone").ToString() + ": " + path);
                    return;
                }

                MusiclistBox.SelectedIndex = currentMusic;
                musicPos.Text = musicList[currentMusic].ToIndex + "";
                musicTimes.Text = musicList[currentMusic].Times + "";
                currentTimes = musicList[currentMusic].Times;
                mediaPlayer.Source = new Uri(path);
            }
            catch
            {

            }
        }

        /// <summary>
        /// currentMusic is the index into musicList; currentTimes counts the plays left for that
        /// entry before auto-advance.
        /// </summary>
        private int currentMusic;
        private int currentTimes = 1;
        /// <summary>
        /// Example with Times = 2: the first end leaves 1 play, so the same clip is prepared again
        /// and continued; the second end leaves 0, so playback moves to the next entry.
        /// </summary>
        private void media_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                mediaPlayer.Stop();
                currentTimes--;
            }
            catch
            {

            }
            if (media_PrepareNext(false))
            {
                Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
                btn_comContinue_Click(null, null);
            }
        }

        /// <summary>
        /// While plays remain and the advance is not forced, it stays on the current entry and only
        /// re-sends its clip. Once plays run out, an entry with Loop off ends playback by returning
        /// false, unless forced. Otherwise it walks forward with wraparound to the next entry whose
        /// Loop is on.
        /// </summary>
        private bool media_PrepareNext(bool nextClick = false)
        {
            int n = currentMusic;
            if (musicList.Count != 0)
            {
                // Both sides of the single bar are always evaluated, which makes no difference
                // here because they are plain values.
                if (currentTimes <= 0 | nextClick)
                {
                    if (!musicList[currentMusic].Loop && !nextClick)
                    {
                        return false;
                    }
                    else
                    {
                        int index = 0;
                        while (true)
                        {
                            // Example with 3 entries, current 0 and Loop on, off, on: index 1 is
                            // skipped and index 2 is chosen. If every Loop is off, the counter
                            // passes the entry count and false is returned.
                            currentMusic = (currentMusic + 1) % musicList.Count;
                            index++;
                            if (!musicList[currentMusic].Loop)
                            {
                                if (index > musicList.Count)
                                {
                                    return false;
                                }
                                continue;
                            }
                            break;

                        }
                        setMusic();
                    }

                }
                mediaPlayer.Pause();
                // With an empty list, n stays at currentMusic, and that number is sent as the
                // clip.
                n = musicList[currentMusic].ToIndex;
            }
            sendPrepareN(n);
            return true;
        }

        /// <summary>
        /// Maps dropdown positions 0 to 5 to 500 to 3000 ms in steps of 500, and 6 to no wait. Any
        /// other index, including -1 for no selection, gives 500.
        /// </summary>
        private int getDelayTime(int index)
        {
            switch (index)
            {
                case 0:
                    return 500;
                case 1:
                    return 1000;
                case 2:
                    return 1500;
                case 3:
                    return 2000;
                case 4:
                    return 2500;
                case 5:
                    return 3000;
                case 6:
                    return 0;
                default:
                    return 500;
            }
        }

        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            // Index 0 cannot move up, and -1 means nothing is selected.
            if (MusiclistBox.SelectedIndex <= 0)
            {
                return;
            }
            int selectIndex = MusiclistBox.SelectedIndex;
            Music cache = musicList[selectIndex];
            musicList.RemoveAt(selectIndex);
            musicList.Insert(selectIndex - 1, cache);
            refreshList();
            MusiclistBox.SelectedIndex = selectIndex - 1;
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            // The last entry cannot move down, and -1 means nothing is selected.
            if (MusiclistBox.SelectedIndex < 0 || MusiclistBox.SelectedIndex == musicList.Count - 1)
            {
                return;
            }
            int selectIndex = MusiclistBox.SelectedIndex;
            Music cache = musicList[selectIndex];
            musicList.RemoveAt(selectIndex);
            musicList.Insert(selectIndex + 1, cache);
            refreshList();
            MusiclistBox.SelectedIndex = selectIndex + 1;
        }


        private void btn_ItemDelete_Click(object sender, RoutedEventArgs e)
        {
            // The button Tag holds the 1-based position, so index - 1 is the list slot.
            int index = (int)(sender as Button).Tag;
            if (MessageBoxX.Confirm(FindResource("dl_confirm_delete").ToString() + " " + musicList[index - 1].Name + "?"))
            {
                // Keeps currentMusic on the same entry. Example: current 2 and the entry at
                // position 1 is deleted, so current becomes 1. If the current entry itself is
                // deleted, the player stops and the next entry takes its slot, wrapping to 0 past
                // the end.
                if (currentMusic == index - 1)
                {
                    mediaPlayer.Stop();
                }
                else if (currentMusic > index - 1)
                {
                    currentMusic--;
                }
                musicList.RemoveAt(index - 1);
                if (currentMusic >= musicList.Count)
                {
                    currentMusic = 0;
                }
                refreshList();
            }
        }
        private void Loop_Checked(object sender, RoutedEventArgs e)
        {
            // As with delete, the Tag is the 1-based position kept current by refreshList.
            int index = (int)(sender as CheckBox).Tag;
            musicList[index - 1].Loop = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// Renumbers positions after every add, move or delete, because the Tag-based handlers and
        /// the double-click index rely on positions matching list order.
        /// </summary>
        private void refreshList()
        {
            for (int i = 0; i < musicList.Count; i++)
            {
                musicList[i].ShowIndex = i + 1;
            }
            MusiclistBox.Items.Refresh();
        }

        private void MusiclistBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Music selected = (Music)MusiclistBox.SelectedItem;
            // No selection clears both boxes.
            musicPos.Text = selected == null ? "" : selected.ToIndex + "";
            musicTimes.Text = selected == null ? "" : selected.Times + "";
        }


        /// <summary>
        /// n is a 1-based playlist position; one past the end falls back to the first entry. The
        /// device is then sent that entry's clip number.
        /// </summary>
        private void playMusic(int n)
        {

            if (musicList.Count != 0)
            {
                //information longer than N
                if (n > musicList.Count)
                {
                    n = 1;
                    videoIndex.Text = "1";
                }
                currentMusic = (n - 1) % musicList.Count;
                setMusic();
                mediaPlayer.Pause();
                n = musicList[currentMusic].ToIndex;
            }

            sendPrepareN(n);
            Thread.Sleep(getDelayTime(delayTimes.SelectedIndex));
            btn_comContinue_Click(null, null);
        }
        private void MusiclistBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Music music = (Music)MusiclistBox.SelectedItem;
            if (music == null) return;
            // ShowIndex equals the list position plus 1, which is what playMusic expects.
            playMusic(music.ShowIndex);
        }

        private void musicPos_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // With no selection or text that is not a number, the assignment throws and the
                // edit is ignored.
                try
                {
                    ((Music)MusiclistBox.SelectedItem).ToIndex = Convert.ToInt32(musicPos.Text);
                    MusiclistBox.Items.Refresh();
                }
                catch
                {

                }
            }
        }

        private void musicTimes_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                try
                {
                    ((Music)MusiclistBox.SelectedItem).Times = Convert.ToInt32(musicTimes.Text);
                    MusiclistBox.Items.Refresh();
                }
                catch
                {

                }

            }
        }



        #endregion

        #region 音乐器保存

        private void btn_select_last_music_Click(object sender, RoutedEventArgs e)
        {
            // The saved list replaces the current one and must be rebound, which parseMusic does;
            // initTime then restores the timer settings.
            musicList = savedMusicList.read();
            parseMusic();
            initTime();
        }
        #endregion


        private void radius_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The slider value is rounded to an unsigned 16-bit number and sent high byte first.
            // Example: 300 gives little-endian bytes 2C 01, so the frame is B6 08 01 2C. This
            // frame is sent for every device model.
            byte[] dataBuffer = BitConverter.GetBytes((int)Convert.ToUInt16(radius.Value));
            byte[] order = new byte[] { 0xB6, 0x08, dataBuffer[1], dataBuffer[0] };
            sendComData(order);
        }

        private void coverLong_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same encoding as the radius frame, with 0x09 as the second byte.
            byte[] dataBuffer = BitConverter.GetBytes((int)Convert.ToUInt16(coverLong.Value));
            byte[] order = new byte[] { 0xB6, 0x09, dataBuffer[1], dataBuffer[0] };
            sendComData(order);
        }

        private void save_music_Click(object sender, RoutedEventArgs e)
        {
            // The timer state and times are stored together with the playlist.
            savedMusicList.setTime(isOpenTime, OpenTime.Value, CloseTime.Value);
            savedMusicList.write(musicList);
            MessageBoxX.Message(FindResource("dl_save_success").ToString());
        }
        #region 时间开机
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// The "HH:mm" minute last handled, so two ticks in the same minute act once.
        /// </summary>
        private String lastTickTime;

        private bool isOpenTime = false;

        /// <summary>
        /// Applies the saved timer settings, creates the timer and starts it only if the saved
        /// state is on.
        /// </summary>
        private void initTime()
        {
            switchTimeBtn.changed(true, savedMusicList.isOpenTime);
            isOpenTime = savedMusicList.isOpenTime;
            OpenTime.Value = savedMusicList.startTime;
            CloseTime.Value = savedMusicList.stopTime;
            createTimer();

            if (isOpenTime)
            {
                timePanel.Visibility = Visibility.Visible;
                dispatcherTimer.Start();
            }
        }

        private void createTimer()
        {
            // Created only once, so the Tick handler is attached once no matter how often the
            // timer is switched on.
            if (dispatcherTimer == null)
            {
                dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // The check runs twice a minute, so a late tick skips no minute, and compares to
                // the minute, acting once per minute, so each on and off time fires only once.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 30);
            }
        }
        /// <summary>
        /// 开启或关闭定时开关机
        /// </summary>
        private void switchTime_Click(object sender, RoutedEventArgs e)
        {
            //开
            if (isOpenTime)
            {
                // The timer already exists here, since isOpenTime only becomes true after
                // createTimer has run.
                isOpenTime = false;
                timePanel.Visibility = Visibility.Collapsed;
                dispatcherTimer.Stop();
            }
            //关
            else
            {
                isOpenTime = true;
                timePanel.Visibility = Visibility.Visible;
                createTimer();
                dispatcherTimer.Start();
            }
            switchTimeBtn.changed(false, false);
        }
        /// <summary>
        /// 每60秒检测时间是否为设定开关机时间,若是开关机时间则执行开机或关机命令
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (isOpenTime)
            {
                // Times are compared as "HH:mm" strings, so seconds do not matter.
                String time = DateTime.Now.ToString("HH:mm");
                if (time.Equals(lastTickTime))
                {
                    return;
                }
                lastTickTime = time;

                String startTime, closeTime;
                try
                {
                    // Parsing and reformatting makes "8:05" and "08:05" compare equal.
                    startTime = DateTime.Parse(OpenTime.Value).ToString("HH:mm");
                    closeTime = DateTime.Parse(CloseTime.Value).ToString("HH:mm");
                }
                catch
                {
                    // A time the control holds as text it cannot parse fires nothing.
                    return;
                }
                //当时间到了开机时间
                if (time.Equals(startTime))
                {
                    // At the start minute, the device is started, then after one second the next
                    // handler prepares the next clip and continues.
                    btn_comStart_Click(null, null);
                    Thread.Sleep(1000);
                    btn_comNext_Click(null, null);
                }
                //当时间到了关机时间
                else if (time.Equals(closeTime))
                {
                    btn_comStop_Click(null, null);
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// A playlist entry: ShowIndex is its 1-based list position, ToIndex the device clip number
    /// sent, Times the plays before auto-advance, and Loop whether auto-advance may stop on it.
    /// </summary>
    class Music
    {
        int showIndex;
        string name;
        int toIndex;
        string path;
        int times;
        public int ShowIndex
        {
            get
            {
                return showIndex;
            }

            set
            {
                showIndex = value;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }
        public int ToIndex
        {
            get
            {
                return toIndex;
            }

            set
            {
                toIndex = value;
            }
        }
        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                path = value;
            }
        }
        public int Times
        {
            get
            {
                return times;
            }

            set
            {
                times = value;
            }
        }
        public bool Loop
        {
            get
            {
                return loop;
            }

            set
            {
                loop = value;
            }
        }
        bool loop = true;
        public Music(int showIndex, string path, int toIndex, int times, bool loop)
        {
            this.ShowIndex = showIndex;
            // The display name is only the file-name part of the path.
            this.Name = System.IO.Path.GetFileName(path);
            this.ToIndex = toIndex;
            this.Path = path;
            this.Times = times;
            this.Loop = loop;
        }

        /// <summary>
        /// The lowercase name means it does not override object.ToString; it joins the fields with
        /// commas in a fixed order.
        /// </summary>
        public string toString()
        {
            return showIndex + "," + path + "," + toIndex + "," + times + "," + loop;
        }
    }
}
