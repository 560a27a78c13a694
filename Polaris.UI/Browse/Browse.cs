/*
 * Shows the rows of a SQL query built from its columns, reading them in the background through a
 * Traitment before filling the view. For each row it keeps a reference, the first selected value,
 * in _Refs, and the SqlAddColSelect values in _Custom, both indexed like the rows. The bound
 * buttons and double-click open a record form built from TypeFormSaisie to create, modify, clone,
 * delete or pick a row. After a validated form or a deletion the list is read again. Create, open
 * and delete first check rights through Autorise, and a new reading cancels the one in progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using IOLicence;
using LienSGBDM;
using Listes;
using RepCommon;
using RepGestionSQL;

namespace Browse
{
    // Liste SQL : SELECT du champ de référence, des ChampSQL des colonnes et de SqlAddColSelect, FROM SqlAddTable WHERE SqlAddWhere.
    // Ses boutons (BCreer, BModifier, BClone, BSupprimer, BSelect) ouvrent la fiche TypeFormSaisie ("Type, Assembly"), créée par réflexion.
    public class Browse : BListView
    {
        private Button _BCreer, _BModifier, _BClone, _BSupprimer, _BSelect;
        /// <summary>
        /// Holds one reference per data row, at the same index as Items. The total row has no
        /// entry, which is how SelectValide and the selection getters leave it out.
        /// </summary>
        private readonly List<object> _Refs = new List<object>();
        /// <summary>
        /// Holds the values left after the columns' fields, one array per row.
        /// </summary>
        private readonly List<object[]> _Custom = new List<object[]>();

        public bool ActiveLecture { get; set; } = true;
        public string GuidBrowse { get; set; } = "";
        public bool LigneTotal { get; set; }
        public object LinkedTabForms { get; set; }
        public int SelectNiveauTree { get; set; }
        public string SQLLien { get; set; } = "";
        public bool SupportLocalization { get; set; }
        public Button BLien { get; set; }
        public CSTRights Rights { get; set; }
        public string SqlAddColSelect { get; set; } = "";
        public string SqlAddTable { get; set; } = "";
        public string SqlAddWhere { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string TypeFormSaisie { get; set; } = "";
        // Donnée passée à chaque fiche ouverte (SetBrowseContext).
        public object BrowseContext { get; set; }

        // Appelé pour chaque ligne lue, le lecteur sur cette ligne (icône, style...).
        public delegate void PprocGT(System.Data.IDataReader Reader, int l, BrowseColumnHeader[] TmpTableColAdd, BListViewItemCollection items, BListViewItem Item);
        public PprocGT procGT;
        public readonly ZalvarenControl.VContextMenu MBrowse = new ZalvarenControl.VContextMenu();
        public bool FenetrePop { get; set; }
        public bool ActiveBoldRecherche { get; set; }
        public bool ActiveGroupeBy { get; set; }
        public bool ColumnMove { get; set; }
        public bool MenuSauve { get; set; }
        public bool SauveBrowseList { get; set; }
        public bool SauveColList { get; set; }
        public bool SqlUseDistinct { get; set; }
        // Styles de cellule, choisis par BListViewModule.Apparence (1 = le premier).
        public readonly List<BStyle> StyleCase = new List<BStyle>();
        /// <summary>
        /// Column names of the last result, also used to build the reader passed to procGT.
        /// </summary>
        private string[] _Noms = new string[0];

        public event EventHandler ListeChargee;
        public event EventHandler Selection;
        // Avant chaque lecture (les colonnes et le SQL peuvent encore changer), à la première mise à jour, à la fermeture.
        public event EventHandler EventAvantGesliste;
        public event EventHandler EvUpdateIUFirst;
        public event EventHandler EvClosed;
        // Tenu pendant le remplissage : qui change les colonnes le prend aussi.
        public readonly object _MutexSQL = new object();
        /// <summary>
        /// The reading in progress; a reading that finishes after it has been replaced here is
        /// discarded.
        /// </summary>
        private Traitment _Recherche;
        /// <summary>
        /// Set once EvUpdateIUFirst has been raised, so that event fires a single time.
        /// </summary>
        private bool _Premiere;

        public Browse()
        {
            MultiSelect = true;
            ContextMenu = MBrowse;
            DoubleClick += delegate
            {
                // Double-click acts like the pick button when it is visible, otherwise like the
                // modify button. It does so only on a data row, and only if that button is visible
                // and enabled.
                Button b = _BSelect != null && _BSelect.Visible ? _BSelect : _BModifier;
                if (b != null && b.Visible && b.Enabled && SelectValide())
                    b.PerformClick();
            };
        }

        public Button BCreer { get { return _BCreer; } set { Lie(ref _BCreer, value, delegate { Creer(); }); } }
        public Button BModifier { get { return _BModifier; } set { Lie(ref _BModifier, value, delegate { Ouvre(false); }); } }
        public Button BClone { get { return _BClone; } set { Lie(ref _BClone, value, delegate { Ouvre(true); }); } }
        public Button BSupprimer { get { return _BSupprimer; } set { Lie(ref _BSupprimer, value, delegate { Supprime(); }); } }
        public Button BSelect { get { return _BSelect; } set { Lie(ref _BSelect, value, delegate { OnSelection(); }); } }

        private static void Lie(ref Button Champ, Button Bouton, EventHandler Clic)
        {
            // Unhooks the action from the previous button. The delegate compares equal because it
            // has the same target and method.
            if (Champ != null)
                Champ.Click -= Clic;
            Champ = Bouton;
            if (Bouton != null)
                Bouton.Click += Clic;
        }

        // Droits du profil connecté pour une action de la liste : les droits propres de Rights, plus le droit CST_DROIT_* de l'action s'il y figure.
        public bool Autorise(CSTRights Action)
        {
            CSTRights generiques = CSTRights.CST_DROIT_LECTURE | CSTRights.CST_DROIT_CREATION | CSTRights.CST_DROIT_ENLEVER;
            // Read, create and remove count only when they are the requested action; every other
            // flag set in Rights always counts. Example: Rights = creation | remove | X with
            // Action = creation requires creation | X.
            CSTRights requis = (Rights & ~generiques) | (Rights & Action);
            Rights r = SGBDM.Replicateur.CurrentRights;
            // When nothing is required, access is granted. Otherwise the connected profile's
            // rights must be known and hold every required flag.
            return requis == CSTRights.Aucun || (r != null && r.ContainsAll(requis));
        }

        public bool SelectValide()
        {
            // False with no selection and on the total row, whose index equals _Refs.Count.
            return Selected >= 0 && Selected < _Refs.Count;
        }

        public object ChampDeReference
        {
            get { return SelectValide() ? _Refs[Selected] : null; }
        }

        public object GetChampDeReference(int Ligne)
        {
            return _Refs[Ligne];
        }

        public object GetChampDeReference(BListViewItem Item)
        {
            return _Refs[Item.Index];
        }

        // Valeur de la i-ème colonne de SqlAddColSelect pour la ligne choisie.
        public object GetCustomData(int i)
        {
            return SelectValide() ? _Custom[Selected][i] : null;
        }

        public BListViewItem[] GetMultiSelect()
        {
            // Indices at or past _Refs.Count, which means the total row, are left out.
            return SelectedIndices.Cast<int>().Where(i => i < _Refs.Count).Select(i => Items[i]).ToArray();
        }

        public string[] GetSelectedNoInterne()
        {
            // References become text in the invariant culture, whatever the user's regional
            // settings.
            return SelectedIndices.Cast<int>().Where(i => i < _Refs.Count).Select(i => Convert.ToString(_Refs[i], CultureInfo.InvariantCulture)).ToArray();
        }

        private IEnumerable<BrowseColumnHeader> ColonnesSQL
        {
            // Only BrowseColumnHeader columns take part in the query.
            get { return Columns.OfType<BrowseColumnHeader>(); }
        }

        // Découpe une liste SQL aux virgules de premier niveau (hors parenthèses et chaînes).
        public static List<string> Champs(string Liste)
        {
            List<string> res = new List<string>();
            int niveau = 0, debut = 0;
            bool chaine = false;
            // Tracks quotes and parentheses, so "a, COALESCE(b, 0), 'x,y'" gives a, COALESCE(b, 0)
            // and 'x,y'. A doubled quote inside a string flips the state twice and stays inside
            // it.
            for (int i = 0; i < Liste.Length; i++)
            {
                char c = Liste[i];
                if (c == '\'')
                    chaine = !chaine;
                else if (!chaine && c == '(')
                    niveau++;
                else if (!chaine && c == ')')
                    niveau--;
                else if (!chaine && niveau == 0 && c == ',')
                {
                    res.Add(Liste.Substring(debut, i - debut).Trim());
                    debut = i + 1;
                }
            }
            // An empty or blank list gives no field, so an empty SqlAddColSelect adds nothing to
            // the SELECT.
            if (Liste.Trim() != "")
                res.Add(Liste.Substring(debut).Trim());
            return res;
        }

        public string GetSqlQuery()
        {
            // The field order here decides how Remplit cuts each row: reference first, then each
            // column's fields, then the extra fields. Example: reference id, columns nom and prix,
            // extra code, table article and filter actif = 1 give SELECT id, nom, prix, code FROM
            // article WHERE actif = 1.
            List<string> select = new List<string> { SqlChampDeReference };
            foreach (BrowseColumnHeader c in ColonnesSQL)
                select.AddRange(Champs(c.ChampSQL));
            select.AddRange(Champs(SqlAddColSelect));
            string sql = (SqlUseDistinct ? "SELECT DISTINCT " : "SELECT ") + string.Join(", ", select) + " FROM " + SqlAddTable;
            return SqlAddWhere.Trim() == "" ? sql : sql + " WHERE " + SqlAddWhere;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Premiere();
            // The first reading is queued with BeginInvoke, so it starts after handle creation has
            // finished. It is skipped when ActiveLecture is off, when no table is set, or in
            // design mode.
            if (ActiveLecture && SqlAddTable != "" && !Parametre.Params.DesignMode)
                BeginInvoke(new Action(GeneListe));
        }

        private void Premiere()
        {
            if (_Premiere || Parametre.Params.DesignMode)
                return;
            _Premiere = true;
            EvUpdateIUFirst?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // A recreated handle is not a close: the reading goes on and EvClosed is not raised.
            if (!RecreatingHandle)
            {
                CancelRecherche();
                EvClosed?.Invoke(this, EventArgs.Empty);
            }
            base.OnHandleDestroyed(e);
        }

        // Annule la lecture en cours : ses lignes ne seront pas affichées.
        public void CancelRecherche()
        {
            Traitment t = _Recherche;
            // Cleared before cancelling, so the end of the cancelled reading finds it is no longer
            // current and shows nothing.
            _Recherche = null;
            if (t != null)
                t.Cancel();
        }

        // Range les colonnes dans l'ordre où l'utilisateur les voit.
        public void ResetOrdre()
        {
            ColumnHeader[] cols = Columns.Cast<ColumnHeader>().OrderBy(c => c.DisplayIndex).ToArray();
            // Already in display order, so there is nothing to rebuild.
            if (cols.Select((c, i) => c.Index == i).All(x => x))
                return;
            // Example: DisplayIndex 1, 0, 2 for columns 0, 1, 2 puts column 1 first.
            Columns.Clear();
            Columns.AddRange(cols);
        }

        // Lit la liste en tâche de fond puis la remplit.
        public void GeneListe()
        {
            Premiere();
            // The query text is fixed just after this event; later changes apply only to the next
            // reading.
            EventAvantGesliste?.Invoke(this, EventArgs.Empty);
            string sql = GetSqlQuery();
            List<object[]> lignes = new List<object[]>();
            Traitment t = new Traitment { Title = Text };
            // Any older reading is cancelled before this one becomes current.
            CancelRecherche();
            _Recherche = t;
            t.OnDo((Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                new SQLDirectReader(SGBDM.ListeConnexions, sql).OnData((r, res) =>
                {
                    _Noms = Enumerable.Range(0, res.DataReader.FieldCount).Select(i => res.DataReader.GetName(i)).ToArray();
                    while (res.DataReader.Read())
                    {
                        // Checked on each row, so a cancel stops the read between rows.
                        r.CancelCheck();
                        object[] v = new object[res.DataReader.FieldCount];
                        res.DataReader.GetValues(v);
                        lignes.Add(v);
                    }
                }).Execute(Source);
            }).OnEnd((Traitment Source, Exception Error, ref bool Handled) =>
            {
                // Only the current reading fills the list; a replaced or cancelled one ends here
                // without effect.
                if (_Recherche == Source)
                    _Recherche = null;
                else
                    return;
                // On error, or after disposal, the list keeps its previous rows.
                if (Error == null && !IsDisposed)
                    Remplit(lignes);
            }).BeginExecute(FindForm());
        }

        public void Remplit(List<object[]> Lignes)
        {
            BrowseColumnHeader[] cols = ColonnesSQL.ToArray();
            // Number of fields for each column, used to cut each raw row; for example, ChampSQL
            // "nom, prenom" takes two values.
            int[] nb = cols.Select(c => Champs(c.ChampSQL).Count).ToArray();
            BeginUpdate();
            lock (_MutexSQL)
            try
            {
                Items.Clear();
                _Refs.Clear();
                _Custom.Clear();
                decimal?[] totaux = new decimal?[cols.Length];
                System.Data.DataTable table = new System.Data.DataTable();
                foreach (string n in _Noms)
                    table.Columns.Add(table.Columns.Contains(n) ? null : n, typeof(object));
                // This table only feeds procGT, so it is filled only when procGT is set, and only
                // with rows of the expected width.
                foreach (object[] v in Lignes.Where(v => procGT != null && v.Length == _Noms.Length))
                    table.Rows.Add(v);
                System.Data.DataTableReader lecteur = table.CreateDataReader();
                foreach (object[] v in Lignes)
                {
                    BListViewModule[] cellules = new BListViewModule[cols.Length];
                    int pos = 1;
                    for (int i = 0; i < cols.Length; i++)
                    {
                        // Example: row [7, Dupont, Jean, 12.5, A] with field counts 2 and 1 gives
                        // "Dupont Jean" and 12.5, and [A] goes to _Custom. DBNull becomes null.
                        object[] brut = v.Skip(pos).Take(nb[i]).Select(o => o is DBNull ? null : o).ToArray();
                        pos += nb[i];
                        cellules[i] = new BListViewModule(brut.Length > 0 ? brut[0] : null) { Text = Texte(cols[i], brut) };
                        // Only AutoGt columns holding a single decimal, int, long or double value
                        // add to the total, which is summed as decimal.
                        if (cols[i].AutoGt && brut.Length == 1 && (brut[0] is decimal || brut[0] is int || brut[0] is long || brut[0] is double))
                            totaux[i] = (totaux[i] ?? 0) + Convert.ToDecimal(brut[0]);
                    }
                    _Refs.Add(v[0] is DBNull ? null : v[0]);
                    _Custom.Add(v.Skip(pos).ToArray());
                    Items.Add(new BListViewItem(cellules));
                    // The reader advances one row for each listed row, so procGT receives that
                    // row's values together with its new item.
                    if (procGT != null && lecteur.Read())
                        procGT(lecteur, Items.Count - 1, cols, Items, Items[Items.Count - 1]);
                }
                // Added after the data rows and with no entry in _Refs, so selection checks treat
                // it as no record.
                if (LigneTotal && totaux.Any(x => x.HasValue))
                {
                    // Columns without a total get an empty cell.
                    BListViewItem total = new BListViewItem(totaux.Select(x => new BListViewModule(x)).ToArray());
                    total.BackColor = ColorFondTotal;
                    total.ForeColor = ColorTotal;
                    Items.Add(total);
                }
            }
            finally
            {
                EndUpdate();
            }
            ListeChargee?.Invoke(this, EventArgs.Empty);
        }

        // Remplit la liste de lignes déjà faites, chacune avec sa référence.
        protected void Remplit(IList<object> Refs, IList<BListViewItem> Lignes)
        {
            BeginUpdate();
            try
            {
                Items.Clear();
                _Refs.Clear();
                _Custom.Clear();
                for (int i = 0; i < Lignes.Count; i++)
                {
                    _Refs.Add(Refs[i]);
                    // Each row gets an empty array of extra values, which keeps _Custom aligned
                    // with _Refs.
                    _Custom.Add(new object[0]);
                    Items.Add(Lignes[i]);
                }
            }
            finally
            {
                EndUpdate();
            }
            ListeChargee?.Invoke(this, EventArgs.Empty);
        }

        private string Texte(BrowseColumnHeader Colonne, object[] Brut)
        {
            // When a column has procStyle, it decides the whole text.
            if (Colonne.procStyle != null)
                return Colonne.procStyle(Parametre.CurrentUser.Params, Colonne, Brut);
            object v = Brut.Length > 0 ? Brut[0] : null;
            DateTime d;
            // A date column shows a DateTime, or text the invariant culture can parse as a date,
            // in the user's short date and time format ("g").
            if (Colonne.FormatChamp == ColumnCasing.Date && v != null
                && (v is DateTime || DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out d)))
                return Convert.ToDateTime(v is DateTime ? v : Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).ToString("g");
            // Otherwise the column's values are joined with spaces, with null shown as empty.
            return string.Join(" ", Brut.Select(o => Convert.ToString(o)));
        }

        // Fiche d'enregistrement de la liste, créée par réflexion depuis TypeFormSaisie.
        public IBrowseRecordFormTemplate NewRecord()
        {
            // TypeFormSaisie must be an assembly-qualified type name; an unknown name throws
            // instead of returning null.
            Type t = Type.GetType(TypeFormSaisie, true);
            IBrowseRecordFormTemplate fiche = (IBrowseRecordFormTemplate)Activator.CreateInstance(t);
            fiche.SetBrowseContext(BrowseContext);
            return fiche;
        }

        private VForm Fenetre(IBrowseRecordFormTemplate Fiche)
        {
            VForm w = Fiche.CreateRecordWindow(FindForm());
            // After a validated form the list is read again, and a form that asks to be recalled
            // opens a new creation right away.
            w.FormClosed += delegate
            {
                if (!Fiche.GetIfRecordValidated())
                    return;
                GeneListe();
                if (Fiche.GetIfWantToBeRecalled())
                    Creer();
            };
            return w;
        }

        public void Creer()
        {
            // Needs the create right; the form is loaded with an empty reference and Clone false.
            if (!Autorise(CSTRights.CST_DROIT_CREATION))
                return;
            IBrowseRecordFormTemplate fiche = NewRecord();
            Fenetre(fiche);
            fiche.LoadData("", false, "");
        }

        private void Ouvre(bool Clone)
        {
            // Needs a data row and the create right; the selected reference is loaded, with Clone
            // passed on to LoadData.
            if (!SelectValide() || !Autorise(CSTRights.CST_DROIT_CREATION))
                return;
            IBrowseRecordFormTemplate fiche = NewRecord();
            Fenetre(fiche);
            fiche.LoadData(ChampDeReference, Clone, "");
        }

        private void Supprime()
        {
            string[] refs = GetSelectedNoInterne();
            if (refs.Length == 0 || !Autorise(CSTRights.CST_DROIT_ENLEVER))
                return;
            // The default button is No; nothing is deleted without a Yes.
            if (MessageBox.Show(FindForm(), "Supprimer les " + refs.Length + " enregistrement(s) choisi(s) ?", Text,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            IBrowseRecordFormTemplate fiche = NewRecord();
            VForm w = fiche.CreateRecordWindow(FindForm());
            // The callback disposes the record window and reads the list again.
            fiche.DeleteRecord(refs, refs.Select(r => (object)"0").ToArray(), delegate
            {
                w.Dispose();
                GeneListe();
            });
        }

        protected virtual void OnSelection()
        {
            // Selection is raised only on a data row.
            if (!SelectValide())
                return;
            Selection?.Invoke(this, EventArgs.Empty);
        }

        // Export des lignes en CSV (séparateur ;) ; sans nom de fichier, il est demandé.
        public void ExportToCSV(string Fichier = null)
        {
            if (Fichier == null)
            {
                using (SaveFileDialog d = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = Text + ".csv" })
                {
                    if (d.ShowDialog(FindForm()) != DialogResult.OK)
                        return;
                    Fichier = d.FileName;
                }
            }
            // Every field is quoted and inner quotes are doubled, so ab"c becomes "ab""c".
            Func<string, string> champ = s => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Join(";", Columns.Cast<ColumnHeader>().Select(c => champ(c.Text))));
            // Every row, including a total row, is written with its displayed texts.
            foreach (ListViewItem i in base.Items)
                sb.AppendLine(string.Join(";", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => champ(s.Text.Trim()))));
            // Encoding.UTF8 writes a byte order mark before the text.
            File.WriteAllText(Fichier, sb.ToString(), Encoding.UTF8);
        }

        // Aperçu avant impression des lignes, colonnes à leur largeur à l'écran.
        public void PrintPreview()
        {
            int ligne = 0;
            using (PrintDocument doc = new PrintDocument { DocumentName = Text })
            using (PrintPreviewDialog d = new PrintPreviewDialog { Document = doc })
            {
                // The row counter restarts whenever printing begins, so each rendering starts from
                // the first row.
                doc.BeginPrint += delegate { ligne = 0; };
                doc.PrintPage += (s, e) =>
                {
                    Font f = Font;
                    // The row height is the font height plus 4, and y moves down from the top
                    // margin.
                    float h = f.GetHeight(e.Graphics) + 4, y = e.MarginBounds.Top;
                    Action<Func<int, string>, Font> imprime = (texte, police) =>
                    {
                        float x = e.MarginBounds.Left;
                        // Columns are drawn at their screen widths; a column that would start past
                        // the right margin is not printed.
                        for (int c = 0; c < Columns.Count && x < e.MarginBounds.Right; c++)
                        {
                            e.Graphics.DrawString(texte(c), police, Brushes.Black, new RectangleF(x, y, Columns[c].Width, h));
                            x += Columns[c].Width;
                        }
                        y += h;
                    };
                    // Each page begins with the column titles in bold.
                    using (Font gras = new Font(f, FontStyle.Bold))
                        imprime(c => Columns[c].Text, gras);
                    // Rows continue from the previous page while a full row still fits above the
                    // bottom margin.
                    for (; ligne < base.Items.Count && y + h <= e.MarginBounds.Bottom; ligne++)
                    {
                        ListViewItem item = base.Items[ligne];
                        imprime(c => c < item.SubItems.Count ? item.SubItems[c].Text.Trim() : "", f);
                    }
                    // Another page is requested while rows remain.
                    e.HasMorePages = ligne < base.Items.Count;
                };
                d.ShowDialog(FindForm());
            }
        }
    }
}
