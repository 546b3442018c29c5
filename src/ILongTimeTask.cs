/*
 * Declares an object-result callback and an interface whose Start method receives a WaitingDlg.
 */
using System.Windows.Threading;


namespace CALVATO
{
    public delegate void TaskEndNotify(object result);
    public interface ILongTimeTask
    {
        void Start(WaitingDlg dlg);
    }
}
