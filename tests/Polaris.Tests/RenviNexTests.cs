/*
 * Checks RenviNex pieces without a running daemon. A RepJob holding one instance of every concrete
 * Instruction type is sent through XML and back. A job and replicator maps are written with
 * SQLDirectReader into a scratch database and read back. Duplicate fields and TypeInstruction are
 * checked on instruction XML. The op id split and RepMap merging are checked last. Only the SQL
 * test needs a PostgreSQL server, reached through POLARIS_TEST_PG or the local default, and it
 * creates and drops its own database.
 */
using System;
using System.Data;
using System.Linq;
using Npgsql;
using RenviNex.Replication;
using RenviNex.Replication.Utilities;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // Règles de RenviNex (006) sur lesquelles reposent les travaux : XML des instructions, lecture SQL, numéros d'opération, maps.
    public class RenviNexTests
    {
        /// <summary>
        /// Holds a newline, an apostrophe and double quotes, so each round trip below must carry
        /// all three through unchanged.
        /// </summary>
        const string Valeur = "ligne 1\nl'\"ligne\" 2";

        [Fact]
        public void RepJob_ToutesLesInstructions_XmlUneLigneAllerRetour()
        {
            // Sorted by full name so that the reloaded job can be compared with this list position
            // by position.
            Type[] types = typeof(Instruction).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Instruction)) && !t.IsAbstract).OrderBy(t => t.FullName).ToArray();
            Instructions instrs = new Instructions();
            foreach (Type t in types)
                instrs.Add((Instruction)Activator.CreateInstance(t));
            InstructionInsert ins = (InstructionInsert)instrs[Array.IndexOf(types, typeof(InstructionInsert))];
            ins.Table = "article";
            ins.Fields.Add(new Field("libelle", Valeur));
            // Written as Memoire but expected back as Replicateur, so the written type does not
            // survive ToXml and LoadFromXML as is.
            ins.TypeInstruction = TypeInstruction.Memoire;

            // The id puts 5 above the low 14 bits and 3 in them: 5 × 16384 + 3 = 81923. The XML
            // must fit on one line even though Valeur contains a newline.
            string xml = new RepJob(instrs) { Id = (5UL << 14) + 3, No_Magasins = new[] { "7" } }.ToXml();
            Assert.DoesNotContain("\n", xml);
            RepJob relu = RepJob.LoadFromXML(xml);

            Assert.Equal((5UL << 14) + 3, relu.Id);
            Assert.Equal(types, relu.Instructions.Cast<Instruction>().Select(i => i.GetType()));
            InstructionInsert insRelu = (InstructionInsert)relu.Instructions[Array.IndexOf(types, typeof(InstructionInsert))];
            Assert.Equal("article", insRelu.Table);
            // The field is looked up as "LIBELLE" although it was added as "libelle", so the
            // lookup does not depend on case.
            Assert.Equal(Valeur, insRelu.Fields.ValeurChamp("LIBELLE"));
            Assert.Equal(TypeInstruction.Replicateur, insRelu.TypeInstruction);
        }

        [Fact]
        public void SQLDirectReader_LitTravailEtMapsDansPostgreSQL()
        {
            NpgsqlConnectionStringBuilder B = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable("POLARIS_TEST_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres");
            B.Database = "postgres";
            Action<string> Admin = Sql => { using (NpgsqlConnection C = new NpgsqlConnection(B.ToString())) { C.Open(); new NpgsqlCommand(Sql, C).ExecuteNonQuery(); } };
            Admin("DROP DATABASE IF EXISTS polaris_renvinex_test");
            Admin("CREATE DATABASE polaris_renvinex_test");
            SqlConnectionsPool Pool = new SqlConnectionsPool();
            try
            {
                Pool.Init($"postgresql://{B.Username}:{B.Password}@{B.Host}:{B.Port}/polaris_renvinex_test");
                ProgressTraitment T = new ProgressTraitment();
                RepJob Job = new RepJob(new InstructionInsert("article", new[] { new Field("libelle", Valeur) })) { Id = (5UL << 14) + 3 };
                // The reader runs the numbered queries in turn. First a minimal operations table,
                // then one row holding the job id, priority 2, a timestamp, store list {7} and the
                // job's serialized instructions, then rep_replicateur with two active replicators
                // and one quarantined replicator that has an empty map.
                new SQLDirectReader(Pool, "",
                    new SQLQuery(0, TypeQuery.NonQuery, "CREATE TABLE operations (pk_id bigint PRIMARY KEY, op_id bigint, oa bigint NOT NULL DEFAULT 0, priority integer NOT NULL DEFAULT 0, "
                        + "typeop integer NOT NULL DEFAULT 0, flag integer NOT NULL DEFAULT 0, version double precision NOT NULL DEFAULT 0, typeoperation integer NOT NULL DEFAULT 0, "
                        + "maj timestamp, rs integer NOT NULL DEFAULT 0, no_magasins bigint[], instruction text NOT NULL DEFAULT '')"),
                    new SQLQuery(1, TypeQuery.NonQuery, $"INSERT INTO operations (pk_id, op_id, priority, maj, no_magasins, instruction) VALUES (1, {Job.Id}, 2, '2024-05-06 07:08:09', '{{7}}', '{Job.RInsts}')"),
                    new SQLQuery(2, TypeQuery.NonQuery, "CREATE TABLE rep_replicateur (no_rep_replicateur bigint PRIMARY KEY, url varchar(255), port integer, map_point text, map_point_date timestamp, quarantaine integer);"
                        + "INSERT INTO rep_replicateur VALUES (16385, '127.0.0.1', 7200, '2 81923', now(), 0), (16386, '127.0.0.1', 7201, '2 32771', now(), 0), (16387, '127.0.0.1', 7202, '', now(), 1)"))
                    .Execute(T);

                // GetFromBase returns the op_id of the rows matching the extra condition, here the
                // single row with priority 2.
                Assert.Equal(new[] { Job.Id }, OpIdUtils.GetFromBase(T, Pool, null, "priority = 2"));
                IDbConnection Connexion = Pool.GetConnection(T);
                try
                {
                    RepJob Relu = RepJob.LoadFromBase(T, Connexion, Job.Id);
                    // Priority 2 reads back as RepPriorities.Stock, and the bigint[] {7} as the
                    // text array {"7"}.
                    Assert.Equal(RepPriorities.Stock, Relu.Priority);
                    Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), Relu.UT);
                    Assert.Equal(new[] { "7" }, Relu.No_Magasins);
                    Assert.Equal(Valeur, ((InstructionInsert)Relu.Instructions[0]).Fields.ValeurChamp("libelle"));

                    // The quarantined replicator 16387 is not expected in the result, and the
                    // other two come back in the order 16386 then 16385, with 16386 three Stock
                    // operations behind.
                    RepMap.CleanBarrierResult[] Barriere = RepMap.CheckCleanBarrier(T, Connexion);
                    Assert.Equal(new[] { "16386", "16385" }, Barriere.Select(r => r.NoRepReplicateur));
                    Assert.Equal(3UL, Barriere[0].OpEnRetards[(int)RepPriorities.Stock]);
                }
                finally
                {
                    // Releases the connection taken with GetConnection. CloseConnections runs
                    // before the drop because PostgreSQL refuses to drop a database that still has
                    // open sessions.
                    Pool.Delock(Connexion);
                }
            }
            finally
            {
                Pool.CloseConnections(null);
                Admin("DROP DATABASE polaris_renvinex_test");
            }
        }

        [Fact]
        public void Instructions_ChampsUniquesEtAliasDeTypeInstruction()
        {
            Fields F = new Fields();
            F.Add(new Field("Prix", "1"));
            F.Add(new Field("libelle", "a"));
            F.Add(new Field("PRIX", "2"));
            // Names match without regard to case, and a later duplicate replaces the earlier value
            // in place: "PRIX" = "2" takes the slot of "Prix", ahead of "libelle".
            Assert.Equal(new[] { "2", "a" }, F.Select(c => c.Value));

            // TIns écrit sous un autre alias par un autre réplicateur ; absent = première exécution.
            Instructions L = Instructions.LoadFromXML("<ArrayOfInstruction xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<Instruction xsi:type=\"InstructionDelete\" TIns=\"bdd\" Tb=\"a\" /><Instruction xsi:type=\"InstructionDelete\" Tb=\"b\" /></ArrayOfInstruction>");
            Assert.True(L[0].TypeInstruction == TypeInstruction.Memoire && L[0].TypeInstruction != TypeInstruction.Sql);
            Assert.True(L[1].TypeInstruction == TypeInstruction.aucun && L[1].TypeInstruction != TypeInstruction.Replicateur);
        }

        [Fact]
        public void OpId_EtRepMap_NurIdMaximumMinimum()
        {
            // The low 14 bits hold the NUR and the rest the ID. (123456 << 14) + 16383 gives NUR
            // 16383, the largest value 14 bits hold, and ID 123456.
            ulong Op = (123456UL << 14) + 16383;
            Assert.Equal(16383, Op.NUR());
            Assert.Equal(123456UL, Op.ID());

            RepMap A = new RepMap(), B = new RepMap();
            A[RepPriorities.Stock, 3] = 5;
            // The second, lower value does not replace 5, as the expected maximum shows, so the
            // indexer keeps the higher value.
            A[RepPriorities.Stock, 3] = 4;
            B[RepPriorities.Stock, 3] = 2;
            B[RepPriorities.Solde, 4] = 9;
            // The null map is skipped, otherwise the minimum for Stock/3 would be 0 instead of 2.
            // A slot missing from a map counts as 0, so Solde/4 gives 9 in the maximum and 0 in
            // the minimum.
            RepMap Max = RepMap.MaximumOf(A, null, B), Min = RepMap.MinimumOf(A, null, B);
            Assert.Equal(new[] { 5UL, 9UL }, new[] { Max[RepPriorities.Stock, 3], Max[RepPriorities.Solde, 4] });
            Assert.Equal(new[] { 2UL, 0UL }, new[] { Min[RepPriorities.Stock, 3], Min[RepPriorities.Solde, 4] });
            // SaveToString and CreateFromString must round-trip; the two maps are compared through
            // ToString.
            Assert.Equal(Max.ToString(), RepMap.CreateFromString(Max.SaveToString()).ToString());
        }
    }
}
