/*
 * Checks the device profile that DeviceInfo.getDeviceInfo derives from a network name, and two
 * Util helpers: the hex MD5 of a password and the angle between two sides.
 */
using CALVATO.lib;
using Xunit;

namespace Client.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void GetDeviceInfo_MapsTheModelNameToItsProfile()
        {
            // Both names end in _0042 but carry different model parts, 65s and 100H, and they get
            // different addresses and resolutions. The full name is kept as the Wi-Fi name.
            DeviceInfo small = DeviceInfo.getDeviceInfo("CALVATO_65s_0042");
            Assert.Equal("192.168.2.1", small.ip);
            Assert.Equal("720x720", small.resolution);
            Assert.Equal("1M", small.bitRate);
            Assert.Equal("CALVATO_65s_0042", small.wifi);

            DeviceInfo big = DeviceInfo.getDeviceInfo("CALVATO_100H_0042");
            Assert.Equal("192.168.43.1", big.ip);
            Assert.Equal("1024x1024", big.resolution);
            Assert.Equal(1024, big.diameter);

            // A bare name gives a profile whose values are written differently, 512 and 1.0M, from
            // the 720x720 and 1M of the 65s profile.
            DeviceInfo plain = DeviceInfo.getDeviceInfo("CALVATO");
            Assert.Equal("192.168.2.1", plain.ip);
            Assert.Equal("512", plain.resolution);
            Assert.Equal("1.0M", plain.bitRate);
        }

        [Fact]
        public void GetDeviceInfo_UnknownModelTakesThe512Profile()
        {
            // A name that matches no model, here an address followed by _512, is expected to fall
            // back to the 512 profile.
            DeviceInfo manual = DeviceInfo.getDeviceInfo("10.1.1.1_512");
            Assert.Equal("512x512", manual.resolution);
            Assert.Equal(512, manual.diameter);
        }

        [Fact]
        public void Util_EncryptPassword_IsTheHexMd5()
        {
            // This is the well-known MD5 of abc. Changing one letter must change the digest.
            Assert.Equal("9098b617171e5464c43a69093fed6963", Util.EncryptPassword("abc"));
            Assert.NotEqual(Util.EncryptPassword("abc"), Util.EncryptPassword("abd"));
        }

        [Fact]
        public void Util_Angle_MeasuresBetweenTheTwoSides()
        {
            var c = new System.Windows.Point(50, 50);
            var top = new System.Windows.Point(50, 0);
            // The vertex is at (50,50) and the first side points straight up. A point to the right
            // gives 90 and a point straight below gives 180, both compared to six decimals; a
            // second side of zero length gives 0.
            Assert.Equal(90, Util.Angle(c, top, new System.Windows.Point(100, 50)), 6);
            Assert.Equal(180, Util.Angle(c, top, new System.Windows.Point(50, 100)), 6);
            Assert.Equal(0, Util.Angle(c, top, c));
        }
    }
}
