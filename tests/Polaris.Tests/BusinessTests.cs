/*
 * Integration tests that drive a replication daemon, built as node 11, through business and NF525
 * instructions. Each test seeds rows with raw SQL, runs the instructions as a job with F.Job, or
 * with F.Envoi when the reply matters, and then checks tables, signatures, archives and the audit
 * log. Every test shares one fixture and database, so each uses distinct ids through
 * BusinessFixture.No, and some inserts tolerate rows left by other tests. Stored signatures are
 * tab-separated, and their third field is checked against the string that Signature rebuilds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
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
        /// <summary>
        /// 11 is the node number. It is also the low part added by No and appears as NUR11 in
        /// archive and log names.
        /// </summary>
        public BusinessFixture() : base(11) { }

        /// <summary>
        /// Builds a key with the id in the high bits and 11 in the low 14 bits. No(1) = 16384 + 11
        /// = 16395, and No(700) = 11468811. Adding 16384 to a key gives the key of the next id,
        /// which the tests use as "+ 16384".
        /// </summary>
        public static long No(long id) => (id << 14) + 11;

        /// <summary>
        /// Sends the job as an OPERATION message and returns the reply. Tests use it where they
        /// must read AnswerCode and StrErr.
        /// </summary>
        public RepMessage Envoi(params Instruction[] instrs) => Send("OPERATION", NewJob(instrs).ToXml());

        /// <summary>
        /// The instruction XML of the most recent operations row, ordered by pk_id.
        /// </summary>
        public string DerniereInstruction() => (string)Sql("SELECT instruction FROM operations ORDER BY pk_id DESC LIMIT 1");

        // Les entrées NF525 du journal du démon (niveau Audit).
        public string Journal() => string.Concat(Directory.GetFiles(Path.Combine(Daemon.Reglages.ZonePath, "logs"), "*", SearchOption.AllDirectories)
            .Select(f => { using (var s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) using (var r = new StreamReader(s)) return r.ReadToEnd(); }));

        // Une vente signable : entête, ticket, une ligne et un règlement.
        public long Vente(long id, decimal pvt)
        {
            // One key serves as entvte, ligvte, detvte and modreg number, in store No(1). The sale
            // has one item at pvt with coefficient 1.2 and one payment of rg = pvt, so a negative
            // pvt gives a refund.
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

        /// <summary>
        /// Wraps the given fields, in order, into the Fields collection that some instructions
        /// take.
        /// </summary>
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
            // The store number is read back because the insert instruction chooses it.
            long centrale = Convert.ToInt64(F.Sql("SELECT no_magasin FROM magasin WHERE code_magasin = 0"));
            // Sent with Envoi so that the refusal can be read. It must carry error 0x01000016 and
            // leave no magasin row with code 12.
            RepMessage refus = F.Envoi(new InstInsertMagasin(new[] { new Field("code_magasin", 12), new Field("nom", "Boutique") }));
            Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, refus.AnswerCode);
            Assert.Contains("0x01000016", refus.StrErr);
            Assert.Equal(0L, F.Count("magasin WHERE code_magasin = 12"));

            // Le dépôt donné sous un numéro distant est remappé.
            long boutique = BusinessFixture.No(700), distant = (90L << 14) + 3;
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({boutique}, 13, 'Boutique');" +
                $"INSERT INTO mappage VALUES ('magasin', {distant}, {centrale})");
            // code_depot is sent as the remote key. The assertion shows that it is stored as the
            // mapped local key, centrale.
            F.Job(RepDaemonBase.NewJob(new InstUpdateMagasin(new[] { new Field("code_depot", distant), new Field("ville", "Lyon") }, boutique.ToString())));
            Assert.Equal(centrale, Convert.ToInt64(F.Sql($"SELECT code_depot FROM magasin WHERE no_magasin = {boutique}")));

            // Mise en quarantaine, puis la sortie refusée par le quota.
            F.Job(RepDaemonBase.NewJob(new MagasinQuarantaine(boutique.ToString(), TypeQuarantaine.QUARANTAINE)));
            Assert.Equal(1, F.Sql($"SELECT quarantaine FROM magasin WHERE no_magasin = {boutique}"));
            // Leaving quarantine is refused with the same code, and the column stays at 1.
            refus = F.Envoi(new MagasinQuarantaine(boutique.ToString(), TypeQuarantaine.no));
            Assert.Contains("0x01000016", refus.StrErr);
            Assert.Equal(1, F.Sql($"SELECT quarantaine FROM magasin WHERE no_magasin = {boutique}"));
        }

        [Fact]
        public void ResyncUpdateRequestAndPhoto()
        {
            // Two child replicators, 2 and 3, with 3 quarantined. Only replicator 2 is then
            // checked for a resync in Wait state.
            F.Sql("INSERT INTO rep_replicateur (no_rep_replicateur) VALUES (2), (3); UPDATE rep_replicateur SET quarantaine = 1 WHERE no_rep_replicateur = 3");
            F.Daemon.Menage();  // un fils : le démon garde les instructions de ses opérations
            F.Job(RepDaemonBase.NewJob(new InstGeneralResync(true)));
            Assert.Equal(1L, F.Count($"rep_sync WHERE no_rep_replicateur = 2 AND state = {(int)RepSyncStates.Wait}"));
            Assert.Contains("xsi:type=\"InstGeneralResync\" TIns=\"Replicateur\"", F.DerniereInstruction());  // rejouée sur les fils
            // Removing the replicators and running Menage again undoes this setup for the later
            // steps and for other tests on the shared fixture.
            F.Sql("DELETE FROM rep_replicateur");
            F.Daemon.Menage();

            // The update request is stored as its XML under POLARIS_UPDATE and is also loaded into
            // the daemon's MiseAJourPrevue.
            ParamMajPolaris maj = new ParamMajPolaris { VersionWanted = "polaris_99.1.0.0.zip" };
            F.Job(RepDaemonBase.NewJob(new InstUpdatePolaris(maj.ToXml())));
            Assert.Equal(maj.ToXml(), F.Sql("SELECT data_value FROM internaldatas WHERE data_name = 'POLARIS_UPDATE'"));
            Assert.Equal("polaris_99.1.0.0.zip", F.Daemon.MiseAJourPrevue.VersionWanted);

            // The photo goes in as Fields through Champs, and its data text must come back
            // unchanged.
            F.Job(RepDaemonBase.NewJob(new InsertPhoto(Champs(new Field("no_photo", BusinessFixture.No(800)), new Field("data", "iVBORw0KGgo=")))));
            Assert.Equal("iVBORw0KGgo=", F.Sql($"SELECT data FROM photo WHERE no_photo = {BusinessFixture.No(800)}"));
        }

        [Fact]
        public void SaleSignedGrandTicketAndAuditSnapshots()
        {
            // ON CONFLICT because Vente always uses store No(1), which another test may already
            // have inserted.
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({BusinessFixture.No(1)}, 1, 'Vente') ON CONFLICT DO NOTHING");
            // Sales of 12, 30 and -30, the last one a refund.
            long t1 = F.Vente(10, 12m), t2 = F.Vente(11, 30m), t3 = F.Vente(12, -30m);
            // Each sale is signed and then given its grand ticket in its own job, in the order t1,
            // t2, t3, which is the order the chain follows.
            foreach (long t in new[] { t1, t2, t3 })
                F.Job(RepDaemonBase.NewJob(new InsSignerVente("ligvte", new MagicField("no_ligvte", t)), new InsGrandTicket(new MagicField("no_ligvte", t))));

            string s1 = (string)F.Sql($"SELECT signature FROM ligvte WHERE no_ligvte = {t1}"), s2 = (string)F.Sql($"SELECT signature FROM ligvte WHERE no_ligvte = {t2}");
            // Signature layout: state, previous signature, own signature. The first sale has state
            // N and an empty previous field.
            Assert.StartsWith("N\t\t", s1);
            // The second sale has state O and carries the first sale's signature as its previous
            // field.
            Assert.Equal("O\t" + s1.Split('\t')[2], string.Join("\t", s2.Split('\t').Take(2)));
            // The running total after t2 is 12 + 30 = 42.
            Assert.Equal(42m, F.Sql($"SELECT gtr FROM grandticket WHERE no_ligvte = {t2}"));
            using (ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment()))
            {
                Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, t2), s2.Split('\t')[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTicketASigner(ctx, t2), ((string)F.Sql($"SELECT signature FROM grandticket WHERE no_ligvte = {t2}")).Split('\t')[2]));
                Assert.StartsWith("-30002000-3000,", Signature.GetChaineVenteASigner(ctx, t3));  // un remboursement signe ses règlements négatifs
                // Sans clé privée, signer ne remplace pas la clé publique : les signatures passées restent vérifiables.
                string cles = Crypte.DossierCles, publique = Directory.CreateDirectory(Path.Combine(F.Daemon.Reglages.ZonePath, "nf525-publique")).FullName;
                File.Copy(Path.Combine(cles, "nf525.pub"), Path.Combine(publique, "nf525.pub"), true);
                Crypte.DossierCles = publique;
                try
                {
                    // Without the private key, Signer throws CryptographicException, while
                    // Verifier still accepts the old signature.
                    Assert.Throws<CryptographicException>(() => Crypte.Signer("vente"));
                    Assert.True(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, t2), s2.Split('\t')[2]));
                }
                finally
                {
                    // Restored in finally so that later tests sign with the full key folder even
                    // if an assertion fails.
                    Crypte.DossierCles = cles;
                }
                // Une ligne changée après coup casse la signature.
                F.Sql($"UPDATE detvte SET pvt = 3 WHERE no_ligvte = {t2}");
                // The rebuilt string now holds pvt 3, so it no longer matches the stored
                // signature.
                Assert.False(Crypte.Verifier(Signature.GetChaineVenteASigner(ctx, t2), s2.Split('\t')[2]));
            }

            // Instantanés NF525 d'un règlement et d'un vendeur, avec leurs entrées d'audit.
            F.Sql($"INSERT INTO reglement (no_reglement, type_reg, libelle) VALUES ({BusinessFixture.No(20)}, 'es', 'Espèces');" +
                $"INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom) VALUES ({BusinessFixture.No(21)}, 7, 'Martin', 'Léa')");
            // One job takes snapshots of the payment method and the seller into rev_reglement and
            // rev_user. The source rows link to them through no_rev_reglement and no_rev_user.
            F.Job(RepDaemonBase.NewJob(new InsRevReglement(new Field("no_reglement", BusinessFixture.No(20))), new InsRevUser(new Field("no_vendeur", BusinessFixture.No(21)))));
            Assert.Equal("Espèces", F.Sql($"SELECT r.libelle FROM reglement JOIN rev_reglement AS r USING (no_rev_reglement) WHERE reglement.no_reglement = {BusinessFixture.No(20)}"));
            // The snapshot's code_user comes from the seller's code_vendeur, 7.
            Assert.Equal(7L, F.Sql($"SELECT r.code_user FROM vendeur JOIN rev_user AS r USING (no_rev_user) WHERE vendeur.no_vendeur = {BusinessFixture.No(21)}"));
            string journal = F.Journal();
            // Both snapshots must be logged with audit code 270 and the table name.
            Assert.Contains("270 Modification de paramètre : reglement", journal);
            Assert.Contains("270 Modification de paramètre : vendeur", journal);
        }

        [Fact]
        public void SalePostingCreatesTheArticleThenCardAndVoucher()
        {
            // Le code vendu existe (critère, taille) mais pas l'article du magasin : il est créé à la volée, puis la vente est portée.
            long m = BusinessFixture.No(2), cm = BusinessFixture.No(31), lt = BusinessFixture.No(32), d = BusinessFixture.No(40), bon = BusinessFixture.No(41), carte = BusinessFixture.No(42);
            // Code 2000000000017 (type 1) is linked through critcode to cm and size M, but store m
            // has no article for them. The sale of 50 is on card carte and is partly paid by a
            // voucher of 10 (type rb) whose validity ended before the sale.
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
            // One job posts the sale lines, updates the card with the given counters and then
            // updates the voucher.
            F.Job(RepDaemonBase.NewJob(new InstMajDetvteMagic(d),
                new InstMajCarte(carte.ToString()) { Date_Vte = new DateTime(2026, 3, 2), Vente = 50, TotalVente = 50, N_Article = 1, TotalArticle = 1, N_Passage = 1, TotalPassage = 1, N_Point = 5 },
                new InstMajBon(bon)));

            // The article was created in store m for cm and M, with one unit sold.
            Assert.Equal(1m, F.Sql($"SELECT qvt FROM article WHERE no_magasin = {m} AND no_critmod = {cm} AND no_libtaille = {lt}"));
            // maj is 2 once the line has been posted.
            Assert.Equal(2, F.Sql($"SELECT maj FROM detvte WHERE no_detvte = {d}"));
            // Card after the sale: vente 50, n_passage 1 and n_point 5 as sent, with date_passage
            // equal to the sale date.
            Assert.Equal(new object[] { 50m, 1, 5, new DateTime(2026, 3, 2) }, new[] { F.Sql($"SELECT vente FROM carte WHERE no_carte = {carte}"),
                F.Sql($"SELECT n_passage FROM carte WHERE no_carte = {carte}"), F.Sql($"SELECT n_point FROM carte WHERE no_carte = {carte}"), F.Sql($"SELECT date_passage FROM carte WHERE no_carte = {carte}") });
            // Using the voucher as payment counts one return.
            Assert.Equal(1, F.Sql($"SELECT n_retour FROM bon WHERE no_bon = {bon}"));
            // Sa ligne de vente annulée, le bon n'a plus de date de retour.
            F.Sql($"UPDATE ligvte SET annulation = true WHERE no_ligvte = {d}");
            // Re-running InstMajBon after the cancellation is what clears date_retour.
            F.Job(RepDaemonBase.NewJob(new InstMajBon(bon)));
            Assert.Equal(1L, F.Count($"bon WHERE no_bon = {bon} AND date_retour IS NULL"));

            // Un gencod de plus pour ce critère et cette taille : code et lien critcode.
            F.Job(RepDaemonBase.NewJob(new InstGencodMagic(Champs(new Field("no_code", BusinessFixture.No(36)), new Field("code", "3700000000015"), new Field("type", 1)), new MagicField("no_critmod", cm), lt)));
            Assert.Equal(1L, F.Count($"code JOIN critcode USING (no_code) WHERE code = '3700000000015' AND no_critmod = {cm} AND no_libtaille = {lt}"));

            // Le même gencod passé sur une taille sans dispotaille : son lien critcode suit, sans dispotaille.
            F.Sql($"INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille) VALUES ({BusinessFixture.No(37)}, 'L', 1)");
            // The same code number sent for size L, which has no dispotaille, must still get a
            // critcode link, with no_dispotaille null.
            F.Job(RepDaemonBase.NewJob(new InstGencodMagic(Champs(new Field("no_code", BusinessFixture.No(36)), new Field("code", "3700000000015"), new Field("type", 1)), new MagicField("no_critmod", cm), BusinessFixture.No(37))));
            Assert.Equal(1L, F.Count($"code JOIN critcode USING (no_code) WHERE code = '3700000000015' AND no_libtaille = {BusinessFixture.No(37)} AND no_dispotaille IS NULL"));
        }

        // Les entrées d'une archive zip, dans leur ordre, et leur réécriture.
        private static List<KeyValuePair<string, byte[]>> Entrees(Stream flux)
        {
            var r = new List<KeyValuePair<string, byte[]>>();
            using (ZipInputStream z = new ZipInputStream(flux))
                for (ZipEntry e; (e = z.GetNextEntry()) != null;)
                {
                    MemoryStream m = new MemoryStream();
                    z.CopyTo(m);
                    r.Add(new KeyValuePair<string, byte[]>(e.Name, m.ToArray()));
                }
            return r;
        }

        /// <summary>
        /// ToArray runs after the using block because disposing the ZipOutputStream writes the
        /// central directory. A MemoryStream still returns its bytes after it is closed.
        /// </summary>
        private static byte[] Zip(IEnumerable<KeyValuePair<string, byte[]>> entrees)
        {
            MemoryStream m = new MemoryStream();
            using (ZipOutputStream z = new ZipOutputStream(m))
                foreach (var e in entrees)
                {
                    z.PutNextEntry(new ZipEntry(e.Key));
                    z.Write(e.Value, 0, e.Value.Length);
                }
            return m.ToArray();
        }

        // Le premier octet de l'entrée nommée changé.
        private static IEnumerable<KeyValuePair<string, byte[]>> Altere(IEnumerable<KeyValuePair<string, byte[]>> entrees, string nom) =>
            entrees.Select(e => e.Key != nom ? e : new KeyValuePair<string, byte[]>(nom, new[] { (byte)(e.Value[0] ^ 1) }.Concat(e.Value.Skip(1)).ToArray()));

        /// <summary>
        /// Hashes with the algorithm Crypte creates, so the result suits Crypte.SignerHash below.
        /// </summary>
        private static byte[] Sha(byte[] b) { using (HashAlgorithm h = Crypte.CreerAlgorithmeDeHash()) return h.ComputeHash(b); }

        [Fact]
        public void DailyArchiveChecksEverySignatureAndDetectsAChangedByte()
        {
            long t = F.Vente(50, 20m);
            // Dates the sale header to 2026-04-01 so that the daily archive of that day picks it
            // up.
            F.Sql($"UPDATE entvte SET datecreate = '2026-04-01', ouverture = '2026-04-01 08:00' WHERE no_entvte = {t}");
            F.Job(RepDaemonBase.NewJob(new InsSignerVente("ligvte", new MagicField("no_ligvte", t)), new InsGrandTicket(new MagicField("no_ligvte", t))));
            string zone = F.Daemon.Reglages.ZonePath, journal = Path.Combine(zone, "audit-nf525", "Polaris", "2026");
            Directory.CreateDirectory(journal);
            // A prewritten Polaris audit log for the same day, placed under a year folder, so that
            // the archive must include it.
            File.WriteAllText(Path.Combine(journal, "audit-nf525-20260401-NUR11.log"), "20 Archivage\n");

            // Daily archive for 2026-04-01. The file name is built from that date and NUR11.
            F.Job(RepDaemonBase.NewJob(new InsArchive(new DateTime(2026, 4, 1), "", InsArchive.TypeGeneneration.JourDate)));
            string fichier = Path.Combine(zone, "Archives", "Journee", "Archive20260401-NUR11.zip");
            var entrees = Entrees(File.OpenRead(fichier));
            string[] noms = entrees.Select(e => e.Key).ToArray();
            Assert.Contains("Documentation de l'archive.html", noms);
            // The log is archived under audit-nf525/Polaris/ without its year folder.
            Assert.Contains("audit-nf525/Polaris/audit-nf525-20260401-NUR11.log", noms);
            Assert.DoesNotContain("Erreur.log", noms);  // chaque signature relue est bonne
            string ventes = Encoding.UTF8.GetString(entrees.First(e => e.Key == "AR-R13-611-J-DS-20260401-NUR11.csv").Value);
            // The sales CSV carries the sale's own signature, the third field of ligvte.signature.
            Assert.Contains(((string)F.Sql($"SELECT signature FROM ligvte WHERE no_ligvte = {t}")).Split('\t')[2], ventes);
            Assert.Contains("20 Archivage fiscal de période : Période journalière 20260401 pour le NUR 11", F.Journal());
            // The archiving run is also written to the RepDaemon audit log, named after today's
            // UTC date rather than the archived day.
            Assert.Contains("20 Archivage fiscal de période", string.Concat(Directory.GetFiles(Path.Combine(zone, "audit-nf525", "RepDaemon"),  // le journal d'audit du jour
                $"audit-nf525-{DateTime.UtcNow:yyyyMMdd}-NUR11.log", SearchOption.AllDirectories).Select(f => File.ReadAllText(f))));
            // l'archive du jour de ces journaux (App, Archivages) : une seule entrée par nom de fichier
            F.Job(RepDaemonBase.NewJob(new InsArchive(DateTime.UtcNow.Date, "", InsArchive.TypeGeneneration.JourDate)));
            Assert.Single(Entrees(File.OpenRead(Path.Combine(zone, "Archives", "Journee", $"Archive{DateTime.UtcNow:yyyyMMdd}-NUR11.zip"))), e => e.Key.StartsWith("audit-nf525/RepDaemon/"));
            Assert.True(InsArchive.VerificationGrandTotalPeriode(fichier));
            // The altered copy goes to a separate .alt file, so the real archive stays valid for
            // the check above.
            File.WriteAllBytes(fichier + ".alt", Zip(Altere(entrees, "AR-R13-611-J-DS-20260401-NUR11.csv")));
            Assert.False(InsArchive.VerificationGrandTotalPeriode(fichier + ".alt"));

            // Une archive signée fichier par fichier (signature.txt) : acceptée, puis refusée dès qu'un octet change.
            var fichiers = new[] { "AR-R13-611.csv", "Documentation de l'archive.html" }.Select(n => entrees.First(e => e.Key.StartsWith(n.Replace(".csv", "")))).ToList();
            // signature.txt layout: one "name<TAB>signed hash" line per file, then the signed hash
            // of all file bytes concatenated in that order. The last line, added below, signs the
            // hash of the preceding lines, each followed by Environment.NewLine. The lines are
            // joined with \n.
            var lignes = fichiers.Select(e => e.Key + "\t" + Crypte.SignerHash(Sha(e.Value))).Concat(new[] { Crypte.SignerHash(Sha(fichiers.SelectMany(e => e.Value).ToArray())) }).ToList();
            lignes.Add(Crypte.SignerHash(Sha(Encoding.UTF8.GetBytes(string.Concat(lignes.Select(l => l + Environment.NewLine))))));
            var signature = new KeyValuePair<string, byte[]>("signature.txt", Encoding.UTF8.GetBytes(string.Join("\n", lignes)));
            // The untouched files with their signature.txt pass, and the first file is reported
            // intact.
            using (SignedZipInputStream z = new SignedZipInputStream(new MemoryStream(Zip(fichiers.Concat(new[] { signature })))))
                Assert.True(z.VerifierArchive(new ProgressTraitment()) && z.EstCeQueFichierIntegre(fichiers[0].Key));
            // The same signature.txt with one bit flipped in the first file must fail the whole
            // archive.
            using (SignedZipInputStream z = new SignedZipInputStream(new MemoryStream(Zip(Altere(fichiers, fichiers[0].Key).Concat(new[] { signature })))))
                Assert.False(z.VerifierArchive(new ProgressTraitment()));
        }
        [Fact]
        public void GrandTotalsDuplicataAndInvoiceSignedThenMonthArchive()
        {
            // g + 16384 is the key of the next id. v10 is written into every version column.
            long g = BusinessFixture.No(60), du = BusinessFixture.No(62), fa = BusinessFixture.No(64), v10 = 10L << 48;
            // Daily totals for 4 and 5 May: gtr 100, then 100 + 30 = 130, with a separate invoice
            // amount of 50 on the first day. The May period total is 130.
            F.Sql("INSERT INTO grandtotal (no_grandtotal, code_grandtotal, heurecloture, version, montantpartaux, gt, gtr, gtp, montantpartaux_fac, gt_fac) VALUES " +
                $"({g}, 2026050411, '2026-05-04 22:00', {v10}, '20.00:100.00', 100, 100, 100, '20.00:50.00', 50), ({g + 16384}, 2026050511, '2026-05-05 22:00', {v10}, '20.00:30.00', 30, 130, 130, '', 0);" +
                $"INSERT INTO grandtotalperiode (no_grandtotalperiode, code_grandtotalperiode, heurecloture, version, montantpartaux, gt, gtr, gtp) VALUES ({g}, 20260511, '2026-05-31 23:00', {v10}, '20.00:130.00', 130, 130, 130);" +
                $"INSERT INTO duplicata (no_duplicata, no_ligvte, type_impression, heure) VALUES ({du}, {BusinessFixture.No(50)}, 0, '2026-05-04 10:00');" +
                $"INSERT INTO facture (no_facture, codefsoc, annee, codefacture, sens, type, datecreation, heure, montantpartaux, pvtttc) VALUES ({fa}, 'S1', 2026, 1, -1, 0, '2026-05-04', '2026-05-04 11:00', '20.00:60.00', 60)");
            // Five different records signed in one job, each selected by its own key column.
            F.Job(RepDaemonBase.NewJob(new InsSignerVente("grandtotal", new MagicField("code_grandtotal", 2026050411)), new InsSignerVente("grandtotal", new MagicField("code_grandtotal", 2026050511)),
                new InsSignerVente("grandtotalperiode", new MagicField("code_grandtotalperiode", 20260511)), new InsSignerVente("duplicata", new MagicField("no_duplicata", du)), new InsSignerVente("facture", new MagicField("no_facture", fa))));

            // Splits a stored signature into its tab-separated fields.
            Func<string, string[]> signature = sql => ((string)F.Sql(sql)).Split('\t');
            string[] j1 = signature("SELECT signature FROM grandtotal WHERE code_grandtotal = 2026050411"), j2 = signature("SELECT signature FROM grandtotal WHERE code_grandtotal = 2026050511");
            Assert.Equal(new[] { "O", j1[2] }, j2.Take(2));  // le second jour chaîné au premier
            using (ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment()))
            {
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ctx, 11, new DateTime(2026, 5, 5), ""), j2[2]));
                // The "_fac" suffix selects the invoice columns, checked against signature_fac
                // instead of signature.
                Assert.True(Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ctx, 11, new DateTime(2026, 5, 4), "_fac"), signature("SELECT signature_fac FROM grandtotal WHERE code_grandtotal = 2026050411")[2]));
                string periode = Signature.GetChaineGrandTotalPeriodeASigner(ctx, new DateTime(2026, 5, 1), 11, "");
                // The string built for the May period holds code 20260511 and the label "Ticket
                // GTM".
                Assert.Contains(",20260511,Ticket GTM,", periode);  // la colonne de période lue en texte
                Assert.True(Crypte.Verifier(periode, signature("SELECT signature FROM grandtotalperiode WHERE code_grandtotalperiode = 20260511")[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineDuplicataASigner(ctx, du), signature($"SELECT signature FROM duplicata WHERE no_duplicata = {du}")[2]));
                Assert.True(Crypte.Verifier(Signature.GetChaineFactureASigner(ctx, fa), signature($"SELECT signature FROM facture WHERE no_facture = {fa}")[2]));
            }

            // L'archive du mois reprend et vérifie les grands totaux, le duplicata (un motif à accolades) et la facture.
            F.Sql($"UPDATE duplicata SET motif = 'Ticket {{illisible}}' WHERE no_duplicata = {du}");
            // MoisDate with any day in May gives the May archive, named Archive202605-NUR11.zip.
            F.Job(RepDaemonBase.NewJob(new InsArchive(new DateTime(2026, 5, 4), "", InsArchive.TypeGeneneration.MoisDate)));
            string[] noms = Entrees(File.OpenRead(Path.Combine(F.Daemon.Reglages.ZonePath, "Archives", "Mois", "Archive202605-NUR11.zip"))).Select(e => e.Key).ToArray();
            // One CSV must exist for each of these five report codes.
            foreach (string n in new[] { "R13-63J", "R12-63J", "R13-63M", "R1213-62", "R12-61" })
                Assert.Contains($"AR-{n}-M-DS-202605-NUR11.csv", noms);
            Assert.DoesNotContain("Erreur.log", noms);
        }
        [Fact]
        public void StoreAndCompanySnapshotsWithTheirAudit()
        {
            long so = BusinessFixture.No(70), m = BusinessFixture.No(71);
            F.Sql($"INSERT INTO pays (no_pays, pays) VALUES ({BusinessFixture.No(72)}, 'France');" +
                $"INSERT INTO societe (no_societe, nom, no_pays, siret, tva_intra, codefsoc) VALUES ({so}, 'Polaris SA', {BusinessFixture.No(72)}, '12345678900011', 'FR00123456789', 'PS');" +
                $"INSERT INTO magasin (no_magasin, code_magasin, nom, ville, no_societe, no_pays) VALUES ({m}, 71, 'Nord', 'Lille', {so}, {BusinessFixture.No(72)})");
            // Snapshots of the store and of the company, each linked back through no_rev_entite.
            F.Job(RepDaemonBase.NewJob(new InsRevEntite(new Field("no_magasin", m)), new InsRevEntite(new Field("no_societe", so))));
            // The store's snapshot takes its company's name and SIRET, the country name from pays,
            // and its code_magasin (71) as code_entite.
            Assert.Equal("Nord|Polaris SA|12345678900011|France|71", F.Sql("SELECT r.nom || '|' || r.raisonsociale || '|' || r.siret || '|' || r.pays || '|' || r.code_entite " +
                $"FROM magasin JOIN rev_entite AS r USING (no_rev_entite) WHERE magasin.no_magasin = {m}"));
            Assert.Equal("FR00123456789", F.Sql($"SELECT r.tva_intra FROM societe JOIN rev_entite AS r USING (no_rev_entite) WHERE societe.no_societe = {so}"));
            string journal = F.Journal();
            // Both snapshots must be logged with audit code 410 and the table name.
            Assert.Contains("410 Changement affectant le mandataire : magasin", journal);
            Assert.Contains("410 Changement affectant le mandataire : societe", journal);
        }
        [Fact]
        public void PurchasePlanSumsMovesPerStoreAndSize()
        {
            long c = BusinessFixture.No(80), m = BusinessFixture.No(81), cm = BusinessFixture.No(82), lt = BusinessFixture.No(83), p = BusinessFixture.No(84);
            // Two collections starting 1 January and 1 July 2026. Plan p follows the first one by
            // store and size; plan p + 16384 follows the second one at level 0.
            F.Sql($"INSERT INTO collection (no_collection, date_debut) VALUES ({c}, '2026-01-01'), ({c + 16384}, '2026-07-01');" +
                $"INSERT INTO famille (no_famille, no_rayon) VALUES ({c}, 5); INSERT INTO sous_famille (no_sous_famille, no_famille) VALUES ({c}, {c});" +
                $"INSERT INTO modele (no_modele, code_modele, no_sous_famille) VALUES ({cm}, 'PLAN', {c});" +
                $"INSERT INTO critmod (no_critmod, no_modele, no_collection, no_niveau1, no_niveau2, no_niveau3, no_niveau4) VALUES ({cm}, {cm}, {c}, 0, 0, 0, 0);" +
                $"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({m}, 81, 'Plan'); INSERT INTO libtaille (no_libtaille, libelle) VALUES ({lt}, 'S');" +
                $"INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille) VALUES ({m}, {m}, {cm}, {lt});" +
                $"INSERT INTO entplan (no_entplan, no_collection, niveaudetail, maj) VALUES ({p}, {c}, {(int)(ElementDeSaisie.Magasin | ElementDeSaisie.Taille)}, 2), ({p + 16384}, {c + 16384}, 0, 2)");
            // A factory for a move of 3 units with PA 30 in store m and size lt, dated 2026-03-01,
            // within the first collection.
            Func<InstPlantAchat> mouvement = () => new InstPlantAchat(new[] { new Field("no_critmod", cm), new Field("no_collection", c), new Field("no_magasin", m), new Field("date", "2026-03-01 10:00:00") },
                new List<InstPlantAchat.NiveauTaille> { new InstPlantAchat.NiveauTaille { Qte = 3, PA = 30m, No_LibTaille = lt.ToString() } }, InstPlantAchat.TypeMouvement.Mvt);
            // The same move is sent twice, so each total should double.
            F.Job(RepDaemonBase.NewJob(mouvement()));
            F.Job(RepDaemonBase.NewJob(mouvement()));
            string ligne = $"detplan WHERE no_entplan = {p} AND no_magasin = {m} AND no_libtaille = {lt}";
            Assert.Equal(6, F.Sql("SELECT qteencours FROM " + ligne));
            // PA is summed as given, 30 + 30 = 60, not multiplied by the quantity.
            Assert.Equal(60m, F.Sql("SELECT paencours FROM " + ligne));
            // la collection la plus récente (sans suivante) n'a pas de fin : son plan reçoit le mouvement du 2026-09-01
            F.Job(RepDaemonBase.NewJob(new InstPlantAchat(new[] { new Field("no_critmod", cm), new Field("no_collection", c + 16384), new Field("no_magasin", m), new Field("date", "2026-09-01 10:00:00") },
                mouvement().NTailles, InstPlantAchat.TypeMouvement.Mvt)));
            // The plan of the second collection has detail level 0, so the move lands on a single
            // detplan row.
            Assert.Equal(1L, F.Count($"detplan WHERE no_entplan = {p + 16384}"));

            // GenPlan en temps réel : le mouvement est différé (flag ExportCreation) puis rejoué par le démon.
            F.Sql("INSERT INTO params_base VALUES ('LocalComportement', '<LocalComportement><PlanAchatTempReel>true</PlanAchatTempReel></LocalComportement>')");
            // Invalidating the parameter cache makes the daemon read the LocalComportement just
            // inserted.
            F.Daemon.Caches.Get<norroZo.Parametre.MetierParametreCacheKey, norroZo.Parametre.MetierParametre>().Invalidate(null);
            InstPlantAchat mvt = mouvement();
            F.Job(RepDaemonBase.NewJob(new GenPlan(mvt.Fields, mvt.NTailles, mvt.TMvt)));
            // Polls up to 100 times at 100 ms, about 10 seconds, while any operations row has one
            // of bits 2, 4 or 8 set and bit 1 clear.
            for (int i = 0; i < 100 && F.Count("operations WHERE flag & 14 <> 0 AND flag & 1 = 0") > 0; i++) System.Threading.Thread.Sleep(100);
            // The replayed move adds 3 more units: 6 + 3 = 9.
            Assert.Equal(9, F.Sql("SELECT qteencours FROM " + ligne));

            // IUDetPlan : la ligne de mêmes numéros est mise à jour, une autre est créée.
            F.Job(RepDaemonBase.NewJob(new IUDetPlan(new[] { new Field("no_entplan", p), new Field("no_magasin", m), new Field("no_libtaille", lt), new Field("qteplan", 10) }),
                new IUDetPlan(new[] { new Field("no_entplan", p), new Field("no_magasin", BusinessFixture.No(1)), new Field("no_libtaille", lt), new Field("qteplan", 4) })));
            // The first IUDetPlan matches the existing row of plan p, store m and size lt, and
            // sets its qteplan to 10.
            Assert.Equal(10, F.Sql("SELECT qteplan FROM " + ligne));
            // The second one, for store No(1), creates the only other row of plan p.
            Assert.Equal(2L, F.Count($"detplan WHERE no_entplan = {p}"));
        }
        [Fact]
        public void DuplicatingACritmodCreatesTheMissingArticles()
        {
            long cm = BusinessFixture.No(110), m = BusinessFixture.No(111), lt = BusinessFixture.No(112);
            // Two stores, with an article for cm and size M only in the first.
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({m}, 110, 'Dup'), ({m + 16384}, 111, 'Dup2'); INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille) VALUES ({lt}, 'M', {lt});" +
                $"INSERT INTO modele (no_modele, no_grille_taille) VALUES ({cm}, {lt}); INSERT INTO critmod (no_critmod, no_modele) VALUES ({cm}, {cm});" +
                $"INSERT INTO monnaies (no_monnaies, nom) VALUES ({cm}, 'EUR') ON CONFLICT DO NOTHING; UPDATE magasin SET no_monnaies = {cm} WHERE no_monnaies IS NULL; INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille) VALUES ({cm}, {m}, {cm}, {lt});" +
                "INSERT INTO params_base VALUES ('LocalComportement', '<LocalComportement><GenerationAllArticle>true</GenerationAllArticle></LocalComportement>') ON CONFLICT (nom) DO UPDATE SET valeur = EXCLUDED.valeur");
            F.Daemon.Caches.Get<norroZo.Parametre.MetierParametreCacheKey, norroZo.Parametre.MetierParametre>().Invalidate(null);
            F.Job(RepDaemonBase.NewJob(new DupliqueArticle(cm.ToString())));
            // After the duplication there is one article for cm and M in each store of the
            // database, including stores created by other tests.
            Assert.Equal(F.Count("magasin"), F.Count($"article WHERE no_critmod = {cm} AND no_libtaille = {lt}"));
        }
        [Fact]
        public void NewArticleGetsTheSalePricesOfItsCritmodOnceDeferred()
        {
            // Le critère a ses soldes dans m pour la saison s ; son article créé dans m2 (même saison) les reçoit en différé, pas celui de m3 (hors saison).
            long s = BusinessFixture.No(120), m = BusinessFixture.No(121), m2 = BusinessFixture.No(122), m3 = BusinessFixture.No(123), cm = BusinessFixture.No(124), lt = BusinessFixture.No(125);
            // The article in m has pva 40 and two sale steps (30 then 28, and 50 then 20) under
            // sale header s. Only m and m2 take part in that sale.
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom, no_monnaies) VALUES ({m}, 121, 'S1', 1), ({m2}, 122, 'S2', 1), ({m3}, 123, 'S3', 1);" +
                $"INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille) VALUES ({lt}, 'L', {lt}); INSERT INTO modele (no_modele, no_grille_taille) VALUES ({cm}, {lt});" +
                $"INSERT INTO critmod (no_critmod, no_modele) VALUES ({cm}, {cm});" +
                $"INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille, pva, pa_hc) VALUES ({cm}, {m}, {cm}, {lt}, 40, 25);" +
                $"INSERT INTO soldeentete (no_soldeentete) VALUES ({s}); INSERT INTO soldemagasin (no_soldemagasin, no_soldeentete, no_magasin) VALUES ({m}, {s}, {m}), ({m2}, {s}, {m2});" +
                $"INSERT INTO soldeprix (no_soldeprix, no_soldemagasin, no_article, p1, pvs1, p2, pvs2) VALUES ({s}, {m}, {cm}, 30, 28, 50, 20)");
            // One job creates the article in m2 with prices and the one in m3 without.
            F.Job(RepDaemonBase.NewJob(new InstArticle(cm.ToString(), m2.ToString(), lt.ToString()), new InstArticleSansPrix(cm.ToString(), m3.ToString(), lt.ToString())));
            // The sale prices arrive deferred, so the test waits as in the purchase-plan test.
            for (int i = 0; i < 100 && F.Count("operations WHERE flag & 14 <> 0 AND flag & 1 = 0") > 0; i++) System.Threading.Thread.Sleep(100);
            string prix = $"soldeprix JOIN article USING (no_article) WHERE no_critmod = {cm} AND no_magasin = ";
            // The m2 article received the four sale values of the m article and its pva of 40.
            Assert.Equal("30.00 28.00 50.00 20.00 40.00", F.Sql($"SELECT concat_ws(' ', p1, pvs1, p2, pvs2, pva) FROM {prix}{m2} AND no_soldemagasin = {m2}"));
            Assert.Equal(1L, F.Count($"article WHERE no_critmod = {cm} AND no_magasin = {m3}"));
            // The m3 article exists but received no sale price.
            Assert.Equal(0L, F.Count(prix + m3));

            // La même taille d'une autre grille pour deux magasins d'un travail : corrigée en la taille du modèle de même libellé, les deux fois.
            F.Sql($"INSERT INTO libtaille (no_libtaille, libelle, no_grille_taille) VALUES ({lt + 16384}, 'L', {lt + 16384})");
            F.Job(RepDaemonBase.NewJob(new InstArticle(cm.ToString(), m2.ToString(), (lt + 16384).ToString()), new InstArticle(cm.ToString(), m3.ToString(), (lt + 16384).ToString())));
            // Neither article was created with the foreign size, so both requests were switched to
            // the model's own L.
            Assert.Equal(0L, F.Count($"article WHERE no_critmod = {cm} AND no_libtaille = {lt + 16384}"));
        }
        [Fact]
        public void SaleServesACustomerOrder()
        {
            long e = BusinessFixture.No(90), a = BusinessFixture.No(91), l = BusinessFixture.No(92);
            // Order e asks for 3 units of article a. The sale has 2 units of a with critmod 77 and
            // 1 unit of a with no critmod.
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({e}, 90, 'Cde'); INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille) VALUES ({a}, {e}, 77, 5);" +
                $"INSERT INTO si_entcdecli (no_si_entcdecli) VALUES ({e}); INSERT INTO si_ligcdecli (no_si_ligcdecli, no_si_entcdecli, no_critmod) VALUES ({e}, {e}, 77);" +
                $"INSERT INTO si_detcdecli (no_si_detcdecli, no_si_ligcdecli, no_article, qte_cde) VALUES ({e}, {e}, {a}, 3);" +
                $"INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES ({l}, {e}, current_date); INSERT INTO ligvte (no_ligvte, no_entvte) VALUES ({l}, {l});" +
                $"INSERT INTO detvte (no_detvte, no_ligvte, no_article, no_critmod, qt_vte) VALUES ({l}, {l}, {a}, 77, 2), ({BusinessFixture.No(93)}, {l}, {a}, NULL, 1)");  // une ligne sans critère ne sert rien
            F.Job(RepDaemonBase.NewJob(new InstMajCdeCliMagic(e.ToString(), l.ToString())));
            // The order and the sale are linked by one ligvtecdecli row.
            Assert.Equal(1L, F.Count($"ligvtecdecli WHERE no_si_entcdecli = {e} AND no_ligvte = {l}"));
            // The line with critmod 77 reserves its 2 units.
            Assert.Equal(2, F.Sql($"SELECT qteres FROM detvte WHERE no_detvte = {l}"));
            Assert.Equal(0, F.Sql($"SELECT qteres FROM detvte WHERE no_detvte = {BusinessFixture.No(93)}"));
            // 2 of the 3 ordered units are shipped. The missing one leaves the order as
            // VALIDEE_MANQUE.
            Assert.Equal(2, F.Sql($"SELECT qte_exp FROM si_detcdecli WHERE no_si_detcdecli = {e}"));
            Assert.Equal((int)TRAITEMENT_CDES.VALIDEE_MANQUE, F.Sql($"SELECT etat FROM si_entcdecli WHERE no_si_entcdecli = {e}"));  // un article reste à servir
        }
        [Fact]
        public void PublishingACritmodBringsItsCatalogueToTheSite()
        {
            long site = BusinessFixture.No(100), mo = BusinessFixture.No(101);
            // The model points to brand 7, category 8 and, through thememodele, theme 9. Brand 7
            // is already published on the site.
            F.Sql($"INSERT INTO si_site (no_si_site) VALUES ({site}); INSERT INTO modele (no_modele, code_modele, no_sous_famille, no_marque, no_categorie1) VALUES ({mo}, 'WEB', 6, 7, 8);" +
                $"INSERT INTO critmod (no_critmod, no_modele) VALUES ({mo}, {mo}); INSERT INTO thememodele VALUES ({mo}, 9, {mo});" +
                $"INSERT INTO si_marque (no_si_marque, no_si_site, no_marque) VALUES ({mo}, {site}, 7)");
            for (int i = 0; i < 2; i++)  // publié deux fois : une seule ligne
                F.Job(RepDaemonBase.NewJob(new InstPublishCritmod("si_critmod", new[] { new Field("no_critmod", mo), new Field("no_si_site", site) })));
            Assert.Equal(1L, F.Count($"si_critmod WHERE no_si_site = {site} AND no_critmod = {mo}"));
            // The model, brand, category and theme must each appear exactly once on the site.
            foreach (string t in new[] { $"modele WHERE no_modele = {mo}", "marque WHERE no_marque = 7", "categorie1 WHERE no_categorie1 = 8", "theme WHERE no_theme = 9" })
                Assert.Equal(1L, F.Count($"si_{t} AND no_si_site = {site}"));  // la marque déjà publiée n'est pas doublée
        }
    }
}
