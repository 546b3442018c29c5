/*
 * Provides modal WPF dialogs for a message, an OK/Cancel confirmation and a text prompt. Each
 * static helper uses Invoke to run on the UI dispatcher. There it builds a window configured by
 * the constructor and sets its owner, which defaults to MainWindow.mainWindow. It then blocks in
 * ShowDialog until a button or the close button ends the dialog. The OK and Cancel handlers record
 * the outcome in the instance Result and, for the prompt, in the shared static value that Prompt
 * returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALVATO.lib
{
    /// <summary>
    /// MessageBoxX.xaml 的交互逻辑
    /// </summary>
    public partial class MessageBoxX : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way reports false.
        /// </summary>
        bool Result = false;
        /// <summary>
        /// Static; Prompt clears it before showing its window, OK stores the typed text and Cancel
        /// sets it to "".
        /// </summary>
        private static string value;

        /// <summary>
        /// hasInput shows the text box and makes the window 160 high instead of 120.
        /// </summary>
        MessageBoxX(string msg, bool showCancelBtn = true, bool hasInput = false)
        {
            InitializeComponent();
            boxTitle.Text = msg;

            if (!showCancelBtn)
            {
                btn_Cancel.Visibility = Visibility.Collapsed;
            }
            if (hasInput)
            {
                inputNum.Visibility = Visibility.Visible;
                popWindow.Height = 160;
            }
            else {
                inputNum.Visibility = Visibility.Collapsed;
                popWindow.Height = 120;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            value = this.inputNum.Text;
            Close();
            e.Handled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            value = "";
            Close();
            e.Handled = true;
        }

        /// <summary>
        /// Offers only OK, and returns true when it is clicked.
        /// </summary>
        public static bool Message(string msg, Window owner = null)
        {
            bool res = true;
            if (owner == null)
            {
                owner = MainWindow.mainWindow;
            }
            // Invoke runs synchronously, so res is set before the method returns, even when it is
            // called from a worker thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBoxX msgWindow;
                msgWindow = new MessageBoxX(msg, false);
                msgWindow.Owner = owner;
                msgWindow.ShowDialog();
                res = msgWindow.Result;
            });

            return res;
        }

        public static bool Confirm(string msg, Window owner = null)
        {
            bool res = true;
            if (owner == null)
            {
                owner = MainWindow.mainWindow;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBoxX msgWindow;
                msgWindow = new MessageBoxX(msg);
                msgWindow.Owner = owner;
                msgWindow.ShowDialog();
                res = msgWindow.Result;
            });
            return res;
        }

        /// <summary>
        /// Returns the typed text on OK and "" on Cancel or the close button.
        /// </summary>
        public static string Prompt(string msg, Window owner = null)
        {

            if (owner == null)
            {
                owner = MainWindow.mainWindow;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBoxX msgWindow;
                msgWindow = new MessageBoxX(msg, true, true);
                msgWindow.Owner = owner;
                value = "";
                msgWindow.ShowDialog();
            });

            return value;
        }

        /// <summary>
        /// Lets the dialog be dragged by pressing the left mouse button on it.
        /// </summary>
        private void win_Main_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
