/*
 * Abstract base for replication instructions that turn into SQL and run on an operation's database
 * connection. The shown subclasses start _WriteSql by calling _InitEnvironement, which stores the
 * Operation and resolves the table's single primary-key column; _Execute, _Exist and the mapping
 * helpers read both of these afterwards. Numbers are translated through the mappage table
 * (vno_interne to rno_interne), and a static cache guarded by ObjSync remembers which tables have
 * mapping rows, keyed by table, NUR and licence id. Instructions nest through Instructions, and
 * follow-up work is queued as RepJob batches in the operation space through AddDifferer.
 */
using LoadResources;
using logger;
using NetworkLayer.Comm;
using Npgsql;
using Npgsql.PostgresTypes;
using Npgsql.Schema;
using RepClient;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using TemplateObjet;
using static logger.SimpleLogHelper;
using System.ComponentModel;

namespace RenviNex.Replication
{
    /// <summary>
    /// Marked for both binary and XML serialization; the fields marked NonSerialized and XmlIgnore
    /// hold runtime links and caches that are not carried with the instruction, and _Operation is
    /// assigned again by _InitEnvironement.
    /// </summary>
    [Serializable()]
    public abstract class Instruction : IAutoObject, ICloneable, IComparable
    {
        [NonSerialized,XmlIgnoreAttribute()]
        protected internal Operation _Operation;
        /// <summary>
        /// When true, a statement run through _Execute that changes zero rows is logged as an error
        /// instead of a warning; it is still not thrown.
        /// </summary>
        protected bool _ErreurStop = false;
        [NonSerialized, XmlIgnoreAttribute()]
        protected internal Instructions Parent;

        /// <summary>
        /// Records which "NUR-licence" pairs have already loaded their table names into
        /// _DicMapping, so _RechercheMapping queries mappage once per pair until ClearBuffer.
        /// </summary>
        [NonSerialized, XmlIgnoreAttribute()]
        static protected Dictionary<string, bool> _DicNurMapping = new Dictionary<string, bool>();

        /// <summary>
        /// Null means not loaded yet; otherwise it holds one "table-NUR-licence" key for each table
        /// that has rows in mappage. It is static, so it is shared by all instances.
        /// </summary>
        [NonSerialized, XmlIgnoreAttribute()]
        static protected Dictionary<string, bool> _DicMapping = null;

        /// <summary>
        /// Lock taken by ClearBuffer, by _GestionMappage when it updates _DicMapping, and by the
        /// lookups that call ChargerMappage, which does not lock on its own.
        /// </summary>
        [NonSerialized, XmlIgnoreAttribute()]
        static protected readonly object ObjSync = new object();

        /// <summary>
        /// Name of the table's single primary-key column, or "" when the key has several columns;
        /// set by _InitEnvironement only when Table is not empty.
        /// </summary>
        [NonSerialized, XmlIgnoreAttribute()]
        protected string _ChampInterne;

        /// <summary>
        /// Id that _RechIdInst uses to find an instruction in the operation's index; it is exposed
        /// as a plain uint through IdInsttruction.
        /// </summary>
        protected MagicNumber _IdInsttruction;

        [DefaultValue(RepCommon.TypeInstruction.Normale)]
        [XmlAttribute("TIns")]
        public RepCommon.TypeInstruction TypeInstruction;

        [DefaultValue(false)]
        [XmlAttribute("DNRAM")]
        public bool DNRAM;

        /// <summary>
        /// Statement that the parameterless _Execute runs; subclasses read _Operation and
        /// _ChampInterne here, so it is only meaningful after _InitEnvironement.
        /// </summary>
        protected internal abstract string _SqlQuery();

        /// <summary>
        /// Per-instruction entry point: the shown subclasses initialise the environment, write
        /// their own SQL, call _WriteSql on each child in order and then add a NoReturn.
        /// </summary>
        protected internal abstract void _WriteSql(
          Operation Operation,
          double Version,
          NoReturns NoReturns);

        /// <summary>
        /// Read through _Operation, so it throws until _InitEnvironement has set the operation; the
        /// mapping keys depend on it.
        /// </summary>
        public int NUR => this._Operation._Environment.Daemon.Environment.NUR;

        /// <summary>
        /// XML name for _ErreurSiPasDeModif; with the default true, a statement that changes zero
        /// rows is logged as a warning.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute("Er")]
        public bool Erreur
        {
            get => this._ErreurSiPasDeModif;
            set => this._ErreurSiPasDeModif = value;
        }

