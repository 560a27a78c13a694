/*
 * Represents one replication operation row of the operations table. It holds the metadata (id,
 * flags, arrival number, priority, type, store numbers, security level) and the instructions,
 * either as stored text or as a deserialized cache. Jobs are built from instructions, from a data
 * reader row whose columns are listed in JobSelectFields, or loaded by id. Each store method takes
 * a process-wide lock, gets an arrival number and, if needed, an operation id from the daemon, and
 * sets the flag. It then inserts through _InsertBase, confirms the arrival number even on failure,
 * and publishes stats and signals new operations. _InsertBase and _UpdateBase build SQL text and
 * leave out the instruction text when daemon role, origin, flag or job type call for it.
 */
using LoadResources;
using logger;
using NetworkLayer.Comm;
using Newtonsoft.Json;
using Npgsql;
using RepClient;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using TemplateObjet;


namespace RenviNex.Replication
{
    #region Job
    /// <summary>
    /// Job record matching one operations row; when serialized, instructions travel as the RInsts
    /// text, which the getter produces from the cache when one exists, while LastError, the cache
    /// and the size are excluded from XML and JSON.
    /// </summary>
    public class RepJob : SerializableXml<RepJob>
    {
        #region '' Declarations
        /// <summary>
        /// Static lock shared by every RepJob: each store method holds it from arrival-number
        /// allocation through insert, confirmation, stats and signalling, so two stores in one
        /// process never interleave.
        /// </summary>
        private static readonly object ObjSyncMaj = new object();
        /// <summary>
        /// Tous les champs pouvants servir à la récupération d'un job dans une base
        /// </summary>
        public const string JobSelectFields = "op_id, flag, version, typeoperation, instruction, oa, maj, no_magasins, rs, priority, typeop";
        /// <summary>
        /// ID de l'opération
        /// </summary>
        public ulong Id;
        /// <summary>
        /// Flags de l'opération
        /// </summary>
        public RepCommon.OperationFlag F;
        /// <summary>
        /// Version du TO utilisé dans les instructions du travail
        /// </summary>
        public uint TO;
        /// <summary>
        /// Version du réplicateur
        /// </summary>
        public double V = BaseApi.Version();
        public string NomDeTransation = "";
        /// <summary>
        /// Dernière erreur
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string LastError = "";
        /// <summary>
        /// Numéro d'arrivée du travail (déterminé par le réplicateur receveur)
        /// </summary>
        public ulong OA;
        /// <summary>
        /// Priorité du travail (calculé à l'arrivée dans le client)
        /// </summary>
        public RepCommon.Constantes.RepPriorities Priority = RepCommon.Constantes.RepPriorities.Normal;
        /// <summary>
        /// Type du travail
        /// </summary>
        public RepCommon.Constantes.JobTypes JobType = RepCommon.Constantes.JobTypes.CIModification;
        /// <summary>
        /// Dernière mise à jour du travail
        /// </summary>
        public DateTime UT;
        /// <summary>
        /// Store numbers as text; read from a bigint array column and written back as an array
        /// literal, with null and an empty array both stored as SQL null.
        /// </summary>
        public string[] No_Magasins;
        /// <summary>
        /// Instructions stockées en base (eg : ~clé~valeur~clé~valeur~)
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        private string _RInsts = "";
        /// <summary>
        /// Instructions sérialisées telles que stockées en base
        /// </summary>
        public string RInsts
        {
            // Returns the serialized cache when one exists, otherwise the raw stored text; either
            // way it updates InstructionSize as a side effect, which _InsertBase later adds to the
            // statistics.
            get
            {
                if (_CacheInstrs != null)
                {
                    // Each read serializes the cache again, so with a cache present the raw
                    // _RInsts text is never returned.
                    string rinsts = _CacheInstrs.ToXml().EncodeSlash();
                    // With a cache, the size is recorded only on the first read; later edits to
                    // the cached instructions leave InstructionSize unchanged.
                    if (_InstructionSize == 0)
                    {
                        _InstructionSize = rinsts.Length;
                    }

                    return rinsts;
                }
                else
                {
                    // A null raw text counts as size zero.
                    if (_RInsts != null)
                    {
                        _InstructionSize = _RInsts.Length;
                    }
                    else
                    {
                        _InstructionSize = 0;
                    }

                    return _RInsts;
                }
            }
            set
            {
                // The value must not be null, as its length is read first; setting the text does
                // not clear the cache, so an existing cache still wins in the getter.
                _InstructionSize = value.Length;
                _RInsts = value;
            }
        }
        /// <summary>
        /// Cache des instructions
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        private Instructions _CacheInstrs = null;
        /// <summary>
        /// Taille de la cache des instructions
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        [JsonIgnore]
        private int _InstructionSize = 0;
        /// <summary>
        /// Taille des instructions
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public int InstructionSize { get { return _InstructionSize; } }
        /// <summary>
        /// Niveau de sécurité nécessaire pour pouvoir réplique le travail
        /// </summary>
        public VNWCrypting RS;
        #endregion

