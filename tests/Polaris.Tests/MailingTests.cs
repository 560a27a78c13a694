using System;
using System.IO;
using Filters;
using LienSGBDM;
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
                Assert.False(m.CheckData(ctx, (s, e) => Assert.Equal(1, e.Erreur)));
                m.SetMailingLibelle("Printemps");
                m.GetMailingParams().AllClient = true;
                FilterComponent f = new FilterComponent();
                f.RegisterAllFilters();
                f["membre"].Datas["2"] = Filters.Extractor.Filter.FilterMode.Include;
                m.AddFilters(false, f, null);
                Assert.Contains("AND NOT m.no_membre IN (SELECT m.no_membre FROM membre AS m", m.GetMailingWhere(ctx));
                m.Sauvegarde(ctx, true);
                long no = m.GetMailingNoMailing().Value;
                // 2 retiré par le filtre, 3 ne veut pas être contacté
                Assert.Equal(1, F.Count("mailingmembre WHERE no_mailing = " + no));
                Assert.Equal(1L, F.Sql("SELECT no_membre FROM mailingmembre WHERE no_mailing = " + no));
                m.GetMailingParams().Bons = new MetierMailing.InfoBon { GenerationBon = true, Type = MetierMailing.TypeDeBon.FIXE, Montant = 7.5m, NJour = 30 };
                m.Sauvegarde(ctx, true);
                m.CalculBons(ctx);
                Assert.Equal(7.5m, F.Sql("SELECT b.montant FROM mailingmembre cm JOIN bon b ON b.no_bon = cm.no_bon WHERE cm.no_mailing = " + no));
                MetierMailing relu = MetierMailing.LoadMailing(ctx, no);
                Assert.Equal("Printemps", relu.GetMailingLibelle());
                Assert.Single(relu.GetMailingFilters());
                Assert.Equal("b.montant", MetierMailing.ChampSQL.Return(MetierMailing.ChampExport.MontantBon));
            }
        }
    }
}
