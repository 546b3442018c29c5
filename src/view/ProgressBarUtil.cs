/*
 * Builds and updates a stack of progress rows inside a StackPanel, one Grid per task, each found
 * by the Name given to its ProgressBar. DrawProgressBar adds a row. SetProgressBar moves its bar
 * and turns it green. SetRedProgressBar turns it red, appends a resource text and shows a retry
 * icon that runs the row's callback. DrawClearBtn adds an x box that empties the panel. Every
 * public method but ClearAllProgress queues its work on the UI dispatcher with BeginInvoke, and
 * the dispatcher runs queued items in order, so updates queued after DrawProgressBar find the row.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;

namespace CALVATO.view
{
    /// <summary>
    /// Row lookup relies on each Grid keeping the ProgressBar at child 0, the title Label at 1, the
    /// percent Label at 2 and the retry Image at 3.
    /// </summary>
    public class ProgressBarUtil
    {
        //进度条样式创建,使用Grid附加标题与进度
        public static void DrawProgressBar(StackPanel progressPanel, string name, string title,RetryCallback callback=null)
        {
            // Queued on the UI thread, so the method returns before the row exists.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid grid = new Grid();
                // 添加两列
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                // Column 0 takes 7 of 8 shares of the width; only the retry image is placed in
                // column 1.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.Margin = new Thickness(0, 0, 0, 5);

                ProgressBar progressBar = new ProgressBar();
                progressBar.Value = 0;
                progressBar.Height = 20;
                progressBar.Background = new SolidColorBrush(Color.FromRgb(56, 62, 81));
                progressBar.Foreground = new SolidColorBrush(Color.FromRgb(0, 190, 0));
                progressBar.BorderThickness = new Thickness(0);
                // This name is the key for SetProgressBar and SetRedProgressBar; GetProgressBar
                // stops at the first match, so only the first of two rows with the same name is
                // ever updated.
                progressBar.Name = name;

                Label label = new Label();
                label.Foreground = new SolidColorBrush(Colors.White);
                // A Label treats an underscore as an access-key marker; doubling it shows it as
                // written, so "a_b" becomes "a__b" and displays a_b.
                label.Content = title.Replace("_", "__");

                Label rightLabel = new Label();
                rightLabel.Foreground = new SolidColorBrush(Colors.White);
                rightLabel.HorizontalAlignment = HorizontalAlignment.Right;
                rightLabel.Content = "0%";

                Image image =new Image();
                image.Width = 20;
                image.Height = 20;
                image.Source=new BitmapImage(new Uri("pack://application:,,,/icon/icon_refresh.png", UriKind.RelativeOrAbsolute));
                // Hidden until SetRedProgressBar shows it, which happens only if a callback was
                // stored in Tag.
                image.Visibility = Visibility.Collapsed;
                if (callback != null)
                {
                    image.Tag = callback;
                }

                // The order of adding fixes the child indexes that GetProgressBar, SetProgressBar
                // and SetRedProgressBar read.
                grid.Children.Add(progressBar);
                grid.Children.Add(label);
                grid.Children.Add(rightLabel);
                grid.Children.Add(image);
                // The bar and both labels stay in column 0 and overlap, so the title and percent
                // are drawn over the bar.
                Grid.SetColumn(image, 1);
                progressPanel.Children.Add(grid);
            }));
        }

        //清空进度条按钮
        public static void DrawClearBtn(StackPanel progressPanel)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                TextBox textBox = new TextBox();
                textBox.Text = "x";
                textBox.Width = 30;
                textBox.Height = 20;
                textBox.Cursor = Cursors.Hand;
                // The panel rides in Tag so the shared ClearProgress handler knows which panel to
                // empty.
                textBox.Tag = progressPanel;
                textBox.BorderThickness = new Thickness(1, 1, 1, 1);
                textBox.HorizontalAlignment = HorizontalAlignment.Center;
                textBox.HorizontalContentAlignment = HorizontalAlignment.Center;
                textBox.VerticalContentAlignment = VerticalAlignment.Top;
                // An alpha of 1 out of 255 leaves the box background almost fully transparent.
                textBox.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
                textBox.Foreground = new SolidColorBrush(Colors.White);
                textBox.PreviewMouseLeftButtonDown += ClearProgress;
                progressPanel.Children.Add(textBox);
            }));
        }

        private static void ClearProgress(object sender, RoutedEventArgs e)
        {
            //清除按钮事件
            TextBox textBox = (TextBox)sender;
            StackPanel progressPanel =(StackPanel)textBox.Tag;
            // Removes every child, this box included, so DrawClearBtn has to be called again to
            // get a new one.
            ClearAllProgress(progressPanel);
        }

        //清空所有进度条
        public static void ClearAllProgress(StackPanel progressPanel)
        {
            // Unlike the other methods this runs directly, not through the dispatcher, so it must
            // be called on the UI thread.
            progressPanel.Children.Clear();
        }

        //将进度条样式改为红色,并追加提示
        public static void SetRedProgressBar(StackPanel progressPanel, string key, string message="")
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // If no row has this key, the queued work does nothing.
                Grid grid = GetProgressBar(progressPanel, key);
                if (grid == null)
                {
                    return;
                }
                ProgressBar pb;
                for(int i = 0; i < grid.Children.Count; i++)
                {
                    UIElement element = grid.Children[i];
                    if (element is Image)
                    {   //设置重试按钮绑定点击事件
                        Image image = (Image)element;
                        if(image.Tag != null)
                        {
                            image.Visibility = Visibility.Visible;
                            // Removed before it is added, so marking the same row red twice
                            // still runs the callback once a click.
                            image.MouseLeftButtonDown -= Retry;
                            image.MouseLeftButtonDown += Retry;
                        }
                    }
                }
                pb = (grid.Children[0] as ProgressBar);
                if (pb != null)
                {
                    //改为暗红色
                    pb.Background = new SolidColorBrush(Color.FromRgb(125, 0, 0));
                    pb.Foreground = new SolidColorBrush(Color.FromRgb(200, 0, 0));
                }
                if (!string.IsNullOrEmpty(message))
                {
                    // message is a resource key, not text: FindResource throws if no resource has
                    // that key. Example: title "Upload a" with a resource "failed" yields "Upload
                    // a failed".
                    Label label = grid.Children[1] as Label;
                    label.Content = label.Content?.ToString() + " " + Application.Current.FindResource(message)?.ToString();
                }
            }));
        }
        private static void Retry(object sender, RoutedEventArgs e)
        {
            // Tag holds the RetryCallback that DrawProgressBar stored.
            object tag =((Image)sender).Tag;
            if (tag != null)
            {
                ((RetryCallback)tag).Invoke(); 
            }
        }

        public delegate void RetryCallback();

        //设置进度条进度
        public static void SetProgressBar( StackPanel progressPanel, string key, int progress)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Grid grid = GetProgressBar(progressPanel,key);
                if (grid == null)
                {
                    return;
                }
                ProgressBar progressBar = grid.Children[0] as ProgressBar;
                //改为绿色
                progressBar.Background = new SolidColorBrush(Color.FromRgb(56, 62, 81));
                progressBar.Foreground = new SolidColorBrush(Color.FromRgb(0, 190, 0));
                Label rightLabel = grid.Children[2] as Label;


                if (progressBar != null && rightLabel != null)
                {
                    // With the default Maximum of 100, 45 fills 45% and shows "45%"; 120 fills the
                    // bar but the label reads "120%".
                    progressBar.Value = progress;
                    rightLabel.Content = progress.ToString() + "%";

                }
            }));
        }

        //获取含有对应key的Grid
        private static Grid GetProgressBar(StackPanel progressPanel, string name)
        {
            for (int i = 0; i < progressPanel.Children.Count; i++)
            {
                // Children that are not a Grid, such as the clear box, are skipped.
                if (progressPanel.Children[i] is Grid)
                {
                    ProgressBar progressBar = (((progressPanel.Children[i] as Grid).Children[0]) as ProgressBar);
                    // A null key throws here.
                    if (name.Equals(progressBar.Name))
                    {
                        return (progressPanel.Children[i] as Grid);
                    }
                }
            }
            return null;
        }
    }
}
