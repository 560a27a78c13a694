/*
 * Replicates one barcode row of the code table together with its critcode link, reconciling it
 * with barcodes already stored under the same text and type. _WriteSql resolves the numbers for
 * the code, no_critmod, size label and dispotaille. It then chooses between a plain insert, an
 * in-place update, deleting clashing code rows, or deleting the code itself. _LienCritCode queues
 * the dispotaille and critcode child inserts that go with the base insert, and _InsertToUpdate
 * turns an insert of an existing no_code into an update of its text. _Reposte queues a follow-up
 * update when the daemon is TLR and cascading is on.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using RepCommon;
using RepGestionSQL;
using logger;

namespace RenviNex.Replication
{
    /// <summary>
    /// IInstructionCascade is served through MAJUpdate: StopCascade clears it, DoCascade reports
    /// it, and _Reposte queues nothing while it is false.
    /// </summary>
    public class InstGencodMagic : InsInsertMagic, IInstructionCascade
    {
        /// <summary>
        /// Magic id of the criterion when its value was empty at construction. A non-zero value
        /// means No_CritMod must still be taken from the operation's _DicMagic; after that lookup
        /// it is reset to 0.
        /// </summary>
        [XmlAttribute("idCritmod")]
        public uint idCritmod
        {
            set
            {
                _idCritmod = value;
            }
            get
            {
                return _idCritmod;
            }
        }
        private uint _idCritmod = 0;

        /// <summary>
        /// Criterion number as text. _WriteSql replaces it with its mapped value, and a dispotaille
        /// row may overwrite it.
        /// </summary>
        [XmlAttribute("No_CritMod")]
        public string No_CritMod
        {
            set
            {
                _No_CritMod = value;
            }
            get
            {
                return _No_CritMod;
            }
        }
        private string _No_CritMod = "";

        /// <summary>
        /// Size label number as text. It is mapped in _WriteSql the same way and may likewise be
        /// overwritten from dispotaille.
        /// </summary>
        [XmlAttribute("No_LibTaille")]
        public string No_LibTaille
        {
            set
            {
                _No_LibTaille = value;
            }
            get
            {
                return _No_LibTaille;
            }
        }
        private string _No_LibTaille = "";

        /// <summary>
        /// One row of the existing-barcode query: the criterion, size label, code number and
        /// dispotaille of a code with the same text and type. Every column is read as a string.
        /// </summary>
        class _ControlCrit
        {
            public string No_CritMod = "";
            public string No_LibTaille = "";
            public string No_Dispotaille = "";
            public string No_Code = "";
        }

        public InstGencodMagic() : base() { }

        /// <summary>
        /// A non-empty MagicCritMod value is stored directly. An empty one leaves only its MagicID,
        /// which _WriteSql resolves later.
        /// </summary>
        public InstGencodMagic(Fields fields, MagicField MagicCritMod, long No_LibTaille) : base("code", fields)
        {
            if (MagicCritMod.Value != "")
            {
                _No_CritMod = MagicCritMod.Value;
            }
            else
            {
                this.idCritmod = MagicCritMod.MagicID;
            }
            this._No_LibTaille = No_LibTaille.ToString();
        }

        public bool MAJUpdate = true;

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            //On récupère le code. 
            //S'il existe, on fait un update direct, ajout des cascades _Instructions[0] possibles BIEN JOUER.
            //Le réplicateur ne doit pas reposter de code si numéro interne correspond à un code : il enverrait un insert et un update.
            //Si le code n'existe pas, on recherche le type de code pour lui affecter le libellé taille du UG.
            //Sans faire de distinction de Type de Code, on recherche  libmodele+libtaille+critmod ou libmodele+libtaille+no_dispotaille.
            //Si c'est trouvé on affecte le code trouvé au nouveau code et qqpart on écrit que le code est mis à jour :
            //le réplicateur via magic devra lancer un update sur le code.
            //Si c'est pas trouvé on continue l'insert classique avec le libellé taille du UG.
            _InitEnvironement(Operation);

            // Ctx runs the existing-barcode lookup and Ctx2 runs the dispotaille lookups. Both are
            // taken from the same Operation.
            ContexteReplicateur Ctx = GetContexteMetier(Operation);
            ContexteReplicateur Ctx2 = GetContexteMetier(Operation);

            NoReturn NoReturn = new NoReturn(this, _Table);

            //On renumérote les clés car les insert lien ont la même clé que l'insert magic
            this._ChangeNumeroKey();

            // The value "%nil%" is treated as no code number. Any other value is passed to
            // _ReturnRNoInterne and copied into a first child that is a critcode
            // InstInsertLienMagic.
            string No_Code = _Fields.ValeurChamp("no_code");
            if (No_Code == "%nil%")
            {
                No_Code = "";
            }
            else
            {
                base._ReturnRNoInterne("no_code", No_Code, "code");
                if (_Instructions.Count > 0 && _Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
                {
                    ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_code", No_Code));
                }
            }
            // A pending criterion is read from _DicMagic by its magic id. If the id is absent, the
            // instruction fails with UEG_Exception 16777373 on no_critmod.
            if (idCritmod != 0)
            {
                if (Operation._EspaceOperation._DicMagic.ContainsKey(idCritmod))
                {
                    this._No_CritMod = Operation._EspaceOperation._DicMagic[idCritmod].Valeur;
                    idCritmod = 0;
                }
                else
                {
                    throw new UEG_Exception(16777373, Table, "no_critmod");
                }
            }
            // This runs after the magic lookup, so a criterion found in _DicMagic is the one
            // passed through _ReturnRNoInterne.
            this._No_CritMod = base._ReturnRNoInterne("no_critmod", this._No_CritMod, "critmod");
            this._No_LibTaille = base._ReturnRNoInterne("no_libtaille", this._No_LibTaille, "libtaille");

            // The dispotaille number is taken from the critcode link only on a replay pass with
            // children. A value that does not convert to Int64 is dropped in the empty catch,
            // leaving the number null.
            long? No_DispoTaille = null;
            if (TypeInstruction == TypeInstruction.InstructionVbCs && _Instructions.Count > 0)
            {
                string _No_DispoTaille = "";
                if (_Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
                {
                    _No_DispoTaille = ((InstInsertLienMagic)_Instructions[0]).Fields.ValeurChamp("no_dispotaille");
                }


                if (_No_DispoTaille != null && _No_DispoTaille != "")
                {
                    _No_DispoTaille = base._ReturnRNoInterne("no_dispotaille", _No_DispoTaille, "dispotaille");
                    try
                    {
                        No_DispoTaille = Convert.ToInt64(_No_DispoTaille);
                    }
                    catch
                    {
                    }
                }
            }


            // Without a dispotaille number, it is looked up from the size label and criterion.
            // With one, those two values are instead overwritten from that dispotaille row.
            if (!No_DispoTaille.HasValue)
            {
                Ctx2.SQLReader($"SELECT DISTINCT no_dispotaille FROM dispotaille WHERE no_libtaille = {_No_LibTaille} and no_critmod = {_No_CritMod}", data => { No_DispoTaille = data.DataReader.GetInt64(0); });
            }
            else
            {
                Ctx2.SQLReader("SELECT DISTINCT no_libtaille, no_critmod  FROM dispotaille WHERE no_dispotaille = " + No_DispoTaille, data =>
                {
                    _No_LibTaille = data.DataReader.GetInt64(0).ToString();
                    _No_CritMod = data.DataReader.GetInt64(1).ToString();
                });
            }
            // Once a dispotaille number is known, it is also added to the critcode link child.
            if (No_DispoTaille.HasValue && _Instructions.Count > 0 && _Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
            {
                ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_dispotaille", No_DispoTaille));
            }


            // The barcode is trimmed and stripped of leading zeros before matching, e.g. " 000123
            // " becomes "123". A code made only of zeros or blanks becomes empty and takes the
            // final else branch.
            TTypeDeCode TypCodifTemp = (TTypeDeCode)Convert.ToInt32(_Fields.ValeurChamp("type"));
            string StrCodeTemp = _Fields.ValeurChamp("code").Trim().TrimStart('0');

            if (StrCodeTemp != "")
            {
                // Finds codes with the same text and type, giving one row for each critcode link
                // they have. Quotes in the text are doubled.
                string SQL = $"SELECT cc.no_critmod, cc.no_libtaille, c.no_code, cc.no_dispotaille FROM code AS c LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) WHERE c.code = '{StrCodeTemp.Replace("'", "''")}' AND c.type = '{(int)TypCodifTemp}'";
                List<_ControlCrit> _ListCrit = new List<_ControlCrit>();
                Ctx.SQLReader(SQL, data =>
                        {
                            _ControlCrit _Ctrl = new _ControlCrit();
                            _Ctrl.No_CritMod = data.DataReader.GetString(0);
                            _Ctrl.No_LibTaille = data.DataReader.GetString(1);
                            _Ctrl.No_Code = data.DataReader.GetString(2);
                            _Ctrl.No_Dispotaille = data.DataReader.GetString(3);
                            _ListCrit.Add(_Ctrl);
                        });
                // No match: _InsertToUpdate either inserts the code or updates the text of an
                // existing no_code.
                if (_ListCrit.Count == 0)
                {
                    _InsertToUpdate(No_Code, StrCodeTemp, NoReturns, Version, No_DispoTaille);
                }
                else if (_ListCrit.Count == 1)
                {
                    _ControlCrit _Ctrl = _ListCrit[0];
                    // With a single match whose criterion and size label agree, nothing is
                    // written. If they differ and the match is this no_code, its link is updated,
                    // then inserted in case no link row existed; ON CONFLICT DO NOTHING keeps an
                    // existing one.
                    if (_Ctrl.No_CritMod != this._No_CritMod || _Ctrl.No_LibTaille != this._No_LibTaille)
                    {
                        if (_Ctrl.No_Code == No_Code)
                        {
                            using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                            {
                                SQL = $"UPDATE critcode SET no_critmod = '{this._No_CritMod}', no_libtaille = '{this._No_LibTaille}', no_dispotaille = {(No_DispoTaille.HasValue ? No_DispoTaille.ToString() : "NULL")} WHERE no_code = '{No_Code}'";
                                cmd.CommandText = SQL;
                                cmd.ExecuteNonQuery();
                                SQL = $"INSERT INTO critcode (no_critmod, no_libtaille, no_code, no_dispotaille) VALUES ('{this._No_CritMod}', '{this._No_LibTaille}', '{No_Code}', {(No_DispoTaille.HasValue ? No_DispoTaille.ToString() : "NULL")}) ON CONFLICT DO NOTHING";
                                cmd.CommandText = SQL;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // The match belongs to another no_code. That code row is deleted, then
                            // this code is inserted or updated, and it is reposted when a
                            // dispotaille is known.
                            if (_Ctrl.No_CritMod != this._No_CritMod || _Ctrl.No_LibTaille != this._No_LibTaille)
                            {
                                using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                                {
                                    SQL = $"DELETE FROM code WHERE no_code = '{_Ctrl.No_Code}'";
                                    cmd.CommandText = SQL;
                                    cmd.ExecuteNonQuery();
                                }
                                _InsertToUpdate(No_Code, StrCodeTemp, NoReturns, Version, No_DispoTaille);
                                if (No_DispoTaille.HasValue)
                                    _Reposte(No_Code, No_DispoTaille.Value);
                            }
                        }
                    }
                }
                else
                {
                    // Several matches: every match whose criterion or size label differs is
                    // deleted. RestorePK stays true only when no match agreed, and only then are
                    // the link and code inserted. Example: with two matches of which one agrees,
                    // only the other is deleted and no insert occurs.
                    bool RestorePK = true;
                    foreach (_ControlCrit _Ctrl in _ListCrit)
                    {
                        if (_Ctrl.No_CritMod != this._No_CritMod || _Ctrl.No_LibTaille != this._No_LibTaille)
                        {
                            using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                            {
                                SQL = $"DELETE FROM code WHERE no_code = '{_Ctrl.No_Code}'";
                                cmd.CommandText = SQL;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            RestorePK = false;
                        }
                    }
                    if (RestorePK)
                    {
                        _LienCritCode(No_DispoTaille);

                        base._WriteSql(Operation, Version, NoReturns);
                    }

                    if (No_DispoTaille.HasValue)
                        _Reposte(No_Code, No_DispoTaille.Value);
                }
            }
            else
            {
                // Empty barcode text with no code number inserts a new code, adding one
                // AutoCodeBarres ("20<id>______<key>", INTERNE_UG, INTERNE_FCOLOG) when no
                // AutoCalCul is set. With a code number, that code row is deleted instead.
                if (No_Code == "")
                {
                    _LienCritCode(No_DispoTaille);

                    if (AutoCalCuls.Count == 0)
                        AutoCalCuls.AddRange(new AutoCalCul[] { new AutoCodeBarres("20<id>______<key>", TTypeDeCode.INTERNE_UG, TTypeDeCode.INTERNE_FCOLOG) });
                    base._WriteSql(Operation, Version, NoReturns);
                }
                else
                {
                    string SQL = $"DELETE FROM code WHERE no_code = '{No_Code}'";
                    using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                    {
                        cmd.CommandText = SQL;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            TypeInstruction = TypeInstruction.InstructionVbCs;
        }

        /// <summary>
        /// Acts only on a TLR daemon with MAJUpdate set. It queues through AddUpdate a new
        /// InstGencodMagic with these fields, the mapped criterion and size label, and a critcode
        /// link child holding the given code and dispotaille. No_LibTaille must be numeric text
        /// here because it is converted to Int64.
        /// </summary>
        private void _Reposte(string no_code, long no_dispotaille)
        {
            if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
            {
                Fields Fields = new Fields();
                Fields.Add(this.Fields);

                InstGencodMagic InsCode = new InstGencodMagic(this.Fields, new MagicField("no_critmod", this.No_CritMod), Convert.ToInt64(this.No_LibTaille));
                InsCode.NewIdReplicateur();

                Fields Lien = new Fields();

                Lien.Add(new Field("no_critmod", _No_CritMod));
                Lien.Add(new Field("no_libtaille", _No_LibTaille));
                Lien.Add(new Field("no_dispotaille", no_dispotaille));
                Lien.Add(new Field("no_code", no_code));

                InsCode._Instructions.Add(new InstInsertLienMagic("critcode", Lien, false));

                AddUpdate(InsCode);
            }
        }

        

        /// <summary>
        /// Queues children only on the SQL pass and only while none exist, so the several paths
        /// that call this add nothing twice. A dispotaille insert is queued first when no number is
        /// known. The same MagicField object goes into that insert and the critcode link, which
        /// also reuses this instruction's no_code Field.
        /// </summary>
        private void _LienCritCode(long? no_dispotaille)
        {
            if (TypeInstruction == TypeInstruction.Sql && _Instructions.Count == 0)
            {
                // The value is the dispotaille number as text, or empty when it is unknown, and it
                // gets a new replicator magic number.
                MagicField MNo_DispoTaille = new MagicField("no_dispotaille", (no_dispotaille == null ? "" : no_dispotaille == null ? null : no_dispotaille.ToString()), MagicNumber.CreateRepMagic());
                Field NoCode = Fields.ReturnObject("no_code");
                if (no_dispotaille == null)
                {
                    Fields f = new Fields();
                    f.Add(new Field("no_critmod", _No_CritMod));
                    f.Add(new Field("no_libtaille", _No_LibTaille));
                    f.Add(MNo_DispoTaille);

                    InsInsertMagic InstDispoTaille = new InsInsertMagic("dispotaille", f);
                    InstDispoTaille.NewIdReplicateur();

                    this.Instructions.Add(InstDispoTaille);
                }

                Fields f2 = new Fields();
                f2.Add(new Field("no_critmod", _No_CritMod));
                f2.Add(new Field("no_libtaille", _No_LibTaille));
                f2.Add(MNo_DispoTaille);
                f2.Add(NoCode);

                InstInsertLienMagic InstCritCode = new InstInsertLienMagic("critcode", f2, false);
                InstCritCode.NewIdReplicateur();

                this.Instructions.Add(InstCritCode);
            }
        }

        /// <summary>
        /// An empty no_code, or one with zero rows in code, leads to the child links plus the base
        /// insert. An existing no_code only has its code text replaced, with quotes doubled, and
        /// critcode is left unchanged.
        /// </summary>
        private void _InsertToUpdate(string no_code, string code, NoReturns NoReturns, double Version, long? no_dispotaille)
        {
            int NbrImprim = 0;


            if (no_code != "")
            {
                string SQL = $"SELECT count(*) FROM code WHERE no_code = '{no_code}'";

                using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    NbrImprim = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }


            if (NbrImprim == 0)
            {
                _LienCritCode(no_dispotaille);

                base._WriteSql(_Operation, Version, NoReturns);
            }
            else
            {

                string SQL = $"UPDATE code SET code = '{code.Replace("'", "''")}' WHERE no_code = '{no_code}'";
                using (IDbCommand cmd = _Operation._SqlConnection.CreateCommand())
                {
                    cmd.CommandText = SQL;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Blocks _Reposte for this instruction.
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
        /// Sets the replay type without running _WriteSql.
        /// </summary>
        public void SetReplicateurInstruction()
        {
            TypeInstruction = TypeInstruction.InstructionVbCs;
        }

        public Instruction GetInstruction()
        {
            return this;
        }

    }
}
