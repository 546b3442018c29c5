/*
 * Sends a software update file over a socket to the device taken from the connect page and reports
 * progress and outcome on this page. The click handler starts one transfer through a SocketWorker
 * whose two events feed socketWorkerProgress and socketWorkerCallBack. Those handlers marshal
 * every UI change through the Dispatcher, and the add button stays disabled from the start of a
 * transfer until the completion callback enables it again.
 */
using CALVATO.lib;
using CALVATO.lib.worker;
using CALVATO.mode;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Monitor_Upload.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Monitor_Upload : Page
    {
        public Page_Monitor_Upload()
        {
            InitializeComponent();
        }

        private void btn_ListAdd_Click(object sender, RoutedEventArgs e)
        {
            // The target wifi and ip come from the static Page_ConnectDevice.deviceInfo.
            SsdpDevice device = new SsdpDevice(Page_ConnectDevice.deviceInfo.wifi, Page_ConnectDevice.deviceInfo.ip);

            UploadManage uploadManage = new UploadManage();
            string[] tempFiles = uploadManage.chooseManyFile();

            // A null result from the chooser ends the click with no message.
            if (tempFiles == null)
            {
                return;
            }

            // Only the first file that passes isUpdateFile is sent, and the method then returns;
            // each rejected file before it shows the upgrade tip, so a selection with no valid
            // file shows one tip per file.
            foreach (string file in tempFiles)
            {
                if (FileCheckUtil.isUpdateFile(Path.GetFileName(file)))
                {
                    SocketWorker socketWorker = newProgressSocketWorker();
                    UploadObject uploadObject = new UploadObject(new string[] { file }, Commands.sendSoftware);
                    socketWorker.sendFile(uploadObject, device);
                    btn_ListAdd.IsEnabled = false;
                    return;
                }
                else
                {
                    MessageBoxX.Message(this.FindResource("dl_support_upgrade_tip").ToString(), null);
                }
            }
        }
        /// <summary>
        /// Each transfer gets a fresh worker with both handlers attached before sendFile is called.
        /// </summary>
        private SocketWorker newProgressSocketWorker()
        {
            SocketWorker socketWorker = new SocketWorker();
            socketWorker.socket_Complete += socketWorkerCallBack;
            socketWorker.progress_Change += socketWorkerProgress;
            return socketWorker;
        }
        
        private void socketWorkerProgress(BackObj backObj)
        {
            // Values outside 0 to 100 are ignored; video progress fills the upper 80 percent of
            // the bar, e.g. 50 becomes 50 * 80 / 100 + 20 = 60, while playlist and software
            // progress is shown unchanged.
            if (backObj.progress >= 0 && backObj.progress <= 100)
            {
                if (backObj.command == Commands.sendVideo)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => { uploadProgress.Value = backObj.progress * 80 / 100 + 20; }));
                }
                else if (backObj.command == Commands.sendPlayList || backObj.command == Commands.sendSoftware)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => { uploadProgress.Value = backObj.progress; }));
                }
            }
        }
        private void socketWorkerCallBack(BackObj backObj)
        {
            if (backObj.result)
            {
                if (backObj.command == Commands.sendSoftware)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        uploadProgress.Value = 0;
                        progressLabel.Content = (String)this.FindResource("dl_update_success");
                        MessageBoxX.Message((String)this.FindResource("dl_update_success"), null);
                    }));
                }
            }
            else
            {
                // Like the success branch, this goes through the Dispatcher, since the callback runs
                // on the worker's thread.
                this.Dispatcher.BeginInvoke(new Action(() => { MessageBoxX.Message(this.FindResource("dl_conn_fail_tip").ToString(), null); }));
            }
            // Runs after either branch, so the button is enabled again whether the transfer
            // succeeded or failed.
            this.Dispatcher.BeginInvoke(new Action(() => { btn_ListAdd.IsEnabled = true; }));
        }
    }
}
