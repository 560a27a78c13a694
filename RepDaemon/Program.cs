/*
 * Runs the replication daemon from settings until Ctrl+C or process exit. Main first builds a
 * Reglages through Lire, which starts from defaults and applies each key/value pair in order, so a
 * later pair for the same key wins. It then starts a Daemon, prints its NUR, port and database
 * path, and blocks on an event. Exit codes are 2 for bad settings, 1 for a failed start and 0
 * after a stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using logger;

namespace RepDaemon
{
    // Réglages du démon : lignes «clé=valeur» d'un fichier (# = commentaire) puis arguments «clé=valeur».
    public class Reglages
    {
        public string Database = "postgresql://postgres@127.0.0.1:5432/polaris";
        /// <summary>
        /// Each default builds its own RepConfig or RepRemoteConfig and keeps one field of it.
        /// </summary>
        public int ListenPort = new RepClient.RepConfig().ListenPort;
        public string ZonePath = new RepClient.RepConfig().ZonePath;
        public string TmpExePath = new RepClient.RepConfig().TmpExePath;
        public int NUR = 1;
        public string Licence = "";
        public string LogFolder = "";
        public bool TLR = true;
        public bool Testing = false;
        public int MaintenanceMinutes = 60;
        public string SmtpHost = new RepClient.Utilitaires.RepRemoteConfig().SmtpHost;
        public int SmtpPort = new RepClient.Utilitaires.RepRemoteConfig().SmtpPort;
        public string CampaignsUrl = Zalvaren.PolarisMailing.CampaignsClient.BaseUrl;
        public string NoReplicateur = "";
        /// <summary>
        /// Computed when the object is built, so a parsed listenport does not change it: with
        /// listenport=6000 and no parent key, Parent still uses the RepConfig default port.
        /// </summary>
        public string Parent = "127.0.0.1:" + new RepClient.RepConfig().ListenPort;

        public static Reglages Lire(string[] args)
        {
            Reglages r = new Reglages();
            foreach (KeyValuePair<string, string> kv in TemplateObjet.LignesReglages.Lire(args))
            {
                string v = kv.Value;
                switch (kv.Key)
                {
                    case "database": r.Database = v; break;
                    // The int.Parse and bool.Parse calls throw on malformed values, which Main
                    // reports and turns into exit code 2.
                    case "listenport": r.ListenPort = int.Parse(v); break;
                    case "zonepath": r.ZonePath = v; break;
                    case "tmpexepath": r.TmpExePath = v; break;
                    case "nur": r.NUR = int.Parse(v); break;
                    case "licence": r.Licence = v; break;
                    case "logfolder": r.LogFolder = v; break;
                    case "tlr": r.TLR = bool.Parse(v); break;
                    case "testing": r.Testing = bool.Parse(v); break;
                    case "maintenanceminutes": r.MaintenanceMinutes = int.Parse(v); break;
                    case "smtphost": r.SmtpHost = v; break;
                    case "smtpport": r.SmtpPort = int.Parse(v); break;
                    case "campaignsurl": r.CampaignsUrl = v; break;
                    case "noreplicateur": r.NoReplicateur = v; break;
                    case "parent": r.Parent = v; break;
                    // Unknown keys stop startup rather than being ignored, so a misspelt key is
                    // caught.
                    default: throw new ArgumentException("Réglage inconnu : " + kv.Key);
                }
            }
            // Runs after the loop so it uses the final ZonePath: zonepath=/srv/zone with no
            // logfolder gives logs under /srv/zone.
            if (r.LogFolder == "")
                r.LogFolder = Path.Combine(r.ZonePath, "logs");
            return r;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Reglages reglages;
            try
            {
                reglages = Reglages.Lire(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("RepDaemon <réglages> [clé=valeur...] : " + ex.Message);
                return 2;
            }
            Daemon daemon = new Daemon(reglages);
            try
            {
                daemon.Start();
            }
            catch (Exception ex)
            {
                ULog.AppLog.Error(ex, "Démarrage impossible");
                return 1;
            }
            Console.WriteLine("RepDaemon NUR {0} : 127.0.0.1:{1}, base {2}", daemon.Environment.NUR, daemon.ListeningPort, daemon.SqlPool.DbURL.Path);
            int arrete = 0;
            // The exchange lets only the first caller, ProcessExit handler or main thread, run
            // Stop.
            Action arret = () => { if (Interlocked.Exchange(ref arrete, 1) == 0) daemon.Stop(); };
            ManualResetEvent fin = new ManualResetEvent(false);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => arret();
            // Cancelling the event keeps the process alive so the main thread can stop the daemon
            // and return 0.
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; fin.Set(); };
            fin.WaitOne();
            arret();
            return 0;
        }
    }
}
