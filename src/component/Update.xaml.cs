using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using Newtonsoft.Json.Linq;
using CALVATO.Properties;

namespace CALVATO.component
{
    /// <summary>
    /// Update.xaml 的交互逻辑
    /// </summary>
    public partial class Update : Window
    {
        private string url;

        public Update()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads {"serialNumber": n, "version": "x.y.z", "url": "..."} from the UpdateUrl setting.
        /// True only when its serialNumber is higher than this build's; an empty setting, a failed
        /// download or a bad document gives false.
        /// </summary>
        public bool checkVersion(int serialNumber, string version)
        {
            if (string.IsNullOrEmpty(Settings.Default.UpdateUrl))
            {
                return false;
            }
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(Settings.Default.UpdateUrl);
                httpWebRequest.Timeout = 5000;
                JObject info;
                using (var streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    info = JObject.Parse(streamReader.ReadToEnd());
                }
                if ((int)info["serialNumber"] <= serialNumber)
                {
                    return false;
                }
                url = (string)info["url"];
                currentVersion.Text = version;
                newVersion.Text = (string)info["version"];
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(url);
            }
            catch
            {
            }
            Close();
        }
    }
}
