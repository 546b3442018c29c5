/*
 * One int command code, 1000, which sits outside the byte range of Commands.
 */
namespace CALVATO.mode
{
    public static class CommandsJson
    {
        public static int rSlaveList = 1000;
    }
}
