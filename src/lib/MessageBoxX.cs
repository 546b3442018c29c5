/*
 * Static helpers that send plain messages to the application's toast notifier and send
 * confirmations to PopupConfirm on the UI thread. Notifier errors are logged rather than thrown to
 * the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using ToastNotifications.Messages;

namespace CALVATO.lib
{
    internal class MessageBoxX
    {

        public static void Message(string message, Window owner)
        {
            try
            {
                ((App)Application.Current).notifier.ShowInformation(message);
            }
            catch (Exception e)
            {
                // The message is dropped, and only the exception text reaches the log.
                Logger.GetInstance().Erorr(e.ToString());
            }
        }

        public static void Message(string message, Window owner, int messageTime)
        {
            try
            {
                // This places toasts at the top center of the primary screen with offsets of 10
                // and 10. The setting is written onto the shared notifier options, so later
                // messages from the first overload use this position too.
                var options = new ToastNotifications.Position.ScreenPositionProvider(
                                                    ((App)Application.Current).primaryScreen, PopupLocation.TopCenter, 10, 10);
                ((App)Application.Current).notifier.Options.PositionProvider = options;
                ((App)Application.Current).notifier.ShowInformation(message, new MessageOptions { FreezeOnMouseEnter = true, ShowCloseButton = false, UnfreezeOnMouseLeave = true, ShowWhenPaused = true });

            }
            catch (Exception e)
            {
                Logger.GetInstance().Erorr(e.ToString());
            }
        }

        public static bool Confirm(string message, Window owner)
        {
            // Marshalling to the dispatcher lets worker threads call this. The caller blocks until
            // the user answers.
            return Application.Current.Dispatcher.Invoke(() =>
            {
                return PopupConfirm.Confirm(message, owner);
            });
        }
    }
}
