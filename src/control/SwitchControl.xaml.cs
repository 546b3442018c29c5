/*
 * Shows a timer on/off button whose image follows IsOpen. A click raises the direct SwitchChanged
 * event with the negation of IsOpen boxed as Source and leaves IsOpen untouched. The state and
 * image change only when IsOpen is set or changed is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALVATO.control {
    /// <summary>
    /// SwitchControl.xaml 的交互逻辑
    /// </summary>
    public partial class SwitchControl : UserControl {
        public static readonly RoutedEvent changeEvent =
            EventManager.RegisterRoutedEvent(
                "SwitchChanged",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(SwitchControl)
            );

        public event RoutedEventHandler SwitchChanged {
            add { this.AddHandler(changeEvent, value); }
            remove { this.RemoveHandler(changeEvent, value); }
        }

        public SwitchControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the named button exists before the
        /// setter updates its image.
        /// </summary>
        public SwitchControl(bool isOpen) : this() {
            IsOpen = isOpen;
        }

        /// <summary>
        /// useOut true forces the state to value; false toggles it.
        /// </summary>
        public void changed(bool useOut = false, bool value = false) {
            IsOpen = useOut ? value : !IsOpen;
            setSwitchBtnUI();
        }

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(
                "IsOpen", typeof(bool), typeof(SwitchControl), new PropertyMetadata(false)
            );

        /// <summary>
        /// Only this setter updates the image; setting IsOpenProperty directly, for example by
        /// binding, leaves the image as it was.
        /// </summary>
        public bool IsOpen {
            get { return (bool)GetValue(IsOpenProperty); }
            set {  
                SetValue(IsOpenProperty, value);
                setSwitchBtnUI();
            }
        }

        private void btn_Switch_Click(object sender, RoutedEventArgs e) {
            // 创建路由事件
            RoutedEventArgs nre = new RoutedEventArgs(changeEvent, !IsOpen);
            // 触发路由事件
            RaiseEvent(nre);
        }

        private void setSwitchBtnUI() {
            // Both brush keys must resolve, since FindResource throws when a resource is missing.
            if (IsOpen)
                switchBtn.Background = (ImageBrush)FindResource("btn_timer_Open.png");
            else
                switchBtn.Background = (ImageBrush)FindResource("btn_timer_Close.png");

        }
    }
}
