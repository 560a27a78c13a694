/*
 * Deletes every row matching a condition built as a format string whose placeholders are filled
 * with local internal numbers. _WriteSql maps each INumbers field to its local number, executes,
 * then runs child instructions and records a NoReturn. A delete that touches no row is not treated
 * as an error.
 */
using System;
using System.Xml.Serialization;
using TemplateObjet;
using logger;
using RepCommon;

namespace RenviNex.Replication
{
    [Serializable]
    public class InstructionDeleteWithCondition : InstructionDelete
    {
        public InstructionDeleteWithCondition()
        { }
        public InstructionDeleteWithCondition(string table, string condition)
            : base(table, "")
        {
            _Condition = condition;
        }

        public InstructionDeleteWithCondition(string table, string condition, Field[] no_internes)
            : base(table, "")
        {
            _Condition = condition;
            _INumbers = no_internes;
        }


        public InstructionDeleteWithCondition(bool ErrSiPasDeTupleTrouve)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }
        public InstructionDeleteWithCondition(string table, string condition, bool ErrSiPasDeTupleTrouve)
            : this(table, condition)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        public InstructionDeleteWithCondition(string table, string condition, Field[] no_internes, bool ErrSiPasDeTupleTrouve)
            : this(table, condition, no_internes)
        {
            Erreur = ErrSiPasDeTupleTrouve;
        }

        protected string _Condition = "";
        protected Field[] _INumbers = new Field[0];
        /// <summary>
        /// Recomputed on every _WriteSql, so it is neither serialized nor written to XML.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected string[] _IMappedNo = new string[0];


        public string Condition
        {
            get { return _Condition; }
            set { _Condition = value; }
        }

        public Field[] INumbers
        {
            get { return _INumbers; }
            set { _INumbers = value; }
        }


        public override bool CompareTo(Instruction Instr)
        {
            return (AutoObject.StaticCompareTo(this, Instr) == 0 ? true : false);
        }

        protected internal override string _SqlQuery()
        {
            // Placeholders {0}, {1}… take the mapped numbers in INumbers order.
            return String.Format("DELETE FROM {0} WHERE {1}", _Table, String.Format(_Condition, _IMappedNo));
        }

        protected internal override void _WriteSql(Operation Operation,double Version, NoReturns NoReturns)
        {
            _ErreurSiPasDeModif = false;
            _InitEnvironement(Operation);

            NoReturn R = new NoReturn(this, _Table);

            int i = 0;
            _IMappedNo = new string[_INumbers.Length];
            foreach (Field f in _INumbers)
            {
                // The table name is the field name without its first three characters, so
                // "no_article" looks up "article". The mapped number both fills the placeholder
                // and replaces the field value.
                string ck = f.Champ.Substring(3);
                _IMappedNo[i] = _ReturnRNoInterne(f.Champ, f.Value, ck, null);
                f.Value = _IMappedNo[i];
                i++;
            }
            _Execute();
            TypeInstruction = TypeInstruction.INCREMENTALE;

            if (Instructions.Count != 0)
            {
                foreach (Instruction I in Instructions)
                {
                    I._WriteSql(Operation,Version, NoReturns);
                }
            }
            NoReturns.Add(R);
        }
    }

}