        [DefaultValue(false)]
        [XmlAttribute("Ert")]
        public bool ErreurStop
        {
            get => this._ErreurStop;
            set => this._ErreurStop = value;
        }

        protected bool _ErreurSiPasDeModif = true;
        [Obsolete]
        private TLiens _Liens = new TLiens();
        protected string _Table = "";
        protected Instructions _Instructions = new Instructions();

        /// <summary>
        /// The setter lower-cases and trims, so the mapping keys and schema lookups see one form of
        /// the name; a null value throws.
        /// </summary>
        [XmlAttribute("Tb")]
        public string Table
        {
            get => this._Table;
            set => this._Table = value.ToLower().Trim();
        }

        /// <summary>
        /// Own level only; GetSecurity combines it with the levels of all child instructions.
        /// </summary>
        [DefaultValue(VNWCrypting.SanseCrypting)]
        [XmlAttribute("Security")]
        public VNWCrypting Security = VNWCrypting.SanseCrypting;

        [XmlAttribute("Id")]
        public uint IdInsttruction
        {
            get => this._IdInsttruction.Magic;
            set => this._IdInsttruction = new MagicNumber(value);
        }

        /// <summary>
        /// Replaces the id with one from CreateRepMagic and returns this instance, so a new
        /// follow-up instruction can be re-identified and passed on in a single expression.
        /// </summary>
        internal Instruction NewIdReplicateur()
        {
            this._IdInsttruction = MagicNumber.CreateRepMagic();
            return this;
        }

        [XmlArray("Ins"), XmlArrayItem("Inp")]
        public Instructions Instructions => this._Instructions;

        [Obsolete]
        public TLiens Liens => this._Liens;

        public Instruction()
        {
            // Links the child collection back to this instance before anything else runs.
            this._Instructions.InstructionParent = this;
            if (this._IdInsttruction != null)
            {
                return;
            }

            // Each new instance gets an id from CreateMagic; the XML serializer can then overwrite
            // it through the IdInsttruction setter.
            this._IdInsttruction = MagicNumber.CreateMagic();
        }

        public Instruction(string table)
          : this()
        {
            this._Table = table.ToLower().Trim();
        }

        /// <summary>
        /// Drops both caches under the lock, so the next ChargerMappage reloads table names from
        /// mappage for each NUR-licence pair.
        /// </summary>
        public static void ClearBuffer()
        {
            lock (Instruction.ObjSync)
            {
                Instruction._DicNurMapping.Clear();
                Instruction._DicMapping = (Dictionary<string, bool>)null;
            }
        }

        /// <summary>
        /// Equality means AutoObject's field comparison returns 0.
        /// </summary>
        public virtual bool CompareTo(Instruction Instr) => AutoObject.StaticCompareTo(this, Instr) == 0;

        public override string ToString() => this.GetType().ToString() + " : Table (" + this._Table + ")";

        /// <summary>
        /// Binds the instruction to an operation; with an empty Table, _ChampInterne keeps whatever
        /// it held before.
        /// </summary>
        protected virtual void _InitEnvironement(Operation Operation)
        {
            this._Operation = Operation;
            if (!(this._Table != ""))
            {
                return;
            }

            this._ChampInterne = this.ChampInterne(this._Table);
        }

        /// <summary>
        /// Returns the highest VNWCrypting across this instruction and its whole subtree, relying
        /// on the enum order. It stops as soon as Infected is found, either on this instance or
        /// after a child raises the running maximum to Infected. It locks each instance while that
        /// instance is visited.
        /// </summary>
        public VNWCrypting GetSecurity()
        {
            lock (this)
            {
                if (Security == VNWCrypting.Infected)
                {
                    return this.Security;
                }
                VNWCrypting nwCrypting = this.Security;
                foreach (Instruction instruction in this._Instructions)
                {
                    VNWCrypting security = instruction.GetSecurity();
                    if (security > nwCrypting)
                    {
                        nwCrypting = security;
                        if (nwCrypting == VNWCrypting.Infected)
                        {
                            return nwCrypting;
                        }
                    }
                }
                return nwCrypting;
            }
        }

