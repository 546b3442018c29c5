/*
 * A plain set of fields for a device's settings and state. The three version strings start empty,
 * and the block from playGap to g4, plus mqttType, starts at -1 rather than 0. Everything else
 * keeps the default value for its type.
 */
namespace CALVATO.mode
{
    public class Configs
    {
        public int status;
        public ulong sdVolume;

        public string baseVersion = "";
        public string coreVersion = "";
        public string fpgaVersion = "";

        public double light;
        public int playIndex;
        public int isTime;
        /// <summary>
        /// The on and off times are held as character arrays, not strings, and stay null until
        /// assigned.
        /// </summary>
        public char[] openTime;
        public char[] closeTime;
        public int angle;
        public double volume;
        public int breath;
        public int blueTooth;
        public int autoPlay;
        public int deviceVersion;
        public bool hasCloudFunction;
        public int resolution;

        public int mqttType = -1;

        public double moveX;
        public double moveY;
        public int maskType;
        public int isWhite;
        public int radius;
        public int coverLong;
        /// <summary>
        /// Four angle and distance pairs numbered 1 to 4. They are doubles, while radius and
        /// coverLong are ints.
        /// </summary>
        public double angle1;
        public double distance1;
        public double angle2;
        public double distance2;
        public double angle3;
        public double distance3;
        public double angle4;
        public double distance4;

        /// <summary>
        /// These fields start at -1 rather than 0.
        /// </summary>
        public int playGap = -1;
        public int currListIndex = -1;
        public int rotateSpeed = -1;
        public int remote = -1;
        public int safe = -1;
        public int pause = -1;
        public int master = -1;
        public int ads = -1;

        public int hotspot = -1;
        public int g4 = -1;
    }
}
