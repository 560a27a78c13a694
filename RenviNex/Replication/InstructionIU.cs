/*
 * Provides the shared logic of replication instructions that carry column values (Fields) for one
 * table. The logic derives key metadata for that table from the schema, asks the database whether
 * rows match the unique keys and which internal number they carry, and allocates new internal
 * numbers. _InitEnvironement must run before the key lookups, because it fills _ChampUnique,
 * _ChampControl and _TableLien from a static cache keyed by table, NUR and licence. CalNoInterne
 * hands out numbers from a static per-table cache guarded by ObjSyncMaxNoInterne; the cache is
 * seeded from the table itself and from maxtable, and each result is recorded in the operation's
 * _DicInfoTableMax. Field holds one column value as text and renders it as an SQL literal or
 * condition.
 */
#pragma warning disable CS0414
#pragma warning disable CS8602

using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Resources;
using System.Globalization;

using logger;
using TemplateObjet;

using static RenviNex.Replication.NoReturns;
using RepCommon;


using RenviNex.ControlCle;

namespace RenviNex.Replication
{
#pragma warning disable CS8625
    #region InstructionIU
    /// <summary>
    /// Base for instructions that carry Field values for _Table. The key members marked
    /// NonSerialized are not written out, so an instance read back from a stream needs
    /// _InitEnvironement again before the unique-key or control-key methods see any keys.
    /// </summary>
    [Serializable]
    public abstract class InstructionIU : Instruction
    {
        /// <summary>
        /// Guards _ListeH and the whole body of CalNoInterne and PreLoadMaxNoInterne. It is a lock
        /// separate from ObjSync, which guards _DicDonneeBase. The nested Get/SetMaxNoInterne calls
        /// take it again on the same thread, which Monitor allows.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private static readonly object ObjSyncMaxNoInterne = new object();
        /// <summary>
        /// Last internal number handed out per "table-NUR-licence" key. A missing entry reads as 0,
        /// and CalNoInterne takes 0 to mean the maximum has never been computed.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private static Dictionary<string, long> _ListeH = new Dictionary<string, long>();
        /// <summary>
        /// Names of the tables reached through downward relations, excluding names containing
        /// "view_". _WarpNoInterne rewrites the internal-number column in each of them.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected Cle _TableLien = new Cle();
        /// <summary>
        /// Pairs of [column, table]: the internal-number column with this table when the primary
        /// key has a single column, plus each upward relation's first column with its foreign
        /// table. _ChangeNumeroKey reads items 0 and 1 of each pair.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected Cles _ChampControl = new Cles();
        /// <summary>
        /// Column sets of the unique indexes, plus the primary key when it spans several columns.
        /// Each set may carry a Contrainte, checked against _Fields, that must hold for the key to
        /// apply.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected Cles _ChampUnique = new Cles();
        protected bool _ForceUpdateMaster = false;
        /// <summary>
        /// Serialized as element "Fm"; because the default is false, a false value is omitted from
        /// the XML.
        /// </summary>
        [XmlElement("Fm")]
        [DefaultValue(false)]
        public bool ForceUpdateMaster
        {
            get { return _ForceUpdateMaster; }
            set { _ForceUpdateMaster = value; }
        }
        protected Fields _Fields = new Fields();
        /// <summary>
        /// Serialized as array "Fs" with one "Fd" item per field. The property has no setter, so
        /// the serializer adds items to the existing list.
        /// </summary>
        [XmlArrayItem("Fd")]
        [XmlArray("Fs")]
        public Fields Fields
        {
            get { return _Fields; }
        }
        // dictionnaire _DicDonneeBase
        // clé => table-NUR-licenceId
        // valeur => _DonneeBase
        private class _DonneeBase
        {
            public Cle TableLien;
            public Cles ChampControl;
            public Cles ChampUnique;

        }
        /// <summary>
        /// Caches the metadata built by _InitEnvironement so the schema is read once per
        /// table/NUR/licence. The cached Cles and Cle objects are assigned by reference to every
        /// instance with that key, so changing one instance's lists changes them for all.
        /// </summary>
        private static Dictionary<string, _DonneeBase> _DicDonneeBase = new Dictionary<string, _DonneeBase>();
        /// <summary>
        /// Empties both static caches, each under its own lock. Afterwards the next
        /// _InitEnvironement reads the schema again, and the next CalNoInterne queries the table
        /// and maxtable again.
        /// </summary>
        public static void ClearBuffer()
        {
            lock (ObjSync)
            {
                _DicDonneeBase.Clear();
            }
            lock (ObjSyncMaxNoInterne)
            {
                _ListeH.Clear();
            }
        }
        #region constructeur
        public InstructionIU()
       : base()
        {
        }

        public InstructionIU(string table, params Field[] fields)
       : base(table)
        {
            // A null array leaves the field list empty rather than throwing.
            if (fields != null)
                _Fields.Add(fields);
        }

        public InstructionIU(string table, Fields fields)
       : base(table)
        {
            // Each field is added one by one, so the new instruction holds the same Field objects
            // as the source list, not copies of them.
            if (fields != null)
            {
                foreach (Field Field in fields)
                    _Fields.Add(Field);
            }
        }
        #endregion
        /// <summary>
        /// Appends each field after the base text, e.g. "..., Champs ([nom =  x][qte =  2])", with
        /// two spaces after each "=".
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append(base.ToString());
            buffer.Append(", Champs (");
            foreach (Field info in _Fields)
                buffer.AppendFormat("[{0} =  {1}]", info.Champ, info.Value);
            buffer.Append(")");
            return buffer.ToString();
        }

        /// <summary>
        /// Two instructions are equal when AutoObject.StaticCompareTo returns 0 for them; any other
        /// result means they differ.
        /// </summary>
        public override bool CompareTo(Instruction Instr)
        {
            return AutoObject.StaticCompareTo(this, Instr) == 0;
        }

