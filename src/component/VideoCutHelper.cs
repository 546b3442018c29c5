/*
 * A borderless form laid over the video that lets the user drag out a square selection. The first
 * left click while the video plays raises beginSelectEvent, which pauses playback and clears
 * isStart, so the same click starts the drag. The screen pixels under the form are captured as a
 * frozen frame. Mouse moves then redraw that frame with a red square. The square is kept in the
 * static CatchRect, which VideoCut reads on save, and its bounds come from VideoCut's static
 * display size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CALVATO.component
{
    public delegate void BeginSelect();
    public partial class VideoCutHelper : Form
    {
        /// <summary>
        /// True only between a left-button press while paused and the next left-button release.
        /// </summary>
        private bool CatchStart = false;
        private Point DownPoint = Point.Empty;
        /// <summary>
        /// Frozen copy of the screen under the form; replaced only when isNewCut is set.
        /// </summary>
        private Bitmap originBmp;
        /// <summary>
        /// Static, so it is shared by every instance and keeps the last square after the mouse is
        /// released.
        /// </summary>
        public static Rectangle CatchRect = Rectangle.Empty;
        public bool isStart = false;
        public bool isNewCut = true;
        public event BeginSelect beginSelectEvent;    //定义一个事件

        public VideoCutHelper()
        {
            InitializeComponent();
        }

        private void VideoCutHelper_Load(object sender, EventArgs e)
        {
            // Double buffering reduces flicker when the form is repainted.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }

        private void VideoCutHelper_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.isStart)
            {
                // VideoCut's handler pauses playback and sets isStart to false, so the check below
                // passes within this same click.
                beginSelectEvent();
            }
            if (e.Button == MouseButtons.Left && !this.isStart)
            {
                CatchStart = true;
                DownPoint = new Point(e.X, e.Y);
                CatchRect = new Rectangle(DownPoint, new Size(0, 0));
                if (this.isNewCut)
                {
                    originBmp?.Dispose();
                    // The capture has the form's size and starts at its on-screen top-left corner.
                    originBmp = new Bitmap(this.Width, this.Height);
                    Graphics g = Graphics.FromImage(originBmp);
                    g.CopyFromScreen(this.PointToScreen(Point.Empty), Point.Empty, originBmp.Size);
                    g.Dispose();
                    isNewCut = false;
                }
                this.BackgroundImage = originBmp;
            }
        }

        private void VideoCutHelper_MouseMove(object sender, MouseEventArgs e)
        {
            if (CatchStart)
            {
                // The square's side is the horizontal drag distance only. Because of Abs, dragging
                // left also grows the square rightward from the press point.
                int len = Math.Abs(e.X - DownPoint.X);
                // Moves that would push the square past the displayed video are ignored and the
                // last size is kept. Example: a press at x=600 with endWidth 665 rejects any len
                // above 65.
                if (len + DownPoint.X > VideoCut.endWidth || len + DownPoint.Y > VideoCut.endHeight)
                {
                    return;
                }

                CatchRect.Width = len;
                CatchRect.Height = len;

                // Drawing on a clone leaves the frozen frame unmarked, so every move redraws from
                // a clean image.
                Bitmap boardBmp = (Bitmap)originBmp.Clone();
                Graphics g = Graphics.FromImage(boardBmp);
                Pen pen = new Pen(Color.Red, 2);
                g.DrawRectangle(pen, CatchRect);
                g.Dispose();
                pen.Dispose();
                // Painting straight to the window shows the square at once without a repaint; the
                // BackgroundImage stays unmarked.
                Graphics graphics = this.CreateGraphics();
                graphics.DrawImage(boardBmp, new Point(0, 0));
                graphics.Dispose();
                boardBmp.Dispose();
            }
        }

        private void VideoCutHelper_MouseUp(object sender, MouseEventArgs e)
        {
            // Ends dragging but leaves CatchRect as drawn for saving.
            if (e.Button == MouseButtons.Left)
            {
                CatchStart = false;
            }
        }
    }
}
