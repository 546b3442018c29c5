/*
 * A video cropping window that plays a file in an mplayer child process drawn into panel1, with a
 * borderless VideoCutHelper form laid over the same panel to draw a square selection. Opening a
 * file restarts mplayer, asks it for the video resolution over its slave-mode stdin, and derives a
 * display scale so that the longer side fits 665 pixels. Clicking the playing video pauses it, and
 * the helper records the square in its static CatchRect. Save multiplies that square back into
 * source pixels and hands a crop job to TranscodeManage. Grid cutting and compression go the same
 * way. Buttons stay disabled until a job's completion callback runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CALVATO.lib;

namespace CALVATO.component
{
    public partial class VideoCut : Form
    {
        /// <summary>
        /// The selection overlay, hosted inside panel1; its isStart and isNewCut flags are driven
        /// from this form.
        /// </summary>
        VideoCutHelper videoCutHelper;
        /// <summary>
        /// Created once in Load and started again for each opened file.
        /// </summary>
        private Process mplayer;
        private string filename;
        private delegate void NoParamDelegate();
        /// <summary>
        /// Displayed video size in panel pixels, set on open; VideoCutHelper reads both as the
        /// bounds a selection square may not cross.
        /// </summary>
        public static int endWidth;
        public static int endHeight;
        /// <summary>
        /// Source resolution as reported by mplayer.
        /// </summary>
        double widthS;
        double heightS;
        /// <summary>
        /// The helper Form must have TopLevel set to false before it can be added to panel1's
        /// Controls, because WinForms refuses to add a top-level control as a child.
        /// </summary>
        public VideoCut()
        {
            InitializeComponent();
            // 视频截取Helper
            videoCutHelper = new VideoCutHelper();
            videoCutHelper.TopLevel = false;
            this.panel1.Controls.Clear();
            this.panel1.Controls.Add(videoCutHelper);
            videoCutHelper.Show();

            //注册事件
            videoCutHelper.beginSelectEvent += new BeginSelect(beginSelect);
        }

        /// <summary>
        /// Kill throws if the process was never started or has already exited; those errors are
        /// swallowed, so closing always succeeds.
        /// </summary>
        private void VideoCut_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.mplayer != null)
            {
                try
                {
                    this.mplayer.Kill();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// mplayer command line without the file name; built in Load and reused for every open.
        /// </summary>
        string args = "";
        /// <summary>
        /// Source pixels per displayed pixel; stays 1 until a file is opened.
        /// </summary>
        double ratio = 1;
        /// <summary>
        /// Replaces the designer captions with localized strings from the main window's resources,
        /// then prepares the mplayer process without starting it.
        /// </summary>
        private void videoCut_Load(object sender, EventArgs e)
        {
            this.progressBar.Visible = false;
            MainWindow mainWindow = MainWindow.mainWindow;
            this.Text = mainWindow.FindResource("dl_video_cut") as string;
            this.addBtn.Text = mainWindow.FindResource("dl_open") as string;
            this.playBtn.Text = mainWindow.FindResource("dl_play_pause") as string;
            this.saveBtn.Text = mainWindow.FindResource("dl_save") as string;
            this.autoCut.Text = mainWindow.FindResource("dl_union_cut") as string;
            this.rowLabel.Text = mainWindow.FindResource("dl_row") as string;
            this.columnLabel.Text = mainWindow.FindResource("dl_column") as string;
            this.onlyTranscode.Text = mainWindow.FindResource("dl_compress") as string;

            mplayer = new Process();
            // The player binary is picked by operating system bitness, not process bitness.
            if (Environment.Is64BitOperatingSystem)
            {
                mplayer.StartInfo.FileName = Application.StartupPath.Trim() + @"//ffmpeg-latest-win64-static//bin//mplayer.exe";
            }
            else
            {
                mplayer.StartInfo.FileName = Application.StartupPath.Trim() + @"//ffmpeg-latest-win32-static//bin//mplayer.exe";
            }
            // The redirects are required for the StandardInput, StandardOutput and StandardError
            // streams used when a file is opened.
            mplayer.StartInfo.CreateNoWindow = true;         // 不显示dos程式执行视窗  
            mplayer.StartInfo.UseShellExecute = false;       // 是否使用操作系统shell启动   
            mplayer.StartInfo.RedirectStandardInput = true;  // 接受来自调用程式的输入资讯
            mplayer.StartInfo.RedirectStandardOutput = true; // 由调用程式获取输出资讯 
            mplayer.StartInfo.RedirectStandardError = true;  // 重定向标准错误输出

            // -slave makes mplayer accept commands such as pause on stdin, -identify makes it
            // print stream information, and -loop 0 repeats the file without end.
            args = "-quiet -identify -slave -loop 0 ";
            args += @"-nomouseinput -sub-fuzziness 1 ";
            // -wid passes panel1's window handle, so the video is drawn inside the panel instead
            // of in a window of its own.
            args = args + " -vo direct3d -ao dsound " + " -wid " + this.panel1.Handle;
        }

        /// <summary>
        /// Stops any running player, starts a new one on the chosen file, and sizes the panel and
        /// overlay to the scaled video.
        /// </summary>
        private void addBtn_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "(*.mp4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv)|*.mp4;*.avi;*.mov;*.wmv;*.mkv;*.rmvb;*.flv";
            ofd.FilterIndex = 1;
            ofd.RestoreDirectory = true;
            ofd.Title = MainWindow.mainWindow.FindResource("dl_open") as string;
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Multiselect is off, so the first name is the only one.
                this.filename = ofd.FileNames[0];
                try
                {
                    // On the first open the process was never started, and HasExited throws; the
                    // empty catch lets the start below go ahead.
                    if (!mplayer.HasExited)
                    {
                        mplayer.Kill();
                        mplayer.WaitForExit();
                    }
                }
                catch
                {
                }
                try
                {
                    // The path is quoted so that names containing spaces reach mplayer as one
                    // argument.
                    mplayer.StartInfo.Arguments = args + " \"" + filename + "\"";
                    mplayer.Start();
                    //这里;我们要用标准输入流的写入功能，记得设置输入重定向
                    mplayer.StandardInput.AutoFlush = true;
                    mplayer.StandardInput.WriteLine("get_video_resolution");
                    string temp = mplayer.StandardOutput.ReadLine();
                    // Skips other output until the reply line. If the stream ends first, ReadLine
                    // returns null and StartsWith throws, which the catch below reports.
                    while (!temp.StartsWith("ANS_VIDEO_RESOLUTION"))
                    {
                        temp = mplayer.StandardOutput.ReadLine();
                    }
                    // The player keeps writing to both pipes; they are drained from here on so it
                    // never blocks on a full one.
                    mplayer.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                    mplayer.StandardError.BaseStream.CopyToAsync(Stream.Null);
                    // Removes letters, underscores, commas, equals signs and quotes. A reply such
                    // as ANS_VIDEO_RESOLUTION='1280 x 720' becomes "1280  720", and the split
                    // gives "1280", "" and "720", so the height is at index 2.
                    temp = Regex.Replace(temp, "[a-z,_,=,']", "", RegexOptions.IgnoreCase);
                    string[] info = temp.Split(' ');
                    this.widthS = Convert.ToDouble(info[0]);
                    this.heightS = Convert.ToDouble(info[2]);
                    // Scale the longer side to 665 display pixels, the panel width. Example:
                    // 1280x720 gives ratio ≈ 1.925 and a 665x374 display.
                    if (widthS > heightS)
                    {
                        ratio = widthS / 665;
                    }
                    else
                    {
                        // For portrait video the height sets the scale instead: 720x1280 gives a
                        // 374x665 display.
                        ratio = heightS / 665;
                    }
                    
                    endWidth = Convert.ToInt32(widthS / ratio);
                    endHeight = Convert.ToInt32(heightS / ratio);
                    // The overlay takes the same size as the panel, so its mouse coordinates line
                    // up with the displayed video for the ratio conversion on save.
                    this.panel1.Size = new Size(endWidth, endHeight);
                    this.videoCutHelper.Size = this.panel1.Size;
                    // Marks playback as running, so the next click on the overlay pauses it
                    // through beginSelect before a selection starts.
                    videoCutHelper.isStart = true;
                    enableBtn();

                }
                catch (Exception ex)
                {
                    // Covers start failures, a missing reply and unparsable numbers alike.
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// mplayer's slave-mode pause command toggles between paused and playing, and isStart is
        /// flipped to match. isNewCut makes the next selection capture a fresh frame.
        /// </summary>
        private void playBtn_Click(object sender, EventArgs e)
        {
            mplayer.StandardInput.WriteLine("pause");
            this.videoCutHelper.isStart = !this.videoCutHelper.isStart;
            this.videoCutHelper.isNewCut = true;
        }

        private void saveBtn_Click(object sender, EventArgs e)
        {
            // The selection is square, so the width test alone requires more than 100 displayed
            // pixels per side.
            if (VideoCutHelper.CatchRect.Width > 100)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "(*.*)|*.*";
                sfd.FilterIndex = 1;
                sfd.FileName = Path.GetFileNameWithoutExtension(this.filename) + "_crop";
                sfd.RestoreDirectory = true;
                sfd.Title = MainWindow.mainWindow.FindResource("dl_save") as string;
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Buttons stay disabled until transCodeCallBack runs.
                    this.disableBtn();
                    TranscodeManage transcodeManage = new TranscodeManage();
                    transcodeManage.complete_Transcode += new TranscodeManage.Delegate_Complete_Transcode(transCodeCallBack);
                    transcodeManage.progress_Transcode += new TranscodeManage.Delegate_Progress_Transcode(transCodeProgress);
                    CropObj cropObj = new CropObj();
                    cropObj.filePath = this.filename;
                    // The source extension is appended to whatever name was chosen, e.g. clip_crop
                    // becomes clip_crop.mp4.
                    cropObj.resultPath = sfd.FileName + Path.GetExtension(this.filename);
                    // width:height:x:y in source pixels. Convert.ToInt32 rounds halves to even: a
                    // 200-pixel square at (10,20) with ratio 1.9248 gives 385:385:19:38.
                    cropObj.crop = Convert.ToInt32(VideoCutHelper.CatchRect.Width * ratio) + ":" + Convert.ToInt32(VideoCutHelper.CatchRect.Height * ratio) + ":" + Convert.ToInt32(VideoCutHelper.CatchRect.X * ratio) + ":" + Convert.ToInt32(VideoCutHelper.CatchRect.Y * ratio);
                    transcodeManage.cropVideo(cropObj);
                }
            }
            else
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_small_area") as string);
            }
        }

        /// <summary>
        /// Raised by the overlay on a click while playing; pausing here lets that same click start
        /// a selection.
        /// </summary>
        private void beginSelect()
        {
            playBtn_Click(null, null);
        }

        /// <summary>
        /// Invoke re-enters this method on the UI thread when it is called from another thread,
        /// such as a transcode callback.
        /// </summary>
        private void enableBtn()
        {
            if (this.playBtn.InvokeRequired)
            {
                this.playBtn.Invoke(new NoParamDelegate(enableBtn));
            }
            else
            {
                this.progressBar.Visible = false;
                this.playBtn.Enabled = true;
                this.saveBtn.Enabled = true;
                this.autoCut.Enabled = true;
                this.addBtn.Enabled = true;
                this.onlyTranscode.Enabled = true;
            }
        }

        private void disableBtn()
        {
            if (this.playBtn.InvokeRequired)
            {
                this.playBtn.Invoke(new NoParamDelegate(disableBtn));
            }
            else
            {
                // The progress bar is shown only while a job runs, and its area is reused when the
                // job ends.
                this.progressBar.Visible = true;
                this.playBtn.Enabled = false;
                this.saveBtn.Enabled = false;
                this.autoCut.Enabled = false;
                this.addBtn.Enabled = false;
                this.onlyTranscode.Enabled = false;
            }
        }

        /// <summary>
        /// Splits the opened video into a row-by-column grid at the chosen output size through
        /// TranscodeManage.
        /// </summary>
        private void autoCut_Click(object sender, EventArgs e)
        {
            int row = 1;
            int column = 1;
            int size = 720;
            // A parse failure keeps the values assigned before it: row "3" with column "x" leaves
            // row 3, column 1 and size 720, which still passes the check below. Values above 32767
            // overflow Int16 and are handled the same way.
            try
            {
                row = Convert.ToInt16(this.rowTextBox.Text);
                column = Convert.ToInt16(this.columnTextBox.Text);
                size = Convert.ToInt32(this.sizeModel.SelectedItem.ToString());
            }
            catch
            { }
            
            // Rejects zero or negative counts and a 1x1 grid; 1x2 and 2x1 are accepted.
            if (row <= 0 || column <= 0 || ((row <= 1) && (column <= 1)))
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_row_column_wrong") as string);
                return;
            }

            // The grid is checked first, so bad input is reported even when no file is open.
            if (String.IsNullOrEmpty(this.filename))
            {
                return;
            }

            this.disableBtn();
            TranscodeManage transcodeManage = new TranscodeManage();
            transcodeManage.complete_Transcode += new TranscodeManage.Delegate_Complete_Transcode(transCodeCallBack);
            transcodeManage.progress_Transcode += new TranscodeManage.Delegate_Progress_Transcode(transCodeProgress);
            CutObj cutObj = new CutObj(row, column, size, this.filename, "1M");
            transcodeManage.startUnionCut(cutObj);
        }
        /// <summary>
        /// The default value lets this delegate match transCodeProgress when passed to Invoke.
        /// </summary>
        delegate void OneIntDelegate(int progress = 0);

        /// <summary>
        /// Zero and negative reports are ignored. Other values are marshalled to the UI thread and
        /// must lie within the bar's range (0 to 100 by default), or setting Value throws.
        /// </summary>
        private void transCodeProgress(int progress)
        {
            if (progress > 0)
            {
                if (this.progressBar.InvokeRequired)
                {
                    this.progressBar.Invoke(new OneIntDelegate(transCodeProgress), new object[] { progress });
                }
                else
                {
                    this.progressBar.Value = progress;
                }
            }
        }
        /// <summary>
        /// Shared completion callback for save and grid cutting: reports the outcome with the
        /// result path and re-enables the buttons.
        /// </summary>
        private void transCodeCallBack(string filePathRoot, bool result)
        {
            if (result)
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_cut_finish") as string + ": " + filePathRoot);
            }
            else
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_cut_failed") as string);
            }
            this.enableBtn();
        }

        /// <summary>
        /// Completion callback for compression; only the messages differ from transCodeCallBack.
        /// </summary>
        private void compressCallBack(string filePathRoot, bool result)
        {
            if (result)
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_success") as string + ": " + filePathRoot);
            }
            else
            {
                MessageBox.Show(MainWindow.mainWindow.FindResource("dl_fail") as string);
            }
            this.enableBtn();
        }

        /// <summary>
        /// Compresses the whole opened file, with no crop, through TranscodeManage.
        /// </summary>
        private void onlyTranscode_Click(object sender, EventArgs e)
        {

            if (String.IsNullOrEmpty(this.filename))
            {
                return;
            }

            this.disableBtn();
            TranscodeManage transcodeManage = new TranscodeManage();
            transcodeManage.complete_Transcode += new TranscodeManage.Delegate_Complete_Transcode(compressCallBack);
            transcodeManage.progress_Transcode += new TranscodeManage.Delegate_Progress_Transcode(transCodeProgress);
            TransObj transObj = new TransObj(this.filename, "1M", "");
            transcodeManage.compress(transObj);
        }
    }
}