        /// <summary>
        /// Runs one count query per unique key that SqlKey can fully build, and returns true as
        /// soon as one key matches a row. Keys whose constraint fails or whose values are
        /// incomplete are skipped. With no unique keys, the result is false without any query.
        /// </summary>
        protected virtual bool _ExistChampUnique()
        {
            string RequeteGenere = "";
            try
            {
                foreach (Cle cle in _ChampUnique)
                {
                    StringBuilder where = new StringBuilder();
                    if (SqlKey(where, cle))
                    {
                        where = where.Remove(where.Length - 5, 5);
                        // The where clause was built as "col= v AND col2= w AND "; the
                        // five-character trailing " AND " is cut off before it is used.
                        IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();
                        RequeteGenere = string.Format("SELECT count(*) FROM {0} WHERE {1}", _Table, where.ToString());
                        pObjCommand.CommandText = RequeteGenere;
                        // ExecuteScalar returns the count; the first key matching at least one row
                        // ends the loop, and the remaining keys are not queried.
                        if (Convert.ToInt64(pObjCommand.ExecuteScalar()) > 0)
                            return true;
                    }

                }
            }
            catch (Exception p)
            {
                // Any failure, including one thrown while a key is checked, is rethrown as
                // UEG_Exception with the last generated query text; that text is empty if no query
                // was built yet.
                throw new UEG_Exception(p, 16777219, RequeteGenere);
            }
            return false;
        }

        /// <summary>
        /// Appends "column&lt;condition&gt; AND " to where for each column of the key, and returns
        /// false when the key cannot be used. A key with no columns throws. A key is rejected when
        /// its Contrainte is not met, or when a column is missing from _Fields, is a "no_" column
        /// with an empty value, or holds "%nil%". On false, where may already hold part of the
        /// clause, so callers discard it.
        /// </summary>
        protected bool SqlKey(StringBuilder where, Cle key)
        {
            if (key.Count == 0)
                throw new UEG_Exception(16777349, _Table);

            if (key.Contrainte != "")
            {
                // The constraint is evaluated by ControleurCle against the current field values;
                // when it is not met, the key does not apply to this instruction.
                if (!ControleurCle.New(key.Contrainte, _Fields).Verifie())
                    return false;
            }
            var keyHasValue = true;
            foreach (string value in key)
            {
                Field nField = _Fields.ReturnObject(value);
                // An empty "no_" column counts as having no value, while an empty value in any
                // other column is kept and compared as an empty string.
                if (
                   nField == null ||
                   (value.IndexOf("no_") == 0 && nField.Value == "") ||
                   nField.Value == "%nil%")
                {
                    keyHasValue = false;

                    break;
                }
                where.Append(value);
                where.Append(nField.SafeValue(_Operation._Environment, _Operation._SqlConnection, true));
                where.Append(" AND ");
            }

            return keyHasValue;
        }

        /// <summary>
        /// Variant of the unique-key test. When Control is true, it behaves like SqlKey and queries
        /// only fully valued keys. When Control is false, every key whose constraint holds is
        /// queried, and absent columns are compared to an empty string.
        /// </summary>
        protected virtual bool _ExistChampUnique(bool Control)
        {
            string RequeteGenere = "";
            try
            {
                foreach (Cle cle in _ChampUnique)
                {
                    if (cle.Count == 0)
                        throw new UEG_Exception(16777349, _Table);
                    if (cle.Contrainte != "")
                    {
                        if (!ControleurCle.New(cle.Contrainte, _Fields).Verifie())
                            continue;
                    }
                    IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();
                    StringBuilder where = new StringBuilder();
                    // ok starts as Control, so with Control false it stays false; the query still
                    // runs through the "!Control" test below.
                    bool ok = Control;
                    foreach (string value in cle)
                    {
                        Field nField = _Fields.ReturnObject(value);
                        ok = ok && (nField != null
                                && (value.IndexOf("no_") != 0 || nField.Value != "")
                                && nField.Value != "%nil%");
                        // An absent column becomes an empty Field, so with Control false the
                        // clause reads "col= ''" for it instead of being dropped.
                        if (nField == null)
                            nField = new Field(value, "");

                        where.Append(value);
                        where.Append(nField.SafeValue(_Operation._Environment, _Operation._SqlConnection, true));
                        where.Append(" AND ");
                    }
                    // Only reached with a non-empty where, since a key with no columns has already
                    // thrown, so cutting the last five characters is always valid here.
                    if (ok || !Control)
                    {
                        where = where.Remove(where.Length - 5, 5);
                        RequeteGenere = string.Format("SELECT count(*) FROM {0} WHERE {1}", _Table, where.ToString());
                        pObjCommand.CommandText = RequeteGenere;
                        if (Convert.ToInt64(pObjCommand.ExecuteScalar()) > 0)
                            return true;
                    }
                }
            }
            catch (Exception p)
            {
                throw new UEG_Exception(p, 16777219, RequeteGenere);
            }
            return false;
        }

