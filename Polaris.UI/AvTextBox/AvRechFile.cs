/*
 * Drop-down for choosing one record of the shop or currency table. It shows "number - name" and
 * keeps the number as text in Choix, "" when nothing is chosen. The rows are read from the
 * database each time the handle is created, and the current Choix is then selected again, so a
 * value can be assigned before the list is loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LienSGBDM;
using RepGestionSQL;

namespace AvTextBox
{
    // Choix d'une fiche d'une table (numéro et nom) ; Choix = numéro choisi, "" sans choix.
    public class AvRechFile : ZalvarenControl.VUserControl
    {
        public enum table
        {
            Magasin,
            Monnaie,
        }

        /// <summary>
        /// DropDownList forbids typing, so only listed records can be chosen.
        /// </summary>
        private readonly ComboBox _Liste = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private string _Choix = "";

        public table TableToUse { get; set; }
        public Size FormSize { get; set; }
        // Numéro écarté de la liste.
        public string IgnoreRef { get; set; } = "";
        public int MaxLength { get; set; }

        // Numéro choisi, null sans choix.
        public long? NextGenChoix
        {
            // Converts the stored text to a number; "" gives null.
            get { return _Choix == "" ? (long?)null : Convert.ToInt64(_Choix); }
            set { Choix = value == null ? "" : value.ToString(); }
        }

        // Signale (en rouge) une saisie obligatoire restée vide ; vrai si un choix est fait.
        public bool CheckMustExist(bool Obligatoire)
        {
            // Example: a required choice left empty returns false and turns the background pink;
            // an optional one always returns true with the normal background.
            bool ok = !Obligatoire || _Choix != "";
            _Liste.BackColor = ok ? SystemColors.Window : Color.MistyRose;
            return ok;
        }

        public AvRechFile()
        {
            Controls.Add(_Liste);
            _Liste.SelectedIndexChanged += delegate
            {
                // Clearing the selection leaves the previous Choix unchanged.
                if (_Liste.SelectedItem != null)
                    _Choix = ((KeyValuePair<string, string>)_Liste.SelectedItem).Key;
            };
            // Items are key/value pairs: the key is the number and the value is the displayed
            // label.
            _Liste.Format += (s, e) => e.Value = ((KeyValuePair<string, string>)e.ListItem).Value;
        }

        public string Choix
        {
            get { return _Choix; }
            set
            {
                _Choix = value ?? "";
                Selectionne();
            }
        }

        private void Selectionne()
        {
            // Selects the first item whose key equals Choix.
            _Liste.SelectedItem = _Liste.Items.Cast<KeyValuePair<string, string>>().FirstOrDefault(kv => kv.Key == _Choix);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // No query runs in design mode or without a database URL, so the list stays empty.
            if (Parametre.Params.DesignMode || SGBDM.ListeConnexions.DbURL == null)
                return;
            List<KeyValuePair<string, string>> lignes = new List<KeyValuePair<string, string>>();
            // Monnaie reads currencies ordered by label; any other value reads shops that are not
            // in quarantine, ordered by name.
            new SQLDirectReader(SGBDM.ListeConnexions, TableToUse == table.Monnaie ? "SELECT no_monnaies, libelle FROM monnaies ORDER BY libelle" : "SELECT no_magasin, nom FROM magasin WHERE quarantaine = 0 ORDER BY nom").OnData((r, res) =>
            {
                // The key is column 0 as text and the label is "number - name", so 12 and Paris
                // give "12 - Paris".
                while (res.DataReader.Read())
                    lignes.Add(new KeyValuePair<string, string>(Convert.ToString(res.DataReader.GetValue(0)), res.DataReader.GetValue(0) + " - " + res.DataReader.GetValue(1)));
            }).Execute();
            _Liste.Items.Clear();
            // IgnoreRef is compared with the key text, which leaves out that one record.
            _Liste.Items.AddRange(lignes.Where(kv => kv.Key != IgnoreRef).Cast<object>().ToArray());
            Selectionne();
        }
    }
}
