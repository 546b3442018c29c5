/*
 * Edits a time of day as six single-digit text boxes laid out HH:MM:SS. Value joins the boxes into
 * an eight-character string and splits such a string back into them. Only digits are accepted, and
 * clicking or focusing a box selects its digit so the next keystroke replaces it. Each text change
 * moves focus onward and raises ValueChanged. TabIndex2 sets the first of six consecutive tab
 * indices.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CALVATO.control {
    /// <summary>
    /// TimeSetControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeSetControl : UserControl {

        public static readonly DependencyProperty ValueProperty =
DependencyProperty.Register(
"Value", typeof(string), typeof(TimeSetControl), new PropertyMetadata("00:00:00"));

        // 注册 TabIndex2 属性
        public static readonly DependencyProperty TabIndex2Property =
            DependencyProperty.Register("TabIndex2", typeof(int), typeof(TimeSetControl), new PropertyMetadata(1, TabIndex2PropertyChanged
                ));

        // 切换事件
        public static readonly RoutedEvent changeEvent =
            EventManager.RegisterRoutedEvent(
                "ValueChanged",
                RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(TimeSetControl)
            );

        public TimeSetControl() {
            InitializeComponent();
        }

        // 声明 TabIndex2 属性的访问器
        public int TabIndex2 {
            get => (int)GetValue(TabIndex2Property);
            set => SetValue(TabIndex2Property, value);
        }

        // 首先编写静态的回调函数， TabIndex2PropertyChanged
        // 当属性的值发生变化时，Framework会调用该回调函数。
        private static void TabIndex2PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // 非强制转换，如果转换失败，返回null
            TimeSetControl control = d as TimeSetControl;
            // Indices run in reading order from TabIndex2; for example, TabIndex2 = 5 gives hours
            // 5 and 6, minutes 7 and 8, and seconds 9 and 10.
            control.text_OpenHour1.TabIndex = control.TabIndex2;
            control.text_OpenHour0.TabIndex = control.TabIndex2 + 1;
            control.text_OpenMin1.TabIndex = control.TabIndex2 + 2;
            control.text_OpenMin0.TabIndex = control.TabIndex2 + 3;
            control.text_OpenSec1.TabIndex = control.TabIndex2 + 4;
            control.text_OpenSec0.TabIndex = control.TabIndex2 + 5;
        }

        public string Value {
            get {
                // The digits are read straight from the boxes, not from ValueProperty; boxes
                // holding 1,2,3,0,4,5 give "12:30:45", and an empty box shortens the result.
                return text_OpenHour1.Text + text_OpenHour0.Text + ":" + text_OpenMin1.Text
                    + text_OpenMin0.Text + ":" + text_OpenSec1.Text + text_OpenSec0.Text;
            }
            set {
                char[] cs = value.ToCharArray();
                // Only eight-character strings are applied, using positions 0,1,3,4,6,7 and
                // skipping whatever sits at 2 and 5; any other length leaves the boxes unchanged.
                if (cs.Length == 8) {
                    text_OpenHour1.Text = cs[0].ToString();
                    text_OpenHour0.Text = cs[1].ToString();
                    text_OpenMin1.Text = cs[3].ToString();
                    text_OpenMin0.Text = cs[4].ToString();
                    text_OpenSec1.Text = cs[6].ToString();
                    text_OpenSec0.Text = cs[7].ToString();
                }
            }
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e) {
            if (Keyboard.FocusedElement is UIElement element) {
                // Advancing focus after every change gives automatic digit-by-digit entry across
                // the six boxes.
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                //触发事件
                RoutedEventArgs args = new RoutedEventArgs();
                args.RoutedEvent = changeEvent;
                // Source is a fixed string, not the current time; handlers read Value to get the
                // edited time.
                args.Source = "00:00:00";
                RaiseEvent(args);
            }
        }

        private void textBox_GotFocus(object sender, RoutedEventArgs e) {
            // 检查 sender 是否为 TextBox
            if (sender is TextBox textBox) {
                textBox.Focus();
                // Selecting everything lets a typed digit overwrite the existing one.
                textBox.SelectAll();
                e.Handled = true;
            }
        }

        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            //0-9
            Regex re = new Regex("[^0-9]+");
            // Input containing any non-digit is marked handled, so it never reaches the box.
            e.Handled = re.IsMatch(e.Text);
        }

        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // 检查 sender 是否为 TextBox
            if (sender is TextBox textBox) {
                textBox.Focus();
                textBox.SelectAll();
                // Handling the mouse-down stops the box's own click handling, which would
                // otherwise place the caret and drop the selection just made.
                e.Handled = true;
            }
        }

        public event RoutedEventHandler ValueChanged {
            add { this.AddHandler(changeEvent, value); }
            remove { this.RemoveHandler(changeEvent, value); }
        }
    }
}
