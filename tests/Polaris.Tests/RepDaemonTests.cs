using System;
using System.IO;
using System.Linq;
using System.Threading;
using NetworkLayer.Comm;
using Npgsql;
using RenviNex.Replication;
using RenviNex.Replication.Utilities;
using RenviNex.Utilitaires;
using RepClient;
using RepCommon;
using RepCommon.Constantes;
using RepDaemon;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Une base neuve faite de sql/schema.sql et un RepDaemon en mémoire sur un port libre de 127.0.0.1.
    public class RepDaemonBase : IDisposable
    {
        public readonly string ConnectionString;
        public readonly Daemon Daemon;
        private readonly NpgsqlConnectionStringBuilder _Admin;
        private readonly string _Zone = Path.Combine(Path.GetTempPath(), "polaris-test-" + Guid.NewGuid().ToString("N"));

        public RepDaemonBase(int nur, string sql = "", params string[] reglages)
        {
            _Admin = new NpgsqlConnectionStringBuilder(System.Environment.GetEnvironmentVariable("POLARIS_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres") { Pooling = false };
            string db = "polaris_rep" + Guid.NewGuid().ToString("N").Substring(0, 12), schema = Schema();
            Exec(_Admin.ConnectionString, "CREATE DATABASE " + db);
            ConnectionString = new NpgsqlConnectionStringBuilder(_Admin.ConnectionString) { Database = db }.ConnectionString;
            Exec(ConnectionString, schema + sql);
            Daemon = new Daemon(Reglages(nur, reglages));
            Daemon.Start();
        }

        // Le dossier du dépôt : au-dessus de la DLL des tests, sinon du dossier courant de l'appelant (artefacts hors du dépôt ;
        // PWD, car le lanceur xunit met le dossier courant sur celui de la DLL).
        public static string Depot()
        {
            foreach (string depart in new[] { Path.GetDirectoryName(typeof(RepDaemonBase).Assembly.Location), Environment.GetEnvironmentVariable("PWD"), Directory.GetCurrentDirectory() })
                for (string dir = depart; dir != null; dir = Path.GetDirectoryName(dir))
                    if (File.Exists(Path.Combine(dir, "sql", "schema.sql")))
                        return dir;
            throw new FileNotFoundException("sql/schema.sql");
        }

        public static string Schema() => File.ReadAllText(Path.Combine(Depot(), "sql", "schema.sql"));

        public Reglages Reglages(int nur, params string[] autres)
        {
            return RepDaemon.Reglages.Lire(new[] { $"Database=postgresql://{_Admin.Username}:{_Admin.Password}@{_Admin.Host}:{_Admin.Port}/{new NpgsqlConnectionStringBuilder(ConnectionString).Database}",
                "ListenPort=0", "ZonePath=" + _Zone, "TmpExePath=" + Path.Combine(_Zone, "exe"), "NUR=" + nur, "MaintenanceMinutes=600" }.Concat(autres).ToArray());
        }

        public static object Exec(string cs, string sql)
        {
            using (NpgsqlConnection c = new NpgsqlConnection(cs))
            {
                c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
                    return cmd.ExecuteScalar();
            }
        }

        public object Sql(string sql) => Exec(ConnectionString, sql);
        public long Count(string where) => Convert.ToInt64(Sql("SELECT COUNT(*) FROM " + where));

        public RepMessage Send(string cmd, string data)
        {
            using (RepStream s = new RepStream("127.0.0.1", Daemon.ListeningPort))
                return s.Send(null, VNWPacket.BuildQuery(cmd, data));
        }

        public NoReturns Job(RepJob job)
        {
            RepMessage m = Send("OPERATION", job.ToXml());
            Assert.True(m.AnswerCode == RepMessage.CodeRéponse.TraitementOk, m.StrErr);
            return SerializableXml<NoReturns>.LoadFromXMLWithError(m.StrErr);
        }

        public static RepJob NewJob(params Instruction[] instrs)
        {
            Instructions i = new Instructions();
            foreach (Instruction x in instrs)
                i.Add(x);
            return new RepJob(i) { JobType = JobTypes.Standard };
        }

        public static InstructionInsert Magasin(int code, string nom, long? no = null)
        {
            Field[] f = { new Field("code_magasin", code), new Field("nom", nom) };
            return new InstructionInsert("magasin", no == null ? f : f.Concat(new[] { new Field("no_magasin", no.Value) }).ToArray());
        }

        public void Dispose()
        {
            Daemon.Stop();
            Exec(_Admin.ConnectionString, "DROP DATABASE " + new NpgsqlConnectionStringBuilder(ConnectionString).Database + " WITH (FORCE)");
            Directory.Delete(_Zone, true);
        }
    }

    public class RepDaemonJobsFixture : RepDaemonBase
    {
        public RepDaemonJobsFixture() : base(5) { }
    }

    public class RepDaemonRulesFixture : RepDaemonBase
    {
        public RepDaemonRulesFixture() : base(9) { }
    }

    // Les travaux du démon, de bout en bout par son port (jobs 1, 2, 5, 6).
    public class RepDaemonJobsTests : IClassFixture<RepDaemonJobsFixture>
    {
        private readonly RepDaemonJobsFixture F;
        public RepDaemonJobsTests(RepDaemonJobsFixture f) { F = f; }

        [Fact]
        public void JobInsertUpdateDeleteAnswersNewNumbers()
        {
            long a = (101L << 14) + 5, b = (102L << 14) + 5;
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({a}, 101, 'avant'), ({b}, 102, 'à effacer')");
            NoReturns r = F.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(103, "Nouveau"),
                new InstructionUpdate("magasin", new[] { new Field("nom", "après") }, a.ToString()),
                new InstructionDelete("magasin", b.ToString())));

            long c = long.Parse(r.ReturnNo_Interne("magasin"));
            Assert.Equal((103L << 14) + 5, c);
            Assert.Equal("Nouveau", F.Sql($"SELECT nom FROM magasin WHERE no_magasin = {c}"));
            Assert.Equal("après", F.Sql($"SELECT nom FROM magasin WHERE no_magasin = {a}"));
            Assert.Equal(0L, F.Count($"magasin WHERE no_magasin = {b}"));
            Assert.Equal(c, Convert.ToInt64(F.Sql("SELECT max_no_interne FROM maxtable WHERE nomtable = 'magasin'")));
        }

        [Fact]
        public void TransactionCommitsAllOrRollsBackAll()
        {
            foreach (bool commit in new[] { true, false })
            {
                string nom = F.Send("BEGINTRANSACTION", "True").StrErr;
                int tr = commit ? 110 : 120;
                foreach (int code in new[] { tr + 1, tr + 2 })
                {
                    RepJob job = RepDaemonBase.NewJob(RepDaemonBase.Magasin(code, "transaction"));
                    job.NomDeTransation = nom;
                    F.Job(job);
                }
                RepJob marque = RepDaemonBase.NewJob(new InstructionInsert("marque", new[] { new Field("nom", "transaction") }));
                marque.NomDeTransation = nom;
                F.Job(marque);
                Assert.Equal(0L, F.Count($"magasin WHERE code_magasin IN ({tr + 1}, {tr + 2})"));
                RepMessage fin = F.Send(commit ? "COMMITTRANSACTION" : "ROLLBACKTRANSACTION", nom);
                Assert.Equal(RepMessage.CodeRéponse.TraitementOk, fin.AnswerCode);
                Assert.Equal(commit ? 2L : 0L, F.Count($"magasin WHERE code_magasin IN ({tr + 1}, {tr + 2})"));
                if (commit)   // le maximum des magasins, écrit avant la marque, est gardé
                    Assert.Equal(F.Sql($"SELECT no_magasin FROM magasin WHERE code_magasin = {tr + 2}"), F.Sql("SELECT max_no_interne FROM maxtable WHERE nomtable = 'magasin'"));
                if (!commit)
                    Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, F.Send("COMMITTRANSACTION", nom).AnswerCode);
            }
        }

        [Fact]
        public void DelayedJobIsStoredThenRun()
        {
            RepJob job = RepDaemonBase.NewJob(RepDaemonBase.Magasin(130, "différé"));
            job.SetDifferee();
            F.Job(job);
            for (int i = 0; i < 100 && F.Count("magasin WHERE code_magasin = 130") == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(1L, F.Count("magasin WHERE code_magasin = 130"));
            Assert.Equal(0L, F.Count($"operations WHERE (flag & {(int)(OperationFlag.Differed | OperationFlag.ModifierOAetID)}) <> 0"));
        }

        [Fact]
        public void LiveQueryAnswersRows()
        {
            long m = (201L << 14) + 5;
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES ({m}, 140, 'live');" +
                "INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES (1, 'M', 2), (2, 'L', 3);" +
                $"INSERT INTO article (no_article, no_magasin, no_critmod, no_libtaille, stock, qrev, cde) VALUES (1, {m}, 77, 1, 10, 2, 1), (2, {m}, 77, 2, 4, 0, 0)");
            using (RepStream s = new RepStream("127.0.0.1", F.Daemon.ListeningPort))
            {
                LiveQuery.LiveResults r = new LiveQuery(LiveQuery.Queries.StockCdeCritMod, "77", m.ToString()).Query(null, s);
                Assert.Equal(2, r.lignes.Count);
                Assert.Equal(new[] { "140", "8.000", "M" }, new[] { r.lignes[0][0], r.lignes[0][4], r.lignes[0][8] });
                Assert.Single(new LiveQuery(LiveQuery.Queries.StockTailleMagasin, m.ToString(), "2").Query(null, s).lignes);  // magasin {0}, article {1}

                // Achats et comptes de la carte 9 : l'article 1 (marque 'Marq') vendu 20, payé 20 en espèces.
                F.Sql("INSERT INTO marque VALUES (3, 'Marq'); INSERT INTO modele (no_modele, no_marque) VALUES (77, 3); INSERT INTO critmod (no_critmod, no_modele) VALUES (77, 77);" +
                    $"INSERT INTO entvte (no_entvte, no_magasin, date_vte) VALUES (1, {m}, current_date); INSERT INTO ligvte (no_ligvte, no_entvte, no_carte) VALUES (1, 1, 9);" +
                    "INSERT INTO detvte (no_detvte, no_ligvte, no_article, no_critmod, qt_vte, pvt) VALUES (1, 1, 1, 77, 1, 20); INSERT INTO reglement (no_reglement, type_reg) VALUES (1, 'es');" +
                    "INSERT INTO modreg (no_modreg, no_ligvte, no_reglement, rg) VALUES (1, 1, 1, 20)");
                foreach (LiveQuery.Queries q in new[] { LiveQuery.Queries.AchatsMembre, LiveQuery.Queries.AchatsFamilleClient })
                    Assert.Equal(new[] { "1", "20.00", "Marq" }, new LiveQuery(q, "9").Query(null, s).lignes.Select(l => new[] { l[1], l[4], l[24] }).Single());
                foreach (LiveQuery.Queries q in new[] { LiveQuery.Queries.ComptesMembre, LiveQuery.Queries.ComptesFamilleClient })
                    Assert.Equal(new[] { "es", "20.00" }, new LiveQuery(q, "9").Query(null, s).lignes.Select(l => new[] { l[1], l[3] }).Single());
            }
        }

        [Fact]
        public void CleanRepPurgesOperationsBelowTheMap()
        {
            F.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(151, "x")));
            long bas = Convert.ToInt64(F.Sql("SELECT MAX(op_id) FROM operations"));
            F.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(152, "x")));
            RepMap carte = new RepMap();
            carte[RepPriorities.Normal, 5] = ((ulong)bas).ID();
            F.Job(RepDaemonBase.NewJob(new InstrCleanRep(carte)));
            Assert.Equal(0L, F.Count($"operations WHERE op_id <= {bas}"));
            Assert.Equal(2L, F.Count($"operations WHERE op_id > {bas}"));
            Assert.Equal(carte.SaveToString(), F.Sql("SELECT data_value FROM internaldatas WHERE data_name = 'SAVED_REP_BUTTOM_MAP'"));
            Assert.Equal(F.Daemon.LocalReplicationMap.SaveToString(), F.Sql("SELECT data_value FROM internaldatas WHERE data_name = 'LOC_MAP'"));

            // Ménage : la carte du seul réplicateur actif borne la purge, le balai efface les quarantaines.
            long haut = Convert.ToInt64(F.Sql("SELECT MAX(op_id) FROM operations"));
            RepMap rep = new RepMap();
            rep[RepPriorities.Normal, 5] = ((ulong)haut).ID();
            F.Sql($"INSERT INTO rep_replicateur (no_rep_replicateur, map_point) VALUES (1, '{rep.SaveToString()}');" +
                $"INSERT INTO magasin (no_magasin, code_magasin, quarantaine) VALUES ({(301L << 14) + 5}, 160, 1)");
            F.Daemon.Menage();
            Assert.Equal(1L, F.Count("operations"));
            Assert.Equal(0L, F.Count("magasin WHERE code_magasin = 160"));
            F.Sql("DELETE FROM rep_replicateur");
        }
    }

    // Les règles sous ces travaux : numéros par NUR, remappage au rejeu, reprise sur interblocage, erreurs.
    public class RepDaemonRulesTests : IClassFixture<RepDaemonRulesFixture>
    {
        private readonly RepDaemonRulesFixture F;
        public RepDaemonRulesTests(RepDaemonRulesFixture f) { F = f; }

        [Fact]
        public void NumbersCarryTheNur()
        {
            NoReturns r = F.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(201, "a"), RepDaemonBase.Magasin(202, "b")));
            long n1 = Convert.ToInt64(F.Sql("SELECT no_magasin FROM magasin WHERE code_magasin = 201"));
            long n2 = Convert.ToInt64(F.Sql("SELECT no_magasin FROM magasin WHERE code_magasin = 202"));
            Assert.Equal(n1.ToString(), r.ReturnNo_Interne("magasin"));
            Assert.Equal(9L, n1 & 16383);
            Assert.Equal(n1 + 16384, n2);
            Assert.Equal(0L, F.Count("operations WHERE op_id & 16383 NOT IN (7, 9)"));  // 7 : rejeu de ReplayRemapsKeysThroughMappage

            // Un autre NUR ne numérote pas à la suite de celui-ci (NURDisparity).
            Daemon autre = new Daemon(F.Reglages(10));
            autre.Start();
            try
            {
                using (RepStream s = new RepStream("127.0.0.1", autre.ListeningPort))
                {
                    RepMessage m = s.Send(null, VNWPacket.BuildQuery("OPERATION", RepDaemonBase.NewJob(RepDaemonBase.Magasin(210, "c")).ToXml()));
                    Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, m.AnswerCode);
                    Assert.Contains("0x01000002", m.StrErr);
                }
            }
            finally
            {
                autre.Stop();
            }
        }

        [Fact]
        public void ReplayRemapsKeysThroughMappage()
        {
            long local = long.Parse(F.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(220, "local"))).ReturnNo_Interne("magasin"));
            long distant = (40L << 14) + 7;
            InstructionInsert mag = RepDaemonBase.Magasin(220, "distant", distant);
            InstructionInsert art = new InstructionInsert("article", new[] { new Field("no_article", (41L << 14) + 7), new Field("no_magasin", distant) });
            mag.TypeInstruction = art.TypeInstruction = TypeInstruction.ForceEdition;
            RepJob rejeu = RepDaemonBase.NewJob(mag, art);
            rejeu.Id = (3UL << 14) + 7;

            F.Job(rejeu);
            F.Job(rejeu);
            Assert.Equal(local, Convert.ToInt64(F.Sql($"SELECT rno_interne FROM mappage WHERE nomtable = 'magasin' AND vno_interne = {distant}")));
            Assert.Equal(local, Convert.ToInt64(F.Sql($"SELECT no_magasin FROM article WHERE no_article = {(41L << 14) + 7}")));
            Assert.Equal(1L, F.Count("magasin WHERE code_magasin = 220"));
            Assert.Equal(1L, F.Count($"operations WHERE op_id = {rejeu.Id}"));
        }

        [Fact]
        public void DeadlockIsRetried()
        {
            long a = (501L << 14) + 9, b = (502L << 14) + 9;
            F.Sql($"INSERT INTO magasin (no_magasin, code_magasin) VALUES ({a}, 231), ({b}, 232)");
            using (NpgsqlConnection c = new NpgsqlConnection(F.ConnectionString))
            {
                c.Open();
                NpgsqlTransaction t = c.BeginTransaction();
                new NpgsqlCommand($"UPDATE magasin SET nom = 'test' WHERE no_magasin = {a}", c, t).ExecuteNonQuery();
                RepMessage reponse = null;
                Thread job = new Thread(() => reponse = F.Send("OPERATION", RepDaemonBase.NewJob(
                    new InstructionUpdate("magasin", new[] { new Field("nom", "démon") }, b.ToString()),
                    new InstructionUpdate("magasin", new[] { new Field("nom", "démon") }, a.ToString())).ToXml()));
                job.Start();
                Thread.Sleep(500);
                try
                {
                    new NpgsqlCommand($"UPDATE magasin SET nom = 'test' WHERE no_magasin = {b}", c, t).ExecuteNonQuery();
                    t.Commit();
                }
                catch (PostgresException ex) when (ex.SqlState == "40P01")
                {
                    t.Rollback();
                }
                job.Join();
                Assert.Equal(RepMessage.CodeRéponse.TraitementOk, reponse.AnswerCode);
            }
            Assert.Equal(2L, F.Count($"magasin WHERE no_magasin IN ({a}, {b}) AND nom = 'démon'"));
        }

        public class Travail : RepQueuedWork
        {
            public static readonly ManualResetEvent Fait = new ManualResetEvent(false);
            public override void Run(ProgressTraitment workingTraitment, VNWDaemon parentDaemon, DateTime ExecutionDate) { Fait.Set(); }
        }

        [Fact]
        public void QueuedWorkRunsWhenDue()
        {
            using (RenviNex.ContexteReplicateur ctx = F.Daemon.CreateContext(new ProgressTraitment()))
                F.Daemon.EnqueueWork(ctx, new Travail(), DateTime.UtcNow.AddMilliseconds(1500));
            Assert.False(Travail.Fait.WaitOne(500));
            Assert.True(Travail.Fait.WaitOne(5000));
            Assert.Equal(0, F.Daemon.NbTravauxEnAttente);
        }

        [Fact]
        public void ErrorsAnswerAndLeaveNothing()
        {
            long ops = F.Count("operations");
            RepMessage m = F.Send("OPERATION", RepDaemonBase.NewJob(RepDaemonBase.Magasin(240, "x"),
                new InstructionInsert("magasin", new[] { new Field("code_magasin", 240), new Field("colonne_inconnue", "1") })).ToXml());
            Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, m.AnswerCode);
            Assert.True(SerializableXml<RepError>.LoadFromXMLWithError(m.StrErr).BaseError);
            Assert.Equal(0L, F.Count("magasin WHERE code_magasin = 240"));
            Assert.Equal(ops, F.Count("operations"));
            Assert.Equal(RepMessage.CodeRéponse.CommandeInconnue, F.Send("INCONNUE", "").AnswerCode);
            Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, F.Send("OPERATION", "<pas du xml").AnswerCode);
        }
    }

    // Un démon fils (TLR=false, Parent) et son parent, chacun sa base (job 2) : les travaux montent et descendent, la carte du fils
    // arrive dans sa ligne de rep_replicateur et borne le ménage du parent.
    public class RepDaemonParentTests
    {
        [Fact]
        public void ChildAndParentExchangeJobsAndMap()
        {
            // Le journal (ULogSystem.Default) est celui du dernier démon créé, le fils : le parent s'arrête avant lui.
            RepDaemonBase parent = new RepDaemonBase(1, "INSERT INTO rep_replicateur (no_rep_replicateur) VALUES (2)");
            RepDaemonBase fils = new RepDaemonBase(2, $"INSERT INTO rep_replicateur (no_rep_replicateur, repconf) VALUES (2, '{new RepClient.Utilitaires.RepRemoteConfig().ToXml()}')",
                "TLR=false", "Parent=127.0.0.1:" + parent.Daemon.ListeningPort, "NoReplicateur=2");
            try
            {
                long mag = long.Parse(parent.Job(RepDaemonBase.NewJob(RepDaemonBase.Magasin(1, "Parent"))).ReturnNo_Interne("magasin"));
                fils.Daemon.EchangeAvecParent();
                Assert.Equal("Parent", fils.Sql($"SELECT nom FROM magasin WHERE no_magasin = {mag}"));

                long art = long.Parse(fils.Job(RepDaemonBase.NewJob(new InstructionInsert("article", new[] { new Field("no_magasin", mag) }))).ReturnNo_Interne("article"));
                fils.Daemon.EchangeAvecParent();
                Assert.Equal(mag, Convert.ToInt64(parent.Sql($"SELECT no_magasin FROM article WHERE no_article = {art}")));
                Assert.Equal(new[] { 1L, 2L }, new[] { mag & 16383, art & 16383 });
                Assert.Equal(0L, fils.Count("operations WHERE instruction <> ''"));
                fils.Daemon.Menage();
                Assert.Equal(2L, fils.Count("operations"));  // sa propre ligne de rep_replicateur n'est pas un fils : pas de ménage à remonter

                Assert.Equal(fils.Daemon.LocalReplicationMap.SaveToString(), parent.Sql("SELECT map_point FROM rep_replicateur"));
                Assert.Equal(2L, parent.Count("operations"));
                parent.Daemon.Menage();
                Assert.Equal(1L, parent.Count("operations"));
            }
            finally
            {
                parent.Dispose();
                fils.Dispose();
            }
        }
    }
}
