/*
 * Gives business code an execution context bound to one replication environment and daemon. It
 * supplies the SQL connection or pool, the caches, the API clients and the temp paths, and it
 * turns instruction batches into replication operations. A context either wraps a connection it
 * was given, or, in auto mode, borrows one from the daemon pool on first use and gives it back on
 * Dispose. Outside a transaction, each operation runs at once on a connection locked and released
 * around the call. Between Transaction and the matching outermost Commit, operations are appended
 * to a named server transaction instead. Transaction, Commit, RollBack and the send path share the
 * transaction state under one monitor.
 */
using System;
using System.IO;
using System.Data;
using System.Threading;
using logger;
using TemplateObjet;
using RepGestionSQL;
using RenviNex.Replication;
using RepCommon;
using RepClient;
using TemplateObjet.ParamsControl;
using RepClient.Api;

namespace RenviNex
{
    public class ContexteReplicateur : ContexteMetier, IDisposable
    {
        public override ParamsSet ParamsSet { get { return this.Daemon.ParamsSet; } }
        /// <summary>
        /// Monitor guarding _ContexteTransaction and _Compteur. It is entered through
        /// ProgressTraitment.CancelableEnterMonitor and always released by Monitor.Exit in a
        /// finally block.
        /// </summary>
        private readonly object ObjSync = new object();

        /// <summary>
        /// Timeout handed to the daemon pool's GetConnection when the auto-mode connection is first
        /// borrowed. It has no effect on a connection passed to a constructor.
        /// </summary>
        public int ConnectionGetTimeout { get => _ConnectionGetTimeout; set => _ConnectionGetTimeout = value; }
        private int _ConnectionGetTimeout = -1;

        /// <summary>
        /// Null outside a transaction. Nested Transaction calls share one instance, and its Cpt
        /// counts how many Commit calls are still needed before the real server commit.
        /// </summary>
        private ContexteTransaction _ContexteTransaction = null;
        public readonly ReplicationDaemon Daemon;

        public readonly RepEnvironment RepEnvironment;

        /// <summary>
        /// True only for the constructor taking just an environment. It decides both whether
        /// SqlConnection may borrow a connection and whether FreeConnection gives it back.
        /// </summary>
        readonly bool _AutoSqlConnection;
        private IDbConnection _SqlConnection = null;
        public override ISqlConnectionsPool Pool
        {
            get
            {
                ISqlConnectionsPool res = base.Pool;
                // A null base pool in auto mode is the state left after FreeConnection. Each read
                // then builds a new direct wrapper around SqlConnection, so the getter either
                // borrows a connection lazily or throws once disposed.
                if (res == null && _AutoSqlConnection)
                {
                    res = new SqlDirectConnection(RepEnvironment.Daemon.SqlPool, this.SqlConnection);
                }
                return res;
            }
        }


        public override UCacheStore CacheStore
        {
            get
            {
                return Daemon.Caches;
            }
        }

        public IDbConnection SqlConnection
        {
            get
            {
                // Lazy borrowing happens only in auto mode. In the other modes the field is
                // returned exactly as the constructor set it.
                if (_SqlConnection == null && _AutoSqlConnection)
                {
                    // Stops a disposed context from borrowing a new pooled connection that no
                    // later Dispose would release.
                    if (_IsDisposed)
                        throw new ObjectDisposedException("impossible d'obtenir une nouvelle connexion SQL alors que le ContextMetier a été disposé !");
                    _SqlConnection = RepEnvironment.Daemon.SqlPool.GetConnection(ProgressTraitment, _ConnectionGetTimeout);
                }
                return _SqlConnection;
            }
        }

        public override WebAPI WebAPI
        {
            get
            {
                if (_WebAPI == null)
                {
                    // Created once on first access, aimed at the local daemon's listen port, then
                    // reused for later reads.
                    _WebAPI = new WebAPI("localhost", Daemon.Config.ListenPort);
                }
                return _WebAPI;
            }
        }

