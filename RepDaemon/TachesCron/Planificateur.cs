using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using logger;
using NetworkLayer.Comm;
using norroZo.Utilitaire;
using RenviNex;
using RepClient;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon
{
    // Planificateur des tâches de la table crontab : relues toutes les 15 s, lancées quand leur prochaine
    // exécution depuis la dernière est passée ; CronTache.Run vérifie la licence, note les dates et envoie le rapport.
    public partial class Daemon
    {
        private Timer _Cron;
        private readonly HashSet<string> _TachesEnCours = new HashSet<string>();

        public string NomService => "RepDaemon NUR " + Environment.NUR;

        public void Planifie()
        {
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            try
            {
                DateTime maintenant = DateTime.Now;
                foreach (CronTache t in AvecConnexion(pt, conn => CronTache.LoadFromNo(pt, conn, NosTaches(pt, conn))))
                    if (t.NeedExecute(t.LastExecution, maintenant))
                        LanceTache(t);
            }
            catch (Exception ex)
            {
                pt.Logs.Error(ex, "Planificateur");
            }
        }

        // Tâches hors quarantaine de ce réplicateur (ou d'aucun).
        private string[] NosTaches(ProgressTraitment pt, IDbConnection conn)
        {
            List<string> nos = new List<string>();
            new SQLDirectReader(conn, string.Format("SELECT no_crontab FROM crontab WHERE COALESCE(quarantaine, 0) = 0 AND COALESCE(no_rep_replicateur, '') IN ('', '{0}')", Env.NoReplicateur.Replace("'", "''")))
                .OnData((r, res) => { while (res.DataReader.Read()) nos.Add(res.DataReader.GetString(0)); })
                .Execute(pt);
            return nos.ToArray();
        }

        // Exécute la tâche sur le pool de threads, une seule fois à la fois pour une tâche enregistrée.
        public void LanceTache(CronTache t)
        {
            lock (_TachesEnCours)
                if (t.NoTache != "" && !_TachesEnCours.Add(t.NoTache))
                    return;
            ThreadPool.QueueUserWorkItem(o =>
            {
                ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
                try
                {
                    using (pt.Logs.DoAndLog("Tâche «{0}»", t.Libelle))
                    using (ContexteReplicateur ctx = CreateContext(pt, t.NoProfil))
                        t.Run(ctx, NomService);
                }
                catch (Exception ex)
                {
                    pt.Logs.Error(ex, "Tâche «{0}»", t.Libelle);
                }
                finally
                {
                    lock (_TachesEnCours)
                        _TachesEnCours.Remove(t.NoTache);
                }
            });
        }
    }

    // LAUNCHCRON, données = n° de tâche (crontab) ; LAUNCHCRON new, données = CronTacheLaunchArgs XML (tâche non
    // enregistrée) : la tâche démarre aussitôt, la réponse n'attend pas sa fin.
    public class RequeteLaunchCron : IVNWQuery
    {
        public string Command => "LAUNCHCRON";

        public VNWInfoResponse Execute(VNWSlot Slot, VNWPacket Query)
        {
            Daemon daemon = (Daemon)Slot.Daemon;
            CronTache t;
            if (Query.Command.Trim().EndsWith(" new", StringComparison.OrdinalIgnoreCase))
            {
                CronTacheLaunchArgs args = SerializableXml<CronTacheLaunchArgs>.LoadFromXMLWithError(Query.Data);
                t = CronTache.CreateFromOperation(args.PluginName + "|" + args.EntryName);
                t.Libelle = args.Libelle;
                t.Flags = args.Flags;
                t.Config = args.ConfigurationString;
                t.SendReportTo = args.SendReportTo;
            }
            else
            {
                ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
                t = daemon.AvecConnexion(pt, conn => CronTache.LoadFromNo(pt, conn, Query.Data.Trim())).FirstOrDefault();
                if (t == null)
                    throw new ArgumentException("Tâche planifiée inconnue : " + Query.Data);
            }
            daemon.LanceTache(t);
            return new RepMessage(RepMessage.CodeRéponse.TraitementOk, "");
        }
    }
}
