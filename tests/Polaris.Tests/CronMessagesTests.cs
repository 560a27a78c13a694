using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using norroZo.IMail;
using norroZo.Utilitaire;
using RenviNex;
using RenviNex.Replication;
using RenviNex.Utilitaire.IMessage;
using RepClient;
using RepCommon;
using RepDaemon;
using RepDaemon.TachesCron;
using TemplateObjet;
using Xunit;

namespace Polaris.Tests
{
    // RepDaemon (sql/schema.sql), et sur des ports libres de 127.0.0.1 : SMTP (aiosmtpd, boîte Maildir),
    // FTP (pyftpdlib), POP3 (pop3.py) et le remplaçant de l'API des campagnes (stubs/campaigns).
    public class CronMessagesFixture : RepDaemonBase, IDisposable
    {
        public readonly string Dossier = Path.Combine(Path.GetTempPath(), "polaris-cronmsg-" + Guid.NewGuid().ToString("N"));
        public readonly int Ftp = Port(), Pop3 = Port(), Campagnes = Port();
        private readonly List<Process> _Serveurs = new List<Process>();
        public static readonly string Cle = "/" + IOLicence.Sha1Hash.HexaHash(Encoding.ASCII.GetBytes("YOUR_API_KEY_SALT"));

        public CronMessagesFixture() : base(13)
        {
            try
            {
                string dir = Depot();
                Sql("UPDATE profil SET email = 'admin@polaris.test' WHERE no_profil = 16384; INSERT INTO profil (no_profil, utilisateur, nom) VALUES (32768, 'vendeur', 'Vendeur');");
                foreach (string d in new[] { "ftp", "pop3", "depot" })
                    Directory.CreateDirectory(Path.Combine(Dossier, d));
                string py = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
                int smtp = Port();
                Lance(py, $"-m aiosmtpd -n -l 127.0.0.1:{smtp} -c aiosmtpd.handlers.Mailbox {Path.Combine(Dossier, "smtp")}", smtp);
                Lance(py, $"-m pyftpdlib -i 127.0.0.1 -p {Ftp} -w -d {Path.Combine(Dossier, "ftp")} -u u -P p", Ftp);
                Lance(py, $"{Path.Combine(dir, "tests", "Polaris.Tests", "pop3.py")} {Pop3} {Path.Combine(Dossier, "pop3")} boite secret", Pop3);
                Lance(py, $"{Path.Combine(dir, "stubs", "campaigns", "campaigns.py")} --port {Campagnes}", Campagnes);
                Daemon.Config.RemoteConfiguration.SmtpPort = smtp;
                Zalvaren.PolarisMailing.CampaignsClient.BaseUrl = $"http://127.0.0.1:{Campagnes}/";
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public static int Port()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private void Lance(string exe, string args, int port)
        {
            // Sorties lues et jetées : elles ne bloquent pas le serveur et ne tiennent pas celles de l'appelant.
            Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            _Serveurs.Add(p);
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            Attend(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        public static void Attend(Func<bool> ok, int secondes = 30)
        {
            for (int i = 0; i < secondes * 10 && !ok(); i++)
                Thread.Sleep(100);
            Assert.True(ok());
        }

        public ContexteReplicateur Ctx() => Daemon.CreateContext(new ProgressTraitment(), "16384");
        // Courriers reçus, chacun suivi du texte de ses parties en base64.
        public string[] Mails() => Directory.GetFiles(Path.Combine(Dossier, "smtp", "new")).Select(File.ReadAllText).Select(m => m + string.Concat(
            Regex.Matches(m, @"base64\r?\n(?:\S[^\n]*\n)*\r?\n([A-Za-z0-9+/=\r\n]+)").Cast<Match>().Select(b => Encoding.UTF8.GetString(Convert.FromBase64String(b.Groups[1].Value))))).ToArray();
        public string Campagnes_(string chemin, string corps = null)
        {
            using (WebClient w = new WebClient { Encoding = Encoding.UTF8 })
            {
                w.Headers["X-Api-Key"] = Cle;
                return corps == null ? w.DownloadString($"http://127.0.0.1:{Campagnes}/{chemin}") : w.UploadString($"http://127.0.0.1:{Campagnes}/{chemin}", corps);
            }
        }

        public new void Dispose()
        {
            foreach (Process p in _Serveurs.Where(p => !p.HasExited))
                p.Kill();
            base.Dispose();
            if (Directory.Exists(Dossier))
                Directory.Delete(Dossier, true);
        }
    }

    // Job 8 (messages) et job 7 (tâches planifiées), puis leurs règles.
    public class CronMessagesTests : IClassFixture<CronMessagesFixture>
    {
        private readonly CronMessagesFixture F;
        public CronMessagesTests(CronMessagesFixture f) { F = f; }

        private string Inbox(string sujet, long profil = 16384) => Convert.ToString(F.Sql($"SELECT string_agg(corps, '|') FROM imessage WHERE no_profil = {profil} AND NOT envoye AND sujet = '{sujet.Replace("'", "''")}'"));

        [Fact]
        public void MessageReachesEveryScheme()
        {
            F.Campagnes_("test/credit", "{\"key\": \"" + CronMessagesFixture.Cle + "\", \"credit\": 5}");
            string piece = Path.Combine(F.Dossier, "rapport.txt");
            File.WriteAllText(piece, "chiffres du jour");
            string depot = Path.Combine(F.Dossier, "depot");
            UMessage msg = new UMessage { Subject = "Bilan {y}", BigBody = "<p>Bonjour</p>", SmallBody = "Votre bilan est prêt" };
            msg.AddRecipients($"client@exemple.test;mail://sans-arobase;autre@exemple.test (Autre client);sms://06 12 34 56 78;ftp://u:p@127.0.0.1:{F.Ftp}/;{depot};imsg://vendeur");
            msg.AddAttachment(UMessageAttachment.CreateFromFile(piece, "rapport.txt", "text/plain", false), "", UMessageAttachmentZipMethod.MODEZIP_NONE);
            using (ContexteReplicateur ctx = F.Ctx())
                msg.Send(ctx);

            string sujet = "Bilan " + DateTime.Now.Year;
            CronMessagesFixture.Attend(() => F.Mails().Length > 0 && File.Exists(Path.Combine(F.Dossier, "ftp", "rapport.txt"))
                && File.Exists(Path.Combine(depot, "rapport.txt")) && F.Campagnes_("campaigns").Contains("Started"));
            string mail = F.Mails().Single(m => m.Contains("client@exemple.test"));
            Assert.Contains("To: client@exemple.test", mail);
            Assert.Contains("autre@exemple.test", mail);
            Assert.Contains("admin@polaris.test", mail.Split('\n').First(l => l.StartsWith("From:")));
            Assert.Contains("rapport.txt", mail);
            Assert.Equal("chiffres du jour", File.ReadAllText(Path.Combine(F.Dossier, "ftp", "rapport.txt")));
            Assert.Equal("chiffres du jour", File.ReadAllText(Path.Combine(depot, "rapport.txt")));
            string campagnes = F.Campagnes_("campaigns");
            Assert.Contains("\"credit\": 4", campagnes);
            Assert.Contains("\"Numbers\": [\"+33612345678\"]", campagnes);
            Assert.Contains("Votre bilan est prêt", campagnes);
            Assert.Equal("<p>Bonjour</p>", Inbox(sujet, 32768));
            CronMessagesFixture.Attend(() => F.Count($"imessage WHERE envoye AND sujet = '{sujet}'") == 1);   // éléments envoyés

            // Le dépôt suivant du même nom remplace le fichier.
            File.WriteAllText(piece, "chiffres du lendemain");
            UMessage suite = new UMessage { Subject = "Bilan suivant", BigBody = "x", SmallBody = "x" };
            suite.AddRecipients(depot);
            suite.AddAttachment(UMessageAttachment.CreateFromFile(piece, "rapport.txt", "text/plain", false), "", UMessageAttachmentZipMethod.MODEZIP_NONE);
            using (ContexteReplicateur ctx = F.Ctx())
                suite.Send(ctx);
            CronMessagesFixture.Attend(() => File.ReadAllText(Path.Combine(depot, "rapport.txt")) == "chiffres du lendemain");
        }

        [Fact]
        public void FailedDeliveryIsRetriedThenBounced()
        {
            string panne = $"ftp://u:p@127.0.0.1:{CronMessagesFixture.Port()}/";
            UMessage msg = new UMessage { Subject = "Export", BigBody = "x", SmallBody = "x" };
            msg.AddRecipients(panne);
            using (ContexteReplicateur ctx = F.Ctx())
                msg.Send(ctx, "Robot");
            string spool = Path.Combine(F.Daemon.Config.ZonePath, "spool", "travaux");
            Func<int, string[]> essais = n => Directory.GetFiles(spool).Where(f => File.ReadAllText(f).Contains($"<bounce>{n}</bounce>")).ToArray();
            CronMessagesFixture.Attend(() => Inbox("Problème temporaire d'envoi") != "" && essais(1).Length == 1);

            // Nouvel essai dans 10 min, gardé dans le spool : un démon redémarré sur ce spool le recharge.
            string fichier = essais(1).Single();
            DateTime echeance = new DateTime(long.Parse(Path.GetFileName(fichier).Substring(0, 19)), DateTimeKind.Utc);
            Assert.InRange((echeance - DateTime.UtcNow).TotalMinutes, 9, 10);
            UMessage essai = (UMessage)SerializableXml<RepQueuedWork>.LoadFromXML(File.ReadAllText(fichier));
            Assert.Equal(1, essai.BouncingNo);
            Assert.Equal(new[] { panne }, essai.Recipients);
            Reglages r = F.Reglages(13);
            r.ZonePath = Path.Combine(F.Dossier, "zone2");
            Directory.CreateDirectory(Path.Combine(r.ZonePath, "spool", "travaux"));
            File.Copy(fichier, Path.Combine(r.ZonePath, "spool", "travaux", Path.GetFileName(fichier)));
            Daemon autre = new Daemon(r);
            autre.Start();
            try
            {
                Assert.Equal(1, autre.NbTravauxEnAttente);
            }
            finally
            {
                autre.Stop();
            }

            // Au-delà de 6 renvois : plus d'essai, l'erreur définitive part aux administrateurs.
            essai.BouncingNo = 7;
            using (ContexteReplicateur ctx = F.Ctx())
                F.Daemon.EnqueueWork(ctx, essai);
            CronMessagesFixture.Attend(() => Inbox("Erreur d'envoi") != "");
            Assert.Contains(panne, Inbox("Erreur d'envoi"));
            Thread.Sleep(500);
            Assert.Empty(essais(8));
        }

        [Fact]
        public void TaskRunsWhenDueAndOnLaunchCronAndMailsItsReport()
        {
            CronTache t = CronTache.CreateFromOperation("RepDaemon|RepDaemon.TachesCron.PurgeTempFiles");
            t.Libelle = "Purge";
            t.NoProfil = "16384";
            t.NoReplicateur = "";
            t.SendReportTo = "chef@exemple.test";
            t.Flags = CronTabOptions.SystemTask;
            DateTime due = DateTime.Now.AddMinutes(-2);
            t.SetDateString($"{due.Minute} {due.Hour} * * * *");
            string no;
            using (ContexteReplicateur ctx = F.Ctx())
            {
                Instructions i = new Instructions();
                i.Add(t.InstructionSave());
                no = ctx.SendToReplicateur(i).ReturnNo_Interne("crontab");
            }
            string avant = StringSQL.FormatSQLUDateTime(due.AddMinutes(-1));
            int mails = F.Mails().Length;
            F.Sql($"UPDATE crontab SET lastexecution = '{avant}' WHERE no_crontab = '{no}'");

            // Échue, elle est lancée par le planificateur : sans licence, Control la refuse ; le rapport le dit.
            CronMessagesFixture.Attend(() => F.Mails().Length == mails + 1);
            string rapport = F.Mails().Single(m => m.Contains("chef@exemple.test") && m.Contains("purge"));
            Assert.Contains("0x02000095", rapport);
            Assert.NotEqual(avant, F.Sql($"SELECT lastexecution FROM crontab WHERE no_crontab = '{no}'"));
            Assert.Equal("", F.Sql($"SELECT lastexecution_we FROM crontab WHERE no_crontab = '{no}'"));

            Assert.Equal(RepMessage.CodeRéponse.TraitementOk, F.Send("LAUNCHCRON", no).AnswerCode);
            CronMessagesFixture.Attend(() => F.Mails().Length == mails + 2);
            using (RepStream s = new RepStream("127.0.0.1", F.Daemon.ListeningPort))
                Assert.Equal(RepMessage.CodeRéponse.TraitementOk, s.Send(null, new CronTacheLaunchArgs("Maintenant", "RepDaemon", typeof(BDDMaintenance).FullName, CronTabOptions.SystemTask, "", "chef@exemple.test").GetQuery()).AnswerCode);
            CronMessagesFixture.Attend(() => F.Mails().Any(m => m.Contains("Maintenant")));
            Assert.Equal(RepMessage.CodeRéponse.TraitementErreur, F.Send("LAUNCHCRON", "999999").AnswerCode);
        }

        public class ImportConf : SerializableXml<ImportConf>
        {
            public string Url = "";
        }

        // Importation de test : retient chaque message SOAP reçu.
        public class Import : CronTacheImportSOAP<ImportConf>
        {
            public readonly List<string> Recus = new List<string>();
            public Import() { _Configuration = new ImportConf(); }
            protected override VNWURL GetImportConfiguration() => VNWURL.FromString(_Configuration.Url);
            protected override void ProcessSOAP(ContexteReplicateur ctx, SOAPEnvironment SOAP_Env) => Recus.Add(SOAP_Env.ContactName + "|" + SOAP_Env.ContactEmail + "|" + SOAP_Env.MessageSubject + "|" + SOAP_Env.SOAPMessage.Trim());
            public CronTacheRunOutArgs Lance(ContexteReplicateur ctx)
            {
                CronTacheRunOutArgs o = new CronTacheRunOutArgs();
                Run(ctx, o);
                return o;
            }
        }

        [Fact]
        public void Pop3MailIsReadAndDeletedByTheSoapImport()
        {
            string boite = Path.Combine(F.Dossier, "pop3");
            File.WriteAllText(Path.Combine(boite, "1.eml"), "From: \"Site web\" <site@exemple.test>\r\nSubject: Commande 42\r\n\r\n<soap:Envelope>commande</soap:Envelope>\r\n");
            Import imp = new Import { PluginEntryName = "Polaris.Tests|Polaris.Tests.CronMessagesTests+Import", Config = new ImportConf { Url = $"pop3://boite:secret@127.0.0.1:{F.Pop3}/" }.ToXml() };
            using (ContexteReplicateur ctx = F.Ctx())
            {
                // Par CronTache.Run, sans licence, Control refuse : le message reste dans la boîte.
                Assert.Contains("0x02000095", imp.Run(ctx, "test"));
                Assert.Single(Directory.GetFiles(boite));
                Assert.False(imp.Lance(ctx).IsError);
            }
            Assert.Equal(new[] { "Site web|site@exemple.test|Commande 42|<soap:Envelope>commande</soap:Envelope>" }, imp.Recus);
            Assert.Empty(Directory.GetFiles(boite));
        }

        [Fact]
        public void ScheduleRetriesAndLicenceRules()
        {
            CronTache t = new CronTache();
            t.SetDateString("30", "6,18", "*", "1", "*", "*");     // lundi 6 h 30 et 18 h 30
            Assert.Equal("30 6,18 * * * 1", t.GetDateString());
            DateTime mardi = new DateTime(2025, 6, 3, 12, 0, 0);
            Assert.Equal(new DateTime(2025, 6, 9, 6, 30, 0), t.GetNextExecution(mardi));
            Assert.Equal(new DateTime(2025, 6, 9, 18, 30, 0), t.GetNextExecution(new DateTime(2025, 6, 9, 6, 30, 0)));
            Assert.True(t.NeedExecute(new DateTime(2025, 6, 9, 18, 30, 0)));
            Assert.False(t.NeedExecute(new DateTime(2025, 6, 10, 18, 30, 0)));
            Assert.True(t.NeedExecute(mardi, new DateTime(2025, 6, 9, 7, 0, 0)));
            Assert.False(t.NeedExecute(mardi, new DateTime(2025, 6, 9, 6, 0, 0)));

            UMessage m = new UMessage();
            Assert.Equal(new[] { 10, 30, 60, 180, 720, 1440, 1440 }, Enumerable.Range(1, 7).Select(n => (int)m.BouncingTimeWait(n).TotalMinutes));

            // Les tâches du démon sont trouvées par leur nom d'entrée ; la licence absente ne leur accorde rien.
            Instructions defaut = CronTache.CreateCronTaskForNewRep("16384", "admin", true);
            Assert.Equal(4, defaut.Count);
            foreach (string nom in new[] { "PurgeTempFiles", "SearchUpdate", "RepostOperations", "BDDMaintenance" })
            {
                PlugIns.PluginCronTache p = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName("RepDaemon|RepDaemon.TachesCron." + nom);
                Assert.Equal(nom, p.CallEntry.Name);
                Assert.False(p.Control(F.Daemon.Licence, new IOLicence.Rights(true)));
            }
        }
    }
}
