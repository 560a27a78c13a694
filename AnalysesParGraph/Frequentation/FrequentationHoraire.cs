/*
 * Computes sale lines per hour of the day, set against the number of distinct sale dates, and
 * shows them as one series. Compute starts a Traitment whose work handler runs GetSqlQuery through
 * a SQLDirectReader. The reader's row handler builds an hour-to-value dictionary, which returns
 * through ContextReturnData on the reader and then on the Traitment. The completion handler sorts
 * the hours and replaces the graph content. With no user filter, only today's sales are read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

using DesignProgress;
using TemplateObjet;

using LoadResources;

namespace AnalysesParGraph.Frequentation
{
    /// <summary>
    /// Permet de calculer la frequenta heure par heure
    /// </summary>
    public partial class FrequentationHoraire : GraphStat.FilteredStatistique
    {


        public FrequentationHoraire()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The base Compute runs first. Each call then creates and wires its own Traitment and
        /// starts it with the containing form.
        /// </summary>
        public override void Compute()
        {
            base.Compute();
            Traitment traitment = new Traitment();
            traitment.TraitmentProc += new Traitment.TraitmentEventHandler(getResult_TraitmentProc);
            traitment.TraitmentComplete  += new Traitment.TraitmentCompleteEventHandler(getResult_TraitmentComplete);
            traitment.BeginExecute(FindForm());
        }


        public RepGestionSQL.SQLSelectQuery GetSqlQuery()
        {
            RepGestionSQL.SQLSelectQuery query;
            query = new RepGestionSQL.SQLSelectQuery();
            // Column 0 is the hour of the detail time. Column 1 passes to SDIV the count of sale
            // lines and the number of distinct sale dates. For example, 12 lines at hour 9 across
            // 4 dates give the pair 12 and 4.
            query.AddSelectField("EXTRACT(hour from d.heure)", "SDIV(COUNT(l.no_ligvte), COUNT(DISTINCT e.date_vte))");
            query.FromClause = "detvte AS d " +
                "LEFT JOIN article AS a ON (a.no_article = d.no_article) " +
                "LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) " +
                "LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) " +
                "LEFT JOIN ligvte AS l ON (d.no_ligvte = l.no_ligvte) " +
                "LEFT JOIN entvte AS e ON (l.no_entvte = e.no_entvte)";
            // The filter component receives the query text before SQLFilter is read.
            frontEndFilterComponent1.FilterQuery(query.Query);
            
            // An empty filter falls back to today's sales by the database's current_date. The
            // trailing space keeps the appended condition separated.
            if (frontEndFilterComponent1.SQLFilter != "")
                query.WhereClause = frontEndFilterComponent1.SQLFilter;
            else
                query.WhereClause = "EXTRACT(hour from d.heure) >= 0 AND e.date_vte = current_date ";

            // Appended after either branch. Rows whose LEFT JOIN chain found no sale header have a
            // null date and are dropped.
            query.WhereClause += " AND e.date_vte IS NOT NULL";
            return query;
        }

        /// <summary>
        /// Executes the query and moves the reader's dictionary onto the Traitment, where the
        /// completion handler casts it back.
        /// </summary>
        private void getResult_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            RepGestionSQL.SQLDirectReader reader;
            reader = new RepGestionSQL.SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, GetSqlQuery().Query);
            reader.DatasTraitment += new RepGestionSQL.SQLDirectReader.DataTraitmentEventHandler(reader_DatasTraitment);
            reader.Execute(Source);
            Source.ContextReturnData = reader.ContextReturnData;

        }

        /// <summary>
        /// A new dictionary is built for each result set. A repeated hour has its values summed,
        /// and an empty result gives an empty series.
        /// </summary>
        private void reader_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
                    System.Collections.Generic.Dictionary<int, decimal> heures = new System.Collections.Generic.Dictionary<int,decimal>();
                    
                    while (SqlDataResult.DataReader.Read())
                    {
                        //on verifie que les données n'ont pas été annulées
                        Reader.CancelCheck();

                    // Positional reads, hour then value, follow the select order in GetSqlQuery.
                    int heure = SqlDataResult.DataReader.GetInt32(0);
                        decimal freq = SqlDataResult.DataReader.GetDecimal(1);
                                          
                        if (!heures.ContainsKey(heure))
                            heures.Add(heure, 0);

                        heures[heure] += freq;
                    }

                    Reader.ContextReturnData = heures;

        }


        /// <summary>
        /// When Error is set, nothing is drawn and ExceptionHandled stays as it was.
        /// </summary>
        private void getResult_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                //on récupere la bonne datasource
                System.Collections.Generic.Dictionary<int, decimal> heures = (System.Collections.Generic.Dictionary<int, decimal>)Source.ContextReturnData;

                // on cree la série
                VReport.Graphs.TypeDonnees.Serie serie = new VReport.Graphs.TypeDonnees.Serie(LoadPack.Translate("Freq."), "#0.##");

                // On trie
                System.Collections.Generic.List<int> lheures = new System.Collections.Generic.List<int>();
                foreach (int heure in heures.Keys)
                    lheures.Add(heure);

                // Hours are sorted ascending because dictionary order is not sorted; 14, 9 and 10
                // become 9, 10, 14, each labelled like "9 h".
                lheures.Sort(Comparaison);

                // on l'ajoute dans l'ordre
                foreach (int heure in lheures)
                    serie.Add(LoadPack.StringFormat("{0} h", heure), heures[heure]);


                //on se met en mode remplissage du graph
                BeginGraph();

                // EndGraph runs in finally so fill mode ends even if Clear or Add throws. Clearing
                // first leaves only "Freq.".
                try
                {
                    //in efface toutes les anciennes serie
                    Stat.Clear();
                    //on rajoute la serie a l'objet graph

                    Stat.Add("Freq.", serie);

                }
                finally
                {
                    EndGraph();
                }
            }

        }

        /// <summary>
        /// Ascending integer comparison for List.Sort.
        /// </summary>
        private int Comparaison(int x, int y)
        {
            return x.CompareTo(y);
        }
    }
}
