/*
 * An Image whose own Source holds a color bitmap and which derives a grayscale copy of it whenever
 * that bitmap changes. The inherited Image source is switched between the two by the enabled
 * state: color at full opacity when enabled, gray at half opacity when disabled. The
 * changed-source callback rebuilds the gray copy and then reapplies the enabled-state handler, so
 * a new bitmap shows at once in the right form.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CALVATO.component
{
    public class AutoGrayImage : Image
    {
        /// <summary>
        /// Grayscale copy of Source; null while Source is null.
        /// </summary>
        BitmapSource DisabledSource;

        public AutoGrayImage()
        {
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(OnIsEnabledChanged);

        }
        void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // base.Source is the inherited Image property that is actually rendered; this.Source
            // is the separate dependency property declared below.
            if (this.IsEnabled)
            {
                base.Source = this.Source;
                this.Opacity = 1;
            }
            else
            {
                base.Source = DisabledSource;
                this.Opacity = 0.5;
            }
        }
        /// <summary>
        /// Hides Image.Source so that callers set the color bitmap here rather than the displayed
        /// image.
        /// </summary>
        public new BitmapSource Source
        {
            get
            {
                //只能使用GetValue
                return (BitmapSource)this.GetValue(SourceProperty);
            }
            set
            {
                //只能使用SetValue
                this.SetValue(SourceProperty, value);
            }
        }
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(BitmapSource), typeof(AutoGrayImage),
            new PropertyMetadata(null, OnSourceChanged));
        /// <summary>
        /// Runs on every Source change.
        /// </summary>
        static void OnSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AutoGrayImage image = sender as AutoGrayImage;
            if (null == image)
                return;

            if (null == image.Source)
                image.DisabledSource = null;
            else
            {
                // Gray8 has no alpha channel, so the gray copy loses transparency; the opacity
                // mask from the color bitmap restores the original transparent areas.
                image.DisabledSource = new FormatConvertedBitmap(image.Source, PixelFormats.Gray8, null, 0);
                image.OpacityMask = new ImageBrush(image.Source);
            }
            // The handler ignores its arguments and only reads IsEnabled, so empty event args are
            // enough to apply the new bitmaps for the current state.
            image.OnIsEnabledChanged(image, new DependencyPropertyChangedEventArgs());
        }
    }
}
