// Stand-in for the ToastNotifications package, which NuGet does not serve here. It holds only the
// members the program calls and shows each message as a small borderless topmost window at the
// bottom centre of the parent window.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public WindowPositionProvider PositionProvider { get; set; }
        public TimeAndCountBasedLifetimeSupervisor LifetimeSupervisor { get; set; }
        public Dispatcher Dispatcher { get; set; }
    }

    public class Notifier
    {
        private readonly Action<NotifierConfiguration> configure;
        private NotifierConfiguration cfg;
        private readonly List<Window> shown = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configureAction)
        {
            configure = configureAction;
        }

        /// <summary>
        /// The configuration runs on the first toast, when the parent window exists.
        /// </summary>
        internal void Show(string message, MessageOptions options, Color color)
        {
            if (cfg == null)
            {
                cfg = new NotifierConfiguration();
                configure(cfg);
            }
            Dispatcher dispatcher = cfg.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() => ShowWindow(message, options ?? new MessageOptions(), color)));
        }

        private void ShowWindow(string message, MessageOptions options, Color color)
        {
            int max = cfg.LifetimeSupervisor == null ? int.MaxValue : cfg.LifetimeSupervisor.MaximumNotificationCount.Count;
            while (shown.Count > 0 && shown.Count >= max)
            {
                Window oldest = shown[0];
                shown.RemoveAt(0);
                oldest.Close();
            }

            // Each toast is its own window, and every toast is placed at the same spot, so toasts
            // shown together overlap. The library instead stacks them in one list.
            Window toast = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Background = new SolidColorBrush(color),
            };
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12, 8, 12, 8) };
            panel.Children.Add(new TextBlock { Text = message, FontSize = options.FontSize, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 600, VerticalAlignment = VerticalAlignment.Center });
            if (options.ShowCloseButton)
            {
                Button close = new Button { Content = "×", Margin = new Thickness(10, 0, 0, 0) };
                close.Click += (s, e) => toast.Close();
                panel.Children.Add(close);
            }
            toast.Content = panel;
            toast.SizeChanged += (s, e) => cfg.PositionProvider?.Place(toast);
            toast.Closed += (s, e) => shown.Remove(toast);
            shown.Add(toast);
            toast.Show();

            if (cfg.LifetimeSupervisor != null)
            {
                DispatcherTimer timer = new DispatcherTimer { Interval = cfg.LifetimeSupervisor.NotificationLifetime };
                timer.Tick += (s, e) => { timer.Stop(); if (shown.Contains(toast)) toast.Close(); };
                timer.Start();
            }
        }
    }
}

namespace ToastNotifications.Core
{
    public class MessageOptions
    {
        public bool ShowCloseButton { get; set; } = true;
        public double FontSize { get; set; } = 14;
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        BottomCenter,
    }

    public class WindowPositionProvider
    {
        private readonly Window parentWindow;
        private readonly double offsetX;
        private readonly double offsetY;

        /// <summary>
        /// The corner argument is ignored in this stub, which always places toasts at the bottom
        /// centre. The library places them at the corner given.
        /// </summary>
        public WindowPositionProvider(Window parentWindow, Corner corner, double offsetX, double offsetY)
        {
            this.parentWindow = parentWindow;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        /// <summary>
        /// Moves the toast to the bottom centre of the parent window, or of the work area when
        /// there is no parent.
        /// </summary>
        internal void Place(Window toast)
        {
            Rect area = parentWindow == null
                ? SystemParameters.WorkArea
                : new Rect(parentWindow.Left, parentWindow.Top, parentWindow.ActualWidth, parentWindow.ActualHeight);
            toast.Left = area.Left + (area.Width - toast.ActualWidth) / 2 + offsetX;
            toast.Top = area.Bottom - toast.ActualHeight - offsetY;
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public class MaximumNotificationCount
    {
        public int Count { get; private set; }

        public static MaximumNotificationCount FromCount(int count)
        {
            return new MaximumNotificationCount { Count = count };
        }
    }

    public class TimeAndCountBasedLifetimeSupervisor
    {
        public TimeSpan NotificationLifetime { get; private set; }
        public MaximumNotificationCount MaximumNotificationCount { get; private set; }

        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumNotificationCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumNotificationCount = maximumNotificationCount;
        }
    }
}

namespace ToastNotifications.Messages
{
    public static class NotifierExtensions
    {
        public static void ShowSuccess(this Notifier notifier, string message, MessageOptions options = null)
        {
            notifier.Show(message, options, Color.FromRgb(0x3C, 0x9D, 0x4E));
        }

        public static void ShowError(this Notifier notifier, string message, MessageOptions options = null)
        {
            notifier.Show(message, options, Color.FromRgb(0xD9, 0x3A, 0x3A));
        }

        public static void ShowWarning(this Notifier notifier, string message, MessageOptions options = null)
        {
            notifier.Show(message, options, Color.FromRgb(0xE6, 0x8A, 0x00));
        }

        public static void ShowInformation(this Notifier notifier, string message, MessageOptions options = null)
        {
            notifier.Show(message, options, Color.FromRgb(0x2F, 0x6F, 0xB5));
        }
    }
}