        #region '' Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public RepJob()
        {
        }

        /// <summary>
        /// Init un nouveau job avec des instructions
        /// </summary>
        /// <param name="Instructions">Instructions du job</param>
        public RepJob(Instructions Instructions)
            : this()
        {
            // Only the cache is set; the text form is produced on the next RInsts read.
            this._CacheInstrs = Instructions;
        }

        /// <summary>
        /// Init a new job with one instruction
        /// </summary>
        /// <param name="Instruction">instructions du travail</param>
        public RepJob(Instruction Instruction)
            : this()
        {
            this._CacheInstrs = new Instructions();
            this._CacheInstrs.Add(Instruction);
        }

        /// <summary>
        /// Créer un job depuis une requète SQL
        /// </summary>
        /// <param name="sqlReader">Lecteur SQL</param>
        public RepJob(IDataReader sqlReader)
        {
            // Column names match JobSelectFields; any missing column, null in a non-nullable
            // column or bad cast is wrapped in one translated exception with the original as inner
            // exception.
            try
            {
                this.Id = Convert.ToUInt64(sqlReader.GetValue(sqlReader.GetOrdinal("op_id")));
                this.F = (OperationFlag)sqlReader.GetInt32(sqlReader.GetOrdinal("flag"));
                this.TO = Convert.ToUInt32(sqlReader.GetInt32(sqlReader.GetOrdinal("typeoperation")));
                this.V = sqlReader.GetDouble(sqlReader.GetOrdinal("version"));
                this._RInsts = sqlReader.GetString(sqlReader.GetOrdinal("instruction"));
                this.OA = Convert.ToUInt64(sqlReader.GetValue(sqlReader.GetOrdinal("oa")));
                // maj is stored as text and parsed with FromSQLDateTime, the counterpart of
                // FormatSQLDateTime used when writing.
                this.UT = sqlReader.GetString(sqlReader.GetOrdinal("maj")).FromSQLDateTime();
                this.RS = (VNWCrypting)Convert.ToUInt32(sqlReader.GetInt32(sqlReader.GetOrdinal("rs")));
                this.Priority = (RepPriorities)sqlReader.GetInt32(sqlReader.GetOrdinal("priority"));
                this.JobType = (JobTypes)sqlReader.GetInt32(sqlReader.GetOrdinal("typeop"));

                int Ind = sqlReader.GetOrdinal("no_magasins");
                if (sqlReader.IsDBNull(Ind))
                {
                    this.No_Magasins = null;
                }
                else
                {
                    // The store column is read as an Int64 array; each number becomes its decimal
                    // text, e.g. 12 and 34 give "12" and "34".
                    Int64[] NoMag = (Int64[])sqlReader.GetValue(Ind);
                    // An empty array is normalized to null, the same as a database null, so
                    // readers of No_Magasins only test for null.
                    if (NoMag.Length > 0)
                    {
                        string[] NoMagasins = new string[NoMag.Length];
                        int MagInd = 0;
                        foreach (Int64 Mag in NoMag)
                        {
                            NoMagasins[MagInd++] = Mag.ToString();
                        }
                        this.No_Magasins = NoMagasins;
                    }
                    else
                    {
                        this.No_Magasins = null;
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception(LoadPack.Translate("Erreur au décodage du travail de réplication !"), Ex);
            }
        }
        #endregion

        #region '' Methods

        /// <summary>
        /// Marque le travail comme différé
        /// </summary>
        public void SetDifferee()
        {
            // Bitwise OR adds the deferred flag and keeps every other flag bit already set.
            F |= OperationFlag.Differed;
        }

        public override string ToString()
        {
            if (Id == 0)
            {
                return LoadPack.Translate("n/a");
            }
            // Label is the first two letters of the priority description, upper-cased, then the
            // formatted id, e.g. a description starting "Normal" gives "NO:" plus the id; the
            // description needs at least two characters.
            return EnumDescription.ReturnDescription(Priority).Substring(0, 2).ToUpper() + ":" + Utilities.OpIdUtils.Format(Id);
        }

        /// <summary>
        /// Retourne si l'opération est déjà en base
        /// </summary>
        /// <param name="SqlConnection">Connecteur SQL actuel</param>
        /// <returns>true si elle est en base, false sinon (et donc devras être insérée)</returns>
        public bool Exists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, IDbConnection SqlConnection)
        {
            // The flag found in the base is discarded.
            return Exists(CheckTraitment, parentDaemon, SqlConnection, out OperationFlag o);
        }
        /// <summary>
        /// Retourne si l'opération est déjà en base
        /// </summary>
        /// <param name="SqlConnection">Connecteur SQL actuel</param>
        /// <param name="FlagOp">Flag de l'opération (si le job est déjà en base)</param>
        /// <returns>true si elle est en base, false sinon (et donc devras être insérée)</returns>
        public bool Exists(ProgressTraitment CheckTraitment,
                            ReplicationDaemon parentDaemon,
                            IDbConnection SqlConnection,
                            out OperationFlag FlagOp)
        {
            // Id zero means the job was never numbered, so no query is made and it is reported
            // absent with flag None.
            if (Id == 0)
            {
                FlagOp = OperationFlag.None;
                return false;
            }

            return Utilities.OpIdUtils.InBaseExists(CheckTraitment, parentDaemon, SqlConnection, this.Priority,
                                                    Id, out FlagOp);
        }

        /// <summary>
        /// Load the job from the base
        /// </summary>
        /// <param name="Traitment">Progression of the work</param>
        /// <param name="SqlConnection">Actual SQL connection</param>
        /// <param name="Id">The ID to load</param>
        /// <returns>The loaded job</returns>
        public static RepJob LoadFromBase(ProgressTraitment Traitment, IDbConnection SqlConnection, UInt64 Id)
        {
            RepJob Job = null;

            // Id is an unsigned integer, so inlining it in the query yields only digits.
            SQLDirectReader SQLReader = new SQLDirectReader(SqlConnection, $"SELECT {JobSelectFields} FROM operations WHERE op_id = {Id}");
            SQLReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                // If several rows match, the last one read wins; with none, Job stays null and
                // null is returned.
                while (SqlDataResult.DataReader.Read())
                {
                    // Lets the progress treatment cancel between rows.
                    Reader.CancelCheck();
                    Job = new RepJob(SqlDataResult.DataReader);
                }
            };
            SQLReader.Execute(Traitment);

            return Job;
        }

