/*
 * Carries the per-column display settings of a BListView column. BListView reads ColFont and
 * ColForeColor when it colours rows, and reads CheckBox when its handle is created.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    // Colonne de BListView : police et couleur de ses cellules, case à cocher d'arbre, bulle d'aide.
    public class BColumnHeader : ColumnHeader
    {
        private BListView _ListView;

        public Font Font { get; set; }
        public Color ForeColor { get; set; } = SystemColors.ControlText;
        public Font ColFont { get; set; }
        /// <summary>
        /// Color.Empty means the column has no colour of its own, so Colore keeps the row's
        /// ForeColor; if ColFont is also null, Colore skips the column entirely.
        /// </summary>
        public Color ColForeColor { get; set; } = Color.Empty;
        public Font SFont { get; set; }
        public string IconPackImg { get; set; }
        public Rectangle MargeColumn { get; set; }
        public bool CheckBox { get; set; }
        public string InfoToolTip { get; set; }

        /// <summary>
        /// The getter prefers the list the header actually belongs to, cast to BListView, and falls
        /// back to the value assigned through the setter.
        /// </summary>
        public new BListView ListView
        {
            get { return base.ListView as BListView ?? _ListView; }
            set { _ListView = value; }
        }
    }
}