        /// <summary>
        /// Looks up the internal number of the row matching unique key listKey. The method falls
        /// back to the instruction's own internal-number value when there are no unique keys, when
        /// the key's constraint fails, or when a key column has no usable value. listKey must be a
        /// valid index into _ChampUnique.
        /// </summary>
        protected virtual string _ReturnChampUnique(int listKey)
        {
            string NoInterne = "";
            IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();
            try
            {

                StringBuilder Where = new StringBuilder();
                if (_ChampUnique.Count > 0)
                {
                    Cle cle = _ChampUnique[listKey];
                    if (cle.Count == 0)
                        throw new UEG_Exception(16777349, _Table);

                    if (cle.Contrainte != "")
                    {
                        // When the constraint is not met, the key is not used; the value already
                        // held in the instruction's own internal-number field is returned without
                        // a query.
                        if (!ControleurCle.New(cle.Contrainte, _Fields).Verifie())
                            return this.Fields.ReturnObject(_ChampInterne).Value;
                    }

                    var keyHasValue = true;
                    foreach (string value in cle)
                    {
                        Field nField = _Fields.ReturnObject(value);
                        if (
                           nField == null ||
                           (value.IndexOf("no_") == 0 && nField.Value == "") ||
                           nField.Value == "%nil%")
                        {
                            keyHasValue = false;

                            break;
                        }
                        Where.Append(value);
                        // Here the condition text comes from Fields.SafeValueChamp by column name,
                        // rather than from the Field object found above.
                        Where.Append(_Fields.SafeValueChamp(value, _Operation._Environment, _Operation._SqlConnection, true));
                        Where.Append(" AND ");
                    }
                    if (!keyHasValue)
                        return this.Fields.ReturnObject(_ChampInterne).Value;

                    Where = Where.Remove(Where.Length - 5, 5);
                }
                else
                   return this.Fields.ReturnObject(_ChampInterne).Value;


                // The query is "SELECT <internal column> FROM table WHERE key=…". If no row
                // matches, ExecuteScalar gives null and the method returns "".
                pObjCommand.CommandText =
                    string.Format("SELECT {0} FROM {1} WHERE {2}", _ChampInterne, _Table, Where.ToString());
                object result = pObjCommand.ExecuteScalar();
                if (result != null)
                    NoInterne = result.ToString();

            }
            catch (Exception p)
            {
                throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
            }
            return NoInterne;
        }

        /// <summary>
        /// Same lookup for an explicit list of columns. An empty list, or any column without a
        /// usable value, returns "" without querying. The "no_" test here reads the field's own
        /// Champ name.
        /// </summary>
        protected virtual string _ReturnChampUnique(string[] Fields)
        {

            IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();
            string NoInterne = "";
            try
            {

                if (Fields.Length == 0)
                    return "";
                StringBuilder Where = new StringBuilder();
                var keyHasValue = true;
                foreach (string value in Fields)
                {
                    Field nField = _Fields.ReturnObject(value);
                    if (
                           nField == null ||
                           (nField.Champ.IndexOf("no_") == 0 && nField.Value == "") ||
                           nField.Value == "%nil%")
                    {
                        keyHasValue = false;

                        break;
                    }
                    Where.Append(value);
                    Where.Append(_Fields.SafeValueChamp(value, _Operation._Environment, _Operation._SqlConnection, true));
                    Where.Append(" AND ");
                }
                if (!keyHasValue)
                    return NoInterne;

                if (Where.Length > 0)
                    Where = Where.Remove(Where.Length - 5, 5);

                pObjCommand.CommandText =
                    string.Format("SELECT {0} FROM {1} WHERE {2}", _ChampInterne, _Table, Where.ToString());
                object result = pObjCommand.ExecuteScalar();
                if (result != null)
                    NoInterne = result.ToString();

            }
            catch (Exception p)
            {
                throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
            }
            return NoInterne;

        }
        /// <summary>
        /// Reads the row matching unique key listKey, or, if the key cannot be used, the row whose
        /// internal number equals the instruction's own. It selects every column named in PFields
        /// plus the internal-number column, and appends the row's values to PFields as new Field
        /// entries. The return value is the internal number read, or "" when no row is found.
        /// </summary>
        protected virtual string _ReturnChampUnique(int listKey, ref Fields PFields)
        {
            IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();
            string NoInterne = "";
            try
            {

                StringBuilder BufferWhere = new StringBuilder();
                if (_ChampUnique.Count > 0)
                {
                    Cle cle = _ChampUnique[listKey];
                    if (cle.Count == 0)
                        throw new UEG_Exception(16777349, _Table);
                    var keyHasValue = true;
                    foreach (string value in cle)
                    {
                        Field nField = _Fields.ReturnObject(value);
                        if (
                           nField == null ||
                           (nField.Champ.IndexOf("no_") == 0 && nField.Value == "") ||
                           nField.Value == "%nil%")
                        {
                            keyHasValue = false;

                            break;
                        }
                        BufferWhere.Append(value);
                        BufferWhere.Append(_Fields.SafeValueChamp(value, _Operation._Environment, _Operation._SqlConnection, true));
                        BufferWhere.Append(" AND ");
                    }

                    // Unlike the int-only overload, the constraint is checked after the clause is
                    // built, and a failed constraint switches to the internal-number fallback
                    // instead of returning early.
                    if (cle.Contrainte != "")
                    {
                        if (!ControleurCle.New(cle.Contrainte, _Fields).Verifie())
                            keyHasValue = false;
                    }

                    if (!keyHasValue)
                    {
                        BufferWhere = new StringBuilder();
                        // The fallback condition compares the internal column to this
                        // instruction's value, e.g. "<internal column>= 42".
                        BufferWhere.AppendFormat("{0}{1}", _ChampInterne, _Fields.SafeValueChamp(_ChampInterne, _Operation._Environment, _Operation._SqlConnection, true));
                    }
                    else
                    {
                        if (BufferWhere.Length > 0)
                            BufferWhere = BufferWhere.Remove(BufferWhere.Length - 5, 5);
                    }
                }
                else
                {
                    BufferWhere.AppendFormat("{0}{1}", _ChampInterne, _Fields.SafeValueChamp(_ChampInterne, _Operation._Environment, _Operation._SqlConnection, true));
                }
                StringBuilder BufferField = new StringBuilder();
                // An empty internal-number entry is added so that the column appears in the select
                // list below.
                PFields.Add(new Field(_ChampInterne, ""));
                foreach (Field info in PFields)
                {
                    BufferField.Append(", ");
                    BufferField.Append(info.Champ);
                }
                // The column list is built as ", a, b, c" and Substring(2) drops the leading
                // comma, giving "SELECT a, b, c FROM t WHERE …".
                pObjCommand.CommandText =
                    string.Format("SELECT {2} FROM {0} WHERE {1}", _Table, BufferWhere.ToString(), BufferField.ToString().Substring(2));

                // The reader is closed in the finally block even when reading a value throws.
                IDataReader pObjReader = new DataZalvaren(pObjCommand.ExecuteReader());
                try
                {
                    // Only the first row is read; when no row matches, PFields gets no values and
                    // the method returns "".
                    if (pObjReader.Read())
                    {


                        for (int i = 0; i < pObjReader.FieldCount; i++)
                        {
                            // Column names are lowercased to match Field.Champ, which its
                            // constructor lowercases, and to compare with the internal column's
                            // name.
                            string NomChamp = pObjReader.GetName(i).ToLower();
                            if (NomChamp == _ChampInterne)
                                NoInterne = pObjReader.GetString(i);

                            // Decimal and DateTime values go through the typed Field constructors,
                            // which format them for SQL. Other types are read with GetString, and
                            // DBNull becomes "%nil%".
                            if (!pObjReader.IsDBNull(i))
                            {
                                object ojbVal = pObjReader.GetValue(i);
                                if (ojbVal is decimal)
                                    PFields.Add(new Field(NomChamp, (decimal)ojbVal));
                                else if (ojbVal is DateTime)
                                    PFields.Add(new Field(NomChamp, (DateTime)ojbVal));
                                else
                                    PFields.Add(new Field(NomChamp, pObjReader.GetString(i)));
                            }
                            else
                                PFields.Add(new Field(NomChamp, "%nil%"));
                        }

                    }
                }
                finally
                {
                    pObjReader.Close();
                }

            }
            catch (Exception p)
            {
                throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
            }
            return NoInterne;
        }