        /// <summary>
        /// Store a job received from our parent
        /// </summary>
        /// <param name="ctx">Execution context</param>
        public void StoreFromParent(ContexteReplicateur ctx)
        {
            using (ctx.Logs.Do("Sauvegarde opération n°{0}", Id))
            {
                ctx.Logs.DoStep("attente verrou");
                // Entered before the try, so the Monitor.Exit in the finally only runs once the
                // lock is actually held.
                ctx.ProgressTraitment.CancelableEnterMonitor(ObjSyncMaj);
                try
                {
                    ctx.Logs.DoStep("lecture OA");
                    CacheOperationStats StatsToUpdate = new CacheOperationStats();
                    // The arrival number is taken before the insert and confirmed in the finally
                    // below, even when the insert throws.
                    OA = ctx.Daemon.GetNewOA(ctx, this.Priority);
                    try
                    {
                        ctx.Logs.DoStep("écriture base");

                        // Id is unsigned, so this only catches zero: an unnumbered job gets a
                        // fresh operation id before insertion.
                        if (Id <= 0)
                        {
                            Id = ctx.Daemon.GetNewOPID(ctx.ProgressTraitment, ctx.SqlConnection);
                        }

                        // Jobs from the parent are stored unflagged; on a daemon without children,
                        // _InsertBase then leaves out their instruction text because of their
                        // origin.
                        F = OperationFlag.None;
                        this._InsertBase(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, OperationWay.OuterFromParent, StatsToUpdate, false);
                    }
                    finally
                    {
                        ctx.Daemon.ConfimOA(Priority, OA);
                    }

                    // Stats and signal are reached only when the insert succeeded, since an
                    // exception from the inner try skips them after the OA confirmation.
                    ctx.Daemon._PublishStats(StatsToUpdate);
                    ctx.Daemon.SignalNewOperations(this.Priority, OperationWay.OuterFromParent, ctx.RepEnvironment.IdSlot);
                }
                finally
                {
                    Monitor.Exit(ObjSyncMaj);
                }
            }
        }

