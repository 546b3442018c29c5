using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CALVATO.lib
{
    /// <summary>
    /// The Wi-Fi networks this PC can see, read from netsh.
    /// </summary>
    class Wifi
    {
        /// <summary>
        /// SSIDs in the order netsh lists them, without empty names or repeats; empty on any
        /// failure.
        /// </summary>
        public List<string> EnumerateAvailableNetwork()
        {
            List<string> ssids = new List<string>();
            try
            {
                string output = netsh(@"wlan show networks");
                //SSID 1 : CALVATO-D512X512
                foreach (Match m in Regex.Matches(output, @"^\s*SSID \d+\s*:(.*)$", RegexOptions.Multiline))
                {
                    string ssid = m.Groups[1].Value.Trim();
                    if (ssid.Length > 0 && !ssids.Contains(ssid))
                    {
                        ssids.Add(ssid);
                    }
                }
            }
            catch
            {
            }
            return ssids;
        }

        /// <summary>
        /// Runs netsh with the arguments and returns what it printed; throws when it cannot run.
        /// </summary>
        public static string netsh(string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = "netsh.exe";
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            return output;
        }
    }
}
