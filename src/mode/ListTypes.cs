/*
 * Byte values 0 to 3 that tell apart four kinds of list.
 */
namespace CALVATO.mode
{
    public static class ListTypes
    {
        public static byte playList = 0;
        public static byte indexList = 1;
        public static byte listList = 2;
        public static byte videoList = 3;
    }
}