        /// <summary>
        /// Store a delayed job
        /// </summary>
        /// <param name="SaveTraitment">Save traitment</param>
        /// <param name="Environment">Replicator execution environment</param>
        /// <param name="SqlConnection">SQL connection</param>
        public void StoreForLater(ProgressTraitment SaveTraitment, RepEnvironment Environment, IDbConnection SqlConnection)
        {
            using (SaveTraitment.Logs.Do("Enregistrement opération différée"))
            {
                SaveTraitment.Logs.DoStep("attente verrou");
                SaveTraitment.CancelableEnterMonitor(ObjSyncMaj);
                try
                {
                    SaveTraitment.Logs.DoStep("lecture OA");
                    CacheOperationStats StatsToUpdate = new CacheOperationStats();
                    // Same sequence as StoreFromParent, but this GetNewOA overload receives the
                    // treatment and connection directly.
                    OA = Environment.Daemon.GetNewOA(SaveTraitment, SqlConnection, this.Priority);
                    try
                    {
                        SaveTraitment.Logs.DoStep("écriture base");

                        if (Id <= 0)
                        {
                            Id = Environment.Daemon.GetNewOPID(SaveTraitment, SqlConnection);
                        }

                        // A deferred job keeps its instruction text, because both stripping rules
                        // in _InsertBase apply only to flag None.
                        F = OperationFlag.Differed;
                        this._InsertBase(SaveTraitment, Environment, SqlConnection, OperationWay.Inner, StatsToUpdate, false);
                    }
                    finally
                    {
                        Environment.Daemon.ConfimOA(Priority, OA);
                    }

                    Environment.Daemon._PublishStats(StatsToUpdate);
                    Environment.Daemon.SignalNewOperations(this.Priority, OperationWay.Inner, Environment.IdSlot);
                }
                finally
                {
                    Monitor.Exit(ObjSyncMaj);
                }
            }
        }

