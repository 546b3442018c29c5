/*
 * Enumerates seven operation codes, explicitly numbered one through seven.
 */
namespace CALVATO.module
{
    enum Operation
    {
        mask = 1,
        clear = 2,
        white = 3,
        notWhite = 4,
        reset = 5,
        delete = 6,
        openMask = 7
    }
}
