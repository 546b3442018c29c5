/*
 * Shows a start/stop button whose background image follows IsRunning. A click does not change the
 * state itself. It raises the direct ChangeRun event with the requested state as Source. The state
 * changes only when IsRunning is set or changed is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALVATO.control {
    /// <summary>
    /// StartStopControl.xaml 的交互逻辑
    /// </summary>
    public partial class StartStopControl : UserControl {

        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register(
                "IsRunning", typeof(bool), typeof(StartStopControl), new PropertyMetadata(false)
            );

        /// <summary>
        /// Setting IsRunningProperty directly, for example through a binding or style, skips this
        /// setter, so the image is refreshed only through this property or changed.
        /// </summary>
        public bool IsRunning {
            get { return (bool)GetValue(IsRunningProperty); }
            set {
                SetValue(IsRunningProperty, value);
                refreshBtn();
            }
        }

        // 切换事件
        public static readonly RoutedEvent changeEvent =
            EventManager.RegisterRoutedEvent(
                "ChangeRun",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(StartStopControl)
            );

        public event RoutedEventHandler ChangeRun {
            add { this.AddHandler(changeEvent, value); }
            remove { this.RemoveHandler(changeEvent, value); }
        }

        public StartStopControl() {
            InitializeComponent();
            refreshBtn();
        }

        /// <summary>
        /// With useOut the state becomes value; otherwise it flips, so false becomes true.
        /// </summary>
        public void changed(bool useOut = false, bool value = false) {
            IsRunning = useOut ? value : !IsRunning;
            refreshBtn();
        }

        /// <summary>
        /// Source carries the negated current state, which is the state the user asks for.
        /// </summary>
        private void btn_Switch_Click(object sender, RoutedEventArgs e) {
            // 创建路由事件
            RoutedEventArgs nre = new RoutedEventArgs(changeEvent, !IsRunning);
            // 触发路由事件
            RaiseEvent(nre);
        }

        private void refreshBtn() {
            // FindResource throws if the named brush resource cannot be found.
            if (IsRunning)
                btn_Switch.Background = (ImageBrush)FindResource("main_SwitchbtnOn.png");
            else
                btn_Switch.Background = (ImageBrush)FindResource("main_SwitchbtnOff.png");
        }
    }
}
