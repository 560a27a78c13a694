using System.Collections.Generic;
using System.Windows.Forms;

namespace Listes
{
    // Ligne de BListView faite de cellules (data) ; dans un arbre, elle a un parent et des enfants.
    public class BListViewItem : ListViewItem
    {
        public readonly BListViewModule[] data;
        public readonly List<BListViewItem> Enfants = new List<BListViewItem>();

        public BListViewItem(params BListViewModule[] data)
        {
            this.data = data;
            for (int i = 0; i < data.Length; i++)
            {
                if (i == 0)
                    Text = data[0].Text;
                else
                    SubItems.Add(data[i].Text);
            }
        }

        public BListViewItem ParentTree { get; internal set; }
        public int Niveau { get; internal set; }

        // Coche (ou décoche) la ligne et toute sa descendance.
        public CheckState CheckTree
        {
            get { return data.Length > 0 ? data[0].Check : CheckState.Unchecked; }
            set
            {
                if (data.Length > 0)
                    data[0].Check = value;
                Checked = value == CheckState.Checked;
                foreach (BListViewItem enfant in Enfants)
                    enfant.CheckTree = value;
            }
        }
    }
}
