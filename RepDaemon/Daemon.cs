using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IOLicence;
using logger;
using NetworkLayer.Comm;
using RenviNex;
using RenviNex.Replication;
using RenviNex.Replication.Utilities;
using RenviNex.Utilitaire;
using RepClient;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    // Le démon de réplication : exécute les travaux des clients, les opérations différées, la file de travaux et le ménage.
    public partial class Daemon : ReplicationDaemon
    {
        public readonly Reglages Reglages;
        private readonly ProgressTraitment _General = new ProgressTraitment(ULog.AppLog);
        private readonly ParamsSet _ParamsSet = new ParamsSet();
        private ApiClientsManager _Apis;
        private int _NbReplicateurs;
        private volatile bool _Arret;
        /// <summary>
        /// Wakes the deferred-operations loop early; otherwise it runs every 60 s.
        /// </summary>
        private readonly AutoResetEvent _SignalDifferees = new AutoResetEvent(false);
        /// <summary>
        /// Same for the exchange with the parent.
        /// </summary>
        private readonly AutoResetEvent _SignalParent = new AutoResetEvent(false);
        private readonly object _SyncParent = new object();
        /// <summary>
        /// Pairs of due date and work. The list is also the monitor for the work loop, which
        /// EnqueueWork, _Execute and Stop pulse.
        /// </summary>
        private readonly List<Tuple<DateTime, RepQueuedWork>> _Travaux = new List<Tuple<DateTime, RepQueuedWork>>();
        /// <summary>
        /// Number of running works per ProcessType, changed only under the _Travaux lock.
        /// </summary>
        private readonly Dictionary<string, int> _TravauxEnCours = new Dictionary<string, int>();
        /// <summary>
        /// Menage skips its run while this is held.
        /// </summary>
        private readonly object _SyncMenage = new object();
        private Timer _Menage;

        public ParamMajPolaris MiseAJourPrevue { get; private set; }

        /// <summary>
        /// The query handlers given to the base set which packet types this replicator answers.
        /// </summary>
        public Daemon(Reglages reglages)
            : base(new IVNWQuery[] { new RequeteOperation(), new RequeteBeginTransaction(), new RequeteCommitTransaction(), new RequeteRollBackTransaction(), new RequeteLiveQuery(), new RequeteLaunchCron(), new RequeteMediaGetPhoto(), new RequeteReplication() })
        {
            Reglages = reglages;
            _config = new RepConfig { ListenPort = reglages.ListenPort, ZonePath = reglages.ZonePath, TmpExePath = reglages.TmpExePath };
            _config.RemoteConfiguration.SmtpHost = reglages.SmtpHost;
            _config.RemoteConfiguration.SmtpPort = reglages.SmtpPort;
            _environment = new IOLicenceKeeper(reglages.Licence, reglages.NUR);
            Env.NoReplicateur = reglages.NoReplicateur;
            TmpPath = Path.Combine(reglages.ZonePath, "tmp");
            ULogSystem.Default.Folder = reglages.LogFolder;
            ULogSystem.Default.NUR = _environment.NUR;
            // Creates the audit folder if missing, already at construction.
            ULogSystem.Default.AuditFolder = Directory.CreateDirectory(Path.Combine(reglages.ZonePath, "audit-nf525", "RepDaemon")).FullName;
            Crypte.DossierCles = Path.Combine(reglages.ZonePath, "nf525");
        }

        public override bool TestingMode => Reglages.Testing;
        public override int NbReplicateurs => _NbReplicateurs;
        public override bool IsTLR => Reglages.TLR;
        public override bool HaveChild => _NbReplicateurs > 0;
        public override ParamsSet ParamsSet => _ParamsSet;

        // Ouvre la base, recharge cartes et compteurs, lance les tâches de fond puis écoute 127.0.0.1:ListenPort.
        public void Start()
        {
            Directory.CreateDirectory(Config.ZonePath);
            Directory.CreateDirectory(Config.TmpExePath);
            // The pool must be initialised before anything reads the base. Maps and the OPID cache
            // are loaded before the loops start, so those loops find them ready.
            SqlPool.Init(Reglages.Database);
            Instructions.AppeleMoiApresRestauration();
            using (_General.Logs.DoAndLog("Démarrage du réplicateur NUR {0}", Environment.NUR))
            {
                IDbConnection conn = SqlPool.GetConnection(_General);
                try
                {
                    LocalOldOpsReplicationMap = RepMap.CreateFromString(SqlPool.GetInternalDataValue(_General, conn, SqlConnectionsPool.InternalDataTypes.SavedRepButtomMap));
                    LocalReplicationMap = RepMap.BuildFromBase(_General, SqlPool, conn);
                    ReInitializeOPIDCache(_General, conn);
                    _LireReplicateurs(conn);
                    RefreshDbStats(_General, conn);
                }
                finally
                {
                    // The connection is always handed back, even if loading fails.
                    SqlPool.Delock(conn);
                }
            }
            _DemarreMessages();
            _DemarreCaches();
            // Background threads, so they do not keep the process alive.
            new Thread(_BoucleDifferees) { IsBackground = true, Name = "Differees" }.Start();
            new Thread(_BoucleTravaux) { IsBackground = true, Name = "Travaux" }.Start();
            // Only a child has a parent to exchange with.
            if (!IsTLR)
                new Thread(_BoucleParent) { IsBackground = true, Name = "Parent" }.Start();
            // Minutes to milliseconds: 5 minutes gives 300000.
            int periode = Reglages.MaintenanceMinutes * 60000;
            _Menage = new Timer(o => Menage(), null, periode, periode);
            // Scheduling first runs after 1 s, then every 15 s.
            _Cron = new Timer(o => Planifie(), null, 1000, 15000);
            Listen(Reglages.ListenPort);
            // Keeps the port actually listened on, which GetApiManager uses on the top-level
            // replicator.
            _config.ListenPort = ListeningPort;
            // Runs pending deferred operations at once rather than after the first 60 s wait.
            _SignalDifferees.Set();
        }

        public new void Stop()
        {
            // Set before the wake-ups below, so each loop sees it on waking and exits.
            _Arret = true;
            _Menage?.Dispose();
            _Cron?.Dispose();
            base.Stop();
            _SignalDifferees.Set();
            _SignalParent.Set();
            // PulseAll lets the work loop leave Monitor.Wait and see _Arret.
            lock (_Travaux)
                Monitor.PulseAll(_Travaux);
            RefreshQueueStats();
            SqlPool.CloseConnections(_General);
        }

        // Les paramètres du magasin (params_base, params_magasin, en cache) donnent aux instructions métier leurs comportements locaux.
        public RepEnvironment CreateEnvironment(int idSlot)
        {
            // This first environment, without parameters, only serves to build the context that
            // reads the cached parameters. The returned one carries them.
            RepEnvironment env = new RepEnvironment(this, idSlot, NbReplicateurs, Config.RemoteConfiguration.NoMagasin, new Rights(), null, "");
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            IParamsValues p = AvecConnexion(pt, conn => norroZo.Parametre.MetierParametreCache.GetCacheParameters(new ContexteReplicateur(pt, env, conn)));
            return new RepEnvironment(this, idSlot, NbReplicateurs, Config.RemoteConfiguration.NoMagasin, new Rights(), p, "");
        }

        public override RepEnvironment CreateEnvironment()
        {
            return CreateEnvironment(0);
        }

        // Exécute fn avec une connexion du pool.
        public T AvecConnexion<T>(ProgressTraitment pt, Func<IDbConnection, T> fn)
        {
            // The connection is always returned with Delock, even when fn throws.
            IDbConnection conn = SqlPool.GetConnection(pt);
            try
            {
                return fn(conn);
            }
            finally
            {
                SqlPool.Delock(conn);
            }
        }

        // Ses fils : les réplicateurs actifs autres que sa propre ligne (NoReplicateur, celle d'un fils dans sa base donne ses filtres).
        private void _LireReplicateurs(IDbConnection conn)
        {
            // Children are active rows (quarantaine = 0) other than its own. HaveChild follows
            // this count.
            _NbReplicateurs = Convert.ToInt32(SQLDirectReader.Scalar(_General, conn, string.Format("SELECT COUNT(*) FROM rep_replicateur WHERE quarantaine = 0 AND no_rep_replicateur::text <> '{0}'", Env.NoReplicateur)));
        }

        /*------------------------- opérations différées -------------------------*/

        public override void OnNewDelayedOperations()
        {
            _SignalDifferees.Set();
        }

        private void _BoucleDifferees()
        {
            while (!_Arret)
            {
                // Waits for a signal or at most 60 s. The flag is checked again after waking, so
                // Stop ends the loop without running a pass.
                _SignalDifferees.WaitOne(60000);
                if (_Arret)
                    return;
                try
                {
                    ExecuteOperationsDifferees();
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on.
                    ULog.AppLog.Error(ex, "Opérations différées");
                }
            }
        }

        // Rejoue les opérations stockées pour plus tard (flag Differed, ou ExportCreation des travaux différés d'une instruction) : la ligne passe en ModifierOAetID, Operation
        // rejoue ses instructions et la réécrit sans flag ; en erreur elle est gardée avec son erreur (StoreWithError).
        public int ExecuteOperationsDifferees()
        {
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            return AvecConnexion(pt, conn =>
            {
                int nb = 0;
                RepEnvironment env = CreateEnvironment();
                // Picks rows carrying any of the three flags and not Failed. ModifierOAetID is
                // among them, so a row left in that state is picked up again. Order is priority,
                // then oa.
                string condition = string.Format("(flag & {0}) <> 0 AND (flag & {1}) = 0 ORDER BY priority, oa",
                    (int)(OperationFlag.Differed | OperationFlag.ExportCreation | OperationFlag.ModifierOAetID), (int)OperationFlag.Failed);
                foreach (ulong opid in OpIdUtils.GetFromBase(pt, SqlPool, conn, condition))
                    if (_Rejoue(pt, env, conn, RepJob.LoadFromBase(pt, conn, opid), OperationFlag.ModifierOAetID, RepJob.OperationWay.Inner, "Opération différée {0}"))
                        nb++;
                return nb;
            });
        }

        // Rejoue un travail stocké : sa ligne passe au flag donné, Operation exécute ses instructions et la réécrit sans flag ;
        // en erreur elle est gardée avec son erreur (StoreWithError).
        private bool _Rejoue(ProgressTraitment pt, RepEnvironment env, IDbConnection conn, RepJob job, OperationFlag flag, RepJob.OperationWay way, string titre)
        {
            try
            {
                // The flag is written to the row before the replay. The in-memory job is then
                // cleared so Operation rewrites the row without a flag.
                new SQLDirectReader(conn, TypeQuery.NonQuery, string.Format("UPDATE operations SET flag = {0} WHERE op_id = {1}", (int)flag, job.Id)).Execute(pt);
                job.F = OperationFlag.None;
                new Operation(job).TraitementOperation(pt, env, conn, way);
                return true;
            }
            catch (Exception ex)
            {
                pt.Logs.Error(ex, titre, job);
                job.StoreWithError(pt, env, conn, ex);
                // Failures are not rethrown; callers count only successes.
                return false;
            }
        }

        /*------------------------- réplication avec le parent -------------------------*/

        // Fils (TLR=false) : échange avec le parent à chaque nouveau travail et chaque minute.
        private void _BoucleParent()
        {
            while (!_Arret)
            {
                // Waits for a signal or at most 60 s, and checks the flag again after waking.
                _SignalParent.WaitOne(60000);
                if (_Arret)
                    return;
                try
                {
                    EchangeAvecParent();
                }
                catch (Exception ex)
                {
                    ULog.AppLog.Error(ex, "Réplication avec le parent");
                }
            }
        }

        // Paquet REPLICATION au parent (réglage Parent) : sa ligne de rep_replicateur (NoReplicateur) et son NUR, sa carte, puis ses travaux
        // qui gardent leurs instructions, dans l'ordre ; reçus par le parent, _UpdateBase décide s'ils les gardent encore. En retour, les
        // travaux du parent au-dessus de sa carte : stockés (StoreFromParent) puis exécutés dans l'ordre (OuterFromParent), la ligne passée en
        // NeSauvegardePasCommeDerniere (déjà comptée, hors des opérations différées). Rend leur nombre.
        public int EchangeAvecParent()
        {
            // Serialises the loop and direct callers, so two exchanges never overlap on the same
            // maps and rows.
            lock (_SyncParent)
            {
                ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
                return AvecConnexion(pt, conn =>
                {
                    RepEnvironment env = CreateEnvironment();
                    string carte = LocalReplicationMap.SaveToString();
                    // Only rows with no flag that still hold instructions go up, in priority then
                    // oa order.
                    RepJob[] montee = OpIdUtils.GetFromBase(pt, SqlPool, conn, "flag = 0 AND instruction <> '' ORDER BY priority, oa").Select(id => RepJob.LoadFromBase(pt, conn, id)).ToArray();
                    // Newline-separated payload: first "NoReplicateur NUR", then the map, then
                    // each job's XML as one line.
                    string reponse = GetApiManager().WebAPI.Query("REPLICATION", string.Join("\n", new[] { Env.NoReplicateur + " " + Environment.NUR, carte }.Concat(montee.Select(j => j.ToXml()))));
                    // Done only after the parent answered. If Query throws, nothing is updated
                    // here and the next exchange sends the same jobs.
                    foreach (RepJob job in montee)
                        job._UpdateBase(pt, env, conn, RepJob.OperationWay.OuterFromParent, false);
                    // An empty answer gives no job. Each nonempty line must be one job's XML.
                    RepJob[] descente = reponse.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(SerializableXml<RepJob>.LoadFromXMLWithError).ToArray();
                    // All jobs are stored before any is replayed.
                    using (ContexteReplicateur ctx = new ContexteReplicateur(pt, env, conn))
                        foreach (RepJob job in descente)
                            job.StoreFromParent(ctx);
                    // A failed replay is kept with its error and does not stop the others. The
                    // count returned includes it.
                    foreach (RepJob job in descente)
                        _Rejoue(pt, env, conn, job, OperationFlag.NeSauvegardePasCommeDerniere, RepJob.OperationWay.OuterFromParent, "Opération du parent {0}");
                    return descente.Length;
                });
            }
        }

        // Parent : exécute les travaux du fils (OuterFromChild ; ses numéros passent par mappage comme au rejeu), garde sa carte dans sa ligne
        // de rep_replicateur (map_point, map_point_date) et rend, un RepJob XML par ligne, ses travaux au-dessus de cette carte hors ceux du fils.
        public string ReplicationDuFils(int idSlot, long noReplicateur, int nur, RepMap carte, IEnumerable<RepJob> travaux)
        {
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            return AvecConnexion(pt, conn =>
            {
                RepEnvironment env = CreateEnvironment(idSlot);
                // Runs before the map is saved, so a failing child job throws before map_point
                // moves.
                foreach (RepJob job in travaux)
                    new Operation(job).TraitementOperation(pt, env, conn, RepJob.OperationWay.OuterFromChild);
                new SQLDirectReader(conn, TypeQuery.NonQuery, string.Format("UPDATE rep_replicateur SET map_point = '{0}', map_point_date = now() WHERE no_rep_replicateur = {1}", carte.SaveToString(), noReplicateur)).Execute(pt);
                List<string> descente = new List<string>();
                for (int p = 0; p < NbPrioritiesHandled; p++)
                {
                    // The condition ends with "AND " for GenerateWhereConditionForPriority to
                    // complete. Jobs whose op_id masked with MaskNoInterne equals nur are the
                    // child's own and are excluded.
                    StringBuilder condition = new StringBuilder(string.Format("priority = {0} AND (op_id & {2}) <> {1} AND ", p, nur, ConstantesTechniques.MaskNoInterne));
                    // When this returns false, nothing of that priority is sent.
                    if (LocalReplicationMap.GenerateWhereConditionForPriority(carte, condition, (RepPriorities)p))
                        descente.AddRange(OpIdUtils.GetFromBase(pt, SqlPool, conn, condition.Append(" ORDER BY oa").ToString()).Select(id => RepJob.LoadFromBase(pt, conn, id).ToXml()));
                }
                // One XML per line, which EchangeAvecParent splits on '\n'.
                return string.Join("\n", descente);
            });
        }

        /*------------------------- file de travaux -------------------------*/

        public override void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            // Work refused by OnEnqueue is neither stored nor queued.
            if (!Work.OnEnqueue(ctx.ProgressTraitment, ctx.SqlConnection, this))
                return;
            lock (_Travaux)
            {
                _Stocke(Work, executionDate);
                // A default date is DateTime.MinValue, so such work is due at once.
                _Travaux.Add(Tuple.Create(executionDate, Work));
                Monitor.PulseAll(_Travaux);
            }
        }

        public int NbTravauxEnAttente
        {
            get { lock (_Travaux) return _Travaux.Count; }
        }

        // Lance chaque travail arrivé à échéance, dans la limite de MaxProcessOfThisType par type de traitement.
        private void _BoucleTravaux()
        {
            // The lock is held for the whole loop except inside Monitor.Wait. Works run on the
            // thread pool, outside it.
            lock (_Travaux)
            {
                while (!_Arret)
                {
                    DateTime maintenant = DateTime.UtcNow;
                    // Among due works whose type is below MaxProcessOfThisType, the earliest date
                    // goes first. A type whose MaxProcessOfThisType is 0 never starts.
                    var t = _Travaux.Where(w => w.Item1.ToUniversalTime() <= maintenant && _EnCours(w.Item2) < w.Item2.MaxProcessOfThisType)
                                    .OrderBy(w => w.Item1).FirstOrDefault();
                    if (t == null)
                    {
                        // The 1 s timeout picks up works that fall due without a pulse.
                        Monitor.Wait(_Travaux, 1000);
                        continue;
                    }
                    _Travaux.Remove(t);
                    // Counted before queueing; _Execute decrements it in its finally block.
                    _TravauxEnCours[t.Item2.ProcessType] = _EnCours(t.Item2) + 1;
                    ThreadPool.QueueUserWorkItem(o => _Execute(t.Item2, t.Item1));
                }
            }
        }

        private int _EnCours(RepQueuedWork w)
        {
            int n;
            return _TravauxEnCours.TryGetValue(w.ProcessType, out n) ? n : 0;
        }

        private void _Execute(RepQueuedWork work, DateTime date)
        {
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            try
            {
                using (pt.Logs.DoAndLog("Travail «{0}»", work.GetWorkTitle()))
                    work.Run(pt, this, date);
            }
            catch (Exception ex)
            {
                pt.Logs.Error(ex, "Travail «{0}»", work.GetWorkTitle());
            }
            finally
            {
                // Always runs, failed or not, so the type's slot is released and the loop is
                // pulsed to take the next work.
                lock (_Travaux)
                {
                    _Retire(work);
                    _TravauxEnCours[work.ProcessType]--;
                    Monitor.PulseAll(_Travaux);
                }
            }
        }

        /*------------------------- ménage -------------------------*/

        // Statistiques, carte locale, purge des opérations que tous les réplicateurs actifs ont reçues, balayage des quarantaines.
        public void Menage()
        {
            // An overlapping timer tick returns at once instead of queueing behind the running
            // one.
            if (!Monitor.TryEnter(_SyncMenage))
                return;
            ProgressTraitment pt = new ProgressTraitment(ULog.AppLog);
            try
            {
                AvecConnexion(pt, conn =>
                {
                    _Stats(pt, conn);
                    _LireReplicateurs(conn);
                    // A purge needs at least one child. Operations are removed below the minimum
                    // of the children's maps.
                    RepMap.CleanBarrierResult[] barriere = RepMap.CheckCleanBarrier(pt, conn).Where(b => b.NoRepReplicateur != Env.NoReplicateur).ToArray();  // sa propre ligne n'est pas un fils
                    if (barriere.Length > 0)
                        PurgeOperations(pt, conn, RepMap.MinimumOf(barriere.Select(b => b.Map)));
                    // The sweep runs on every pass, with or without a purge.
                    new Balai().Balayage(pt, conn, CreateEnvironment(), SqlPool.BaseSchema);
                    return 0;
                });
            }
            catch (Exception ex)
            {
                pt.Logs.Error(ex, "Ménage");
            }
            finally
            {
                Monitor.Exit(_SyncMenage);
            }
        }

        // Travail InstrCleanRep : efface les opérations sous la carte et la garde comme carte basse.
        public NoReturns PurgeOperations(ProgressTraitment pt, IDbConnection conn, RepMap carte)
        {
            Operation op = new Operation();
            op.Instructions.Add(new InstrCleanRep(carte));
            op.JobType = JobTypes.Standard;
            return op.TraitementOperation(pt, CreateEnvironment(), conn);
        }

        /*------------------------- signaux et notifications -------------------------*/

        public override void RefreshQueueStats()
        {
            AvecConnexion(_General, conn => { _Stats(_General, conn); return 0; });
        }

        // Statistiques de la base et de la file ; la carte locale est gardée (LOC_MAP) pour les numéros des opérations purgées.
        private void _Stats(ProgressTraitment pt, IDbConnection conn)
        {
            RefreshDbStats(pt, conn);
            SqlPool.SetInternalDataValue(pt, conn, SqlConnectionsPool.InternalDataTypes.LocMap, LocalReplicationMap.SaveToString());
        }

        // Un fils remonte ses nouveaux travaux (pas ceux qui viennent du parent).
        public override void SignalNewOperations(RepPriorities Priority, RepJob.OperationWay OpWay, int IdSlot)
        {
            // Jobs from the parent are not signalled back up, so they never return to it.
            if (!IsTLR && OpWay != RepJob.OperationWay.OuterFromParent)
                _SignalParent.Set();
            // The slot the operation came from gets no notice.
            Notify(_General, "NEWOPERATIONS", (int)Priority + " " + OpWay, SessionType.Toutes, Slots.FirstOrDefault(s => s.Id == IdSlot));
        }

        public override void Notify(ProgressTraitment BroadcastTraitment, string NoticeMsg, object NoticeData, SessionType MaskSend, VNWSlot Exception = null)
        {
            foreach (VNWSlot slot in Slots)
            {
                // Slots without a SessionType tag count as Client.
                SessionType type = slot.Tag is SessionType ? (SessionType)slot.Tag : SessionType.Client;
                if (slot == Exception || (type & MaskSend) == 0)
                    continue;
                // Exceptions of other types propagate and skip the remaining slots.
                try
                {
                    slot.SendPacket(BroadcastTraitment, VNWPacket.BuildNotice(NoticeMsg, Convert.ToString(NoticeData)));
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is ArgumentException) // ArgumentException : flux d'un client qui vient de se déconnecter
                {
                    BroadcastTraitment.Logs.Warning(ex);
                }
            }
        }

        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, int Percent)
        {
            // Tab-separated fields: name and percent, plus the profile number in the second
            // overload.
            Notify(BroadcastTraitment, "PROGRESSION", InProgressTraitment + "\t" + Percent, SessionType.Client);
        }

        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, string NoProfil, int Percent)
        {
            Notify(BroadcastTraitment, "PROGRESSION", InProgressTraitment + "\t" + Percent + "\t" + NoProfil, SessionType.Client);
        }

        public override ProgressTraitment GetGeneralTraitment()
        {
            return _General;
        }

        // Retient la mise à jour demandée (InstUpdatePolaris) pour la tâche qui l'installe.
        public override void PlanUpdate(ParamMajPolaris UpdateArgs, ProgressTraitment Traitment)
        {
            MiseAJourPrevue = UpdateArgs;
            Traitment.Logs.Info("Mise à jour {0} demandée le {1}", UpdateArgs.VersionWanted, UpdateArgs.DateAsked);
        }

        // L'API du service parent (réglage Parent «hôte:port») ; celle du démon lui-même au sommet (TLR).
        public override ApiClientsManager GetApiManager()
        {
            // For a child, Parent must read "host:port" with a numeric port, or this throws. The
            // top-level replicator does not use it.
            string[] parent = Reglages.Parent.Split(':');
            // Created on first call and reused. On the top level it targets this daemon's own
            // listening port, so Start must have set that port first.
            return _Apis ?? (_Apis = new ApiClientsManager(IsTLR ? new WebAPI("localhost", Config.ListenPort) : new WebAPI(parent[0], int.Parse(parent[1]))));
        }
    }
}
