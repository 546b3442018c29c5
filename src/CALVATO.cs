/*
 * Runs a WPF desktop shell: a main window that swaps pages inside a frame and highlights the
 * matching side-menu button, a store page that lists PNG covers and copies the MP4 beside a cover
 * on click, a tool page, an XML-backed settings object, and application-wide toast and
 * loading-dialog helpers. The settings object is a static field of MainWindow, so it is built
 * once; it loads the settings file and rebuilds it with defaults when the file cannot be read or
 * lacks required elements. Each settings setter updates its field, writes the value into the
 * loaded XML and saves the file at once. Navigation to device-dependent pages first checks
 * Page_ConnectDevice.connected and shows a message box when it is false. The static toast and
 * loading helpers depend on App.instance, which the App constructor sets.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CALVATO.component;
using System;
using System.ComponentModel;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Media;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml;
using System.Security.Cryptography;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using CALVATO.module;
using CALVATO.Properties;

namespace CALVATO
{
    /// <summary>
    /// 应用商店
    /// </summary>
    public partial class Page_Store : Page
    {
        /// <summary>
        /// Covers are built once, here; MainWindow caches this page, so files added to the folder
        /// later appear only after a new Page_Store is created.
        /// </summary>
        public Page_Store()
        {
            InitializeComponent();
            fillVideoList();
        }
        private void Page_Store_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void fillVideoList()
        {
            // Covers come from the icon\video folder under the application's base directory;
            // videoClickForDownload expects each cover's MP4 to sit beside it under the same name.
            string exeFilePath = AppDomain.CurrentDomain.BaseDirectory + "icon\\video\\";
            DirectoryInfo Dir = new DirectoryInfo(exeFilePath);
            // Any exception from listing the folder or building a cover ends the loop and returns
            // silently, keeping the covers already added.
            try
            {
                foreach (FileInfo f in Dir.GetFiles("*.png"))//文件夹中所有的png文件
                {
                    // createCover builds an absolute Uri from this string, so it has to be a full
                    // path.
                    createCover(exeFilePath+f.ToString());
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        /// <summary>
        /// Each cover is a 100x100 image with a 10-unit margin on every side, appended to
        /// wrapPanel, which lays them out in rows; a left click starts the save flow.
        /// </summary>
        private void createCover(string filePath)
        {
            Image img = new Image();
            img.Source = new BitmapImage(new Uri(filePath, UriKind.Absolute));
            img.Height = 100;
            img.Width = 100;
            img.Margin = new Thickness(10, 10, 10, 10);
            img.MouseLeftButtonDown += videoClickForDownload;
            img.Cursor = Cursors.Hand;
            wrapPanel.Children.Add(img);

        }
        private void videoClickForDownload(object sender, RoutedEventArgs e)
        {
            string source = System.IO.Path.ChangeExtension(((Image)sender).Source.ToString().Substring(8), ".mp4");
            string fileName = System.IO.Path.GetFileName(source); // 获取文件名

            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.FileName = fileName;
            dialog.Filter = "(*.mp4)|*.mp4";
            dialog.RestoreDirectory = true;
            // Cancelling the dialog copies nothing; the third argument of File.Copy lets the copy
            // replace an existing file at the chosen path.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File.Copy(source, dialog.FileName, true);
            }
        }
    }
    /// <summary>
    /// Page_Tool.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Tool : Page
    {
        VideoCut videoCut;
        Page_Com comPage;
        public Page_Tool()
        {
            InitializeComponent();
        }
        private void openVideoCutClick(object sender, RoutedEventArgs e)
        {
            // Every click creates and shows a new VideoCut window; the field only keeps the latest
            // one, and earlier windows are not closed here.
            videoCut = new VideoCut();
            videoCut.Show();
            videoCut.Focus();
        }

        private void openComPage(object sender, RoutedEventArgs e)
        {
            // The page is created once and reused, so its state survives between visits; setPage
            // shows it in the main window's frame without changing the menu highlight.
            if (comPage == null)
            {
                comPage = new Page_Com();
            }
            MainWindow.mainWindow.setPage(comPage);
        }
        private void openTestLightPage(object sender, RoutedEventArgs e)
        {
        }
    }
    /// <summary>
    /// Keeps each setting in a field mirrored in an XML document of the form
    /// root/SystemSettings/element. The setters only succeed in writing when that element exists in
    /// the loaded document; otherwise the failure is swallowed and only the field changes.
    /// </summary>
    public class systemSettings
    {
        private XmlDocument settingXML = new XmlDocument();
        /// <summary>
        /// CommonApplicationData is the machine-wide application data folder, so every user of the
        /// machine shares this one file.
        /// </summary>
        private string SETTING_FILE_NAME = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/settings.xml";
        /// <summary>
        /// These defaults match those in the LoadSettings fallback and in ResetSettingFile; the
        /// three places must be kept in step.
        /// </summary>
        private int _deviceType = 0;
        private int _port = 8005;
        private int _port1 = 8000;
        private int _port2 = 8002;
        private string _language = "en-us";
        private string _password = "";
        private string _password2 = "";
        /// <summary>
        /// Each set saves the whole document, so changing several settings writes the file once per
        /// property. A missing element or a failed save leaves the field changed while the file
        /// keeps its old value.
        /// </summary>
        public int port
        {
            get { return _port; }
            set
            {
                _port = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["ServerPort"].InnerText = port.ToString();
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        public int port1
        {
            get { return _port1; }
            set
            {
                _port1 = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["ServerPort1"].InnerText = port1.ToString();
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        public int port2
        {
            get { return _port2; }
            set
            {
                _port2 = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["ServerPort2"].InnerText = port2.ToString();
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        public int deviceType
        {
            get { return _deviceType; }
            set
            {
                _deviceType = value;
                try
                {
                    // The element name is deviceType with a lowercase d, the same spelling
                    // ResetSettingFile creates; XML lookups are case-sensitive.
                    settingXML.GetElementsByTagName("SystemSettings")[0]["deviceType"].InnerText=deviceType.ToString();
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        public string language
        {
            get { return _language; }
            set { 
                _language = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["Language"].InnerText = language;
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// LoadSettingFile leaves settingXML holding either the file or freshly saved defaults.
        /// LoadSettings then throws only when SystemSettings, Password or Password2 is absent,
        /// because the numeric values have their own fallback; in that case the file is rebuilt and
        /// read again.
        /// </summary>
        public systemSettings()
        {
            LoadSettingFile();

            try
            {
                LoadSettings();
            }
            catch
            {
                ResetSettingFile();
                LoadSettings();
            }
        }
        public string password
        {
            get { return _password; }
            set
            {
                _password = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["Password"].InnerText = password;
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        public string password2
        {
            get { return _password2; }
            set
            {
                _password2 = value;
                try
                {
                    settingXML.GetElementsByTagName("SystemSettings")[0]["Password2"].InnerText = password2;
                    settingXML.Save(SETTING_FILE_NAME);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Runs on the finalizer thread, whenever the object is collected or the process ends. A
        /// failed save is dropped there, since an exception would end the process.
        /// </summary>
        ~systemSettings()
        {
            try
            {
                // The in-memory document is saved even when no setter changed it.
                settingXML.Save(SETTING_FILE_NAME);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Load the current setting values.
        /// </summary>
        public void LoadSettings()
        {
            XmlNodeList xnl;

            // If SystemSettings is absent, xnl[0] is null and the first lookup below throws, which
            // sends all values to their defaults.
            xnl = settingXML.GetElementsByTagName("SystemSettings");
            try
            {
                // The five values are assigned in turn, so a single failure resets them all: with
                // ServerPort "8010" and ServerPort1 "x", _port first becomes 8010, then the parse
                // of "x" throws and the catch sets _port back to 8005. The defaults are not
                // written back to the file.
                _port = int.Parse(xnl[0]["ServerPort"].InnerText);
                _port1 = int.Parse(xnl[0]["ServerPort1"].InnerText);
                _port2 = int.Parse(xnl[0]["ServerPort2"].InnerText);
                _deviceType = int.Parse(xnl[0]["deviceType"].InnerText);
                _language = xnl[0]["Language"].InnerText;
            }
            catch
            {
                _port = 8005;
                _port1 = 8000;
                _port2 = 8002;
                _deviceType = 0;
                _language = "en-us";
            }
            // These reads sit outside the try, so a missing Password or Password2 element throws
            // to the constructor, which rebuilds the file.
            _password = xnl[0]["Password"].InnerText;
            _password2 = xnl[0]["Password2"].InnerText;
        }
        /// <summary>
        /// A missing or malformed file makes Load throw; the file is then overwritten with
        /// defaults, discarding whatever it held.
        /// </summary>
        public void LoadSettingFile()
        {
            try
            {
                settingXML.Load(SETTING_FILE_NAME);
            }
            catch
            {
                ResetSettingFile();
            }
        }
        /// <summary>
        /// Replaces settingXML with a new document holding the seven default elements under
        /// root/SystemSettings and saves it over the file. The element names here must match those
        /// the setters and LoadSettings look up.
        /// </summary>
        public void ResetSettingFile()
        {
            settingXML = new XmlDocument();
            XmlNode root = settingXML.CreateElement("root");
            settingXML.AppendChild(root);
            XmlNode xn = settingXML.CreateElement("SystemSettings");
            root.AppendChild(xn);
            XmlNode r;

            r = settingXML.CreateElement("ServerPort");
            r.InnerText = "8005";
            xn.AppendChild(r);
            r = settingXML.CreateElement("ServerPort1");
            r.InnerText = "8000";
            xn.AppendChild(r);
            r = settingXML.CreateElement("ServerPort2");
            r.InnerText = "8002";
            xn.AppendChild(r);

            r = settingXML.CreateElement("deviceType");
            r.InnerText = "0";
            xn.AppendChild(r);
            r = settingXML.CreateElement("Language");
            r.InnerText = "en-us";
            xn.AppendChild(r);
            r = settingXML.CreateElement("Password");
            r.InnerText = "";
            xn.AppendChild(r);
            r = settingXML.CreateElement("Password2");
            r.InnerText = "";
            xn.AppendChild(r);

            settingXML.Save(SETTING_FILE_NAME);
        }
    }

    /// <summary>
    /// 启用应用，并提供共有信息、方法
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Every static Show helper dereferences this, so they can be used only after the App
        /// object has been constructed.
        /// </summary>
        public static App instance;
        private static int fontSize = 16;
        /// <summary>
        /// Toasts appear at the bottom centre of the main window, each lasts five seconds and at
        /// most one is on screen at a time.
        /// </summary>
        private static ToastNotifications.Notifier notifier = new ToastNotifications.Notifier(cfg =>
        {//底部居中提示框
            cfg.PositionProvider = new ToastNotifications.Position.WindowPositionProvider(
                parentWindow: Current.MainWindow,
                corner: ToastNotifications.Position.Corner.BottomCenter,
            offsetX: 0,
            offsetY: 0);

            cfg.LifetimeSupervisor = new ToastNotifications.Lifetime.TimeAndCountBasedLifetimeSupervisor(
                notificationLifetime: TimeSpan.FromSeconds(5),
                maximumNotificationCount: ToastNotifications.Lifetime.MaximumNotificationCount.FromCount(1));
            cfg.Dispatcher = Current.Dispatcher;
        });

        App()
        {
            instance = this;
        }

        public static void ShowSuccess(string message)
        {
            // BeginInvoke queues the toast on the App's dispatcher and returns at once, so the
            // call may come from any thread and the toast appears later.
            instance.Dispatcher.BeginInvoke(new Action(() => notifier.ShowSuccess(message, new MessageOptions { ShowCloseButton = false, FontSize = fontSize }))); //异步线程访问原线程UI上下文
        }
        public static void ShowError(string message)
        {
            instance.Dispatcher.BeginInvoke(new Action(() => notifier.ShowError(message, new MessageOptions { ShowCloseButton = false, FontSize = fontSize })));
        }
        public static void ShowWarning(string message)
        {
            instance.Dispatcher.BeginInvoke(new Action(() => notifier.ShowWarning(message, new MessageOptions { ShowCloseButton = false, FontSize = fontSize })));
        }
        public static void ShowInformation(string message)
        {
            instance.Dispatcher.BeginInvoke(new Action(() => notifier.ShowInformation(message, new MessageOptions { ShowCloseButton = false, FontSize = fontSize })));
        }
        /// <summary>
        /// Created on first use and reused by every ShowLoading and DismissLoading call.
        /// </summary>
        private static WaitingDlg loadingDlg;
        /// <summary>
        /// 显示加载中界面
        /// </summary>
        /// <param name="loadingText">提示词，默认为“加载中”</param>
        public static void ShowLoading(string loadingText="")
        {
            if (loadingDlg == null)
            {
                InitLoading();
            }
            // A null or empty prompt is replaced by the default text.
            if (string.IsNullOrEmpty(loadingText))
            {
                loadingText = "加载中...";
            }
            loadingDlg.SetPromptText(loadingText);
            // ShowDialog does not return until the dialog closes, so the caller of ShowLoading
            // waits here; DismissLoading has to be reached from elsewhere, such as another thread
            // or a dispatcher callback.
            loadingDlg.ShowDialog();
        }
        public static void DismissLoading()
        {
            if (loadingDlg == null)
            {
                // Creating the dialog here gives TaskEnd a target even if ShowLoading was never
                // called.
                InitLoading();
            }
            loadingDlg.TaskEnd(null);
        }
        /// <summary>
        /// 初始化loading页
        /// </summary>
        private static void InitLoading()
        {
            loadingDlg = new WaitingDlg(new LongTimeTask());
            // The dialog is reused, so it keeps the main window that existed when it was first
            // created as its owner.
            loadingDlg.Owner = App.Current.MainWindow;
            loadingDlg.ShowInTaskbar = false;
        }
    }
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaced by a new instance each time InitializeValue runs.
        /// </summary>
        public static Application_Value application_Value;//软件自身属性
        public static MainWindow mainWindow;
        public CALVATO.component.Update update;
        Page_ConnectDevice page_ConnectDevice; //主页面
        Page_Tool page_Tool;//工具页
        Page_Live page_Live;//直播页
        Page_Store page_Store;//应用商店
        private string title;
        private const string version = "3.0.7";
        /// <summary>
        /// Passed with version to Update.checkVersion when the window loads.
        /// </summary>
        private const int versionSerialNumber = 34;
        #region public

        #endregion

        #region private
        /// <summary>
        /// Built when MainWindow's static fields are initialized, before the first MainWindow
        /// constructor body runs.
        /// </summary>
        public static systemSettings settings = new systemSettings();
        private Rect rcnormal;
        private bool isMax = false;
        #endregion



        public MainWindow()
        {
            // Named controls such as win_Frame and programName exist only after this call, and
            // InitializeValue and the title assignment below use them.
            InitializeComponent();
            mainWindow = this;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeValue();
            title = "SyleTia.Lab " + version;
            // title is built with this prefix, so the check holds and isSyletiaLab is set to true,
            // which shows unionNav and enables the version check on load.
            if (title.Contains("SyleTia.Lab"))
            {
                application_Value.isSyletiaLab = true;
            }
            programName.Text = title;
        }

        public void InitializeValue()
        {
            application_Value = new Application_Value();
            // Both arrays start with eight null entries.
            application_Value.openTime = new string[8];
            application_Value.closeTime = new string[8];
            // Shows the connect page as the start page; the handler highlights btn_ConnectDevice
            // itself, so the null sender does no harm.
            btn_ConnectDevice_Click(null,null);
        }

        private void win_Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the size on load, replacing whatever size the window was created with.
            this.Width = 1070;
            this.Height = 700;
            if (application_Value.isSyletiaLab)
            {
                unionNav.Visibility = Visibility.Visible;
            }
            else
            {
                unionNav.Visibility = Visibility.Collapsed;
            }
            checkVersion(null, null);
        }
        private void checkVersion(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!application_Value.isSyletiaLab)
            {
                return;
            }
            // A new Update window is created on each call; it is shown owned by this window when
            // checkVersion returns true and closed otherwise.
            update = new CALVATO.component.Update();
            if(update.checkVersion(versionSerialNumber,version))
            {
                update.Owner = this;
                update.Show();
            }
            else
            {
                update.Close();
            }
        }
        #region
        public void setPage(Page page)
        {
            win_Frame.Content = page;
        }
        /// <summary>
        /// Connect, live, store and tool pages are created lazily and cached in fields, so each
        /// keeps its state between visits.
        /// </summary>
        private void btn_ConnectDevice_Click(object sender, RoutedEventArgs e)
        {
            if (page_ConnectDevice == null)
            {
                page_ConnectDevice = new Page_ConnectDevice();
            }
            win_Frame.Content = page_ConnectDevice;
            pic_btnSelected(btn_ConnectDevice);
        }
        public void btn_ShowList_Click(object sender, RoutedEventArgs e)
        {
            if (!socketConnected())
            {
                return;
            }
            
            // The highlight is set before PageFactory changes the page, using the named button
            // rather than sender.
            pic_btnSelected(btn_ShowList);
            PageFactory.getInstance().toPlay(true);
        }

        private void btn_toConfig_Click(object sender, RoutedEventArgs e)
        {
            if (!socketConnected())
            {
                return;
            }
            pic_btnSelected(btnScreenLight);
            PageFactory.getInstance().toConfig(true);
        }
        private void btn_toSyncVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!socketConnected())
            {
                return;
            }
            pic_btnSelected(btnMusicAsyn);
            PageFactory.getInstance().toSyncVideo();
        }
        private void btn_Live_Click(object sender, RoutedEventArgs e)
        {
            if (!socketConnected())
            {
                return;
            }
            if (page_Live == null)
            {
                page_Live = new Page_Live();
            }
            win_Frame.Content = page_Live;
            pic_btnSelected(sender);
        }
        /// <summary>
        /// Reads the static Page_ConnectDevice.connected flag; when false it shows the localized
        /// dl_conn_fail_tip text, and FindResource throws if that key is missing.
        /// </summary>
        private bool socketConnected()
        {
            if(!Page_ConnectDevice.connected)
            {
                CALVATO.lib.MessageBoxX.Message(this.FindResource("dl_conn_fail_tip").ToString());
                return false;
            }
            return true;
        }

        private void btn_store_Click(object sender, RoutedEventArgs e)
        {
            if (page_Store == null)
            {
                page_Store = new Page_Store();
            }
            win_Frame.Content = page_Store;
            pic_btnSelected(sender);
        }

        private void btn_tool_Click(object sender, RoutedEventArgs e)
        {
            pic_btnSelected(sender);
            if (page_Tool == null)
            {
                page_Tool = new Page_Tool();
            }
            win_Frame.Content = page_Tool;

        }
        public void btn_union_Click(object sender, RoutedEventArgs e)
        {
            pic_btnSelected(sender);
            PageFactory.getInstance().toUnion();
        }

        /// <summary>
        /// Resets all eight side-menu buttons to the side colour and then marks sender as selected;
        /// a null sender changes nothing. sender must be a Button or the cast throws, and a new
        /// menu button must be added to the reset list or its highlight will stay on.
        /// </summary>
        private void pic_btnSelected(object sender)
        {
            if (sender == null) return;

            SolidColorBrush color_bg_side = (SolidColorBrush)this.FindResource("color_bg_side");
            SolidColorBrush color_menu_child_select = (SolidColorBrush)this.FindResource("color_menu_child_select");
            btn_ConnectDevice.Background = color_bg_side;
            btn_ShowList.Background = color_bg_side;
            btn_Tool.Background = color_bg_side;
            btnScreenLight.Background = color_bg_side;
            btn_Live.Background = color_bg_side;
            btn_store.Background = color_bg_side;
            btn_union.Background = color_bg_side;
            btnMusicAsyn.Background = color_bg_side;
            ((Button)sender).Background = color_menu_child_select;
        }

        #endregion

        #region 标题栏按钮事件
        /// <summary>
        /// Maximises by hand instead of setting WindowState.Maximized: the normal bounds are kept
        /// in rcnormal and the window is moved to 0,0 and sized to the work area. For example, a
        /// 1070x700 window at (100,50) is stored, grown to the work area, and restored to
        /// (100,50,1070,700) on the next call.
        /// </summary>
        private void btn_MaxSize_Click(object sender, RoutedEventArgs e)
        {
            if (isMax)
            {
                isMax = !isMax;
                this.WindowState = WindowState.Normal;
                this.Left = rcnormal.Left;
                this.Top = rcnormal.Top;
                this.Width = rcnormal.Width;
                this.Height = rcnormal.Height;
            }
            else
            {
                isMax = !isMax;
                rcnormal = new Rect(
                    this.Left,
                    this.Top,
                    this.Width,
                    this.Height);

                this.Left = 0;
                this.Top = 0;
                // WorkArea is the primary screen's area excluding the taskbar.
                Rect rc = SystemParameters.WorkArea;
                this.Width = rc.Width;
                this.Height = rc.Height;
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_MinSize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// When the window grows past the work area, for example when the system maximises it, it
        /// is forced back to Normal and isMax is cleared so btn_MaxSize_Click takes its maximise
        /// branch, storing the oversized bounds in rcnormal and fitting the window to the work
        /// area.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualHeight > SystemParameters.WorkArea.Height || this.ActualWidth > SystemParameters.WorkArea.Width)
            {
                WindowState = WindowState.Normal;
                isMax = false;
                btn_MaxSize_Click(null, null);
            }
        }

        private void win_Main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops live streaming only if the live page was ever opened.
            if (page_Live != null)
            {
                page_Live.stopLive(null, null);
            }
        }
        private void TitlePanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // isMax is set from the actual width rather than trusted, so a double-click restores a
            // window that fills the work-area width and maximises any other.
            if (e.ClickCount == 2)
            {
                if (this.ActualWidth == SystemParameters.WorkArea.Width)
                {
                    isMax = true;
                    btn_MaxSize_Click(null, null);
                }
                else
                {
                    isMax = false;
                    btn_MaxSize_Click(null, null);
                }
            }

        }
        private void TitlePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {//拖动
            // DragMove throws when the left mouse button is not pressed, so that exception is
            // ignored.
            try
            {
                mainWindow.DragMove();
            }
            catch
            {
            }
        }
        private void single_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the panel: Height NaN lets it size to its content when expanding with the
            // angle at 90, and Height 0 collapses it with the angle back at 0.
            if (singleAngle.Angle != 0)
            {
                singleAngle.Angle = 0;
                singlePanel.Height = 0;
            }
            else
            {
                singleAngle.Angle = 90;
                singlePanel.Height = double.NaN;
            }
        }
        #endregion
    }
}