        public override ApiClientsManager APIs
        {
            get
            {
                return Daemon.GetApiManager();
            }
        }

        // Création d'un contexte de connexion à partir d'un autre aisni que celle de son Pool modifiée
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, ContexteReplicateur ctx)
            : base(ProgressTraitment, new SqlDirectConnection(ctx.RepEnvironment.Daemon.SqlPool, ctx.SqlConnection),
                        ctx.UserParams, ctx.Rights, ctx.TestingMode, ctx.RepNoMagasin, 0, ctx.IOLicence, ctx.NoReplicateur, ctx.IsTLR, false, ctx.NUR, ctx.IsolatedMode, ctx.macHash, ctx.ModeEcoleCaisse)
        {
            // Reading ctx.SqlConnection in the base call may make an auto-mode ctx borrow its
            // connection. This copy shares that connection but stays non-auto, so its own Dispose
            // never releases it and ctx keeps ownership.
            RepEnvironment = ctx.RepEnvironment;
            Daemon = ctx.RepEnvironment.Daemon;

            _SqlConnection = ctx.SqlConnection;
        }
        // Création d'un contexte de connexion à partir d'un environnement et d'une connexion SQL existante
        public ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment, IDbConnection SqlConnection)
                : base(ProgressTraitment, new SqlDirectConnection(RepEnvironment.Daemon.SqlPool, SqlConnection),
                            RepEnvironment.UserParams, RepEnvironment.UserRights,
                            RepEnvironment.Daemon.TestingMode, RepEnvironment.Daemon.Config.RemoteConfiguration.NoMagasin, 0,
                            RepEnvironment.Daemon.Licence, RepEnvironment.Daemon.Env.NoReplicateur,
                RepEnvironment.Daemon.IsTLR, false, RepEnvironment.Daemon.Environment.NUR, RepEnvironment.Daemon.IsIsolated, RepEnvironment.macHash, RepEnvironment.Daemon.ModeEcoleCaisse)
        {
            this.RepEnvironment = RepEnvironment;
            Daemon = RepEnvironment.Daemon;

            // The caller keeps ownership of the connection. Because _AutoSqlConnection stays
            // false, Dispose does not return it to any pool.
            _SqlConnection = SqlConnection;
        }
        /// <summary>
        /// crée un contexte avec gestion auto de la Connection SQL
        /// utiliser SqlConnection pour obtenir la connexion qui sera fournie automatiquement par le daemon à la demande
        /// Appeler Dispose obligatoirement à la fin
        /// </summary>
        /// <param name="ProgressTraitment"></param>
        /// <returns></returns>
        internal ContexteReplicateur(ProgressTraitment ProgressTraitment, RepEnvironment RepEnvironment)
               : base(ProgressTraitment, RepEnvironment.Daemon.SqlPool,
                           RepEnvironment.UserParams, RepEnvironment.UserRights,
                           RepEnvironment.Daemon.TestingMode, RepEnvironment.Daemon.Config.RemoteConfiguration.NoMagasin, 0,
                           RepEnvironment.Daemon.Licence, RepEnvironment.Daemon.Env.NoReplicateur,
                RepEnvironment.Daemon.IsTLR, false, RepEnvironment.Daemon.Environment.NUR, RepEnvironment.Daemon.IsIsolated, RepEnvironment.macHash, RepEnvironment.Daemon.ModeEcoleCaisse)
        {
            this.RepEnvironment = RepEnvironment;
            Daemon = RepEnvironment.Daemon;

            _SqlConnection = null;
            // Auto mode: the base pool is the daemon pool itself, and SqlConnection borrows a
            // connection only when first read. Dispose must be called so that borrowed connection
            // goes back to the pool.
            _AutoSqlConnection = true;
        }

        private void FreeConnection()
        {
            if (_AutoSqlConnection && _SqlConnection != null)
            {
                // The order is: return the connection to the daemon pool, forget it, then clear
                // the base pool. Later Pool reads then take the auto-wrapper path, which throws
                // after Dispose.
                this.RepEnvironment.Daemon.SqlPool.Delock(_SqlConnection);
                _SqlConnection = null;
                Pool = null;
            }
        }

        private bool _IsDisposed = false;

        public override void Dispose()
        {
            // The connection is released before the flag is set. A second Dispose does nothing
            // more, because FreeConnection skips a null field.
            FreeConnection();
            _IsDisposed = true;
        }

        internal override void InjectPR(IOLicence.Rights rights, IParamsValues userParams)
        {
            base.InjectPR(rights, userParams);
            // Copies the rights and parameters onto the shared environment, so contexts built
            // later from the same RepEnvironment start with them.
            RepEnvironment.UserRights = rights;
            RepEnvironment.UserParams = userParams;
        }

        public override ContexteMetier GetNewConnexion()
        {
            // Returns an independent auto-mode context on the same environment, with its own
            // lazily borrowed connection. The caller must Dispose it.
            return new ContexteReplicateur(ProgressTraitment, RepEnvironment);
        }

        /// <summary>
        /// Ajoute une ligne dans la queue de travail pour le daemon
        /// </summary>
        /// <param name="Work"></param>
        public override void EnqueueWork(RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            // Hands the work to the daemon's queue together with this context. When no date is
            // given, default(DateTime) is forwarded unchanged.
            RepEnvironment.Daemon.EnqueueWork(this, Work, executionDate);
        }



        /// <summary>
        /// Envoie le job au replicateur et attend le resultat de la replication
        /// </summary>
        /// <param name="Op"></param>
        /// <returns>
        /// null dans le cas d'un travail en différé
        /// </returns>
        NoReturns SendToReplicateur(Operation Op)
        {
            // The monitor is held for the whole call, including Op.TraitementOperation, so
            // concurrent sends on one context run one after another.
            ProgressTraitment.CancelableEnterMonitor(ObjSync); // protege uniquement l'incrementation des compteurs
            try
            {
                if (_ContexteTransaction == null)
                {
                    // Immediate path: a connection is locked from the pool, seen as
                    // ISqlConnectionsPoolPrimaire, for this single operation. Delock in the
                    // finally block releases it even when processing throws.
                    IDbConnection DbConnection = ((ISqlConnectionsPoolPrimaire)Pool).GetConnection(ProgressTraitment);
                    try
                    {
                        _Compteur++; // Permet de compter le nombre d'instructions envoyees au serveur

                        return Op.TraitementOperation(ProgressTraitment, RepEnvironment, DbConnection);
                    }
                    finally
                    {
                        ((ISqlConnectionsPoolPrimaire)Pool).Delock(DbConnection);
                    }
                }
                else
                {
                    // Inside a transaction the operation is only appended to the named server
                    // transaction. Its effect depends on the later Commit or RollBack.
                    return Operation.AddOperation(RepEnvironment, _ContexteTransaction.TransactionName, Op);
                }
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }


        /// <summary>
        /// Envoie des instructions compilés au serveur de réplication
        /// </summary>
        /// <param name="Instructions">Liste des instructions à envoyer au serveur</param>
        /// <param name="No_Magasins">Liste des magasins sur lesquels sera envoyé le job</param>
        /// <param name="Differee"></param>
        /// <returns></returns>
        public override NoReturns SendToReplicateur(Instructions Instructions,
            RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normal,
            RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false)
        {
            Operation Op = new Operation();
            Op.Instructions.Add(Instructions);
            // A null store list becomes an empty array, so the Operation never holds a null
            // No_Magasins.
            if (No_Magasins != null)
                Op.No_Magasins = No_Magasins;
            else
                Op.No_Magasins = new string[0];
            Op.Priority = RepPriorities;
            Op.JobType = JobTypes;
            // Differee only flags the operation. SendToReplicateur(Operation) still picks the
            // immediate or transactional path.
            if (Differee)
                Op.SetDifferee();

            return SendToReplicateur(Op);
        }
        /// <summary>
        /// Builds the Operation the same way as the override above, but also sets DisableTriggers.
        /// The override leaves that flag at the Operation's default.
        /// </summary>
        public NoReturns SendToReplicateur(Instructions Instructions,
            RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normal,
            RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false, bool DisableTriggers = false)
        {
            Operation Op = new Operation();
            Op.DisableTriggers = DisableTriggers;
            Op.Instructions.Add(Instructions);
            if (No_Magasins != null)
                Op.No_Magasins = No_Magasins;
            else
                Op.No_Magasins = new string[0];
            Op.Priority = RepPriorities;
            Op.JobType = JobTypes;
            if (Differee)
                Op.SetDifferee();

            return SendToReplicateur(Op);
        }
        /// <summary>
        /// Transfere tout ou partie d'un JOB à un autre daemon
        /// </summary>
        /// <param name="Job"></param>
        /// <returns></returns>
        public override NoReturns SendToReplicateur(RepJob Job)
        {
            // A job flagged Differed is stored through SqlConnection for later processing and
            // yields null. In auto mode that read can borrow the connection.
            if ((Job.F & OperationFlag.Differed) != 0)
            {
                Job.StoreForLater(ProgressTraitment, RepEnvironment, SqlConnection);
                return null;
            }
            else
            {
                return SendToReplicateur(new Operation(Job));
            }
        }

        public override string GetTempFilename()
        {
            return Daemon.GetNewTmpFilename();
        }

        /// <summary>
        /// Execute la requête à l'intérieur du contexte serveur et retourne le nombre de lignes affectées 
        /// Ce traitement sera encadré dans la transaction métier en cours
        /// Les instructions seront répliquées sur les postes distants si nécessaire
        /// </summary>
        /// <param name="Query"></param>
        /// <returns></returns>
        public long SQLExecute(string Query)
        {
            // Stays 0 unless the reader's DatasTraitment callback reports a count. The method
            // returns whatever the callback last wrote by the time Execute returns.
            long SqlNbRowAltered = 0;
            SQLDirectReader DirectReader = new SQLDirectReader(
                Pool,
                TypeQuery.ExecuteNonQueryReturningRows, Query);
            DirectReader.DatasTraitment +=
                (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                {
                    SqlNbRowAltered = SqlDataResult.SqlNbRowAltered;
                };
            ((TemplateObjet.ProgressTraitment)DirectReader).Execute(ProgressTraitment);

            return SqlNbRowAltered;
        }
        /// <summary>
        /// Créé une nouvelle transaction out retourne la transaction en cours
        /// </summary>
        /// <param name="Reload"></param>
        /// <returns></returns>
        public override ContexteTransaction Transaction(bool Reload = true)
        {
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                // Only the outermost call resets _Compteur and opens a server transaction named by
                // BeginTransaction. For example, two calls leave Cpt at 2, and only the second
                // Commit performs the server commit.
                if (_ContexteTransaction == null)
                {
                    _Compteur = 0;
                    _ContexteTransaction = new ContexteTransaction();
                    _ContexteTransaction.TransactionName = Operation.BeginTransaction(RepEnvironment, Reload);
                }
                _ContexteTransaction.Cpt++;
                return _ContexteTransaction;
            }
            catch (Exception ex)
            {
                // Any failure drops the transaction context entirely, including outer nesting
                // levels that were already counted.
                _ContexteTransaction = null;
                throw ex;
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }


        public override bool IsTransaction
        {
            get
            {
                ProgressTraitment.CancelableEnterMonitor(ObjSync);
                try
                {
                    // Read under the same monitor, so it never observes a transaction half opened
                    // or half closed by another thread.
                    return _ContexteTransaction != null;
                }
                finally
                {
                    Monitor.Exit(ObjSync);
                }
            }
        }

        public override string SendFilesToReplicateur(Stream data, string filename_to = null)
        {
            // Without a name, a fresh daemon temp file is used. Otherwise the name is appended to
            // ZonePath, adding a separator only when one is missing: ZonePath "zone" with "a.dat"
            // gives "zone/a.dat" on Unix.
            if (filename_to == null)
                filename_to = RepEnvironment.Daemon.GetNewTmpFilename();
            else
                filename_to = RepEnvironment.Daemon.Config.ZonePath + (RepEnvironment.Daemon.Config.ZonePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? "" : Path.DirectorySeparatorChar.ToString()) + filename_to;
            // File.Create overwrites an existing file. Copying starts at the stream's current
            // position, and the path written is the one returned.
            using (Stream dst = File.Create(filename_to))
            {
                data.CopyTo(dst);
            }
            return filename_to;
        }


        /// <summary>
        /// Met fin à un traitement atomique serveur 
        /// </summary>
        /// <returns></returns>
        public override NoReturns Commit()
        {
            ContexteTransaction TmpTransaction = null;
            ContextEventCommitArgs ContextEventCommitArgs = null;
            ProgressTraitment.CancelableEnterMonitor(ObjSync);

            try
            {
                // Calling Commit with no open transaction throws here. The catch below rethrows it
                // after clearing the already-null state.
                if (_ContexteTransaction == null)
                    throw new UEG_Exception(16777375);

                _ContexteTransaction.Cpt--; // on descend la transaction courante
                // Only the Commit that brings Cpt to 0 reaches the server. Inner commits just
                // return an empty NoReturns, for example the first of two Commits after two
                // Transaction calls.
                if (_ContexteTransaction.Cpt == 0)
                {
                    IDbConnection DbConnection = ((ISqlConnectionsPoolPrimaire)Pool).GetConnection(ProgressTraitment);
                    try
                    {
                        // The server commit runs in the Inner way on a freshly locked connection.
                        // OnEvReload is then raised while the monitor is still held.
                        NoReturns No2 = Operation.CommitTransaction(ProgressTraitment, RepEnvironment, DbConnection, RepJob.OperationWay.Inner, _ContexteTransaction.TransactionName, null);
                        // Set before OnEvReload, so the closing event still fires in the outer
                        // finally even if OnEvReload throws.
                        TmpTransaction = _ContexteTransaction;
                        ContextEventCommitArgs = new ContextEventCommitArgs(No2);

                        _ContexteTransaction.OnEvReload(ContextEventCommitArgs);

                        return No2;
                    }
                    finally
                    {
                        // Cleared whether or not the server commit succeeded, so after a failed
                        // commit the context is back to having no transaction.
                        _ContexteTransaction = null;
                        ((ISqlConnectionsPoolPrimaire)Pool).Delock(DbConnection);
                    }
                }
                return new NoReturns();
            }
            catch (Exception ex)
            {
                _ContexteTransaction = null;
                throw ex;
            }
            finally
            {
                Monitor.Exit(ObjSync);
                // OnEvCloture runs after the monitor is released, so its handlers do not run under
                // this context's lock.
                if (TmpTransaction != null)
                    TmpTransaction.OnEvCloture(ContextEventCommitArgs);
            }
        }

        /// <summary>
        /// Annule une transaction serveur en cours
        /// </summary>
        public override void RollBack()
        {
            ProgressTraitment.CancelableEnterMonitor(ObjSync);
            try
            {
                // Ignores Cpt: one call discards the whole nested transaction, and it does nothing
                // when none is open.
                if (_ContexteTransaction != null)
                {
                    Operation.RollBackTransaction(_ContexteTransaction.TransactionName);

                    _ContexteTransaction = null;
                }
            }
            finally
            {
                Monitor.Exit(ObjSync);
            }
        }

        public override string TmpExePath => RepEnvironment.Daemon.Config.TmpExePath;
    }
}