        /// <summary>
        /// Runs one statement and adds the affected-row count to the operation results. An empty
        /// string does nothing. Zero affected rows is logged, never thrown: as an error when
        /// _ErreurStop is set, otherwise as a warning when _ErreurSiPasDeModif is set. Any
        /// exception is wrapped with the SQL text.
        /// </summary>
        protected virtual void _Execute(string sql)
        {
            int num = 0;
            if (!(sql != ""))
            {
                return;
            }

            try
            {
                SQLDirectReader sqlDirectReader = new SQLDirectReader(this._Operation._SqlConnection, TypeQuery.Update, sql);
                // This handler is what leaves the affected-row count in ContextReturnData; without
                // it the unboxing cast below has no int to read.
                sqlDirectReader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(SQLDirectReader.ReadNbModifDataTraitment);
                sqlDirectReader.Execute(this._Operation._OperationProgressTraitment);
                num = (int)sqlDirectReader.ContextReturnData;
                this._Operation._EspaceOperation.Results._NbModifs += num;
                if (num == 0 && this._ErreurStop)
                {
                    this._Operation._OperationProgressTraitment.Logs.Error(new UEG_Exception(50331654, new object[] { sql }));
                }
                else if (num == 0 && this._ErreurSiPasDeModif)
                {
                    this._Operation._OperationProgressTraitment.Logs.Warning(new UEG_Exception(50331654, new object[] { sql }));
                }
            }
            catch (Exception ex)
            {
                throw new UEG_Exception(ex, 16777221, new object[] { sql });
            }
        }

        /// <summary>
        /// Runs statements in list order; the first failure stops the rest and is wrapped again
        /// with the failing SQL, on top of the wrapping done by _Execute(string).
        /// </summary>
        protected virtual void _Execute(List<string> Sqls)
        {
            foreach (string Sql in Sqls)
            {
                try
                {
                    this._Execute(Sql);
                }
                catch (Exception ex)
                {
                    throw new UEG_Exception(ex, 0U, new object[] { Sql });
                }
            }
        }

        protected virtual void _Execute() => this._Execute(this._SqlQuery());

        /// <summary>
        /// True only when exactly one row has the trimmed, lower-cased number in the key column. It
        /// returns false without querying when the table has a composite key or the number is
        /// blank.
        /// </summary>
        protected virtual bool _Exist(string no_interne)
        {
            IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
            try
            {
                if (this._ChampInterne == "" || no_interne.Trim().ToLower() == "")
                {
                    return false;
                }

                dbCommand.CommandText = string.Format("SELECT count(*) FROM {0} WHERE {1} = '{2}'", _Table, _ChampInterne, no_interne.Trim().ToLower().Replace("'", "''"));
                return Convert.ToInt64(dbCommand.ExecuteScalar()) == 1L;
            }
            catch (Exception ex)
            {
                throw new UEG_Exception(ex, 16777219, new object[] { dbCommand.CommandText });
            }
        }

        public virtual string ChampInterne() => this._ChampInterne;

        /// <summary>
        /// Resolves the single key column from the cached schema. It throws when the table is
        /// unknown and returns "" for a composite primary key, which _Exist and the subclasses use
        /// as the "no single key" signal.
        /// </summary>
        public virtual string ChampInterne(string table)
        {
            InfoTable infoTable = this._Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(table.ToLower().Trim());
            if (infoTable == (InfoTable)null)
            {
                throw new Exception(LoadResources.LoadPack.StringFormat("La table «{0}» recherchée dans ChampInterne est introuvable !", table));
            }

            if (infoTable.ClePrimaire.Index.Length > 1)
            {
                return "";
            }

            return infoTable.Champs[infoTable.ClePrimaire.Index[0]].Nom;
        }

        protected virtual void _GestionMappage(string VNoInterne, string RNoInterne)
        {
            this._GestionMappage(VNoInterne, RNoInterne, this._Table);
        }

