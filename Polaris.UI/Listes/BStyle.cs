/*
 * Holds the colours, font and icon settings of one display style, with a separate background, text
 * colour and font for the selected state.
 */
using System.Drawing;

namespace Listes
{
    // Style d'affichage d'une ligne de liste (normal et sélectionné).
    public class BStyle
    {
        public Color BackColor = SystemColors.Window;
        public Color ForeColor = SystemColors.WindowText;
        public Color CadreColor = Color.Black;
        public Font Font = SystemFonts.DefaultFont;
        public Color SelectBackColor = SystemColors.Highlight;
        public Color SelectForeColor = SystemColors.HighlightText;
        public Font SelectFont = SystemFonts.DefaultFont;
        public string IconPackImg;
        public int IconSize;
        /// <summary>
        /// Defaults to -1, the WinForms value for no image.
        /// </summary>
        public int ImageIndex = -1;
    }
}
