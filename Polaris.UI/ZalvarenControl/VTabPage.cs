/*
 * Hide records the page's index before removing it, and Show inserts the page back at that index.
 */
using System;
using System.Windows.Forms;

namespace ZalvarenControl
{
    // Onglet qui peut être retiré de son VTabControl puis remis à sa place.
    public class VTabPage : TabPage
    {
        private int _Place = -1;

        public void Show(VTabControl TabControl)
        {
            if (TabControl.TabPages.Contains(this))
                return;
            // Falls back to appending in three cases: the page was never hidden, it was hidden
            // while absent (index -1), or the index now lies past the end. A page hidden at 2
            // returns to 2 unless fewer than two pages remain.
            if (_Place < 0 || _Place > TabControl.TabPages.Count)
                TabControl.TabPages.Add(this);
            else
                TabControl.TabPages.Insert(_Place, this);
        }

        public void Hide(VTabControl TabControl)
        {
            _Place = TabControl.TabPages.IndexOf(this);
            if (_Place >= 0)
                TabControl.TabPages.Remove(this);
        }
    }
}
