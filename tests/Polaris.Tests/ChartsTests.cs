/*
 * Checks the sales charts against figures computed in memory. Each chart test creates a throwaway
 * PostgreSQL database, loads the fixed sales into it, and runs the four period charts twice: once
 * with no filter and once filtered on store 1. Each chart is hosted in a visible form and computed
 * there. Its series is compared with what Attendu derives from the same sales in LINQ. A separate
 * test checks the SQL text that SQLSelectQuery builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using AnalysesParGraph.CA;
using AnalysesParGraph.Frequentation;
using GraphStat;
using LienSGBDM;
using Npgsql;
using RepGestionSQL;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;
using Xunit;

namespace Polaris.Tests
{
    // Graphiques de 001 : chaque Compute sur des ventes d'une base neuve (sql/schema.sql),
    // sans filtre (périodes par défaut) puis filtré sur le magasin 1. Il faut un affichage (DISPLAY) et PostgreSQL.
    public class ChartsTests
    {
        /// <summary>
        /// When no display is available, Verifie returns before doing anything, so the chart tests
        /// pass without checking anything.
        /// </summary>
        private static bool Affichage => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));

        class ParamsTest : IParamsValues
        {
            public string No_Profil => "1";
            public string Username => "test";
            public IOLicence.IOLicence Licence => null;
            public string XmlFilter => "";
            public LocalComportement LocalComportement { get; } = new LocalComportement { JourDebutSemaine = 1 };
            public int GetInt32(string Nom) => 0;
        }

        // Une ligne de vente : jour, heure, magasin, montant (pvt - remise).
        class Vente
        {
            public DateTime Date;
            public int Heure;
            public long Magasin;
            public decimal Pvt, Remise;
            public decimal Montant => Pvt - Remise;
        }

        private static readonly DateTime J0 = DateTime.Today;
        // J0 - 7 jours et J0 - 1 an - 14 jours ne sont jamais dans la semaine de J0.
        private static readonly Vente[] Ventes =
        {
            new Vente { Date = J0, Heure = 10, Magasin = 1, Pvt = 100, Remise = 10 },
            new Vente { Date = J0, Heure = 10, Magasin = 1, Pvt = 50 },
            new Vente { Date = J0, Heure = 14, Magasin = 2, Pvt = 30 },
            new Vente { Date = J0.AddDays(-7), Heure = 10, Magasin = 1, Pvt = 70 },
            new Vente { Date = J0.AddYears(-1).AddDays(-14), Heure = 9, Magasin = 1, Pvt = 200, Remise = 20 },
        };

        private static void Exec(string cs, string sql)
        {
            using (NpgsqlConnection c = new NpgsqlConnection(cs))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void SQLSelectQuery_ecrit_son_GROUP_BY()
        {
            // With the constructor argument 0, the query groups by the first select field. Without
            // it, no GROUP BY is written. The leading " AND " of WhereClause is dropped when the
            // WHERE is built.
            SQLSelectQuery q = new SQLSelectQuery(0);
            q.AddSelectField("EXTRACT(dow from e.date_vte)", "SDIV(SUM(d.pvt - d.remise), COUNT(DISTINCT e.date_vte))");
            q.FromClause = "detvte AS d LEFT JOIN entvte AS e ON (d.no_entvte = e.no_entvte)";
            Assert.Equal("SELECT EXTRACT(dow from e.date_vte), SDIV(SUM(d.pvt - d.remise), COUNT(DISTINCT e.date_vte)) FROM detvte AS d LEFT JOIN entvte AS e ON (d.no_entvte = e.no_entvte) GROUP BY EXTRACT(dow from e.date_vte)", q.Query);
            q.WhereClause = " AND e.date_vte IS NOT NULL";
            Assert.EndsWith(" FROM detvte AS d LEFT JOIN entvte AS e ON (d.no_entvte = e.no_entvte) WHERE e.date_vte IS NOT NULL GROUP BY EXTRACT(dow from e.date_vte)", q.Query);
            SQLSelectQuery sans = new SQLSelectQuery();
            sans.AddSelectField("e.no_entvte", "e.date_vte");
            sans.FromClause = "entvte AS e";
            Assert.Equal("SELECT e.no_entvte, e.date_vte FROM entvte AS e", sans.Query);
        }

        [Fact]
        public void Chiffre_affaires_par_periode()
        {
            // The measure is the net amount, pvt minus remise. The array order (annual, weekly,
            // hourly, monthly) must match the period indexes 0 to 3 used by Attendu and Verifie.
            Verifie("C.A", v => v.Montant, () => new FilteredStatistique[] { new CAAnnuel(), new CAHebdo(), new CAHoraire(), new CAMensuel() });
        }

        [Fact]
        public void Frequentation_par_periode()
        {
            // Each sale counts as 1, because every inserted sale has its own entvte header.
            Verifie("Freq.", v => 1, () => new FilteredStatistique[] { new FrequentationAnnuel(), new FrequentationHebdo(), new FrequentationHoraire(), new FrequentationMensuel() });
        }

        // Attendu : par période, la somme de la mesure ; hors annuel, divisée par le nombre de jours (d'années pour le mois).
        private static List<KeyValuePair<string, decimal>> Attendu(IEnumerable<Vente> ventes, Func<Vente, decimal> mesure, int periode)
        {
            // The period index picks the grouping key: year, day of week, hour or month.
            Func<Vente, int> cle = new Func<Vente, int>[] { v => v.Date.Year, v => (int)v.Date.DayOfWeek, v => v.Heure, v => v.Date.Month }[periode];
            // A day is identified as DayOfYear + 1000 * Year, which is unique because DayOfYear
            // never exceeds 366. The monthly chart divides by the number of distinct years
            // instead. Example: weekly on store 1, the sales of J0 and J0 - 7 fall on the same
            // weekday, 90 + 50 + 70 = 210 over 2 days gives 105.
            Func<Vente, int> diviseur = new Func<Vente, int>[] { null, v => v.Date.DayOfYear + 1000 * v.Date.Year, v => v.Date.DayOfYear + 1000 * v.Date.Year, v => v.Date.Year }[periode];
            Func<int, string> libelle = new Func<int, string>[] { k => k.ToString(), k => DateTimeFormatInfo.CurrentInfo.GetDayName((DayOfWeek)k), k => k + " h", k => new DateTime(2000, k, 1).ToString("MMM") }[periode];
            // (Key + 6) % 7 sends Sunday (0) to 6 and Monday (1) to 0, so weekdays are ordered
            // from Monday.
            return ventes.GroupBy(cle).OrderBy(g => periode == 1 ? (g.Key + 6) % 7 : g.Key)
                .Select(g => new KeyValuePair<string, decimal>(libelle(g.Key), Math.Round(g.Sum(mesure) / (diviseur == null ? 1 : g.Select(diviseur).Distinct().Count()), 6))).ToList();
        }

        private void Verifie(string axe, Func<Vente, decimal> mesure, Func<FilteredStatistique[]> graphes)
        {
            if (!Affichage)
                return;
            Parametre.CurrentUser.Params = new ParamsTest();
            // Without pooling, each Exec opens and then fully closes its own connection.
            NpgsqlConnectionStringBuilder admin = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("POLARIS_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres") { Pooling = false };
            // A random suffix of 12 hex characters lets concurrent or aborted runs avoid clashing
            // on the database name.
            string db = "polaris_charts" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Exec(admin.ConnectionString, "CREATE DATABASE " + db);
            string cs = new NpgsqlConnectionStringBuilder(admin.ConnectionString) { Database = db }.ConnectionString;
            try
            {
                Exec(cs, RepDaemonBase.Schema());
                // Sale i gets id i + 1 in entvte, ligvte and detvte, which links the three rows
                // one to one. Its hour is stored as a timestamp at half past that hour.
                // InvariantCulture keeps the decimal amounts and dates readable by SQL.
                for (int i = 0; i < Ventes.Length; i++)
                    Exec(cs, string.Format(CultureInfo.InvariantCulture,
                        "INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES ({0}, {1}, '{2:yyyy-MM-dd}');" +
                        "INSERT INTO ligvte (no_ligvte, no_entvte) VALUES ({0}, {0});" +
                        "INSERT INTO detvte (no_detvte, no_ligvte, pvt, remise, heure) VALUES ({0}, {0}, {3}, {4}, '{2:yyyy-MM-dd} {5:00}:30')",
                        i + 1, Ventes[i].Magasin, Ventes[i].Date, Ventes[i].Pvt, Ventes[i].Remise, Ventes[i].Heure));
                // The charts read the database through this connection list, so it is pointed at
                // the new database with the same credentials.
                SGBDM.ListeConnexions.Init($"postgresql://{admin.Username}:{admin.Password}@{admin.Host}:{admin.Port}/{db}");

                // These are the rows each unfiltered chart should cover, by period index. Example:
                // hourly keeps only J0, so 10 h gives 90 + 50 = 140 over 1 day, and 14 h gives 30.
                Func<Vente, bool>[] defauts = { v => true, v => v.Date == J0, v => v.Date == J0, v => v.Date.Year == J0.Year };
                FilteredStatistique[] sansFiltre = graphes();
                for (int p = 0; p < 4; p++)
                    Assert.Equal(Attendu(Ventes.Where(defauts[p]), mesure, p), Calcule(sansFiltre[p], cs, axe, null));
                // Fresh instances are created because each form is disposed at the end of Calcule,
                // and the chart control is disposed along with it.
                FilteredStatistique[] filtrees = graphes();
                for (int p = 0; p < 4; p++)
                    Assert.Equal(Attendu(Ventes.Where(v => v.Magasin == 1), mesure, p), Calcule(filtrees[p], cs, axe, "1"));
            }
            finally
            {
                // The finally block drops the database even when an assertion fails. FORCE also
                // ends any connection still open on it.
                SGBDM.ListeConnexions.CloseConnections(null);
                Exec(admin.ConnectionString, "DROP DATABASE " + db + " WITH (FORCE)");
            }
        }

        // Le graphique dans une fenêtre : le filtre saisi dans son panneau, puis Compute jusqu'à l'arrivée de la série.
        private static List<KeyValuePair<string, decimal>> Calcule(FilteredStatistique graphe, string cs, string axe, string magasin)
        {
            using (Form f = new Form { Width = 1000, Height = 600 })
            {
                graphe.Dock = DockStyle.Fill;
                f.Controls.Add(graphe);
                f.Show();
                // The first child of the filter panel holds the field combo box, the value text
                // box and the summary label.
                Control panneau = graphe.Controls.OfType<Listes.Extraction.PanneauFiltre>().Single().Controls[0];
                if (magasin != null)
                {
                    panneau.Controls.OfType<ComboBox>().Single().SelectedItem = "magasin";
                    panneau.Controls.OfType<TextBox>().Single().Text = magasin;
                }
                graphe.Compute();
                // La requête doit passer (sinon Traitment afficherait l'erreur dans une boîte modale).
                Exec(cs, ((SQLSelectQuery)graphe.GetType().GetMethod("GetSqlQuery").Invoke(graphe, null)).Query);
                // Messages are pumped until a series arrives, for at most 30 seconds. If it never
                // arrives, the Single below fails.
                Stopwatch sw = Stopwatch.StartNew();
                while (graphe.Stat.Series.Count == 0 && sw.Elapsed.TotalSeconds < 30)
                    Application.DoEvents();
                Assert.Equal(axe, graphe.Stat.Series.Single().Key);
                Assert.Contains(magasin == null ? "Aucun filtre" : "magasin : 1", panneau.Controls.OfType<Label>().Single().Text);
                // Values are rounded to 6 decimals, as in Attendu, so that equal results compare
                // as equal.
                return graphe.Stat.Series.Single().Value.Donnees.Select(d => new KeyValuePair<string, decimal>(d.Libelle, Math.Round(d.Valeur, 6))).ToList();
            }
        }
    }
}