        /// <summary>
        /// Records that the number VNoInterne maps to RNoInterne for the table; equal numbers do
        /// nothing. If no row exists yet for (table, vno), it inserts one through _Execute, so the
        /// insert is counted in NbModifs. It then adds the table's key to _DicMapping when the
        /// cache is loaded, so later lookups stop skipping that table. The UPDATE runs in both
        /// cases, and zero updated rows throws. Example: a first "12" to "40" inserts the row, then
        /// the update rewrites it and affects 1 row.
        /// </summary>
        protected virtual void _GestionMappage(string VNoInterne, string RNoInterne, string table)
        {
            if (VNoInterne == RNoInterne)
            {
                return;
            }
            string cmd = "";
            string vNo = VNoInterne?.Replace("'", "''");
            string rNo = RNoInterne?.Replace("'", "''");
            try
            {
                IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
                this._Operation._OperationProgressTraitment.Logs.Debug("Mappage du numéro {0} vers le numéro {1} de la table {2}", VNoInterne, RNoInterne, table);
                cmd = string.Format("SELECT count(*) FROM mappage WHERE nomtable = '{0}' AND vno_interne = '{1}'", table, vNo);
                dbCommand.CommandText = cmd;
                if (Convert.ToInt64(dbCommand.ExecuteScalar()) == 0L)
                {
                    cmd = string.Format("INSERT INTO mappage (nomtable, vno_interne, rno_interne) VALUES('{0}', '{1}', '{2}')", table, vNo, rNo);
                    this._Execute(cmd);
                    lock (Instruction.ObjSync)
                    {
                        // Must match the "table-NUR-licence" format built in ChargerMappage and
                        // _RechercheMapping, or the cache check misses.
                        string key = $"{table}-{NUR}-{_Operation._Environment.Daemon.Licence.LicenceID}";
                        if (Instruction._DicMapping != null && !Instruction._DicMapping.ContainsKey(key))
                        {
                            Instruction._DicMapping.Add(key, true);
                        }
                    }
                }
                cmd = string.Format("UPDATE mappage SET rno_interne = '{0}' WHERE nomtable = '{1}'AND vno_interne = '{2}'", rNo, table, vNo);
                dbCommand.CommandText = cmd;
                if (dbCommand.ExecuteNonQuery() == 0)
                {
                    throw new UEG_Exception(16777221, new object[] { dbCommand.CommandText });
                }

            }
            catch (Exception ex)
            {
                throw new UEG_Exception(ex, 16777221, new object[] { cmd });
            }
        }

        /// <summary>
        /// Returns true when number translation can be skipped for PTable: the table has no mapping
        /// rows for the current NUR and licence, or its name starts with "_". On the first call for
        /// a NUR-licence pair it loads that pair's table names. Example: with NUR 3, licence 7 and
        /// mappage rows only for "article", "article" gives false and "client" gives true.
        /// </summary>
        protected bool ChargerMappage(string PTable)
        {
            var key1 = $"{NUR}-{_Operation._Environment.Daemon.Licence.LicenceID}";
            if (null == Instruction._DicMapping)
            {
                Instruction._DicMapping = new Dictionary<string, bool>();
                this._RechercheMapping(Instruction._DicMapping);
                Instruction._DicNurMapping.Add(key1, true);
            }
            else if (!Instruction._DicNurMapping.ContainsKey(key1))
            {
                this._RechercheMapping(Instruction._DicMapping);
                Instruction._DicNurMapping.Add(key1, true);
            }

            string key = $"{PTable}-{NUR}-{this._Operation._Environment.Daemon.Licence.LicenceID}";
            return !Instruction._DicMapping.ContainsKey(key) || PTable.StartsWith("_", StringComparison.Ordinal);
        }
        /// <summary>
        /// Follows the mapping chain: each rno_interne it finds is looked up again as a vno_interne
        /// until no row matches, so a→b and b→c returns c. The values "null" and "%nil%" come back
        /// unchanged. hNo collects the numbers already returned by the query; a repeat means a loop
        /// and throws. The recursion re-enters the same lock, which Monitor allows.
        /// </summary>
        public virtual string _ReturnRNoInterne(string champ, string VNoInterne, string Table, HashSet<string> hNo = null)
        {
            lock (ObjSync)
            {
                if (this.ChargerMappage(Table))
                {
                    return VNoInterne;
                }
                if (!(VNoInterne == "null") && !(VNoInterne == "%nil%"))
                {
                    IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
                    dbCommand.CommandText = string.Format("SELECT rno_interne FROM mappage WHERE nomtable = '{0}' AND vno_interne = '{1}'", Table, VNoInterne?.Replace("'", "''"));
                    try
                    {
                        object obj = dbCommand.ExecuteScalar();
                        if (obj != null)
                        {
                            if (hNo == null)
                            {
                                hNo = new HashSet<string>();
                            }
                            if (!hNo.Contains(obj.ToString()))
                            {
                                hNo.Add(obj.ToString());
                            }
                            else
                            {
                                throw new UEG_Exception(16777390, Table);
                            }
                            return this._ReturnRNoInterne(champ, obj.ToString(), Table, hNo);
                        }
                        return VNoInterne;
                    }
                    catch (Exception ex)
                    {
                        throw new UEG_Exception(ex, 16777219, new object[] { dbCommand.CommandText });
                    }
                }
                return VNoInterne;
            }
        }

