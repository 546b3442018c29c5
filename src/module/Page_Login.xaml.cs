/*
 * Signs a user in against one of three REST servers and remembers the session across runs in a
 * small text file. The constructor restores the saved username, password, server choice and token
 * through read, so Page_Loaded can check a stored token against the server before any form is
 * shown. Both the button path and the stored-token path end in checkToken, which alone sets the
 * static isLogined flag, records the token and rewrites the file. write and read agree on a fixed
 * line order, and the secret lines pass through Windows data protection for the current user.
 */
using Newtonsoft.Json;
using CALVATO.lib;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Collections.Generic;

namespace CALVATO.module
{
    /// <summary>
    /// Page_Login.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Login : Page
    {
        /// <summary>
        /// Holds four lines in order: username, protected password, server index, protected token;
        /// read and write must keep this order in step.
        /// </summary>
        String stFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\icon\\help.db";
        private User user;

        /// <summary>
        /// Static, so every instance of the page shares it; only checkToken sets it, on success,
        /// and logout clears it.
        /// </summary>
        public static bool isLogined = false;

        public Page_Login()
        {
            InitializeComponent();

            // 除了 EvroBex 环境，其余隐藏服务器下拉框
            if (!MainWindow.application_Value.isEvroBex) {
                serverSelPanel.Visibility = Visibility.Collapsed;
            }

            //如果文件不存在 创建文件
            if (!File.Exists(stFilePath))
            {
                // The folder is created first because File.Create fails when it is missing; Close
                // releases the handle so later opens by write and read are not blocked.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\icon");
                File.Create(stFilePath).Close();
            }
            // The form stays hidden until Page_Loaded has decided whether a saved token lets the
            // user skip it.
            loginBox.Visibility = Visibility.Collapsed;
            user = new User();
            // Runs after InitializeComponent because it sets serviceSel.SelectedIndex, so the
            // restored server also applies to the token check in Page_Loaded.
            read();
        }

        /// <summary>
        /// Decides between going straight to the union page and showing the form, checking first
        /// the already set flag and then a saved token verified by a live request.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 检查是否已经登录
            if (isLogined)
            {
                PageFactory.getInstance().toUnion();
                return;
            }

            // 检查是否有token
            if (!String.IsNullOrEmpty(user.token) && checkToken(user.token))
            {
                // Reached only when checkToken succeeded, which has already set isLogined and
                // saved the token; a failed check shows the failure message and falls through to
                // the form below.
                PageFactory.getInstance().toUnion();
                return;
            }

            // 显示登录表单
            userNameTextBox.Text = user.username;
            // This is the decrypted value restored by read, so a returning user can sign in again
            // without retyping.
            passwordTextBox.Password = user.password;
            loginBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Posts the credentials as a JSON body to the token endpoint of the selected server, then
        /// validates the returned access token with checkToken before leaving the page; empty
        /// fields return without any message.
        /// </summary>
        private void btn_login_click(object sender, RoutedEventArgs e)
        {
            String username = userNameTextBox.Text;
            String password = passwordTextBox.Password;

            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(password))
            {
                return;
            }

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(getServer() + "/aquarius/rest/v1/token");
                httpWebRequest.Method = "post";
                httpWebRequest.ContentType = "application/json; charset=UTF-8";
                httpWebRequest.Accept = "application/json";
                var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream());
                streamWriter.Write(JsonConvert.SerializeObject(new { username = username, password = password }));
                streamWriter.Flush();
                streamWriter.Close();
                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                var streamReader = new StreamReader(response.GetResponseStream());

                String strResponse = streamReader.ReadToEnd();
                response.Close();
                RootObject root = JsonConvert.DeserializeObject<RootObject>(strResponse);

