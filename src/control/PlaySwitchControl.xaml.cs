/*
 * Shows previous, play/pause and next buttons and reports each click as one direct routed event,
 * ChangePlay, whose source is a PlayType value. Clicks never change the pause flag themselves; the
 * host sets it through changed, which then swaps which of the start and pause buttons is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CALVATO.lib;

namespace CALVATO.control
{
    /// <summary>
    /// PlaySwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlaySwitchControl : UserControl
    {
        public static readonly RoutedEvent changeEvent = EventManager.RegisterRoutedEvent(
            "ChangePlay", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PlaySwitchControl));
        
        bool _isPause;

        public PlaySwitchControl()
        {
            InitializeComponent();
        }

        public bool IsPause
        {
            get { return _isPause; }
            set { _isPause = value; }
        }

        public void changed(bool useOut = false, bool value = false)
        {
            // With useOut the caller's value is taken as is; otherwise the flag flips, so
            // changed() on false gives true.
            this.IsPause = useOut ? value : !this.IsPause;
            setPauseUI();
        }

        public event RoutedEventHandler ChangePlay
        {
            add { this.AddHandler(changeEvent, value); }
            remove { this.RemoveHandler(changeEvent, value); }
        }

        private void btn_LastVideo_Click(object sender, RoutedEventArgs e)
        {
            triggerEvent(PlayType.LAST);
        }

        private void btn_StartVideo_Click(object sender, RoutedEventArgs e)
        {
            // Picks the action from the current flag, so the host must call changed afterwards for
            // the buttons to follow.
            if (IsPause) {
                triggerEvent(PlayType.UNPAUSE);
            } else
            {
                triggerEvent(PlayType.PAUSE);
            }
        }

        private void btn_NextVideo_Click(object sender, RoutedEventArgs e)
        {
            triggerEvent(PlayType.NEXT);
        }

        void triggerEvent(PlayType playType) {
            // The PlayType is passed as the event source, so handlers read it from Source.
            RoutedEventArgs args = new RoutedEventArgs(PlaySwitchControl.changeEvent,playType);
            RaiseEvent(args);
        }

        private void setPauseUI() {
             
            // BeginInvoke queues the update on the UI thread, so changed can be called from any
            // thread; the buttons change later, not on return.
            Dispatcher.BeginInvoke(new Action(delegate
            {
                if (this.IsPause)
                {
                    btn_StartVideo.Visibility = Visibility.Hidden;
                    btn_PauseVideo.Visibility = Visibility.Visible;
                }
                else
                {
                    btn_StartVideo.Visibility = Visibility.Visible;
                    btn_PauseVideo.Visibility = Visibility.Hidden;
                }
            }));
        }
    }
}
