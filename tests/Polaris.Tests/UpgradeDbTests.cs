/*
 * Tests for the upgrade_db utility. One test runs the built assembly under mono as a child process
 * in an empty temporary folder and checks its output, exit code and log file. The others call
 * PostgreSqlUtils directly, either on temporary files or on a live PostgreSQL server given by
 * POLARIS_TEST_PG.
 */
using System;
using System.Diagnostics;
using System.IO;
using Npgsql;
using upgrade_db;
using Xunit;

namespace Polaris.Tests
{
    public class UpgradeDbTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file, which is then overwritten with the given text;
        /// the files are not deleted afterwards.
        /// </summary>
        static string Temp(string Texte)
        {
            string F = Path.GetTempFileName();
            File.WriteAllText(F, Texte);
            return F;
        }

        [Fact]
        public void Main_SansAutreVersion_RienAFaire()
        {
            //Une seule version de PostgreSQL (Debian) : rien à migrer ; le vendredi programmé passe au dimanche
            string Dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upgrade-" + Guid.NewGuid())).FullName;
            // The fresh folder is the working directory so that the upgrade-*.log file checked at
            // the end is searched for there.
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + typeof(PostgreSqlUtils).Assembly.Location + "\" break wait-until=2027-1-1-8-0-0")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Dossier };
            using (Process P = Process.Start(Info))
            {
                // Standard output is read to its end before waiting so the child cannot block on a
                // full pipe; WaitForExit only bounds the wait at 60 seconds.
                string Sortie = P.StandardOutput.ReadToEnd();
                Assert.True(P.WaitForExit(60000));
                Assert.Equal(255, P.ExitCode);
                // Concatenating a DateTime formats it with the current culture, so the child must
                // print the time in the same format as this process.
                Assert.Contains("Heure programmée " + new DateTime(2027, 1, 3, 8, 0, 0), Sortie);
                Assert.Contains("Rien à faire", Sortie);
            }
            Assert.Contains("Rien à faire", File.ReadAllText(Directory.GetFiles(Dossier, "upgrade-*.log")[0]));
            Directory.Delete(Dossier, true);
        }

        [Fact]
        public void SyncPgHba_AjouteLesLignesHostManquantes()
        {
            // The old file holds a local line, a host line the new file already has and an
            // indented host line; only the last is expected to be appended, trimmed, after the new
            // file's own lines, which keep their order.
            string Ancien = Temp("local all postgres peer\nhost all all 127.0.0.1/32 md5\n  host all all 10.0.0.0/8 md5\n");
            string Nouveau = Temp("local all all peer\nhost all all 127.0.0.1/32 md5\n");
            PostgreSqlUtils.SyncPgHba(Ancien, Nouveau);
            Assert.Equal(new[] { "local all all peer", "host all all 127.0.0.1/32 md5", "host all all 10.0.0.0/8 md5" }, File.ReadAllLines(Nouveau));
        }

        [Fact]
        public void UpdatePortFromConfig_ReecritLaLignePort()
        {
            // The first line mentions 5433 only inside a comment and must stay unchanged; the
            // indented port line loses its leading spaces but keeps its tabs and trailing comment.
            string Conf = Temp("listen_addresses = '*'\t# 5433\n  port = 5433\t\t# (change requires restart)\n");
            PostgreSqlUtils.UpdatePortFromConfig(Conf, "5433", "5432");
            Assert.Equal(new[] { "listen_addresses = '*'\t# 5433", "port = 5432\t\t# (change requires restart)" }, File.ReadAllLines(Conf));
        }

        [Fact]
        public void ExecuteQuery_UneLigneAttendue()
        {
            NpgsqlConnectionStringBuilder B = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("POLARIS_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres");
            B.Database = "postgres";
            // Admin runs one statement with its own connection to the postgres maintenance
            // database, so the test database can be dropped and created from outside it.
            Action<string> Admin = Sql => { using (NpgsqlConnection C = new NpgsqlConnection(B.ToString())) { C.Open(); new NpgsqlCommand(Sql, C).ExecuteNonQuery(); } };
            Admin("DROP DATABASE IF EXISTS polaris_upgrade_test");
            Admin("CREATE DATABASE polaris_upgrade_test");
            try
            {
                Func<string, string> Exec = Sql => PostgreSqlUtils.ExecuteQuery(B.Username, B.Password, B.Host, (ushort)B.Port, "polaris_upgrade_test", Sql);
                // The expected results are "0" for a batch that inserts one row, the "Impossible
                // d'inserer" message for two inserted rows, some other text for an unknown table
                // and the connection message for an unknown database.
                Assert.Equal("0", Exec("CREATE TABLE rep_sync(state int); INSERT INTO rep_sync VALUES (1)"));
                Assert.StartsWith("Impossible d'inserer", Exec("INSERT INTO rep_sync VALUES (2), (3)"));
                Assert.NotEqual("0", Exec("INSERT INTO table_absente VALUES (1)"));
                Assert.StartsWith("Erreur lors à la connexion", PostgreSqlUtils.ExecuteQuery(B.Username, B.Password, B.Host, (ushort)B.Port, "base_absente", "SELECT 1"));
            }
            finally
            {
                // PostgreSQL refuses DROP DATABASE while pooled connections to it stay open, so
                // the pools are cleared first.
                NpgsqlConnection.ClearAllPools();
                Admin("DROP DATABASE polaris_upgrade_test");
            }
        }
    }
}
