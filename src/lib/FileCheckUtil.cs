/*
 * Classifies file names by extension and checks a string for characters listed as special. Each
 * check is a fixed string comparison with no file access.
 */
using System;
using System.Linq;

namespace CALVATO.lib
{
    class FileCheckUtil
    {
        /// <summary>
        /// The suffix is the text after the last dot and is compared in lowercase, so "Clip.MP4"
        /// passes. A name with no dot is compared whole, so "mp4" alone passes too.
        /// </summary>
        public static bool isSupportFile(string nameOrigin)
        {
            if (string.IsNullOrEmpty(nameOrigin))
            {
                return false;
            }
            string[] strs = nameOrigin.Split('.');
            string suffix = strs[strs.Length - 1].ToLower();
            if (suffix == "rmvb" || suffix == "mkv" || suffix == "wmv" || suffix == "mp4" || suffix == "avi" ||
                suffix == "mov" || suffix == "gif" || suffix == "jpg" || suffix == "jpeg" || suffix == "bmp" ||
                suffix == "png" || suffix == "flv" || suffix == "webm")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// These exact names count as update files even without an extension; "XT_calvato" matches
        /// anywhere in the name.
        /// </summary>
        public static bool isUpdateFile(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (name == "mplayer_rtsp" || name == "XT_monitor" || name == "boot_script" || name == "mplayer_0517" || name.Contains("XT_calvato"))
            {
                return true;
            }
            // The extension test is case-insensitive, so "fw.BIN" counts, while the exact names
            // above are matched case-sensitively.
            string[] strs = name.Split('.');
            string suffix = strs[strs.Length - 1].ToLower();
            if (suffix == "apk" || suffix == "bin" || suffix == "pof")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if any of seven characters appears: either parenthesis, ampersand, single
        /// quote, backtick, semicolon or comma.
        /// </summary>
        public static bool hasSpecialChar(string str)
        {
            if (str.Contains("(") || str.Contains(")") || str.Contains("&") || 
                str.Contains("\'") || str.Contains("`") || str.Contains(";") || str.Contains(","))
            {
                return true;
            }
            return false;
        }
    }
}