        /// <summary>
        /// Store the job with an error state
        /// </summary>
        /// <param name="SaveTraitment">Travail</param>
        /// <param name="Environment">Execution environment</param>
        /// <param name="SqlConnection">Connecteur SQL</param>
        /// <param name="Error">Error to save</param>
        public void StoreWithError(ProgressTraitment SaveTraitment, RepEnvironment Environment, IDbConnection SqlConnection, Exception Error)
        {
            using (SaveTraitment.Logs.Do("Enregistrement opération en erreur"))
            {
                SaveTraitment.Logs.DoStep("attente verrou");
                SaveTraitment.CancelableEnterMonitor(ObjSyncMaj);
                try
                {
                    SaveTraitment.Logs.DoStep("vérification");
                    // Prepared is also the flag _InsertBase counts in NbErr.
                    F = OperationFlag.Prepared;
                    System.Text.StringBuilder ErrorTxt = new System.Text.StringBuilder();
                    Exception CurrentException = Error;
                    // Flattens the exception chain outermost first as message, "@@", stack trace,
                    // "||" per level, e.g. outer "A" with inner "B" gives
                    // "A@@<stack>||B@@<stack>||".
                    while (CurrentException != null)
                    {
                        ErrorTxt.Append(CurrentException.Message);
                        ErrorTxt.Append(@"@@");
                        ErrorTxt.Append(CurrentException.StackTrace);
                        ErrorTxt.Append(@"||");
                        CurrentException = CurrentException.InnerException;
                    }
                    // Line feeds are removed so the error text is one line; carriage returns are
                    // left in place.
                    LastError = ErrorTxt.Replace("\n", "").ToString();

                    // An existing row is updated in place with no new arrival number, stats or
                    // signal; only a new row takes the full insert path.
                    if (this.Exists(SaveTraitment, Environment.Daemon, SqlConnection))
                    {
                        // _UpdateBase writes erreur only when flag bit 0x1 is set and text exists;
                        // otherwise it sets erreur to null.
                        _UpdateBase(SaveTraitment, Environment, SqlConnection, OperationWay.Inner, false);
                    }
                    else
                    {
                        CacheOperationStats StatsToUpdate = new CacheOperationStats();
                        OA = Environment.Daemon.GetNewOA(SaveTraitment, SqlConnection, Priority);
                        try
                        {
                            SaveTraitment.Logs.DoStep("écriture base");
                            if (Id <= 0)
                            {
                                Id = Environment.Daemon.GetNewOPID(SaveTraitment, SqlConnection);
                            }

                            this._InsertBase(SaveTraitment, Environment, SqlConnection, OperationWay.Inner, StatsToUpdate, false);
                        }
                        finally
                        {
                            Environment.Daemon.ConfimOA(Priority, OA);
                        }

                        Environment.Daemon._PublishStats(StatsToUpdate);
                        Environment.Daemon.SignalNewOperations(this.Priority, OperationWay.Inner, Environment.IdSlot);
                    }
                }
                finally
                {
                    Monitor.Exit(ObjSyncMaj);
                }
            }
        }

