/*
 * Covers every monitor with a half-transparent black topmost form on which a left-button drag
 * marks a rectangle. Mouse down starts a drag, and each move rebuilds the rectangle and repaints
 * its red outline. A mouse up with a non-empty rectangle stores it, in screen coordinates, in the
 * static rectSelected; finish then hides the form and raises formScreenSelectReturnedEvent. Esc
 * goes through finish the same way without touching rectSelected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CALVATO.component
{
    /// <summary>
    /// A half-transparent form over the whole screen on which the user drags the region to
    /// stream. It is hidden, not closed, so Page_Live can show the same instance again.
    /// </summary>
    public class ScreenSelect : Form
    {
        /// <summary>
        /// The last region picked, in screen coordinates; Esc keeps the previous one.
        /// </summary>
        public static Rectangle rectSelected = Rectangle.Empty;
        public event Page_Live.FormReturned formScreenSelectReturnedEvent;

        private bool isDragging = false;
        private Point downPoint = Point.Empty;
        private Rectangle dragRect = Rectangle.Empty;

        public ScreenSelect()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            // The client area starts at the virtual screen's origin, which can be negative when a
            // monitor lies left of or above the primary. For this reason the dragged rectangle
            // goes through RectangleToScreen before it is stored.
            Bounds = SystemInformation.VirtualScreen;
            TopMost = true;
            ShowInTaskbar = false;
            Opacity = 0.5;
            BackColor = Color.Black;
            Cursor = Cursors.Cross;
            KeyPreview = true;
            // Double buffering keeps the overlay from flickering, since every mouse move calls
            // Invalidate.
            DoubleBuffered = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                isDragging = true;
                downPoint = e.Location;
                dragRect = Rectangle.Empty;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                // Min and Max make the rectangle valid whichever way the drag runs. A press at
                // (200,150) with the mouse now at (100,300) gives left 100, top 150, width 100 and
                // height 150.
                dragRect = Rectangle.FromLTRB(System.Math.Min(downPoint.X, e.X), System.Math.Min(downPoint.Y, e.Y),
                    System.Math.Max(downPoint.X, e.X), System.Math.Max(downPoint.Y, e.Y));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!isDragging) return;
            isDragging = false;
            // A click without movement leaves dragRect empty. The form then stays open, and
            // rectSelected keeps its earlier value.
            if (dragRect.Width > 0 && dragRect.Height > 0)
            {
                rectSelected = RectangleToScreen(dragRect);
                finish();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                // Clearing the flag drops a drag in progress, so a mouse up that comes later
                // returns at once.
                isDragging = false;
                finish();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isDragging && dragRect.Width > 0 && dragRect.Height > 0)
            {
                using (Pen pen = new Pen(Color.Red, 2))
                {
                    e.Graphics.DrawRectangle(pen, dragRect);
                }
            }
        }

        private void finish()
        {
            // Clearing the rectangle means nothing of this drag carries into the next time the
            // form is shown.
            dragRect = Rectangle.Empty;
            Hide();
            // The event is raised after Hide, so handlers find the form already hidden and
            // rectSelected already updated.
            formScreenSelectReturnedEvent?.Invoke();
        }
    }
}
