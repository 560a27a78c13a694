/*
 * Builds and runs replication instructions that change many database rows at once, each row picked
 * by a number in a list that is mapped before it reaches an IN clause. InstructionUpdateMasse
 * writes an UPDATE from its fields and either a default IN filter or a caller format condition. On
 * a local run under a TLR daemon it can queue a follow-up update. InstQuarantaineMasse sets a
 * quarantine code on the listed rows. InstPublishCritmod, when Master, looks up the site rows a
 * critmod depends on and queues inserts for the missing ones before its own write. GenPlan only
 * defers a purchase-plan instruction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepGestionSQL;
using RepCommon;
using Npgsql;
using System.Data;
using TemplateObjet;

namespace RenviNex.Replication
{
    [Serializable]
    public class InstructionUpdateMasse : InstructionIU, IInstructionCascade
    {
        /// <summary>
        /// Row numbers to update; _WriteSql and _SqlQuery pass them through TraitementMasseMappage
        /// before they are joined by StringSQL.GenerationIN.
        /// </summary>
        public List<string> ListNo
        {
            get { return _ListNo; }
            set { _ListNo = value; }
        }
        /// <summary>
        /// Filled by _WriteSql and used as the format arguments of Condition. Slot 0 is the IN list
        /// of mapped ListNo, and slots 1 onward are the mapped INumbers values in order. It is not
        /// serialized, so a rebuilt instance has an empty array until _WriteSql runs.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        protected string[] _IMappedNo = new string[0];

        /// <summary>
        /// When not empty it replaces the default WHERE and is used as a composite format string.
        /// {0} receives the mapped IN list and {1}, {2}… receive the mapped INumbers. Example: with
        /// one INumbers entry, "no_a IN({0}) AND no_b = {1}" gets the list and that entry's mapped
        /// number.
        /// </summary>
        public string Condition
        {
            get { return _Condition; }
            set { _Condition = value; }
        }
        /// <summary>
        /// Each field's Champ must be at least three characters long, because _WriteSql passes
        /// Champ.Substring(3) as the reference id. Its Value is replaced by the mapped number
        /// during _WriteSql.
        /// </summary>
        public Field[] INumbers
        {
            get { return _INumbers; }
            set { _INumbers = value; }
        }
        protected string _Condition = "";
        protected Field[] _INumbers = new Field[] { };

        /// <summary>
        /// Gates the follow-up update queued after a local run on a TLR daemon; StopCascade clears
        /// it and DoCascade reports it.
        /// </summary>
        public bool MAJUpdate = true;
        protected List<string> _ListNo = new List<string>();
        public InstructionUpdateMasse()
            : base()
        {
        }
        /// <summary>
        /// Keeps the caller's list object itself, so later changes to that list show up in this
        /// instruction.
        /// </summary>
        public InstructionUpdateMasse(string table, global::RenviNex.Replication.Field[] fields, List<string> Numeros)
            : base(table, fields)
        {
            _ListNo = Numeros;
        }
        public InstructionUpdateMasse(string table, Fields fields, List<string> Numeros)
            : base(table, fields)
        {
            _ListNo = Numeros;
        }
        /// <summary>
        /// Copies the numbers into this instance's own list instead of sharing the caller's.
        /// AddRange throws ArgumentNullException if Numeros is null.
        /// </summary>
        public InstructionUpdateMasse(string table, Fields fields, List<string> Numeros, string Condition, global::RenviNex.Replication.Field[] no_internes)
            : base(table, fields)
        {
            _ListNo.AddRange(Numeros);
            _Condition = Condition;
            _INumbers = no_internes;
        }

        public InstructionUpdateMasse(string table, global::RenviNex.Replication.Field[] fields, List<string> Numeros, string Condition, global::RenviNex.Replication.Field[] no_internes)
            : base(table, fields)
        {
            _ListNo.AddRange(Numeros);
            _Condition = Condition;
            _INumbers = no_internes;
        }

        /// <summary>
        /// Equal only when AutoObject.StaticCompareTo returns 0 for the two instructions.
        /// </summary>
        public override bool CompareTo(Instruction Instr)
        {
            return TemplateObjet.AutoObject.StaticCompareTo(this, Instr) == 0;
        }
        /// <summary>
        /// Each field writes its own assignment through SafeValue followed by ", ", and the final
        /// separator is cut off by Remove. The Condition branch reads _IMappedNo, which _WriteSql
        /// fills before _Execute.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            System.Text.StringBuilder strSql = new StringBuilder();
            strSql.Append("UPDATE ");
            strSql.Append(_Table);
            strSql.Append(" SET ");
            foreach (Field fd in _Fields)
            {
                fd.SafeValue(strSql, _Operation._Environment, _Operation._SqlConnection);
                strSql.Append(", ");
            }
            strSql = strSql.Remove(strSql.Length - 2, 2);
            // Default filter: the internal number column must be in the mapped list, e.g. "WHERE
            // <_ChampInterne> IN(<mapped ListNo>)".
            if (_Condition == "") strSql.AppendFormat(" WHERE {0} IN({1})", _ChampInterne, StringSQL.GenerationIN(TraitementMasseMappage(_ListNo)));
            else { strSql.Append(" WHERE "); strSql.AppendFormat(_Condition, _IMappedNo); }
            return strSql.ToString();
        }
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // Runs first because later steps, including _SqlQuery and the TLR check, read
            // _Operation.
            _InitEnvironement(Operation);
            // Created before the child instructions run but added to NoReturns after them, so its
            // entry follows theirs.
            NoReturn nret = new NoReturn(this, _Table);

            _ChangeNumeroKey();

            int i = 1;
            // One slot more than INumbers. With two INumbers the array has three slots: 0 holds
            // the IN list and 1 and 2 the mapped numbers, which is why i starts at 1.
            _IMappedNo = new string[_INumbers.Length + 1];
            _IMappedNo[0] = StringSQL.GenerationIN(TraitementMasseMappage(_ListNo));
            foreach (Field n in _INumbers)
            {
                // Reference id is Champ without its first three characters, e.g. "no_site" gives
                // "site".
                string refid = n.Champ.Substring(3);
                _IMappedNo[i] = _ReturnRNoInterne(n.Champ, n.Value, refid, null);
                n.Value = _IMappedNo[i];
                i++;
            }

            // Locale instructions execute directly. On a TLR daemon with MAJUpdate still true, a
            // follow-up update is queued with every field except UField entries and the internal
            // number column. That follow-up uses the three-argument constructor, so it has no
            // Condition or INumbers, shares _ListNo, copies DNRAM and gets a new replicator id. If
            // every field is filtered out, nothing is queued.
            if (TypeInstruction == RepCommon.TypeInstruction.Locale)
            {
                _Execute();

                if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
                {
                    Fields allfields = new Fields();
                    foreach (Field fd in _Fields) { if (!(fd is UField) && fd.Champ != _ChampInterne) { allfields.Add(fd); } }
                    if (allfields.Count > 0)
                    {
                        InstructionUpdateMasse instr = new InstructionUpdateMasse(_Table, allfields, _ListNo);
                        instr.DNRAM = DNRAM;
                        instr.NewIdReplicateur();
                        AddUpdate(instr);
                    }
                }
            }
            else
            {
                // Non-Locale types (Master, for instance) call GetUpdateMagicField with these
                // arguments before executing, and never queue the follow-up update.
                GetUpdateMagicField(Operation, false, null, true);
                _Execute();
            }
            // Marked Locale after executing, so any later call to _WriteSql on this instance takes
            // the local branch.
            TypeInstruction = RepCommon.TypeInstruction.Locale;

            // Child instructions run after this update, with the same operation, version and
            // NoReturns collection.
            if (Instructions.Count != 0)
            {
                foreach (Instruction ins in Instructions) { ins._WriteSql(Operation, Version, NoReturns); }
            }
            NoReturns.Add(nret);
        }

        /// <summary>
        /// Part of IInstructionCascade: turns off the follow-up update for later local runs.
        /// </summary>
        public void StopCascade()
        {
            MAJUpdate = false;
        }

        public bool DoCascade()
        {
            return MAJUpdate;
        }

        /// <summary>
        /// Forces the local branch of _WriteSql.
        /// </summary>
        public void SetReplicateurInstruction()
        {
            TypeInstruction = TypeInstruction.Locale;
        }

        public Instruction GetInstruction()
        {
            return this;
        }
    }

    /// <summary>
    /// Sets the Quarantaine column to the integer value of the chosen TypeQuarantaine on every row
    /// whose internal number is in the mapped list. It builds on InstructionDelete with an empty
    /// second base argument and runs its own command.
    /// </summary>
    public class InstQuarantaineMasse : InstructionDelete
    {
        /// <summary>
        /// Serialized as the TQuarantaine XML attribute. Because of DefaultValue, XmlSerializer
        /// omits the attribute when the value is GestionUnitaire.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("TQuarantaine"), System.ComponentModel.DefaultValue(TypeQuarantaine.GestionUnitaire)]
        public global::RepCommon.TypeQuarantaine Quarantaine
        {
            get { return _Quarantaine; }
            set { _Quarantaine = value; }
        }
        protected TypeQuarantaine _Quarantaine = TypeQuarantaine.GestionUnitaire;

        public List<string> ListNo
        {
            get { return _ListNo; }
            set { _ListNo = value; }
        }
        protected List<string> _ListNo = new List<string>();

        public InstQuarantaineMasse()
            : base()
        { }

        /// <summary>
        /// Stores the caller's list object itself rather than a copy.
        /// </summary>
        public InstQuarantaineMasse(string table, List<string> Numeros, TypeQuarantaine Quarantaine)
            : base(table, "")
        {
            _Quarantaine = Quarantaine;
            _ListNo = Numeros;
        }

        /// <summary>
        /// Same as the three-argument form with GestionUnitaire.
        /// </summary>
        public InstQuarantaineMasse(string table, List<string> Numeros)
            : this(table, Numeros, TypeQuarantaine.GestionUnitaire) { }

        protected internal override string _SqlQuery()
        {
            // Argument order differs from placeholder position: {0} is the enum cast to int, {1}
            // the table, {2} the internal column and {3} the mapped IN list.
            return string.Format("UPDATE {1} SET Quarantaine = {0} WHERE {2} IN({3})",
                (int)_Quarantaine, _Table, _ChampInterne, StringSQL.GenerationIN(TraitementMasseMappage(_ListNo)));
        }

        /// <summary>
        /// Creates and runs the command on the operation's connection directly. Zero affected rows
        /// is only logged as information, not treated as an error. Any exception is wrapped in
        /// logger.UEG_Exception with code 0 and q.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            string q = "";
            try
            {
                _InitEnvironement(Operation);
                NoReturn nret = new NoReturn(this, _Table);
                IDbCommand cmd = _Operation._SqlConnection.CreateCommand();
                cmd.CommandText = _SqlQuery();
                if (cmd.ExecuteNonQuery() == 0)
                {
                    //Numéro non trouvé sur l'instruction, si le numéro n'existe pas en locale il ne sera pas mis à jour... c'est un log simple
                    _Operation._OperationProgressTraitment.Logs.Info("Aucun numéro trouvé dans la liste de la table {0}", _Table, _Numero);
                }

                // Same tail as the bulk update: mark Locale, run children, then record the
                // NoReturn after them.
                TypeInstruction = RepCommon.TypeInstruction.Locale;
                if (Instructions.Count != 0)
                    foreach (Instruction ins in Instructions) { ins._WriteSql(Operation, Version, NoReturns); }
                NoReturns.Add(nret);
            }
            catch (Exception exp) { throw new logger.UEG_Exception(exp, 0, q); }
        }

    }

    /// <summary>
    /// Before its own write, a Master run looks up the model hierarchy of a critmod row, finds
    /// which site-specific si_ rows are missing for that site, and queues inserts for them in
    /// InstrsParent.
    /// </summary>
    public class InstPublishCritmod : InstInsertToUpdateMagic
    {
        /// <summary>
        /// Serialized as XML array "Insp" with items "Inp". It holds the si_ inserts produced by a
        /// Master run and is replayed on every run before the base write.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Insp"), System.Xml.Serialization.XmlArrayItem("Inp")]
        public Instructions InstrsParent { get { return _InstrsParent; } }
        private Instructions _InstrsParent = new Instructions();
        public InstPublishCritmod()
            : base()
        { }

        /// <summary>
        /// Sets _Table and _Fields directly; only the parameterless base constructor runs here.
        /// </summary>
        public InstPublishCritmod(string table, Field[] fields)
        {
            _Table = table;
            _Fields = new Fields();
            _Fields.Add(fields);
        }

        public InstPublishCritmod(string table, Fields fields)
        {
            _Table = table;
            _Fields = fields;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '…' SQL literal. Null stays null,
        /// which string.Format renders as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private bool OpNotHave(Operation operation, string table, string no_si_site, string no_table)
        {
            return OpNotHave(operation, operation.Instructions, table, no_si_site, no_table);
        }

        /// <summary>
        /// Recursive search over the instruction tree. It returns false as soon as any
        /// InstructionIU on "si_" + table has matching no_si_site and no_&lt;table&gt; values, read
        /// through ValeurChampWithMagicMap. Example: table "marque" looks for si_marque
        /// instructions with the same site and no_marque.
        /// </summary>
        private bool OpNotHave(Operation op, Instructions instrs, string table, string no_si_site, string no_table)
        {
            foreach (Instruction instr in instrs)
            {
                InstructionIU insrUpdtate = instr as InstructionIU;
                if (insrUpdtate != null && insrUpdtate.Table == "si_" + table)
                {
                    if (insrUpdtate.Fields.ValeurChampWithMagicMap(op, "no_si_site") == no_si_site
                        && insrUpdtate.Fields.ValeurChampWithMagicMap(op, "no_" + table) == no_table)
                        return false;
                }

                // Descends into child instructions, so a matching insert nested anywhere also
                // counts as already present.
                if (instr.Instructions != null)
                    if (!OpNotHave(op, instr.Instructions, table, no_si_site, no_table))
                        return false;
            }

            return true;
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            // Only Master runs do the lookups. Other types just replay whatever InstrsParent
            // already holds, then call base.
            if (TypeInstruction == TypeInstruction.Master)
            {
                string no_critmod = _Fields.ValeurChampWithMagicMap(Operation, "no_critmod");

                string no_si_site = _Fields.ValeurChampWithMagicMap(Operation, "no_si_site");

                // A null or empty critmod or site number stops the run with an ArgumentException
                // carrying a translated message.
                if (no_critmod == null || no_critmod == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de critère n'est pas renseigné !"), "no_critmod");
                if (no_si_site == null || no_si_site == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de site n'est pas renseigné !"), "no_si_site");

                // Query 0 returns the model's brand, department, family, sub-family, model and
                // four categories for the critmod. Query 1 returns its themes. Both feed
                // readInfos_DatasTraitment, which writes into the _Data object passed as
                // ContextReturnData.
                SQLDirectReader reader = new SQLDirectReader(Operation._SqlConnection, new SQLQuery[]
                    {
                    new SQLQuery(0, @"SELECT m.no_marque, f.no_rayon,rfs.no_famille,m.no_sous_famille, m.no_modele, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4 
                            FROM critmod AS c
                            LEFT JOIN modele as m ON (m.no_modele = c.no_modele) 
                            LEFT JOIN sous_famille AS rfs ON (rfs.no_sous_famille = m.no_sous_famille) 
                            LEFT JOIN famille AS f ON (f.no_famille = rfs.no_famille)
                            WHERE c.no_critmod = '" + EscapeSql(no_critmod) + "'"),
                    new SQLQuery(1, @"SELECT mt.no_theme FROM critmod AS c LEFT JOIN thememodele AS mt ON (mt.no_modele = c.no_modele) WHERE c.no_critmod = '" + EscapeSql(no_critmod) + "'")
                    });
                reader.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readInfos_DatasTraitment);

                _Data data = new _Data();
                reader.ContextReturnData = data;
                reader.Execute(Operation._OperationProgressTraitment);
                string themeParam = "";

                // Themes are filtered only when the model has some. Otherwise query 10 reads all
                // of the site's si_theme rows, which can only remove entries from an already empty
                // to-create list.
                if (data.no_themes.Count > 0)
                    themeParam = string.Format(@"AND no_theme IN ({0})", StringSQL.GenerationIN(data.no_themes));

                // The UIDs 1 and 4–10 are the keys verifyExists_DatasTraitment switches on. No
                // query here uses UID 2 or 3.
                List<SQLQuery> queries = new List<SQLQuery>();
                queries.Add(new SQLQuery(1, string.Format("SELECT no_si_sous_famille FROM si_sous_famille WHERE no_si_site = '{0}' AND no_sous_famille = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_sous_famille))));
                queries.Add(new SQLQuery(4, string.Format("SELECT no_si_marque FROM si_marque WHERE no_si_site = '{0}' AND no_marque = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_marque))));
                queries.Add(new SQLQuery(5, string.Format("SELECT no_si_modele FROM si_modele WHERE no_si_site = '{0}' AND no_modele = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_modele))));
                queries.Add(new SQLQuery(6, string.Format("SELECT no_si_categorie1 FROM si_categorie1 WHERE no_si_site = '{0}' AND no_categorie1 = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_categorie1))));
                queries.Add(new SQLQuery(7, string.Format("SELECT no_si_categorie2 FROM si_categorie2 WHERE no_si_site = '{0}' AND no_categorie2 = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_categorie2))));
                queries.Add(new SQLQuery(8, string.Format("SELECT no_si_categorie3 FROM si_categorie3 WHERE no_si_site = '{0}' AND no_categorie3 = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_categorie3))));
                queries.Add(new SQLQuery(9, string.Format("SELECT no_si_categorie4 FROM si_categorie4 WHERE no_si_site = '{0}' AND no_categorie4 = '{1}'",
                        EscapeSql(no_si_site), EscapeSql(data.no_categorie4))));
                queries.Add(new SQLQuery(10, string.Format("SELECT no_theme FROM si_theme WHERE no_si_site = '{0}' {1}", EscapeSql(no_si_site), themeParam)));

                SQLDirectReader reader1 = new SQLDirectReader(Operation._SqlConnection, queries.ToArray());
                reader1.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(verifyExists_DatasTraitment);
                reader1.ContextReturnData = data;
                reader1.Execute(Operation._OperationProgressTraitment);

                // Each missing item becomes an InstructionInsert with empty libelle and
                // description and a new replicator id. It is skipped if the operation already has
                // an equivalent si_ instruction. The order is model, brand, categories 1–4, then
                // themes.
                if (data.create_modele && OpNotHave(Operation, "modele", no_si_site, data.no_modele))
                    _InstrsParent.Add(new InstructionInsert("si_modele", new Field[] { 
                     new Field("no_modele", data.no_modele), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                if (data.create_marque && OpNotHave(Operation, "marque", no_si_site, data.no_marque))
                    _InstrsParent.Add(new InstructionInsert("si_marque", new Field[] { 
                     new Field("no_marque", data.no_marque), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                if (data.create_categorie1 && OpNotHave(Operation, "categorie1", no_si_site, data.no_categorie1))
                    _InstrsParent.Add(new InstructionInsert("si_categorie1", new Field[] { 
                     new Field("no_categorie1", data.no_categorie1), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                if (data.create_categorie2 && OpNotHave(Operation, "categorie2", no_si_site, data.no_categorie2))
                    _InstrsParent.Add(new InstructionInsert("si_categorie2", new Field[] { 
                     new Field("no_categorie2", data.no_categorie2), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                if (data.create_categorie3 && OpNotHave(Operation, "categorie3", no_si_site, data.no_categorie3))
                    _InstrsParent.Add(new InstructionInsert("si_categorie3", new Field[] { 
                     new Field("no_categorie3", data.no_categorie3), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                if (data.create_categorie4 && OpNotHave(Operation, "categorie4", no_si_site, data.no_categorie4))
                    _InstrsParent.Add(new InstructionInsert("si_categorie4", new Field[] { 
                     new Field("no_categorie4", data.no_categorie4), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());

                // Only themes not found in si_theme for this site remain in this list.
                foreach (string theme in data.no_themes_to_create)
                {
                    if (OpNotHave(Operation, "theme", no_si_site, theme))
                        _InstrsParent.Add(new InstructionInsert("si_theme", new Field[] { 
                     new Field("no_theme", theme), 
                     new Field("no_si_site", no_si_site),
                     new Field("libelle", ""),
                     new Field("description","")}).NewIdReplicateur());
                }
            }

            // Parent inserts are written before base._WriteSql, so they precede this instruction's
            // own row in the operation.
            foreach (Instruction instr in _InstrsParent)
                instr._WriteSql(Operation, Version, NoReturns);

            base._WriteSql(Operation, Version, NoReturns);
        }

        /// <summary>
        /// State shared between the two reader passes through ContextReturnData. The create_ flags
        /// start true and are cleared when a lookup returns a row.
        /// </summary>
        private class _Data
        {
            public string no_sous_famille = "";
            public string no_famille = "";
            public string no_rayon = "";
            public string no_marque = "";
            public string no_categorie1 = "";
            public string no_categorie2 = "";
            public string no_categorie3 = "";
            public string no_categorie4 = "";
            public string no_modele = "";
            public List<string> no_themes = new List<string>();
            public bool create_sous_famille = true;
            public bool create_famille = true;
            public bool create_rayon = true;
            public bool create_marque = true;
            public bool create_categorie1 = true;
            public bool create_categorie2 = true;
            public bool create_categorie3 = true;
            public bool create_categorie4 = true;
            public bool create_modele = true;
            public List<string> no_themes_to_create = new List<string>();
        }

        /// <summary>
        /// Any row from UIDs 1–9 clears the matching create flag. For UID 10 each existing theme is
        /// removed from the to-create list. Example: themes A and B with only A in si_theme means
        /// only B is inserted.
        /// </summary>
        private void verifyExists_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            _Data data = (_Data)Reader.ContextReturnData;

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();

                switch (SqlDataResult.Query.UID)
                {
                    case 1:
                        data.create_sous_famille = false;
                        break;
                    case 2:
                        data.create_famille = false;
                        break;
                    case 3:
                        data.create_rayon = false;
                        break;
                    case 4:
                        data.create_marque = false;
                        break;
                    case 5:
                        data.create_modele = false;
                        break;
                    case 6:
                        data.create_categorie1 = false;
                        break;
                    case 7:
                        data.create_categorie2 = false;
                        break;
                    case 8:
                        data.create_categorie3 = false;
                        break;
                    case 9:
                        data.create_categorie4 = false;
                        break;
                    case 10:
                        if (data.no_themes_to_create.Contains(SqlDataResult.DataReader.GetString(0)))
                            data.no_themes_to_create.Remove(SqlDataResult.DataReader.GetString(0));
                        break;
                }
            }
        }

        /// <summary>
        /// Every row of query 0 overwrites the fields, so the last row wins. With no rows the
        /// numbers stay "".
        /// </summary>
        private void readInfos_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            _Data data = (_Data)Reader.ContextReturnData;
            if (SqlDataResult.Query.UID == 0)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    data.no_marque = SqlDataResult.DataReader.GetString(0);
                    data.no_rayon = SqlDataResult.DataReader.GetString(1);
                    data.no_famille = SqlDataResult.DataReader.GetString(2);
                    data.no_sous_famille = SqlDataResult.DataReader.GetString(3);
                    data.no_modele = SqlDataResult.DataReader.GetString(4);
                    data.no_categorie1 = SqlDataResult.DataReader.GetString(5);
                    data.no_categorie2 = SqlDataResult.DataReader.GetString(6);
                    data.no_categorie3 = SqlDataResult.DataReader.GetString(7);
                    data.no_categorie4 = SqlDataResult.DataReader.GetString(8);
                }
            }
            else
            {
                // Any UID other than 0 is treated as the theme query. Both lists are reset, then
                // each non-null, non-empty theme number is added to both; a model without themes
                // gives a single DBNull row from the LEFT JOIN, which is skipped.
                data.no_themes_to_create.Clear();
                data.no_themes.Clear();

                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    object reader_val = SqlDataResult.DataReader.GetValue(0);
                    if (!(reader_val is DBNull))
                        if (reader_val != null)
                        {
                            string val = Convert.ToString(reader_val);
                            if (val != null && val != "")
                            {
                                data.no_themes.Add(val);
                                data.no_themes_to_create.Add(val);
                            }
                        }
                }
            }
        }
    }

    /// <summary>
    /// Both overrides throw, so instances only do work through a subclass that overrides _WriteSql.
    /// </summary>
    public class GenerationInst : InstructionIU
    {
        public GenerationInst()
        { }

        public GenerationInst(string Table, Field[] Field) : base(Table, Field) { }
        public GenerationInst(string Table, Fields Fields) : base(Table, Fields) { }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Targets the critmod table and writes no SQL of its own. It only hands work to a deferred
    /// InstPlantAchat.
    /// </summary>
    public class GenPlan : GenerationInst
    {
        private InstPlantAchat.TypeMouvement _TMvt;
        public InstPlantAchat.TypeMouvement TMvt
        {
            get { return _TMvt; }
            set { _TMvt = value; }
        }

        public List<InstPlantAchat.NiveauTaille> NTailles { get { return _NTailles; } }
        private List<InstPlantAchat.NiveauTaille> _NTailles = new List<InstPlantAchat.NiveauTaille>();
        public GenPlan()
            : base()
        { }

        public GenPlan(Field[] Field, List<InstPlantAchat.NiveauTaille> NTailles, InstPlantAchat.TypeMouvement TMvt)
            : base("critmod", Field)
        {
            _NTailles = NTailles;
            _TMvt = TMvt;
        }

        public GenPlan(Fields Fields, List<InstPlantAchat.NiveauTaille> NTailles, InstPlantAchat.TypeMouvement TMvt)
            : base("critmod", Fields)
        {
            _NTailles = NTailles;
            _TMvt = TMvt;
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // Sets _Operation directly rather than calling _InitEnvironement.
            _Operation = Operation;
            // Only a Master run with PlanAchatTempReel enabled defers an InstPlantAchat under
            // TagOperation.PlanAchat, built from the same fields, size levels and movement type.
            if (TypeInstruction == TypeInstruction.Master && Operation._Environment.UserParams.LocalComportement.PlanAchatTempReel)
            {
                AddDifferer(TagOperation.PlanAchat, new InstPlantAchat(Fields, _NTailles, _TMvt).NewIdReplicateur(), "", false, 30);
            }

            // Marked Locale either way, so a second call defers nothing.
            TypeInstruction = TypeInstruction.Locale;
        }
    }
}
