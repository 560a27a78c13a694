/*
 * Tests build sales through MetierDebit in a replicator context from a shared class fixture, then
 * check the saved rows with Count and Sql queries. Because the fixture lives for the whole class,
 * rows that one test inserts stay visible to the others in whatever order xunit runs them: sale
 * prices, a second member and a prepaid card code. The later tests use dates after June 2025, so
 * the sale prices added by the first test cannot affect them.
 */
using System;
using System.Collections.Generic;
using evroBex;
using LoadResources;
using ralrifen_GestionStock;
using ralrifen_GestionStock.QueVeuxTu;
using RenviNex;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Base de RepDaemon (sql/schema.sql) et un magasin, un article de 20 € (code 3000000000017), une carte à points.
    public class VentesFixture : RepDaemonBase
    {
        public VentesFixture() : base(11)
        {
            Sql("INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (1, 12, 'Ventes'); INSERT INTO vendeur (no_vendeur, code_vendeur) VALUES (1, 7);" +
                "INSERT INTO groupe_taxe (no_groupe_taxe, taxe1, code_tva) VALUES (16384, 1.2, 'N'); INSERT INTO classification VALUES (100, 'SF', 'Divers', 16384, 0);" +
                "INSERT INTO modele (no_modele, libelle, no_sous_famille, no_groupe_taxe) VALUES (1, 'Pull', 100, 16384); INSERT INTO critmod (no_critmod, no_modele, no_collection) VALUES (1, 1, 1);" +
                "INSERT INTO libtaille (no_libtaille, libelle) VALUES (1, 'M'); INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille, pva) VALUES (10, 1, 1, 1, 20);" +
                "INSERT INTO code (no_code, code, type) VALUES (1, '3000000000017', 1); INSERT INTO critcode VALUES (1, 1, 1, 1);" +
                "INSERT INTO reglement (no_reglement, type_reg) VALUES (1, 'es'), (2, 'cc'), (3, 'rg'), (4, 'rb'), (5, 'cpp'), (6, 'rpp');" +
                "INSERT INTO familleclient VALUES (1, 0, 0); INSERT INTO membre (no_membre, no_familleclient, nom) VALUES (1, 1, 'Client');" +
                "INSERT INTO typecarte (no_typecarte, actioncarte, point_par_euro) VALUES (1, 1, 1); INSERT INTO carte (no_carte, no_membre, no_typecarte, no_magasin, n_point) VALUES (1, 1, 1, 1, 5);");
        }

        /// <summary>
        /// Each call creates a new context from the fixture's daemon; the tests dispose it with
        /// using before querying what it saved.
        /// </summary>
        public ContexteReplicateur Ctx() => Daemon.CreateContext(new ProgressTraitment());
    }

    // Job 12 : ticket (prix soldés, points), import MetaCentral, vente WebConnect.
    public class VentesTests : IClassFixture<VentesFixture>
    {
        private readonly VentesFixture F;
        public VentesTests(VentesFixture f) { F = f; }

        /// <summary>
        /// Gets or creates the sales day for the date and saves it only when it is new, so the
        /// debit is created on a stored day. The tests call this several times on one context with
        /// different dates.
        /// </summary>
        MetierDebit Debit(ContexteMetier ctx, DateTime date)
        {
            MetierJourneeVente jv = MetierJourneeVente.AutoCreateVente(ctx, date, 1, 1, true, false);
            if (jv.IsCreation())
                jv.Sauvegarde(ctx, true);
            return jv.CreateDebit(ctx, 1, false);
        }

        [Fact]
        public void SoldeEtPromoLePlusBasGagne()
        {
            // Two sale prices cover June 2025: 15 for the whole month, and a 12 promotion from the
            // 10th to the 20th.
            F.Sql("INSERT INTO solde (no_solde, no_article, pvs, promo, date_debut, date_fin) VALUES (1, 10, 15, false, '2025-06-01', '2025-06-30'), (2, 10, 12, true, '2025-06-10', '2025-06-20')");
            using (ContexteReplicateur ctx = F.Ctx())
            {
                // On 5 June only the 15 price applies, so 2 units give PVT 30. On 15 June both
                // apply, and the lower 12 wins with promo status. On 1 July neither applies, and
                // the article's catalogue price of 20 comes back.
                DetVte solde = Debit(ctx, new DateTime(2025, 6, 5)).AddDetail(ctx, "3000000000017", TAction.ENREG_VENTE, 2);
                Assert.Equal(StatutVte.cSolde, solde.Statut);
                Assert.Equal(30m, solde.PVT);
                DetVte promo = Debit(ctx, new DateTime(2025, 6, 15)).AddDetail(ctx, "3000000000017", TAction.ENREG_VENTE);
                Assert.Equal(StatutVte.cPromo, promo.Statut);
                Assert.Equal(12m, promo.PVT);
                Assert.Equal(20m, Debit(ctx, new DateTime(2025, 7, 1)).AddDetail(ctx, "3000000000017", TAction.ENREG_VENTE).PVT);
            }
        }

        [Fact]
        public void TicketSauveAvecPointsDeCarte()
        {
            using (ContexteReplicateur ctx = F.Ctx())
            {
                MetierDebit d = Debit(ctx, new DateTime(2025, 8, 1));
                // Card 1 starts with 5 points, and its card type gives one point per euro.
                Assert.NotNull(d.AddCarte(ctx, 1));
                d.AddDetail(ctx, "3000000000017", TAction.ENREG_VENTE);
                // The payment is given no amount, yet the saved modreg row is expected to carry
                // the full 20.
                d.AddModReg("es", null);
                // 20 at one point per euro gives 20 points, and saving the ticket brings the card
                // to 5 + 20 = 25.
                Assert.Equal(20, d.GetPointGagne());
                d.Sauvegarde(ctx, true);
                Assert.False(d.IsCreation());
            }
            Assert.Equal(1L, F.Count("ligvte WHERE no_carte = 1 AND total = 20"));
            Assert.Equal(1L, F.Count("detvte JOIN ligvte USING(no_ligvte) WHERE no_carte = 1 AND no_article = 10 AND pvt = 20"));
            Assert.Equal(1L, F.Count("modreg JOIN ligvte USING(no_ligvte) WHERE no_carte = 1 AND rg = 20"));
            Assert.Equal(25L, Convert.ToInt64(F.Sql("SELECT n_point FROM carte WHERE no_carte = 1")));
            Assert.Equal(1L, F.Count("detvte JOIN ligvte USING(no_ligvte) WHERE no_carte = 1 AND maj = 2 AND signature <> ''"));
        }

        [Fact]
        public void ImportationUneSeuleFois()
        {
            // The cachemembre row holds member 2 with key K2; the imported ticket carries key K2
            // and is expected on that member's card 2.
            F.Sql("INSERT INTO membre (no_membre, nom) VALUES (2, 'Importé'); INSERT INTO carte (no_carte, no_membre, no_typecarte, no_magasin) VALUES (2, 2, 1, 1);" +
                "INSERT INTO cachemembre VALUES (1, 2, 'META', 'K2')");
            var t = new MetierDebit.Ticket { TagMeta = "META-1", DateValeur = new DateTime(2025, 9, 1), CodeMagasin = 12, Caisse = 3, Cles = { "K2" } };
            t.Details.Add(new MetierDebit.Ticket.Detail { CodeBarre = "3000000000017", Qte = 1, PVT = 18, Taxe = 1.2m });
            t.Reglements.Add(new MetierDebit.Ticket.Reglement { Type = "es", Rg = 18 });
            var mc = new MetaCentral.MetaComportement { NoCaisse = 1 };
            // This ticket shares the very same detail list as t but has no payment, so its 18 is
            // not balanced.
            var desequilibre = new MetierDebit.Ticket { TagMeta = "META-0", DateValeur = t.DateValeur, CodeMagasin = 12, Caisse = 3, Details = t.Details };
            using (ContexteReplicateur ctx = F.Ctx())
            {
                // The unbalanced import must not throw out of Importation, must leave no
                // transaction open and must save no row. The valid ticket is imported twice but
                // must be stored once, as the META-1 count shows.
                MetierDebit.Ticket.Importation(ctx, mc, desequilibre);
                Assert.False(ctx.IsTransaction);
                MetierDebit.Ticket.Importation(ctx, mc, t);
                MetierDebit.Ticket.Importation(ctx, mc, t);
            }
            Assert.Equal(1L, F.Count("ligvte WHERE tagmeta = 'META-1' AND total = 18 AND no_carte = 2"));
            Assert.Equal(1L, F.Count("detvte JOIN ligvte USING(no_ligvte) WHERE tagmeta = 'META-1'"));
            Assert.Equal(0L, F.Count("ligvte WHERE tagmeta = 'META-0'"));
        }

        [Fact]
        public void VenteWebConnect()
        {
            // CodeCaissier 7 matches the seller code inserted by the fixture.
            var cfg = new WebConnectConfig { NoMagasin = 1, CodeCaisse = 2, CodeCaissier = 7 };
            Func<string, MetierDebit.WebConnectVenteUpdateable> vente = code => new MetierDebit.WebConnectVenteUpdateable
            {
                RefExt = "A1", DateVente = new DateTime(2025, 10, 1), Client = new ralrifen_Clients.MetierClient.WebConnectClientMinimal { RefExt = "C1", Nom = "Web" },
                Details = { new MetierDebit.WebConnectDetailVente { SKU = "3000000000017", MontantTTC = 20 } },
                Reglements = { new MetierDebit.WebConnectReglement { Code = code, Montant = 20 } },
            };
            using (ContexteReplicateur ctx = F.Ctx())
            {
                // "RF" is not one of the payment types the fixture inserts, so the sale is refused
                // with an error that names it.
                LException e = Assert.Throws<LException>(() => vente("RF").CreateMetierDebit(ctx, cfg, true));
                Assert.Contains("RF", e.Message);
                MetierDebit d = vente("cc").CreateMetierDebit(ctx, cfg, true);
                Assert.False(d.IsCreation());
                // A second sale with the same RefExt gives back the same no_ligvte instead of a
                // new ticket, which the single WC-A1 row counted at the end confirms.
                Assert.Equal(d.GetPrincipalMagicField("no_ligvte").Value, vente("cc").CreateMetierDebit(ctx, cfg, true).GetPrincipalMagicField("no_ligvte").Value);

                // Recharge de 50 d'une carte prépayée à 80 sur 100 : refusée, elle passerait sa valeur maximum.
                F.Sql("INSERT INTO code (no_code, code, type) VALUES (2, 'CP1', 0); INSERT INTO cpcarte (no_cpcarte, no_code, valeur, valeur_max) VALUES (1, 2, 80, 100)");
                MetierDebit.WebConnectVenteUpdateable recharge = vente("cc");
                recharge.RefExt = "A2";
                // The payment of 70 covers the 20 article plus the 50 recharge, so the only ground
                // left for refusal is the card's ceiling: 80 + 50 = 130, which is over 100.
                recharge.Reglements[0].Montant = 70;
                recharge.RechargeCartePrePayees.Add(new MetierDebit.WebConnectCartePrePayee { Code = "CP1", Montant = 50 });
                Assert.Contains("CP1", Assert.Throws<LException>(() => recharge.CreateMetierDebit(ctx, cfg, true)).Message);
            }
            // Only WC-A1 rows are counted; the refused recharge used RefExt A2.
            Assert.Equal(1L, F.Count("ligvte WHERE tag = 'WC-A1' AND total = 20"));
            Assert.Equal(1L, F.Count("modreg JOIN ligvte USING(no_ligvte) WHERE tag = 'WC-A1' AND rg = 20"));
            Assert.Equal(1L, F.Count("ligvte AS l JOIN carte AS c USING(no_carte) WHERE l.tag = 'WC-A1' AND l.no_membre = c.no_membre"));  // sur la carte du client créé
        }
    }
}
