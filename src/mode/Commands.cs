/*
 * Byte codes for device commands, kept as mutable static fields. Page_Video sends and matches
 * several of these codes: rList, clear, delete, sendVideo and sendSoftware. Codes in the 0xF0
 * range are transfer and reset requests, and the lower codes run from 0x01 upward. A few names
 * share one value, so a received byte alone cannot tell them apart.
 */
using Newtonsoft.Json;
using System.IO.Compression;

namespace CALVATO.mode
{
    public static class Commands
    {
        /// <summary>
        /// Transfer and reset codes. Page_Video uploads transcoded videos with sendVideo and update
        /// files with sendSoftware.
        /// </summary>
        public static byte sendPlayList = 0xF0;
        public static byte sendVideo = 0xF1;
        public static byte sendSoftware = 0xF2;
        public static byte resetConfig = 0xF3;
        public static byte configMasks = 0xF4;

        /// <summary>
        /// Single-byte control codes from 0x01 upward. They are separate from the 0xF0 transfer
        /// group.
        /// </summary>
        public static byte start = 0x01;
        public static byte stop = 0x02;
        public static byte light = 0x03;
        /// <summary>
        /// Page_Video treats a successful reply carrying this code as the removal of the row it
        /// asked to delete.
        /// </summary>
        public static byte delete = 0x04;
        /// <summary>
        /// A successful reply with this code empties the video list in Page_Video.
        /// </summary>
        public static byte clear = 0x05;
        public static byte pause = 0x06;
        public static byte unPause = 0x07;
        public static byte playIndex = 0x08;
        public static byte unUse = 0x09;
        public static byte rConfig = 0x0A;
        /// <summary>
        /// Page_Video rebuilds its video list when a successful reply carries this code.
        /// </summary>
        public static byte rList = 0x0B;
        public static byte rIndex = 0x0C;
        public static byte onTime = 0x0D;
        public static byte offTime = 0x0E;
        public static byte unUse2 = 0x0F;
        public static byte rError = 0x10;
        public static byte angle = 0x11;

        public static byte connWlan = 0x12;
        public static byte rRtspIp = 0x13;
        public static byte volume = 0x14;
        public static byte breath = 0x15;
        public static byte bluetooth = 0x16;
        public static byte autoStart = 0x17;
        public static byte onWifi = 0x18;
        public static byte red = 0x19;
        public static byte green = 0x1A;
        public static byte blue = 0x1B;
        public static byte setMode = 0x1C;
        public static byte redTest = 0x1D;
        public static byte greenTest = 0x1E;
        public static byte blueTest = 0x1F;
        public static byte moveX = 0x20;
        public static byte moveY = 0x21;
        public static byte mask = 0x22;
        public static byte white = 0x23;
        public static byte maskLong = 0x24;
        public static byte maskShort = 0x25;
        public static byte maskRightAngle = 0x26;
        public static byte maskRightDistance = 0x27;
        public static byte maskTopAngle = 0x28;
        public static byte maskTopDistance = 0x29;
        public static byte maskLeftAngle = 0x2A;
        public static byte maskLeftDistance = 0x2B;
        public static byte maskBottomAngle = 0x2C;
        public static byte maskBottomDistance = 0x2D;
        public static byte rMask = 0x2E;
        public static byte rBluetooths = 0x2F;
        public static byte connBluetooth = 0x30;
        public static byte setServer = 0x31;

        /// <summary>
        /// A further block of codes that continues without a gap after setServer at 0x31.
        /// </summary>
        public static byte set3Model = 0x32;
        public static byte restart = 0x33;
        public static byte dIndexList = 0x34;
        public static byte setUsingList = 0x35;
        public static byte setPlayGap = 0x36;
        public static byte setRotateSpeed = 0x37;
        public static byte setRemote = 0x38;
        public static byte setSafe = 0x39;

        /// <summary>
        /// useJson and openWifiSync both equal 0x40.
        /// </summary>
        public static byte useJson = 0x40;
        public static byte openWifiSync = 0x40;
        public static byte closeWifiSync = 0x41;
        /// <summary>
        /// modifyConnectPwd has the same value as closeWifiSync, 0x41.
        /// </summary>
        public static byte modifyConnectPwd = 0x41;
        public static byte resetConnectPwd = 0x42;
        public static byte setHotspot = 0x43;
        public static byte set4G = 0x44;

    }
}
