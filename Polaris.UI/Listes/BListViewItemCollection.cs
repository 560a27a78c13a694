/*
 * Wraps a BListView's base item collection so that rows are BListViewItem and can be placed in a
 * tree. Add and the one-argument AddTree both append at root level. Count, the indexer and
 * enumeration read straight from the base collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Listes
{
    // Lignes d'une BListView, à plat (Add) ou en arbre (AddTree sous un parent).
    public class BListViewItemCollection : IEnumerable
    {
        private readonly BListView _Liste;

        internal BListViewItemCollection(BListView Liste)
        {
            _Liste = Liste;
        }

        public int Count
        {
            get { return _Liste.ItemsBase.Count; }
        }

        public BListViewItem this[int Index]
        {
            get { return (BListViewItem)_Liste.ItemsBase[Index]; }
        }

        public IEnumerable<BListViewItem> ListTree
        {
            get
            {
                foreach (ListViewItem i in _Liste.ItemsBase)
                    yield return (BListViewItem)i;
            }
        }

        public void Add(BListViewItem Item)
        {
            AddTree(Item, null);
        }

        public void AddTree(BListViewItem Item)
        {
            AddTree(Item, null);
        }

        public void AddTree(BListViewItem Item, BListViewItem Parent)
        {
            int place = Count;
            Item.ParentTree = Parent;
            Item.Niveau = Parent == null ? 0 : Parent.Niveau + 1;
            if (Parent != null)
            {
                // A child goes after its parent's last descendant, found by following the last
                // child at each level; for example, a parent at 2 whose child at 3 has a child at
                // 4 puts the new row at 5.
                BListViewItem dernier = Parent;
                while (dernier.Enfants.Count > 0)
                    dernier = dernier.Enfants[dernier.Enfants.Count - 1];
                place = dernier.Index + 1;
                Parent.Enfants.Add(Item);
            }
            _Liste.Indente(Item);
            _Liste.ItemsBase.Insert(place, Item);
            // Recolours from the insertion point, since every later row has moved down by one.
            _Liste.Colore(place);
        }

        /// <summary>
        /// Only the list view is emptied; the Enfants lists of the removed rows keep their
        /// contents.
        /// </summary>
        public void Clear()
        {
            _Liste.ItemsBase.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _Liste.ItemsBase.GetEnumerator();
        }
    }
}