        /// <summary>
        /// In case of job from our own, not from parent, not from only one of childs.
        /// </summary>
        public enum OperationWay
        {
            /// <summary>
            /// Internal operation
            /// </summary>
            Inner,
            /// <summary>
            /// This is a job from a child of us
            /// </summary>
            OuterFromChild,
            /// <summary>
            /// This is a job from our parent
            /// </summary>
            OuterFromParent,
        }
        /// <summary>
        /// The way we store this job. We ignore its update utc if we update it.
        /// </summary>
        /// <param name="SaveTraitment">Save Traitment</param>
        /// <param name="Environment">The execution environment</param>
        /// <param name="SqlConnection">SQL Connection</param>
        /// <param name="Origin">In case of job from our own, not from parent, not from only one of childs.</param>
        /// <param name="StatsToUpdate">Statistiques de mise à jour</param>
        /// <param name="Updated">Update UT with DateTime.UtcNow</param>
        internal UInt64 _InsertBase(ProgressTraitment SaveTraitment, RepEnvironment Environment,
                                IDbConnection SqlConnection, OperationWay Origin,
                                CacheOperationStats StatsToUpdate, bool Updated)
        {
            // Instructions are stored unless a rule below strips them; when stripped, opsize is
            // written as 0 and the instruction column is left out.
            bool CanContainsInstructions = true;
            System.Text.StringBuilder sqlFields = new System.Text.StringBuilder();
            System.Text.StringBuilder sqlValues = new System.Text.StringBuilder();

            // Prepare the request
            ulong PK = Environment.Daemon.GetNewPKID(SaveTraitment, SqlConnection);

            // First rule: an unflagged job on a daemon with no child loses its instructions when
            // the daemon is TLR or the job came from the parent.
            if (F == OperationFlag.None && !Environment.Daemon.HaveChild)
            {
                if (Environment.Daemon.IsTLR || Origin == OperationWay.OuterFromParent)
                {
                    CanContainsInstructions = false;
                }
            }
            // Second rule, unflagged jobs only: job type bit 4 on a TLR daemon, or bit 2 on any
            // daemon, strips; e.g. type value 6 is stripped everywhere, value 4 only on a TLR
            // daemon.
            if (CanContainsInstructions && F == OperationFlag.None)
            {
                if ((((int)JobType & 4) > 0 && Environment.Daemon.IsTLR) || ((int)JobType & 2) > 0)
                {
                    CanContainsInstructions = false;
                }
            }

            // Fields and values are built in parallel; each optional column is appended to both
            // builders at the same position, keeping the two lists aligned.
            sqlFields.Append("INSERT INTO operations (")
            .Append("pk_id, ");

            sqlValues.Append("('")
            .Append(PK)
            .Append("', ");

            // op_id and oa are omitted when zero, so the insert gives no value for those columns.
            if (Id > 0)
            {
                sqlFields.Append("op_id, ");
                sqlValues.Append("'")
                .Append(Id)
                .Append("', ");
            }

            if (OA > 0)
            {
                sqlFields.Append("oa, ");
                sqlValues.Append("'")
                .Append(OA)
                .Append("', ");
            }

            // opsize gets the instruction length or 0, maj the job's own UT, date_insert the
            // current UTC time.
            sqlFields.Append("priority, typeop, flag, version, typeoperation, opsize, maj, date_insert, rs, no_magasins");

            sqlValues.Append("'")
            .Append((int)this.Priority)
            .Append("', ")
            .Append("'")
            .Append((int)this.JobType)
            .Append("', ")
            .Append("'")
            .Append(Convert.ToUInt32(F))
            .Append("', ")
            .Append("'")
            .Append(this.V)
            .Append("', ")
            .Append("'")
            .Append(TO)
            .Append("', ");

            if (CanContainsInstructions)
            {
                // The column name is added here but its value goes after no_magasins, matching
                // where ", instruction" falls in the field list.
                sqlFields.Append(", instruction");
                // Reading RInsts here serializes the cache and sets InstructionSize; it is read
                // again below for the content itself.
                sqlValues.Append("'")
                .Append(RInsts.Length)
                .Append("', ");
            }
            else
            {
                sqlValues.Append("'0', ");
            }

            sqlValues.Append("'")
            .Append(UT.FormatSQLDateTime())
            .Append("', ")
            .Append("'")
            .Append(DateTime.UtcNow.FormatSQLDateTime())
            .Append("', ")
            .Append("'")
            .Append(Convert.ToInt32(this.RS))
            .Append("', ");

            if (No_Magasins == null || No_Magasins.Length == 0)
            {
                sqlValues.Append("null");
            }
            else
            {
                // Writes an array literal, e.g. store numbers "12" and "34" give '{12,34}'.
                sqlValues.Append("'{");
                int MagInd = 0;
                foreach (string Mag in No_Magasins)
                {
                    sqlValues.Append(Mag);
                    MagInd++;
                    if (MagInd != No_Magasins.Length)
                    {
                        sqlValues.Append(",");
                    }
                }
                sqlValues.Append("}'");
            }

            if (CanContainsInstructions)
            {
                sqlValues.Append(", '");
                sqlValues.Append(RInsts);
                sqlValues.Append("'");
            }

            // The error column is written whenever there is error text, whatever the flag, unlike
            // _UpdateBase.
            if (LastError != null && LastError != "")
            {
                sqlFields.Append(", erreur");
                sqlValues.Append(", '");
                sqlValues.Append(LastError.AddSlash());
                sqlValues.Append("'");
            }

            string SqlRequest = sqlFields.Append(") VALUES ").Append(sqlValues).Append(")").ToString();
            SQLDirectReader SQLReader = new SQLDirectReader(SqlConnection, "",
                                                            new SQLQuery(0, TypeQuery.NonQuery, SqlRequest));

            // The SQL text is already built, so the stored maj keeps the previous UT; only the
            // in-memory value moves to now.
            if (Updated)
            {
                this.UT = DateTime.UtcNow;
            }

            SQLReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                // Zero altered rows is treated as a failure and raised as UEG_Exception from the
                // handler.
                if (SqlDataResult.SqlNbRowAltered == 0)
                {
                    throw new UEG_Exception(16777222);
                }
            };
            SQLReader.Execute(SaveTraitment);

