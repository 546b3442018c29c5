/*
 * Hosts a loading indicator user control whose look and behaviour come entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALVATO.control {
    /// <summary>
    /// LoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingControl : UserControl {
        public LoadingControl() {
            InitializeComponent();
        }
    }
}
