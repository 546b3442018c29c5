/*
 * Finds the project's src folder by walking up from the test binary. It gathers every key the C#
 * code passes to FindResource, or as the first string to complete_Transcode, plus every
 * DynamicResource key in the XAML views. It then checks that each key is defined in App.xaml or in
 * every language pack named by a Tag in Page_ConnectDevice.xaml.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// Every key the code looks up stands in App.xaml or in each language pack the language box
    /// offers. Reads the sources, since WPF does not load here.
    /// </summary>
    public class ResourceTests
    {
        private static string src()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders until one holds src/Client.csproj.
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Client.csproj")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        [Fact]
        public void EveryKeyTheCodeLooksUpIsDefined()
        {
            // Files under an obj folder are skipped, because the build writes generated .cs files
            // there.
            string code = string.Concat(Directory.GetFiles(src(), "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .Select(File.ReadAllText));
            // Group 1 holds the key of FindResource("key"); group 2 holds the first string after
            // complete_Transcode( or complete_Transcode.Invoke(. Distinct drops repeats, so each
            // key is checked once per pack.
            string[] keys = Regex.Matches(code, @"FindResource\(""([^""]+)""\)|(?:complete_Transcode|complete_Transcode\.Invoke)\(""([^""]+)""")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Distinct().ToArray();
            string views = string.Concat(Directory.GetFiles(src(), "*.xaml", SearchOption.AllDirectories).Select(File.ReadAllText));
            keys = keys.Concat(Regex.Matches(views, @"\{DynamicResource ([^}]+)\}").Cast<Match>().Select(m => m.Groups[1].Value)).Distinct().ToArray();
            // These asserts make the test fail if the patterns stop finding keys, instead of
            // passing over an empty list.
            Assert.Contains("dl_conn_fail_tip", keys);
            Assert.Contains("onekey_reset", keys);
            Assert.Contains("dl_pad_failed", keys);

            string app = File.ReadAllText(Path.Combine(src(), "App.xaml"));
            string[] tags = Regex.Matches(File.ReadAllText(Path.Combine(src(), "Page_ConnectDevice.xaml")), @"Tag=""([^""]+)""")
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // Exactly 11 Tag values are expected, one per language offered. Each one names a file
            // lang/<tag>.xaml.
            Assert.Equal(11, tags.Length);
            foreach (string tag in tags)
            {
                string lang = File.ReadAllText(Path.Combine(src(), "lang", tag + ".xaml"));
                foreach (string key in keys)
                    Assert.True(lang.Contains("x:Key=\"" + key + "\"") || app.Contains("x:Key=\"" + key + "\""), tag + " lacks " + key);
            }
            // App.xaml itself must define these two keys, whatever the packs hold.
            Assert.Contains("x:Key=\"color_bg_side\"", app);
            Assert.Contains("x:Key=\"btn_setting.png.BitmapImage\"", app);
        }
    }
}