        /// <summary>
        /// Returns the internal number found through the first unique key and checks it against
        /// every other key. If another key finds a different, non-empty number, the row is
        /// ambiguous and UEG_Exception 16777224 is thrown. With no unique keys, the result is the
        /// instruction's own internal-number value.
        /// </summary>
        protected virtual string _ReturnChampUnique()
        {
            string NoInterne = _ReturnChampUnique(0);
            for (int i = 1; i < _ChampUnique.Count; i++)
            {
                string NoInterneCourant = _ReturnChampUnique(i);
                if (NoInterne != NoInterneCourant && NoInterneCourant != "")
                    throw new UEG_Exception(16777224);
            }
            return NoInterne;
        }

        /// <summary>
        /// Same agreement check as the parameterless version, but the first key also fills PFields
        /// with the matched row's values. The other keys are checked by number only.
        /// </summary>
        protected virtual string _ReturnChampUnique(ref Fields PFields)
        {
            string NoInterne = _ReturnChampUnique(0, ref PFields);
            for (int i = 1; i < _ChampUnique.Count; i++)
            {
                string NoInterneCourant = _ReturnChampUnique(i);
                if (NoInterne != NoInterneCourant && NoInterneCourant != "")
                    throw new UEG_Exception(16777224);
            }

            return NoInterne;
        }

        /// <summary>
        /// No lookup is possible when the name of the internal-number column is empty or "%nil%".
        /// Otherwise the decision goes to the overload that takes the instruction's own
        /// internal-number value.
        /// </summary>
        protected virtual bool _Exist()
        {
            if (_ChampInterne == "" || _ChampInterne == "%nil%")
                return false;
            return _Exist(this.Fields.ValeurChamp(_ChampInterne));
        }

        [Obsolete]
        protected virtual void _ForceNoInterne(string NoInterne)
        {
            // Passes the number first to child instructions, then to linked instructions.
            _ForceNoInterneEnfant(NoInterne);

            _ForceNoInterneLien(NoInterne);
        }

        [Obsolete]
        protected virtual void _ForceNoInterneEnfant(string NoInterne)
        {
            // Gives each child InstructionIU a field carrying NoInterne, but only when the schema
            // shows that the child's table has the internal-number column.
            if (Instructions.Count == 0)
                return;

            foreach (Instruction instruct in Instructions)
            {
                if (instruct is InstructionIU)
                {
                    InfoTable infoTable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(instruct.Table);
                    if (infoTable != null && infoTable.Champs.ReturnObject(_ChampInterne) != null)
                        ((InstructionIU)instruct).Fields.Add(new Field(_ChampInterne,
                                                                        NoInterne));
                }
            }
        }

