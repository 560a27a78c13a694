/*
 * Fills the whole client area with a linear gradient whose direction follows the control's shape,
 * repainting when a colour or the size changes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Trait de séparation en dégradé de ColorStart à ColorEnd.
    public class VSeparator : Control
    {
        private Color _ColorStart = SystemColors.ControlDark;
        private Color _ColorEnd = SystemColors.Control;

        public VSeparator()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            // Kept out of the Tab order; the default 100×2 size paints a horizontal line.
            TabStop = false;
            Size = new Size(100, 2);
        }

        public Color ColorStart
        {
            get { return _ColorStart; }
            set { _ColorStart = value; Invalidate(); }
        }

        public Color ColorEnd
        {
            get { return _ColorEnd; }
            set { _ColorEnd = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // LinearGradientBrush throws on an empty rectangle, so a zero-sized separator paints
            // nothing.
            if (Width <= 0 || Height <= 0)
                return;
            // Angle 0 runs left to right when width is at least height; a taller control gets 90,
            // top to bottom.
            using (LinearGradientBrush b = new LinearGradientBrush(ClientRectangle, _ColorStart, _ColorEnd, Width >= Height ? 0f : 90f))
                e.Graphics.FillRectangle(b, ClientRectangle);
        }
    }
}
