using System;
using System.Collections.Generic;

namespace Listes
{
    // Lignes dont la case à cocher vient de changer.
    public class EventArgsCheckBox : EventArgs
    {
        public readonly List<BListViewItem> Items;

        public EventArgsCheckBox(List<BListViewItem> Items)
        {
            this.Items = Items;
        }
    }
}
