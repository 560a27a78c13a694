/*
 * Draws average net sales per day of the week as a line graph. Compute starts a Traitment; its
 * processing step runs the filtered query and sums the rows into a day-number-to-amount dictionary
 * handed back through ContextReturnData. The completion step orders the days from the user's
 * configured week start, names them with the current culture and replaces the graph's series. With
 * no front-end filter, the query is limited to rows whose week number matches the current date's
 * week number.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Globalization;

using DesignProgress;

using Listes.Extraction;

using RepGestionSQL;

using Filters;

using TemplateObjet;

using VReport.Graphs.TypeDonnees;
using VReport.Graphs;

using LienSGBDM;
using LoadResources;

using Parametre;

namespace AnalysesParGraph.CA
{
    public partial class CAHebdo : GraphStat.FilteredStatistique
    {

        public CAHebdo()
        {
            InitializeComponent();
        }

        public override void Compute()
        {
            base.Compute();

            Traitment pop = new Traitment();

            pop.TraitmentProc += getResult_TraitmentProc;
            pop.TraitmentComplete += getResult_TraitmentComplete;
            pop.BeginExecute(FindForm());
        }

        public SQLSelectQuery GetSqlQuery()
        {

            SQLSelectQuery query;
            query = new SQLSelectQuery(0);

            // Column 0 is the day of week, 0 for Sunday through 6 for Saturday, the same numbering
            // as DayOfWeek, which the completion handler relies on when casting. Column 1 passes
            // the net sales total and the count of distinct sale dates to SDIV, and the series is
            // labelled as an average.
            query.AddSelectField("EXTRACT(dow from e.date_vte)", "SDIV(SUM(d.pvt - d.remise), COUNT(DISTINCT e.date_vte))");
            
            query.FromClause = "detvte AS d LEFT JOIN article AS a ON (a.no_article = d.no_article) LEFT JOIN critmod AS c ON (c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON (m.no_modele = c.no_modele) LEFT JOIN ligvte AS l ON (d.no_ligvte = l.no_ligvte) LEFT JOIN entvte AS e ON (l.no_entvte = e.no_entvte)";

            frontEndFilterComponent1.FilterQuery(query.Query);
            // An empty filter string selects the fallback clause on the current week number.
            if (frontEndFilterComponent1.SQLFilter != "")
                query.WhereClause = frontEndFilterComponent1.SQLFilter;
            else
                query.WhereClause = "EXTRACT(week FROM e.date_vte) = EXTRACT(week FROM current_date) ";

            query.WhereClause += " AND e.date_vte IS NOT NULL"; // sinon plantage

            return query;
        }

        void getResult_TraitmentProc(Traitment Source, ProgressStats Stats)
        {
            SQLDirectReader reader = new SQLDirectReader(SGBDM.ListeConnexions, GetSqlQuery().Query);
            reader.DatasTraitment += reader_DatasTraitment;

            reader.Execute(Source);
            // Copies the reader's dictionary onto the Traitment for the completion handler.
            Source.ContextReturnData = reader.ContextReturnData;
        }

        void reader_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Dictionary<int, decimal> dict = new Dictionary<int, decimal>();

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();

                // annee holds the day number from column 0, not a year; rows with the same day are
                // summed.
                int annee = SqlDataResult.DataReader.GetInt32(0);
                decimal ca = SqlDataResult.DataReader.GetDecimal(1);

                if (!dict.ContainsKey(annee))
                    dict.Add(annee, 0);

                dict[annee] += ca;
            }

            Reader.ContextReturnData = dict;
        }

        void getResult_TraitmentComplete(Traitment Source, Exception Error, ref bool ExceptionHandled)
        {
            // When Error is set, nothing is drawn and ExceptionHandled is left as passed in.
            if (Error == null)
            {
                Dictionary<int, decimal> dict = ((Dictionary<int, decimal>)Source.ContextReturnData);

                Serie serie = new Serie(LoadPack.Translate("C.A moyen"), "#0.00", TypeGraphSerie.Lineaire);

                List<int> list = new List<int>();

                foreach (int x in dict.Keys)
                    list.Add(x);

                // Sorted with Comparaison so the axis starts at the user's first day of the week
                // rather than at Sunday.
                list.Sort(this.Comparaison);

                DateTimeFormatInfo infos = DateTimeFormatInfo.CurrentInfo;

                foreach (int x in list)
                    serie.Add(LoadPack.StringFormat("{0}", infos.GetDayName((DayOfWeek)x).ToString()), dict[x]);

                // The finally makes EndGraph run even if clearing or adding the series throws.
                BeginGraph();
                try
                {
                    this.Stat.Clear();
                    this.Stat.Add("C.A", serie);
                }
                finally
                {
                    this.EndGraph();
                }

            }
        }

        private int Comparaison(int x, int y)
        {
            // Shifts each day so the configured first day becomes 0; adding 7 keeps the operand
            // non-negative before %. With JourDebutSemaine = 1, Monday (1) maps to 0 and Sunday
            // (0) to (0 - 1 + 7) % 7 = 6, so Sunday sorts last.
            int a = ((x - CurrentUser.Params.LocalComportement.JourDebutSemaine + 7) % 7);
            int b = ((y - CurrentUser.Params.LocalComportement.JourDebutSemaine + 7) % 7);

            return a.CompareTo(b);

        }
    }
}
