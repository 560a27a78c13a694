/*
 * Shows a checked list of values under an optional title. Each item is displayed through
 * Libelles.Libelle while the item itself stays the value. RawValue matches items by equality and
 * Value matches them by their text. While RawValue sets the boxes it raises the _EnChargement
 * flag, so CheckChanged reports only changes made by the user.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using ZalvarenControl;

namespace AvControl
{
    // Liste de valeurs à cocher sous un titre ; RawValue = valeurs cochées.
    public class ControlListSansOrdre : VUserControl
    {
        protected readonly Label _Titre = new Label();
        protected readonly CheckedListBox _Liste = new CheckedListBox();
        private bool _EnChargement;

        public event EventHandler CheckChanged;

        public ControlListSansOrdre()
        {
            _Titre.Dock = DockStyle.Top;
            _Titre.Height = 18;
            _Titre.Visible = false;
            _Liste.Dock = DockStyle.Fill;
            _Liste.CheckOnClick = true;
            _Liste.IntegralHeight = false;
            _Liste.FormattingEnabled = true;
            _Liste.Format += delegate (object sender, ListControlConvertEventArgs e) { e.Value = Libelles.Libelle(e.ListItem); };
            _Liste.ItemCheck += Liste_ItemCheck;
            // The adding order matters for docking: the title, added last, is docked at the top
            // first, and the list fills what remains.
            Controls.Add(_Liste);
            Controls.Add(_Titre);
        }

        public string Title
        {
            get { return _Titre.Text; }
            set
            {
                _Titre.Text = value ?? "";
                // A null or empty title hides the label.
                _Titre.Visible = _Titre.Text != "";
            }
        }

        public void SetDatas(IEnumerable Datas)
        {
            // Replaces every item, so all boxes end up unchecked.
            _Liste.Items.Clear();
            foreach (object o in Datas)
                _Liste.Items.Add(o);
        }

        public IList RawValue
        {
            // Returns a new array of the checked items in display order, not a live view.
            get { return _Liste.CheckedItems.Cast<object>().ToArray(); }
            set
            {
                _EnChargement = true;
                try
                {
                    // Each item is checked exactly when value contains it, and null unchecks all.
                    // The finally block clears the flag even if a check throws.
                    for (int i = 0; i < _Liste.Items.Count; i++)
                        _Liste.SetItemChecked(i, value != null && value.Contains(_Liste.Items[i]));
                }
                finally
                {
                    _EnChargement = false;
                }
            }
        }

        // Les valeurs cochées par leur nom, séparées par des ";".
        public string Value
        {
            get { return string.Join(";", _Liste.CheckedItems.Cast<object>()); }
            set
            {
                // Empty names are skipped, so "A;;C" gives A and C, and null or "" unchecks
                // everything. Items are compared through Convert.ToString.
                string[] noms = (value ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                RawValue = _Liste.Items.Cast<object>().Where(o => noms.Contains(Convert.ToString(o))).ToArray();
            }
        }

        private void Liste_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_EnChargement || CheckChanged == null)
                return;
            // ItemCheck précède le changement : l'avis part une fois la case changée.
            if (IsHandleCreated)
                BeginInvoke((Action)(() => CheckChanged(this, EventArgs.Empty)));
            else
                CheckChanged(this, EventArgs.Empty);
        }
    }
}