        [Obsolete]
        protected virtual void _ForceNoInterneLien(string NoInterne)
        {
            if (Liens.Count == 0)
                return;

            // Liens holds instruction ids; each is resolved with _RechIdInst, and ids that resolve
            // to null are skipped.
            foreach (uint Id in Liens)
            {
                Instruction refInst = _RechIdInst(Id);
                if (refInst != null)
                {
                    InfoTable infoTable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(refInst.Table);
                    if (infoTable != null && infoTable.Champs.ReturnObject(_ChampInterne) != null)
                        ((InstructionIU)refInst).Fields.Add(new Field(_ChampInterne,
                                                                        NoInterne));
                }
            }
        }
        /// <summary>
        /// Brings each control column in line with the local numbering. A present value other than
        /// "" or "%nil%" is passed to _ReturnRNoInterne with the column and its table, and a field
        /// with the returned number is added when it differs. An empty value becomes "%nil%". A
        /// column absent from _Fields, or an instruction of TypeInstruction.None, is left
        /// unchanged.
        /// </summary>
        protected virtual void _ChangeNumeroKey()
        {
            if (TypeInstruction == TypeInstruction.None)
                return;
            foreach (Cle ChampInfo in _ChampControl)
            {
                string NoInterne = _Fields.ValeurChampNull(ChampInfo[0]);
                if (NoInterne != null)
                {
                    if (NoInterne != "" && NoInterne != "%nil%")
                    {
                        string NoInterneCourant = _ReturnRNoInterne(ChampInfo[0], NoInterne, ChampInfo[1], null);
                        if (NoInterneCourant != NoInterne)
                            _Fields.Add(new Field(ChampInfo[0], NoInterneCourant));
                    }
                    else if (NoInterne == "")
                    {
                        _Fields.Add(new Field(ChampInfo[0], "%nil%"));
                    }
                }

            }
        }
        /// <summary>
        /// Builds the key metadata for _Table once per table, NUR and licence, under ObjSync, and
        /// points this instance's key lists at the cached objects. The base initialisation runs
        /// first because _Operation is read below.
        /// </summary>
        protected override void _InitEnvironement(Operation Operation)
        {
            base._InitEnvironement(Operation);

            lock (ObjSync)
            {
                // Example key: table "client", NUR 3 and licence L give "client-3-L"; the same
                // format is used for _ListeH.
                string CleDic = _Table + "-" + NUR + "-" + Operation._Environment.Daemon.Licence.LicenceID;
                if (!_DicDonneeBase.ContainsKey(CleDic))
                {
                    InfoTable infoTable = _Operation._Environment.Daemon.SqlPool.BaseSchema.ReturnObject(_Table);
                    Cles ChampUnique = new Cles();

                    // Every unique index becomes a key, except a single-column index on the
                    // internal-number column, which GetKey rejects.
                    foreach (DescriptionCle index in infoTable.Index)
                    {
                        if (index.Unique)
                            AddKey(ChampUnique, index, infoTable);
                    }
                    Cles ChampsControl = new Cles();
                    // A composite primary key is treated as one more unique key. A single-column
                    // primary key instead becomes a control pair of the internal-number column and
                    // this table.
                    if (infoTable.ClePrimaire.Index.Length > 1)
                        AddKey(ChampUnique, infoTable.ClePrimaire, infoTable);
                    else
                        ChampsControl.Add(new Cle(new string[] { _ChampInterne, _Table }));

                    foreach (DescriptionRelation relation in infoTable.RelationMontante)
                    {
                        // Relations whose foreign table name contains "view_", in any case, are
                        // ignored both here and for _TableLien.
                        if (relation.ForeignTable.ToLower().IndexOf("view_") < 0)
                            ChampsControl.Add(new Cle(new string[] { infoTable.Champs[relation.Index[0]].Nom, relation.ForeignTable }));
                    }

                    Cle TableLien = new Cle();
                    foreach (DescriptionRelation relation in infoTable.RelationDescendante)
                    {
                        if (relation.ForeignTable.ToLower().IndexOf("view_") < 0)
                            TableLien.Add(relation.ForeignTable);
                    }

                    _DonneeBase _db = new _DonneeBase();

                    _db.ChampControl = ChampsControl;
                    _db.ChampUnique = ChampUnique;
                    _db.TableLien = TableLien;

                    // The new entry is added before the instance fields are set, still inside the
                    // lock, so another thread with the same key will reuse these same objects.
                    _DicDonneeBase.Add(CleDic, _db);
                    _ChampControl = ChampsControl;
                    _ChampUnique = ChampUnique;
                    _TableLien = TableLien;

                }
                else
                {
                    _DonneeBase _db = _DicDonneeBase[CleDic];
                    _ChampControl = _db.ChampControl;
                    _ChampUnique = _db.ChampUnique;
                    _TableLien = _db.TableLien;
                }
            }
        }

        private void AddKey(Cles ChampUnique, DescriptionCle descriptionCle, InfoTable infotable)
        {
            // Keys that GetKey rejects (null) are not added.
            var key = GetKey(descriptionCle, infotable);
            if (key != null)
                ChampUnique.Add(key);

        }

        /// <summary>
        /// Maps the index's column positions to column names and keeps the index constraint. With
        /// NotPimaire true, a key consisting only of the internal-number column is rejected with
        /// null.
        /// </summary>
        protected Cle GetKey(DescriptionCle descriptionCle, InfoTable infotable, bool NotPimaire = true)
        {
            try
            {
                string[] keyString = new string[descriptionCle.Index.Length];
                int index = 0;
                foreach (int keyIndex in descriptionCle.Index)
                {
                    keyString[index] = infotable.Champs[keyIndex].Nom;
                    index++;
                }
                if (NotPimaire && keyString.Length == 1 && keyString[0].ToLower() == _ChampInterne)
                    return null;
                return new Cle(keyString, descriptionCle.Contrainte);
            }
            catch
            {
                // Any failure while building the key, such as a column position missing from
                // Champs, also yields null, so that index is silently left out.
                return null;
            }
        }
        /// <summary>
        /// Moves every reference from OldNo to NewNo in the linked tables, then deletes the row
        /// numbered OldNo from _Table. The updates run before the delete so the linked rows are
        /// repointed before the row they referenced disappears.
        /// </summary>
        protected void _WarpNoInterne(string OldNo, string NewNo)
        {
            IDbCommand SqlCommand = _Operation._SqlConnection.CreateCommand();
            foreach (string tableLien in _TableLien)
            {
                _Operation._OperationProgressTraitment.Logs.Debug("Changement du numéro {0} liant la table {2} à la table {3} en numéro {1}", OldNo, NewNo, Table, tableLien);

                // Both numbers are quoted and passed through StringSQL.AddSlash, e.g. "UPDATE
                // commande SET <internal column> = '5' WHERE <internal column> = '7'".
                SqlCommand.CommandText = string.Format("UPDATE {0} SET {1} = '{2}' WHERE {1} = '{3}'",
                    tableLien, _ChampInterne, StringSQL.AddSlash(NewNo), StringSQL.AddSlash(OldNo));
                SqlCommand.ExecuteNonQuery();
            }
            _Operation._OperationProgressTraitment.Logs.Debug("Supprime le numéro {0} de la table {1}", OldNo, _Table);
            SqlCommand.CommandText = string.Format("DELETE FROM {0} WHERE {1} = '{2}'",
                   _Table, _ChampInterne, StringSQL.AddSlash(OldNo));
            SqlCommand.ExecuteNonQuery();
        }
        #region no interne
        /// <summary>
        /// Retourne la valeur maximale localement
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="LicenceID"></param>
        /// <param name="NUR"></param>
        public static long GetMaxNoInterne(string Table, string LicenceID, int NUR)
        {
            lock (ObjSyncMaxNoInterne)
            {
                // The key uses the same "table-NUR-licence" format as SetMaxNoInterne, so reads
                // and writes meet. A missing key returns 0.
                string GUID = Table + "-" + NUR + "-" + LicenceID;
                if (_ListeH.ContainsKey(GUID))
                    return _ListeH[GUID];
                else
                    return 0;
            }
        }

