/*
 * OnMeasureItem sizes and OnDrawItem paints an item only when OwnerDraw is set, and both take the
 * separator branch for the text "-". The left bar takes its colour from the owning VContextMenu.
 * Items placed in any other menu get a dark system colour instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Entrée de menu ; avec OwnerDraw elle se dessine : barre de couleur, image, texte ("-" = séparateur).
    public class VMenuItem : MenuItem
    {
        /// <summary>
        /// Width of the left bar; measuring, icon centring and the text offset all derive from it.
        /// </summary>
        private const int LargeurBarre = 24;

        public VMenuItem()
        {
        }

        public VMenuItem(string Text)
            : base(Text)
        {
        }

        public string ImageFromIconPack { get; set; }
        public Image Image { get; set; }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            if (Text == "-")
                e.ItemHeight = 5;
            else
            {
                Size s = Size.Ceiling(e.Graphics.MeasureString(Text, SystemInformation.MenuFont));
                // At least 22 px tall. A text measuring 80×15 gives a height of 22 and a width of
                // 80 + 24 + 40 = 144.
                e.ItemHeight = Math.Max(22, s.Height + 6);
                e.ItemWidth = s.Width + LargeurBarre + 40;
            }
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Null for items that are not inside a context menu, or that sit inside a context menu
            // of another type.
            VContextMenu menu = GetContextMenu() as VContextMenu;
            Rectangle barre = new Rectangle(e.Bounds.X, e.Bounds.Y, LargeurBarre, e.Bounds.Height);
            // A disabled item never shows the selection highlight.
            bool choisie = (e.State & DrawItemState.Selected) != 0 && Enabled;
            e.Graphics.FillRectangle(choisie ? SystemBrushes.Highlight : SystemBrushes.Menu, e.Bounds);
            using (SolidBrush b = new SolidBrush(menu != null ? menu.ColorBar : SystemColors.ControlDark))
                e.Graphics.FillRectangle(b, barre);
            if (Text == "-")
            {
                int y = e.Bounds.Y + e.Bounds.Height / 2;
                e.Graphics.DrawLine(SystemPens.ControlDark, barre.Right + 2, y, e.Bounds.Right - 2, y);
            }
            else
            {
                if (Image != null)
                    e.Graphics.DrawImage(Image, barre.X + (LargeurBarre - 16) / 2, barre.Y + (barre.Height - 16) / 2, 16, 16);
                Rectangle zone = new Rectangle(barre.Right + 6, e.Bounds.Y, e.Bounds.Width - LargeurBarre - 6, e.Bounds.Height);
                Color texte = !Enabled ? SystemColors.GrayText : choisie ? SystemColors.HighlightText : SystemColors.MenuText;
                TextRenderer.DrawText(e.Graphics, Text, SystemInformation.MenuFont, zone, texte, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            }
            base.OnDrawItem(e);
        }
    }
}
