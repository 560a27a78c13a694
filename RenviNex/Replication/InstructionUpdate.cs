/*
 * Describes an update of one row located by its internal number, given either as text or as a
 * magic number resolved at write time. _SqlQuery turns the fields into UPDATE ... SET ... WHERE on
 * the internal-number field. _WriteSql takes one of two paths. A replicator instruction normalizes
 * its number, checks that the row exists, may redirect to the row owning a unique field, executes
 * and can queue a cascading copy. Any other instruction resolves its magic number and executes.
 * Both paths then mark the instance as replicator, run child Instructions in order and add a
 * NoReturn.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using logger;
using TemplateObjet;
using Filters;
using RepCommon;



namespace RenviNex.Replication
{
    [Serializable]
    public class InstructionUpdate : InstructionIU, IInstructionCascade
    {
        [XmlAttribute("Numero")]
        public string Numero
        {
            get
            {
                return _Numero;
            }
            set
            {
                _Numero = value;
            }
        }

        [XmlAttribute("Magic")]
        public uint NumeroMagic
        {
            get
            {
                return _NumeroMagic;
            }
            set
            {
                _NumeroMagic = value;
            }
        }

        /// <summary>
        /// Zero means no magic number was supplied, and _WriteSql then keeps _Numero as it is.
        /// </summary>
        protected uint _NumeroMagic = 0;

        /// <summary>
        /// Controls whether a replicator write on a TLR daemon queues a follow-up update;
        /// StopCascade clears it.
        /// </summary>
        public bool MAJUpdate = true;

        protected string _Numero = "";

        public InstructionUpdate()
        {
        
        }
        
        public InstructionUpdate(string table, Field[] fields, string Numero) :
            base(table, fields)
        {
            _Numero = Numero;
        }


        public InstructionUpdate(string table, Fields fields, string Numero) :
            base(table, fields)
        {
            _Numero = Numero;
        }

        public InstructionUpdate(string table, Field[] fields, MagicNumber Numero) :
            base(table, fields)
        {
            _NumeroMagic = Numero.Magic;
        }

        public InstructionUpdate(string table, Fields fields, MagicNumber Numero) :
            base(table, fields)
        {
            _NumeroMagic = Numero.Magic;
        }

        public override bool CompareTo(Instruction Instr)
        {
            return AutoObject.StaticCompareTo(this, Instr) == 0 ? true : false;
        }

        /// <summary>
        /// With no fields, an empty string comes back. Each field writes itself into the builder
        /// followed by ", ", and the last separator is cut before WHERE is appended. Quotes in the
        /// number are doubled, so O'1 becomes 'O''1', and a null number becomes ''.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            if (Fields.Count == 0)
            {
                return "";
            }

            StringBuilder request = new StringBuilder();

            request.Append("UPDATE ");
            request.Append(_Table);
            request.Append(" SET ");

            foreach (Field field in Fields)
            {
                field.SafeValue(request, _Operation._Environment, _Operation._SqlConnection, false);
                request.Append(", ");
            }
            request = request.Remove(request.Length - 2, 2);
            request.AppendFormat(" WHERE {0} = '{1}'", _ChampInterne, (_Numero ?? "").Replace("'", "''"));
            return request.ToString();
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn NoRetour = new NoReturn(this, _Table);

            // On the replicator path, the internal-number field is added, _ChangeNumeroKey may
            // rewrite it, and _Numero is read back from the fields.
            if (TypeInstruction == TypeInstruction.Replicateur)
            {
                Fields.Add(new Field(ChampInterne(), _Numero));
                _ChangeNumeroKey();
                _Numero = Fields.ValeurChamp(ChampInterne());

                // Nothing is executed unless _Exist accepts the number; the else branch only logs.
                if (_Exist(_Numero))
                {
                    if (!_ExistChampUnique(true))
                    {
                        _Execute();
                    }
                    else
                    {
                        // When the number reported for the unique field differs from this row's
                        // number, the update is redirected. The mapping and rewrite calls get the
                        // old and new values, the internal field is added again with the new
                        // number, and _Numero switches to it before executing.
                        string vno = _ReturnChampUnique();
                        string Old = _Numero;

                        if (vno == Old)
                        {
                            _Execute();
                        }
                        else
                        {
                            _GestionMappage(Old, vno);
                            _WarpNoInterne(Old, vno);
                            _Fields.Add(new Field(_ChampInterne, vno));
                            _Numero = vno;
                            _Execute();
                        }
                    }

                    // The cascading copy keeps every field except UField entries, the
                    // internal-number field included. It inherits DNRAM and gets a fresh
                    // replicator id before AddUpdate queues it.
                    if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
                    {
                        Fields Flds = new Fields();
                        foreach (Field fld in _Fields)
                        {
                            if (!(fld is UField))
                            {
                                Flds.Add(fld);
                            }
                        }

                        InstructionUpdate inst = new InstructionUpdate(_Table, Flds, _Numero);
                        inst.DNRAM = this.DNRAM;

                        inst.NewIdReplicateur();
                        AddUpdate(inst);
                    }

                }
                else
                {
                    #region Log 11961
                    // _ErreurStop decides whether a missing row is logged as an error or a
                    // warning; both carry the internal number and the table.
                    if (_ErreurStop)
                    {
                        _Operation._OperationProgressTraitment.Logs.Error(new UEG_Exception((int)RepCommonException.TYPE_ERREUR.ERROR_UPDATE_REPLICATEUR, _Fields.ValeurChamp(_ChampInterne), _Table));
                    }
                    else
                    {
                        _Operation._OperationProgressTraitment.Logs.Warning(new UEG_Exception((int)RepCommonException.TYPE_ERREUR.ERROR_UPDATE_REPLICATEUR, _Fields.ValeurChamp(_ChampInterne), _Table));
                    }
                    #endregion
                }

            }
            else
            {
                // A nonzero magic number must have been resolved earlier in the operation's
                // _DicMagic. Its value replaces _Numero, and a missing entry stops the write with
                // an exception.
                if (_NumeroMagic != 0)
                {
                    if (Operation._EspaceOperation._DicMagic.ContainsKey(_NumeroMagic))
                    {
                        _Numero = Operation._EspaceOperation._DicMagic[_NumeroMagic].Valeur;
                    }
                    else
                    {
                        throw (new UEG_Exception((int)RepCommonException.TYPE_ERREUR.ERROR_FACTORY_BACKUP, Table, ChampInterne()));
                    }
                }

                // Convert.ToInt64 throws for text that is not an integer, an empty string
                // included, so this path needs a numeric _Numero.
                NoRetour.No_Interne = Convert.ToInt64(_Numero);
                _Execute();
            }

            //Set à Replicateur car sur les sy c'est une demande replicateur.

            TypeInstruction = TypeInstruction.Replicateur;

            if (Instructions.Count != 0)
            {
                foreach (Instruction Inst in Instructions)
                {
                    Inst._WriteSql(Operation, Version, NoReturns);
                }
            }

            NoReturns.Add(NoRetour);
        }

        public void StopCascade()
        {
            MAJUpdate = false;
        }

        public bool DoCascade()
        {
            return MAJUpdate;
        }

        public void SetReplicateurInstruction()
        {
            TypeInstruction = TypeInstruction.Replicateur;
        }

        public Instruction GetInstruction()
        {
            return this;
        }
    }

}
