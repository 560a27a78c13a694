using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Filters;
using LienSGBDM;
using Mailing;
using Npgsql;
using Polaris;
using ralrifen_GestionStock.Metier.Client;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Campagnes de publipostage (003) : base de schema.sql, écritures par RepDaemon.
    public class MailingFixture : RepDaemonBase
    {
        public MailingFixture() : base(13)
        {
            // Member 3 is linked to the diffusion "Refus" flagged true, which keeps it out of
            // every campaign built in these tests.
            Sql("INSERT INTO membre (no_membre, nom, prenom, tel2) VALUES (1, 'Alpha', 'A', '0612345678'), (2, 'Beta', 'B', ''), (3, 'Gamma', 'C', '0712345678');"
                + "INSERT INTO clidiffusion VALUES (1, 'Refus', true); INSERT INTO clidiffusionlien VALUES (1, 3, 1)");
        }

        public ReglagesPoste Poste()
        {
            NpgsqlConnectionStringBuilder b = new NpgsqlConnectionStringBuilder(ConnectionString);
            return ReglagesPoste.Lire(new[] { $"Database=postgresql://{b.Username}:{b.Password}@{b.Host}:{b.Port}/{b.Database}", "RepDaemonPort=" + Daemon.ListeningPort, "Profil=16384" });
        }
    }

    public class MailingTests : IClassFixture<MailingFixture>
    {
        private readonly MailingFixture F;
        public MailingTests(MailingFixture F) { this.F = F; }

        [Fact]
        public void Campagne_filtree_sauvee_par_RepDaemon_avec_ses_bons()
        {
            Program.Connecte(F.Poste());
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment()))
            {
                MetierMailing m = new MetierMailing();
                m.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.CSV };
                // This runs before any label is set, so the callback must receive Erreur 1 and
                // CheckData must return false.
                Assert.False(m.CheckData(ctx, (s, e) => Assert.Equal(1, e.Erreur)));
                m.SetMailingLibelle("Printemps");
                m.GetMailingParams().AllClient = true;
                FilterComponent f = new FilterComponent();
                f.RegisterAllFilters();
                f["membre"].Datas["2"] = Filters.Extractor.Filter.FilterMode.Include;
                m.AddFilters(false, f, null);
                // Member 2 is marked Include, yet it ends up in an AND NOT … IN clause when the
                // filters are added with false.
                Assert.Contains("AND NOT m.no_membre IN (SELECT m.no_membre FROM membre AS m", m.GetMailingWhere(ctx));
                m.Sauvegarde(ctx, true);
                long no = m.GetMailingNoMailing().Value;
                // 2 retiré par le filtre, 3 ne veut pas être contacté
                Assert.Equal(1, F.Count("mailingmembre WHERE no_mailing = " + no));
                Assert.Equal(1L, F.Sql("SELECT no_membre FROM mailingmembre WHERE no_mailing = " + no));
                // Without DISPLAY only the form check is skipped, and the rest of the test still
                // runs.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    using (GenerationBon g = new GenerationBon()) // page des bons hors fenêtre : bon coché à 0 signalé, sans exception
                    {
                        g.SetMailingParams(m);
                        m.GetMailingParams().Bons = new MetierMailing.InfoBon();
                        ((System.Windows.Forms.CheckBox)g.Controls.Find("vCheckGBon", true)[0]).Checked = true;
                        Assert.False(g.CheckData());
                    }
                m.GetMailingParams().Bons = new MetierMailing.InfoBon { GenerationBon = true, Type = MetierMailing.TypeDeBon.FIXE, Montant = 7.5m, NJour = 30 };
                // The campaign is saved again so the voucher settings are stored before CalculBons
                // runs on the same mailing number.
                m.Sauvegarde(ctx, true);
                m.CalculBons(ctx);
                Assert.Equal(7.5m, F.Sql("SELECT b.montant FROM mailingmembre cm JOIN bon b ON b.no_bon = cm.no_bon WHERE cm.no_mailing = " + no));
                MetierMailing relu = MetierMailing.LoadMailing(ctx, no);
                Assert.Equal("Printemps", relu.GetMailingLibelle());
                Assert.Single(relu.GetMailingFilters());
                // The export field for the voucher amount uses the same b alias as the queries
                // above.
                Assert.Equal("b.montant", MetierMailing.ChampSQL.Return(MetierMailing.ChampExport.MontantBon));

                // Bon de 10 % des ventes de 2024 dans la monnaie choisie : celles d'un magasin d'une autre monnaie n'y sont pas.
                F.Sql("INSERT INTO magasin (no_magasin, code_magasin, no_monnaies) VALUES (950, 95, 1), (951, 96, 2);"
                    + "INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (950, 950, '2024-03-01'), (951, 951, '2024-03-01');"
                    + "INSERT INTO ligvte (no_ligvte, no_entvte, no_membre, total) VALUES (950, 950, 1, 100), (951, 951, 1, 300)");
                MetierMailing p = Campagne(ctx, "Pourcentage", DateTime.Today);
                p.GetMailingParams().Bons = new MetierMailing.InfoBon { GenerationBon = true, Type = MetierMailing.TypeDeBon.POURCENTAGE, NoMonnaies = 1, Montant = 10,
                    DateDebut = new DateTime(2024, 1, 1), DateFin = new DateTime(2024, 12, 31) };
                p.Sauvegarde(ctx, true);
                p.CalculBons(ctx);
                // 10 is 10 % of the 100 sold in shop 950 (currency 1). Counting the 300 from shop
                // 951 (currency 2) as well would give 40.
                Assert.Equal(10m, F.Sql("SELECT b.montant FROM mailingmembre cm JOIN bon b ON b.no_bon = cm.no_bon WHERE cm.no_membre = 1 AND cm.no_mailing = " + p.GetMailingNoMailing()));
            }
        }

        /// <summary>
        /// Saves a CSV campaign over all members, so each test works on its own mailing number.
        /// </summary>
        private MetierMailing Campagne(ContexteFrontEnd ctx, string Nom, DateTime Exp)
        {
            MetierMailing m = new MetierMailing();
            m.SetMailingLibelle(Nom);
            m.SetMailingDateExp(Exp);
            m.GetMailingParams().Methods = new[] { MetierMailing.TypeEnvoi.CSV };
            m.GetMailingParams().AllClient = true;
            m.Sauvegarde(ctx, true);
            return m;
        }

        [Fact]
        public void Resultats_par_jour_puis_cloture()
        {
            Program.Connecte(F.Poste());
            DateTime j = DateTime.Today.AddDays(-3);
            F.Sql("INSERT INTO magasin (no_magasin, code_magasin, t_symbole) VALUES (900, 90, '€');"
                + $"INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (901, 900, '{j:yyyy-MM-dd}'), (902, 900, '{j.AddDays(1):yyyy-MM-dd}');"
                + "INSERT INTO ligvte (no_ligvte, no_entvte, no_membre) VALUES (911, 901, 1), (912, 901, NULL), (913, 902, 1);"
                + "INSERT INTO detvte (no_detvte, no_ligvte, qt_vte, pv, pvs, pvt, pamp) VALUES (921, 911, 2, 10, 10, 20, 4), (922, 912, 1, 5, 5, 5, 1), (923, 913, 1, 8, 6, 6, 2)");
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment()))
            {
                MetierMailing m = Campagne(ctx, "Résultats", j);
                m.GetInfoMailing(ctx, true);
                List<MetierMailing.InfoMailingJour> jours = m.GetInfoMailingJour();
                Assert.Equal(new[] { j, j.AddDays(1) }, jours.Select(x => x.DateVte));
                // le client 1 est dans la campagne, la vente sans client ne compte que dans le total du magasin
                Assert.Equal(new[] { 20m, 6m }, jours.Select(x => x.Ca));
                // TCa also counts the sale without a member, so the first day is 20 + 5 = 25.
                Assert.Equal(new[] { 25m, 6m }, jours.Select(x => x.TCa));
                // Only detvte row 923 has pvs (6) below pv (8), so only the second day has a
                // sold-off amount.
                Assert.Equal(new[] { 0m, 6m }, jours.Select(x => x.MontantSolde));
                // 12 matches pvt 20 minus qt 2 × pamp 4.
                Assert.Equal(12m, jours[0].Marge);
                Assert.Equal("€", jours[0].Symbole);
                // Closing at j+1 still keeps both sale days, as the reloaded campaign shows.
                m.Clouture(ctx, j.AddDays(1));
                long no = m.GetMailingNoMailing().Value;
                Assert.Equal(j.AddDays(1), F.Sql("SELECT date_clo FROM mailing WHERE no_mailing = " + no));
                MetierMailing relu = MetierMailing.LoadMailing(ctx, no);
                Assert.Equal(j.AddDays(1), relu.GetMailingDateClo());
                relu.GetInfoMailing(ctx, true);
                Assert.Equal(2, relu.GetInfoMailingJour().Count);
            }
        }

        // Export : les champs cochés (mémorisés dans les préférences) deviennent les colonnes du CSV.
        [Fact]
        public void Export_des_champs_choisis_en_CSV()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            Program.Connecte(F.Poste());
            using (ContexteFrontEnd ctx = new ContexteFrontEnd(new ProgressTraitment()))
            using (SaisieExport s = new SaisieExport())
            {
                MetierMailing m = Campagne(ctx, "Export", DateTime.Today);
                BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(SaisieExport).GetField("_MetierMailing", bf).SetValue(s, m);
                Browse.Browse b = (Browse.Browse)typeof(SaisieExport).GetField("browse1", bf).GetValue(s);
                // The preference is stored before the handlers run, because the exported columns
                // are read from it.
                Parametre.CurrentUser.ConfortParams.SetParam("ExportationMailing", "OptionExportation", SerializableXml<List<MetierMailing.ChampExport>>.ToXml(
                    new List<MetierMailing.ChampExport> { MetierMailing.ChampExport.NoMembre, MetierMailing.ChampExport.NomPrenom }));
                typeof(SaisieExport).GetMethod("browse1_EvUpdateIUFirst", bf).Invoke(s, new object[] { b, EventArgs.Empty });
                typeof(SaisieExport).GetMethod("browse1_EventAvantGesliste", bf).Invoke(s, new object[] { b, EventArgs.Empty });
                Assert.EndsWith("WHERE cm.no_mailing = " + m.GetMailingNoMailing(), b.GetSqlQuery());
                List<object[]> lignes = new List<object[]>();
                // ORDER BY 1 gives the rows a fixed order, which the CSV comparison relies on.
                ctx.SQLReader(b.GetSqlQuery() + " ORDER BY 1", r => { object[] v = new object[r.DataReader.FieldCount]; r.DataReader.GetValues(v); lignes.Add(v); });
                b.Remplit(lignes);
                string csv = Path.GetTempFileName();
                b.ExportToCSV(csv);
                string[] l = File.ReadAllLines(csv);
                // The file is deleted before asserting, so a failing comparison leaves no temp
                // file behind.
                File.Delete(csv);
                // Member 3 is absent because of the refusal link set up by the fixture.
                Assert.Equal(new[] { "\"N° client\";\"Nom et prénom\"", "\"1\";\"Alpha A\"", "\"2\";\"Beta B\"" }, l);
            }
        }

        // Historique : courbes et barres par jour, par semaine au-delà de 30 jours.
        [Fact]
        public void Historique_trace_les_series_par_jour_et_par_semaine()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            Program.Connecte(F.Poste());
            DateTime j = new DateTime(2026, 3, 2);
            foreach (int ecart in new[] { 1, 40 })
                using (System.Windows.Forms.Form fm = new System.Windows.Forms.Form { Size = new System.Drawing.Size(800, 500) })
                using (HistoriqueMailing h = new HistoriqueMailing { Dock = System.Windows.Forms.DockStyle.Fill })
                {
                    fm.Controls.Add(h);
                    // Docked in a shown 800×500 form so the chart gets a non-zero size, since a
                    // Bitmap of width or height 0 throws.
                    fm.Show();
                    List<MetierMailing.InfoMailingJour> jours = new[] { j, j.AddDays(ecart) }.Select(d => new MetierMailing.InfoMailingJour { DateVte = d, No_Monnaies = 1, Symbole = "€", Qte = 2, Ca = 20, Marge = 12, TCa = 25, TMarge = 15 }).ToList();
                    typeof(HistoriqueMailing).GetMethod("CalculGraphe", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(h, new object[] { new List<MetierMailing.InfoMailing>(), jours });
                    GraphStat.Statistique st = (GraphStat.Statistique)typeof(HistoriqueMailing).GetField("statistique1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h);
                    Assert.Equal(4, st.Stat.Series.Count);
                    // With a 1-day gap there is one point per day. The 40-day gap is past 30 days,
                    // so points are weekly: six weeks, with the first and last at 20 and the empty
                    // weeks at 0.
                    Assert.Equal(ecart == 1 ? new[] { 20m, 20m } : new[] { 20m, 0m, 0m, 0m, 0m, 20m }, st.Stat.Series[0].Value.Donnees.Select(d => d.Valeur));
                    // 24 is the two Marge values of 12 added together.
                    Assert.Equal(24m, st.Stat.Series[2].Value.Total);
                    // Drawing only checks that rendering does not throw.
                    using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(st.Stat.Width, st.Stat.Height))
                        st.Stat.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
                }
        }
    }
}
