using System;
using System.IO;
using System.Linq;
using logger;
using RenviNex;
using RenviNex.Replication;
using RepClient;
using RepCommon;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    public class BusinessFixture : RepDaemonBase
    {
        public BusinessFixture() : base(11) { }

        public static long No(long id) => (id << 14) + 11;

        public RepMessage Envoi(params Instruction[] instrs) => Send("OPERATION", NewJob(instrs).ToXml());

        public string DerniereInstruction() => (string)Sql("SELECT instruction FROM operations ORDER BY pk_id DESC LIMIT 1");

        // Les entrées NF525 du journal du démon (niveau Audit).
        public string Journal() => string.Concat(Directory.GetFiles(Path.Combine(Daemon.Reglages.ZonePath, "logs"), "*", SearchOption.AllDirectories)
            .Select(f => { using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) using (var r = new StreamReader(s)) return r.ReadToEnd(); }));

        // Une vente signable : entête, ticket, une ligne et un règlement.
        public long Vente(long id, decimal pvt)
        {
            long l = No(id);
            Sql($"INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES ({l}, {No(1)}, current_date) ON CONFLICT DO NOTHING;" +
                $"INSERT INTO ligvte (no_ligvte, no_entvte, heure, total) VALUES ({l}, {l}, '2026-03-01 10:00', {pvt});" +
                $"INSERT INTO detvte (no_detvte, no_ligvte, code, qt_vte, pv, pvt, pvtttc, taxe1) VALUES ({l}, {l}, 'X', 1, {pvt}, {pvt}, {pvt}, 1.2);" +
                $"INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg) VALUES ({l}, {l}, 1, {pvt})");
            return l;
        }
    }

    // Les instructions métier (travail 3) et NF525 (travail 4), envoyées au démon par son port.
    public class BusinessTests : IClassFixture<BusinessFixture>
    {
        private readonly BusinessFixture F;
        public BusinessTests(BusinessFixture f) { F = f; }

        private static Fields Champs(params Field[] f)
        {
            Fields r = new Fields();
            r.Add(f);
            return r;
        }

        [Fact]
        public void StoresInsertUpdateQuarantineWithinTheQuota()
        {
            // La centrale (code 0) passe ; tout autre magasin dépasse le quota d'une installation sans licence.
            F.Job(RepDaemonBase.NewJob(new InstInsertMagasin(new[] { new Field("code_magasin", 0), new Field("nom", "Centrale") })));
            long centrale = Convert.ToInt64(F.Sql("SELECT no_magasin FROM magasin WHERE code_magasin = 0"));
            RepMessage refus = F.Envoi(new InstInsertMagasin(new[] { new Field("code_magasin", 12), new Field("nom", "Boutique") }));
            Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, refus.AnswerCode);
            Assert.Contains("0x01000016", refus.StrErr);
            Assert.Equal(0L, F.Count("magasin WHERE code_magasin = 12"));

            // Le dépôt donné sous un numéro distant est remappé.
            long boutique = BusinessFixture.No(700), distant = (90L << 14) + 3;
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({boutique}, 13, 'Boutique');" +
                $"INSERT INTO mappage VALUES ('magasin', {distant}, {centrale})");
            F.Job(RepDaemonBase.NewJob(new InstUpdateMagasin(new[] { new Field("code_depot", distant), new Field("ville", "Lyon") }, boutique.ToString())));
            Assert.Equal(centrale, Convert.ToInt64(F.Sql($"SELECT code_depot FROM magasin WHERE no_magasin = {boutique}")));

            // Mise en quarantaine, puis la sortie refusée par le quota.
            F.Job(RepDaemonBase.NewJob(new MagasinQuarantaine(boutique.ToString(), TypeQuarantaine.QUARANTAINE)));
            Assert.Equal(1, F.Sql($"SELECT quarantaine FROM magasin WHERE no_magasin = {boutique}"));
            refus = F.Envoi(new MagasinQuarantaine(boutique.ToString(), TypeQuarantaine.no));
            Assert.Contains("0x01000016", refus.StrErr);
            Assert.Equal(1, F.Sql($"SELECT quarantaine FROM magasin WHERE no_magasin = {boutique}"));
        }

        [Fact]
        public void ResyncUpdateRequestAndPhoto()
        {
            F.Sql("INSERT INTO rep_replicateur (no_rep_replicateur) VALUES (2), (3); UPDATE rep_replicateur SET quarantaine = 1 WHERE no_rep_replicateur = 3");
            F.Daemon.Menage();  // un fils : le démon garde les instructions de ses opérations
            F.Job(RepDaemonBase.NewJob(new InstGeneralResync(true)));
            Assert.Equal(1L, F.Count($"rep_sync WHERE no_rep_replicateur = 2 AND state = {(int)RepSyncStates.Wait}"));
            Assert.Contains("xsi:type=\"InstGeneralResync\" TIns=\"Replicateur\"", F.DerniereInstruction());  // rejouée sur les fils
            F.Sql("DELETE FROM rep_replicateur");
            F.Daemon.Menage();

            ParamMajPolaris maj = new ParamMajPolaris { VersionWanted = "polaris_99.1.0.0.zip" };
            F.Job(RepDaemonBase.NewJob(new InstUpdatePolaris(maj.ToXml())));
            Assert.Equal(maj.ToXml(), F.Sql("SELECT data_value FROM internaldatas WHERE data_name = 'POLARIS_UPDATE'"));
            Assert.Equal("polaris_99.1.0.0.zip", F.Daemon.MiseAJourPrevue.VersionWanted);

            F.Job(RepDaemonBase.NewJob(new InsertPhoto(Champs(new Field("no_photo", BusinessFixture.No(800)), new Field("data", "iVBORw0KGgo=")))));
            Assert.Equal("iVBORw0KGgo=", F.Sql($"SELECT data FROM photo WHERE no_photo = {BusinessFixture.No(800)}"));
        }

        [Fact]
        public void SaleSignedGrandTicketAndAuditSnapshots()
        {
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({BusinessFixture.No(1)}, 1, 'Vente') ON CONFLICT DO NOTHING");
            long t1 = F.Vente(10, 12m), t2 = F.Vente(11, 30m);
            foreach (long t in new[] { t1, t2 })
                F.Job(RepDaemonBase.NewJob(new InsSignerVente("ligvte", new MagicField("no_ligvte", t)), new InsGrandTicket(new MagicField("no_ligvte", t))));

            string s1 = (string)F.Sql($"SELECT signature FROM ligvte WHERE no_ligvte = {t1}"), s2 = (string)F.Sql($"SELECT signature FROM ligvte WHERE no_ligvte = {t2}");
            Assert.StartsWith("N\t\t", s1);
            Assert.Equal("O\t" + s1.Split('\t')[2], string.Join("\t", s2.Split('\t').Take(2)));
            Assert.Equal(42m, F.Sql($"SELECT gtr FROM grandticket WHERE no_ligvte = {t2}"));
            using (ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment()))
            {
                Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, t2), s2.Split('\t')[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTicketASigner(ctx, t2), ((string)F.Sql($"SELECT signature FROM grandticket WHERE no_ligvte = {t2}")).Split('\t')[2]));
                // Une ligne changée après coup casse la signature.
                F.Sql($"UPDATE detvte SET pvt = 3 WHERE no_ligvte = {t2}");
                Assert.False(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, t2), s2.Split('\t')[2]));
            }

            // Instantanés NF525 d'un règlement et d'un vendeur, avec leurs entrées d'audit.
            F.Sql($"INSERT INTO reglement (no_reglement, type_reg, libelle) VALUES ({BusinessFixture.No(20)}, 'es', 'Espèces');" +
                $"INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({BusinessFixture.No(21)}, 7, 'Martin', 'Léa')");
            F.Job(RepDaemonBase.NewJob(new InsRevReglement(new Field("no_reglement", BusinessFixture.No(20))), new InsRevUser(new Field("no_vendeur", BusinessFixture.No(21)))));
            Assert.Equal("Espèces", F.Sql($"SELECT r.libelle FROM reglement JOIN rev_reglement AS r USING (no_rev_reglement) WHERE reglement.no_reglement = {BusinessFixture.No(20)}"));
            Assert.Equal(7L, F.Sql($"SELECT r.code_user FROM vendeur JOIN rev_user AS r USING (no_rev_user) WHERE vendeur.no_vendeur = {BusinessFixture.No(21)}"));
            string journal = F.Journal();
            Assert.Contains("270 Modification de paramètre : reglement", journal);
            Assert.Contains("270 Modification de paramètre : vendeur", journal);
        }

        [Fact]
        public void SalePostingCreatesTheArticleThenCardAndVoucher()
        {
            // Le code vendu existe (critère, taille) mais pas l'article du magasin : il est créé à la volée, puis la vente est portée.
            long m = BusinessFixture.No(2), cm = BusinessFixture.No(31), lt = BusinessFixture.No(32), d = BusinessFixture.No(40), bon = BusinessFixture.No(41), carte = BusinessFixture.No(42);
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom, no_monnaies) VALUES ({m}, 2, 'Sud', 1);" +
                $"INSERT INTO modele (no_modele, code_modele, no_grille_taille) VALUES ({BusinessFixture.No(30)}, 'POLO', 1);" +
                $"INSERT INTO critmod (no_critmod, no_modele) VALUES ({cm}, {BusinessFixture.No(30)}); INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille) VALUES ({lt}, 'M', 1);" +
                $"INSERT INTO code (no_code, code, type) VALUES ({BusinessFixture.No(33)}, '2000000000017', 1), ({BusinessFixture.No(34)}, '2900000000011', 4);" +
                $"INSERT INTO critcode (no_critcode, no_code, no_critmod, no_libtaille) VALUES ({BusinessFixture.No(35)}, {BusinessFixture.No(33)}, {cm}, {lt});" +
                $"INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES ({d}, {m}, '2026-03-02');" +
                $"INSERT INTO carte (no_carte, date_emit) VALUES ({carte}, '2026-01-01');" +
                $"INSERT INTO ligvte (no_ligvte, no_entvte, no_carte, heure, total) VALUES ({d}, {d}, {carte}, '2026-03-02 11:00', 50);" +
                $"INSERT INTO detvte (no_detvte, no_ligvte, code, qt_vte, pv, pvt) VALUES ({d}, {d}, '2000000000017', 1, 50, 50);" +
                $"INSERT INTO reglement (no_reglement, type_reg) VALUES ({BusinessFixture.No(43)}, 'rb');" +
                $"INSERT INTO bon (no_bon, no_code, montant, date_validite) VALUES ({bon}, {BusinessFixture.No(34)}, 10, '2026-02-01');" +
                $"INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg, no_bon) VALUES ({d}, {d}, {BusinessFixture.No(43)}, 10, {bon})");
            F.Job(RepDaemonBase.NewJob(new InstMajDetvteMagic(d),
                new InstMajCarte(carte.ToString()) { Date_Vte = new DateTime(2026, 3, 2), Vente = 50, TotalVente = 50, N_Article = 1, TotalArticle = 1, N_Passage = 1, TotalPassage = 1, N_Point = 5 },
                new InstMajBon(bon)));

            Assert.Equal(1m, F.Sql($"SELECT qvt FROM article WHERE no_magasin = {m} AND no_critmod = {cm} AND no_libtaille = {lt}"));
            Assert.Equal(2, F.Sql($"SELECT maj FROM detvte WHERE no_detvte = {d}"));
            Assert.Equal(new object[] { 50m, 1, 5, new DateTime(2026, 3, 2) }, new[] { F.Sql($"SELECT vente FROM carte WHERE no_carte = {carte}"),
                F.Sql($"SELECT n_passage FROM carte WHERE no_carte = {carte}"), F.Sql($"SELECT n_point FROM carte WHERE no_carte = {carte}"), F.Sql($"SELECT date_passage FROM carte WHERE no_carte = {carte}") });
            Assert.Equal(1, F.Sql($"SELECT n_retour FROM bon WHERE no_bon = {bon}"));

            // Un gencod de plus pour ce critère et cette taille : code et lien critcode.
            F.Job(RepDaemonBase.NewJob(new InstGencodMagic(Champs(new Field("no_code", BusinessFixture.No(36)), new Field("code", "3700000000015"), new Field("type", 1)), new MagicField("no_critmod", cm), lt)));
            Assert.Equal(1L, F.Count($"code JOIN critcode USING (no_code) WHERE code = '3700000000015' AND no_critmod = {cm} AND no_libtaille = {lt}"));
        }
    }
}
