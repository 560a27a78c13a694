/*
 * Queues and executes replication operations on the receiving side. An Operation wraps a RepJob
 * and can run in one of two ways. It can run at once in its own database transaction. Or it can be
 * appended as one XML line to a named transaction opened by BeginTransaction and replayed later by
 * CommitTransaction; that transaction is kept in memory and moved to a temp file past 10 MiB of
 * characters. _ExecuteAllOperations runs every job in one IDbTransaction and retries the whole
 * attempt on a specific PostgreSQL error code. _FinalizeTransaction then allocates OA/OPID
 * numbers, commits, signals the daemon and runs triggers. A static per-NUR thread registry lets
 * one thread reject all other threads' operations during a synchronization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using logger;
using LoadResources;
using NetworkLayer;
using NetworkLayer.Comm;
using Npgsql;
using TemplateObjet;
using System.Data;
using RenviNex.Replication.Utilities;
using System.Threading;

namespace RenviNex.Replication
{
	#region Operation
	/// <summary>
	/// Opération de réplication à effectuer côté receveur(encapsule un travail + les instructions du travail).
	/// Cet objet permet au client d'envoyer un travail au serveur de réplication (message OPERATION)
	/// </summary>
	[Serializable()]
	public class Operation
	{
        public const double CurrentBaseVersion = 0;

		/// <summary>
		/// gestnionnaire de progression de traitement
		/// </summary>
		internal ProgressTraitment _OperationProgressTraitment = null;


        /// <summary>
        /// Execution context of the batch this operation runs in. _Execute sets it and uses it to
        /// register triggers, queue generated operations and read the operation way and stats.
        /// </summary>
        internal EspaceOperation _EspaceOperation = null;
        override public string ToString()
        {
            // Delegates to the job's text. _Execute uses it in log lines, and on failure stores it
            // in the exception's Data under "no_op".
            return _Job.ToString();
        }
        /// <summary>
        /// Gestionnaire de progression de l'opération
        /// </summary>
        public ProgressTraitment OperationProgressTraitment
        {
            // Null until _Execute assigns the ProgressTraitment of the batch it runs in.
            get { return _OperationProgressTraitment; }
        }



        /// <summary>
        /// date du dernier traitement de l'operation
        /// </summary>
        public DateTime DateDernierTraitement
        {
            get { return _Job.UT; }
        }

        /// <summary>
        /// priorité de l'opération
        /// </summary>
        public RepPriorities Priority 
        {
            get
            {
                return _Job.Priority;
            }

            set
            {
                // The priority set here is the one _Execute records in GeneratedOps, so it decides
                // under which priority _FinalizeTransaction allocates the OA.
                _Job.Priority = value;
            }
        }

        /// <summary>
        /// Numéro absolu de l'opération
        /// </summary>
        public ulong OA {
            // _Execute resets this to 0 before inserting a new job; the final OA is only allocated
            // in _FinalizeTransaction, after every instruction of the batch is written.
            get { return _Job.OA; }
        }
        /// <summary>
        /// Liste des instructions de l'opération
        /// </summary>
        public Instructions Instructions {
            // _Execute walks this list in index order and writes each instruction's SQL through
            // _WriteSql.
            get { return _Job.Instructions; }
        }
		/// <summary>
		/// Version de l'application à l'origine de l'opération
		/// </summary>
        public double Version {
            // Passed to every instruction's _WriteSql, so instructions can adapt to the sender's
            // version.
            get { return _Job.V; }
        }
        /// <summary>
        /// NUR d'origine de l'opération
        /// </summary>
        public int OrignalNUR {
            get { return _Job.Id.NUR(); }
        }
        /// <summary>
        /// Set by _Execute to the batch connection and exposed through SqlConnection.
        /// </summary>
        internal IDbConnection _SqlConnection;
        /// <summary>
        /// All serialized state of the operation lives in this job. The deadlock retry in
        /// _ExecuteAllOperations replaces it with a fresh copy rebuilt from XML.
        /// </summary>
        private RepJob _Job;

        /// <summary>
        /// Set by _Execute from the batch context; exposed through Environment.
        /// </summary>
        internal RepEnvironment _Environment;
        internal bool _ForceAutoIDMax;
        internal bool _ForceIDMax;

        /// <summary>
        /// Désactive l'enregistrement des déclencheurs pour cette opération
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public bool DisableTriggers;

        /// <summary>
        /// Indique que l'opération existait déjà lors du traitement
        /// </summary>
        public bool DejaTraitee;

        public IDbConnection SqlConnection { get { return _SqlConnection; } }
        public RepEnvironment Environment { get { return _Environment; } }
        /// <summary>
        /// Drapeaux de l'opération
        /// </summary>
        public RepCommon.OperationFlag Flags {
            // _Execute clears ModifierOAetID and NeSauvegardePasCommeDerniere here before the
            // existence check. During a transaction replay, the Delayed bit makes a job be stored
            // for later instead of executed.
            get { return _Job.F; }
        }

		/// <summary>
		/// Type de l'opération
		/// </summary>
        public uint TypeOperation {
            get { return _Job.TO; }
        }
		/// <summary>
		/// Numéro de magasin
		/// </summary>
		public string[] No_Magasins {
			get { return _Job.No_Magasins; }
			// Writes straight into the job, so the value travels with its XML.
			set { _Job.No_Magasins = value; }
		}

		/// <summary>
		/// Type de traavail
		/// </summary>
		public JobTypes JobType {
			get { return _Job.JobType; }
			set { _Job.JobType = value; }
		}


		/// <summary>
		/// Constructeur avec le type d'opération
		/// </summary>
		/// <param name="TypeOperation">Type de l'opération</param>
		public Operation(uint TypeOperation) : this() 
		{
            // Chains to the parameterless constructor first so that _Job exists before TO is set
            // on it.
            _Job.TO = TypeOperation;
		}

		/// <summary>
		/// Constructeurs par défaut
		/// </summary>
		public Operation() 
		{
            // Every accessor dereferences _Job, so each constructor must leave it set.
            _Job = new RepJob();
		}

        public Operation(RepJob Job)
        {
            // Keeps a reference to the given job rather than a copy, so changes made by _Execute
            // (cleared flags, OA reset) are seen through the caller's RepJob too.
            _Job = Job;
        }

        public void SetDifferee()
        {
            // Delegates to the job; the operation itself holds no deferred state.
            _Job.SetDifferee();
        }

        /// <summary>
        /// Maps a NUR to the only thread still allowed to execute or commit operations for it. The
        /// dictionary is also the lock object guarding both blocking fields.
        /// </summary>
        static Dictionary<int, System.Threading.Thread> _BlockOpSyncData = new Dictionary<int, System.Threading.Thread>();
        /// <summary>
        /// True while at least one NUR is registered. _Execute and _FinalizeTransaction read it
        /// without the lock as a cheap pre-check before the locked Blocked lookup.
        /// </summary>
        static private bool _GeneralBlockOpSync = false;

        /// <summary>
        /// Registers or replaces the authorized thread for a NUR. Calling it twice for the same NUR
        /// keeps only the second thread.
        /// </summary>
        public static void BlockAllOpExceptThisThread(int NUR, System.Threading.Thread AuthorizedThread)
        {
            lock (_BlockOpSyncData)
            {
                if (!_BlockOpSyncData.ContainsKey(NUR))
                {
                    _BlockOpSyncData.Add(NUR, AuthorizedThread);
                }
                else
                {
                    _BlockOpSyncData[NUR] = AuthorizedThread;
                }
                _GeneralBlockOpSync = _BlockOpSyncData.Count > 0;
            }
        }

        /// <summary>
        /// Removing a NUR that was never registered does nothing. The general flag falls back to
        /// false once the last NUR is removed.
        /// </summary>
        public static void DeblockAllOp(int NUR)
        {
            lock (_BlockOpSyncData)
            {
                if (_BlockOpSyncData.ContainsKey(NUR))
                {
                    _BlockOpSyncData.Remove(NUR);
                }
                _GeneralBlockOpSync = _BlockOpSyncData.Count > 0;
            }
        }

        /// <summary>
        /// True only when the NUR is registered to a different thread. Example: thread A blocks NUR
        /// 5; thread B calling Blocked(5) gets true, A gets false, and anyone calling Blocked(6)
        /// gets false.
        /// </summary>
        public static bool Blocked(int NUR)
        {
            lock (_BlockOpSyncData)
            {
                if (_BlockOpSyncData.ContainsKey(NUR) && _BlockOpSyncData[NUR] != System.Threading.Thread.CurrentThread)
                {
                    return true;
                }
                return false;
            }
        }

        public NoReturns TraitementOperation(ProgressTraitment OperationTraitment, RepEnvironment Environment, IDbConnection SqlConnection, RepJob.OperationWay Way)
        {
            // Runs this operation alone in a new database transaction with the given way; no
            // transaction file is replayed.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, Way, null, this);
        }
        public NoReturns TraitementOperation(ProgressTraitment OperationTraitment, RepEnvironment Environment, IDbConnection SqlConnection)
		{
            // Same as the previous overload, with the Inner way.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, RepJob.OperationWay.Inner, null, this);
		}

        public NoReturns TraitementOperation(RepEnvironment Environment, string NomTransaction)
        {
            // Executes nothing: it appends this job's XML to the named transaction, to be run
            // later by CommitTransaction.
            return AddOperation(Environment, NomTransaction, this);
        }

        #region "Gestion des transactions"

        public NoReturns TraitementOperation(ContexteReplicateur ctx, string nomTransaction = null, RepJob.OperationWay way = RepJob.OperationWay.Inner)
        {
            // Takes progress, environment and connection from the context. When nomTransaction is
            // given, that transaction's jobs are replayed first and this operation runs after
            // them, in the same database transaction.
            return _ExecuteAllOperations(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, way, nomTransaction, this);
        }


        /// <summary>
        /// Holds the lines of one named transaction. They stay in a list while small and move to a
        /// UTF-8 file once their total length reaches TailleBuffer. CreateCommitReader switches the
        /// object from writing to reading the same lines back in order.
        /// </summary>
        private class FileTransation
        {
            /// <summary>
            /// This threshold is counted in characters (string.Length), not bytes. The same value
            /// is used as the StreamWriter buffer size.
            /// </summary>
            public const int TailleBuffer = 10 * 1024 * 1024;
            public readonly string NameFileComplete = "";
            /// <summary>
            /// Last activity time in UTC, refreshed by Action on creation, on every write and when
            /// reading starts. BeginTransaction drops transactions idle for 24 hours or more.
            /// </summary>
            public DateTime DateDAdd = DateTime.MinValue;

            public FileTransation(string NameFileComplete, string NameFile)
            {
                this.NameFileComplete = NameFileComplete;
                _NameFile = NameFile;
                _BufferMemoire = new List<string>();
                Action();
            }

            public void Action()
            {
                DateDAdd = DateTime.UtcNow;
            }

            /// <summary>
            /// Example: with lines of 1,000,000 characters, ten lines total 10,000,000 and stay in
            /// memory. The eleventh brings _Taille to 11,000,000, which is at least 10,485,760, so
            /// all eleven go to the file and later lines go straight to the writer.
            /// </summary>
            public void WriteLine(string ligne)
            {
                if (_BufferMemoire != null)
                {
                    _BufferMemoire.Add(ligne);
                    _Taille += ligne.Length;
                    if (_Taille >= TailleBuffer)
                    {
                        // Opened in append mode and kept open in _Writer until CreateCommitReader
                        // flushes and closes it.
                        StreamWriter SW = new StreamWriter(NameFileComplete, true, Encoding.UTF8, TailleBuffer);
                        if (_BufferMemoire.Count > 0)
                        {
                            foreach (String L in _BufferMemoire)
                            {
                                SW.WriteLine(L);
                            }
                        }
                        _Writer = SW;
                        // Setting the list to null is the switch to file mode that every other
                        // member tests.
                        _BufferMemoire = null;
                    }
                }
                else
                {
                    _Writer.WriteLine(ligne);
                }
                Action();
            }
            public void Close()
            {
                // In memory mode this only drops the list, so a following DeleteFile takes the
                // file branch and deletes a path that never received data.
                if (_BufferMemoire != null)
                {
                    _BufferMemoire = null;
                }
                else
                {
                    _Writer?.Close();
                }
            }
            /// <summary>
            /// Must be called after the last WriteLine and before any CommitReaderRead. It restarts
            /// reading from the first line, which lets a retry replay the whole transaction. In
            /// file mode the writer is flushed and closed before the file is reopened for reading.
            /// </summary>
            public void CreateCommitReader(VNWSlot Slot)
            {
                Action();
                _DateRef = DateTime.UtcNow;
                _CptNotification = 0;
                this.Slot = Slot;
                if (_BufferMemoire != null)
                {
                    _Cpt = 0;
                }
                else
                {
                    if (_Writer != null)
                    {
                        _Writer.Flush();
                        _Writer.Close();
                        _Writer = null;
                    }
                    _StreamReader = new System.IO.StreamReader(NameFileComplete, Encoding.UTF8);
                }
            }
            /// <summary>
            /// In memory mode the lines are cleared instead, so EndOfStream becomes true at once.
            /// </summary>
            public void DeleteFile()
            {
                if (_BufferMemoire != null)
                {
                    _BufferMemoire.Clear();
                }
                else
                {
                    System.IO.File.Delete(NameFileComplete);
                }
            }
            /// <summary>
            /// Leaves the file in place, so a later CreateCommitReader can reopen it for another
            /// attempt.
            /// </summary>
            public void CloseCommitReader()
            {
                if (_StreamReader != null)
                {
                    _StreamReader.Close();
                    _StreamReader = null;
                }
            }


            /// <summary>
            /// Callers check EndOfStream first; in memory mode, reading past the end throws. Every
            /// call counts one line. When more than one second has passed since the last notice and
            /// a slot is set, it sends a notice with the transaction name and the count read so
            /// far. Example: 5,000 lines read over 2.5 seconds produce about two notices.
            /// </summary>
            public string CommitReaderRead(ProgressTraitment OperationTraitment)
            {
                _CptNotification++;
                if ((DateTime.UtcNow - _DateRef).TotalSeconds > 1 && Slot != null)
                {
                    Slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice(_NameFile, _CptNotification.ToString()));
                    _DateRef = DateTime.UtcNow;
                }

                if (_BufferMemoire != null)
                {
                    return _BufferMemoire[_Cpt++];
                }
                return _StreamReader.ReadLine();
            }

            public bool EndOfStream
            {
                get
                {
                    if (_BufferMemoire != null)
                    {
                        // In memory mode the end is reached when the read position equals the
                        // number of buffered lines.
                        return _Cpt >= _BufferMemoire.Count;
                    }
                    return _StreamReader.EndOfStream;
                }
            }


            /// <summary>
            /// Non-null means memory mode; null means the lines live in NameFileComplete.
            /// </summary>
            private List<string> _BufferMemoire = null;
            private int _Taille = 0;
            private StreamWriter _Writer;
            /// <summary>
            /// Read position in memory mode; CreateCommitReader resets it.
            /// </summary>
            private int _Cpt = 0;
            private int _CptNotification = 0;
            private string _NameFile = "";
            private DateTime _DateRef = DateTime.MinValue;
            private VNWSlot Slot = null;
            private StreamReader _StreamReader = null;
        }
        /// <summary>
        /// Open transactions, keyed by the short name returned by BeginTransaction. This dictionary
        /// is also the lock for all access to the entries and to _DateControle.
        /// </summary>
        static private Dictionary<string, FileTransation> _DicFileTransation = new Dictionary<string, FileTransation>();
        /// <summary>
        /// Time of the last idle sweep. Sweeps run at most once per 24 hours and only start from
        /// BeginTransaction.
        /// </summary>
        static private DateTime _DateControle = DateTime.UtcNow;
        static public string BeginTransaction(RepEnvironment Environment, bool Reload)
        {
            // The returned name is the key to pass to AddOperation, CommitTransaction and
            // RollBackTransaction. Its prefix records Reload: a name containing "NotReload" later
            // keeps ListMagic out of the commit results.
            string FileName = Environment.Daemon.GetNewTmpFilename();
            string NameFile = "";
            if (Reload)
            {
                NameFile = ("transReload-" + Path.GetFileName(FileName));
            }
            else
            {
                NameFile = ("transNotReload-" + Path.GetFileName(FileName));
            }
            // Keeps the daemon's temp directory but swaps in the prefixed file name. Example: temp
            // file tmp123 becomes transReload-tmp123 in the same folder.
            FileName = Path.GetDirectoryName(FileName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + NameFile;


            lock (_DicFileTransation)
            {
                DateTime DateCourante = DateTime.UtcNow;
                // Idle sweep: closes, deletes and removes every transaction untouched for 24 hours
                // or more. Keys are collected first because the dictionary cannot change while it
                // is being enumerated.
                if ((DateCourante - _DateControle).TotalHours >= 24d)
                {
                    _DateControle = DateCourante;

                    List<string> Lst = new List<string>();
                    foreach (KeyValuePair<string, FileTransation> p in _DicFileTransation)
                    {
                        if ((DateCourante - p.Value.DateDAdd).TotalHours >= 24d)
                        {
                            p.Value.Close();
                            p.Value.DeleteFile();
                            Lst.Add(p.Key);
                        }
                    }
                    foreach (string s in Lst)
                    {
                        _DicFileTransation.Remove(s);
                    }
                }

                // A name already present in the dictionary makes Add throw.
                _DicFileTransation.Add(NameFile, new FileTransation(FileName, NameFile));
            }
            return NameFile;
        }

        static public NoReturns AddOperation(RepEnvironment Environment, string NomTransaction, Operation Operation)
        {
            // The job is serialized at call time, so later changes to the Operation are not
            // recorded in the transaction.
            return AddOperation(Environment, NomTransaction, Operation._Job.ToXml());
        }

        /// <summary>
        /// An unknown name throws. If the write fails, the whole transaction is discarded along
        /// with every line added to it earlier, and the caller gets a wrapping exception.
        /// </summary>
        static public NoReturns AddOperation(RepEnvironment Environment, string NomTransaction, string OperationXML)
        {
            FileTransation Ft = null;
            lock (_DicFileTransation)
            {
                if (!_DicFileTransation.ContainsKey(NomTransaction))
                {
                    throw new Exception(LoadPack.Translate("La transaction n'existe pas !"));
                }
                Ft = _DicFileTransation[NomTransaction];
            }

            try
            {
                Ft.WriteLine(OperationXML);
            }
            catch (Exception ex)
            {
                RollBackTransaction(NomTransaction);
                throw new Exception(LoadPack.Translate("Transaction perdue !"), ex);
            }

            return new NoReturns();
        }

        static public void RollBackTransaction(string NomTransaction)
        {
            // Null, empty or unknown names do nothing. The entry is removed under the lock; its
            // writer is closed and its data dropped outside the lock.
            FileTransation Ft = null;
            if (NomTransaction != null && NomTransaction != "")
            {
                lock (_DicFileTransation)
                {
                    if (_DicFileTransation.ContainsKey(NomTransaction))
                    {
                        Ft = _DicFileTransation[NomTransaction];
                        _DicFileTransation.Remove(NomTransaction);
                    }
                }
            }
            if (Ft != null)
            {
                Ft.Close();
                Ft.DeleteFile();
            }

        }

        #endregion
                
        static public NoReturns CommitTransaction(ProgressTraitment OperationTraitment, RepEnvironment Environment, IDbConnection SqlConnection, RepJob.OperationWay Way, string TransactionName, VNWSlot Slot = null)
        {
            // Replays every job of the named transaction in one database transaction. Slot, when
            // given, receives progress notices while lines are read. An unknown name yields null
            // without any job being run.
            return _ExecuteAllOperations(OperationTraitment, Environment, SqlConnection, Way, TransactionName, null, Slot);
        }
        #region "Gestion de la réplication"

        static private string _EscapeSql(string Value)
        {
            // Doubles single quotes so values can sit inside '...' literals: l'article becomes
            // l''article. Null stays null, which String.Format writes as an empty string.
            return Value == null ? null : Value.Replace("'", "''");
        }

        /// <summary>
        /// Traitement d'une opération de réplication
        /// </summary>
        /// <remarks>
        /// Les instructions de l'opération sont traitées un part une
        /// </remarks>
        static private NoReturns _ExecuteAllOperations(ProgressTraitment OperationTraitment, RepEnvironment Environment, IDbConnection SqlConnection, RepJob.OperationWay Way, string FromFilename, Operation AndOperation = null, VNWSlot Slot = null)
        {
            bool NotReload = false;
            FileTransation Ft = null;
            // Snapshot of the extra operation's job, taken before any attempt. A retry restores it
            // because _Execute changes the job (cleared flags, OA reset).
            string AndJobXml = AndOperation?._Job.ToXml();

            using (logger.LogProcess LP = OperationTraitment.Logs.Do("Ecriture d'opérations"))
            {
                try
                {
                    // cpt only numbers attempts in the log; the loop sets no retry limit.
                    int cpt = 0;
                    bool EncoreTent = true;
                    while (EncoreTent)
                    {
                        cpt++;
                        OperationTraitment.Logs.DoStep("essai n°{0}", cpt);
                        EncoreTent = false;

                        // Each attempt gets a fresh database transaction and a fresh
                        // EspaceOperation, so operations, maxima and results from a failed attempt
                        // do not carry over.
                        IDbTransaction Transaction = SqlConnection.BeginTransaction();
                        EspaceOperation CtxOp = new EspaceOperation(Environment);
                        CtxOp._OpWay = Way;
                        try
                        {

                            bool OperationDiffererDone = false;
                            try
                            {
                                if (FromFilename == null)
                                {
                                    FromFilename = "";
                                }


                                // Only the name decides this: names from BeginTransaction with
                                // Reload false contain NotReload, which keeps ListMagic out of the
                                // results in _FinalizeTransaction.
                                NotReload = FromFilename.Contains("NotReload");

                                #region "Commit des opérations"

                                if (FromFilename != "")
                                {
                                    // on recupere le dictionnaire des transactions concernées
                                    #region "Tentative de recuperation de "
                                    lock (_DicFileTransation)
                                    {
                                        if (_DicFileTransation.ContainsKey(FromFilename))
                                        {
                                            Ft = _DicFileTransation[FromFilename];
                                        }
                                    }
                                    if (Ft == null)
                                    {
                                        // Unknown transaction name: nothing is replayed and the
                                        // caller gets null.
                                        return null;
                                    }
                                    #endregion

                                    Ft.CreateCommitReader(Slot);
                                    try
                                    {
                                        while (!Ft.EndOfStream)
                                        {
                                            // Each line holds one serialized RepJob, in the order
                                            // AddOperation wrote them.
                                            RepJob Job = SerializableXml<RepJob>.LoadFromXML(Ft.CommitReaderRead(OperationTraitment));
                                            if (Job == null)
                                            {
                                                throw new Exception(LoadPack.Translate("Impossible de déserialiser le travail !"));
                                            }
                                            Job.NomDeTransation = "";

                                            // Jobs flagged Delayed are stored for later rather
                                            // than executed; the daemon is then told about new
                                            // delayed operations.
                                            if ((Job.F & RepCommon.OperationFlag.Delayed) == RepCommon.OperationFlag.Delayed)
                                            {
                                                Job.StoreForLater(OperationTraitment, Environment, Transaction.Connection);
                                                OperationDiffererDone = true;
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    Operation Operation = new Operation(Job);
                                                    Operation._Execute(OperationTraitment, CtxOp, SqlConnection, Transaction);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Logged here with the failing job's context, then
                                                    // rethrown so the whole batch rolls back.
                                                    OperationTraitment.Logs.Error(ex);
                                                    throw;
                                                }
                                            }
                                        }
                                        // Counts one per replayed transaction, not one per job.
                                        OperationTraitment.Stats.CurrentNbMade++;
                                    }
                                    finally
                                    {
                                        Ft.CloseCommitReader();
                                    }
                                }

                                if (AndOperation != null)
                                {
                                    // The extra operation runs after the replayed jobs, in the
                                    // same database transaction.
                                    AndOperation._Execute(OperationTraitment, CtxOp, SqlConnection, Transaction);
                                }

                                // Jobs collected in _DicOperation during this attempt are inserted
                                // now, inside the same transaction, with the Inner way and their
                                // own priority. They are queued in GeneratedOps for OA allocation
                                // in _FinalizeTransaction.
                                if (CtxOp._DicOperation.Count > 0)
                                {
                                    OperationTraitment.Logs.DoStep("sauvegarde opérations différées");
                                    foreach (KeyValuePair<TagOperation, Dictionary<string, List<RepJob>>> KVP in CtxOp._DicOperation)
                                    {
                                        foreach (KeyValuePair<string, List<RepJob>> KVPItem in KVP.Value)
                                        {
                                            foreach (RepJob Item in KVPItem.Value)
                                            {
                                                try
                                                {

                                                    ulong tmpOPID = Item._InsertBase(OperationTraitment, Environment, SqlConnection, RepJob.OperationWay.Inner, CtxOp._Stats, false);
                                                    CtxOp.GeneratedOps.Add(new GenedOps(Item.Priority, tmpOPID, 0, RepJob.OperationWay.Inner));
                                                    OperationDiffererDone = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    throw new UEG_Exception(ex, 16777315);
                                                }
                                            }
                                        }
                                        // Set once per tag group; _FinalizeTransaction uses it to
                                        // notify the daemon of delayed operations.
                                        CtxOp.HaveOperationDelayed = true;
                                    }
                                }

                                // Max values gathered in the context are written once per table
                                // after all jobs. An entry with Insert set gets an INSERT.
                                // Otherwise it gets an UPDATE that falls back to an INSERT on an
                                // exception or on zero rows, because the zero-row exception is
                                // thrown inside the try and caught by its own catch.
                                OperationTraitment.Logs.DoStep("Sauvegarde des maximums");
                                foreach (InfoTableMax Max in CtxOp._DicInfoTableMax.Values)
                                {
                                    IDbCommand SqlCmd = SqlConnection.CreateCommand();
                                    if (Max.Insert)
                                    {
                                        SqlCmd.CommandText = String.Format("INSERT INTO maxtable VALUES('{0}','{1}')", _EscapeSql(Max.Table), _EscapeSql(Max.Max));
                                        try
                                        {
                                            if (SqlCmd.ExecuteNonQuery() == 0)
                                            {
                                                throw new UEG_Exception(16777221, SqlCmd.CommandText);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new UEG_Exception(ex, 16777221, SqlCmd.CommandText);
                                        }

                                    }
                                    else
                                    {
                                        SqlCmd.CommandText = String.Format("UPDATE maxtable SET max_no_interne = '{0}' WHERE nomtable = '{1}'", _EscapeSql(Max.Max.ToString()), _EscapeSql(Max.Table));
                                        try
                                        {
                                            if (SqlCmd.ExecuteNonQuery() == 0)
                                            {
                                                throw new UEG_Exception(16777221, SqlCmd.CommandText);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // ça peut venir du fait que les cellules n'existent pas
                                            // on essaie de les créer
                                            SqlCmd.CommandText = String.Format("INSERT INTO maxtable VALUES('{0}','{1}')", _EscapeSql(Max.Table), _EscapeSql(Max.Max));
                                            try
                                            {
                                                if (SqlCmd.ExecuteNonQuery() == 0)
                                                {
                                                    throw new UEG_Exception(ex, 16777221, SqlCmd.CommandText);
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                throw new UEG_Exception(ex2, 16777221, SqlCmd.CommandText);
                                            }
                                        }

                                    }
                                }

                                // Same scheme for the maxcodebarre rows, keyed by the integer
                                // Type, which goes into the SQL text unescaped as a number.
                                foreach (InfoTableMax Max in CtxOp._DicInfoCodeMax.Values)
                                {
                                    IDbCommand SqlCmd = SqlConnection.CreateCommand();
                                    if (Max.Insert)
                                    {
                                        SqlCmd.CommandText = String.Format("INSERT INTO maxcodebarre (type, max_code) VALUES ('{0}', '{1}')", Max.Type, _EscapeSql(Max.Max));
                                        try
                                        {
                                            if (SqlCmd.ExecuteNonQuery() == 0)
                                            {
                                                throw new UEG_Exception(16777221, SqlCmd.CommandText);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new UEG_Exception(ex, 16777221, SqlCmd.CommandText);
                                        }
                                    }
                                    else
                                    {
                                        SqlCmd.CommandText = String.Format("UPDATE maxcodebarre SET max_code = '{1}' WHERE type = '{0}'", Max.Type, _EscapeSql(Max.Max));
                                        try
                                        {
                                            if (SqlCmd.ExecuteNonQuery() == 0)
                                            {
                                                throw new UEG_Exception(16777221, SqlCmd.CommandText);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // ça peut venir du fait que les cellules n'existent pas
                                            // on essaie de les créer
                                            SqlCmd.CommandText = String.Format("INSERT INTO maxcodebarre (type, max_code) VALUES ('{0}', '{1}')", Max.Type, _EscapeSql(Max.Max));
                                            try
                                            {
                                                if (SqlCmd.ExecuteNonQuery() == 0)
                                                {
                                                    throw new UEG_Exception(ex, 16777221, SqlCmd.CommandText);
                                                }
                                            }
                                            catch (Exception ex2)
                                            {
                                                throw new UEG_Exception(ex2, 16777221, SqlCmd.CommandText);
                                            }
                                        }
                                    }
                                }

                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // On any failure: reset the instruction buffers, roll back, and
                                // null the transaction so that _FinalizeTransaction in the finally
                                // skips allocation and commit. Rollback errors are ignored, so the
                                // original exception is the one rethrown.
                                OperationDiffererDone = false;
                                try
                                {
                                    _AnnulBuffer();
                                    Transaction.Rollback();
                                    Transaction.Dispose();
                                }
                                catch { }
                                Transaction = null;
                                OperationTraitment.Logs.Warning(ex);
                                throw (ex);
                            }
                            finally
                            {
                                // Runs on success and on failure; with a null transaction it skips
                                // the OA allocation and commit block.
                                _FinalizeTransaction(OperationTraitment, CtxOp, SqlConnection, Transaction, NotReload);
                            }
                            if (OperationDiffererDone)
                            {
                                // True when Delayed jobs or _DicOperation jobs were stored in this
                                // attempt; the failure path resets it to false.
                                Environment.Daemon.OnNewDelayedOperations();
                            }
                            return CtxOp.Results;
                        }
                        catch (Exception EX)
                        {
                            // A retry happens only before commit, and only when an Npgsql
                            // exception found anywhere in the exception chain has error code
                            // 40P01.
                            if (!CtxOp._CommitDone)
                            {
                                NpgsqlException EXNpgsql = UEG_Exception.ContainsExceptionType(EX, typeof(NpgsqlException)) as NpgsqlException;
                                if (EXNpgsql != null && DataZalvaren.CodeErreur(EXNpgsql) == "40P01")
                                {
                                    EncoreTent = true;
                                    // Rebuilds the extra operation's job from the snapshot so the
                                    // next attempt starts from its original state.
                                    if (AndJobXml != null) AndOperation._Job = SerializableXml<RepJob>.LoadFromXML(AndJobXml);
                                }
                            }
                            if (EncoreTent)
                            {
                                OperationTraitment.Logs.DoStep("attente pour réessai...");
                                // 50 ms pause before the next attempt, which uses a new
                                // transaction.
                                System.Threading.Thread.Sleep(50);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
                finally
                {
                    // The transaction's data is dropped after commit or final failure, but not
                    // between retries, since this finally wraps the whole loop.
                    if (Ft != null)
                    {
                        Ft.DeleteFile();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Insert picks INSERT over UPDATE. Table and Max feed maxtable; Type and Max feed
        /// maxcodebarre.
        /// </summary>
        public class InfoTableMax
        {
            #region "Gestion des maximums de colonnes"
            public string Table = "";
            public string Max = "";
            public bool Insert = false;
            public int Type = 0;
            #endregion
        }

        static internal void _AnnulBuffer()
        {
            // Called just before each Rollback in this file, so the instructions' restore hook
            // runs even if the rollback itself then fails.
            Instructions.AppeleMoiApresRestauration();
        }

        static private NoReturns _FinalizeTransaction(ProgressTraitment FinalizeTraitment, EspaceOperation OpContext, IDbConnection SqlConnection, IDbTransaction SqlTransaction, bool NotReload)
        {
            // With a transaction, the steps run in this order. First, allocate OA (and OPID when
            // zero) for each generated operation and store them in operations by pk_id. Then
            // recheck the sync block and commit. Then confirm the OAs, update the local
            // replication map and signal the daemon once per distinct priority and way. Stats,
            // ListMagic and triggers follow. After-commit calls and delayed instructions run
            // whether or not a transaction was passed.
            ReplicationDaemon jobmanager = OpContext.Environment.Daemon;

            if (SqlTransaction != null)
            {
                try
                {
                    using (LogProcess LP = FinalizeTraitment.Logs.Do("Enregistrement {0} opération(s)", OpContext.GeneratedOps.Count))
                    {
                        try
                        {
                            FinalizeTraitment.Logs.DoStep("génération OA/OPID");
                            foreach (var GO in OpContext.GeneratedOps)
                            {
                                SQLDirectReader DR = null;
                                // A zero OPID means the row still needs one. Every operation gets
                                // a new OA under its own priority.
                                if (GO.OPID == 0)
                                {
                                    GO.OPID = jobmanager.GetNewOPID(FinalizeTraitment, SqlConnection);
                                    GO.OA = jobmanager.GetNewOA(FinalizeTraitment, SqlConnection, GO.Priority);
                                    DR = new SQLDirectReader(SqlConnection, String.Format("UPDATE operations SET op_id = {1}, oa = {2} WHERE pk_id = {0}", GO.PKID, GO.OPID, GO.OA));
                                }
                                else
                                {
                                    GO.OA = jobmanager.GetNewOA(FinalizeTraitment, SqlConnection, GO.Priority);
                                    DR = new SQLDirectReader(SqlConnection, String.Format("UPDATE operations SET oa = {1} WHERE pk_id = {0}", GO.PKID, GO.OA));
                                }
                                DR.Execute(FinalizeTraitment);
                            }

                            // Checked again just before commit, so a block set while the batch was
                            // running still rejects it.
                            if (_GeneralBlockOpSync && Blocked(OpContext.Environment.Daemon.Environment.NUR))
                            {
                                throw new Exception(LoadPack.Translate("Les nouvelles opérations de réplication sont rejetées jusqu'à la fin de la synchronisation !"));
                            }

                            FinalizeTraitment.Logs.DoStep("COMMIT");
                            #region "Validation"
                            SqlTransaction.Commit();
                            #endregion
                            // _CommitDone stops the caller from retrying once data is committed.
                            // Nulling the transaction keeps the catch below from rolling back a
                            // committed transaction.
                            OpContext._CommitDone = true;
                            SqlTransaction = null;


                            // Groups the signals. Example: three operations sharing one priority,
                            // two with one way and one with another, produce two
                            // SignalNewOperations calls.
                            Dictionary<RepPriorities, HashSet<RepJob.OperationWay>> Dic = new Dictionary<RepPriorities, HashSet<RepJob.OperationWay>>();

                            foreach (var op in OpContext.GeneratedOps)
                            {
                                jobmanager.ConfimOA(op.Priority, op.OA);
                                // Records, per priority and origin NUR, the ID of the committed
                                // OPID. Later operations in the list overwrite earlier ones for
                                // the same key.
                                jobmanager.LocalReplicationMap[op.Priority, op.OPID.NUR()] = op.OPID.ID();

                                if (!Dic.ContainsKey(op.Priority))
                                {
                                    Dic.Add(op.Priority, new HashSet<RepJob.OperationWay>());
                                }
                                if (!Dic[op.Priority].Contains(op.OpWay))
	                            {
                                    Dic[op.Priority].Add(op.OpWay);
	                            }                            
                            }
                            foreach (var kvp in Dic)
                            {
                                foreach (var Item in kvp.Value)
                                {
                                    jobmanager.SignalNewOperations(kvp.Key, Item, OpContext.Environment.IdSlot);
                                }
                            }

                            OpContext.GeneratedOps.Clear();
                        }
                        catch
                        {
                            #region "Retour arrière"
                            if (SqlTransaction != null)
                            {
                                try
                                {
                                    FinalizeTraitment.Logs.DoStep("ROLLBACK");
                                    _AnnulBuffer();
                                    SqlTransaction.Rollback();
                                }
                                catch
                                {
                                    // If the rollback fails, the pool's connections are closed.
                                    jobmanager.SqlPool.CloseConnections(FinalizeTraitment);
                                }
                            }

                            // Every operation that already received an OA is passed to ConfimOA,
                            // as on the success path.
                            foreach (var op in OpContext.GeneratedOps)
                            {
                                if (op.OA != 0)
                                {
                                    jobmanager.ConfimOA(op.Priority, op.OA);
                                }
                            }

                            throw;
                            #endregion
                        }
                    }

                
                    #region "Fin"
                    FinalizeTraitment.Logs.DoStep("Fin");
                    jobmanager._PublishStats(OpContext._Stats);

                    // ListMagic is cleared, then refilled from the context's list unless the
                    // transaction name marked NotReload.
                    OpContext.Results.ListMagic.Clear();

                    #region Remplissage de la liste des retours
                    if (!NotReload)
                    {
                        OpContext.Results.ListMagic.AddRange(OpContext._ListMagic);
                    }
                    #endregion

                    #region "Exécution des déclencheurs"
                    // Triggers run after commit, in a new ContexteReplicateur on the same
                    // connection. Each operation registered by _Execute is handled, then the
                    // trigger context is finalized once.
                    if (OpContext._TriggersCtx != null)
                    {
                        using (LogProcess LP = FinalizeTraitment.Logs.Do("Exécution des déclencheurs opérations"))
                        {
                            using (ContexteReplicateur Ctx = new ContexteReplicateur(FinalizeTraitment, OpContext.Environment, SqlConnection))
                            {
                                foreach (Operation Op in OpContext._TriggersCtx.Operations)
                                {
                                    jobmanager._ExecuteTriggersOn(Ctx, OpContext._TriggersCtx, Op);
                                }

                                jobmanager._FinalizeTriggersOn(Ctx, OpContext._TriggersCtx);
                            }
                        }
                    }

                    #endregion
                    #endregion
                }
                finally
                {
                    #region "Signalement de nouvelles opérations différées si nécessaire"
                    // Signalled even when the commit block throws, as long as _DicOperation jobs
                    // were stored.
                    if (OpContext.HaveOperationDelayed)
                    {
                        jobmanager.OnNewDelayedOperations();
                    }
                    #endregion
                }
            }
            // These run after the transaction block, including when the caller rolled back and
            // passed a null transaction.
            if (OpContext.HaveCallsAfterCommit)
            {
                foreach (var KVP in OpContext.CallsAfterCommit)
                {
                    KVP.Call();
                }
            }
            #region "Inscription d'instructions pour plus tard s'il y en a"
            // Jobs queued for after commit are stored as delayed operations on the connection; the
            // daemon is then notified once.
            if(OpContext.HaveInstrsAfterCommit)
            { 
                foreach (var job in OpContext.JobsAfterCommit)
                {
                    job.StoreForLater(
                        FinalizeTraitment, 
                        OpContext.Environment, 
                        SqlConnection);
                }
                jobmanager.OnNewDelayedOperations();                
            }
            #endregion
            return OpContext.Results;
        }
        #endregion


        /// <summary>
        /// Binds the operation to the batch context, then takes one of three paths. It writes the
        /// instructions and inserts the job when it is new, rewrites them for an existing job
        /// reported with an update flag, or skips an existing job. Any exception rolls back the
        /// shared transaction, so one failing job undoes the whole batch.
        /// </summary>
        private void _Execute(ProgressTraitment OperationTraitment, EspaceOperation OpContext, IDbConnection SqlConnection, IDbTransaction SqlTransaction)
        {
            _EspaceOperation = OpContext;
            _Environment = OpContext.Environment;
            _SqlConnection = SqlConnection;

            using (OperationTraitment.Logs.Do("Traitement opération «{0}»", _Job.ToString()))
            {
                try
                {
                    if (_GeneralBlockOpSync && Blocked(OpContext.Environment.Daemon.Environment.NUR))
                    {
                        throw new Exception(LoadPack.Translate("Les nouvelles opérations de réplication sont rejetées jusqu'à la fin de la synchronisation !"));
                    }

                    #region "Initialisation"
                    OperationTraitment.Logs.DoStep("initialisation");
                    _Environment.Daemon._StatsOperations(this);
                    DejaTraitee = false;
                    _OperationProgressTraitment = OperationTraitment;

                    #region "Dé-positionnement des flags ModifierOAetID et NeSauvegardePasCommeDerniere"
                    // Cleared before the existence check, so only the flags that Exists reports
                    // decide the path below.
                    _Job.F &= ~OperationFlag.ModifierOAetID;
                    _Job.F &= ~OperationFlag.NeSauvegardePasCommeDerniere;
                    #endregion
                    #region "Vérification de l'existence de l'opération"
                    OperationTraitment.Logs.DoStep("vérification existence opération");
                    // Receives the flags that Exists reports for an existing job.
                    OperationFlag tmpFlag = 0;
                    if (!_Job.Exists(_OperationProgressTraitment, _Environment.Daemon, _SqlConnection, out tmpFlag))
                    #endregion
                    {
                        #region "Traitement des instructions"
                        for (int I = 0; I < Instructions.Count; I++)
                        {
                            Instruction Item = Instructions[I];
                            OperationTraitment.Logs.DoStep("écriture {0}", Item.Table);
                            Item._WriteSql(this, Version, OpContext.Results);
                        }
                        #endregion

                        #region "Ecriture de l'opération"
                        OperationTraitment.Logs.DoStep("écriture opération");
                        // Reset so the real OA is allocated in _FinalizeTransaction, after all
                        // writes.
                        _Job.OA = 0;

                        OperationTraitment.Logs.DoStep("validation opération");
                        #region "Enregistrement des information de déclenchement"
                        if (!DisableTriggers)
                        {
                            // Registered before the job row is written; the triggers themselves
                            // run in _FinalizeTransaction after commit.
                            _EspaceOperation._TriggersCtx.Register(this, OpContext.Results);
                        }
                        #endregion

                        // Inserts the job row and queues it, with its priority, Id and way, for OA
                        // allocation at finalize time.
                        ulong tmpOPID = _Job._InsertBase(_OperationProgressTraitment, _Environment, _SqlConnection, _EspaceOperation._OpWay, _EspaceOperation._Stats, true);
                        _EspaceOperation.GeneratedOps.Add(new GenedOps(Priority, tmpOPID, _Job.Id, _EspaceOperation._OpWay));
                        #endregion
                    }
                    #region "Opération existante"
                    else if ((tmpFlag == OperationFlag.ModifierOAetID) || (tmpFlag == OperationFlag.NeSauvegardePasCommeDerniere))
                    {
                        // Reached only when the reported flag equals exactly one of the two flags.
                        // A value with both bits, or any other bit, set falls to the
                        // already-processed branch.
                        OperationTraitment.Logs.DoStep("traitement des instructions");
                        for (int I = 0; I < Instructions.Count; I++)
                        {
                            Instructions[I]._WriteSql(this, Version, OpContext.Results);
                        }


                        OperationTraitment.Logs.DoStep("Validation opération");
                        #region "Enregistrement des information de déclenchement"
                        if (!DisableTriggers)
                        {
                            _EspaceOperation._TriggersCtx.Register(this, OpContext.Results);
                        }
                        #endregion

                        OperationTraitment.Logs.DoStep("mise à jour de l'opération");
                        // Updates the stored job instead of inserting one, so no entry is added to
                        // GeneratedOps for it.
                        _Job._UpdateBase(_OperationProgressTraitment, _Environment, _SqlConnection, _EspaceOperation._OpWay, true);
                    }
                    #endregion
                    else
                    {
                        // Nothing is written; DejaTraitee tells the caller that the operation
                        // already existed.
                        DejaTraitee = true;
                        OperationTraitment.Logs.Info("Opération «{0}» existante : pas de mise à jour de la base!", _Job.ToString());
                    }
                    #endregion
                }
                catch (Exception EX)
                {
                    #region "Retour arrière"
                    try
                    {
                        _AnnulBuffer();
                        // Rolls back the whole batch transaction, not just this job's writes.
                        SqlTransaction.Rollback();
                    }
                    catch
                    {
                        try
                        {
                            // When the rollback fails, both this connection and the pool's
                            // connections are closed.
                            _SqlConnection.Close();
                        }
                        catch { }
                        OpContext.Environment.Daemon.SqlPool.CloseConnections(OperationTraitment);
                    }
                    #endregion

                    // Tags the exception with this job's text under "no_op" before rethrowing it.
                    EX.Data.Add("no_op", this.ToString());
                    throw EX;
                }
            }
        }

    }
    #endregion

    #region TLiens
    /// <summary>
    /// Cette classe matérialise l'ensemble des tables susceptibles d'être touchées lors
    /// d'une modification à partir de l'une des tables (pour une table donnée, l'ensemble
    /// des tables ayant au moins un champ en commun
    /// </summary>
    public class TLiens : CollectionClass<uint>       // Liste des tables à éviter lors de la mise à jour des tables liées
    {
        /// <summary>
        /// Adds no members to CollectionClass&lt;uint&gt;; the constructor only calls the base one.
        /// </summary>
        public TLiens()
            : base()
        {

        }
    }
    #endregion
}
