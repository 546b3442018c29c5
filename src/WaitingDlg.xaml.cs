using System;
using System.Windows;

namespace CALVATO
{
    /// <summary>
    /// WaitingDlg.xaml 的交互逻辑
    /// </summary>
    public partial class WaitingDlg : Window
    {
        private ILongTimeTask task;

        public WaitingDlg(ILongTimeTask task)
        {
            InitializeComponent();
            this.task = task;
            IsVisibleChanged += WaitingDlg_IsVisibleChanged;
        }

        public void SetPromptText(string text)
        {
            promptText.Text = text;
        }

        /// <summary>
        /// May be called from any thread. The dialog is hidden, not closed, so App can show the
        /// same instance again; hiding also ends ShowDialog.
        /// </summary>
        public void TaskEnd(object result)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsVisible)
                {
                    Hide();
                }
            }));
        }

        private void WaitingDlg_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                task.Start(this);
            }
        }
    }
}
