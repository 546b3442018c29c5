/*
 * Draws a round gauge whose needle points at CurrentValue degrees. CurrentValue is a dependency
 * property registered with AffectsRender, so setting it makes WPF call OnRender again and the
 * needle is redrawn. OnRender sizes the circle to the smaller side of the control and draws the
 * needle from the centre.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CALVATO.component
{
    /// <summary>
    /// A circle with a needle at CurrentValue degrees: 0 at the top, growing clockwise.
    /// </summary>
    public class CircularGaugeControl : UserControl
    {
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register(
                "CurrentValue", typeof(double), typeof(CircularGaugeControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender)
            );

        public double CurrentValue {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // One pixel is taken off so the 2-pixel rim stays inside the control. A control 2
            // pixels wide or less gives a radius of 0 or below, and nothing is drawn.
            double radius = Math.Min(ActualWidth, ActualHeight) / 2 - 1;
            if (radius <= 0) return;
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            // The transparent fill lets the whole circle take mouse clicks.
            drawingContext.DrawEllipse(Brushes.Transparent, new Pen(Brushes.Gray, 2), center, radius, radius);
            double angle = CurrentValue * Math.PI / 180;
            // Sin gives X and minus Cos gives Y, because screen Y grows downward. This puts 0 at
            // the top and turns clockwise. At 90 the tip is 0.9·radius right of centre at the same
            // height; at 180 it is 0.9·radius straight below.
            Point tip = new Point(center.X + radius * 0.9 * Math.Sin(angle), center.Y - radius * 0.9 * Math.Cos(angle));
            drawingContext.DrawLine(new Pen(Brushes.Red, 3), center, tip);
        }
    }
}