                // A body code other than 200, or a body that deserializes to null, is treated as
                // bad credentials; an HTTP error status throws from GetResponse instead and
                // reaches the catch, which shows the same message.
                if (root != null && root.code == 200)
                {
                    // The credentials are kept only in memory here; they reach the file only if
                    // checkToken succeeds and calls write.
                    user.username = username;
                    user.password = password;

                    if (checkToken(root.data.token.access_token))
                    {
                        PageFactory.getInstance().toUnion();
                    }
                }
                else
                {
                    MessageBoxX.Message(this.FindResource("dl_login_error").ToString(), null);
                }

            }
            catch
            {
                MessageBoxX.Message(this.FindResource("dl_login_error").ToString(), null);
            }
        }




        /// <summary>
        /// Sends a GET with a bearer header to the user endpoint; a body code of 200 counts as
        /// valid, while any other code or any exception shows the failure message and returns
        /// false.
        /// </summary>
        private bool checkToken(String token)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(getServer() + "/manage-platform/rest/v2/user");
                httpWebRequest.Method = "get";
                httpWebRequest.Headers.Add("authorization", "Bearer " + token);

                var response = (HttpWebResponse)httpWebRequest.GetResponse();
                var streamReader = new StreamReader(response.GetResponseStream());
                String strResponse = streamReader.ReadToEnd();
                response.Close();

                RootObject root = JsonConvert.DeserializeObject<RootObject>(strResponse);

                if (root != null && root.code == 200)
                {
                    isLogined = true;
                    user.token = token;
                    // write stores the current server index together with the token, so the next
                    // start checks the token against the same server.
                    write();
                    return true;
                }
                else
                {
                    MessageBoxX.Message(this.FindResource("dl_login_failed").ToString(), null);
                }

            }
            catch
            {
                MessageBoxX.Message(this.FindResource("dl_login_failed").ToString(), null);
            }
            return false;
        }


        /// <summary>
        /// Indexes 0 and 1 pick the first two hosts; any other index, including -1 when nothing is
        /// selected, falls back to the third.
        /// </summary>
        private String getServer(){
            if(serviceSel.SelectedIndex == 0){
                return "https://api.cloud-service.example";
            }else if (serviceSel.SelectedIndex == 1){
                return "https://api-sg.cloud-service.example";
            }
            return "https://cloud-eu.cloud-service.example";
        }

        /// <summary>
        /// Turns base64url into standard base64 and restores padding, e.g. "ab-_" becomes "ab+/"
        /// with no padding, a 6-character input gets "==", and a length with remainder 1 throws
        /// because no valid base64 has that length.
        /// </summary>
        private static byte[] Base64UrlDecode(string input)
        {
            string s = input;
            s = s.Replace('-', '+'); // 62nd char of encoding
            s = s.Replace('_', '/'); // 63rd char of encoding
            switch (s.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 2: s += "=="; break; // Two pad chars
                case 3: s += "="; break; // One pad char
                default:
                    throw new System.Exception(
             "Illegal base64url string!");
            }
            return Convert.FromBase64String(s); // Standard base64 decoder
        }


        


        /// <summary>
        /// Empties the file, or creates it, and then appends the four lines; an empty password or
        /// token becomes an empty line, since protectValue returns "" for it.
        /// </summary>
        public void write()
        {
            //先判断状态说明书文件是否存在,不存在创建
            if (!File.Exists(stFilePath))
            {
                File.Create(stFilePath).Close();
            }
            else
            {
                FileStream fileStream = File.Open(stFilePath, FileMode.OpenOrCreate, FileAccess.Write);
                fileStream.Seek(0, SeekOrigin.Begin);
                fileStream.SetLength(0);
                fileStream.Close();
            }
            // Append mode writes after the truncation above, so the file holds only the new lines;
            // UTF8Encoding(false) leaves out the byte order mark.
            StreamWriter sw = new StreamWriter(stFilePath, true, new UTF8Encoding(false));
            sw.Write(user.username);
            sw.WriteLine();
            sw.Write(protectValue(user.password)); 
            sw.WriteLine();
            sw.Write(serviceSel.SelectedIndex);
            sw.WriteLine();
            sw.Write(protectValue(user.token));
            sw.WriteLine();
            sw.Flush();
            //关闭文件
            sw.Close();
        }


        /// <summary>
        /// Maps lines to fields by position; a missing or short file leaves the remaining fields at
        /// the empty defaults from User.
        /// </summary>
        private void read()
        {
            if (!File.Exists(stFilePath))
            {
                return;
            }

            //判断状态说明书文件是否在，存在再进行读取
            if (File.Exists(stFilePath))
            {
                StreamReader sr = new StreamReader(stFilePath, Encoding.UTF8);
                try
                {
                    string line;
                    int count = 0;
                    // count ends the loop after five lines, and the fifth line goes to the default
                    // case, so only the first four are used.
                    while ((line = sr.ReadLine()) != null && count < 5)
                    {
                        switch (count){
                            case 0:
                                user.username = line;
                                break;
                            case 1:
                                user.password = unprotectValue(line);
                                break;
                            case 2:
                                // A non-numeric line throws here; the catch then keeps whatever
                                // fields were already read and closes the reader.
                                serviceSel.SelectedIndex = Convert.ToInt16(line);
                                break;
                            case 3:
                                user.token = unprotectValue(line);
                                break;
                            default:
                                break;
                        }
						count++;
					}
                    sr.Close();
                }
                catch
                {
                    // Any exception from a malformed line ends reading here, keeping the fields
                    // already read.
                    sr.Close();
                }
            }

        }
        /// <summary>
        /// Clears only the token and the flag; username, password and server index stay in the file
        /// so the form can be prefilled next time.
        /// </summary>
        public void logout(){
            isLogined = false;
            user.token = "";
            write();
        }

        /// <summary>
        /// Encrypts with Windows data protection scoped to the current user and encodes the result
        /// as base64 so it fits on one line.
        /// </summary>
        private static String protectValue(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return "";
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Returns the stored text unchanged when it is not base64 or cannot be decrypted, so a
        /// plain value in the file is read back as is.
        /// </summary>
        private static String unprotectValue(String stored)
        {
            if (String.IsNullOrEmpty(stored))
            {
                return "";
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }
    }

    /// <summary>
    /// Holds the fields that read and write persist; they start as empty strings, not null.
    /// </summary>
    class User
    {
        public String username = "";
        public String password = "";
        public String token = "";
    }

    class RealmObject
    {


        public List<String> roles { get; set; }
    }
}
