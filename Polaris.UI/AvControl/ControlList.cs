/*
 * Extends the checked list with Haut and Bas buttons that move the selected item one place; the
 * buttons stay hidden until ActiveSorting is called. Setting Order puts the given values first, in
 * the given order, followed by the remaining items, and checks only the given values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AvControl
{
    // Liste à cocher dont l'ordre se règle (ActiveSorting) ; Order = valeurs cochées dans l'ordre affiché.
    public class ControlList : ControlListSansOrdre
    {
        private readonly FlowLayoutPanel _Boutons = new FlowLayoutPanel();

        public ControlList()
        {
            _Boutons.Dock = DockStyle.Right;
            _Boutons.FlowDirection = FlowDirection.TopDown;
            _Boutons.Width = 52;
            _Boutons.Visible = false;
            Button haut = new Button { Text = "Haut", Width = 48 };
            Button bas = new Button { Text = "Bas", Width = 48 };
            haut.Click += delegate { Deplace(-1); };
            bas.Click += delegate { Deplace(1); };
            _Boutons.Controls.Add(haut);
            _Boutons.Controls.Add(bas);
            Controls.Add(_Boutons);
            // Docking follows z-order, so the list is brought to front last and fills the space
            // left by the right-docked buttons.
            _Boutons.BringToFront();
            _Liste.BringToFront();
        }

        public void ActiveSorting()
        {
            _Boutons.Visible = true;
        }

        public IList Order
        {
            get { return RawValue; }
            set
            {
                List<object> tous = _Liste.Items.Cast<object>().ToList();
                // Values that are not among the items are dropped, and null means none. Example:
                // items A, B, C, D and value C, X, A give the order C, A, so the list becomes C,
                // A, B, D with C and A checked.
                List<object> ordre = value == null ? new List<object>() : value.Cast<object>().Where(tous.Contains).ToList();
                _Liste.Items.Clear();
                foreach (object o in ordre.Concat(tous.Except(ordre)))
                    _Liste.Items.Add(o);
                RawValue = ordre;
            }
        }

        private void Deplace(int Sens)
        {
            // Nothing moves when there is no selection or the target is past either end, for
            // example Haut on the first item.
            int i = _Liste.SelectedIndex, j = i + Sens;
            if (i < 0 || j < 0 || j >= _Liste.Items.Count)
                return;
            object o = _Liste.Items[i];
            // The check state is read before RemoveAt because removing the item loses it.
            bool coche = _Liste.GetItemChecked(i);
            _Liste.Items.RemoveAt(i);
            _Liste.Items.Insert(j, o);
            _Liste.SetItemChecked(j, coche);
            _Liste.SelectedIndex = j;
        }
    }
}
