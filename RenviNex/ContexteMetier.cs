/*
 * Abstract base for a business context that bundles a SQL connection pool, a progress and log
 * tracker, user parameters, rights and licence data, and offers helpers built on them. Each query
 * helper creates a SQLDirectReader on the pool, runs it against ProgressTraitment, and collects
 * rows through callbacks into a list, map or scalar. Batched replication sends run inside a
 * transaction whose Transaction, Commit and RollBack come from subclasses. The store set for a
 * replicator number is loaded once per licence and replicator, then cached in a static dictionary
 * that every instance shares until ClearBuffer empties it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using logger;
using Filters;
using RepGestionSQL;
using RepClient;
using RepClient.Api;
using IOLicence;

namespace RenviNex
{
    public abstract class ContexteMetier : IContexteMetier, IDisposable
    {
        private ISqlConnectionsPool _Pool = null;
        /// <summary>
        /// The setter accepts one non-null pool. Replacing a non-null pool with another non-null
        /// pool throws NotSupportedException. Assigning null is always accepted, and a new pool can
        /// then be set again.
        /// </summary>
        public virtual ISqlConnectionsPool Pool{ get{ return _Pool; } protected set{ if(_Pool != null && value != null){ throw new NotSupportedException("Impossible de modifier un pool de connexion déjà attribué !"); } _Pool = value; } } 
        /// <summary>
        /// Returns the same Pool object, seen through the primary-pool interface.
        /// </summary>
        public virtual ISqlConnectionsPoolPrimaire PoolPrimaire{ get{ return Pool; } } 

        /// <summary>
        /// When Pool is a SqlDirectConnection, this unwraps it and returns its BasePooler.
        /// Otherwise it returns Pool itself.
        /// </summary>
        public ISqlConnectionsPool BasePooler
        {
            get
            {
                SqlDirectConnection DirectConnection = Pool as SqlDirectConnection;
                if (DirectConnection != null)
                    return DirectConnection.BasePooler;
                return Pool;
            }
        }

        public readonly ProgressTraitment ProgressTraitment;
        private IParamsValues _UserParams;
        protected WebAPI _WebAPI;
        private Rights _Rights;
        public virtual WebAPI WebAPI{ get{ return _WebAPI; } } 

        public abstract UCacheStore CacheStore{ get; } 
        public abstract ParamsSet ParamsSet{ get; } 
        public abstract ApiClientsManager APIs{ get; } 

        public readonly string RepNoMagasin;
        public readonly string NoReplicateur;
        /// <summary>
        /// Stays null when NoReplicateur is empty. Otherwise it holds the very HashSet stored in
        /// the static cache, so any change to it is seen by every context built for the same
        /// licence and replicator.
        /// </summary>
        public readonly System.Collections.Generic.HashSet<long> MagasinsSegmentation;
        public readonly bool TestingMode;
        public readonly bool IsTLR;
        public readonly bool IsAdmin;
        public readonly IOLicence.IOLicence IOLicence;
        public readonly int RepCaisse;
        public readonly int NUR;
        public readonly bool IsolatedMode;
        public readonly bool ModeEcoleCaisse;
        public readonly string macHash = "";

        public ContexteMetier(ProgressTraitment ProgressTraitment,
                              ISqlConnectionsPool Pool,
                              IParamsValues UserParams,
                              Rights Rights,
                              bool TestingMode,
                              string RepNoMagasin,
							  int RepCaisse,
                              IOLicence.IOLicence IOLicence,
                              string NoReplicateur,
                              bool IsTLR,
                              bool IsAdmin,
                              int NUR,
                              bool IsolatedMode,
                              string macHash,
                              bool ModeEcoleCaisse)
        {
            // The pool goes through the protected setter, so the set-once rule applies to it too.
            this.Pool =  Pool;
            this.TestingMode = TestingMode;
            this.IsolatedMode = IsolatedMode;
            this.ModeEcoleCaisse = ModeEcoleCaisse;
            this.ProgressTraitment = ProgressTraitment;
            _UserParams = UserParams;
            _Rights = Rights;
            this.RepNoMagasin = RepNoMagasin;
			this.RepCaisse = RepCaisse;
            this.IOLicence = IOLicence;
            this.NoReplicateur = NoReplicateur;
            this.IsTLR = IsTLR;
            this.IsAdmin = IsAdmin;
            this.NUR = NUR;
            // Only an exact empty string skips the lookup. A null NoReplicateur also reaches
            // GetMagasinGroupe, where a null dictionary key makes Dictionary throw
            // ArgumentNullException.
            if (this.NoReplicateur != "")
            {
                // This reads this.IOLicence, so the licence must be assigned above this point.
                // Moved lower, the field would still be null here.
                MagasinsSegmentation = GetMagasinGroupe(ProgressTraitment, Pool, this.IOLicence, this.NoReplicateur);
            }

            this.macHash = macHash;
        }

        /// <summary>
        /// Replaces rights and user parameters after construction. The UserParams and Rights
        /// properties read these fields, so later calls see the new values, but a filter created
        /// earlier keeps the parameters it was given.
        /// </summary>
        internal virtual void InjectPR(Rights rights, IParamsValues userParams)
        {
            _Rights = rights;
            _UserParams = userParams;
        }

        public IParamsValues UserParams{ get { return _UserParams; } } 
        public IOLicence.Rights Rights{ get { return _Rights; } } 
        public ULog Logs{ get { return ProgressTraitment.Logs; } } 

		/// <summary>
		/// Wraps the single instruction in a collection and hands it to the abstract collection
		/// overload.
		/// </summary>
		public RenviNex.Replication.NoReturns SendToReplicateur(RenviNex.Replication.Instruction Instruction, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normale, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false)
		{
			Replication.Instructions InstructionCollection = new Replication.Instructions();
			InstructionCollection.Add(Instruction);
			return SendToReplicateur(InstructionCollection, RepPriorities, JobTypes, No_Magasins, Differee);
		}

		/// <summary>
		/// Sends in batches of Max inside one transaction. For example, with Max 100 and 250
		/// instructions it sends 100, 100 and then 50, commits once, and returns all the NoReturns
		/// merged. When Count is at most Max, it sends directly with no transaction opened. For a
		/// non-empty collection, a Max of 0 or less sends one instruction per batch.
		/// </summary>
		public RenviNex.Replication.NoReturns SendToReplicateur(int Max, RenviNex.Replication.Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normale, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false)
		{
			if (Instructions.Count <= Max)
			{
				return SendToReplicateur(Instructions, RepPriorities, JobTypes, No_Magasins, Differee);
			}

			try
			{
				RenviNex.Replication.NoReturns Returns = new Replication.NoReturns();
				// The returned ContexteTransaction is not kept. The call is made so that every
				// batch below belongs to the same transaction.
				Transaction();


				RenviNex.Replication.Instructions InstructionsToRep = new Replication.Instructions();
				foreach (Replication.Instruction Instruction in Instructions)
				{
					InstructionsToRep.Add(Instruction);

					if (InstructionsToRep.Count >= Max)
					{
                        Returns.Add(SendToReplicateur(InstructionsToRep, RepPriorities, JobTypes, No_Magasins, Differee));

                        InstructionsToRep = new Replication.Instructions();
					}
				}

				// Sends the remainder that did not fill a whole batch.
				if (InstructionsToRep.Count > 0)
                {
                    Returns.Add(SendToReplicateur(InstructionsToRep, RepPriorities, JobTypes, No_Magasins, Differee));

                    InstructionsToRep = new Replication.Instructions();
				}

				// The NoReturns from the commit is merged with those from the batches.
				Returns.Add(Commit());
				return Returns;
			}
			catch (Exception ex)
			{
				// Any failure in a batch or in the commit rolls back the whole transaction before
				// the exception is thrown again.
				RollBack();
				throw ex;
			}
		}

		public abstract ContexteMetier GetNewConnexion();
        /// <summary>
        /// Exposes _Compteur, which only subclasses can write. Nothing in this class changes it.
        /// </summary>
        public int Compteur{ get { return _Compteur; } } 

        protected int _Compteur; 
        public abstract RenviNex.Replication.NoReturns SendToReplicateur(RenviNex.Replication.RepJob Job);
        public abstract RenviNex.Replication.NoReturns SendToReplicateur(RenviNex.Replication.Instructions Instructions, RepCommon.Constantes.RepPriorities RepPriorities = RepCommon.Constantes.RepPriorities.Normale, RepCommon.Constantes.JobTypes JobTypes = RepCommon.Constantes.JobTypes.Standard, string[] No_Magasins = null, bool Differee = false);
        public abstract void EnqueueWork(RepCommon.RepQueuedWork Work, DateTime executionDate = default(DateTime));
        public abstract string SendFilesToReplicateur(System.IO.Stream data, string filename_to = null);
        public abstract ContexteTransaction Transaction(bool Reload = true);
		public abstract RenviNex.Replication.NoReturns Commit();
		public abstract void RollBack();
		public abstract bool IsTransaction { get; }
		public abstract string TmpExePath{ get; }

        public void AddLogWarning(string Msg)
        {
            // The message is passed as an argument to a "{0}" format, so braces inside Msg are not
            // read as placeholders.
            ProgressTraitment.Logs.Log(LogLevel.Warn, "{0}", Msg);
        }

        public ProgressTraitment.LogSwitch UseLog(string logName = null, bool sendLog = false, bool changeCtx = false, bool changeProcess = false, bool permanent = false, string logTxt = null, params object[] args)
        {
            // sendLog is wrapped in a nullable bool to match the ProgressTraitment.UseLog
            // signature.
            return ProgressTraitment.UseLog(logName, new bool?(sendLog), changeCtx, changeProcess, permanent, logTxt, args);
        }

        public ProgressTraitment.LogSwitch UseLog(ULog log, bool permanent = false)
        {
            return ProgressTraitment.UseLog(log, permanent);
        }

        public UserFilterComponent CreateFilter()
        {
            // The XML filter is given to the constructor.
            UserFilterComponent filter = new UserFilterComponent(Pool, UserParams, UserParams.XmlFilter);
            return filter;
        }

        public UserFilterComponent CreateFilterProfil()
        {
            // Here the constructor receives an empty filter, and the XML filter is assigned
            // afterwards through the XMLFilter property.
            UserFilterComponent filter = new UserFilterComponent(Pool, UserParams, "");
            
            filter.XMLFilter = UserParams.XmlFilter;
            return filter;
        }

        /// <summary>
        /// True only when a store set was loaded and it is non-empty. An empty NoReplicateur leaves
        /// the set null, and a replicator with no stores leaves it empty, so both give false.
        /// </summary>
        public bool IsSegmentation
        {
            get { return (MagasinsSegmentation != null && MagasinsSegmentation.Count != 0); }
        }

        public virtual string GetTempFilename()
        {
            return Path.GetTempFileName();
        }
        public virtual string SendFilesToReplicateur(string filename, string filename_to = null)
        {
            // The file is opened read-only with FileShare.Read, so other readers can still open
            // it. The stream is disposed once the abstract stream overload returns.
            using (Stream stream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                return SendFilesToReplicateur(stream, filename_to);

        }
		#region Gestion de la segmentation
		/// <summary>
		/// Two-level cache: licence ID, then replicator number, then the store IDs. It is static,
		/// so every context in the process shares it.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<long>>> _DicMagasinGroupe = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<long>>>();
		/// <summary>
		/// The whole load, including the database read, runs under the lock, so concurrent callers
		/// wait for it. The empty set is cached before loading. If the read throws, or a store
		/// value fails Convert.ToInt64, the empty or partly filled set stays cached and is returned
		/// unchanged until ClearBuffer.
		/// </summary>
		public static System.Collections.Generic.HashSet<long> GetMagasinGroupe(ProgressTraitment ProgressTraitment, ISqlConnectionsPool Pool, IOLicence.IOLicence IOLicence, string No_replicateur)
		{
			lock (_DicMagasinGroupe)
			{
				if (!_DicMagasinGroupe.ContainsKey(IOLicence.LicenceID))
				{
					_DicMagasinGroupe.Add(IOLicence.LicenceID, new System.Collections.Generic.Dictionary<string, System.Collections.Generic.HashSet<long>>());
				}
				if (_DicMagasinGroupe[IOLicence.LicenceID].ContainsKey(No_replicateur))
				{
					return _DicMagasinGroupe[IOLicence.LicenceID][No_replicateur];
				}
				else
				{
					_DicMagasinGroupe[IOLicence.LicenceID].Add(No_replicateur, new System.Collections.Generic.HashSet<long>());
					var config = new Replication.Utilities.ReplicationFiltersConfig();
					SQLDirectReader Reader = new SQLDirectReader(Pool);
					// The raw handler gives the config both the reader and its open connection, so
					// the config can run its own queries for this replicator.
					Reader.RawTraitement += (SQLDirectReader sender) =>
					{
						config.Load(sender, sender.SQLConnection, No_replicateur);
					};
					Reader.Execute(ProgressTraitment);

					// When the config has no store list, the cached set stays empty, and
					// IsSegmentation reports false for contexts that use it.
					if (config.Magasins != null)
					{
						foreach (string Magasin in config.Magasins)
						{
							_DicMagasinGroupe[IOLicence.LicenceID][No_replicateur].Add(Convert.ToInt64(Magasin));
						}
					}

					return _DicMagasinGroupe[IOLicence.LicenceID][No_replicateur];
				}
			}
		}
		/// <summary>
		/// Empties the cache for every licence. Sets already handed to existing contexts stay
		/// referenced by them, and only later lookups reload from the database.
		/// </summary>
		public static void ClearBuffer()
		{
			lock (_DicMagasinGroupe)
			{
				_DicMagasinGroupe.Clear();
			}
		}
		#endregion

		/// <summary>
		/// Without a handler, the query still executes, but nothing reads its results.
		/// </summary>
		public void SQLReader(string Query, SQLDirectReader.DataTraitmentEventHandler DataTraitmentEventHandler = null)
        {
            SQLDirectReader Reader = new SQLDirectReader(Pool, Query);
            if (DataTraitmentEventHandler != null)
            {
                Reader.DatasTraitment += DataTraitmentEventHandler;
            }
            Reader.Execute(ProgressTraitment);
        }

        public void SQLReader(string Query, System.Action<SQLReaderResult> DataTraitmentSQLReaderResult)
        {
            SQLDirectReader DirectReader = new SQLDirectReader(Pool, Query);
            // Calls the action once per row and runs CancelCheck before each row, so a
            // cancellation request is honoured between rows.
            DirectReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    DataTraitmentSQLReaderResult(SqlDataResult);
                }
            };
            DirectReader.Execute(ProgressTraitment);
        }

        public void SQLReader(string Query, 
            int geqo_threshold, int join_collapse_limit, int from_collapse_limit, 
            Action<SQLReaderResult> DataTraitmentSQLReaderResult)
        {
            // Goes through the raw overload so that the optimisation settings, the query and the
            // restore all use one connection.
            SQLReader(
                raw =>
                {
                    Pool.SetOptimisation(raw.SQLConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);

                    var DirectReader = new SQLDirectReader(raw.SQLConnection, Query);
                    DirectReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            Reader.CancelCheck();
                            DataTraitmentSQLReaderResult(SqlDataResult);
                        }
                    };

                    DirectReader.Execute(ProgressTraitment);

                    // Runs only when Execute returns normally. If the query throws, this restore
                    // call is not reached.
                    Pool.RestaureOptimisation(raw.SQLConnection);
                }
            );
        }

        public void SQLReader(string Query, int geqo_threshold, int join_collapse_limit, int from_collapse_limit, SQLDirectReader.DataTraitmentEventHandler DataTraitmentSQLReaderResult)
        {
            // Same flow as the overload above, but the caller's handler receives the reader and
            // the whole result and reads the rows itself.
            SQLReader(
                raw =>
                {
                    Pool.SetOptimisation(raw.SQLConnection, geqo_threshold, join_collapse_limit, from_collapse_limit);

                    var Reader = new SQLDirectReader(raw.SQLConnection, Query);
                    Reader.DatasTraitment += DataTraitmentSQLReaderResult;
                    Reader.Execute(ProgressTraitment);

                    Pool.RestaureOptimisation(raw.SQLConnection);
                }
            );
        }

        /// <summary>
        /// Gives the handler the reader with a connection from the pool, so it can run several
        /// commands on that connection.
        /// </summary>
        public void SQLReader(SQLDirectReader.RawTraitementEventHandler RawTraitementEventHandler)
        { 
            SQLDirectReader Reader = new SQLDirectReader(Pool);
            Reader.RawTraitement += RawTraitementEventHandler;
            Reader.Execute(ProgressTraitment);
        }

        public object SQLReader(string Query)
        {
            object ScalarResult = null;
            SQLDirectReader DirectReader = new SQLDirectReader(Pool, TypeQuery.Scalaire, Query);
            DirectReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                ScalarResult = SqlDataResult.ScalarResult;
            };
            DirectReader.Execute(ProgressTraitment);

            // DBNull is turned into null, so callers check only for null. A query that returns no
            // value also gives null.
            if (ScalarResult == DBNull.Value)
                ScalarResult = null;
            return ScalarResult;
        }

        public System.Collections.Generic.List<long> SqlQueryListInt64(string query)
        {
            System.Collections.Generic.List<long> values = new System.Collections.Generic.List<long>();
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    // Reads only the first column, through GetInt64, with no conversion step.
                    values.Add(results.DataReader.GetInt64(0));
                }
            });
            Reader.Execute(ProgressTraitment);

            return values;
        }

        /// <summary>
        /// A value of exactly type T is returned as-is. DBNull and null give default(T). Any other
        /// value goes through the TypeConverter for the value, and when it cannot convert to T the
        /// result is again default(T). For a non-nullable value type, default is 0 or false, not
        /// null.
        /// </summary>
        private T AutoConvertValue<T>(object value)
        {
            if(value != null)
            {
                if(value.GetType() == typeof(T))
                {
                    return (T)value;
                }

                if (value is DBNull)
                {
                    return default(T);
                }

                System.ComponentModel.TypeConverter convertor = TypeDescriptor.GetConverter(value);
                if(convertor != null && convertor.CanConvertTo(typeof(T)))
                {
                    return (T) convertor.ConvertTo(value, typeof(T));
                }
            }

            return default(T);
        }
        
        /// <summary>
        /// The null check removes rows only when T is a reference type or a nullable type. For
        /// SqlQueryList&lt;int&gt;, a NULL cell becomes 0, and that 0 is added.
        /// </summary>
        public System.Collections.Generic.List<T> SqlQueryList<T>(string query, int valuePosition = 0)
        {
            System.Collections.Generic.List<T> values = new System.Collections.Generic.List<T>();
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    T value = AutoConvertValue<T>(results.DataReader.GetValue(valuePosition));

                    if (value != null)
                    {
                        values.Add(value);
                    }
                }
            });
            Reader.Execute(ProgressTraitment);

            return values;
        }

        /// <summary>
        /// Keeps the value from the last row read. With no rows, it returns default(T).
        /// </summary>
        public T SqlQueryScalar<T>(string query, int valuePosition = 0)
        {
            T value = default(T);
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    value = AutoConvertValue<T>(results.DataReader.GetValue(valuePosition));
                }
            });
            Reader.Execute(ProgressTraitment);

            return value;
        }

        /// <summary>
        /// Rows whose converted key or value is null are skipped. A repeated key keeps the value
        /// from its last row, so rows (1,a) and (1,b) give {1: b}.
        /// </summary>
        public System.Collections.Generic.Dictionary<K, V> SqlQueryMap<K, V>(string query, int keyPosition = 0, int valuePosition = 1)
        {
            System.Collections.Generic.Dictionary<K, V> values = new System.Collections.Generic.Dictionary<K, V>();
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    K key = AutoConvertValue<K>(results.DataReader.GetValue(keyPosition));
                    V value = AutoConvertValue<V>(results.DataReader.GetValue(valuePosition));

                    if(key != null && value != null)
                    {
                        if(!values.ContainsKey(key))
                        {
                            values.Add(key, value);
                        }
                        else
                        {
                            values[key] = value;
                        }
                    }
                }
            });
            Reader.Execute(ProgressTraitment);

            return values;
        }

        /// <summary>
        /// Groups values under their key in read order, so rows (1,a), (2,c) and (1,b) give {1: [a,
        /// b], 2: [c]}.
        /// </summary>
        public System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>> SqlQueryMapList<K, V>(string query, int keyPosition = 0, int valuePosition = 1)
        {
            System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>> values = new System.Collections.Generic.Dictionary<K, System.Collections.Generic.List<V>>();
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    K key = AutoConvertValue<K>(results.DataReader.GetValue(keyPosition));
                    V value = AutoConvertValue<V>(results.DataReader.GetValue(valuePosition));

                    if(key != null && value != null)
                    {
                        if(!values.ContainsKey(key))
                        {
                            values.Add(key, new System.Collections.Generic.List<V>());
                        }
                        values[key].Add(value);
                    }
                }
            });
            Reader.Execute(ProgressTraitment);

            return values;
        }

        public System.Collections.Generic.List<string> SqlQueryListString(string query)
        {
            System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
            SQLDirectReader Reader = new SQLDirectReader(Pool, query);
            Reader.OnData((rr, results) => {
                while (results.DataReader.Read())
                {
                    // Reads the first column through GetString, with no null or type conversion.
                    values.Add(results.DataReader.GetString(0));
                }
            });
            Reader.Execute(ProgressTraitment);

            return values;
        }

        /// <summary>
        /// Carries a transaction's name, counter and attached data, plus the events raised on
        /// reload and on closing.
        /// </summary>
        public class ContexteTransaction
            {

                public string TransactionName;
                public int Cpt;
                public List<object> DonneesTransaction = new List<object>();

            public event EventHandler<ContextEventCommitArgs> EvReload;

            public event EventHandler<ContextEventCommitArgs> EvReloadTClasseTable;

            public event EventHandler<ContextEventCommitArgs> EvCloture;

            /// <summary>
            /// EvReloadTClasseTable handlers are raised before EvReload handlers. Either event is
            /// skipped when it has no subscriber.
            /// </summary>
            public void OnEvReload(ContextEventCommitArgs ContextEventCommit)
            {
                if (EvReloadTClasseTable != null)
                    EvReloadTClasseTable(this, ContextEventCommit);

                if (EvReload != null)
                    EvReload(this, ContextEventCommit);
            }

            public void OnEvCloture(ContextEventCommitArgs ContextEventCommit)
            {
                if (EvCloture != null)
                    EvCloture(this, ContextEventCommit);
            }
        }

        /// <summary>
        /// Passes the replication returns of a commit to the event handlers.
        /// </summary>
        public class ContextEventCommitArgs : EventArgs
        {
            public readonly RenviNex.Replication.NoReturns NoReturns;

            public ContextEventCommitArgs(RenviNex.Replication.NoReturns NoReturns)
            {
                this.NoReturns = NoReturns;
            }
        }

        public string TruncField(string txt, string table, string field, char glyph = '…')
        {
            return Pool.BaseSchema.TruncField(txt, table, field, glyph);
        }

		/// <summary>
		/// Does nothing here. Subclasses that hold resources override it.
		/// </summary>
		public virtual void Dispose()
		{
			
		}

		/// <summary>
		/// Adds cpt, 1 by default, to the processed count. When ProgressTraitment is null it does
		/// nothing, unlike Logs and AddLogWarning, which dereference it.
		/// </summary>
		public void IncProgress(int cpt = 1)
		{
            if (ProgressTraitment != null)
            {
                ProgressTraitment.Stats.CurrentNbMade += cpt;
            }
		}

        /// <summary>
        /// Cuts the text to the field size found in the pool's schema, with no marker character
        /// added. With size 10, "ABCDEFGHIJKL" becomes "ABCDEFGHIJ" and "ABC" stays "ABC". A
        /// missing description or a size of 0 returns the text unchanged.
        /// </summary>
        public string ALaBonneTaille(string Donnne, string table, string champ)
        {
            RepCommon.DescriptionChamp Descr = Pool.BaseSchema[table][champ];
            if (Descr == null)
                return Donnne;

            int Taille = Convert.ToInt32(Descr.Taille);
            if (Taille == 0)
                return Donnne;

            return Donnne.Substring(0, Math.Min(Taille, Donnne.Length));
        }
	}

}