        /// <summary>
        /// Retourne la valeur maximale localement 
        /// </summary>
        protected virtual long GetMaxNoInterne()
        {
            return GetMaxNoInterne(_Table, _Operation._Environment.Daemon.Licence.LicenceID, NUR);
        }

        /// <summary>
        /// Définit la valeur maximale localement 
        /// </summary>
        protected virtual void SetMaxNoInterne(long value)
        {
            // The static overload takes NUR before LicenceID, in the reverse order from
            // GetMaxNoInterne.
            SetMaxNoInterne(value, _Table, NUR, _Operation._Environment.Daemon.Licence.LicenceID);
        }

        /// <summary>
        /// Définit la valeur maximale localement 
        /// </summary>
        protected static void SetMaxNoInterne(long value, string Table, int NUR, string LicenceID)
        {
            // Creates the entry or overwrites it, so the last value set wins.
            lock (ObjSyncMaxNoInterne)
            {
                string GUID = Table + "-" + NUR + "-" + LicenceID;
                if (_ListeH.ContainsKey(GUID))
                    _ListeH[GUID] = value;
                else
                    _ListeH.Add(GUID, value);
            }
        }

        /// <summary>
        /// Incrémente le numéro interne + le NUR
        /// </summary>
        public long IncNoInterne(long NoInterne)
        {
            // Clears the masked part, then adds 16384 and NUR. For example, a previous value of
            // 32771 whose masked part clears to 32768, with NUR 3, gives 32768 + 16384 + 3 =
            // 49155. The masked part of the result equals NUR only when NUR and 16384 fall inside
            // and outside the mask respectively.
            return (NoInterne & ~ConstantesTechniques.MaskNoInterne) + 16384L + NUR;
        }

        /// <summary>
        /// Requete le max du numéro interne inscrit dans la table max et la table concerné
        /// </summary>
        public static long PreLoadMaxNoInterne(IDbConnection SqlConnection,
                                       string Table,
                                       string NoInterneField,
                                       string LicenceID,
                                       int NUR)
        {
            // Computes the current maximum internal number for one NUR and caches it, under the
            // same lock as CalNoInterne. The result is the larger of the table's own maximum and
            // maxtable's value. A maxtable value generated by another NUR throws 16777218, and a
            // result of 0 throws.
            lock (ObjSyncMaxNoInterne)
            {
                IDbCommand pObjCommand = SqlConnection.CreateCommand();
                long value = 0;
                long MaxTable = 0;
                int nbenreg = 0;
                try
                {
                    // CommandTimeout is in seconds, so the maximum query may run up to three
                    // hours.
                    pObjCommand.CommandTimeout = 10800;
                    // Only rows whose masked part equals NUR are considered. The result is the
                    // largest unmasked part plus NUR, or just NUR when no row matches, so an empty
                    // table gives NUR.
                    pObjCommand.CommandText = string.Format("SELECT CASE WHEN max({1} & ~{0}) + {2} is null THEN {2} ELSE max({1} & ~{0})+ {2} END FROM {3} WHERE {1} & {0} = {2}",
                        ConstantesTechniques.MaskNoInterne, NoInterneField, NUR, Table);
                    value = Convert.ToInt64(pObjCommand.ExecuteScalar());

                    pObjCommand.CommandText = string.Format("SELECT max_no_interne FROM maxtable WHERE NomTable = '{0}'", StringSQL.AddSlash(Table));
                    IDataReader pObjReader = new DataZalvaren(pObjCommand.ExecuteReader());
                    try
                    {
                        // If maxtable has several rows for the table, the last one read is kept.
                        while (pObjReader.Read())
                        {
                            // lit la valeur
                            MaxTable = pObjReader.GetInt64(0);
                            nbenreg++;
                        }
                    }
                    catch (Exception p)
                    {
                        throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
                    }
                    finally
                    {
                        pObjReader.Close();
                    }
                }
                catch (Exception p)
                {                  
                    throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
                }

                // vérifie si c'est bien le nur qui a généré le max_no_interne
                if (((MaxTable & ConstantesTechniques.MaskNoInterne) != NUR) && (MaxTable != 0))
                    throw new UEG_Exception(16777218, NUR, (MaxTable & ConstantesTechniques.MaskNoInterne), MaxTable);

                // prends le max des deux
                if (value < MaxTable)
                    value = MaxTable;

                // The value is cached before the zero check, so a 0 result is stored and then
                // thrown.
                SetMaxNoInterne(value, Table, NUR, LicenceID);
                if (value == 0)
                    throw new UEG_Exception(16777219, "no_interne = 0");

                return value;
            }
        }

