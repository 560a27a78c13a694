/*
 * Spins up two replication daemons, each with its own PostgreSQL database, and checks what the
 * jobs do to their caches, app pairing and photos. The top daemon (NUR 11) runs in-process through
 * RepDaemonBase. A second RepDaemon executable is launched under mono on that same top database
 * and acts as the child's parent. The child daemon (NUR 12, replicator 2) runs in-process against
 * a database whose name is the top one plus "e". The fixture must finish its constructor before
 * any test runs, because the child can only start once it knows the port the parent is listening
 * on.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using IOLicence;
using norroZo.Core;
using norroZo.Parametre;
using norroZo.Right;
using norroZo.Utilitaire;
using Npgsql;
using RenviNex;
using RenviNex.Replication;
using RepDaemon;
using TemplateObjet;
using TemplateObjet.SystemCaches;
using Xunit;

namespace Polaris.Tests
{
    // Un démon au sommet (NUR 11) et un démon enfant (NUR 12, réplicateur n°2), chacun sa base ; le parent de l'enfant est
    // RepDaemon.exe lancé à part sur la base du sommet (PhotoHelper verrouille par processus).
    public class RepIUJobsFixture : RepDaemonBase, IDisposable
    {
        public readonly Daemon Enfant;
        public readonly string EnfantCs;
        private readonly Reglages _ReglagesEnfant;
        private readonly Process _Parent;
        /// <summary>
        /// A fresh temporary directory for each run keeps the external parent from sharing a zone
        /// with earlier runs or with the in-process daemons.
        /// </summary>
        private readonly string _ZoneParent = Path.Combine(Path.GetTempPath(), "polaris-test-" + Guid.NewGuid().ToString("N"));

        public RepIUJobsFixture() : base(11)
        {
            // The child database name is derived from the top connection string by appending "e",
            // and it is created from the maintenance database "postgres" because a database cannot
            // be created while connected to it.
            NpgsqlConnectionStringBuilder cs = new NpgsqlConnectionStringBuilder(ConnectionString);
            cs.Database += "e";
            EnfantCs = cs.ConnectionString;
            Exec(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString, "CREATE DATABASE " + cs.Database);
            // The child database gets the schema plus a replicator row numbered 2, matching
            // NoReplicateur below, with a default remote configuration serialized to XML.
            Exec(EnfantCs, Schema() + $"INSERT INTO rep_replicateur (no_rep_replicateur, repconf) VALUES (2, '{new RepClient.Utilitaires.RepRemoteConfig().ToXml()}')");
            _ReglagesEnfant = Reglages(12);
            // The same "e" suffix is applied here so the child daemon's settings point at the
            // database created above.
            _ReglagesEnfant.Database = _ReglagesEnfant.Database + "e";
            _ReglagesEnfant.ZonePath = Path.Combine(Path.GetTempPath(), "polaris-test-" + Guid.NewGuid().ToString("N"));
            _ReglagesEnfant.TLR = false;
            _ReglagesEnfant.NoReplicateur = "2";
            // ListenPort=0 lets the system pick a free port, so the only way to learn it is to
            // read the address the parent prints on standard output.
            _Parent = Process.Start(new ProcessStartInfo("mono", $"{typeof(Daemon).Assembly.Location} Database={Reglages(11).Database} ListenPort=0 ZonePath={_ZoneParent} TmpExePath={_ZoneParent}/exe NUR=11")
                { UseShellExecute = false, RedirectStandardOutput = true });
            ManualResetEvent pret = new ManualResetEvent(false);
            _Parent.OutputDataReceived += (o, e) =>
            {
                Match m = Regex.Match(e.Data ?? "", @"127\.0\.0\.1:\d+");
                if (m.Success && _ReglagesEnfant.Parent != m.Value)
                {
                    _ReglagesEnfant.Parent = m.Value;
                    pret.Set();
                }
            };
            _Parent.BeginOutputReadLine();
            // This waits at most 30 seconds for the parent's address. The child is created only
            // afterwards, because Daemon reads Parent from the settings it is given.
            pret.WaitOne(30000);
            Enfant = new Daemon(_ReglagesEnfant);
            Enfant.Start();
        }

        /// <summary>
        /// Because the class lists IDisposable again, the interface call made by xUnit maps to this
        /// hiding method rather than to the base one. Teardown goes child first, then parent, then
        /// the child's database and zone, then the base fixture.
        /// </summary>
        public new void Dispose()
        {
            Enfant.Stop();
            _Parent.Kill();
            _Parent.WaitForExit();
            Directory.Delete(_ZoneParent, true);
            Exec(new NpgsqlConnectionStringBuilder(ConnectionString) { Database = "postgres" }.ConnectionString,
                "DROP DATABASE " + new NpgsqlConnectionStringBuilder(EnfantCs).Database + " WITH (FORCE)");
            Directory.Delete(_ReglagesEnfant.ZonePath, true);
            base.Dispose();
        }
    }

    // Jobs 9, 10 et 11 de RepIU (004) par les démons : caches et droits, appairage d'applications, photos.
    public class RepIUJobsTests : IClassFixture<RepIUJobsFixture>
    {
        private readonly RepIUJobsFixture F;
        /// <summary>
        /// xUnit passes the single fixture shared by every test in this class, so the databases and
        /// daemons are created once for all of them.
        /// </summary>
        public RepIUJobsTests(RepIUJobsFixture f) { F = f; }

        [Fact]
        public void DroitsEtParametres_DuCacheJusquAuChangementDuProfil()
        {
            // 77 << 14 is 1261568, plus 11 gives 1261579, whose low 14 bits hold 11, the number
            // passed to base(11).
            string no = ((77L << 14) + 11).ToString();
            F.Sql($"INSERT INTO profil (no_profil, nom, rights, type_prog) VALUES ({no}, 'Léa', 'ENVOIE_SMS', 1);" +
                $"INSERT INTO params_profil (no_profil, nom, valeur) VALUES ({no}, 'ParamsDiversLocalPhotoSize', '2')");
            using (ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment(), no))
            {
                // The value 2 can only have come from the params_profil row inserted just above,
                // which shows the context loads the profile's parameters from the database.
                Assert.Equal(2, ctx.UserParams.GetInt32("ParamsDiversLocalPhotoSize"));
                // Assert.Same checks that the context and the rights cache hand out the same
                // instance, not two equal copies.
                Assert.Same(ctx.Rights, ctx.GetCacheRights(no));
                Assert.Equal(CSTRights.Aucun, ctx.Rights.Masque);               // sans licence, son masque retire tout
                Assert.True(ctx.GetCacheRights("16384").ContainsAll(CSTRights.ENVOIE_SMS));
            }
            UCache<string, Rights> droits = F.Daemon.Caches.Get<string, Rights>();
            UCache<MetierParametreCacheKey, MetierParametre> pars = F.Daemon.Caches.Get<MetierParametreCacheKey, MetierParametre>();
            Assert.NotNull(droits.FetchIfExists(no));
            // An update job on the profil row must evict that profile's rights from the cache. Its
            // parameter entry, keyed by ("", no), must stay.
            F.Job(RepDaemonBase.NewJob(new InstructionUpdate("profil", new[] { new Field("nom", "Léa B.") }, no)));
            Assert.Null(droits.FetchIfExists(no));
            Assert.NotNull(pars.FetchIfExists(new MetierParametreCacheKey("", no)));
        }

        [Fact]
        public void CacheSysteme_RechargeParLesTravaux()
        {
            NoReturns r = F.Job(RepDaemonBase.NewJob(new InstructionInsert("magasin", new[] { new Field("code_magasin", 901), new Field("nom", "Cache") })));
            // The number assigned to the new magasin row is read from the job's returns rather
            // than chosen by the test.
            long no = long.Parse(r.ReturnNo_Interne("magasin"));
            UCache<long, Magasin> mags = F.Daemon.Caches.Get<long, Magasin>();
            using (ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment()))
            {
                Assert.Equal("Cache", mags.Fetch(ctx, no).Valeurs["nom"]);
                // The job runs while the context is still open. The second Fetch sees "Cache 2"
                // only if the job reloaded the system cache.
                F.Job(RepDaemonBase.NewJob(new InstructionUpdate("magasin", new[] { new Field("nom", "Cache 2") }, no.ToString())));
                Assert.Equal("Cache 2", mags.Fetch(ctx, no).Valeurs["nom"]);
            }
        }

        [Fact]
        public void Appairage_PinPuisGuidEtSecret_PinExpireRefuse()
        {
            using (ContexteReplicateur ctx = F.Enfant.CreateContext(new ProgressTraitment(), "16384"))
            {
                Assert.Contains(MetierAppAccess.GetApplications(), a => a.Id == "Core");
                MetierAppAccess app = new MetierAppAccess();
                app.SetAppAccessTitle("Caisse mobile");
                app.SetAppAccessNoProfil(16384);
                app.SetAppAccessAppsId(new[] { "Core" });
                // NewAssociation returns the PIN as a string and puts the app in
                // EnCoursAssociation until a client claims it.
                int pin = int.Parse(app.NewAssociation(ctx));
                long no = app.GetAppAccessNo();
                Assert.Equal(MetierAppStatus.EnCoursAssociation, ctx.GetCacheApp(no).GetAppAccessStatus());

                // The PIN is looked up for replicator "2". Validating it hands back the guid and
                // secret the app will use to connect from then on.
                var (guid, cle, secret) = MetierAppAccess.LoadFromPinCode(ctx, "2", pin).ValidateAssociation(ctx);
                MetierAppAccess connecte = MetierAppAccess.LoadFromGuidAndSecret(ctx, guid, secret);
                Assert.Equal(no, connecte.GetAppAccessNo());
                Assert.Equal(MetierAppStatus.Active, connecte.GetAppAccessStatus());
                Assert.Equal(MetierAppStatus.Active, ctx.GetCacheApp(no).GetAppAccessStatus());   // app_access modifiée : cache rechargé
                Assert.Contains("Core", connecte.GrantedApi);
                // A secret with one extra character must not match.
                Assert.Null(MetierAppAccess.LoadFromGuidAndSecret(ctx, guid, secret + "x"));
                // After validation the PIN no longer finds the app, so each PIN can be used once.
                Assert.Null(MetierAppAccess.LoadFromPinCode(ctx, "2", pin));

                MetierAppAccess expire = new MetierAppAccess();
                expire.SetAppAccessTitle("Expirée");
                expire.SetAppAccessNoProfil(16384);
                // A negative validity makes the PIN expire as soon as it is created, so the lookup
                // just below must fail.
                int pin2 = int.Parse(expire.NewAssociation(ctx, TimeSpan.FromMinutes(-1)));
                Assert.Null(MetierAppAccess.LoadFromPinCode(ctx, "2", pin2));
            }
        }

        [Fact]
        public void Photo_TelechargeeDuParentEtGardeeALaTaille()
        {
            // 5 × 16384 + 11 = 81931, whose digits become the directories 8/1/9/3/1 checked below.
            long no = (5L << 14) + 11;
            string png;
            using (Bitmap b = new Bitmap(400, 200))
            using (MemoryStream m = new MemoryStream())
            {
                // A blank 400×200 PNG is stored in the top database as base64. The child gets an
                // empty data row, so it has to fetch the image from its parent.
                b.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                png = Convert.ToBase64String(m.ToArray());
                F.Sql($"INSERT INTO photo (no_photo, data) VALUES ({no}, '{png}')");
            }
            RepDaemonBase.Exec(F.EnfantCs, $"INSERT INTO photo (no_photo, data) VALUES ({no}, '')");
            using (ContexteReplicateur ctx = F.Enfant.CreateContext(new ProgressTraitment()))
            {
                string f = new PhotoHelper(ctx, no, PhotoSize.SMALL).GetSafePhotoFilename(ctx);
                // SMALL maps to the 128x128 folder, and the number's digits form the subfolders.
                Assert.Equal(Path.Combine(F.Enfant.Config.ZonePath, "web-cache", "medias", "photos", "128x128", "8", "1", "9", "3", "1", no + ".png"), f);
                using (Image i = Image.FromFile(f))
                    Assert.Equal(new Size(128, 64), i.Size);
                // A second helper on the same number returns the same path, now served from the
                // file already on disk.
                Assert.Equal(f, new PhotoHelper(ctx, no, PhotoSize.SMALL).GetSafePhotoFilename(ctx));
                // 81931 + 16384 = 98315 has no photo row in either database, so no file name is
                // produced.
                Assert.Null(new PhotoHelper(ctx, no + 16384, PhotoSize.SMALL).GetSafePhotoFilename(ctx));
                // la photo donnée par l'appelant est décodée et rangée sans lecture de la base
                Assert.True(File.Exists(new PhotoHelper(ctx, no + 32768).RappatriementDepuisBase(ctx, png)));
            }
            Assert.Equal("", F.Sql($"SELECT data FROM photo WHERE no_photo = {no}"));   // le parent l'a mise sur son disque
        }
    }
}