            if (Id > 0)
            {
                // Records this operation in the local replication map under its priority and the
                // NUR part of its id, with the ID part as value.
                Environment.Daemon.LocalReplicationMap[Priority, Utilities.OpIdUtils.NUR(Id)] = Utilities.OpIdUtils.ID(Id);
            }
            if (StatsToUpdate != null) // Si nous avons un statistique pour mise à jour
            {
                StatsToUpdate.Nb = StatsToUpdate.Nb + 1;
                if (F == OperationFlag.Prepared)
                {
                    StatsToUpdate.NbErr = StatsToUpdate.NbErr + 1;
                }

                // InstructionSize holds whatever the last RInsts read or set recorded; when
                // instructions were stripped, RInsts is not read here, so the size comes from
                // earlier.
                StatsToUpdate.Size = StatsToUpdate.Size + InstructionSize;
            }
            // Returns the pk_id allocated at the start, not the op_id.
            return PK;
        }
        /// <summary>
        /// The way we update 
        /// </summary>
        /// <param name="SaveTraitment">Save Traitment</param>
        /// <param name="Environment">The execution environment</param>
        /// <param name="SqlLink">SQL Connection (the pool is used if null)</param>
        /// <param name="Origin">Origin of the job</param>
        /// <param name="Updated">Update UT with DateTime.UtcNow</param>
        internal void _UpdateBase(ProgressTraitment SaveTraitment, RepEnvironment Environment,
                                  IDbConnection SqlLink, OperationWay Origin,
                                  bool Updated)
        {
            // The update targets op_id, so a zero id cannot identify a row.
            if (this.Id == 0)
            {
                throw new Exception(LoadPack.Translate("L'opération n'a pas un ID valide : impossible de la mettre à jour dans la base !"));
            }
            StringBuilder sqlupdate = new StringBuilder();
            bool CanContainsInstructions = true;
            // Only the first stripping rule of _InsertBase applies here; the job-type rule is not
            // checked on update.
            if (F == OperationFlag.None && !Environment.Daemon.HaveChild)
            {
                if (Environment.Daemon.IsTLR || Origin == OperationWay.OuterFromParent)
                {
                    CanContainsInstructions = false;
                }
            }
            if (CanContainsInstructions)
            {
                sqlupdate.AppendFormat("UPDATE operations SET flag = '{0}', version = '{1}', maj = '{2}', rs = '{3}', instruction = '{4}'",
                                        Convert.ToUInt32(F), V, UT.FormatSQLDateTime(),
                                        Convert.ToInt32(RS), RInsts);
            }
            else
            {
                // When stripped, the instruction text is emptied and opsize set to 0, clearing
                // text a row already held.
                sqlupdate.AppendFormat("UPDATE operations SET instruction = '', opsize = 0, flag = '{0}', version = '{1}', maj = '{2}', rs = '{3}'",
                                        Convert.ToUInt32(F), V, UT.FormatSQLDateTime(),
                                        Convert.ToInt32(RS));
            }

            // The flag is cast to uint and its lowest bit tested before writing the error text.
            if ((((uint)F) & 0x1) == 0x1 && LastError != null && LastError != "")
            {
                sqlupdate.Append(", erreur = '");
                sqlupdate.Append(LastError.AddSlash());
                sqlupdate.Append("'");
            }
            else
            {
                sqlupdate.Append(", erreur = null");
            }

            sqlupdate.AppendFormat(" WHERE op_id = {0}", this.Id);

            SQLDirectReader SQLReader;
            // A null connection makes the update run through the daemon's SQL pool.
            if (SqlLink == null)
            {
                SQLReader = new SQLDirectReader(Environment.Daemon.SqlPool, "", new SQLQuery(0, TypeQuery.NonQuery, sqlupdate.ToString()));
            }
            else
            {
                SQLReader = new SQLDirectReader(SqlLink, "", new SQLQuery(0, TypeQuery.NonQuery, sqlupdate.ToString()));
            }

            if (Updated)
            {
                this.UT = DateTime.UtcNow;
            }
            SQLReader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
            {
                if (SqlDataResult.SqlNbRowAltered == 0)
                {
                    throw new UEG_Exception(16777222);
                }
            };
            SQLReader.Execute(SaveTraitment);
        }
        /// <summary>
        /// Calcul le niveau de sécurité du Job
        /// </summary>
        public void ComputeSecurity()
        {
            // Reading Instructions may deserialize the stored text first, and throws if that
            // fails.
            this.RS = ComputeSecurity(this.Instructions);
        }
        /// <summary>
        /// Compute the security level
        /// </summary>
        /// <param name="Instrs">Instructions</param>
        /// <returns>Security level</returns>
        public static VNWCrypting ComputeSecurity(Instructions Instrs)
        {
            // Starts at Void and rises to the highest instruction level by enum ordering; an empty
            // list stays Void.
            VNWCrypting securityLevel = VNWCrypting.Void;
            
            if (Instrs != null)
            {
                foreach (Instruction Ins in Instrs)
                {
                    VNWCrypting locInstSecLvl = Ins.GetSecurity();
                    if (locInstSecLvl > securityLevel)
                    {
                        securityLevel = locInstSecLvl;
                        // Crypting is the ceiling, so the loop stops as soon as any instruction
                        // reaches it.
                        if (securityLevel == VNWCrypting.Crypting) // Security can't exceed this maximum number
                        {
                            return securityLevel; // We had already reach the maximum
                        }
                    }
                }
            }
            else
            {
                // A null list gives Void, the same as an empty one.
                return VNWCrypting.Void;
            }

            return securityLevel;
        }
        /// <summary>
        /// [Get] Instructions du travail, désérialisées à la première lecture.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public Instructions Instructions
        {
            get
            {
                if (_CacheInstrs == null)
                {
                    // Empty text gives an empty list, which becomes the cache, so later RInsts
                    // reads return its serialized form rather than the empty text.
                    if (_RInsts == "")
                    {
                        _CacheInstrs = new Instructions();
                    }
                    else
                    {
                        try
                        {
                            // The text is decoded with DecoSlash, the inverse of the EncodeSlash
                            // applied in the RInsts getter.
                            _CacheInstrs = Replication.Instructions.LoadFromXMLWithError(_RInsts.DecoSlash());
                        }
                        catch (Exception Ex)
                        {
                            // Failure is wrapped with the job label from ToString, which is "n/a"
                            // for an unnumbered job.
                            throw new Exception(LoadPack.StringFormat("Impossible de désérialiser les instructions du travail n°{0}", ToString()), Ex);
                        }
                    }
                }

                return _CacheInstrs;
            }
        }
        #endregion
    }
    #endregion
}
