/*
 * Plain data holder pairing a name string with an address string.
 */
namespace CALVATO.mode
{
    internal class BtInfo
    {
        public string name;
        public string address;
    }
}
