/*
 * Declares two callback signatures: one without arguments, one taking an integer progress.
 */
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace CALVATO
{
    public delegate void Delegate_DeviceFindOver();
    public delegate void Delegate_DeviceFindProgress(int progress);
}