        /// <summary>
        /// Calcule le numéro interne à la volée 
        /// </summary>
        public long CalNoInterne()
        {
            // Returns a new internal number for _Table and records it both in the static cache and
            // in the operation's _DicInfoTableMax. On the first call per key, the starting maximum
            // is read like PreLoadMaxNoInterne. The whole computation runs under
            // ObjSyncMaxNoInterne, so two threads cannot receive the same number from this
            // process.
            lock (ObjSyncMaxNoInterne)
            {
                IDbCommand pObjCommand = _Operation._SqlConnection.CreateCommand();

                //récupération dans le cache du numéro
                long value = GetMaxNoInterne();

                // si le max n'a jamais été calculé !
                if (value == 0)
                {
                    // step starts as the table maximum for this NUR, or NUR alone when none
                    // exists, via COALESCE; it is raised to maxtable's value when that is larger.
                    long step = 0;
                    long MaxTable = 0;
                    int nbenreg = 0;
                    try
                    {
                        pObjCommand.CommandTimeout = 10800;
                        pObjCommand.CommandText = string.Format("SELECT COALESCE(MAX({1} & ~{0}), 0) + {2} FROM {3} WHERE {1} & {0} = {2}",
                            ConstantesTechniques.MaskNoInterne, _ChampInterne, NUR, _Table);
                        step = Convert.ToInt64(pObjCommand.ExecuteScalar());

                        pObjCommand.CommandText = string.Format("SELECT max_no_interne FROM maxtable WHERE NomTable = '{0}'", StringSQL.AddSlash(_Table));
                        IDataReader pObjReader = new DataZalvaren(pObjCommand.ExecuteReader());
                        try
                        {
                            while (pObjReader.Read())
                            {
                                // lit la valeur
                                MaxTable = pObjReader.GetInt64(0);
                                nbenreg++;
                            }
                        }
                        catch (Exception p)
                        {
                            throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
                        }
                        finally
                        {
                            pObjReader.Close();
                        }

                    }
                    catch (Exception p)
                    {
                        throw new UEG_Exception(p, 16777219, pObjCommand.CommandText);
                    }

                    // vérifie si c'est bien le nur qui a généré le max_no_interne
                    if (((MaxTable & ConstantesTechniques.MaskNoInterne) != NUR) && (MaxTable != 0))
                        throw new UEG_Exception(16777218, NUR, (MaxTable & ConstantesTechniques.MaskNoInterne), MaxTable);

                    // prends le max des deux
                    if (step < MaxTable)
                        step = MaxTable;

                    value = step;

                    // When maxtable has no row for the table, the entry is marked Insert = true
                    // with the starting maximum. This tells later processing that a row must be
                    // created, not updated.
                    if (nbenreg == 0)
                    {
                        if (!_Operation._EspaceOperation._DicInfoTableMax.ContainsKey(_Table))
                        {
                            Operation.InfoTableMax infoTableMax = new Operation.InfoTableMax();
                            infoTableMax.Insert = true;
                            infoTableMax.Table = _Table;
                            infoTableMax.Max = step.ToString();
                            _Operation._EspaceOperation._DicInfoTableMax.Add(_Table, infoTableMax);
                        }
                        else
                            _Operation._EspaceOperation._DicInfoTableMax[_Table].Max = step.ToString();
                    }
                }

                // incrémente le numéro d'un incrément avec le NUR.
                value = IncNoInterne(value);

                //positionne le nouveau numéro dans le cache.
                SetMaxNoInterne(value);

                // With a cached or computed maximum, the incremented value is cached before the
                // zero check.
                if (value == 0)
                    throw new UEG_Exception(16777219, "maxNoInterne = 0");

                // A first entry created at this point has Insert = false, since the maxtable row
                // exists or the Insert flag was set above. An existing entry only has its Max
                // updated, which keeps its Insert flag.
                if (!_Operation._EspaceOperation._DicInfoTableMax.ContainsKey(_Table))
                {
                    Operation.InfoTableMax infoTableMax = new Operation.InfoTableMax();
                    infoTableMax.Insert = false;
                    infoTableMax.Table = _Table;
                    infoTableMax.Max = value.ToString();
                    _Operation._EspaceOperation._DicInfoTableMax.Add(_Table, infoTableMax);
                }
                else
                    _Operation._EspaceOperation._DicInfoTableMax[_Table].Max = value.ToString();

                return value;
            }
        }