        /// <summary>
        /// Loads the whole mapping for Table into memory once, then rewrites field Champ on each
        /// object through RetourMapping; objects whose number is "" are left alone. A duplicate
        /// vno_interne in mappage makes Dictionary.Add throw, and the error is wrapped with the
        /// query.
        /// </summary>
        protected void TraitementMasseMappage(string Table, string Champ, IEnumerable<IMasseMappableObject> Objs)
        {
            lock (ObjSync)
            {
                if (this.ChargerMappage(Table))
                {
                    return;
                }
                IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
                dbCommand.CommandText = string.Format("SELECT rno_interne, vno_interne FROM mappage WHERE nomtable = '{0}'", Table);
                try
                {
                    Dictionary<string, string> dicMappage = new Dictionary<string, string>();
                    using (IDataReader dataReader = new DataZalvaren(dbCommand.ExecuteReader()))
                    {
                        while (dataReader.Read())
                        {
                            dicMappage.Add(dataReader.GetString(1), dataReader.GetString(0));
                        }
                    }

                    foreach (IMasseMappableObject masseMappableObject in Objs)
                    {
                        string no = masseMappableObject.GetNo(Champ);
                        if (no != "")
                        {
                            masseMappableObject.ChangeNo(Champ, this.RetourMapping(dicMappage, no));
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new UEG_Exception(ex, 16777219, new object[] { dbCommand.CommandText });
                }
            }
        }

        /// <summary>
        /// Same as the object version but works on the instance Table and returns a new list in
        /// input order; the input list itself is returned when the table needs no mapping.
        /// </summary>
        protected List<string> TraitementMasseMappage(List<string> Numeros)
        {
            lock (ObjSync)
            {
                if (this.ChargerMappage(Table))
                {
                    return Numeros;
                }
                IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
                dbCommand.CommandText = string.Format("SELECT rno_interne, vno_interne FROM mappage WHERE nomtable = '{0}'", Table);
                try
                {
                    Dictionary<string, string> dicMappage = new Dictionary<string, string>();
                    using (IDataReader dataReader = new DataZalvaren(dbCommand.ExecuteReader()))
                    {
                        while (dataReader.Read())
                        {
                            dicMappage.Add(dataReader.GetString(1), dataReader.GetString(0));
                        }
                    }
                    List<string> stringList = new List<string>();
                    foreach (string Numero in Numeros)
                    {
                        stringList.Add(this.RetourMapping(dicMappage, Numero));
                    }
                    return stringList;
                }
                catch (Exception ex)
                {
                    throw new UEG_Exception(ex, 16777219, new object[] { dbCommand.CommandText });
                }
            }
        }

        /// <summary>
        /// In-memory form of the chain walk. Example: with {"5":"9","9":"12"}, "5" gives "12"; with
        /// {"5":"9","9":"5"}, the walk reaches "5" a second time and throws.
        /// </summary>
        private string RetourMapping(Dictionary<string, string> dicMappage, string No)
        {
            HashSet<string> hNo = new HashSet<string>();
            while (dicMappage.ContainsKey(No))
            {
                if (!hNo.Add(No))
                {
                    throw new UEG_Exception(16777390, No);
                }
                No = dicMappage[No];
            }

            return No;
        }

        public object Clone() => AutoObject.StaticClone(this);

        public object Clone(Hashtable Analyse) => AutoObject.StaticClone(Analyse, this);

        /// <summary>
        /// For another instruction, it compares against a clone that carries this instance's id, so
        /// ids never make two instructions differ. Any other object is ordered by type name.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is Instruction)
            {
                Instruction instance = (Instruction)((Instruction)obj).Clone();
                instance._IdInsttruction = this._IdInsttruction;
                return AutoObject.StaticCompareTo(this, instance);
            }
            return this.GetType().ToString().CompareTo(obj.GetType().ToString());
        }

        public int CompareTo(Hashtable Analyse, object obj)
        {
            if (obj is Instruction)
            {
                Instruction instance = (Instruction)((Instruction)obj).Clone();
                instance._IdInsttruction = this._IdInsttruction;
                return AutoObject.StaticCompareTo(Analyse, this, instance);
            }
            return this.GetType().ToString().CompareTo(obj.GetType().ToString());
        }

        /// <summary>
        /// Builds the id index for the operation space on first use, from the operation's root
        /// instructions; after that it only looks ids up. An unknown id returns null because the
        /// missing-key exception is caught.
        /// </summary>
        protected internal Instruction _RechIdInst(uint IdInsttruction)
        {
            Instructions instructions = _DernierList();
            if (this._Operation._EspaceOperation._DicID == null)
            {
                this._Operation._EspaceOperation._DicID = new Dictionary<uint, Instruction>();
                this._ImplemanteDicID(instructions);
            }
            try
            {
                return this._Operation._EspaceOperation._DicID[IdInsttruction];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Depth-first walk; the first instruction seen with an id keeps it, and the children of a
        /// later duplicate are not visited.
        /// </summary>
        protected internal void _ImplemanteDicID(Instructions Instructions)
        {
            foreach (Instruction instruction in Instructions)
            {
                if (!this._Operation._EspaceOperation._DicID.ContainsKey(instruction.IdInsttruction))
                {
                    _Operation._EspaceOperation._DicID.Add(instruction.IdInsttruction, instruction);
                    if (instruction.Instructions.Count > 0)
                    {
                        this._ImplemanteDicID(instruction.Instructions);
                    }
                }
            }
        }

        protected internal Instructions _DernierList() => this._Operation.Instructions;

        /// <summary>
        /// Adds one key per distinct table in mappage for the current NUR and licence; the reader
        /// is closed in finally even if reading fails.
        /// </summary>
        protected void _RechercheMapping(Dictionary<string, bool> DicMapping)
        {
            IDbCommand dbCommand = this._Operation._SqlConnection.CreateCommand();
            dbCommand.CommandText = "SELECT DISTINCT nomtable FROM mappage";
            IDataReader dataReader = (IDataReader)null;
            try
            {
                dataReader = new DataZalvaren(dbCommand.ExecuteReader());
                while (dataReader.Read())
                {
                     var key = $"{dataReader.GetString(0)}-{NUR}-{_Operation._Environment.Daemon.Licence.LicenceID}";
                    if (!DicMapping.ContainsKey(key))
                    {
                        DicMapping.Add(key, true);
                    }
                }
            }
            finally
            {
                dataReader?.Close();
                dataReader = (IDataReader)null;
            }
        }

        /// <summary>
        /// Builds, without running them, one UPDATE per descendant relation whose name does not
        /// begin with "view" (any case). Each UPDATE replaces OldNo with NewNo in the first column
        /// of that relation's foreign key, e.g. "UPDATE ligne SET no_article = 'N' WHERE no_article
        /// = 'O'". An unknown table gives an empty list.
        /// </summary>
        public List<string> GenerationQuery(string table, string OldNo, string NewNo)
        {
            List<string> stringList = new List<string>();
            InfoTable infoTable = this._Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(table);
            if (infoTable != (InfoTable)null)
            {
                foreach (DescriptionRelation descriptionRelation in (CollectionBase)infoTable.RelationDescendante)
                {
                    if (descriptionRelation.Name.Length < 4 || descriptionRelation.Name.Substring(0, 4).ToLower() != "view")
                    {
                        InfoTable infoTable2 = this._Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(descriptionRelation.ForeignTable);
                        string str = string.Format("UPDATE {0} SET {1} = '{2}' WHERE {1} = '{3}'", descriptionRelation.ForeignTable, infoTable2.Champs[descriptionRelation.ForeignIndex[0]].Nom, NewNo?.Replace("'", "''"), OldNo?.Replace("'", "''"));
                        stringList.Add(str);
                    }
                }
            }
            return stringList;
        }

        /// <summary>
        /// Before queuing Ins under UpDate with the default key: when this instruction is a cascade
        /// that does not cascade, Ins is marked as a replicator instruction, and on a TLR daemon
        /// its cascade is stopped.
        /// </summary>
        protected void AddUpdate(IInstructionCascade Ins)
        {
            if (this is IInstructionCascade && !((IInstructionCascade)this).DoCascade())
            {
                Ins.SetReplicateurInstruction();
            }
            if (this._Operation._Environment.Daemon.IsTLR)
            {
                Ins.StopCascade();
            }

            this.AddDifferer(TagOperation.UpDate, Ins.GetInstruction());
        }

        /// <summary>
        /// Wraps one instruction in a collection; the inner call is made without MaxInstruction, so
        /// its default applies.
        /// </summary>
        protected void AddDifferer(
          TagOperation TagOperation,
          Instruction instruction,
          string Key = "",
          bool Unique = false,
          int MaxInstruction = 30)
        {
            Instructions Instructions = new Instructions();
            Instructions.Add(instruction);
            this.AddDifferer(TagOperation, Instructions, Key, Unique);
        }

        /// <summary>
        /// Queues instructions per tag and key. Empty input is ignored. With Unique, only the call
        /// that first creates a tag/key entry queues a job, and later calls are dropped. Otherwise
        /// instructions join the last job unless none exists or its count is above MaxInstruction.
        /// Example: with 30, a last job holding 30 is appended to and one holding 31 starts a new
        /// job.
        /// </summary>
        protected void AddDifferer(
          TagOperation TagOperation,
          Instructions instructions,
          string Key = "",
          bool Unique = false,
          int MaxInstruction = 30)
        {
            if (instructions.Count == 0)
            {
                return;
            }

            bool flag = false;
            if (!this._Operation._EspaceOperation._DicOperation.ContainsKey(TagOperation))
            {
                this._Operation._EspaceOperation._DicOperation.Add(TagOperation, new Dictionary<string, List<RepJob>>());
            }

            if (!this._Operation._EspaceOperation._DicOperation[TagOperation].ContainsKey(Key))
            {
                this._Operation._EspaceOperation._DicOperation[TagOperation].Add(Key, new List<RepJob>());
                flag = true;
            }

            if (Unique && !flag)
            {
                return;
            }

            int count = this._Operation._EspaceOperation._DicOperation[TagOperation][Key].Count;
            if ((Unique | (count == 0 || this._Operation._EspaceOperation._DicOperation[TagOperation][Key][count - 1].Instructions.Count > MaxInstruction)))
            {
                this._Operation._EspaceOperation._DicOperation[TagOperation][Key].Add(this.RepJobDif(TagOperation, instructions, Key));
                return;
            }

            this._Operation._EspaceOperation._DicOperation[TagOperation][Key][count - 1].Instructions.Add(instructions);
        }

        private RepJob RepJobDif(
          TagOperation TagOperation,
          Instruction Instruction,
          string Key)
        {
            Instructions Instructions = new Instructions();
            Instructions.Add(Instruction);
            return this.RepJobDif(TagOperation, Instructions, Key);
        }

        /// <summary>
        /// Every job is flagged ExportCreation with OA 0. Solde and PlanAchat use the Solde
        /// priority, ArticleInv uses Stock, and SoldeGenerationArticle targets a single-element
        /// No_Magasins holding Key with Gestion priority. Other tags inherit the operation's
        /// No_Magasins and Priority.
        /// </summary>
        private RepJob RepJobDif(
          TagOperation TagOperation,
          Instructions Instructions,
          string Key)
        {
            RepJob repJob = new RepJob(Instructions);
            repJob.F = RepCommon.OperationFlag.ExportCreation;
            switch (TagOperation)
            {
                case TagOperation.Solde:
                    repJob.No_Magasins = this._Operation.No_Magasins;
                    repJob.Priority = RepCommon.Constantes.RepPriorities.Solde;
                    break;
                case TagOperation.PlanAchat:
                    repJob.No_Magasins = this._Operation.No_Magasins;
                    repJob.Priority = RepCommon.Constantes.RepPriorities.Solde;
                    break;
                case TagOperation.ArticleInv:
                    repJob.No_Magasins = this._Operation.No_Magasins;
                    repJob.Priority = RepCommon.Constantes.RepPriorities.Stock;
                    break;
                case TagOperation.SoldeGenerationArticle:
                    repJob.No_Magasins = new string[1] { Key };
                    repJob.Priority = RepCommon.Constantes.RepPriorities.Gestion;
                    break;
                default:
                    repJob.No_Magasins = this._Operation.No_Magasins;
                    repJob.Priority = this._Operation.Priority;
                    break;
            }
            repJob.OA = 0UL;
            return repJob;
        }

        /// <summary>
        /// Uses the Operation passed in, not _Operation, so it works before _InitEnvironement.
        /// </summary>
        protected ContexteReplicateur GetContexteMetier(Operation Operation)
        {
            return new ContexteReplicateur(Operation._OperationProgressTraitment, Operation.Environment, Operation._SqlConnection);
        }
    }
}
