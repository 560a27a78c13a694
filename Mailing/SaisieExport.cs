/*
 * Lets the user choose which mailing fields to export, shows the matching rows in a Browse grid,
 * and prints them or writes them to CSV. The constructor turns each ChampExport value that has a
 * description and a category other than Zero's into two things: a checkable leaf in a category
 * tree in vListeChamp, and a prebuilt grid column in _TableColumns. Checkbox changes are compared
 * against _TableDExport, then applied by adding or removing those same column objects in browse1
 * and regenerating the list. Before each listing, the query joins and the mailing filter are set
 * and the chosen fields are saved to user params as XML. When the grid first updates, that saved
 * list is read back to restore the columns and the ticks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Templates;
using TemplateObjet;
using Parametre;
using Clients;
using Browse;
using ZalvarenControl;
using Listes;
using Parametrage;
using AvControl;
using AvForm.FormFlottante;
using AvSaisie;
using ExtractionWindow;
using LoadResources;
using TemplateRecord;
using RepCommon;
using ralrifen_GestionStock.Metier.Client;
using TemplateObjet.ParamsControl;

namespace Mailing
{
    public partial class SaisieExport : VUserControl
    {
        /// <summary>
        /// Supplies the mailing number for the WHERE clause set before each listing;
        /// SaisieExport_Load does nothing while it is null.
        /// </summary>
        internal MetierMailing _MetierMailing = null;
        private static string _None;
        


        /// <summary>
        /// Chaine pour le mini Tree (Categorie = "")
        /// </summary>
        public static string None
        {
            // Computed once on first read. Fields whose category equals this string are left out
            // of both the tree and the column table, along with Zero itself.
            get { if (_None == null) { _None = EnumDescription.ReturnCategory(MetierMailing.ChampExport.Zero); } return _None; }
        }


        /// <summary>
        /// Checked state per field, as last applied to browse1. A true entry means that field's
        /// column from _TableColumns is in browse1.Columns; a missing key means the field has never
        /// been applied.
        /// </summary>
        private Dictionary<MetierMailing.ChampExport, bool> _TableDExport = new Dictionary<MetierMailing.ChampExport, bool>();
        /// <summary>
        /// One column per listed field, built once in the constructor and reused, so removing a
        /// column from browse1 targets the same instance that was added.
        /// </summary>
        private Dictionary<MetierMailing.ChampExport, BrowseColumnHeader> _TableColumns = new Dictionary<MetierMailing.ChampExport,BrowseColumnHeader>();


        public SaisieExport()
        {
            InitializeComponent();


            // At design time neither the tree nor the columns are built, so the designer shows an
            // empty list.
            if (Params.DesignMode == false)
            {
                String UnallocatedCategory = LoadPack.Translate("Champs divers");
            
                System.Collections.Generic.List<MiniTreeItem> _ListOfItem = new System.Collections.Generic.List<MiniTreeItem>();

                foreach (MetierMailing.ChampExport ChampEnCours in Enum.GetValues(typeof(MetierMailing.ChampExport)))
                {
                    String title = EnumDescription.ReturnDescription(ChampEnCours);
                    // Values with an empty description are skipped, so they get neither a tree
                    // leaf nor a column, and _TableColumns has no key for them.
                    if (title != "")
                    {
                        String Category = EnumDescription.ReturnCategory(ChampEnCours);
                        if (Category != None) // Zero exclus
                        {
                            // Fields without a category are grouped under the translated catch-all
                            // label computed above.
                            if(Category == "")
                            {
                                Category =UnallocatedCategory;
                            }

                            MiniTreeItem Item = new MiniTreeItem();

                            // The placeholders are filled from the user's local settings for the
                            // tree title only; the column header below reads the description
                            // again.
                            title=title.Replace("<Event1>", Parametre.CurrentUser.Params.LocalComportement.EvtClient1);
                            title=title.Replace("<Event2>", Parametre.CurrentUser.Params.LocalComportement.EvtClient2);

                            Item.Title = title;
                            Item.ChampExport = ChampEnCours;
                            Item.Category = Category;
                            _ListOfItem.Add(Item);


                            BrowseColumnHeader _Col = new BrowseColumnHeader();
                            _Col.Text = EnumDescription.ReturnDescription(ChampEnCours);
                            _Col.FormatChamp = MetierMailing.TypeChamp.Return(ChampEnCours);

                            // Numeric formats get right alignment and width 60, Custom gets
                            // per-field formatting and width 60, and every other format gets width
                            // 90.
                            switch (_Col.FormatChamp)
                            {
                                case ColumnCasing.Monetaire:
                                case ColumnCasing.Double:
                                case ColumnCasing.Integer:
                                case ColumnCasing.Simple:
                                case ColumnCasing.Decimal:
                                case ColumnCasing.UInteger:
                                    _Col.ColAlign = System.Drawing.ContentAlignment.MiddleRight;
                                    _Col.Width = 60;
                                    break;



						        case ColumnCasing.Custom:
							        switch (ChampEnCours)
							        {
                                        case MetierMailing.ChampExport.CodeAdherent :
                                        case MetierMailing.ChampExport.CodeCarte:
                                        case MetierMailing.ChampExport.NoMembre:
                                        case MetierMailing.ChampExport.NoCarte:
                                            _Col.ForceFormat(Browse.FormatHeaderType.Numero, "");
                                            break;

                                        case MetierMailing.ChampExport.NomPrenom:
                                            _Col.FormatChamp = ColumnCasing.Custom;
                                            // Reads the first two reader values as strings and
                                            // joins them with a space, then trims, so an empty
                                            // part leaves no stray space: "DUPONT" and "" give
                                            // "DUPONT".
                                            _Col.procStyle = delegate(IParamsValues UserParams, IDonneeTransform IDonneeTransform, Object[] Reader)
								            {
                                                return (((String)Reader[0]) + " " + (((String)Reader[1]))).Trim();
								            };
							                break;

                                        case MetierMailing.ChampExport.TelCodePays:
                                            _Col.ForceFormat(Browse.FormatHeaderType.Telephone, "");
                                            break;

                                        case MetierMailing.ChampExport.NoTypeAdr:
                                            _Col.procStyle = ProcedureFormatage.CEnum<TypeAdresses>.PEnum;
                                            break;      

                                        case MetierMailing.ChampExport.NoTypeCompte:
                                            _Col.procStyle = ProcedureFormatage.CEnum<TypeClient>.PEnum;
                                            break;

                                        case MetierMailing.ChampExport.TypeCompte:
                                            _Col.procStyle = ProcedureFormatage.CEnum<TypeCompte>.PEnum;
                                            break;

                                        case MetierMailing.ChampExport.MagasinAffecte:
                                            // The "mag" alias matches the magasin join that
                                            // browse1_EventAvantGesliste adds to the query.
                                            _Col.ForceFormat(Browse.FormatHeaderType.Magasin, "mag");
                                            break;

                                        case MetierMailing.ChampExport.CodeBarresBon:
                                        case MetierMailing.ChampExport.CodeBarresCarte:
                                            _Col.procStyle = TransformBarres;
                                            break;

                                        default:
                                            break;
                                    }
                                    _Col.Width = 60;
                                    break;

                                default:
                                     _Col.Width = 90;
                                    break;
                            }

                            // The Tag is how SauvChampExport and the restore in
                            // browse1_EvUpdateIUFirst map a grid column back to its field.
                            _Col.ChampSQL = MetierMailing.ChampSQL.Return(ChampEnCours);
                            _Col.Tag = ChampEnCours;
                            _TableColumns.Add(ChampEnCours,_Col);

                        }
                    }
                }
                // Sorting by category, then title, keeps each category path contiguous, which the
                // tree builder below needs in order to create each category node only once.
                _ListOfItem.Sort(new MiniTreeItem());

                // Holds the current category path (one slot per depth, up to four) and the node
                // created for each slot; both carry over from one item to the next.
                String[] _MiniTreeCategory = new String[4];
                BListViewItem[] _TabBListViewItem = new BListViewItem[4];



                // Ajout dans le controle
                foreach (MiniTreeItem _Item in _ListOfItem)
                {
                    // With a count of 4, anything after the third backslash stays in the last
                    // segment, so the depth never exceeds the two arrays.
                    String[] Temp = _Item.Category.Split(new char[] { '\\' }, 4);
                    for (int TempIndex = 0; TempIndex < Temp.Length; TempIndex++)
                    {
                        // A segment that differs from the current path starts a new node at this
                        // depth and clears every deeper slot, so the deeper segments also become
                        // new nodes. For "A\B" followed by "A\C", depth 0 matches and node A is
                        // reused, while depth 1 adds C under A.
                        if (Temp[TempIndex] != _MiniTreeCategory[TempIndex])
                        {
                             for (int TempIndexRaz = TempIndex+1; TempIndexRaz < 4; TempIndexRaz++)
                            {
                                _MiniTreeCategory[TempIndexRaz] = "";
                                _TabBListViewItem[TempIndexRaz] = null;
                            }

                            // Category nodes carry Zero as their field, which is how the check
                            // handlers tell them apart from leaves.
                            _TabBListViewItem[TempIndex] = new BListViewItem(new BListViewModule( Temp[TempIndex]), new BListViewModule(MetierMailing.ChampExport.Zero));

                            if (TempIndex == 0) // racine
                            {
                               vListeChamp.Items.AddTree(_TabBListViewItem[TempIndex]);
                            }
                            else
                            {
                              vListeChamp.Items.AddTree(_TabBListViewItem[TempIndex], _TabBListViewItem[TempIndex-1]);
                            }
                            _MiniTreeCategory[TempIndex] = Temp[TempIndex];
                        }
                    }

                    BListViewItem Item = new BListViewItem(new BListViewModule(_Item.Title), new BListViewModule(_Item.ChampExport));
                    // The leaf goes under the node built for the deepest segment of its own
                    // category.
                    vListeChamp.Items.AddTree(Item, _TabBListViewItem[Temp.Length - 1]);

                }
            }
        }



        /// <summary>
        /// Column formatter for the two barcode fields: passes the first reader value, read as a
        /// string, to the EAN-13 formatter.
        /// </summary>
        private String TransformBarres(IParamsValues UserParams, IDonneeTransform IDonneeTransform, Object[] Reader)
        {
          
            return TemplateObjet.API.Ean13.FormatEan((String)Reader[0]);
        }

        /// <summary>
        /// Applies one leaf's check state to the grid. Its column is added or removed only when the
        /// state differs from _TableDExport, and the new state is then recorded. Category nodes are
        /// ignored. The check handler calls this inside BeginUpdate, under the grid mutex.
        /// </summary>
        private void _CliqueAll(BListViewItem Item, bool Check)
        {
            MetierMailing.ChampExport ChampEnCours = (MetierMailing.ChampExport) Item.data[1].donnee;

            if (ChampEnCours != MetierMailing.ChampExport.Zero)
            {
                MetierMailing.ActionChamp.Return(ChampEnCours);

                // table des cases à cocher
                if (_TableDExport.ContainsKey(ChampEnCours))
                {
                    if (_TableDExport[ChampEnCours] != Check)
                    {
                        // modif du browse
                        if (Check)
                        {
                            browse1.Columns.Add(_TableColumns[ChampEnCours]);
                        }
                        else
                        {
                            browse1.Columns.Remove(_TableColumns[ChampEnCours]);
                        }

                        _TableDExport[ChampEnCours] = Check;
                    }
                }
                else
                {
                    // First time this field is seen: it is recorded even when unchecked, but its
                    // column is added only if it is checked.
                    _TableDExport.Add(ChampEnCours, Check);
                    // la valeur true par défaut -> ajout dans le browse!
                    if (Check)
                        browse1.Columns.Add(_TableColumns[ChampEnCours]);
                }
            }
        }



        /// <summary>
        /// Makes the same decision as _CliqueAll without changing anything. Returns true when
        /// applying Check would change the grid, or when the field has no entry yet, even if it is
        /// unchecked. So a check change while any leaf is still unrecorded triggers a rebuild.
        /// </summary>
        private Boolean _CliqueAllModifier(BListViewItem Item, bool Check)
        {
            MetierMailing.ChampExport ChampEnCours = (MetierMailing.ChampExport)Item.data[1].donnee;



            if (ChampEnCours != MetierMailing.ChampExport.Zero)
            {
                MetierMailing.ActionChamp.Return(ChampEnCours);

                // table des cases à cocher
                if (_TableDExport.ContainsKey(ChampEnCours))
                {
                    if (_TableDExport[ChampEnCours] != Check)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        private void browse1_EventAvantGesliste(object sender, EventArgs e)
        {
            // The current columns are saved before the query is built, so the stored selection
            // follows every listing.
            SauvChampExport();

            // les colonnes sont réutilisées suivant les champs cochés. le ChampSQL des colonnes qui nécessite un retraitement doivent être initialisé juste avant l'affichage. 
            foreach (KeyValuePair<MetierMailing.ChampExport, BrowseColumnHeader> _ColEnCours in _TableColumns)
            {
                // Columns whose action is "Carte" get their ChampSQL read again from MetierMailing
                // right before each listing; the other columns keep the value set in the
                // constructor.
                String nomAction = MetierMailing.ActionChamp.Return(_ColEnCours.Key);

                if (nomAction != null && nomAction == "Carte")
                {
                    _ColEnCours.Value.ChampSQL = MetierMailing.ChampSQL.Return(_ColEnCours.Key);
                }
            }

            // sélectionne les membres pour lesquels au moins 1 bon est 
            browse1.SqlAddTable = "mailingmembre AS cm LEFT JOIN membre As m ON(m.no_membre = cm.no_membre) " +
                "LEFT JOIN familleclient AS fc ON (fc.no_familleclient = m.no_familleclient) " +
                "LEFT JOIN adresses AS a ON(a.no_adresses = fc.no_adresses) " +
                "LEFT JOIN carte AS c ON(c.no_membre = m.no_membre) " +
                "LEFT JOIN codecarte AS co ON (c.no_carte = co.no_carte) " +
                "LEFT JOIN code AS cod ON (cod.no_code = co.no_code)  " +  
                "FULL JOIN bon AS b ON(b.no_bon = cm.no_bon AND b.quarantaine = 0) " +
                "LEFT JOIN code AS cb ON(cb.no_code = b.no_code) " +
                "LEFT JOIN pays AS p ON(p.no_pays = a.no_pays) " +
                "LEFT JOIN magasin AS mag ON(mag.no_magasin = fc.no_magasin) " +
                "LEFT JOIN societe AS soc ON (mag.no_societe = soc.no_societe)";
            // Bons flagged quarantaine are not joined. Because this filter tests cm.no_mailing,
            // rows from the FULL JOIN with no mailingmembre match are dropped. The mailing number
            // is inserted into the SQL text directly by String.Format.
            browse1.SqlAddWhere = String.Format("cm.no_mailing = {0}", _MetierMailing.GetMailingNoMailing());
        }



        /// <summary>
        /// Permet de lancer le chargement des données dans la liste
        /// </summary>
        public void SaisieExport_Load()
        {
            // Nothing is listed until the mailing is set and the control sits in a form; with no
            // checked columns, the grid is not loaded either.
            if (_MetierMailing == null || FindForm() == null)
                return;

            // on force le chargement du browse s'il a des colonnes
            if (browse1.Columns.Count > 0)
                browse1.GeneListe();
        }


        private void vEdition_Click(object sender, EventArgs e)
        {
            browse1.PrintPreview();
        }

        private void vExportation_Click(object sender, EventArgs e)
        {
            // Exports what browse1 currently holds, so only the checked fields appear as columns
            // in the file.
            browse1.ExportToCSV();
        }

        private void vListeChamp_EvCheckBoxChange(object sender, EventArgsCheckBox e)
        {
            //Clique sur une case à cocher
            if (e.Items.Count > 0)
            {
                // détecte les check modifiés...
                Boolean besoin = false;

                // This first pass only detects changes. Because of the short-circuit on besoin,
                // once one changed leaf is found, the remaining leaves are not tested.
                foreach (BListViewItem Item in vListeChamp.Items.ListTree)
                {
                    bool checkNew = Item.data[0].Check == CheckState.Checked;

                    // permet de supprimer les categories
                    if ((MetierMailing.ChampExport)Item.data[1].donnee != MetierMailing.ChampExport.Zero)
                    {
                        besoin = besoin || _CliqueAllModifier(Item, checkNew);
                    }
                }

                // s'il le faut on met à jour le browse...
                if (besoin)
                {
                    // annule la recherche en cours
                    browse1.CancelRecherche();
                    // Under the grid's SQL mutex and inside BeginUpdate, a second pass applies
                    // every leaf. The finally block then runs even if applying a leaf threw: it
                    // clears the rows, ends the update before regenerating the list, and saves the
                    // new selection.
                    lock (browse1._MutexSQL)
                    {
                        browse1.BeginUpdate();
                        try
                        {
                            foreach (BListViewItem Item in vListeChamp.Items.ListTree)
                            {
                                bool checkNew = Item.data[0].Check == CheckState.Checked;
                                // permet de supprimer les categories
                                if ((MetierMailing.ChampExport)Item.data[1].donnee != MetierMailing.ChampExport.Zero)
                                {
                                    _CliqueAll(Item, checkNew);
                                }
                            }
                        }
                        finally
                        {
                            // The order and the rows built for the old column set are dropped
                            // before GeneListe reloads with the new columns.
                            browse1.ResetOrdre();
                            browse1.Items.Clear();
                            browse1.EndUpdate();
                            browse1.GeneListe();
                            SauvChampExport();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the last saved selection on the grid's first update. Each stored field not yet
        /// recorded is marked true and its column is added, in stored order; the ContainsKey test
        /// skips duplicates.
        /// </summary>
        private void browse1_EvUpdateIUFirst(object sender, EventArgs e)
        {
           
                //mémoire des colonnes
                try
                {
                    List<MetierMailing.ChampExport> Liste = SerializableXml<List<MetierMailing.ChampExport>>.LoadFromXML((String)Parametre.CurrentUser.ConfortParams.GetParam("ExportationMailing", "OptionExportation", ""));

                    if (Liste != null)
                    {
                        // on ignore les entrees en double (si jamais il y en a)
                        foreach(MetierMailing.ChampExport Champ in Liste)
                        {
                            if (_TableDExport.ContainsKey(Champ) == false)
                            {
                                _TableDExport.Add(Champ, true);

                                // A stored field with no entry in _TableColumns, such as a value
                                // with no description, throws here after being recorded. The empty
                                // catch then ends the restore at that point, and the tree stays
                                // unticked.
                                browse1.Columns.Add(_TableColumns[Champ]);   
                            }
                        }

                        // Coche le mini arbre selon la liste
                        foreach (BListViewItem Item in vListeChamp.Items.ListTree)
                        {
                            // Ticks each tree item whose field is a key in _TableDExport, whatever
                            // value is stored for it.
                            if (_TableDExport.ContainsKey( (MetierMailing.ChampExport) Item.data[1].donnee))
                            Item.CheckTree = CheckState.Checked;
                        }
                    }

                }
                catch { }
        }

        private void browse1_EvClosed(object sender, EventArgs e)
        {
            if (browse1.Columns.Count > 0) // si l'utilisateur n'a pas coché de trucs mieux vaut pas sauver une liste vide!
            {
                browse1.ResetOrdre();
                SauvChampExport();
            }
        }



        /// <summary>
        /// Serializes the field Tag of each browse1 column, in column order, to XML under
        /// ExportationMailing/OptionExportation, the key browse1_EvUpdateIUFirst reads back. Each
        /// column's Tag must hold a ChampExport, as set in the constructor, or the cast throws.
        /// </summary>
        private void SauvChampExport()
        {
            List<MetierMailing.ChampExport> Liste = new List<MetierMailing.ChampExport>();
            foreach (BColumnHeader ColEnCours in browse1.Columns)
            {
                Liste.Add((MetierMailing.ChampExport)ColEnCours.Tag);
            }
            Parametre.CurrentUser.ConfortParams.SetParam("ExportationMailing", "OptionExportation", SerializableXml<List<MetierMailing.ChampExport>>.ToXml(Liste));
        }



        /// <summary>
        /// Holds one leaf's title, field and category path, and also serves as the comparer passed
        /// to Sort. It orders by category, then by title, using culture-aware string comparison.
        /// </summary>
        private class MiniTreeItem : IComparer<MiniTreeItem>
        {
            public String Title = "";
            public MetierMailing.ChampExport ChampExport = MetierMailing.ChampExport.Zero;
            public String Category = "";

            public int Compare(MiniTreeItem x, MiniTreeItem y)
            {
                int Resultat = x.Category.CompareTo(y.Category);
                if (Resultat == 0)
                {
                    Resultat = x.Title.CompareTo(y.Title);
                }
                return Resultat;
            }
        }
    }
}
