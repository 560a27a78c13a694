/*
 * Edits one category of a FilterComponent at a time in a single row of controls. Choosing a
 * category loads its values into the text box and clears the modified flag; typing or toggling
 * Exclure sets that flag again. Appliquer writes the edit back only when the flag is set,
 * invalidates the filter, and then rebuilds the summary of every non-empty category. The Calculer
 * button only raises the Calculer event; calling Appliquer is left to the owner.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Filters;
using Filters.Extractor;

namespace Listes.Extraction
{
    // Saisie d'un filtre d'extraction : une catégorie, ses numéros (séparés par ';' ou ','), retenus ou exclus.
    // Appliquer reporte la saisie modifiée dans le filtre ; le résumé montre le filtre en vigueur.
    public class PanneauFiltre : Panel
    {
        private readonly FilterComponent _Filtre;
        private readonly ComboBox _Categorie = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
        private readonly TextBox _Valeurs = new TextBox { Width = 200 };
        private readonly CheckBox _Exclure = new CheckBox { Text = LoadResources.LoadPack.Translate("Exclure"), AutoSize = true };
        private readonly Button _Calculer = new Button { Text = LoadResources.LoadPack.Translate("Calculer"), AutoSize = true };
        private readonly Label _Resume = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private bool _Modifie;

        public event EventHandler Calculer;

        public PanneauFiltre(FilterComponent Filtre)
        {
            _Filtre = Filtre;
            Height = 32;
            FlowLayoutPanel ligne = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            ligne.Controls.AddRange(new Control[] { _Categorie, _Valeurs, _Exclure, _Calculer, _Resume });
            Controls.Add(ligne);
            // Only entries that have a Category are offered.
            _Categorie.Items.AddRange(Filtre.RAWFilter.Where(f => f.Value.Category != null).Select(f => (object)f.Key).ToArray());
            _Categorie.SelectedIndexChanged += delegate { Affiche(); };
            _Valeurs.TextChanged += delegate { _Modifie = true; };
            _Exclure.CheckedChanged += delegate { _Modifie = true; };
            _Calculer.Click += delegate { Calculer?.Invoke(this, EventArgs.Empty); };
            // Selecting the first category fires SelectedIndexChanged, so Affiche fills the fields
            // before Appliquer runs; with no categories, only the summary is built.
            if (_Categorie.Items.Count > 0)
                _Categorie.SelectedIndex = 0;
            Appliquer();
        }

        private void Affiche()
        {
            Filter f = _Filtre[(string)_Categorie.SelectedItem];
            // Values are sorted as text, so 7, 12 and 40 show as 12;40;7.
            _Valeurs.Text = string.Join(";", f.Datas.Keys.OrderBy(k => k));
            // The box is ticked only when there is at least one value and all of them are
            // excluded; a mix of modes shows unticked, and applying that edit makes every value
            // Include.
            _Exclure.Checked = !f.Datas.IsEmpty && f.Datas.Values.All(m => m == Filter.FilterMode.Exclude);
            // Reset last, because filling the fields above fired the handlers that set the flag.
            _Modifie = false;
        }

        public void Appliquer()
        {
            if (_Modifie && _Categorie.SelectedItem != null)
            {
                Filter f = _Filtre[(string)_Categorie.SelectedItem];
                f.Datas.Clear();
                // Spaces also separate values and empty entries are dropped, so "3; ;5" gives 3
                // and 5, and an empty box clears the category. The single Exclure tick applies to
                // every value.
                foreach (string v in _Valeurs.Text.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    f.Datas[v] = _Exclure.Checked ? Filter.FilterMode.Exclude : Filter.FilterMode.Include;
                _Filtre.Invalidate();
                _Modifie = false;
            }
            // Produces, for example, "A : 3, sauf 5" for category A with 3 included and 5
            // excluded; categories are joined with " ; ".
            string resume = string.Join(" ; ", _Filtre.RAWFilter.Where(f => !f.Value.Datas.IsEmpty)
                .Select(f => f.Key + " : " + string.Join(", ", f.Value.Datas.OrderBy(d => d.Key).Select(d => (d.Value == Filter.FilterMode.Exclude ? "sauf " : "") + d.Key))));
            _Resume.Text = resume == "" ? LoadResources.LoadPack.Translate("Aucun filtre") : resume;
        }
    }
}
