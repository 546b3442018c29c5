/*
 * Builds per-device connection settings from a Wi-Fi network name. getDeviceInfo starts from the
 * constructor defaults and lowercases the text after the first underscore to use as a model code.
 * A chain of string tests on that code then calls reset, which overwrites the address, resolution,
 * bit rate, diameter and light count. The resolution is kept as a "WxH" string, and the diameter
 * as a separate integer.
 */
using System;
using System.Linq;

namespace CALVATO.lib
{
    public class DeviceInfo
    {
        public String ip;
        public String wifi = "";
        public String resolution;
        public String bitRate;
        /// <summary>
        /// These defaults hold until reset runs; every reset call in getDeviceInfo passes 1024 for
        /// lightNumber.
        /// </summary>
        public int diameter = 720, lightNumber = 1024;
        public bool isSupportTcpSearch;

        /// <summary>
        /// The bit rate starts as "1.0M", which differs from the "1M" style that reset writes.
        /// </summary>
        public DeviceInfo(String ip, String resolution)
        {
            this.ip = ip;
            this.resolution = resolution;
            this.bitRate = "1.0M";
        }
        public DeviceInfo(string ip, string resolution, string wifi)
            : this(ip, resolution)
        {
            this.wifi = wifi;
        }

        /// <summary>
        /// A name without an underscore keeps the constructor values: resolution "512" rather than
        /// "512x512", bit rate "1.0M" and diameter 720. Example: "1M_65S" gives type "65s", so the
        /// second branch sets 720x720 and diameter 720.
        /// </summary>
        public static DeviceInfo getDeviceInfo(string wifiName)
        {
            DeviceInfo info = new DeviceInfo("192.168.2.1", "512", wifiName);
            String[] suffix = wifiName.Split('_');

            if (suffix != null && suffix.Length >= 2)
            {
                // Only the second segment counts, so in "a_b_c" the later segments are ignored.
                string type = suffix[1].ToLower();

                if (type.Equals("65z") || type.Equals("50z") || type.Equals("50s") || type.Equals("30s"))
                {//蟑螂相关机型
                    info.reset("192.168.2.1", "512x512", "1M", 512, 1024);
                }
                else if (type.Equals("65s") || type.Equals("65h") || type.Equals("65x"))
                {
                    info.reset("192.168.2.1", "720x720", "1M", 720, 1024);
                }
                else if (type.Equals("100z") || type.Contains("1m768"))
                {//rn211r 相关机型
                    info.reset("192.168.0.1", "768x768", "1M", 768, 1024);
                }
                else if (type.Equals("100s") || type.Contains("1m1024"))
                {//rn211r 相关机型
                    info.reset("192.168.0.1", "1024x1024", "1M", 1024, 1024);
                }
                else if (type.Equals("100h"))
                {//rn201q 相关机型
                    info.reset("192.168.43.1", "1024x1024", "1M", 1024, 1024);
                }
                else if (type.Equals("58h") || type.Equals("65q") || type.Equals("60h") || type.Equals("50x"))
                {//48p / 65Q 相关机型
                    info.reset("192.168.43.1", "720x720", "1M", 720, 1024);
                }
                else if (type.Equals("78h") || type.Equals("80h"))
                {//rb201项目相关机型
                    info.reset("192.168.43.1", "960x960", "1M", 960, 1024);
                }
                else if (type.Equals("2049"))
                {
                    info.reset("192.168.43.1", "800x800", "2M", 800, 1024);
                }
                else if (type.Equals("360"))
                {
                    // Here the resolution is not square, and the diameter takes the smaller side,
                    // 512.
                    info.reset("192.168.43.1", "1300x512", "2M", 512, 1024);
                }
                else if (type.Equals("130") || type.Equals("20493m") || type.Equals("160")|| type.Equals("190"))
                {
                    info.reset("192.168.43.1", "1024x1024", "5M", 1024, 1024);
                }
                else
                {
                    // Unknown codes fall back to the same values as the first branch.
                    info.reset("192.168.2.1", "512x512", "1M", 512, 1024);
                }
            }
            return info;
        }

        /// <summary>
        /// Sets all five values together; wifi and isSupportTcpSearch are left unchanged.
        /// </summary>
        public void reset(String ip, String resolution, String bitRate, int diameter, int lightNumber)
        {
            this.ip = ip;
            this.resolution = resolution;
            this.bitRate = bitRate;
            this.diameter = diameter;
            this.lightNumber = lightNumber;
        }
    }
}
