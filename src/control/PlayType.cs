/*
 * Enumerates four playback commands with explicit values one through four.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALVATO.control
{
    public enum PlayType
    {
        NEXT = 1,
        PAUSE = 2,
        UNPAUSE = 3,
        LAST = 4
    }
}
