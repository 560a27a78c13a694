/*
 * Paints each item itself when the list runs in an owner-draw mode, choosing colours by row parity
 * and selection state, then lets the base raise DrawItem.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Liste déroulante ; dessinée par le contrôle (DrawMode), ses lignes alternent deux couleurs.
    public class VComboBox : ComboBox
    {
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // An index of -1 comes with no item, so nothing is painted here and only the DrawItem
            // handlers run.
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                bool choisie = (e.State & DrawItemState.Selected) != 0;
                bool paire = e.Index % 2 == 0;
                // Rows 0, 2, 4 use the ligne1 colours and odd rows use ligne2, with selection
                // overriding both. All four default to the window colours, so rows alternate only
                // once they are set.
                Color fond = choisie ? SystemColors.Highlight : paire ? BackColor_ligne1 : BackColor_ligne2;
                Color texte = choisie ? SystemColors.HighlightText : paire ? ForeColor_ligne1 : ForeColor_ligne2;
                using (SolidBrush b = new SolidBrush(fond))
                    e.Graphics.FillRectangle(b, e.Bounds);
                // GetItemText applies formatting, so subclasses such as AvComboBoxEnum show their
                // formatted text.
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, texte,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                e.DrawFocusRectangle();
            }
            base.OnDrawItem(e);
        }
    }
}
