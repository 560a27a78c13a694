/*
 * Computes net sales per calendar month, set against the number of years present, and shows them
 * as one series on the inherited graph. Compute starts a Traitment whose work handler runs
 * GetSqlQuery through a SQLDirectReader. The reader's row handler builds a month-to-amount
 * dictionary, which returns through ContextReturnData on the reader and then on the Traitment. The
 * completion handler sorts the months, labels them with their short names and replaces the graph
 * content. With no user filter, only the current year is read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

using DesignProgress;
using TemplateObjet;

using LoadResources;

namespace AnalysesParGraph.CA
{
    /// <summary>
    /// Permet de calculer le chiffre d'affaires moyen mois par mois
    /// </summary>
    public partial class CAMensuel : GraphStat.FilteredStatistique
    {


        public CAMensuel()
        {
            InitializeComponent();
        }



        /// <summary>
        /// The base Compute runs first. Each call then wires a new Traitment to the work and
        /// completion handlers below and starts it with the containing form.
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
            // Column 0 is the month (1 to 12) of the sale date. Column 1 passes to SDIV the net
            // amount and the number of distinct years. For example, March totals of 1000 spread
            // over 2 years give the pair 1000 and 2.
            query.AddSelectField("EXTRACT(month FROM e.date_vte)", "SDIV(SUM(d.pvt - d.remise), COUNT(DISTINCT EXTRACT(year from e.date_vte)))");
            query.FromClause = "detvte AS d " +
                "LEFT JOIN article AS a ON (a.no_article = d.no_article) " +
                "LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) " +
                "LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) " +
                "LEFT JOIN ligvte AS l ON (d.no_ligvte = l.no_ligvte) " +
                "LEFT JOIN entvte AS e ON (l.no_entvte = e.no_entvte)";
            // The query text goes to the filter component before the where clause is set, and its
            // SQLFilter is read right after.
            frontEndFilterComponent1.FilterQuery(query.Query);
            
            // The fallback year comes from DateTime.Now, the client's clock rather than the
            // database's. With a single year, the distinct-year count is 1, so each month keeps
            // its plain total.
            if (frontEndFilterComponent1.SQLFilter != "")
                query.WhereClause = frontEndFilterComponent1.SQLFilter;
            else
                query.WhereClause = string.Format("EXTRACT(year FROM e.date_vte) = {0} ", DateTime.Now.Year);

            // Appended after either branch. It also removes detail rows whose LEFT JOIN chain
            // found no sale header.
            query.WhereClause += " AND e.date_vte IS NOT NULL";
            return query;
        }

        /// <summary>
        /// Executes the query and moves the dictionary built by reader_DatasTraitment from the
        /// reader onto the Traitment.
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
        /// One dictionary per result set, keyed by month. A month that appears on several rows has
        /// its amounts summed, and no rows gives an empty series.
        /// </summary>
        private void reader_DatasTraitment(RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult)
        {
                    System.Collections.Generic.Dictionary<int, decimal> mois = new System.Collections.Generic.Dictionary<int,decimal>();
                    
                    while (SqlDataResult.DataReader.Read())
                    {
                        //on verifie que les données n'ont pas été annulées
                        Reader.CancelCheck();

                        // Columns are read by position: month as Int32, amount as decimal, in the
                        // order set by GetSqlQuery.
                        int date = SqlDataResult.DataReader.GetInt32(0);
                        decimal ca = SqlDataResult.DataReader.GetDecimal(1);
                                          
                        if (!mois.ContainsKey(date))
                            mois.Add(date, 0);

                        mois[date] += ca;
                    }

                    Reader.ContextReturnData = mois;
        }


        /// <summary>
        /// On error, nothing is drawn and ExceptionHandled is untouched, so the graph keeps its
        /// previous series.
        /// </summary>
        private void getResult_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            if (Error == null)
            {
                //on récupere la bonne datasource
                System.Collections.Generic.Dictionary<int, decimal> mois = (System.Collections.Generic.Dictionary<int, decimal>)Source.ContextReturnData;

                // on cree la série
                VReport.Graphs.TypeDonnees.Serie serie = new VReport.Graphs.TypeDonnees.Serie(LoadPack.Translate("C.A moyen"), "#0.00");

                // On trie
                System.Collections.Generic.List<int> lmois = new System.Collections.Generic.List<int>();
                foreach (int date in mois.Keys)
                    lmois.Add(date);

                // Months are sorted ascending before labelling. A label comes from new
                // DateTime(2000, month, 1) formatted "MMM", the abbreviated month name in the
                // current culture; year 2000 and day 1 only make the date valid. A key outside 1
                // to 12 would throw ArgumentOutOfRangeException.
                lmois.Sort(Comparaison);

                // on l'ajoute dans l'ordre
                foreach (int date in lmois)
                    serie.Add(LoadPack.StringFormat("{0}", new DateTime(2000, date, 1).ToString("MMM")), mois[date]);


                //on se met en mode remplissage du graph
                BeginGraph();

                // BeginGraph and EndGraph are paired through finally, so the graph leaves fill
                // mode even if Clear or Add fails. The old series are cleared before "C.A" is
                // added.
                try
                {
                    //in efface toutes les anciennes serie
                    Stat.Clear();
                    //on rajoute la serie a l'objet graph

                    Stat.Add("C.A", serie);

                }
                finally
                {
                    EndGraph();
                }
            }

        }

        /// <summary>
        /// Ascending integer order for List.Sort.
        /// </summary>
        private int Comparaison(int x, int y)
        {
            return x.CompareTo(y);
        }
    }
}