        /// <summary>
        /// Resolves MagicField placeholders in Fields (by default _Fields). An empty, nil, null or
        /// "0" magic value takes the number already registered for its MagicID, or, for the
        /// internal-number column, a freshly allocated one that is then registered. Other
        /// unresolved magic fields throw when Erreur is true. Returns whether the internal-number
        /// column ends up with a value.
        /// </summary>
        protected bool GetUpdateMagicField(Operation Operation, bool ForceInsert = false, Fields Fields = null, bool Erreur = true)
        {
            if (Fields == null)
                Fields = _Fields;

            bool LN_Part = false;

            List<Field> fields = new List<Field>();

            foreach (Field info in Fields)
            {
                if (info is MagicField)
                {
                    MagicField MagicField = info as MagicField;
                    uint key = MagicField.MagicID;
                    // "0" also counts as empty here, matching Field.IsRef.
                    if (info.Value == "" || info.Value == "%nil%" || info.Value == null || info.Value == "0")
                    {
                        if (Operation._EspaceOperation._DicMagic.ContainsKey(key))
                        {
                            // A known MagicID reuses the value registered for it, so several
                            // instructions sharing one placeholder receive the same number.
                            fields.Add(new MagicField(info.Champ, Operation._EspaceOperation._DicMagic[key].Valeur, key));
                            if (info.Champ == ChampInterne())
                                LN_Part = true;
                        }
                        else if (info.Champ == ChampInterne())
                        {
                            // A new number is allocated only for the internal-number column; the
                            // MagicID is then registered so later fields with the same id reuse
                            // it.
                            string value = CalNoInterne().ToString();
                            fields.Add(new MagicField(info.Champ, value, key));
                            Operation._EspaceOperation.AddMagic(new IDRetour(key, value, true));
                            LN_Part = true;
                        }
                        else if (Erreur)
                            throw new UEG_Exception(16777373, Table, info.Champ);
                    }
                    else
                    {
                        // A magic field that already carries a value registers it under its
                        // MagicID, unless that id is already known, in which case the earlier
                        // value is kept.
                        if (info.Champ == ChampInterne())
                            LN_Part = true;
                        if (!Operation._EspaceOperation._DicMagic.ContainsKey(key))
                            Operation._EspaceOperation.AddMagic(new IDRetour(key, info.Value, true));
                    }
                }
                else if (info.Champ == ChampInterne() && info.Value != null && info.Value != "" && info.Value != "%nil%")
                    LN_Part = true;
            }

            // With ForceInsert, an instruction with no internal number gets a newly allocated one
            // as a plain Field, not a MagicField, so no MagicID is registered for it.
            if (ForceInsert && !LN_Part && ChampInterne() != "")
            {
                string value = CalNoInterne().ToString();
                fields.Add(new Field(ChampInterne(), value));
            }

            // Replacement fields are collected first and added only after the loop, so Fields is
            // not modified while it is being enumerated.
            foreach (var item in fields)
            {
                Fields.Add(item);
            }
            return LN_Part;
        }
        #endregion
    }
    #endregion

    #region Field
    /// <summary>
    /// One column value kept as text. "%nil%" stands for SQL null, "%now%" for the server's now(),
    /// and IsNumeric selects an unquoted literal. Serialized with the column as attribute "C", the
    /// value as element "V", and the numeric flag as "INC".
    /// </summary>
    [Serializable]
    public class Field : TChamp
    {
        [XmlAttribute("C")]
        public string Champ = "";

        [DefaultValue("")]
        [XmlElement("V")]
        public string Value = "";

        [XmlAttribute("INC")]
        [DefaultValue(false)]
        public bool IsNumeric = false;
        /// <summary>
        /// Parameterless constructor used by XML serialization; it leaves Champ and Value empty.
        /// </summary>
        public Field()
        {
        }
        /// <summary>
        /// The column name is lowercased, so lookups and comparisons use lowercase names. A null
        /// champ throws.
        /// </summary>
        public Field(string champ, string value)
        {
            Champ = champ.ToLower();
            Value = value;
        }
        /// <summary>
        /// Lowercases the value as well as the column name.
        /// </summary>
        public static Field FieldToLower(string champ, string value)
        {
            return new Field(champ, value.ToLower());
        }
        /// <summary>
        /// The numeric constructors store the value as text and set IsNumeric, so SafeValue writes
        /// it without quotes, e.g. Field("qte", 12) renders as "12".
        /// </summary>
        public Field(string champ, int value)
            : this(champ, value.ToString())
        {
            IsNumeric = true;
        }

        public Field(string champ, long value)
            : this(champ, value.ToString())
        {
            IsNumeric = true;
        }

        public Field(string champ, decimal value)
            : this(champ, StringSQL.FormatSQLDecimal(value))
        {
            IsNumeric = true;
        }

        public Field(string champ, double value)
            : this(champ, StringSQL.FormatSQLDouble(value))
        {
            IsNumeric = true;
        }

        /// <summary>
        /// DateTime.MinValue is stored as "%nil%" and so is written as SQL null. IsNumeric stays
        /// false, so dates are quoted.
        /// </summary>
        public Field(string champ, DateTime value)
            : this(champ, value != DateTime.MinValue ? StringSQL.FormatSQLDate(value) :
                                          "%nil%")
        { }
        /// <summary>
        /// A null value becomes "%nil%". This constructor does not set IsNumeric, so a non-null
        /// number is written quoted.
        /// </summary>
        public Field(string champ, long? value) :
           this(champ, value == null ? "%nil%" : value.ToString())
        { }
        /// <summary>
        /// Stores bool.ToString(), i.e. "True" or "False", and is not numeric, so it is written
        /// quoted.
        /// </summary>
        public Field(string champ, bool value)
        {
            Champ = champ.ToLower();
            Value = value.ToString();
        }

        #region virtuel
        /// <summary>
        /// Turns Value into SQL text. With Condition true, it returns a comparison suffix meant to
        /// follow a column name. For example, "%nil%" gives " is null" (or "null"), "%now%" gives
        /// "= now()", a numeric "12.5" gives "= 12.5", and "abc" gives "= '" plus
        /// StringSQL.AddSlash("abc") plus "'".
        /// </summary>
        public virtual string SafeValue(RepEnvironment Environment, IDbConnection SqlConnection, bool Condition = false)
        {
            if (Value == null || Value == "%nil%")
            {
                if (Condition)
                    return " is null";
                return "null";
            }
            if (Value == "%now%")
            {
                if (Condition)
                    return "= now()";
                return "now()";
            }
            double numericValue;
            // A value is written unquoted only when IsNumeric is set and it parses as a finite
            // invariant-culture double. Text such as "abc", or NaN, falls through to the quoted
            // form even on a numeric field.
            if (IsNumeric && double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out numericValue)
                && !double.IsNaN(numericValue) && !double.IsInfinity(numericValue))
            {
                if (Condition)
                    return string.Format("= {0}", Value);
                return string.Format("{0}", Value);
            }
            if (Condition)
                return string.Format("= '{0}'", StringSQL.AddSlash(Value));
            return string.Format("'{0}'", StringSQL.AddSlash(Value));
        }

        /// <summary>
        /// Appends "Champ = value" using the non-condition form, whatever Condition says; e.g. a
        /// nil value gives "nom = null".
        /// </summary>
        public virtual void SafeValue(StringBuilder buffer, RepEnvironment Environment, IDbConnection SqlConnection, bool Condition = false)
        {
            buffer.Append(Champ);
            buffer.Append(" = ");
            buffer.Append(SafeValue(Environment, SqlConnection, false));
        }
        #endregion

        [XmlIgnore]
        public string Reference { get { return Champ; } }

        public override string ToString()
        {
            return "(" + Champ + " = " + Value + ")";
        }

        /// <summary>
        /// A value counts as empty or unset when it is null, "", "%nil%" or "0", the same set
        /// GetUpdateMagicField treats as unresolved.
        /// </summary>
        public bool IsRef()
        {
            return Value == null || Value == "" || Value == "%nil%" || Value == "0";
        }
    }
    #endregion
}
