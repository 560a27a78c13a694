/*
 * Extends the details-view ListView with alternating row colours, per-column fonts and colours,
 * and a tree of BListViewItem rows whose checks spread to their descendants. Rows come in through
 * the Items wrapper, which indents them, inserts them into the base collection and recolours from
 * the insertion point on. OnItemChecked gathers the rows whose stored state will change, pushes
 * the new state down the tree under the _EnCoche guard, then raises EvCheckBoxChange with that
 * list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Listes
{
    // Liste en colonnes : lignes de couleurs alternées, arbre indenté, cases à cocher propagées aux enfants.
    public class BListView : ListView
    {
        public delegate void PSelectedIndexChanged(object sender, EventArgs e);

        /// <summary>
        /// Hides the ListView event; OnSelectedIndexChanged raises it after the base handlers have
        /// run.
        /// </summary>
        public new event PSelectedIndexChanged SelectedIndexChanged;
        public event EventHandler<EventArgsCheckBox> EvCheckBoxChange;

        private readonly BListViewItemCollection _Items;
        private bool _Metro;
        private int _Tailleligne;
        /// <summary>
        /// True while CheckTree propagates, so the ItemChecked events raised for each descendant
        /// return at once instead of starting another propagation.
        /// </summary>
        private bool _EnCoche;

        public BListView()
        {
            View = View.Details;
            FullRowSelect = true;
            GridLines = true;
            HideSelection = false;
            _Items = new BListViewItemCollection(this);
        }

        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;
        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;
        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;
        public Color ColorDisable { get; set; } = SystemColors.GrayText;
        public Color ColorFondTotal { get; set; } = SystemColors.Window;
        public Color ColorTotal { get; set; } = SystemColors.WindowText;
        public Color ColorGrille { get; set; } = Color.LightGray;
        public Color ColorPreSelectFond { get; set; } = SystemColors.Window;
        public Color ColorSelectContour { get; set; } = SystemColors.Highlight;
        public Color ColorSelectFond { get; set; } = SystemColors.Highlight;
        public int TailleHeader { get; set; }
        public int TailleSupHeader { get; set; }
        public BColumnHeader TreeColumn { get; set; }

        public int Tailleligne
        {
            get { return _Tailleligne; }
            set
            {
                // A positive height installs a new 1-pixel-wide image list, and ListView sizes its
                // rows from that image height, so 24 gives rows 24 pixels tall; zero or a negative
                // value leaves the current image list in place.
                _Tailleligne = value;
                if (value > 0)
                    SmallImageList = new ImageList { ImageSize = new Size(1, value) };
            }
        }

        public bool HeaderCliquable
        {
            get { return HeaderStyle == ColumnHeaderStyle.Clickable; }
            set { HeaderStyle = value ? ColumnHeaderStyle.Clickable : ColumnHeaderStyle.Nonclickable; }
        }

        public bool Metro
        {
            get { return _Metro; }
            set
            {
                _Metro = value;
                BorderStyle = value ? BorderStyle.None : BorderStyle.Fixed3D;
            }
        }

        public new BListViewItemCollection Items
        {
            get { return _Items; }
        }

        /// <summary>
        /// Gives BListViewItemCollection the real base collection behind the hiding Items property.
        /// </summary>
        internal ListViewItemCollection ItemsBase
        {
            get { return base.Items; }
        }

        // Index de la première ligne choisie, -1 sans choix.
        public int Selected
        {
            get
            {
                foreach (int i in SelectedIndices)
                    return i;
                return -1;
            }
        }

        internal void Indente(BListViewItem Item)
        {
            // Indentation goes into TreeColumn only when that column belongs to the list (Index >=
            // 0); otherwise it goes into the first column.
            int col = TreeColumn != null && TreeColumn.Index >= 0 ? TreeColumn.Index : 0;
            // Builds the text from the cell's original text in data, so re-indenting never stacks
            // spaces; level 2 gives eight leading spaces, and root rows keep their text unchanged.
            if (Item.Niveau > 0 && col < Item.SubItems.Count && col < Item.data.Length)
                Item.SubItems[col].Text = new string(' ', 4 * Item.Niveau) + Item.data[col].Text;
        }

        // Couleurs alternées à partir de la ligne Depuis, police et couleur propres aux colonnes.
        internal void Colore(int Depuis)
        {
            // Parity is recomputed from Depuis to the end because an insertion shifts every later
            // row by one; for example, after inserting at 3, the row that was odd at 3 is now even
            // at 4 and takes the ligne1 colours.
            for (int i = Depuis; i < base.Items.Count; i++)
            {
                ListViewItem item = base.Items[i];
                bool paire = i % 2 == 0;
                item.BackColor = paire ? BackColor_ligne1 : BackColor_ligne2;
                item.ForeColor = paire ? ForeColor_ligne1 : ForeColor_ligne2;
                foreach (ColumnHeader c in Columns)
                {
                    BColumnHeader bc = c as BColumnHeader;
                    if (bc == null || c.Index >= item.SubItems.Count || (bc.ColFont == null && bc.ColForeColor.IsEmpty))
                        continue;
                    // Subitem colours and fonts only show once row style is off, which is why the
                    // subitem's background is copied from the row explicitly.
                    item.UseItemStyleForSubItems = false;
                    ListViewItem.ListViewSubItem s = item.SubItems[c.Index];
                    s.BackColor = item.BackColor;
                    s.ForeColor = bc.ColForeColor.IsEmpty ? item.ForeColor : bc.ColForeColor;
                    if (bc.ColFont != null)
                        s.Font = bc.ColFont;
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Any column flagged CheckBox turns on check boxes for the whole list before the base
            // handle setup; Colore(0) then styles rows that were added before the handle existed.
            foreach (ColumnHeader c in Columns)
                if (c is BColumnHeader && ((BColumnHeader)c).CheckBox)
                    CheckBoxes = true;
            base.OnHandleCreated(e);
            Colore(0);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            BListViewItem item = e.Item as BListViewItem;
            // Skips nested events raised during propagation, plain ListViewItems, and rows without
            // cells.
            if (_EnCoche || item == null || item.data.Length == 0)
                return;
            CheckState etat = item.Checked ? CheckState.Checked : CheckState.Unchecked;
            // CheckTree stores data[0].Check before it sets Checked, so a change made through
            // CheckTree stops here and raises no EvCheckBoxChange.
            if (item.data[0].Check == etat)
                return;
            List<BListViewItem> changees = new List<BListViewItem>();
            // The list is built before propagation because Changees compares against the old
            // stored states; afterwards every row would already match.
            Changees(item, etat, changees);
            _EnCoche = true;
            try
            {
                item.CheckTree = etat;
            }
            finally
            {
                _EnCoche = false;
            }
            if (EvCheckBoxChange != null)
                EvCheckBoxChange(this, new EventArgsCheckBox(changees));
        }

        /// <summary>
        /// Walks depth-first, parent before children, and leaves out rows already in the target
        /// state, so the event lists only real changes.
        /// </summary>
        private static void Changees(BListViewItem Item, CheckState Etat, List<BListViewItem> Liste)
        {
            if (Item.data.Length > 0 && Item.data[0].Check != Etat)
                Liste.Add(Item);
            foreach (BListViewItem enfant in Item.Enfants)
                Changees(enfant, Etat, Liste);
        }
    }
}
