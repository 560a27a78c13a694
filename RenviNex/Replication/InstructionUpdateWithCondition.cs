/*
 * Updates the rows matched by a condition written as a format string whose {0}, {1}...
 * placeholders take internal numbers. When no condition is given, _WriteSql fills in a default one
 * on the internal-number field. It then maps each number in INumbers through _ReturnRNoInterne,
 * executes, and on a TLR daemon can queue a copy with the same condition. _SqlQuery formats the
 * condition with the mapped numbers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using RepCommon;

namespace RenviNex.Replication
{
    [Serializable]
    public class InstructionUpdateWithCondition : InstructionUpdate
    {
        public string Condition
        {
            get
            {
                return _Condition;
            }
            set
            {
                _Condition = value;
            }
        }
        public Field[] INumbers
        {
            get
            {
                return _INumbers;
            }
            set
            {
                _INumbers = value;
            }
        }

        protected string _Condition = "";
        /// <summary>
        /// Holds one field per placeholder of the condition, in order; each field name also yields
        /// the table used for mapping.
        /// </summary>
        protected Field[] _INumbers = new Field[0];
        /// <summary>
        /// Holds the mapped numbers from the latest _WriteSql and is excluded from serialization;
        /// _SqlQuery relies on _WriteSql having filled it.
        /// </summary>
        [NonSerialized, XmlIgnore]
        protected string[] _IMappedNo = new string[0];

        public InstructionUpdateWithCondition()
        {
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs) :
            base(table, modifs, "")
        {
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs, string condition) :
            base(table, modifs, "")
        {
            _Condition = condition;
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs, string condition, Field[] No_Internes) :
            base(table, modifs, "")
        {
            _Condition = condition;
            _INumbers = No_Internes;
        }

        public InstructionUpdateWithCondition(bool ErrSiPasDeTupleTrouve)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs, bool ErrSiPasDeTupleTrouve) : this(table, modifs)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs, string condition, bool ErrSiPasDeTupleTrouve) :
            this(table, modifs, condition)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public InstructionUpdateWithCondition(string table, Field[] modifs, string condition, Field[] No_Internes, bool ErrSiPasDeTupleTrouve) :
            this(table, modifs, condition, No_Internes)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public override bool CompareTo(Instruction Instr)
        {
            return TemplateObjet.AutoObject.StaticCompareTo(this, Instr) == 0 ? true : false;
        }

        /// <summary>
        /// Fields are written as name = safe value, joined by ", ". The condition gets the mapped
        /// numbers with quotes doubled, so "a = '{0}' AND b = '{1}'" with 12 and O'5 gives "a =
        /// '12' AND b = 'O''5'". A null number prints as empty. Literal braces in the condition
        /// must be doubled, and a placeholder beyond the array throws FormatException.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            StringBuilder request = new StringBuilder();

            request.Append("UPDATE ");
            request.Append(_Table);
            request.Append(" SET ");

            foreach (Field field in _Fields)
            {
                request.Append(field.Champ);
                request.Append(" = ");
                request.Append(field.SafeValue(_Operation._Environment, _Operation._SqlConnection, false));
                request.Append(", ");
            }

            request = request.Remove(request.Length - 2, 2);
            request.AppendFormat(" WHERE ");

            string[] escapedNo = new string[_IMappedNo.Length];
            for (int j = 0; j < _IMappedNo.Length; j++)
            {
                escapedNo[j] = _IMappedNo[j] == null ? null : _IMappedNo[j].Replace("'", "''");
            }
            request.AppendFormat(_Condition, escapedNo);

            return request.ToString();
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            if (_Condition == "")
            {
                // The format call keeps the placeholder for later. With X as the internal field,
                // the condition becomes X = '{0}', matched by a single INumbers entry holding the
                // field's current value.
                _Condition = string.Format("{0} = {1}", ChampInterne(), "'{0}'");
                _INumbers = new Field[] { new Field(ChampInterne(), _Fields.ValeurChamp(ChampInterne())) };
            }

            NoReturn NoRetour = new NoReturn(this, _Table);

            _ChangeNumeroKey();

            int i = 0;
            _IMappedNo = new string[_INumbers.Length];
            foreach (Field no in _INumbers)
            {
                // The table is the field name minus its first three characters, so "no_client"
                // gives "client"; a name shorter than three characters throws.
                string tableP = no.Champ.Substring(3);
                _IMappedNo[i] = _ReturnRNoInterne(no.Champ, no.Value, tableP, null);
                // The mapped value is also written back into the field, so the cascaded copy,
                // which receives this same array, carries mapped numbers.
                no.Value = _IMappedNo[i];
                ++i;
            }

            _Execute();

            if (TypeInstruction == TypeInstruction.Replicateur)
            {
                if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
                {
                    Fields Flds = new Fields();

                    foreach (Field fld in _Fields)
                    {
                        // Only plain fields are copied: UField entries and the internal-number
                        // field are dropped, and nothing is queued if none remain.
                        if (!(fld is UField) && fld.Champ != _ChampInterne)
                        {
                            Flds.Add(fld);
                        }
                    }

                    if (Flds.Count > 0)
                    {
                        // The copy shares the condition, the INumbers array and the Erreur
                        // setting. It inherits DNRAM and gets a new replicator id.
                        InstructionUpdateWithCondition inst = new InstructionUpdateWithCondition(_Table, Flds.ToArray(), _Condition, _INumbers, this.Erreur);
                        inst.DNRAM = this.DNRAM;
                        inst.NewIdReplicateur();
                        AddUpdate(inst);
                    }
                }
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
    }
}
